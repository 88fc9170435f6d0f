/*
 * Connects a USB BLE dongle on a serial port to the generic radio base class. The Hal overrides
 * answer the manager's calls in one of two ways: they forward to the wclBled112Device command
 * methods, or they return fixed values and unsupported codes. Dongle events update a shared cache
 * of known devices keyed by address, and post messages to Receiver. These events cover scan
 * responses, connection status, disconnection, bonding and passkeys. Discovery starts the dongle's
 * scan while a helper thread waits on an event for either the timeout or a cancellation, then
 * posts the completion message. Hardware-change messages for the matching serial port reload or
 * disconnect the dongle, and a beacon watcher helper parses advertisement data into types, flags
 * and names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace soldeTix
{
  internal static partial class wclBled112
  {
    private partial class wclBled112LeDevice
    {
      /// <summary>
      /// Fields are not set here; every creator in this file fills Address, AddrType, BondHandle,
      /// Name, Rssi and Connection right after construction.
      /// </summary>
      public wclBled112LeDevice()
      {
      }
    }

    /// <summary>
    /// Radio implementation for the dongle; the manager drives it through the Hal overrides,
    /// connection objects built in HalCreateConnection receive this radio, and the public members
    /// at the end expose address types, scan mode, pending connections and the name.
    /// </summary>
    private class wclBled112Radio : soldeTixRadio
    {
      /// <summary>
      /// The command and event object every operation goes through; the constructor rejects null,
      /// so it is never null afterwards.
      /// </summary>
      private wclBled112Device FDevice;
      /// <summary>
      /// Read from the dongle in InitDevice, lowered in ConStatusEventHandler for each accepted
      /// pending connection and raised for each disconnect, so it follows the remaining connection
      /// count; reset to 0 on uninitialize or init failure.
      /// </summary>
      private byte FMaxConnections;
      /// <summary>
      /// Connection handles announced through AddPendingConnection; a connection status report for
      /// a handle not listed here is answered by disconnecting. Guarded by FLeDevicesCs rather than
      /// a lock of its own.
      /// </summary>
      private List<byte> FPendingConnections;
      /// <summary>
      /// Sent together with FScanInterval and FScanWindow on every scan parameter call, because the
      /// dongle command takes all three at once; each is stored only after the dongle accepted it.
      /// </summary>
      private bool FActiveScanMode;
      private ushort FAdvInterval;
      private ushort FScanInterval;
      private ushort FScanWindow;

      /// <summary>
      /// Kept only in memory; HalSetName changes this field and never sends it to the dongle.
      /// </summary>
      private string FLocalName;

      /// <summary>
      /// Cache of every device seen by scan or connection, keyed by address; Connection 255 means
      /// not connected and BondHandle 255 means not bonded. All access goes through FLeDevicesCs.
      /// </summary>
      private Dictionary<long, wclBled112LeDevice> FLeDevices;
      private object FLeDevicesCs;

      /// <summary>
      /// Addresses already reported during the current discovery, so each device is announced once
      /// per run; cleared when a new discovery starts.
      /// </summary>
      private List<long> FDiscoveredDevices;
      private object FDiscoveredDevicesCs;

      /// <summary>
      /// Non-null exactly while a discovery is set up, and HalTerminate uses null to mean nothing
      /// is running; setting it cancels the wait in DiscoveringThread.
      /// </summary>
      private ManualResetEvent FDiscEvent;
      /// <summary>
      /// Stays non-null until TerminateDiscoveringThread joins it, even after the thread has
      /// finished, which keeps HalDiscoverBle from starting a second run.
      /// </summary>
      private Thread FDiscThread;
      /// <summary>
      /// Seconds, read by DiscoveringThread; as a byte it is at most 255, so the wait is at most
      /// 255000 ms.
      /// </summary>
      private byte FDiscTimeout;

      /// <summary>
      /// Linear search by connection handle; 0 is returned when no cached device holds that handle,
      /// and the bonding and passkey handlers treat 0 as unknown and post nothing.
      /// </summary>
      private long GetConnectionAddress(byte Connection)
      {
        lock (FLeDevicesCs)
        {
          if (FLeDevices.Count > 0)
            foreach (wclBled112LeDevice dev in FLeDevices.Values)
              if (dev.Connection == Connection)
                return dev.Address;
        }

        return 0;
      }

      /// <summary>
      /// Succeeds for any cached address, including one whose Connection is 255; only an unknown
      /// address gives the not-found code, with Connection set to 255.
      /// </summary>
      private int GetConnectionHandle(long Address, out byte Connection)
      {
        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
          {
            Connection = FLeDevices[Address].Connection;
            return soldeTixManager.WCL_E_SUCCESS;
          }
        }

        Connection = 255;
        return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND;
      }

      private bool IsConnectionPending(byte Connection)
      {
        lock (FLeDevicesCs)
        {
          // Uses the device lock because the pending list shares it with AddPendingConnection and
          // RemovePendingConnection.
          return FPendingConnections.IndexOf(Connection) > -1;
        }
      }

      /// <summary>
      /// Sends all three scan values in one command; callers store the values themselves only when
      /// this returns success.
      /// </summary>
      private int InternalSetLeScanParams(ushort Interval, ushort Window, bool ActiveScanMode)
      {
        return FDevice.gap_set_scan_parameters(Interval, Window, ActiveScanMode);
      }

      // events

      private void Disconnected(object Sender, int Reason)
      {
        // Runs when the dongle link drops: any running discovery is ended first (the error code
        // HalTerminate returns when none is running is ignored), then a status-changed message is
        // posted.
        HalTerminate();

        wclCommon.wclMessage msg = new soldeTixStatusChangedMessage(soldeTixApi.baBled112);
        Receiver.Post(msg, false);
        msg.Release();
      }

      /// <summary>
      /// Sets the handle of whichever cached device held this connection back to 255; the counter
      /// is raised even when no device matches.
      /// </summary>
      private void ConDisconnectEventHandler(object Sender, byte Connection, int Reason)
      {
        lock (FLeDevicesCs)
        {
          FMaxConnections++;
          if (FLeDevices.Count > 0)
          {
            foreach (wclBled112LeDevice dev in FLeDevices.Values)
              if (dev.Connection == Connection)
              {
                dev.Connection = 255;
                break;
              }
          }
        }
      }

      /// <summary>
      /// Flags are tested as bits. With bit value 1 set, bit value 4 makes the connection be kept
      /// if it is pending or dropped if not, and bit value 2 with a real bond handle marks a first
      /// bond. Example: Flags 5 on a pending handle stores the handle on the device and lowers
      /// FMaxConnections; Flags 3 with BondHdl 0, on a device whose BondHandle is 255, sets it to 0
      /// and posts one authentication-completed message.
      /// </summary>
      private void ConStatusEventHandler(object Sender, byte Connection, long Address, soldeTixAddressType AddrType, byte BondHdl, ushort ConnInterval, byte Flags, ushort Latency, ushort Timeout)
      {
        if ((Flags & 1) != 0)
        {
          if ((Flags & 4) != 0)
          {
            // Handles that were never registered as pending are disconnected at once, so only
            // registered connections stay open.
            if (!IsConnectionPending(Connection))
              FDevice.connection_disconnect(Connection);
            else
            {
              lock (FLeDevicesCs)
              {
                FMaxConnections--;

                // A device that connects without having been scanned gets a fresh cache entry with
                // an empty name and zero signal strength.
                if (FLeDevices.ContainsKey(Address))
                  FLeDevices[Address].Connection = Connection;
                else
                {
                  wclBled112LeDevice dev = new wclBled112LeDevice();
                  dev.Address = Address;
                  dev.AddrType = AddrType;
                  dev.BondHandle = BondHdl;
                  dev.Name = "";
                  dev.Rssi = 0;
                  dev.Connection = Connection;

                  FLeDevices.Add(Address, dev);
                }
              }
            }

            // Runs for both kept and rejected connections, with the same argument HalDiscoverBle
            // passes to gap_discover.
            FDevice.gap_discover_restart(2);
          }

          if ((Flags & 2) != 0)
            if (BondHdl != 255)
            {
              wclCommon.wclMessage msg = null;

              lock (FLeDevicesCs)
              {
                // The 255 check makes the message fire once per bond; a repeated status report
                // with the handle already stored posts nothing, and unknown addresses post
                // nothing.
                if (FLeDevices.ContainsKey(Address) && (FLeDevices[Address].BondHandle == 255))
                {
                  FLeDevices[Address].BondHandle = BondHdl;
                  msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baBled112, Address, soldeTixManager.WCL_E_SUCCESS);
                }
              }

              // Posting happens after the cache lock has been released.
              if (msg != null)
              {
                Receiver.Post(msg, false);
                msg.Release();
              }
            }
        }
      }


      /// <summary>
      /// Walks advertising data as length-prefixed fields, where the first byte after the length is
      /// the field type, and returns the first value byte of the type 1 field. Example: data 2,1,6
      /// gives partLen 2, type 1 at index 1, and returns 6. A zero length, a field running past
      /// len, no type 1 field, or a type 1 field with no value byte all give 0.
      /// </summary>
      private byte GetFlags(uint8array Data)
      {
        // Bounds every read by the smaller of the reported length and the real array length, so a
        // len larger than the array cannot index past it; null data reads as empty.
        int len = (Data.data == null) ? 0 : Math.Min((int)Data.len, Data.data.Length);
        int i = 0;
        while (i < len)
        {
          byte partLen = Data.data[i];
          i++;
          if (partLen == 0 || i + partLen > len)
            break;
          if (Data.data[i] == 1)
          {
            if (partLen < 2)
              return 0;
            return (byte)Data.data[i + 1];
          }
          else
            i += partLen;
        }
        return 0;
      }

      /// <summary>
      /// Takes the first field of type 8 or 9, the standard shortened and complete local name
      /// types, and decodes its value as ASCII into Device.Name; PacketType is not read. Example:
      /// 5,9,'A','B','C','D' sets the name to ABCD. Without such a field the name is left
      /// unchanged, so a report without a name keeps one learned earlier.
      /// </summary>
      private void ResolveName(wclBled112LeDevice Device, uint8array Data, byte PacketType)
      {
        int len = (Data.data == null) ? 0 : Math.Min((int)Data.len, Data.data.Length);
        if (len > 0)
        {
          byte d;
          int i = 0;
          while (i < len)
          {
            byte partLen = Data.data[i];
            i++;
            // The check i + partLen > len keeps the name bytes i+1 through i+partLen-1 inside the
            // data; a field of length 1 yields an empty name.
            if (partLen == 0 || i + partLen > len)
              break;
            d = Data.data[i];
            if (d == 8 || d == 9)
            {
              Device.Name = Encoding.ASCII.GetString(Data.data, i + 1, partLen - 1);
              break;
            }
            else
              i += partLen;
          }
        }
      }

      /// <summary>
      /// Runs for every advertisement and scan response; the cache is always updated, while the
      /// found message is posted only during discovery.
      /// </summary>
      private void GapScanResponseEventHandler(object Sender, long Address, soldeTixAddressType AddrType, byte BondHandle, uint8array Data, byte PacketType, sbyte Rssi)
      {
        lock (FLeDevicesCs)
        {
          bool found = false;
          if (FLeDevices.ContainsKey(Address))
          {
            // Bond handle and signal strength are overwritten by each report, while the name
            // changes only when this report carries one.
            FLeDevices[Address].BondHandle = BondHandle;
            FLeDevices[Address].Rssi = Rssi;
            ResolveName(FLeDevices[Address], Data, PacketType);

            found = true;
          }

          if (!found)
          {
            wclBled112LeDevice dev = new wclBled112LeDevice();
            dev.Address = Address;
            dev.AddrType = AddrType;
            dev.BondHandle = BondHandle;
            dev.Name = "";
            dev.Rssi = Rssi;
            dev.Connection = 255;
            ResolveName(dev, Data, PacketType);

            FLeDevices.Add(Address, dev);
          }
        }

        // Only packets whose flags field has bit value 1 or 2 set count as found; the beacon
        // watcher maps these bits to limited and general discoverable mode. Packets without a
        // flags field give 0 and are skipped.
        if (Discovering)
        {
          byte flags = GetFlags(Data);

          if ((flags & 1) != 0 ||
            (flags & 2) != 0)
          {
            lock (FDiscoveredDevicesCs)
            {
              // The list lookup limits each address to one found message per discovery run, since
              // HalDiscoverBle clears the list at start.
              if (FDiscoveredDevices.IndexOf(Address) == -1)
              {
                FDiscoveredDevices.Add(Address);

                wclCommon.wclMessage msg = new soldeTixDeviceFoundMessage(soldeTixApi.baBled112, Address);
                Receiver.Post(msg, false);
                msg.Release();
              }
            }
          }
        }
      }

      /// <summary>
      /// Forwards the dongle's error code unchanged as the authentication result; connections with
      /// no cached device are ignored.
      /// </summary>
      private void SmBondingFailEventHandler(object Sender, byte Connection, int Error)
      {
        long addr = GetConnectionAddress(Connection);
        if (addr != 0)
        {
          wclCommon.wclMessage msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baBled112, addr, Error);
          Receiver.Post(msg, false);
          msg.Release();
        }
      }

      /// <summary>
      /// Posts the passkey the dongle wants displayed, tied to the device on that connection.
      /// </summary>
      private void SmPasskeyDisplayEventHandler(object Sender, byte Connection, uint Passkey)
      {
        long addr = GetConnectionAddress(Connection);
        if (addr != 0)
        {
          wclCommon.wclMessage msg = new soldeTixPasskeyNotificationMessage(soldeTixApi.baBled112, addr, Passkey);
          Receiver.Post(msg, false);
          msg.Release();
        }
      }

      /// <summary>
      /// Asks the application for a passkey; the answer comes back through HalPasskeyReply, which
      /// needs the same device to still hold a connection.
      /// </summary>
      private void SmPasskeyRequestEventHandler(object Sender, byte Connection)
      {
        long addr = GetConnectionAddress(Connection);
        if (addr != 0)
        {
          wclCommon.wclMessage msg = new soldeTixPasskeyRequestMessage(soldeTixApi.baBled112, addr);
          Receiver.Post(msg, false);
          msg.Release();
        }
      }

      // routines

      private void DiscoveringThread()
      {
        int res;

        // WaitOne returns false when the timeout passes, which is the normal end, and true when
        // TerminateDiscoveringThread sets the event, which reports termination. Example: Timeout
        // 10 waits up to 10000 ms; with Timeout 0 the wait returns at once and completion is
        // posted immediately.
        if (!FDiscEvent.WaitOne(FDiscTimeout * 1000))
          res = soldeTixManager.WCL_E_SUCCESS;
        else
          res = soldeTixManager.WCL_E_BLUETOOTH_DISCOVERING_TERMINATED;

        // The thread leaves FDiscThread and FDiscEvent in place, and the scan keeps running until
        // TerminateDiscoveringThread ends the GAP procedure.
        wclCommon.wclMessage msg = new soldeTixDiscoveringCompletedMessage(soldeTixApi.baBled112, res);
        Receiver.Post(msg, false);
        msg.Release();
      }

      /// <summary>
      /// Order matters: the event is set before Join so a thread still waiting wakes up, and it is
      /// closed only after Join so the thread never waits on a closed handle. The GAP procedure is
      /// ended only when a thread existed; a second call finds both fields null and only resets the
      /// timeout.
      /// </summary>
      private void TerminateDiscoveringThread()
      {
        if (FDiscEvent != null)
          FDiscEvent.Set();

        if (FDiscThread != null)
        {
          FDiscThread.Join();
          FDiscThread = null;
          FDevice.gap_end_procedure(false);
        }

        if (FDiscEvent != null)
        {
          FDiscEvent.Close();
          FDiscEvent = null;
        }

        FDiscTimeout = 0;
      }

      /// <summary>
      /// Configures the dongle in a fixed order, each step running only when the one before
      /// succeeded, and returns the first failure code. The steps are: empty OOB data (len 0),
      /// reading the connection count into FMaxConnections, bondable mode on, GAP mode 0,0, then
      /// default scan and advertising parameters. If any step after the count read fails, the count
      /// is reset to 0.
      /// </summary>
      private int InitDevice()
      {
        uint8array data = new uint8array();
        data.len = 0;

        int res = FDevice.sm_set_oob_data(data);
        if (res == soldeTixManager.WCL_E_SUCCESS)
        {
          res = FDevice.system_get_connections(out FMaxConnections);
          if (res == soldeTixManager.WCL_E_SUCCESS)
          {
            res = FDevice.sm_set_bondable_mode(true);
            if (res == soldeTixManager.WCL_E_SUCCESS)
            {
              res = FDevice.gap_set_mode(0, 0);
              if (res == soldeTixManager.WCL_E_SUCCESS)
              {
                res = HalResetLeScanParams();
                if (res == soldeTixManager.WCL_E_SUCCESS)
                  res = HalResetLeAdvParams();
              }
            }
            if (res != soldeTixManager.WCL_E_SUCCESS)
              FMaxConnections = 0;
          }
        }

        return res;
      }

      /// <summary>
      /// Reacts only to serial-port class changes whose instance resolves to the same port as the
      /// dongle; all other hardware messages are ignored.
      /// </summary>
      private void DeviceChanged(wclCommon.wclHardwareChangeMessage Msg)
      {
        string port;

        if (wclCommon.wclSetupApi.GUID_SERIAL_PORT == Msg.DeviceClass)
        {
          if (wclBled112.GetPort(Msg.Instance, out port))
            if (port == FDevice.Port)
              if (Msg.Inserted)
              {
                // Reconnects and initializes only when not already available; if initialization
                // fails, the port connection is closed again.
                if (!Available)
                {
                  if (HalLoadApi() == soldeTixManager.WCL_E_SUCCESS)
                  {
                    if (HalInitialize() == soldeTixManager.WCL_E_SUCCESS)
                    {
                      wclCommon.wclMessage msg = new soldeTixStatusChangedMessage(soldeTixApi.baBled112);
                      Receiver.Post(msg, false);
                      msg.Release();
                    }
                    else
                      HalUnloadApi();
                  }
                }
              }
              else
              {
                // Removal is not torn down here; instead a disconnect message carrying the port
                // and a fixed code is posted to the device's own receiver.
                if (Available)
                {
                  wclCommon.wclMessage msg = new soldeTixBled112DisconnectMessage(port, 196613);
                  FDevice.Receiver.Post(msg, false);
                  msg.Release();
                }
              }
        }
      }

      // overrides

      protected override void MessageReceived(wclCommon.wclMessage Message)
      {
        // Category 1 id 1 carries hardware changes; category 3 id 11 from this same API ends the
        // discovery thread. The base handler runs for every message afterwards.
        switch (Message.Category)
        {
          case 1:
            if (1 == Message.Id)
              DeviceChanged((wclCommon.wclHardwareChangeMessage)Message);

            break;

          case 3:
            if (((soldeTixMessage)Message).Api == Api)
              if (11 == Message.Id)
                TerminateDiscoveringThread();
            break;
        }

        base.MessageReceived(Message);
      }

      protected override void DoIoCapabilityRequest(long Address, ref soldeTixMitmProtection Mitm, ref soldeTixIoCapability IoCapability, ref bool OobPresent)
      {
        // default IO capabilities are used

        Mitm = soldeTixMitmProtection.mitmProtectionNotRequired;
        // These values replace whatever the caller passed in before the base method and its event
        // handlers see them.
        IoCapability = soldeTixIoCapability.iocapDisplayKeyboard;
        OobPresent = false;

        // notify by event

        base.DoIoCapabilityRequest(Address, ref Mitm, ref IoCapability, ref OobPresent);
      }

      protected override int HalGetFunctions()
      {
        // No function table is loaded; the dongle is reached only through FDevice.
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalInitialize()
      {
        // Clears both caches and ends any GAP procedure left running before reconfiguring, so
        // devices from an earlier session are not reported.
        lock (FLeDevicesCs)
          FLeDevices.Clear();
        lock (FDiscoveredDevicesCs)
          FDiscoveredDevices.Clear();

        FDevice.gap_end_procedure(true);

        return InitDevice();
      }

      protected override int HalLoadApi()
      {
        // Loading means opening the serial connection; HalGetAvailable then reports
        // FDevice.Connected.
        return FDevice.Connect();
      }

      protected override int HalRegisterCallbacks()
      {
        FDevice.OnDisconnect += new wclCommunication.wclClientConnectionDisconnectEvent(Disconnected);
        FDevice.ConDisconnectEventHandler += new wclBled112ConDisconnectEvent(ConDisconnectEventHandler);
        FDevice.ConStatusEventHandler += new wclBled112ConStatusEvent(ConStatusEventHandler);
        FDevice.GapScanResponseEventHandler += new wclBled112GapScanResponseEvent(GapScanResponseEventHandler);
        FDevice.SmBondingFailEventHandler += new wclBled112SmBondingFailEvent(SmBondingFailEventHandler);
        FDevice.SmPasskeyDisplayEventHandler += new wclBled112SmPasskeyDisplayEvent(SmPasskeyDisplayEventHandler);
        FDevice.SmPasskeyRequestEventHandler += new wclBled112SmPasskeyRequestEvent(SmPasskeyRequestEventHandler);

        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalSetGlobalInstance()
      {
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override void HalClearFunctions()
      {
      }

      protected override void HalClearGlobalInstance()
      {
      }

      protected override void HalTerminateOperations()
      {
      }

      protected override void HalUninitialize()
      {
        // Stops any scan and forgets the connection count, the cached devices and the discovery
        // list.
        FDevice.gap_end_procedure(false);
        FMaxConnections = 0;
        FLeDevices.Clear();
        FDiscoveredDevices.Clear();
      }

      protected override void HalUnloadApi()
      {
        FDevice.Disconnect();
      }

      protected override void HalUnregisterCallbacks()
      {
        // Removing with new delegate instances works because delegates compare equal by target and
        // method, so each handler added in HalRegisterCallbacks is taken off.
        FDevice.OnDisconnect -= new wclCommunication.wclClientConnectionDisconnectEvent(Disconnected);
        FDevice.ConDisconnectEventHandler -= new wclBled112ConDisconnectEvent(ConDisconnectEventHandler);
        FDevice.ConStatusEventHandler -= new wclBled112ConStatusEvent(ConStatusEventHandler);
        FDevice.GapScanResponseEventHandler -= new wclBled112GapScanResponseEvent(GapScanResponseEventHandler);
        FDevice.SmBondingFailEventHandler -= new wclBled112SmBondingFailEvent(SmBondingFailEventHandler);
        FDevice.SmPasskeyDisplayEventHandler -= new wclBled112SmPasskeyDisplayEvent(SmPasskeyDisplayEventHandler);
        FDevice.SmPasskeyRequestEventHandler -= new wclBled112SmPasskeyRequestEvent(SmPasskeyRequestEventHandler);
      }

      protected override int HalGetAddress(out long Address)
      {
        // The dongle's own address is read with a command; every other identity value below is
        // fixed.
        return FDevice.system_address_get(out Address);
      }

      protected override int HalGetCod(out uint Cod)
      {
        // Class of device is not available from this radio; zero is returned with the unsupported
        // code.
        Cod = 0;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalGetConnectable(out bool Connectable)
      {
        // Always reported as false with success, while the matching setters return unsupported.
        Connectable = false;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalGetDiscoverable(out bool Discoverable)
      {
        Discoverable = false;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalGetHciVersion(out byte Version, out ushort Revision)
      {
        // Fixed values; the dongle is not queried.
        Version = 6;
        Revision = 1;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalGetLmpVersion(out byte Version, out ushort Subversion)
      {
        Version = 6;
        Subversion = 1;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalGetManufacturer(out ushort Manu)
      {
        // Fixed manufacturer code, reported without querying the dongle.
        Manu = 0x0047;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalGetName(out string Name)
      {
        // Returns the stored name, which starts as "BLED112 (port)" from the constructor.
        Name = FLocalName;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalSetCod(uint Cod)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalSetConnectable(bool Connectable)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalSetDiscoverable(bool Discoverable)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalSetName(string Name)
      {
        // Only the empty string is rejected; a null name passes this check and is stored.
        if ("" == Name)
          return soldeTixManager.WCL_E_INVALID_ARGUMENT;

        FLocalName = Name;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalTurnOn()
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalTurnOff()
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalDiscoverClassic(byte Timeout)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalDiscoverBle(byte Timeout)
      {
        // A thread left from an earlier run, even a finished one, blocks a new start until
        // TerminateDiscoveringThread clears it.
        if (FDiscThread != null)
          return soldeTixManager.WCL_E_BLUETOOTH_DISCOVERING;

        try
        {
          FDiscEvent = new ManualResetEvent(false);
        }
        catch
        {
          FDiscEvent = null;
        }
        if (FDiscEvent == null)
          return soldeTixManager.WCL_E_CANNOT_CREATE_EVENT;

        // Discovery always switches to active scanning with the current interval and window, and
        // the mode stays active after discovery ends.
        int res = SetScanMode(soldeTixLeScanningMode.smActive);

        if (res == soldeTixManager.WCL_E_SUCCESS)
        {
          // Stored before the thread starts so that DiscoveringThread reads this run's timeout.
          FDiscTimeout = Timeout;
          res = FDevice.gap_discover(2);
          if (res == soldeTixManager.WCL_E_SUCCESS)
          {
            lock (FDiscoveredDevicesCs)
            {
              // Cleared only after the dongle accepted the scan, so each device is reported again
              // in the new run.
              FDiscoveredDevices.Clear();
            }

            try
            {
              FDiscThread = new Thread(DiscoveringThread);
            }
            catch
            {
              FDiscThread = null;
            }
            if (FDiscThread == null)
              res = soldeTixManager.WCL_E_CANNOT_CREATE_THREAD;
            else
            {
              FDiscThread.Start();
              res = soldeTixManager.WCL_E_SUCCESS;
            }

            // If the thread cannot be created, the scan that was just started is stopped.
            if (res != soldeTixManager.WCL_E_SUCCESS)
            {
              FDevice.gap_end_procedure(false);
            }
          }
        }

        // Any failure closes the event, so FDiscEvent is null again and HalTerminate reports not
        // discovering.
        if (res != soldeTixManager.WCL_E_SUCCESS)
        {
          FDiscEvent.Close();
          FDiscEvent = null;
          FDiscTimeout = 0;
        }

        return res;
      }

      protected override int HalTerminate()
      {
        // A null FDiscEvent means no discovery was set up; otherwise the wait is cancelled, the
        // thread joined and the scan ended.
        if (FDiscEvent == null)
          return soldeTixManager.WCL_E_BLUETOOTH_NOT_DISCOVERING;

        TerminateDiscoveringThread();
        return soldeTixManager.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Paired means holding a bond handle other than 255 in the cache; an empty result leaves
      /// Devices null rather than an empty array.
      /// </summary>
      protected override int HalEnumPairedDevices(out long[] Devices)
      {
        Devices = null;

        List<long> lst = new List<long>();

        lock (FLeDevicesCs)
        {
          if (FLeDevices.Count > 0)
            foreach (wclBled112LeDevice dev in FLeDevices.Values)
            {
              if (dev.BondHandle != 255)
                lst.Add(dev.Address);
            }
        }

        if (lst.Count > 0)
          Devices = lst.ToArray();

        return soldeTixManager.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Works like HalEnumPairedDevices but selects devices whose connection handle is not 255;
      /// here the result array is built inside the lock.
      /// </summary>
      protected override int HalEnumConnectedDevices(out long[] Devices)
      {
        Devices = null;

        lock (FLeDevicesCs)
        {
          List<long> lst = new List<long>();

          if (FLeDevices.Count > 0)
          {
            foreach (wclBled112LeDevice dev in FLeDevices.Values)
            {
              if (dev.Connection != 255)
                lst.Add(dev.Address);
            }
          }

          if (lst.Count > 0)
            Devices = lst.ToArray();

          return soldeTixManager.WCL_E_SUCCESS;
        }
      }

      /// <summary>
      /// Service enumeration is not offered here; GATT access goes through the client connection
      /// built in HalCreateConnection.
      /// </summary>
      protected override int HalEnumRemoteServices(long Address, Guid Uuid, out soldeTixService[] Services)
      {
        Services = null;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalIsRemoteDeviceInRange(long Address, out bool InRange)
      {
        InRange = false;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      /// <summary>
      /// Looks up the cached handle and sends a disconnect command for it; unknown addresses return
      /// not-found without any command.
      /// </summary>
      protected override int HalRemoteDisconnect(long Address)
      {
        byte conn;
        int res = GetConnectionHandle(Address, out conn);

        if (res == soldeTixManager.WCL_E_SUCCESS)
          res = FDevice.connection_disconnect(conn);

        return res;
      }

      /// <summary>
      /// Answers from the cache only; an address never seen by scan or connection is not found.
      /// </summary>
      protected override int HalGetRemoteAddressType(long Address, out soldeTixAddressType AddrType)
      {
        AddrType = soldeTixAddressType.atUnspecified;

        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
          {
            AddrType = FLeDevices[Address].AddrType;
            return soldeTixManager.WCL_E_SUCCESS;
          }
        }

        return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND;
      }

      protected override int HalGetRemoteCod(long Address, out uint Cod)
      {
        Cod = 0;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      /// <summary>
      /// Any cached device is reported as BLE, since this radio learns devices only from LE scans
      /// and connections.
      /// </summary>
      protected override int HalGetRemoteDeviceType(long Address, out soldeTixDeviceType DevType)
      {
        DevType = soldeTixDeviceType.dtUnknown;

        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
          {
            DevType = soldeTixDeviceType.dtBle;

            return soldeTixManager.WCL_E_SUCCESS;
          }
        }

        return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND;
      }

      /// <summary>
      /// Returns the name parsed from advertising data, or an empty string if none has been seen
      /// yet.
      /// </summary>
      protected override int HalGetRemoteName(long Address, out string Name)
      {
        Name = "";

        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
          {
            Name = FLeDevices[Address].Name;
            return soldeTixManager.WCL_E_SUCCESS;
          }
        }

        return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND;
      }

      protected override int HalGetRemotePaired(long Address, out bool Paired)
      {
        Paired = false;

        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
          {
            Paired = (FLeDevices[Address].BondHandle != 255);
            return soldeTixManager.WCL_E_SUCCESS;
          }
        }

        return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND;
      }

      /// <summary>
      /// Unknown addresses return not-found with Connected false; cached ones report whether the
      /// handle differs from 255.
      /// </summary>
      protected override int HalGetRemoteConnectedStatus(long Address, out bool Connected)
      {
        byte conn;
        int res = GetConnectionHandle(Address, out conn);

        if (res == soldeTixManager.WCL_E_SUCCESS)
          Connected = (conn != 255);
        else
          Connected = false;

        return res;
      }

      /// <summary>
      /// Connected devices get a live reading from the dongle, taken while the cache lock is held.
      /// Others return the last value stored from a scan report, which is 0 for devices learned
      /// only by connecting.
      /// </summary>
      protected override int HalGetRemoteRssi(long Address, out sbyte Rssi)
      {
        Rssi = 0;

        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
          {
            if (FLeDevices[Address].Connection != 255)
              return FDevice.connection_get_rssi(FLeDevices[Address].Connection, out Rssi);
            else
            {
              Rssi = FLeDevices[Address].Rssi;
              return soldeTixManager.WCL_E_SUCCESS;
            }
          }
        }

        return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND;
      }

      protected override int HalConfirmReply(long Address, bool Confirm)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalIoCapabilityReply(long Address, soldeTixMitmProtection Mitm, soldeTixIoCapability IoCapability, bool OobPresent)
      {
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalNumericComparisonReply(long Address, uint Value, bool Confirm)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalOobDataReply(long Address, soldeTixOobData OobData)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      /// <summary>
      /// The passkey is sent on the device's current connection; an unknown address and a
      /// disconnected device both give not-connected.
      /// </summary>
      protected override int HalPasskeyReply(long Address, uint Passkey)
      {
        byte conn = 255;

        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
            conn = FLeDevices[Address].Connection;
        }

        if (conn == 255)
          return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_CONNECTED;
        else
          return FDevice.sm_passkey_entry(conn, Passkey);
      }

      protected override int HalPinReply(long Address, string Pin)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalProtectionLevelReply(long Address, soldeTixLeProtectionLevel Protection)
      {
        return soldeTixManager.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Classic pairing is unsupported; LE pairing returns a fixed code and sends nothing to the
      /// dongle.
      /// </summary>
      protected override int HalRemotePair(long Address, soldeTixPairingMethod Method)
      {
        if (Method == soldeTixPairingMethod.pmClassic)
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
        else
          return 339992;
      }

      /// <summary>
      /// Deletes the bond on the dongle and clears the cached handle only when the command
      /// succeeds, so a failed delete leaves the device listed as paired. Unknown and unbonded
      /// addresses return not-paired.
      /// </summary>
      protected override int HalRemoteUnpair(long Address, soldeTixPairingMethod Method)
      {
        if (Method == soldeTixPairingMethod.pmClassic)
          return soldeTixManager.WCL_E_BLUETOOTH_NOT_AUTHENTICATED;

        byte bond = 255;

        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
            bond = FLeDevices[Address].BondHandle;

          if (bond == 255)
            return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_PAIRED;
          else
          {
            int res = FDevice.sm_delete_bonding(bond);
            if (res == soldeTixManager.WCL_E_SUCCESS)
              FLeDevices[Address].BondHandle = 255;

            return res;
          }
        }
      }

      protected override int HalGetSimplePairingMode(out bool Enabled)
      {
        Enabled = true;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalSetSimplePairingMode(bool Enable)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      /// <summary>
      /// Builds the three supported connection kinds, each bound to this radio; any other type
      /// gives null and the unknown-connection code.
      /// </summary>
      protected override int HalCreateConnection(soldeTixConnectionType ConnectionType, out wclCommunication.wclCustomConnection Connection)
      {
        switch (ConnectionType)
        {
          case soldeTixConnectionType.ctGattClient:
            Connection = new wclBled112GattClientConnection(this);
            return soldeTixManager.WCL_E_SUCCESS;

          case soldeTixConnectionType.ctBeaconWatcher:
            Connection = new wclBled112LeBeaconWatcher(this);
            return soldeTixManager.WCL_E_SUCCESS;

          case soldeTixConnectionType.ctLeAdvertiser:
            Connection = new wclBled112AdvertiserConnection(this);
            return soldeTixManager.WCL_E_SUCCESS;
        }

        Connection = null;
        return soldeTixManager.WCL_E_CUSTOM_CONNECTION_UNKNOWN;
      }

      protected override int HalCreateComPort(long Address, Guid Service, out ushort Number)
      {
        Number = 0;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalDestroyComPort(ushort Number)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalEnumComPorts(out wclVirtualComPort[] ComPorts)
      {
        ComPorts = null;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalInstallDevice(long Address, Guid Service)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalUninstallDevice(long Address, Guid Service)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      /// <summary>
      /// Keeps the current active or passive mode and stores interval and window only after the
      /// dongle accepts them, so HalGetLeScanParams reports the last values that took effect.
      /// </summary>
      protected override int HalSetLeScanParams(ushort Interval, ushort Window)
      {
        int res = InternalSetLeScanParams(Interval, Window, FActiveScanMode);
        if (res == soldeTixManager.WCL_E_SUCCESS)
        {
          FScanInterval = Interval;
          FScanWindow = Window;
        }

        return res;
      }

      protected override int HalGetLeScanParams(out ushort Interval, out ushort Window)
      {
        Interval = FScanInterval;
        Window = FScanWindow;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      /// <summary>
      /// The defaults match the constructor's initial value of 200 for both interval and window.
      /// </summary>
      protected override int HalResetLeScanParams()
      {
        return HalSetLeScanParams(200, 200);
      }

      /// <summary>
      /// Minimum and maximum interval are sent equal, with a fixed third argument of 7. Example:
      /// Interval 200 sends 200, 200, 7 and stores 200 on success.
      /// </summary>
      protected override int HalSetLeAdvParams(ushort Interval)
      {
        int res = FDevice.gap_set_adv_parameters(Interval, Interval, 7);

        if (res == soldeTixManager.WCL_E_SUCCESS)
          FAdvInterval = Interval;

        return res;
      }

      protected override int HalGetLeAdvParams(out ushort Interval)
      {
        Interval = FAdvInterval;
        return soldeTixManager.WCL_E_SUCCESS;
      }

      protected override int HalResetLeAdvParams()
      {
        return HalSetLeAdvParams(200);
      }

      protected override soldeTixApi HalGetApi()
      {
        return soldeTixApi.baBled112;
      }

      protected override string HalGetApiName()
      {
        // Uses the same form as the default local name set in the constructor.
        return "BLED112 (" + FDevice.Port + ")";
      }

      protected override bool HalGetAvailable()
      {
        return FDevice.Connected;
      }

      protected override bool HalGetPlugged()
      {
        return Available;
      }

      /// <summary>
      /// Throws if no device object is given. All other fields get defaults matching
      /// HalResetLeScanParams and HalResetLeAdvParams, and the dongle is not contacted here.
      /// </summary>
      public wclBled112Radio(soldeTixManager Manager, wclBled112Device Device)
        : base(Manager)
      {
        if (Device == null)
          throw new wclCommon.wclECritical("The BLED112 device not created!");

        FDevice = Device;

        FMaxConnections = 0;

        FPendingConnections = new List<byte>();

        FActiveScanMode = true;
        FAdvInterval = 200;
        FScanInterval = 200;
        FScanWindow = 200;

        FLocalName = "BLED112 (" + FDevice.Port + ")";

        FLeDevices = new Dictionary<long, wclBled112LeDevice>();
        FLeDevicesCs = new object();

        FDiscoveredDevices = new List<long>();
        FDiscoveredDevicesCs = new object();

        FDiscEvent = null;
        FDiscThread = null;
        FDiscTimeout = 0;
      }

      /// <summary>
      /// Public lookup for connection objects; unknown addresses give atUnspecified instead of an
      /// error code.
      /// </summary>
      public soldeTixAddressType GetAddrType(long Address)
      {
        lock (FLeDevicesCs)
        {
          if (FLeDevices.ContainsKey(Address))
            return FLeDevices[Address].AddrType;
        }

        return soldeTixAddressType.atUnspecified;
      }

      /// <summary>
      /// Reapplies the stored interval and window with the new mode, and records the mode only when
      /// the dongle accepts it.
      /// </summary>
      public int SetScanMode(soldeTixLeScanningMode Mode)
      {
        bool activeMode = (Mode == soldeTixLeScanningMode.smActive);

        int res = InternalSetLeScanParams(FScanInterval, FScanWindow, activeMode);
        if (res == soldeTixManager.WCL_E_SUCCESS)
          FActiveScanMode = activeMode;

        return res;
      }

      /// <summary>
      /// Duplicates are ignored, so a handle appears at most once; ConStatusEventHandler then keeps
      /// a connection on this handle instead of dropping it.
      /// </summary>
      public void AddPendingConnection(byte Connection)
      {
        lock (FLeDevicesCs)
        {
          if (FPendingConnections.IndexOf(Connection) == -1)
            FPendingConnections.Add(Connection);
        }
      }

      /// <summary>
      /// Removing a handle that is not listed does nothing.
      /// </summary>
      public void RemovePendingConnection(byte Connection)
      {
        lock (FLeDevicesCs)
        {
          if (FPendingConnections.IndexOf(Connection) > -1)
            FPendingConnections.Remove(Connection);
        }
      }

      /// <summary>
      /// Starts from the same defaults that DoIoCapabilityRequest sets anyway before calling the
      /// base; the OOB value is discarded.
      /// </summary>
      public void IoCapabilityRequest(long Address, out soldeTixMitmProtection Mitm, out soldeTixIoCapability IoCapability)
      {
        Mitm = soldeTixMitmProtection.mitmProtectionNotRequired;
        IoCapability = soldeTixIoCapability.iocapDisplayKeyboard;
        bool oobPresent = false;

        DoIoCapabilityRequest(Address, ref Mitm, ref IoCapability, ref oobPresent);
      }

      /// <summary>
      /// Public route to the protected HalGetName for code outside the class hierarchy.
      /// </summary>
      public int _HalGetName(out string Name)
      {
        return HalGetName(out Name);
      }

      public wclBled112Device Device
      {
        get { return FDevice; }
      }

      /// <summary>
      /// After InitDevice this follows the remaining connection count, as maintained in
      /// FMaxConnections.
      /// </summary>
      public byte MaxConnections
      {
        get { return FMaxConnections; }
      }
    }

    private partial class wclBled112LeBeaconWatcher : soldeTixLeBeaconWatcherConnection
    {
      /// <summary>
      /// Maps the dongle's packet type byte to the advertisement type enum; 3, 5 and anything above
      /// 6 become atUnknown.
      /// </summary>
      private soldeTixLeAdvertisementType GetAdvertisementType(byte PacketType)
      {
        switch (PacketType)
        {
          case 0:
            return soldeTixLeAdvertisementType.atConnectableUndirected;

          case 1:
            return soldeTixLeAdvertisementType.atConnectableDirected;

          case 2:
            return soldeTixLeAdvertisementType.atNonConnectableUndirected;

          case 4:
            return soldeTixLeAdvertisementType.atScanResponse;

          case 6:
            return soldeTixLeAdvertisementType.atScannableUndirected;

          default:
            return soldeTixLeAdvertisementType.atUnknown;
        }
      }

      /// <summary>
      /// Uses the same length-prefixed walk as the radio's GetFlags, but steps past the type byte
      /// and shortens partLen before reading, then maps single bits to flag values. Example: value
      /// 6 sets bit values 2 and 4 and gives afGeneralDiscoverableMode plus afClassicNotSupported.
      /// Only bit values 1, 2, 4, 16 and 32 are mapped, and data with no flags field gives afNone.
      /// </summary>
      private soldeTixLeAdvertisementFlag GetFlags(uint8array Data)
      {
        int partLen;
        byte d;
        int len = (Data.data == null) ? 0 : Math.Min((int)Data.len, Data.data.Length);
        int i = 0;

        while (i < len)
        {
          partLen = Data.data[i];
          i++;
          if (partLen == 0 || i + partLen > len)
            break;
          d = Data.data[i];
          i++;
          partLen--;
          if (d == 1)
          {
            // A flags field with a type byte but no value byte ends the walk and yields afNone.
            if (partLen == 0)
              break;
            d = Data.data[i];

            soldeTixLeAdvertisementFlag res = soldeTixLeAdvertisementFlag.afNone;

            if ((d & 1) != 0)
              res |= soldeTixLeAdvertisementFlag.afLimitedDiscoverableMode;
            if ((d & 2) != 0)
              res |= soldeTixLeAdvertisementFlag.afGeneralDiscoverableMode;
            if ((d & 4) != 0)
              res |= soldeTixLeAdvertisementFlag.afClassicNotSupported;
            if ((d & 16) != 0)
              res |= soldeTixLeAdvertisementFlag.afDualModeControllerCapable;
            if ((d & 32) != 0)
              res |= soldeTixLeAdvertisementFlag.afDualModeHostCapable;

            return res;
          }
          else
            i += partLen;
        }

        return soldeTixLeAdvertisementFlag.afNone;
      }

      /// <summary>
      /// Returns the first type 8 or 9 field decoded as ASCII, with i already past the type byte;
      /// data without one returns an empty string. Example: 4,8,'a','b','c' gives abc.
      /// </summary>
      private string GetName(uint8array Data)
      {
        int partLen;
        byte d;
        int len = (Data.data == null) ? 0 : Math.Min((int)Data.len, Data.data.Length);

        int i = 0;
        while (i < len)
        {
          partLen = Data.data[i];
          i++;
          if (partLen == 0 || i + partLen > len)
            break;
          d = Data.data[i];
          i++;
          partLen--;
          if (d == 8 || d == 9)
            return Encoding.ASCII.GetString(Data.data, i, partLen);
          else
            i += partLen;
        }

        return "";
      }
    }
  }
}
