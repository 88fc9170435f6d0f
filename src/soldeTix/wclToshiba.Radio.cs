/*
 * Implements the radio operations for the stack by overriding soldeTixRadio's Hal methods on top
 * of the wrappers. Most methods convert the library's long address to a 6-byte array with
 * wclConvertAddress, call one wrapper, and turn a false result into a library code with
 * wclDecodeToshibaError. Link queries share GetConnectedDevices, which copies the stack's
 * connected-device list, and GetConnectHandle, which finds a device's link handle in that list.
 * HalRemotePair prepares FLegacyPairing, FPin and an event before starting PairThreadProc on its
 * own thread. HalCreateComPort ties a claimed COM number, a stack port and auto-connect info
 * together, and undoes them on failure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using wclCommon;
using wclCommunication;
using wclSerial;

using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace soldeTix
{
  internal static partial class wclToshiba
  {
    // wclToshibaRadio: remote device, pairing, connection and COM port
    // functions. The stack is classic only: LE functions are not supported.
    private partial class wclToshibaRadio : soldeTixRadio
    {
      #region Helpers

      // Reads the connected devices list of the stack.
      private int GetConnectedDevices(out BTCONNECTDEVLIST DeviceList)
      {
        // DeviceList keeps this default value when the stack reports success but returns no
        // buffer, and the result is still WCL_E_SUCCESS.
        DeviceList = new BTCONNECTDEVLIST();

        IntPtr Buffer;
        int Error;
        if (!BtGetConnectedDeviceList2(out Buffer, out Error))
          return wclDecodeToshibaError(Error);

        if (Buffer != IntPtr.Zero)
        {
          // The list is built from the buffer before BtMemFree releases it, so nothing may read
          // Buffer afterwards.
          DeviceList = new BTCONNECTDEVLIST(Buffer);
          BtMemFree(Buffer);
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      // Finds the ACL connection handle of the connected device.
      private int GetConnectHandle(long Address, out ushort Handle)
      {
        Handle = 0;

        BTCONNECTDEVLIST DeviceList;
        int Res = GetConnectedDevices(out DeviceList);
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;

        // Searches the list in order, comparing each entry's address as a long, and the first
        // match wins.
        for (uint i = 0; i < DeviceList.dwDevNum; i++)
        {
          if (wclConvertAddress(DeviceList.BtConnectDev[i].BdAddr) == Address)
          {
            Handle = DeviceList.BtConnectDev[i].wConnectHandle;
            return wclErrors.WCL_E_SUCCESS;
          }
        }

        // No match means the device has no link. This is reported as the decoded
        // TOSBTAPI_ERROR_CONNECTION, which HalRemoteDisconnect and HalGetRemoteRssi return
        // unchanged.
        return wclDecodeToshibaError(TOSBTAPI_ERROR_CONNECTION);
      }

      #endregion

      #region Remote device

      protected override int HalRemoteDisconnect(long Address)
      {
        ushort Handle;
        // The link handle is needed only to choose channels to close. A device without a link
        // fails here, before the channel list is read.
        int Res = GetConnectHandle(Address, out Handle);
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;

        IntPtr Buffer;
        int Error;
        if (!BtGetCIDList2(out Buffer, out Error))
          return wclDecodeToshibaError(Error);

        bool Found = false;
        if (Buffer != IntPtr.Zero)
        {
          BTCONNECTINFOLIST CidList = new BTCONNECTINFOLIST(Buffer);
          BtMemFree(Buffer);

          // Disconnects every channel that runs over the device's link.
          for (uint i = 0; i < CidList.dwCIDNum; i++)
          {
            if (CidList.BtConnectInfo[i].wConnectHandle == Handle)
            {
              Found = true;
              // A failing disconnect does not stop the loop. Res keeps the decoded error of the
              // last failure while the remaining channels are still closed.
              if (!BtDisconnect(CidList.BtConnectInfo[i].wCID, out Error))
                Res = wclDecodeToshibaError(Error);
            }
          }
        }

        // No channel runs over the link: nothing was disconnected.
        if (!Found)
          return wclDecodeToshibaError(TOSBTAPI_ERROR_CONNECTION);
        return Res;
      }

      /// <summary>
      /// Both type queries answer with fixed classic values, without asking the stack, and succeed
      /// for any address.
      /// </summary>
      protected override int HalGetRemoteAddressType(long Address, out soldeTixAddressType AddrType)
      {
        AddrType = soldeTixAddressType.atClassic;
        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalGetRemoteCod(long Address, out uint Cod)
      {
        byte[] Addr;
        wclConvertAddress(Address, out Addr);

        int Error;
        if (BtGetRemoteClassOfDevice(Addr, out Cod, out Error))
          return wclErrors.WCL_E_SUCCESS;
        return wclDecodeToshibaError(Error);
      }

      protected override int HalGetRemoteDeviceType(long Address, out soldeTixDeviceType DevType)
      {
        DevType = soldeTixDeviceType.dtClassic;
        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalGetRemoteName(long Address, out string Name)
      {
        Name = "";

        byte[] Addr;
        wclConvertAddress(Address, out Addr);

        // The array has two bytes beyond WCL_MAX_BT_NAME_LEN and starts zeroed, so the bytes after
        // a shorter name are NULs.
        byte[] NameArray = new byte[soldeTixLocal.WCL_MAX_BT_NAME_LEN + 2];
        int Error;
        if (!BtGetRemoteName(Addr, NameArray, out Error))
          return wclDecodeToshibaError(Error);

        // The whole array is decoded as UTF-8 and trailing NULs are trimmed. For example, the
        // bytes 'P','C',0,0,… give "PC".
        Name = System.Text.Encoding.UTF8.GetString(NameArray).TrimEnd('\0');
        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalGetRemotePaired(long Address, out bool Paired)
      {
        Paired = false;

        long[] Devices;
        // Pairing state comes from the paired-device list rather than a per-device query. On
        // error, Paired stays false and the error is returned, and a null list counts as not
        // paired.
        int Res = HalEnumPairedDevices(out Devices);
        if (Res == wclErrors.WCL_E_SUCCESS && Devices != null)
          Paired = Array.IndexOf(Devices, Address) >= 0;

        return Res;
      }

      protected override int HalGetRemoteConnectedStatus(long Address, out bool Connected)
      {
        Connected = false;

        BTCONNECTDEVLIST DeviceList;
        int Res = GetConnectedDevices(out DeviceList);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          // Unlike GetConnectHandle, a device that is not found is not an error here: Connected
          // stays false and the result is success.
          for (uint i = 0; i < DeviceList.dwDevNum; i++)
          {
            if (wclConvertAddress(DeviceList.BtConnectDev[i].BdAddr) == Address)
            {
              Connected = true;
              break;
            }
          }
        }

        return Res;
      }

      protected override int HalGetRemoteRssi(long Address, out sbyte Rssi)
      {
        Rssi = 0;

        ushort Handle;
        // RSSI needs an active link. Without one, the connection error from GetConnectHandle is
        // returned and Rssi stays 0.
        int Res = GetConnectHandle(Address, out Handle);
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;

        int Error;
        if (BtGetRSSI(Handle, out Rssi, out Error))
          return wclErrors.WCL_E_SUCCESS;
        return wclDecodeToshibaError(Error);
      }

      #endregion

      #region Pairing

      /// <summary>
      /// Confirm, numeric comparison, OOB, passkey and LE protection replies all return
      /// WCL_E_BLUETOOTH_UNSUPPORTED. Only IO capability and PIN replies reach the stack.
      /// </summary>
      protected override int HalConfirmReply(long Address, bool Confirm)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalIoCapabilityReply(long Address, soldeTixMitmProtection Mitm,
        soldeTixIoCapability IoCapability, bool OobPresent)
      {
        byte IoCap;
        // Any capability other than the three listed, including an out-of-range value, is sent as
        // no input and no output.
        switch (IoCapability)
        {
          case soldeTixIoCapability.iocapDisplayOnly:
            IoCap = TOSBTAPI_IOCAPABILITY_DISPLAYONLY;
            break;
          case soldeTixIoCapability.iocapDisplayYesNo:
            IoCap = TOSBTAPI_IOCAPABILITY_DISPLAYYESNO;
            break;
          case soldeTixIoCapability.iocapKeyboardOnly:
            IoCap = TOSBTAPI_IOCAPABILITY_KEYBOARDONLY;
            break;
          default:
            IoCap = TOSBTAPI_IOCAPABILITY_NOINPUTOUTPUT;
            break;
        }

        byte Auth;
        // Example: mitmProtectionRequiredBonding gives TOSBTAPI_DEDICATEDBONDING_MITM_ON. The
        // default branch takes every value not listed and sends general bonding with MITM on.
        switch (Mitm)
        {
          case soldeTixMitmProtection.mitmProtectionNotRequired:
            Auth = TOSBTAPI_NOBONDING_MITM_OFF;
            break;
          case soldeTixMitmProtection.mitmProtectionRequired:
            Auth = TOSBTAPI_NOBONDING_MITM_ON;
            break;
          case soldeTixMitmProtection.mitmProtectionNotRequiredBonding:
            Auth = TOSBTAPI_DEDICATEDBONDING_MITM_OFF;
            break;
          case soldeTixMitmProtection.mitmProtectionRequiredBonding:
            Auth = TOSBTAPI_DEDICATEDBONDING_MITM_ON;
            break;
          case soldeTixMitmProtection.mitmProtectionNotRequiredGeneralBonding:
            Auth = TOSBTAPI_GENERALBONDING_MITM_OFF;
            break;
          default:
            Auth = TOSBTAPI_GENERALBONDING_MITM_ON;
            break;
        }

        byte[] Addr;
        wclConvertAddress(Address, out Addr);

        int Error;
        // The OOB byte is chosen from OobPresent, and the address is the one converted just above.
        if (BtSetIOCapabilityResponse(Addr, IoCap,
          OobPresent ? TOSBTAPI_OOBDATAPRESENT_ON : TOSBTAPI_OOBDATAPRESENT_OFF, Auth, out Error))
        {
          return wclErrors.WCL_E_SUCCESS;
        }
        return wclDecodeToshibaError(Error);
      }

      protected override int HalNumericComparisonReply(long Address, uint Value, bool Confirm)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalOobDataReply(long Address, soldeTixOobData OobData)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalPasskeyReply(long Address, uint Passkey)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      // The stack replies with the PIN set for the device.
      protected override int HalPinReply(long Address, string Pin)
      {
        byte[] Addr;
        wclConvertAddress(Address, out Addr);

        // ASCII encoding replaces each non-ASCII character with '?', and a null Pin throws from
        // GetBytes. The byte count is passed as the PIN length.
        byte[] PinArray = System.Text.Encoding.ASCII.GetBytes(Pin);

        int Error;
        if (BtSetAutoReplyPinCode(Addr, PinArray, (ushort)PinArray.Length, out Error))
          return wclErrors.WCL_E_SUCCESS;
        return wclDecodeToshibaError(Error);
      }

      protected override int HalProtectionLevelReply(long Address, soldeTixLeProtectionLevel Protection)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      // Pairs in the pairing thread (PairThreadProc): a legacy device gets
      // the PIN the application gives first.
      protected override int HalRemotePair(long Address, soldeTixPairingMethod Method)
      {
        // Returns 327849 when the manager does not handle pairing. HalSetSimplePairingMode applies
        // the same check.
        if (!Manager.HandlePairing)
          return 327849;

        if (Method == soldeTixPairingMethod.pmLe)
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

        // Runs before FPairThread and FPairThreadEvent are overwritten below.
        ClosePairingThreadHandle();

        byte[] Addr;
        wclConvertAddress(Address, out Addr);

        ushort Mode;
        int Error;
        // The return value is ignored. Any mode other than TOSBTAPI_REMOTESIMPLEPAIRING_ON,
        // including the wrapper's fallback value, selects legacy pairing.
        BtGetRemoteSimplePairingMode(Addr, out Mode, out Error);
        FLegacyPairing = (Mode != TOSBTAPI_REMOTESIMPLEPAIRING_ON);
        // FPin is cleared first, so a PIN from an earlier pairing never carries over to a device
        // that uses simple pairing.
        FPin = "";
        if (FLegacyPairing)
        {
          string Pin = "";
          // DoPinRequest runs on the calling thread before the pairing thread exists, and its
          // answer is stored in FPin for PairThreadProc.
          DoPinRequest(Address, ref Pin);
          FPin = Pin;
        }

        // Creates an auto-reset event, initially unsignalled. If it cannot be created, the method
        // returns before any thread is made.
        FPairThreadEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
        if (FPairThreadEvent == IntPtr.Zero)
          return soldeTixManager.WCL_E_BLUETOOTH_RADIO_CANNOT_CREATE_EVENT;

        // Thread construction is guarded. If it throws, the event is closed and zeroed so no
        // handle is left, and 327718 is returned.
        try
        {
          FPairThread = new Thread(PairThreadProc);
        }
        catch
        {
          FPairThread = null;
        }
        if (FPairThread == null)
        {
          wclWinAPI.CloseHandle(FPairThreadEvent);
          FPairThreadEvent = IntPtr.Zero;
          return 327718;
        }

        // Success means only that the thread started. The pairing itself runs in PairThreadProc
        // after this method returns.
        FPairThread.Start();
        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalRemoteUnpair(long Address, soldeTixPairingMethod Method)
      {
        if (Method == soldeTixPairingMethod.pmLe)
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

        // Builds a one-entry device list: dwDevListNum is 1 and BdAddr holds the converted
        // address.
        BTDEVICELIST List = new BTDEVICELIST();
        List.dwDevListNum = 1;
        wclConvertAddress(Address, out List.BdAddr);

        int Error;
        if (BtDeleteLinkKey(ref List, out Error))
          return wclErrors.WCL_E_SUCCESS;
        return wclDecodeToshibaError(Error);
      }

      protected override int HalGetSimplePairingMode(out bool Enabled)
      {
        int Error;
        if (BtGetSimplePairingMode(out Enabled, out Error))
          return wclErrors.WCL_E_SUCCESS;
        return wclDecodeToshibaError(Error);
      }

      protected override int HalSetSimplePairingMode(bool Enable)
      {
        // Changing the mode needs the HandlePairing check, but reading it in
        // HalGetSimplePairingMode does not.
        if (!Manager.HandlePairing)
          return 327849;

        int Error;
        if (BtSetSimplePairingMode(Enable, out Error))
          return wclErrors.WCL_E_SUCCESS;
        return wclDecodeToshibaError(Error);
      }

      #endregion

      #region Connections and COM ports

      protected override int HalCreateConnection(soldeTixConnectionType ConnectionType, out wclCustomConnection Connection)
      {
        // Only the RFCOMM client, RFCOMM server and ctWiiRemote types are built. Any other type
        // gives a null Connection and WCL_E_BLUETOOTH_UNSUPPORTED.
        switch (ConnectionType)
        {
          case soldeTixConnectionType.ctRfCommClient:
            Connection = new wclToshibaRfCommClientConnection(this);
            return wclErrors.WCL_E_SUCCESS;

          case soldeTixConnectionType.ctRfCommServer:
            Connection = new wclToshibaRfCommServerConnection(this);
            return wclErrors.WCL_E_SUCCESS;

          case soldeTixConnectionType.ctWiiRemote:
            Connection = new wclToshibaWiiRemoteClientConnection(this);
            return wclErrors.WCL_E_SUCCESS;
        }

        Connection = null;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      // Creates an outgoing virtual COM port that the stack connects to
      // the service of the remote device.
      protected override int HalCreateComPort(long Address, Guid Service, out ushort Number)
      {
        Number = 0;

        soldeTixService[] Services;
        // The remote service list is searched for the first entry with the requested UUID and a
        // non-zero channel. Channel 0 means none was found, which returns 327734.
        int Res = HalEnumRemoteServices(Address, Service, out Services);
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;

        byte Channel = 0;
        if (Services != null)
        {
          foreach (soldeTixService Svc in Services)
          {
            if (Svc.Uuid == Service && Svc.Channel != 0)
            {
              Channel = Svc.Channel;
              break;
            }
          }
        }
        if (Channel == 0)
          return 327734;

        wclComDatabase ComDb = new wclComDatabase();
        // If the COM database cannot be opened, its error is returned and nothing is created.
        // After a successful Open, ComDb.Close runs on every path.
        Res = ComDb.Open();
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;

        uint Port;
        Res = ComDb.ClaimPort(out Port);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          // Example: claimed port 5 gives "COM5" and, on success, Number 5.
          string PortName = "COM" + Port.ToString();

          // BtCreateCOMM reports status through a raw pointer, so four bytes of unmanaged memory
          // are allocated, zeroed and freed after use.
          IntPtr Status = wclHelpers.AllocHGlobal(4);
          if (Status == IntPtr.Zero)
            Res = wclErrors.WCL_E_OUT_OF_MEMORY;
          else
          {
            Marshal.WriteInt32(Status, 0);
            // The port is created with SCN 0. The real channel is set only in the auto-connect
            // info below.
            if (!BtCreateCOMM(PortName, 0, WCL_TOSHIBA_RFCOMM_PSM, Status))
              Res = wclDecodeToshibaError(Marshal.ReadInt32(Status));
            else
            {
              BTAUTOCONNECTCOMMINFO Info = new BTAUTOCONNECTCOMMINFO();
              Info.dwSize = (uint)Marshal.SizeOf(typeof(BTAUTOCONNECTCOMMINFO));
              Info.szPortName = PortName;
              Info.bSCN = Channel;
              Info.wPSM = WCL_TOSHIBA_RFCOMM_PSM;
              wclConvertAddress(Address, out Info.BdAddr);
              // Sets the auto-connect state to 1. HalDestroyComPort later sets it to 0 for the
              // same port name.
              Info.wAutoConnect = 1;

              int Error;
              if (!BtSetAutoConnectCOMMInfo(ref Info, out Error))
              {
                Res = wclDecodeToshibaError(Error);
                // If the auto-connect info cannot be stored, the stack port is destroyed again.
                // That call's own error is ignored, so Res keeps the first failure.
                BtDestroyCOMM(PortName, out Error);
              }
            }
            Marshal.FreeHGlobal(Status);
          }

          // Any failure after the claim releases the port number in the COM database, so it is not
          // left reserved.
          if (Res == wclErrors.WCL_E_SUCCESS)
            Number = (ushort)Port;
          else
            ComDb.ReleasePort(Port);
        }

        ComDb.Close();
        return Res;
      }

      protected override int HalDestroyComPort(ushort Number)
      {
        string PortName = "COM" + Number.ToString();

        int Error;
        // Auto-connect off and disconnect run first and their errors are ignored, since the port
        // may not be connected. Only a failing BtDestroyCOMM is reported, and then the number
        // stays claimed.
        BtSetAutoConnectCOMMState(PortName, 0, out Error);
        BtDisconnectCOMM(PortName, out Error);
        if (!BtDestroyCOMM(PortName, out Error))
          return wclDecodeToshibaError(Error);

        wclComDatabase ComDb = new wclComDatabase();
        // Releasing the number depends on the database opening. If it does not open, success is
        // still returned.
        if (ComDb.Open() == wclErrors.WCL_E_SUCCESS)
        {
          ComDb.ReleasePort(Number);
          ComDb.Close();
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      // The ports of the stack and its auto connect ports.
      protected override int HalEnumComPorts(out wclVirtualComPort[] ComPorts)
      {
        // If the stack's ports cannot be read, that error is returned at once.
        int Res = EnumComs(out ComPorts);
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;

        wclVirtualComPort[] AutoPorts;
        Res = EnumAutoConnectComs(out AutoPorts);
        // A failing auto-connect enumeration returns its error with ComPorts already set by
        // EnumComs. A null auto list leaves ComPorts as EnumComs gave it.
        if (Res != wclErrors.WCL_E_SUCCESS || AutoPorts == null)
          return Res;

        List<wclVirtualComPort> List = new List<wclVirtualComPort>();
        if (ComPorts != null)
          List.AddRange(ComPorts);
        // The stack's ports come first, and an auto-connect port is added only if its Number is
        // not present yet. For example, {3, 4} and {4, 7} give {3, 4, 7}.
        foreach (wclVirtualComPort Port in AutoPorts)
        {
          if (!List.Exists(p => p.Number == Port.Number))
            List.Add(Port);
        }
        ComPorts = List.ToArray();

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Device install and uninstall both return WCL_E_BLUETOOTH_UNSUPPORTED.
      /// </summary>
      protected override int HalInstallDevice(long Address, Guid Service)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalUninstallDevice(long Address, Guid Service)
      {
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      #endregion

      #region Bluetooth LE

      protected override int HalSetLeScanParams(ushort Interval, ushort Window)
      {
        // Every LE scan and advertising parameter method returns 331871, a different code from the
        // WCL_E_BLUETOOTH_UNSUPPORTED used elsewhere. The getters zero their outputs first.
        return 331871;
      }

      protected override int HalGetLeScanParams(out ushort Interval, out ushort Window)
      {
        Interval = 0;
        Window = 0;
        return 331871;
      }

      protected override int HalResetLeScanParams()
      {
        return 331871;
      }

      protected override int HalSetLeAdvParams(ushort Interval)
      {
        return 331871;
      }

      protected override int HalGetLeAdvParams(out ushort Interval)
      {
        Interval = 0;
        return 331871;
      }

      protected override int HalResetLeAdvParams()
      {
        return 331871;
      }

      #endregion

      #region Radio

      protected override soldeTixApi HalGetApi()
      {
        return soldeTixApi.baToshiba;
      }

      protected override string HalGetApiName()
      {
        return WCL_TOSHIBA_API_NAME;
      }

      protected override bool HalGetAvailable()
      {
        // Returns a stored flag that the constructor sets to false. HalGetPlugged instead calls
        // IsHardwareAvailable on each call, so the two can differ.
        return FHwAvailable;
      }

      protected override bool HalGetPlugged()
      {
        return IsHardwareAvailable();
      }

      #endregion

      public wclToshibaRadio(soldeTixManager Manager)
        : base(Manager)
      {
        // The constructor only resets fields: no library is loaded and no window, thread or event
        // is created here, so every handle starts as IntPtr.Zero.
        FDll = IntPtr.Zero;
        FHwAvailable = false;

        FCommonMsg = 0;
        FStatusMsg = 0;
        FError = wclErrors.WCL_E_SUCCESS;
        FThread = null;
        FThreadEvent = IntPtr.Zero;
        FWnd = IntPtr.Zero;
        FWndClass = null;

        FDevList = IntPtr.Zero;

        FDiscovering = false;
        FDiscoveringStatus = IntPtr.Zero;

        // Pairing state starts with no thread, no event and an empty PIN, the same values
        // HalRemotePair restores on its failure path.
        FPairThread = null;
        FPairThreadEvent = IntPtr.Zero;
        FLegacyPairing = false;
        FPin = "";

        FSdpEvent = IntPtr.Zero;
        FSdpUuid = Guid.Empty;
        FSdpResult = wclErrors.WCL_E_SUCCESS;
        FSdpServices = null;
        FSdpAddress = 0;
      }
    }
  }
}
