/*
 * Implements the Windows layer behind soldeTixRadio. Each Hal method reads or changes one property
 * of the local radio opened as FHandle, or queries a remote device through that radio, and returns
 * 0 or an error code instead of throwing. The methods use the radio and device-info APIs, device
 * IOCTLs, the registry and WinSock service lookups, and many pick a different path by Windows
 * version and build. Remote device type is found through a chain of fallbacks that disconnect and
 * address-type lookup depend on. Discovery starts background threads that share FDiscoverThread,
 * FWinRtDiscThread, FDiscTimeout and FBleDevices with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using wcl = wclCommon;

namespace soldeTix {
  internal static partial class wclMicrosoft {
    // wclMicrosoftRadio
    private partial class wclMicrosoftRadio : soldeTixRadio {
      // HAL
      protected override int HalGetAddress(out Int64 Address) {
        // dwSize must be set to the structure size before BluetoothGetRadioInfo is called, because
        // the API checks it. On any failure Address is set to 0 and the decoded error is returned.
        BLUETOOTH_RADIO_INFO Info = new BLUETOOTH_RADIO_INFO();
        Info.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_RADIO_INFO));

        uint Res = BluetoothGetRadioInfo(FHandle, ref Info);
        int Status = wclDecodeMicrosoftError(Res);

        if (Status == 0) {
          Address = (long)Info.address.ullLong;
          return Status;
        }

        Address = 0;
        return Status;
      }

      protected override int HalGetCod(out uint Cod) {
        BTH_LOCAL_RADIO_INFO bthInfo;
        // Class of device is taken from the local radio info that GetRadioInfo fills. Cod is 0
        // whenever that read fails.
        int Status = GetRadioInfo(out bthInfo);
        if (Status == 0) {
          Cod = bthInfo.localInfo.classOfDevice;
          return Status;
        }

        Cod = 0;
        return Status;
      }

      protected override int HalGetConnectable(out bool Connectable) {
        // Always returns success, because the flag is read straight from the radio handle with no
        // error path. HalGetDiscoverable below works the same way.
        Connectable = BluetoothIsConnectable(FHandle);
        return 0;
      }

      protected override int HalGetDiscoverable(out bool Discoverable) {
        Discoverable = BluetoothIsDiscoverable(FHandle);
        return 0;
      }

      protected override int HalGetHciVersion(out byte Version, out ushort Revision) {
        BTH_LOCAL_RADIO_INFO bthInfo;
        // HCI version and revision come from the same local radio info as the class of device.
        // Both outputs are zeroed when the read fails.
        int Status = GetRadioInfo(out bthInfo);
        if (Status == 0) {
          Version = bthInfo.hciVersion;
          Revision = bthInfo.hciRevision;
          return Status;
        }

        Version = 0;
        Revision = 0;
        return Status;
      }

      protected override int HalGetLmpVersion(out byte Version, out ushort Subversion) {
        BTH_LOCAL_RADIO_INFO bthInfo;
        // LMP version and subversion sit in the nested radioInfo part of the local radio info.
        // Both outputs are zeroed when the read fails.
        int Status = GetRadioInfo(out bthInfo);
        if (Status == 0) {
          Version = bthInfo.radioInfo.lmpVersion;
          Subversion = bthInfo.radioInfo.lmpSubversion;
          return Status;
        }

        Version = 0;
        Subversion = 0;
        return Status;
      }

      protected override int HalGetManufacturer(out ushort Manu) {
        BLUETOOTH_RADIO_INFO Info = new BLUETOOTH_RADIO_INFO();
        Info.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_RADIO_INFO));

        // Same radio-info call as HalGetAddress, but only the manufacturer field is used. Manu is
        // 0 on failure.
        uint Res = BluetoothGetRadioInfo(FHandle, ref Info);
        int Status = wclDecodeMicrosoftError(Res);

        if (Status == 0) {
          Manu = Info.manufacturer;
          return Status;
        }

        Manu = 0;
        return Status;
      }

      protected override int HalGetName(out string Name) {
        BLUETOOTH_RADIO_INFO Info = new BLUETOOTH_RADIO_INFO();
        Info.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_RADIO_INFO));

        // The radio name is read from the same structure. An empty string is returned together
        // with the error code when the read fails.
        uint Res = BluetoothGetRadioInfo(FHandle, ref Info);
        int Status = wclDecodeMicrosoftError(Res);

        if (Status == 0) {
          Name = Info.szName;
          return Status;
        }

        Name = "";
        return Status;
      }

      protected override int HalSetCod(uint Cod) {
        // The class of device can only be set on versions newer than XP. On XP the method returns
        // the unsupported code without touching the registry.
        if (wcl.wclOsVersion.OsVersion > wcl.wclWinVer.verWinXP) {
          // Splits the value into its low byte and the next two bytes. For example, 0x5A020C gives
          // CodType 0x0C and CodMajor 0x5A02.
          uint CodType = Cod & 0xFF;
          uint CodMajor = (Cod & 0x00FFFF00) >> 8;

          IntPtr Key;
          // If the key can't be opened, the registry error is decoded and returned before anything
          // is written.
          int Res = wcl.wclWinReg.RegOpenKey(wcl.wclWinReg.HKEY_LOCAL_MACHINE, "SYSTEM\\CurrentControlSet\\Services\\BTHPORT\\Parameters", out Key);
          if (Res != 0) {
            return wclDecodeMicrosoftError((uint)Res);
          }

          // This one value is handled differently: both registry values are deleted instead of
          // written. "COD Type" is only deleted if deleting "COD Major" succeeded.
          if (Cod == 0x2A1044) {
            Res = wcl.wclWinReg.RegDeleteValue(Key, "COD Major");
            if (Res == 0) {
              Res = wcl.wclWinReg.RegDeleteValue(Key, "COD Type");
            }
          }
          else {
            // Both values are written as 4-byte numbers. The second write runs only if the first
            // succeeded, so a failure can leave "COD Major" updated while "COD Type" keeps its old
            // value.
            Res = wcl.wclWinReg.RegSetValueEx(Key, "COD Major", 0, 4, ref CodMajor, 4);
            if (Res == 0) {
              Res = wcl.wclWinReg.RegSetValueEx(Key, "COD Type", 0, 4, ref CodType, 4);
            }
          }

          int Status;
          if (Res != 0) {
            Status = wclDecodeMicrosoftError((uint)Res);
          }
          else {
            Status = 0;
          }

          // The key is closed on every path once it has been opened, including when a write or
          // delete failed.
          wcl.wclWinReg.RegCloseKey(Key);

          return Status;
        }

        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalSetConnectable(bool Connectable) {
        bool OldDiscoverable;
        // The current discoverable state is read first, so the method can restore it or put it
        // into the fallback mask.
        GetDiscoverable(out OldDiscoverable);

        if (FWin10) {
          // On Windows 10 the call sets connectable and discoverable to the same value, and the
          // old discoverable state is then restored. A failure returns 327697 without reading the
          // OS error.
          if (BthpEnableConnectableAndDiscoverable(FHandle, Connectable, Connectable)) {
            BluetoothEnableDiscovery(FHandle, OldDiscoverable);
            return 0;
          }
          return 327697;
        }

        int Status = 0;

        // On older systems the plain API is tried first. Only if it fails is the state sent as a
        // one-byte mask through DeviceIoControl.
        if (!BluetoothEnableIncomingConnections(FHandle, Connectable)) {
          // Connectable contributes 2 and the kept discoverable state contributes 1. For example,
          // Connectable true with OldDiscoverable false gives 2, and both true gives 3.
          byte I = 0;
          if (Connectable) {
            I = 2;
          }
          if (OldDiscoverable) {
            I |= 1;
          }
          IntPtr Opts = wcl.wclHelpers.AllocHGlobal(1);
          if (Opts == IntPtr.Zero) {
            Status = wcl.wclErrors.WCL_E_OUT_OF_MEMORY;
          }
          else {
            Marshal.WriteByte(Opts, I);

            uint Ret = 0;
            if (!wcl.wclWinAPI.DeviceIoControl(FHandle, WCL_IOCTL_BTH_SET_CONNECTABLE_DISCOVERABLE, Opts, 1, IntPtr.Zero, 0, out Ret, IntPtr.Zero)) {
              Status = 327697;
            }

            // The one-byte buffer is freed whether or not the IOCTL succeeded. The error code
            // 327697 is the same one the Windows 10 path uses.
            Marshal.FreeHGlobal(Opts);
          }
        }

        return Status;
      }

      protected override int HalSetDiscoverable(bool Discoverable) {
        bool OldConnectable;
        // This mirrors HalSetConnectable with the roles swapped. The current connectable state is
        // read first so it can be restored or kept in the mask.
        GetConnectable(out OldConnectable);

        if (FWin10) {
          // Both flags are set to Discoverable, and the previous connectable state is then
          // restored with a separate call. A failure returns 327698.
          if (wclMicrosoft.BthpEnableConnectableAndDiscoverable(FHandle, Discoverable, Discoverable)) {
            wclMicrosoft.BluetoothEnableIncomingConnections(FHandle, OldConnectable);
            return 0;
          }
          return 327698;
        }

        int Status = 0;

        if (!BluetoothEnableDiscovery(FHandle, Discoverable)) {
          // Discoverable contributes 1 and the kept connectable state contributes 2. For example,
          // Discoverable false with OldConnectable true gives 2.
          byte I = 0;
          if (Discoverable) {
            I = 1;
          }
          if (OldConnectable) {
            I |= 2;
          }
          IntPtr Opts = wcl.wclHelpers.AllocHGlobal(1);
          if (Opts == IntPtr.Zero) {
            Status = wcl.wclErrors.WCL_E_OUT_OF_MEMORY;
          }
          else {
            Marshal.WriteByte(Opts, I);

            uint Ret = 0;
            if (!wcl.wclWinAPI.DeviceIoControl(FHandle, WCL_IOCTL_BTH_SET_CONNECTABLE_DISCOVERABLE, Opts, 1, IntPtr.Zero, 0, out Ret, IntPtr.Zero)) {
              Status = 327698;
            }

            Marshal.FreeHGlobal(Opts);
          }
        }

        return Status;
      }

      protected override int HalSetName(string Name) {
        // IoT systems are rejected first. A non-admin caller then gets 327823 before any registry
        // access happens.
        if (wcl.wclOsVersion.IsWinIot) {
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
        }

        if (!wcl.wclWinAPI.wclIsUserAnAdmin()) {
          return 327823;
        }

        // read current name
        string CurName;
        // If the current name already equals the requested one, nothing is written. If reading the
        // current name fails, the method simply goes on.
        int Status = GetName(out CurName);
        if ((Status == 0) && (CurName == Name)) {
          return 0;
        }

        // The device instance string is needed to build the registry path. An empty string ends
        // the method with 327699.
        string InstanceId = GetRadioInstanceString();
        if (InstanceId == "") {
          return 327699;
        }

        // open radio key
        InstanceId = "SYSTEM\\CurrentControlSet\\Enum\\" + InstanceId + "\\Device Parameters";

        IntPtr Key;
        int Res = wcl.wclWinReg.RegOpenKey(wcl.wclWinReg.HKEY_LOCAL_MACHINE, InstanceId, out Key);
        if (Res != 0) {
          return wclDecodeMicrosoftError((uint)Res);
        }

        Status = 0;

        // store a new radio name to device's registry at HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\xxx\Device Parameters\Local Name
        string HostName = Environment.MachineName;
        // A name equal to the machine name removes the "Local Name" value instead of storing it.
        // Any other name is written, and so is an empty name, even when the machine name is empty.
        if ((Name != HostName) || (Name == "")) {
          byte[] Buffer = Encoding.UTF8.GetBytes(Name);
          // Adds one zero byte as a terminator after the UTF-8 bytes. For example, "Lab" is stored
          // as 4 bytes.
          Array.Resize(ref Buffer, Buffer.Length + 1);

          Res = wcl.wclWinReg.RegSetValueEx(Key, "Local Name", 0, 3, Buffer, (uint)Buffer.Length);
          if (Res != 0) {
            Status = wclDecodeMicrosoftError((uint)Res);
          }
        }
        else {
          // A missing value makes the delete fail, and that failure is decoded into Status like
          // any other.
          Res = wcl.wclWinReg.RegDeleteValue(Key, "Local Name");
          if (Res != 0) {
            Status = wclDecodeMicrosoftError((uint)Res);
          }
        }

        // The radio is notified only after the registry update succeeded. Otherwise the registry
        // error is returned.
        if (Status == 0) {
          // notify the radio

          IntPtr Opts = wcl.wclHelpers.AllocHGlobal(4);
          if (Opts == IntPtr.Zero) {
            Status = wcl.wclErrors.WCL_E_OUT_OF_MEMORY;
          }
          else {
            // The IOCTL input is a 4-byte buffer holding the 32-bit value 4. No output buffer is
            // used.
            Marshal.WriteInt32(Opts, 4);

            uint Code;
            // The IOCTL code is chosen by OS version, using the same XP threshold as the other
            // setters.
            if (wcl.wclOsVersion.OsVersion > wcl.wclWinVer.verWinXP) {
              Code = WCL_IOCTL_BTH_SET_LOCAL_NAME;
            }
            else {
              Code = WCL_IOCTL_BTH_SET_LOCAL_NAME_XP;
            }
            uint Res1 = 0;
            if (!wcl.wclWinAPI.DeviceIoControl(FHandle, Code, Opts, 4, IntPtr.Zero, 0, out Res1, IntPtr.Zero)) {
              // Unlike the connectable and discoverable setters, this failure reports the decoded
              // last Win32 error.
              Status = wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());
            }

            Marshal.FreeHGlobal(Opts);
          }
        }

        // The registry key is closed on every path after it was opened, including when notifying
        // the radio failed.
        wcl.wclWinReg.RegCloseKey(Key);

        return Status;
      }

      protected override int HalTurnOn() {
        // Both radio power changes need Windows 8 or later and are otherwise reported as
        // unsupported.
        if (wcl.wclOsVersion.OsVersion < wcl.wclWinVer.verWin8) {
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
        }

        return ChangeRadioState(true);
      }

      protected override int HalTurnOff() {
        if (wcl.wclOsVersion.OsVersion < wcl.wclWinVer.verWin8) {
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
        }

        return ChangeRadioState(false);
      }

      protected override int HalDiscoverClassic(byte Timeout) {
        // On Windows 10 or newer the timeout is stored before the WinRT discovery thread starts,
        // so the thread can read it.
        if (IsWin10OrNewer()) {
          FDiscTimeout = Timeout;
          return StartWinRtDiscovering(WinRtClassicDiscoveringThread);
        }
        else {
          // While a discovery thread already exists, a repeated call returns 0 and starts nothing
          // new.
          if (FDiscoverThread != null) {
            return 0;
          }

          try {
            // If the thread can't be created, the field is left null and the method returns
            // 327703.
            FDiscoverThread = new Thread(DiscoverClassicThread);
          }
          catch {
            FDiscoverThread = null;
          }
          if (FDiscoverThread == null) {
            return 327703;
          }

          // The timeout is stored before Start, so the new thread sees the value for this run.
          FDiscTimeout = Timeout;
          FDiscoverThread.Start();
        }
        return 0;
      }

      protected override int HalDiscoverBle(byte Timeout) {
        if (wcl.wclOsVersion.OsVersion < wcl.wclWinVer.verWin8) {
          // BLE is not supported
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
        }

        // From Windows 10 build 14393 on, WinRT BLE discovery is used. FBleDevices is cleared
        // first so it holds only this run's results, and HalGetRemoteDeviceType reads that list.
        if (((wcl.wclOsVersion.OsVersion == wcl.wclWinVer.verWin10) && (wcl.wclOsVersion.OsBuild >= 14393)) || (wcl.wclOsVersion.OsVersion > wcl.wclWinVer.verWin10)) {
          // BLE only

          FBleDevices.Clear();

          FDiscTimeout = Timeout;
          int Status = StartWinRtDiscovering(WinRtBleDiscoveringThread);
          // This status from the WinRT start is remapped to 331812 for BLE discovery.
          if (Status == 327828) {
            Status = 331812;
          }

          return Status;
        }
        else {
          // On the older path a discovery that is already running returns 327708, while
          // HalDiscoverClassic returns 0 in the same case.
          if (FDiscoverThread != null) {
            return 327708;
          }

          try {
            FDiscoverThread = new Thread(DiscoverBleThread);
          }
          catch {
            FDiscoverThread = null;
          }
          if (FDiscoverThread == null) {
            return 327703;
          }

          FDiscoverThread.Start();
        }
        return 0;
      }

      protected override int HalTerminate() {
        // Only WinRT discovery is stopped here. When no WinRT thread exists the method returns 0
        // without doing anything.
        if (FWinRtDiscThread != null) {
          return TerminateWinRtDiscovering();
        }
        return 0;
      }

      protected override int HalEnumPairedDevices(out Int64[] Devices) {
        Devices = null;
        int Status;

        // read devices
        BLUETOOTH_DEVICE_SEARCH_PARAMS Params = new BLUETOOTH_DEVICE_SEARCH_PARAMS();
        // Asks only for authenticated devices and issues no inquiry, so the radio doesn't scan and
        // only paired classic devices are listed.
        Params.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_SEARCH_PARAMS));
        Params.fReturnAuthenticated = true;
        Params.fReturnRemembered = false;
        Params.fReturnUnknown = false;
        Params.fReturnConnected = false;
        Params.fIssueInquiry = false;
        Params.cTimeoutMultiplier = 0;
        Params.hRadio = FHandle;
        BLUETOOTH_DEVICE_INFO DevInfo = new BLUETOOTH_DEVICE_INFO();
        DevInfo.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO));

        IntPtr Dev = BluetoothFindFirstDevice(ref Params, ref DevInfo);
        if (Dev == IntPtr.Zero) {
          int Err = Marshal.GetLastWin32Error();
          // Error 259 from the first find counts as success with no classic devices, and Devices
          // stays null. Any other error is decoded and skips the BLE step.
          if (Err != 259) {
            Status = wclDecodeMicrosoftError((uint)Err);
          }
          else {
            Status = 0;
          }
        }
        else {
          // The first match comes from BluetoothFindFirstDevice, and the array grows by one entry
          // for each device found.
          do {
            int Idx = 0;
            if (Devices == null) {
              Devices = new Int64[1];
            }
            else {
              Idx = Devices.Length;
              Array.Resize(ref Devices, Idx + 1);
            }
            Devices[Idx] = (Int64)DevInfo.Address.ullLong;
          } while (BluetoothFindNextDevice(Dev, ref DevInfo));

          // The search handle exists, and is closed, only when the first find succeeded.
          BluetoothFindDeviceClose(Dev);

          Status = 0;
        }

        // BLE devices
        if (Status == 0) {
          // BLE devices are added after the classic ones. For example, 2 classic and 3 BLE devices
          // give an array of 5 with BLE addresses at indexes 2 to 4.
          wclMicrosoftBleDevice[] BleDevices;
          EnumBle(out BleDevices);
          if ((BleDevices != null) && (BleDevices.Length != 0)) {
            int I = 0;
            if (Devices == null) {
              Devices = new Int64[BleDevices.Length];
            }
            else {
              I = Devices.Length;
              Array.Resize(ref Devices, I + BleDevices.Length);
            }

            for (int J = 0; J < BleDevices.Length; J++) {
              Devices[I + J] = BleDevices[J].Address;
            }
          }
        }

        return Status;
      }

      protected override int HalEnumConnectedDevices(out Int64[] Devices) {
        Devices = null;

        // Windows 10 build 10586 and later delegate to FConnectedEnumerator. Older systems filter
        // the paired list.
        if (((wcl.wclOsVersion.OsVersion == wcl.wclWinVer.verWin10) && (wcl.wclOsVersion.OsBuild >= 10586)) || (wcl.wclOsVersion.OsVersion > wcl.wclWinVer.verWin10)) {
          return FConnectedEnumerator.Enum(out Devices);
        }

        Int64[] Paired;
        // Each paired address is kept only if its connected status reads as true, and devices
        // whose status read fails are skipped. Devices stays null when nothing is paired and is an
        // empty array when none are connected.
        int Status = EnumPairedDevices(out Paired);

        if (Status == 0) {
          if ((Paired != null) && (Paired.Length != 0)) {
            List<Int64> Connected = new List<Int64>();

            for (int I = 0; I < Paired.Length; I++) {
              bool IsConnected;

              if (GetRemoteConnectedStatus((long)Paired[I], out IsConnected) == 0) {
                if (IsConnected) {
                  Connected.Add(Paired[I]);
                }
              }
            }

            Devices = Connected.ToArray();
          }
        }

        return Status;
      }

      protected override int HalEnumRemoteServices(Int64 Address, Guid Uuid, out soldeTixService[] Services) {
        Services = null;

        // One 61440-byte result buffer is allocated once and reused for every lookup result.
        uint Size = 61440;
        IntPtr Info = wcl.wclHelpers.AllocHGlobal((int)Size);
        if (Info == IntPtr.Zero) {
          return wcl.wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        int Status = 0;

        GCHandle UuidHandle;
        // The GUID is pinned so the pointer stored in the query set stays valid during the lookup.
        // An empty Guid is replaced by the L2CAP protocol UUID.
        if (Uuid != Guid.Empty) {
          UuidHandle = GCHandle.Alloc(Uuid, GCHandleType.Pinned);
        }
        else {
          UuidHandle = GCHandle.Alloc(wclUUIDs.L2CAP_PROTOCOL_UUID, GCHandleType.Pinned);
        }

        BLUETOOTH_ADDRESS RemoteAddr = new BLUETOOTH_ADDRESS();
        RemoteAddr.ullLong = Address;
        // The address is written as hex bytes from byte 5 down to byte 0, separated by colons and
        // wrapped in parentheses, and passed as the query context.
        string S = "(" + RemoteAddr.rgBytes_5.ToString("X2") + ":" + RemoteAddr.rgBytes_4.ToString("X2") + ":" + RemoteAddr.rgBytes_3.ToString("X2") + ":" + RemoteAddr.rgBytes_2.ToString("X2") + ":" + RemoteAddr.rgBytes_1.ToString("X2") + ":" + RemoteAddr.rgBytes_0.ToString("X2") + ")";

        wcl.wclWinSock.WSAQUERYSET Qs = new wcl.wclWinSock.WSAQUERYSET();
        uint QsSize = (uint)Marshal.SizeOf(typeof(wcl.wclWinSock.WSAQUERYSET));
        Qs.dwSize = QsSize;
        Qs.lpServiceClassId = UuidHandle.AddrOfPinnedObject();
        Qs.dwNameSpace = 16;
        Qs.lpszContext = S;

        uint Flags = 0x000093B0;
        IntPtr h;
        // A return of -1 means the lookup couldn't start. The error then comes from the last Win32
        // error, and no results are read.
        if (wcl.wclWinSock.WSALookupServiceBegin(ref Qs, Flags, out h) == -1) {
          Status = wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());
        }
        else {
          while (true) {
            // Size is reset before each call, because WSALookupServiceNext updates it in place.
            Size = 61440;
            // Any nonzero return ends the loop while Status stays 0. Reaching the end of the
            // results is therefore success, and Services stays null if no record qualified.
            if (wcl.wclWinSock.WSALookupServiceNext(h, Flags, ref Size, Info) != 0) {
              break;
            }

            wcl.wclWinSock.WSAQUERYSET ResultQs = (wcl.wclWinSock.WSAQUERYSET)Marshal.PtrToStructure(Info, typeof(wcl.wclWinSock.WSAQUERYSET));

            // Results that have no blob or an empty blob are skipped.
            if (ResultQs.lpBlob == IntPtr.Zero) {
              continue;
            }

            wcl.wclWinSock.BLOB Blob = (wcl.wclWinSock.BLOB)Marshal.PtrToStructure(ResultQs.lpBlob, typeof(wcl.wclWinSock.BLOB));
            if (Blob.cbSize <= 0) {
              continue;
            }

            byte[] BData = new byte[Blob.cbSize];
            Marshal.Copy(Blob.pBlobData, BData, 0, (int)Blob.cbSize);

            // Each blob is parsed as SDP data, and only the first record in it is used.
            wclSdpParser P = new wclSdpParser(BData);

            wclSdpServiceRecords R = P.Records;
            if (R == null) {
              continue;
            }
            if (R.Count == 0) {
              continue;
            }

            wclSdpServiceRecord Rec = R[0];

            // The UUID comes from the first element of attribute 0x0001. Only when that attribute
            // is absent is attribute 0x0009 used.
            wclSdpAttribute Att = Rec[0x0001];
            bool UsePrimary = Att != null;
            if (!UsePrimary) {
              Att = Rec[0x0009];
            }

            if (Att == null) {
              continue;
            }
            if (Att.Elements == null) {
              continue;
            }
            if (Att.Elements.Count == 0) {
              continue;
            }

            wclSdpElement El;

            if (UsePrimary) {
              El = Att.Elements[0];
            }
            else {
              El = null;
              // Picks the first element whose 16-bit value isn't 0x1101. A size of 2 uses the
              // word, a size of 4 its low 16 bits, and any other size uses data bytes 2 and 3. If
              // every element matches 0x1101, the first element is used.
              for (int I = 0; I < Att.Elements.Count; I++) {
                ushort W;
                switch (Att.Elements[I].Size) {
                  case 2: {
                      W = Att.Elements[I].AsWord;
                      break;
                    }
                  case 4: {
                      W = (ushort)(Att.Elements[I].AsLong & 0xFFFF);
                      break;
                    }
                  default: {
                      W = (ushort)((Att.Elements[I].Data[2] << 8) + Att.Elements[I].Data[3]);
                      break;
                    }
                }
                if (W != 0x1101) {
                  El = Att.Elements[I];
                  break;
                }
              }

              if (El == null) {
                El = Att.Elements[0];
              }
            }

            Guid U;
            // A short UUID is placed onto the base UUID. For example, the word 0x110A becomes
            // {0000110A-0000-1000-8000-00805F9B34FB}, and for 4-byte values only the low 16 bits
            // are kept.
            switch (El.Size) {
              // 16/32 bits UUIDs
              case 2: {
                  U = new Guid("{0000" + El.AsWord.ToString("X4") + "-0000-1000-8000-00805F9B34FB}");
                  break;
                }
              case 4: {
                  U = new Guid("{0000" + (El.AsLong & 0xFFFF).ToString("X4") + "-0000-1000-8000-00805F9B34FB}");
                  break;
                }
              // 128 bits UUID
              default: {
                  // The 16 data bytes are read in big-endian order into the 8-4-4-4-12 groups of
                  // the GUID string.
                  U = new Guid("{" + ((El.Data[0] << 24) + (El.Data[1] << 16) + (El.Data[2] << 8) + El.Data[3]).ToString("X8") + "-" + ((El.Data[4] << 8) + El.Data[5]).ToString("X4") + "-" + ((El.Data[6] << 8) + El.Data[7]).ToString("X4") + "-" + ((El.Data[8] << 8) + El.Data[9]).ToString("X4") + "-" + El.Data[10].ToString("X2") + El.Data[11].ToString("X2") + El.Data[12].ToString("X2") + El.Data[13].ToString("X2") + El.Data[14].ToString("X2") + El.Data[15].ToString("X2") + "}");
                  break;
                }
            }

            byte Ch = 0;
            // The channel is the third element of attribute 0x0004. It stays 0 when that attribute
            // has fewer than three elements.
            Att = Rec[0x0004];
            if ((Att != null) && (Att.Elements != null) && (Att.Elements.Count > 2)) {
              El = Att.Elements[2];
              // RFCOMM channel could be not a byte
              Ch = El.AsByte;
            }

            string Name = "";
            bool Uni = false;
            // The second element of attribute 0x0006 selects the text encoding. The value 106
            // means UTF-8, and any other value means UTF-16. When the attribute is missing, UTF-8
            // is used.
            Att = Rec[0x0006];
            if ((Att != null) && (Att.Elements != null) && (Att.Elements.Count > 1)) {
              El = Att.Elements[1];
              Uni = El.AsWord != 106;
            }
            // The name comes from attribute 0x0100, decoded over El.Size bytes, with trailing NUL
            // characters removed. Attribute 0x0101 supplies the comment the same way.
            Att = Rec[0x0100];
            if ((Att != null) && (Att.Elements != null) && (Att.Elements.Count > 0)) {
              El = Att.Elements[0];
              if (Uni) {
                Name = Encoding.Unicode.GetString(El.Data, 0, (int)El.Size);
              }
              else {
                Name = Encoding.UTF8.GetString(El.Data, 0, (int)El.Size);
              }
              Name = Name.TrimEnd(new char[] { '\0' });
            }

            string Comment = "";
            Att = Rec[0x0101];
            if ((Att != null) && (Att.Elements != null) && (Att.Elements.Count > 0)) {
              El = Att.Elements[0];
              if (Uni) {
                Comment = Encoding.Unicode.GetString(El.Data, 0, (int)El.Size);
              }
              else {
                Comment = Encoding.UTF8.GetString(El.Data, 0, (int)El.Size);
              }
              Comment = Comment.TrimEnd(new char[] { '\0' });
            }

            // Services grows by one per record. The record ID is cast to uint and used as the
            // service handle.
            int Idx = 0;
            if (Services == null) {
              Services = new soldeTixService[1];
            }
            else {
              Idx = Services.Length;
              Array.Resize(ref Services, Idx + 1);
            }
            Services[Idx].Handle = (uint)Rec.ID;
            Services[Idx].Uuid = U;
            Services[Idx].Channel = Ch;
            Services[Idx].Name = Name;
            Services[Idx].Comment = Comment;
          } // while (true)

          // The lookup is ended only if it began. The pinned GUID and the result buffer are freed
          // on both paths.
          wcl.wclWinSock.WSALookupServiceEnd(h);
        }

        UuidHandle.Free();
        Marshal.FreeHGlobal(Info);

        return Status;
      }

      protected override int HalIsRemoteDeviceInRange(Int64 Address, out bool InRange) {
        // Always returns 0, and the answer is carried in InRange. After XP, the device counts as
        // in range when an SDP connection opens, and that connection is closed at once.
        if (wcl.wclOsVersion.OsVersion > wcl.wclWinVer.verWinXP) {
          long Conn;
          InRange = SdpConnect(Address, out Conn) == 0;
          if (InRange) {
            SdpDisconnect(Conn);
          }
        }
        else {
          soldeTixService[] Services;
          // On XP the device counts as in range when a service lookup with the L2CAP UUID
          // succeeds.
          InRange = HalEnumRemoteServices(Address, wclUUIDs.L2CAP_PROTOCOL_UUID, out Services) == 0;
        }

        return 0;
      }

      protected override int HalRemoteDisconnect(Int64 Address) {
        if (wcl.wclOsVersion.OsVersion <= wcl.wclWinVer.verWinXP) {
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
        }

        soldeTixDeviceType DevType;
        // The disconnect method depends on the resolved device type. Mixed devices try classic
        // first and BLE only if that fails. Any other type returns 327731.
        int Res = HalGetRemoteDeviceType(Address, out DevType);
        if (Res != 0) {
          return Res;
        }

        switch (DevType) {
          case soldeTixDeviceType.dtClassic: {
              return DisconnectClassic(Address);
            }
          case soldeTixDeviceType.dtBle: {
              return DisconnectBle(Address);
            }
          case soldeTixDeviceType.dtMixed: {
              Res = DisconnectClassic(Address);
              if (Res != 0) {
                Res = DisconnectBle(Address);
              }
              return Res;
            }
        }

        return 327731;
      }

      protected override int HalGetRemoteAddressType(Int64 Address, out soldeTixAddressType AddrType) {
        AddrType = soldeTixAddressType.atUnspecified;

        soldeTixDeviceType DevType;
        int Res = HalGetRemoteDeviceType(Address, out DevType);
        if (Res == 0) {
          switch (DevType) {
            case soldeTixDeviceType.dtClassic: {
                AddrType = soldeTixAddressType.atClassic;
                break;
              }
            case soldeTixDeviceType.dtBle: {
                // BLE devices get an unspecified address type before Windows 10 build 10586. On
                // newer builds FLeAddrTypeReader reads the type, and its status becomes the
                // result.
                if ((wcl.wclOsVersion.OsVersion < wcl.wclWinVer.verWin10) || ((wcl.wclOsVersion.OsVersion == wcl.wclWinVer.verWin10) && (wcl.wclOsVersion.OsBuild < 10586))) {
                  AddrType = soldeTixAddressType.atUnspecified;
                }
                else {
                  Res = FLeAddrTypeReader.ReadAddrType(Address, out AddrType);
                }
                break;
              }
            case soldeTixDeviceType.dtMixed: {
                // Mixed devices are always reported with a public address. Unknown devices give
                // 327827.
                AddrType = soldeTixAddressType.atPublic;
                break;
              }
            case soldeTixDeviceType.dtUnknown: {
                Res = 327827;
                break;
              }
          }
        }

        return Res;
      }

      protected override int HalGetRemoteCod(Int64 Address, out uint Cod) {
        BLUETOOTH_DEVICE_INFO Info = new BLUETOOTH_DEVICE_INFO();
        // Class of device comes from GetRemoteDeviceInfo and is 0 when that call fails.
        int Status = GetRemoteDeviceInfo(Address, out Info);
        if (Status == 0) {
          Cod = Info.ulClassofDevice;
          return Status;
        }

        Cod = 0;
        return Status;
      }

      protected override int HalGetRemoteDeviceType(Int64 Address, out soldeTixDeviceType DevType) {
        // 327716 marks the type as not yet resolved. Each later stage runs only while Status still
        // holds it, and DevType defaults to classic.
        DevType = soldeTixDeviceType.dtClassic;
        int Status = 327716;

        // From Windows 10 build 15063 on, FDevTypeReader is asked first.
        if (((wcl.wclOsVersion.OsVersion == wcl.wclWinVer.verWin10) && (wcl.wclOsVersion.OsBuild >= 15063)) || (wcl.wclOsVersion.OsVersion > wcl.wclWinVer.verWin10)) {
          Status = FDevTypeReader.ReadType(Address, out DevType);
        }

        // use BLE discovery thread
        if ((Status == 327716) && (wcl.wclOsVersion.OsVersion == wcl.wclWinVer.verWin10)) {
          // On Windows 10 builds after 12040, an address found by the last BLE discovery run
          // counts as BLE.
          if (wcl.wclOsVersion.OsBuild > 12040) {
            if (FBleDevices.IndexOf(Address) > -1) {
              DevType = soldeTixDeviceType.dtBle;
              Status = 0;
            }
          }
        }

        // use BLE API
        if ((Status == 327716) && (wcl.wclOsVersion.OsVersion >= wcl.wclWinVer.verWin8)) {
          // From Windows 8 on, an address in the BLE device enumeration counts as BLE.
          wclMicrosoftBleDevice[] BleDevs;
          EnumBle(out BleDevs);
          if (BleDevs != null) {
            foreach (wclMicrosoftBleDevice BDev in BleDevs) {
              if (BDev.Address == Address) {
                DevType = soldeTixDeviceType.dtBle;
                Status = 0;
                break;
              }
            }
          }
        }

        // use device info list
        if ((Status == 327716) && (wcl.wclOsVersion.OsVersion > wcl.wclWinVer.verWinXP)) {
          // The first try sizes the buffer for the list header plus 99 more BTH_DEVICE_INFO
          // entries.
          uint Size = (uint)Marshal.SizeOf(typeof(BTH_DEVICE_INFO_LIST)) + (uint)Marshal.SizeOf(typeof(BTH_DEVICE_INFO)) * 99;

          IntPtr ListPtr = wcl.wclHelpers.AllocHGlobal((int)Size);
          if (ListPtr == IntPtr.Zero) {
            Status = wcl.wclErrors.WCL_E_OUT_OF_MEMORY;
          }
          else {
            uint Returned = 0;
            if (!wcl.wclWinAPI.DeviceIoControl(FHandle, IOCTL_BTH_GET_DEVICE_INFO, IntPtr.Zero, 0, ListPtr, Size, out Returned, IntPtr.Zero)) {
              int Err = Marshal.GetLastWin32Error();
              // Either of these errors means the buffer was too small. It is reallocated to the
              // reported Returned size and the IOCTL is retried once.
              if ((Err == 234) || (Err == 122)) {
                // calc the required buffer size
                Marshal.FreeHGlobal(ListPtr);
                ListPtr = wcl.wclHelpers.AllocHGlobal((int)Returned);
                if (ListPtr == IntPtr.Zero) {
                  Status = wcl.wclErrors.WCL_E_OUT_OF_MEMORY;
                }
                else {
                  if (!wcl.wclWinAPI.DeviceIoControl(FHandle, IOCTL_BTH_GET_DEVICE_INFO, IntPtr.Zero, 0, ListPtr, Returned, out Size, IntPtr.Zero)) {
                    Status = wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());
                  }
                  else {
                    Status = 0;
                  }
                }
              }
              else {
                Status = wclDecodeMicrosoftError((uint)Err);
              }
            }
            else {
              Status = 0;
            }

            BTH_DEVICE_INFO_LIST DevList = new BTH_DEVICE_INFO_LIST(ListPtr);
            if (DevList.numOfDevices > 0) {
              for (uint I = 0; I < DevList.numOfDevices; I++) {
                if (DevList.deviceList[(int)I].address == Address) {
                  // A matching entry with bit 0x8000 set is BLE, or mixed if BDIF_BR is also set.
                  // Without that bit it is classic.
                  if ((DevList.deviceList[(int)I].flags & 0x8000) != 0) {
                    if ((DevList.deviceList[(int)I].flags & BDIF_BR) != 0) {
                      DevType = soldeTixDeviceType.dtMixed;
                    }
                    else {
                      DevType = soldeTixDeviceType.dtBle;
                    }
                  }
                  else {
                    DevType = soldeTixDeviceType.dtClassic;
                  }
                  Status = 0;
                  break;
                }
              }
            }

            if (ListPtr != IntPtr.Zero) {
              Marshal.FreeHGlobal(ListPtr);
            }
          }
        }

        // last chance - return Classic for XP
        if ((Status == 327716) && (wcl.wclOsVersion.OsVersion <= wcl.wclWinVer.verWinXP)) {
          // On XP an unresolved type falls back to classic with success.
          DevType = soldeTixDeviceType.dtClassic;
          Status = 0;
        }

        return Status;
      }

      protected override int HalGetRemoteName(Int64 Address, out string Name) {
        Name = "";
        // 327716 marks the name as not yet found.
        int Status = 327716;

        // get name from Ble API
        if (wcl.wclOsVersion.OsVersion >= wcl.wclWinVer.verWin8) {
          wclMicrosoftBleDevice[] BleDevs;
          // From Windows 8 on, the name of a matching BLE device is used first.
          EnumBle(out BleDevs);
          if (BleDevs != null) {
            foreach (wclMicrosoftBleDevice BDev in BleDevs) {
              if (BDev.Address == Address) {
                Name = BDev.Name;
                Status = 0;
                break;
              }
            }
          }

          // On Windows 10 FLeNameReader is tried next, and its status 327759 is reported as
          // 327806.
          if ((Status != 0) && (wcl.wclOsVersion.OsVersion >= wcl.wclWinVer.verWin10)) {
            Status = FLeNameReader.ReadName(Address, out Name);
            if (Status == 327759) {
              Status = 327806;
            }
          }
        }

        // Windows XP way
        if (Status != 0) {
          BLUETOOTH_DEVICE_INFO Info;
          // If no name was found yet, the device info record is read, and its status replaces the
          // earlier one.
          Status = GetRemoteDeviceInfo(Address, out Info);
          if (Status == 0) {
            Name = Info.szName;

            // the Bluetooth device might not be bond -> do it an other way
            if ((Name == "") && (wcl.wclOsVersion.OsVersion >= wcl.wclWinVer.verWin10)) {
              // On Windows 10 an empty name is read again with FClassicNameReader, using the same
              // status remap.
              Status = FClassicNameReader.ReadName(Address, out Name);
              if (Status == 327759) {
                Status = 327806;
              }
            }
          }
        }

        return Status;
      }
    }
  }
} // namespace soldeTix
