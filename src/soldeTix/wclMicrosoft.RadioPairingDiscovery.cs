/*
 * Runs the Windows radio's background work for pairing and discovery: a registry-watching thread,
 * classic and Bluetooth LE pairing threads, and discovery threads built on the Win32 device
 * search, SetupAPI enumeration and WinRT watchers. Start methods create the events and a thread,
 * and the threads report outcomes by posting messages to Receiver, releasing each message right
 * after posting it. WinRT discovery uses a handshake: StartWinRtDiscovering blocks on an init
 * event that the worker sets through SetWinRtInitResult, and a worker that started cleanly stays
 * alive until TerminateWinRtDiscovering sets the term event and joins it. Classic pairing gets IO
 * capability, OOB data or a PIN by posting a request message that carries an event, then blocking
 * until that event is signalled.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

using wclCommon;
using System.Net.Sockets;
using System.Data.SqlTypes;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    #region _NET_VERSION_ >= 2

    #region wclMicrosoftRadio
    private partial class wclMicrosoftRadio: soldeTixRadio
    {
      /// <summary>
      /// Opens the auth key, arms a change notification on AuthEvent and writes the auth agent
      /// value as false, publishing the setup result through FRegChangeThreadResult and
      /// FRegChangeThreadResultEvent. It then writes false again each time the key changes, until
      /// FRegChangeThreadEvent is signalled, and finally writes true and closes the key and event.
      /// </summary>
      private void RegChangeThread()
      {
        IntPtr RegKey = IntPtr.Zero;
        // Auto-reset and initially unsignalled, so each registry notification wakes the loop below
        // exactly once.
        IntPtr AuthEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
        if (AuthEvent == IntPtr.Zero)
          FRegChangeThreadResult = 327814;
        else
        {
          if (OpenAuthKey(out RegKey) != 0x0)
            FRegChangeThreadResult = 327813;
          else
          {
            // Asynchronous notification fires once per call, which is why the loop re-arms it
            // after every wake; only value writes on this key itself are watched, not subkeys.
            if (wclWinReg.RegNotifyChangeKeyValue(RegKey, false, wclWinReg.REG_NOTIFY_CHANGE_LAST_SET, AuthEvent, true) != 0x0)
              FRegChangeThreadResult = 327815;
            else
            {
              if (SetAuthAgentValue(RegKey, false) != 0x0)
                FRegChangeThreadResult = 327816;
              else
                FRegChangeThreadResult = 0;
            }
            // On a setup failure the key is closed here; on success the loop below owns it and
            // closes it after the stop signal.
            if (FRegChangeThreadResult != 0x0)
              wclWinReg.RegCloseKey(RegKey);
          }
          if (FRegChangeThreadResult != 0x0)
            wclWinAPI.CloseHandle(AuthEvent);
        }
        // Signalled on both success and failure so the waiting starter never hangs; the starter
        // reads FRegChangeThreadResult after this.
        wclWinAPI.SetEvent(FRegChangeThreadResultEvent);

        if (FRegChangeThreadResult == 0x0)
        {
          IntPtr[] WaitArr = new IntPtr[] { FRegChangeThreadEvent, AuthEvent };
          // A return of 0 means index 0, the stop event, was signalled and ends the loop; any
          // other return, such as 1 for AuthEvent, keeps it going.
          while (wclWinAPI.WaitForMultipleObjects(2, WaitArr, false, BT_PORT_ANY) != 0x0)
          {
            // Another writer changed the watched value, so it is forced back to false and the
            // one-shot notification is re-armed for the next change.
            SetAuthAgentValue(RegKey, false);
            wclWinReg.RegNotifyChangeKeyValue(RegKey, false, wclWinReg.REG_NOTIFY_CHANGE_LAST_SET, AuthEvent, true);
          }
          // On stop the value is restored to true before the key and event are released.
          SetAuthAgentValue(RegKey, true);
          wclWinReg.RegCloseKey(RegKey);
          wclWinAPI.CloseHandle(AuthEvent);
        }
      }

      /// <summary>
      /// Writes the auth agent value as true once without a thread; if the key cannot be opened
      /// nothing is written and no error is reported.
      /// </summary>
      private void EnableAuthAgent()
      {
        IntPtr RegKey;
        if (OpenAuthKey(out RegKey) == 0x0)
        {
          SetAuthAgentValue(RegKey, true);
          wclWinReg.RegCloseKey(RegKey);
        }
      }

      /// <summary>
      /// Pairing path for Vista and later: asks the receiver for IO capabilities and, when it
      /// reports OOB data, for that data too, then calls BluetoothAuthenticateDeviceEx and may post
      /// an authentication-completed message depending on FPairEvent and the result.
      /// </summary>
      private void ClassicPair(Int64 Addr)
      {
        int Res;
        wclMessage Msg;

        IntPtr Handle = GetHandle();
        if (Handle == IntPtr.Zero)
          Res = 327685;
        else
        {

          ManualResetEvent Event;
          try
          { Event = new ManualResetEvent(false); }
          catch
          { Event = null; }
          if (Event == null)
            Res = 327762;
          else
          {
            Res = 0;

            // The params object carries Event; the receiver's handler fills Mitm and OobPresent
            // before signalling it.
            soldeTixMsBlePairParams Params = new soldeTixMsIoCapRequestParams(Event);
            Msg = new soldeTixMsIoCapRequestMessage(Addr, (soldeTixMsIoCapRequestParams)Params);

            // The message reference is released right after posting, while Params stays in use
            // here until its own Release.
            Receiver.Post(Msg, false);
            Msg.Release();

            // Blocks with no timeout, so the pairing thread waits as long as the reply takes.
            Event.WaitOne();

            BLUETOOTH_AUTHENTICATION_REQUIREMENTS Mitm;
            // Maps the library's protection choice onto the Win32 requirement value; any unlisted
            // value becomes ProtectionNotDefined.
            switch (((soldeTixMsIoCapRequestParams)Params).Mitm)
            {
              case soldeTixMitmProtection.mitmProtectionNotRequired:
                Mitm = BLUETOOTH_AUTHENTICATION_REQUIREMENTS.BLUETOOTH_MITM_ProtectionNotRequired;
                break;

              case soldeTixMitmProtection.mitmProtectionRequired:
                Mitm = BLUETOOTH_AUTHENTICATION_REQUIREMENTS.BLUETOOTH_MITM_ProtectionRequired;
                break;

              case soldeTixMitmProtection.mitmProtectionNotRequiredBonding:
                Mitm = BLUETOOTH_AUTHENTICATION_REQUIREMENTS.BLUETOOTH_MITM_ProtectionNotRequiredBonding;
                break;

              case soldeTixMitmProtection.mitmProtectionRequiredBonding:
                Mitm = BLUETOOTH_AUTHENTICATION_REQUIREMENTS.BLUETOOTH_MITM_ProtectionRequiredBonding;
                break;

              case soldeTixMitmProtection.mitmProtectionNotRequiredGeneralBonding:
                Mitm = BLUETOOTH_AUTHENTICATION_REQUIREMENTS.BLUETOOTH_MITM_ProtectionNotRequiredGeneralBonding;
                break;

              case soldeTixMitmProtection.mitmProtectionRequiredGeneralBonding:
                Mitm = BLUETOOTH_AUTHENTICATION_REQUIREMENTS.BLUETOOTH_MITM_ProtectionRequiredGeneralBonding;
                break;

              default:
                Mitm = BLUETOOTH_AUTHENTICATION_REQUIREMENTS.BLUETOOTH_MITM_ProtectionNotDefined;
                break;
            }

            IntPtr OOBData = IntPtr.Zero;
            // A second request is made only when OOB data was reported present; otherwise OOBData
            // stays IntPtr.Zero and no OOB data is passed to the native call.
            if (((soldeTixMsIoCapRequestParams)Params).OobPresent)
            {
              // The IO capability params are finished with, so they are released before Params is
              // pointed at the OOB request.
              Params.Release();

              try
              { Event = new ManualResetEvent(false); }
              catch
              { Event = null; }
              if (Event == null)
                Res = 327762;
              else
              {
                Params = new soldeTixMsOobDataRequestParams(Event);
                Msg = new soldeTixMsOobDataRequestMessage(Addr, (soldeTixMsOobDataRequestParams)Params);

                Receiver.Post(Msg, false);
                Msg.Release();

                Event.WaitOne();

                BLUETOOTH_OOB_DATA_INFO OobData;
                OobData = new BLUETOOTH_OOB_DATA_INFO();
                OobData.C = new byte[16];
                OobData.R = new byte[16];
                // Copies the 16-byte C and R values into a new native struct.
                for (byte i = 0; i < 16; i++)
                {
                  OobData.C[i] = ((soldeTixMsOobDataRequestParams)Params).OobData.C[i];
                  OobData.R[i] = ((soldeTixMsOobDataRequestParams)Params).OobData.R[i];
                }

                // The native call takes a pointer, so the struct is marshaled into unmanaged
                // memory, which is freed after the call; an allocation failure sets Res so the
                // call is skipped.
                OOBData = wclHelpers.AllocHGlobal(Marshal.SizeOf(typeof(BLUETOOTH_OOB_DATA_INFO)));
                if (OOBData == IntPtr.Zero)
                  Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                else
                  Marshal.StructureToPtr(OobData, OOBData, false);
              }
            }
            Params.Release();

            if (Res == 0)
            {
              // Only dwSize and the address are filled; dwSize must equal the marshaled struct
              // size for the native call to accept it.
              BLUETOOTH_DEVICE_INFO Addr_Info = new BLUETOOTH_DEVICE_INFO();
              Addr_Info.dwSize = (UInt32)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO));
              Addr_Info.Address.ullLong = Addr;

              // No parent window is passed; the native status is translated into a library code by
              // wclDecodeMicrosoftError.
              Res = wclDecodeMicrosoftError(BluetoothAuthenticateDeviceEx(IntPtr.Zero, Handle, ref Addr_Info, OOBData, Mitm));

              // Folds 327819 into 327817 so callers and the check below see a single code for
              // both.
              if (Res == 327819)
                Res = 327817;
            }

            if (OOBData != IntPtr.Zero)
              Marshal.FreeHGlobal(OOBData);
          }

          // The radio handle from GetHandle is closed on every path that obtained one.
          wclWinAPI.CloseHandle(Handle);
        }

        // WaitOne(0) polls without blocking: SignalPairEvent is true while FPairEvent is still
        // unset. A message is posted then, or for results 327712 and 327817; for example, with
        // FPairEvent already set and Res 0 nothing is posted here.
        bool SignalPairEvent = !FPairEvent.WaitOne(0);
        if (SignalPairEvent || Res == 327712 || Res == 327817)
        {
          // A success is double-checked against the paired state; if the device does not report as
          // paired the result becomes 327798.
          if (SignalPairEvent && Res == 0x0)
          {
            bool PairedAfterPairCompleted = false;
            HalGetRemotePaired(Addr, out PairedAfterPairCompleted);
            if (!PairedAfterPairCompleted)
              Res = 327798;
          }

          Msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baMicrosoft, Addr, Res);
          Receiver.Post(Msg, false);
          Msg.Release();
        }
      }
      /// <summary>
      /// Pairing path before Vista: asks the receiver for a PIN, calls BluetoothAuthenticateDevice
      /// with it and, unlike ClassicPair, always posts a completion message.
      /// </summary>
      private void ClassicPairXp(Int64 Addr)
      {
        int Res;
        wclMessage Msg;

        IntPtr Handle = GetHandle();
        if (Handle == IntPtr.Zero)
          Res = 327685;
        else
        {

          ManualResetEvent Event;
          try
          { Event = new ManualResetEvent(false); }
          catch
          { Event = null; }
          if (Event == null)
            Res = 327762;
          else
          {
            soldeTixMsBlePinRequestParams Params = new soldeTixMsBlePinRequestParams(Event);
            Msg = new soldeTixMsBlePinRequestMessage(Addr, Params);

            Receiver.Post(Msg, false);
            Msg.Release();

            Event.WaitOne();

            string Pin = Params.Pin;
            Params.Release();

            // PINs of 16 or more characters are rejected with 65536 before the native call; a PIN
            // such as "0000" is passed with length 4.
            if (Pin.Length >= 16)
              Res = 65536;
            else
            {

              BLUETOOTH_DEVICE_INFO Addr_Info = new BLUETOOTH_DEVICE_INFO();
              Addr_Info.dwSize = (UInt32)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO));
              Addr_Info.Address.ullLong = Addr;

              Res = wclDecodeMicrosoftError(BluetoothAuthenticateDevice(IntPtr.Zero, Handle, ref Addr_Info, Pin, (UInt32)Pin.Length));

              // Same result folding as the Vista path so both report one code.
              if (Res == 327819)
                Res = 327817;
            }
          }

          wclWinAPI.CloseHandle(Handle);
        }

        // Posted on every path, including handle and event failures, so the receiver always gets
        // an outcome.
        Msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baMicrosoft, Addr, Res);
        Receiver.Post(Msg, false);
        Msg.Release();
      }
      /// <summary>
      /// Thread entry with no arguments, so the address comes from PairAddress; Vista or later
      /// takes the Ex path that supports OOB data and protection requirements.
      /// </summary>
      private void ClassicPairThread()
      {
        if (wclOsVersion.OsVersion >= wclWinVer.verWinVista)
          ClassicPair(PairAddress);
        else
          ClassicPairXp(PairAddress);
      }

      /// <summary>
      /// The device type is queried only on Windows 10 build 14393 or later; on older systems
      /// DevType stays dtClassic, so every device pairs the classic way. Only dtBle goes to LE
      /// pairing, and dtMixed pairs the classic way.
      /// </summary>
      private int AutoPairing(Int64 Address)
      {
        soldeTixDeviceType DevType = soldeTixDeviceType.dtClassic;
        if ((wclOsVersion.OsVersion == wclWinVer.verWin10 && wclOsVersion.OsBuild >= 14393) || wclOsVersion.OsVersion > wclWinVer.verWin10)
          HalGetRemoteDeviceType(Address, out DevType);
        if (DevType == soldeTixDeviceType.dtBle)
          return LePairing(Address);
        return ClassicPairing(Address);
      }

      /// <summary>
      /// Creates FPairEvent unsignalled, which ClassicPair later polls, then starts the pairing
      /// thread and returns 0 at once; the pairing result arrives later as a message.
      /// </summary>
      private int ClassicPairing(Int64 Address)
      {
        try
        { FPairEvent = new ManualResetEvent(false); }
        catch
        { FPairEvent = null; }

        if (FPairEvent == null)
          return 327846;

        try
        { FPairThread = new Thread(ClassicPairThread); }
        catch
        { FPairThread = null; }

        if (FPairThread == null)
        {
          // If the thread cannot be created the event is closed and cleared so no half-started
          // state remains.
          FPairEvent.Close();
          FPairEvent = null;
          return 327718;
        }

        FPairThread.Start();

        return 0x0;
      }

      /// <summary>
      /// Requires the same Windows 10 build 14393 floor as AutoPairing and returns
      /// WCL_E_BLUETOOTH_UNSUPPORTED below it. The params object is handed to the thread through
      /// the parameterized Start, with WasPaired false, Result 0 and ForGatt false as starting
      /// values.
      /// </summary>
      private int LePairing(Int64 Address)
      {
        if (!((wclOsVersion.OsVersion == wclWinVer.verWin10 && wclOsVersion.OsBuild >= 14393) || wclOsVersion.OsVersion > wclWinVer.verWin10))
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

        WinRtBlePairingParams Params = new WinRtBlePairingParams();
        Params.Address = Address;
        Params.WasPaired = false;
        Params.Result = 0;
        Params.ForGatt = false;

        try
        { FPairThread = new Thread(WinRtBlePairThread); }
        catch
        { FPairThread = null; }

        if (FPairThread == null)
          return 327718;

        FPairThread.Start(Params);

        return 0x0;
      }

      /// <summary>
      /// With the check option off every paired device counts as present. Otherwise a device counts
      /// if it reports as connected, or if an SDP connection to it can be opened, which is then
      /// closed at once; a failed status query counts as not connected.
      /// </summary>
      private bool CheckPairedDevice(Int64 Address)
      {
        if (!ClassicDiscoveringCheckPaired)
          return true;

        bool IsConnected;
        if (GetRemoteConnectedStatus(Address, out IsConnected) != 0x0)
          IsConnected = false;

        Int64 SppSocket;
        if (!IsConnected && SdpConnect(Address, out SppSocket) == 0x0)
        {
          IsConnected = true;
          SdpDisconnect(SppSocket);
        }

        return IsConnected;
      }
      /// <summary>
      /// Reports each paired classic or mixed device that passes CheckPairedDevice as found; after
      /// every device the term event is polled with a zero timeout, so a termination request stops
      /// the loop early.
      /// </summary>
      private void CheckPairedDevices()
      {
        Int64[] PairedDevices;

        if (ClassicDiscoveringCheckPaired)
        {
          if (HalEnumPairedDevices(out PairedDevices) == 0x0 && PairedDevices != null && PairedDevices.Length > 0)
          {
            foreach (Int64 Addr in PairedDevices)
            {
              soldeTixDeviceType DevType;
              if (HalGetRemoteDeviceType(Addr, out DevType) == 0x0)
              {
                if (DevType == soldeTixDeviceType.dtClassic || DevType == soldeTixDeviceType.dtMixed)
                {
                  if (CheckPairedDevice(Addr))
                  {
                    wclMessage Msg = new soldeTixDeviceFoundMessage(soldeTixApi.baMicrosoft, Addr);
                    Receiver.Post(Msg, false);
                    Msg.Release();
                  }
                }
              }

              // Zero timeout makes this a non-blocking check of the term event.
              if (wclWinAPI.WaitForSingleObject(FWinRtDiscTermEvent, 0x0) == wclWinAPI.WAIT_OBJECT_0)
                break;
            }
          }
        }
      }

      /// <summary>
      /// The result is stored before the event is set, so StartWinRtDiscovering reads the final
      /// value after it wakes.
      /// </summary>
      private void SetWinRtInitResult(int Res)
      {
        FWinRtDiscInitResult = Res;
        wclWinAPI.SetEvent(FWinRtDiscInitEvent);
      }
      /// <summary>
      /// Reports a load failure to the starter itself; on success the caller must call
      /// SetWinRtInitResult later, or the starter keeps waiting.
      /// </summary>
      private int LoadWinRt()
      {
        int Res = wclWinRT.Load();
        if (Res != 0)
          SetWinRtInitResult(Res);

        return Res;
      }
      /// <summary>
      /// LE discovery through a WinRT advertisement watcher in active scanning mode. It reports its
      /// start-up result, waits for the term event, the watcher event or the timeout, stops the
      /// watcher, posts a completion message, and after a timeout stays parked until terminated.
      /// </summary>
      private void WinRtBleDiscoveringThread()
      {
        if (LoadWinRt() == 0)
        {
          wclWinRT.IInspectable WatcherIns;
          // The raw creation status is kept only as a check; on failure the reported value is
          // replaced by 331809.
          FWinRtDiscInitResult = wclWinRT.CreateInstance(BluetoothLEAdvertisementWatcherName, typeof(IBluetoothLEAdvertisementWatcher).GUID, out WatcherIns);
          if (FWinRtDiscInitResult != 0)
            SetWinRtInitResult(331809);
          else
          {
            IBluetoothLEAdvertisementWatcher Watcher = WatcherIns as IBluetoothLEAdvertisementWatcher;

            if (wclHelpers.Failed(Watcher.put_ScanningMode(BluetoothLEScanningMode.BluetoothLEScanningMode_Active)))
              SetWinRtInitResult(331810);
            else
            {
              ManualResetEvent WatcherEvent;
              try
              { WatcherEvent = new ManualResetEvent(false); }
              catch
              { WatcherEvent = null; }
              if (WatcherEvent == null)
                SetWinRtInitResult(331959);
              
              wclWinRT.EventRegistrationToken ReceivedEventToken;
              // One handler object serves both Received and Stopped and is given WatcherEvent to
              // signal.
              wclWinRtBleWatcherEventHandler ReceivedEvent = new wclWinRtBleWatcherEventHandler(Receiver, WatcherEvent);
              if (wclHelpers.Failed(Watcher.add_Received(ReceivedEvent, out ReceivedEventToken)))
                SetWinRtInitResult(331813);
              else
              {
                wclWinRT.EventRegistrationToken StoppedEventToken;
                if (wclHelpers.Failed(Watcher.add_Stopped(ReceivedEvent, out StoppedEventToken)))
                  SetWinRtInitResult(331813);
                else
                {
                  // The init result is 0 only once Start succeeds; either call releases the
                  // waiting StartWinRtDiscovering.
                  if (wclHelpers.Failed(Watcher.Start()))
                    SetWinRtInitResult(331811);
                  else
                    SetWinRtInitResult(0);

                  if (FWinRtDiscInitResult == 0)
                  {
                    IntPtr[] WaitArr = new IntPtr[2];
                    WaitArr[0] = FWinRtDiscTermEvent;
                    WaitArr[1] = WatcherEvent.SafeWaitHandle.DangerousGetHandle();

                    // The timeout is FDiscTimeout seconds in milliseconds, e.g. 10 gives 10000.
                    // Index 0, the term event, gives 331960 and index 1, the watcher event, gives
                    // 331961; a timeout leaves DiscRes at 0.
                    uint WaitRes = wclWinAPI.WaitForMultipleObjects(2, WaitArr, false, FDiscTimeout * 1000u);
                    int DiscRes = 0;
                    switch (WaitRes)
                    {
                      case wclWinAPI.WAIT_OBJECT_0:
                        DiscRes = 331960;
                        break;

                      case wclWinAPI.WAIT_OBJECT_0 + 1:
                        DiscRes = 331961;
                        break;
                    }

                    // The handler's signal is awaited only if Stop succeeded.
                    if (wclHelpers.Succeeded(Watcher.Stop()))
                      WatcherEvent.WaitOne();

                    wclMessage Msg = new soldeTixDiscoveringCompletedMessage(soldeTixApi.baMicrosoft, DiscRes);
                    Receiver.Post(Msg, false);
                    Msg.Release();

                    // After a plain timeout the thread parks until the term event, so
                    // TerminateWinRtDiscovering always has a live thread to join; on the other
                    // results it returns straight away.
                    if (DiscRes == 0)
                      wclWinAPI.WaitForSingleObject(FWinRtDiscTermEvent, BT_PORT_ANY);
                  }

                  // Handlers are removed in reverse order of registration, each only if it was
                  // added.
                  Watcher.remove_Stopped(StoppedEventToken);
                }

                Watcher.remove_Received(ReceivedEventToken);
              }

              WatcherEvent.Close();
            }
          }

          // Unload pairs with the successful Load above; it is skipped when Load failed.
          wclWinRT.Unload();
        }
      }
      /// <summary>
      /// Classic discovery through a WinRT DeviceWatcher over association endpoints. The start-up
      /// result is reported like the LE thread's; after the watcher finishes, paired devices may be
      /// added by CheckPairedDevices before the completion message is posted.
      /// </summary>
      private void WinRtClassicDiscoveringThread()
      {
        FWinRtDiscInitResult = wclWinRT.Load();
        if (FWinRtDiscInitResult != 0)
        {
          SetWinRtInitResult(FWinRtDiscInitResult);
          return;
        }

        wclWinRT.IInspectable StaticsIns;
        // Activates the DeviceInformation factory to reach the IDeviceInformationStatics2 methods
        // used below.
        FWinRtDiscInitResult = wclWinRT.ActivateFactory("Windows.Devices.Enumeration.DeviceInformation", typeof(wclWinRT.IDeviceInformationStatics2).GUID, out StaticsIns);
        if (FWinRtDiscInitResult != 0)
          SetWinRtInitResult(327829);
        else
        {
          wclWinRT.IDeviceInformationStatics2 Statics = StaticsIns as wclWinRT.IDeviceInformationStatics2;

          IntPtr AqsFilter;
          // With the check option on, the filter leaves out paired endpoints, which
          // CheckPairedDevices reports afterwards only if they pass its connectivity check;
          // otherwise every endpoint matching the protocol id is included.
          if (ClassicDiscoveringCheckPaired)
            FWinRtDiscInitResult = wclWinRT.StringToHString("System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\" AND System.Devices.Aep.IsPaired:=System.StructuredQueryType.Boolean#False", out AqsFilter);
          else
            FWinRtDiscInitResult = wclWinRT.StringToHString("System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\"", out AqsFilter);
          if (FWinRtDiscInitResult != 0)
            SetWinRtInitResult(327830);
          else
          {
            // Asks the watcher to include each endpoint's device address property.
            wclWinRT.HStringIterable Props = new wclWinRT.HStringIterable("System.Devices.Aep.DeviceAddress");
            wclWinRT.IDeviceWatcher Watcher;
            if (wclHelpers.Failed(Statics.CreateWatcherWithKindAqsFilterAndAdditionalProperties(AqsFilter, Props, wclWinRT.DeviceInformationKind.DeviceInformationKind_AssociationEndpoint, out Watcher)))
              SetWinRtInitResult(327831);
            else
            {
              ManualResetEvent WatcherEvent;
              try
              { WatcherEvent = new ManualResetEvent(false); }
              catch
              { WatcherEvent = null; }
              if (WatcherEvent == null)
                SetWinRtInitResult(327832);
              else
              {
                ManualResetEvent WatcherStoppedEvent;
                try
                { WatcherStoppedEvent = new ManualResetEvent(false); }
                catch
                { WatcherStoppedEvent = null; }
                if (WatcherStoppedEvent == null)
                  SetWinRtInitResult(327840);
                else
                {

                  // One handler takes Added, Updated, Removed and EnumerationCompleted and is
                  // given WatcherEvent, Receiver and this radio.
                  wclWinRtClassicWatcherEventsHandler Handler = new wclWinRtClassicWatcherEventsHandler(WatcherEvent, Receiver, this);

                  wclWinRT.EventRegistrationToken AddedToken;
                  if (wclHelpers.Failed(Watcher.add_Added(Handler, out AddedToken)))
                    SetWinRtInitResult(327833);
                  else
                  {
                    wclWinRT.EventRegistrationToken UpdatedToken;
                    if (wclHelpers.Failed(Watcher.add_Updated(Handler, out UpdatedToken)))
                      SetWinRtInitResult(327834);
                    else
                    {
                      wclWinRT.EventRegistrationToken RemovedToken;
                      if (wclHelpers.Failed(Watcher.add_Removed(Handler, out RemovedToken)))
                        SetWinRtInitResult(327835);
                      else
                      {
                        wclWinRT.EventRegistrationToken CompletedToken;
                        if (wclHelpers.Failed(Watcher.add_EnumerationCompleted(Handler, out CompletedToken)))
                          SetWinRtInitResult(327836);
                        else
                        {
                          // A separate handler signals WatcherStoppedEvent, which is what Stop is
                          // later awaited on.
                          wclWinRT.DeviceWatcherStoppedEventHandler StoppedHandler = new wclWinRT.DeviceWatcherStoppedEventHandler(WatcherStoppedEvent);
                          wclWinRT.EventRegistrationToken StoppedToken;
                          if (wclHelpers.Failed(Watcher.add_Stopped(StoppedHandler, out StoppedToken)))
                            SetWinRtInitResult(327841);
                          else
                          {
                            if (wclHelpers.Failed(Watcher.Start()))
                              SetWinRtInitResult(327837);
                            else
                              SetWinRtInitResult(0);

                            if (FWinRtDiscInitResult == 0)
                            {
                              IntPtr[] WaitArr = new IntPtr[3];
                              WaitArr[0] = WatcherEvent.SafeWaitHandle.DangerousGetHandle();
                              WaitArr[1] = FWinRtDiscTermEvent;
                              WaitArr[2] = WatcherStoppedEvent.SafeWaitHandle.DangerousGetHandle();

                              // Index 0, the watcher event, leaves DiscRes 0, as a timeout does;
                              // index 1, the term event, gives 327710 and index 2, an early stop,
                              // gives 327839.
                              uint WaitRes = wclWinAPI.WaitForMultipleObjects(3, WaitArr, false, FDiscTimeout * 1000u);
                              int DiscRes = 0;
                              switch (WaitRes)
                              {
                                case wclWinAPI.WAIT_OBJECT_0 + 1:
                                  DiscRes = 327710;
                                  break;

                                case wclWinAPI.WAIT_OBJECT_0 + 2:
                                  DiscRes = 327839;
                                  break;
                              }

                              // Waits for the stopped handler only when Stop succeeded, so the
                              // watcher is idle before paired devices are checked.
                              if (wclHelpers.Succeeded(Watcher.Stop()))
                                WatcherStoppedEvent.WaitOne();

                              // Paired devices are reported after the watcher; the term event is
                              // checked again since CheckPairedDevices may have stopped early, and
                              // if set the result becomes 327710.
                              if (DiscRes == 0)
                              {
                                CheckPairedDevices();

                                WaitRes = wclWinAPI.WaitForSingleObject(FWinRtDiscTermEvent, 0x0);
                                if (WaitRes == wclWinAPI.WAIT_OBJECT_0)
                                  DiscRes = 327710;
                                else
                                  DiscRes = 0x0;
                              }

                              wclMessage Msg = new soldeTixDiscoveringCompletedMessage(soldeTixApi.baMicrosoft, DiscRes);
                              Receiver.Post(Msg, false);
                              Msg.Release();
                              
                              // As in the LE thread, a normal finish parks the thread until
                              // termination so the terminate call can join it.
                              if (DiscRes == 0)
                                wclWinAPI.WaitForSingleObject(FWinRtDiscTermEvent, BT_PORT_ANY);
                            }
                            // Each handler is removed in reverse order, and only if its
                            // registration succeeded.
                            Watcher.remove_Stopped(StoppedToken);
                          }
                          Watcher.remove_EnumerationCompleted(CompletedToken);
                        }
                        Watcher.remove_Removed(RemovedToken);
                      }
                      Watcher.remove_Updated(UpdatedToken);
                    }
                    Watcher.remove_Added(AddedToken);
                  }

                  WatcherStoppedEvent.Close();
                }

                WatcherEvent.Close();
              }
            }
            // The filter string is freed only after the watcher built from it is no longer used.
            wclWinRT.DeleteHString(AqsFilter);
          }
        }

        wclWinRT.Unload();
      }

      /// <summary>
      /// Allows one WinRT discovery at a time, returning 327708 if a thread already exists. It
      /// creates manual-reset init and term events, starts the thread and blocks until the worker
      /// reports its start-up result; on failure the thread is joined and the term event closed,
      /// and the init event is closed on every path after its creation.
      /// </summary>
      private int StartWinRtDiscovering(ThreadStart DiscProc)
      {
        if (FWinRtDiscThread != null)
          return 327708;

        FWinRtDiscInitEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FWinRtDiscInitEvent == IntPtr.Zero)
          return 327762;

        FWinRtDiscTermEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        int Res;
        if (FWinRtDiscTermEvent == IntPtr.Zero)
          Res = 327762;
        else
        {
          // Cleared so a value left from an earlier run cannot be read as this run's result.
          FWinRtDiscInitResult = 0;

          try
          { FWinRtDiscThread = new Thread(DiscProc); }
          catch
          { FWinRtDiscThread = null; }
          if (FWinRtDiscThread == null)
            Res = 327828;
          else
          {
            FWinRtDiscThread.Start();
            // Waits with BT_PORT_ANY as the timeout; every exit of the worker's start-up code
            // reports through SetWinRtInitResult.
            wclWinAPI.WaitForSingleObject(FWinRtDiscInitEvent, BT_PORT_ANY);
            Res = FWinRtDiscInitResult;
            if (Res != 0)
            {
              // A worker that reported failure returns without waiting on the term event, so this
              // join completes.
              FWinRtDiscThread.Join();
              FWinRtDiscThread = null;
            }
          }

          if (Res != 0)
          {
            wclWinAPI.CloseHandle(FWinRtDiscTermEvent);
            FWinRtDiscTermEvent = IntPtr.Zero;
          }
        }

        wclWinAPI.CloseHandle(FWinRtDiscInitEvent);
        FWinRtDiscInitEvent = IntPtr.Zero;

        return Res;
      }
      /// <summary>
      /// Under the FCS lock, sets the term event, which ends the worker's timed wait or its parked
      /// wait, joins it and closes the term event; returns 327709 when no discovery thread exists.
      /// </summary>
      private int TerminateWinRtDiscovering()
      {
        lock (FCS)

        {
          if (FWinRtDiscThread == null)
            return 327709;

          wclWinAPI.SetEvent(FWinRtDiscTermEvent);

          FWinRtDiscThread.Join();
          FWinRtDiscThread = null;

          wclWinAPI.CloseHandle(FWinRtDiscTermEvent);
          FWinRtDiscTermEvent = IntPtr.Zero;

          FWinRtDiscInitResult = 0;
          return 0;
        }
      }

      /// <summary>
      /// Lists present Bluetooth-class devices through SetupAPI, keeps those whose instance id
      /// starts with BTHLE\DEV_, parses the address and reads the friendly name. Devices without a
      /// readable name are skipped, and Devices stays null when nothing qualifies.
      /// </summary>
      private void EnumBle(out wclMicrosoftBleDevice[] Devices)
      {
        Devices = null;

        IntPtr Devs = wclSetupApi.SetupDiGetClassDevs(GUID_DEVCLASS_BLUETOOTH, null, IntPtr.Zero, wclSetupApi.DIGCF_PRESENT | wclSetupApi.DIGCF_PROFILE);
        if (Devs != wclWinAPI.INVALID_HANDLE_VALUE)
        {
          const string BTHLE_DEV_Mask = "BTHLE\\DEV_";

          wclSetupApi.SP_DEVINFO_DATA DevInfo = new wclSetupApi.SP_DEVINFO_DATA();
          DevInfo.cbSize = (UInt32)Marshal.SizeOf(typeof(wclSetupApi.SP_DEVINFO_DATA));

          for (UInt32 i = 0; ; i++)
          {
            if (!wclSetupApi.SetupDiEnumDeviceInfo(Devs, i, ref DevInfo))
              break;

            StringBuilder SBID = null;
            UInt32 Len = 0;
            // Two-call sizing: the first call with a null buffer and zero length fails with
            // ERROR_INSUFFICIENT_BUFFER and sets Len, and the retry uses a buffer of that size;
            // any other error ends the attempt.
            for (; ; )
            {
              bool Res = wclSetupApi.SetupDiGetDeviceInstanceId(Devs, ref DevInfo, SBID, Len, ref Len);
              if (Res)
                break;

              if (Marshal.GetLastWin32Error() != wclWinAPI.ERROR_INSUFFICIENT_BUFFER)
                break;

              SBID = new StringBuilder((int)Len);
            }
            if (SBID == null)
              continue;

            string InstanceID = SBID.ToString();
            string DevName = InstanceID;
            // IndexOf must be exactly 0, so the prefix has to begin the id, not appear later in
            // it.
            if (InstanceID.IndexOf(BTHLE_DEV_Mask) != 0)
              continue;

            // Example: for "BTHLE\DEV_001122334455\7&abc", the first underscore follows "DEV", the
            // text after it is "001122334455\7&abc", the backslash sits at 12, and "001122334455"
            // parses as hex 0x001122334455.
            int BDPos = InstanceID.IndexOf("_");
            if (BDPos == -1)
              continue;

            BDPos++;
            InstanceID = InstanceID.Substring(BDPos, InstanceID.Length - BDPos);

            int NamePos = InstanceID.IndexOf("\\");
            if (NamePos == -1)
              continue;

            Int64 Addr = Convert.ToInt64(InstanceID.Substring(0, NamePos), 16);

            // Room for 1024 characters: with a 2-byte default character size that is 2048 bytes;
            // Size is passed in as the capacity and updated by the call.
            UInt32 Size = (uint)(Marshal.SystemDefaultCharSize * 0x400);
            IntPtr BufMem = wclHelpers.AllocHGlobal((int)Size);

            bool Success = false;
            if (BufMem != IntPtr.Zero)
            {
              UInt32 RegType = 0;
              Success = wclSetupApi.SetupDiGetDeviceRegistryProperty(Devs, ref DevInfo, wclSetupApi.SPDRP_FRIENDLYNAME, ref RegType, BufMem, Size, ref Size);
            }

            if (Success)
            {
              int Index = 0;
              // The array grows by one element per named device.
              if (Devices == null)
                Devices = new wclMicrosoftBleDevice[1];
              else
              {
                Index = Devices.Length;
                Array.Resize(ref Devices, Index + 1);
              }

              Devices[Index].Address = Addr;
              // The name is read from the buffer as a null-terminated string.
              Devices[Index].Name = Marshal.PtrToStringAuto(BufMem);
              Devices[Index].Instance = DevName;
            }

            // The name buffer is freed per device, whether or not the property read succeeded.
            if (BufMem != IntPtr.Zero)
              Marshal.FreeHGlobal(BufMem);
          }

          wclSetupApi.SetupDiDestroyDeviceInfoList(Devs);
        }
      }
      /// <summary>
      /// Issues no radio inquiry; it reports each LE device SetupAPI already knows and then posts a
      /// completion with result 0, even when none were found.
      /// </summary>
      private void DiscoverBleThread()
      {
        wclMessage Msg;

        wclMicrosoftBleDevice[] Devices;
        EnumBle(out Devices);
        if (Devices != null && Devices.Length > 0)
        {
          foreach (var d in Devices)
          {
            Msg = new soldeTixDeviceFoundMessage(soldeTixApi.baMicrosoft, d.Address);
            Receiver.Post(Msg, false);
            Msg.Release();
          }
        }

        Msg = new soldeTixDiscoveringCompletedMessage(soldeTixApi.baMicrosoft, 0x0);
        Receiver.Post(Msg, false);
        Msg.Release();
      }
      /// <summary>
      /// Classic inquiry through BluetoothFindFirstDevice and BluetoothFindNextDevice, posting a
      /// found message per device and then one completion message.
      /// </summary>
      private void DiscoverClassicThread()
      {
        // The multiplier counts 1.28-second units and the cast truncates: an FDiscTimeout of 10
        // gives 7.8125, so 7, an inquiry of about 8.96 seconds.
        byte Multiplayer = (byte)(FDiscTimeout / 1.28);

        BLUETOOTH_DEVICE_SEARCH_PARAMS SearchParams = new BLUETOOTH_DEVICE_SEARCH_PARAMS();
        SearchParams.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_SEARCH_PARAMS));
        // All four return flags plus an inquiry, so remembered, authenticated, connected and newly
        // found devices are all returned.
        SearchParams.fReturnAuthenticated = true;
        SearchParams.fReturnRemembered = true;
        SearchParams.fReturnUnknown = true;
        SearchParams.fReturnConnected = true;
        SearchParams.fIssueInquiry = true;
        SearchParams.cTimeoutMultiplier = Multiplayer;
        SearchParams.hRadio = GetHandle();

        wclMessage Msg;
        int Res;
        if (SearchParams.hRadio == IntPtr.Zero)
          Res = 327685;
        else
        {
          BLUETOOTH_DEVICE_INFO DevInfo = new BLUETOOTH_DEVICE_INFO();
          DevInfo.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO));

          IntPtr DevFind = BluetoothFindFirstDevice(ref SearchParams, ref DevInfo);

          if (DevFind == IntPtr.Zero)
          {
            int Err = Marshal.GetLastWin32Error();
            // A last error of 259 counts as success with nothing found; any other code is
            // translated into a library error.
            if (Err != 259)
              Res = wclDecodeMicrosoftError((UInt32)Err);
            else
              Res = 0x0;
          }
          else
          {
            do
            {
              // On Vista and later, authenticated devices are reported only if CheckPairedDevice
              // passes; continue jumps to the while condition, so enumeration still advances.
              if (wclOsVersion.OsVersion >= wclWinVer.verWinVista && DevInfo.fAuthenticated && !CheckPairedDevice(DevInfo.Address.ullLong))
                continue;

              Msg = new soldeTixDeviceFoundMessage(soldeTixApi.baMicrosoft, DevInfo.Address.ullLong);
              Receiver.Post(Msg, false);
              Msg.Release();

            } while (BluetoothFindNextDevice(DevFind, ref DevInfo));

            BluetoothFindDeviceClose(DevFind);

            Res = 0x0;
          }

          // The radio handle from GetHandle is closed once the search is over.
          wclWinAPI.CloseHandle(SearchParams.hRadio);
        }

        Msg = new soldeTixDiscoveringCompletedMessage(soldeTixApi.baMicrosoft, Res);
        Receiver.Post(Msg, false);
        Msg.Release();
      }

      /// <summary>
      /// Marshals the address, with Unk set to 0, into unmanaged memory and sends the LE disconnect
      /// IOCTL on FHandle with no output buffer. The memory is freed before the result is examined,
      /// and a failure is translated from the thread's last Win32 error.
      /// </summary>
      private int DisconnectBle(Int64 Address)
      {
        IntPtr Addr = wclHelpers.AllocHGlobal(Marshal.SizeOf(typeof(WCL_BTH_LE_ADDR)));
        if (Addr == IntPtr.Zero)
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        Marshal.StructureToPtr(new WCL_BTH_LE_ADDR() { Unk = 0, Address = Address }, Addr, false);

        uint BytesReturned;
        bool Res = wclWinAPI.DeviceIoControl(FHandle, WCL_IOCTL_BTH_DISCONNECT_LE_DEVICE, Addr, (UInt32)Marshal.SizeOf(typeof(WCL_BTH_LE_ADDR)), IntPtr.Zero, 0, out BytesReturned, IntPtr.Zero);

        Marshal.FreeHGlobal(Addr);

        if (Res)
          return 0;

        return wclDecodeMicrosoftError((UInt32)Marshal.GetLastWin32Error());
      }
    }
    #endregion

    #endregion
  }
}
