/*
 * Runs the start-up and shutdown of the Windows Bluetooth radio. It loads the system Bluetooth
 * libraries and resolves their entry points, starts Winsock and COM where the OS needs it, opens
 * the radio handle, and registers an authentication callback along with a helper thread; the
 * Hal*Uninitialize/Unload/Unregister overrides undo each of these steps. HalLoadApi must run
 * before HalGetFunctions, because both read FOldDll and FNewDll. HalUnloadApi frees the modules
 * whose entry points HalClearFunctions sets to null. MessageReceived passes pairing prompts to the
 * Do* handlers, writes their answers back into the messages, and tracks the radio being plugged in
 * or removed so it can post status changes. Helper methods disconnect a classic device through a
 * device IOCTL and take ownership of a Bluetooth registry key using temporarily enabled
 * privileges.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using wclCommon;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    private partial class wclMicrosoftRadio : soldeTixRadio
    {
      // Generic
      private int DisconnectClassic(long Address)
      {
        // The eight bytes hold the 64-bit device address, which is the IOCTL input buffer. If
        // allocation fails, the out-of-memory code is returned before any driver call.
        IntPtr ptr = wclHelpers.AllocHGlobal(8);
        if (ptr == IntPtr.Zero)
          return wclErrors.WCL_E_OUT_OF_MEMORY;

        Marshal.WriteInt64(ptr, Address);

        uint written;
        // The IOCTL is sent to the radio handle FHandle with no output buffer, so the written
        // count is never examined.
        bool Result = wclWinAPI.DeviceIoControl(FHandle, IOCTL_BTH_DISCONNECT_DEVICE, ptr, 8, IntPtr.Zero, 0,
          out written, IntPtr.Zero);

        // The buffer is freed before branching on Result, so both the success path and the failure
        // path release it.
        Marshal.FreeHGlobal(ptr);
        if (Result)
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());
      }

      // Security
      private int UpdatePrivilege(IntPtr Token, bool Add, string Name)
      {
        wclSecurity.TOKEN_PRIVILEGES NP;

        NP = new wclSecurity.TOKEN_PRIVILEGES();
        // A one-element array matches PrivilegeCount 1. Adding sets SE_PRIVILEGE_ENABLED; removing
        // sets attributes to 0, which disables the privilege in AdjustTokenPrivileges.
        NP.Privileges = new wclSecurity.LUID_AND_ATTRIBUTES[1];
        NP.PrivilegeCount = 1;
        NP.Privileges[0].Luid = 0;
        if (Add)
          NP.Privileges[0].Attributes = wclSecurity.SE_PRIVILEGE_ENABLED;
        else
          NP.Privileges[0].Attributes = 0;

        // The LUID is looked up on the local system because the machine name is null. A failed
        // lookup returns its own code before the token is touched.
        if (!wclSecurity.LookupPrivilegeValue(null, Name, out NP.Privileges[0].Luid))
          return 331952;

        // DisableAllPrivileges is false, so only this single entry changes, and no previous state
        // is requested. A true return is treated as success.
        if (!wclSecurity.AdjustTokenPrivileges(Token, false, ref NP, 0, IntPtr.Zero, IntPtr.Zero))
          return 331953;

        return wclErrors.WCL_E_SUCCESS;
      }

      private int AddPrivileges(IntPtr Token)
      {
        // The privileges are enabled in the order restore, backup, take-ownership, and each step
        // runs only if the one before it succeeded.
        int Result = UpdatePrivilege(Token, true, wclSecurity.SE_RESTORE_NAME);
        if (Result == 0)
        {
          Result = UpdatePrivilege(Token, true, wclSecurity.SE_BACKUP_NAME);
          if (Result == 0)
          {
            Result = UpdatePrivilege(Token, true, wclSecurity.SE_TAKE_OWNERSHIP_NAME);
            // If take-ownership fails, backup is disabled here. Result is still nonzero, so
            // restore is disabled below as well, and the take-ownership error is returned. On
            // failure, every privilege this method enabled is disabled again.
            if (Result != 0)
              UpdatePrivilege(Token, false, wclSecurity.SE_BACKUP_NAME);
          }
          if (Result != 0)
            UpdatePrivilege(Token, false, wclSecurity.SE_RESTORE_NAME);
        }

        return Result;
      }

      private int RemovePrivileges(IntPtr Token)
      {
        // Privileges are disabled in the reverse of the order AddPrivileges enables them. Each
        // call's result is ignored, and success is always returned.
        UpdatePrivilege(Token, false, wclSecurity.SE_TAKE_OWNERSHIP_NAME);
        UpdatePrivilege(Token, false, wclSecurity.SE_BACKUP_NAME);
        UpdatePrivilege(Token, false, wclSecurity.SE_RESTORE_NAME);

        return wclErrors.WCL_E_SUCCESS;
      }

      private int TakeRegistryOwnership()
      {
        // Requires Windows 10 build 10240 or newer and a user who is an administrator. Each
        // precondition has its own return code, and both are checked before a token is opened.
        if (!IsWin10OrNewer())
          return 331871;

        if (!wclWinAPI.wclIsUserAnAdmin())
          return 331943;

        IntPtr proc = wclWinAPI.GetCurrentProcess();
        IntPtr token;
        // The token is opened for adjusting and querying privileges. After this point it is closed
        // at the end of the method on every path.
        if (!wclSecurity.OpenProcessToken(proc, wclSecurity.TOKEN_ADJUST_PRIVILEGES | wclSecurity.TOKEN_QUERY, out token))
          return 331951;

        int res = AddPrivileges(token);
        if (res == 0)
        {
          IntPtr sid;
          // Builds the SID of the built-in Administrators group from the NT authority, the builtin
          // domain RID and the admins alias RID, which are two sub-authorities.
          if (!wclSecurity.AllocateAndInitializeSid(ref wclSecurity.SECURITY_NT_AUTHORITY, 2, wclSecurity.SECURITY_BUILTIN_DOMAIN_RID, wclSecurity.DOMAIN_ALIAS_RID_ADMINS, 0, 0, 0, 0, 0, 0, out sid))
            res = 331954;
          else
          {
            // Makes Administrators the owner of the key named by WCL_BLE_BLUETOOTH_KEY. The
            // privileges enabled above let the owner be set even when the current DACL denies
            // access.
            uint Result = wclSecurity.SetNamedSecurityInfo(WCL_BLE_BLUETOOTH_KEY, wclSecurity.SE_OBJECT_TYPE.SE_REGISTRY_KEY,
              wclSecurity.OWNER_SECURITY_INFORMATION, sid, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (Result != 0)
            {
              // A key that does not exist counts as success, and the DACL step is skipped.
              if (Result == wclSecurity.ERROR_FILE_NOT_FOUND)  // Could not find the key - no problem :-)
                res = wclErrors.WCL_E_SUCCESS;
              else
                res = 331955;
            }
            else
            {
              // A single explicit entry that grants the Administrators group full key access, with
              // no inheritance to subkeys.
              wclSecurity.EXPLICIT_ACCESS EA;
              EA = new wclSecurity.EXPLICIT_ACCESS();
              EA.grfAccessPermissions = wclSecurity.KEY_ALL_ACCESS;
              EA.grfAccessMode = wclSecurity.ACCESS_MODE.SET_ACCESS;
              EA.grfInheritance = wclSecurity.NO_INHERITANCE;
              EA.Trustee.TrusteeForm = wclSecurity.TRUSTEE_FORM.TRUSTEE_IS_SID;
              EA.Trustee.TrusteeType = wclSecurity.TRUSTEE_TYPE.TRUSTEE_IS_GROUP;
              EA.Trustee.ptstrName = sid;
              IntPtr acl;
              // With no old ACL given, SetEntriesInAcl builds a new ACL that holds only this
              // entry. The system allocates it, and it is released with LocalFree.
              Result = wclSecurity.SetEntriesInAcl(1, ref EA, IntPtr.Zero, out acl);
              if (Result != 0)
                res = 331956;
              else
              {
                // Replaces the key's DACL with that ACL, now that Administrators owns the key.
                Result = wclSecurity.SetNamedSecurityInfo(WCL_BLE_BLUETOOTH_KEY, wclSecurity.SE_OBJECT_TYPE.SE_REGISTRY_KEY,
                  wclSecurity.DACL_SECURITY_INFORMATION, IntPtr.Zero, IntPtr.Zero, acl, IntPtr.Zero);
                if (Result != 0)
                  res = 331957;

                // The ACL is freed whether or not setting the DACL succeeded.
                wclWinAPI.LocalFree(acl);
              }
            }

            // The SID is freed only after both the owner call and the ACL build have used it.
            wclSecurity.FreeSid(sid);
          }

          // Privileges are removed only when AddPrivileges succeeded, because AddPrivileges
          // already undoes its own partial changes when it fails.
          RemovePrivileges(token);
        }

        wclWinAPI.CloseHandle(token);

        return res;
      }

      private bool IsWin10OrNewer()
      {
        // True for any version above Windows 10, or for Windows 10 at build 10240 or higher. For
        // example, Windows 10 build 10586 gives true.
        return wclOsVersion.OsVersion > wclWinVer.verWin10 ||
          (wclOsVersion.OsVersion == wclWinVer.verWin10 && wclOsVersion.OsBuild >= 10240);
      }

      private bool IsGattServerSupported()
      {
        // Follows the same pattern with a build threshold of 15063; && binds tighter than ||. For
        // example, Windows 10 build 14393 gives false and build 15063 gives true.
        return wclOsVersion.OsVersion == wclWinVer.verWin10 && wclOsVersion.OsBuild >= 15063 ||
          wclOsVersion.OsVersion > wclWinVer.verWin10;
      }

      // Events handlers
      protected override void MessageReceived(wclMessage Message)
      {
        // Category 3 messages are cast to soldeTixMessage and handled only when their Api equals
        // this radio's Api. Other messages skip straight to the base handler.
        if (Message.Category == 3)
        {
          soldeTixMessage BtMessage = (soldeTixMessage)Message;

          if ((BtMessage).Api == Api)
          {
            byte Id = Message.Id;
            switch (Id)
            {
              case 12:
                // Addresses are added to FBleDevices only on Windows 10 or newer and only while
                // LeDiscovering is true. Duplicate addresses are not filtered here.
                if (wclOsVersion.OsVersion >= wclWinVer.verWin10 && LeDiscovering)
                  FBleDevices.Add(((soldeTixDeviceFoundMessage)BtMessage).Address);
                break;

              case 11:
                CloseDiscoverThreadHandle();
                break;

              case 28:
                // Only an authentication-completed message for PairAddress closes the pairing
                // thread handle. Messages for other addresses are ignored.
                if (((soldeTixAuthenticationCompletedMessage)Message).Address != PairAddress)
                  break;

                ClosePairingThreadHandle();
                break;

              case 80:
                soldeTixMsBlePinRequestMessage MsPinMessage = (soldeTixMsBlePinRequestMessage)BtMessage;
                // Each pairing prompt starts from a default answer, lets the matching Do* handler
                // change it by ref, and then writes the final value back into the message through
                // its Set* method.
                string Pin = "";
                DoPinRequest(MsPinMessage.Address, ref Pin);
                MsPinMessage.SetPin(Pin);
                break;

              case 81:
                soldeTixMsBleNumericComparisonMessage MsNumCompMessage = (soldeTixMsBleNumericComparisonMessage)BtMessage;
                bool Conf = false;
                DoNumericComparison(MsNumCompMessage.Address, MsNumCompMessage.Number, ref Conf);
                MsNumCompMessage.SetConfirm(Conf);
                break;

              case 82:
                soldeTixMsBlePasskeyRequestMessage MsPassReqMessage = (soldeTixMsBlePasskeyRequestMessage)BtMessage;
                UInt32 PassKey = 0;
                DoPasskeyRequest(MsPassReqMessage.Address, ref PassKey);
                MsPassReqMessage.SetPasskey(PassKey);
                break;

              case 83:
                soldeTixMsBleConfirmOnlyMessage MsConfOnlyMessage = (soldeTixMsBleConfirmOnlyMessage)BtMessage;
                bool Confirm = false;
                DoConfirm(MsConfOnlyMessage.Address, ref Confirm);
                MsConfOnlyMessage.SetConfirm(Confirm);
                break;

              case 84:
                soldeTixMsBleProtectionRequestMessage MsProtMessage = (soldeTixMsBleProtectionRequestMessage)BtMessage;
                soldeTixLeProtectionLevel Prot = soldeTixLeProtectionLevel.pplDefault;
                DoProtectionLevelRequest(MsProtMessage.Address, ref Prot);
                MsProtMessage.SetProtection(Prot);
                break;

              case 85:
                soldeTixMsIoCapRequestMessage MsIoCapMessage = (soldeTixMsIoCapRequestMessage)BtMessage;
                // The defaults are bonding with MITM protection required, display-keyboard
                // capability, and no OOB data; they are used if the handler leaves them unchanged.
                soldeTixMitmProtection MitmProt = soldeTixMitmProtection.mitmProtectionRequiredBonding;
                soldeTixIoCapability IoCap = soldeTixIoCapability.iocapDisplayKeyboard;
                bool OobPresentCap = false;
                DoIoCapabilityRequest(MsIoCapMessage.Address, ref MitmProt, ref IoCap, ref OobPresentCap);
                MsIoCapMessage.SetMitm(MitmProt);
                MsIoCapMessage.SetIoCap(IoCap);
                MsIoCapMessage.SetOobPresent(OobPresentCap);
                break;

              case 86:
                soldeTixMsOobDataRequestMessage MsOobMessage = (soldeTixMsOobDataRequestMessage)BtMessage;
                soldeTixOobData OobData = new soldeTixOobData();
                DoOobDataRequest(MsOobMessage.Address, ref OobData);
                MsOobMessage.SetOobData(OobData);
                break;
            }
          }
        }

        // Base handling runs after the pairing answers are written and before the hardware-change
        // logic below.
        base.MessageReceived(Message);

        // A category 1, Id 1 message is cast to a hardware-change message. Only changes whose
        // device class is GUID_DEVCLASS_BLUETOOTH are handled.
        if (Message.Category == 1 && Message.Id == 1)
        {
          wclHardwareChangeMessage HwMessage = (wclHardwareChangeMessage)Message;
          if (HwMessage.DeviceClass == GUID_DEVCLASS_BLUETOOTH)
          {
            bool NotifyStatus = false;
            if (HwMessage.Inserted)
            {
              // On insertion, the radio handle is reopened if it is unavailable, and FPlugged is
              // refreshed. NotifyStatus is set only when a state actually turns on, so a repeated
              // insert notice posts nothing.
              if (!Available || !FPlugged)
              {
                if (!Available)
                {
                  OpenRadioHandle();
                  if (Available)
                    NotifyStatus = true;
                }

                if (!FPlugged)
                {
                  FPlugged = Plugged;
                  if (FPlugged)
                    NotifyStatus = true;
                }
              }
            }

            if (!HwMessage.Inserted)
            {
              if (Available || FPlugged)
              {
                if (Available)
                {
                  // On removal, the code checks whether any radio is still present with
                  // BluetoothFindFirstRadio. The find handle and any radio handle the probe
                  // returns are closed right away.
                  BLUETOOTH_FIND_RADIO_PARAMS FindParams = new BLUETOOTH_FIND_RADIO_PARAMS();
                  FindParams.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAMS));

                  IntPtr radio = IntPtr.Zero;
                  IntPtr find_result = BluetoothFindFirstRadio(ref FindParams, out radio);
                  if (find_result != IntPtr.Zero)
                  {
                    BluetoothFindRadioClose(find_result);
                    if (radio != IntPtr.Zero)
                      wclWinAPI.CloseHandle(radio);
                  }
                  // The radio handle is closed only when the probe finds no radio. A
                  // Bluetooth-class removal while a radio is still found leaves it open.
                  if (radio == IntPtr.Zero)
                  {
                    CloseRadioHandle();
                    NotifyStatus = true;
                  }
                }

                if (FPlugged)
                {
                  // Plugged is read again, and a change to false counts as a status change.
                  FPlugged = Plugged;
                  if (!FPlugged)
                    NotifyStatus = true;
                }
              }
            }

            // At most one status message is posted per hardware change, even if both Available and
            // FPlugged changed.
            if (NotifyStatus)
            {
              wclMessage Msg = new soldeTixStatusChangedMessage(soldeTixApi.baMicrosoft);
              Receiver.Post(Msg, false);
              Msg.Release();
            }
          }
        }
      }

      // HAL stuff
      protected override int HalGetFunctions()
      {
        // Needs FOldDll, which HalLoadApi sets; it may be the same module as FNewDll.
        if (FOldDll == IntPtr.Zero)
          return 327686;

        _BluetoothFindFirstRadio = (PBluetoothFindFirstRadio)wclWinAPI.GetProcAddress(FOldDll, "BluetoothFindFirstRadio", typeof(PBluetoothFindFirstRadio));
        _BluetoothFindRadioClose = (PBluetoothFindRadioClose)wclWinAPI.GetProcAddress(FOldDll, "BluetoothFindRadioClose", typeof(PBluetoothFindRadioClose));
        _BluetoothGetRadioInfo = (PBluetoothGetRadioInfo)wclWinAPI.GetProcAddress(FOldDll, "BluetoothGetRadioInfo", typeof(PBluetoothGetRadioInfo));
        _BluetoothIsConnectable = (PBluetoothIsConnectable)wclWinAPI.GetProcAddress(FOldDll, "BluetoothIsConnectable", typeof(PBluetoothIsConnectable));
        _BluetoothIsDiscoverable = (PBluetoothIsDiscoverable)wclWinAPI.GetProcAddress(FOldDll, "BluetoothIsDiscoverable", typeof(PBluetoothIsDiscoverable));
        _BluetoothEnableIncomingConnections = (PBluetoothEnableIncomingConnections)wclWinAPI.GetProcAddress(FOldDll, "BluetoothEnableIncomingConnections", typeof(PBluetoothEnableIncomingConnections));
        _BluetoothEnableDiscovery = (PBluetoothEnableDiscovery)wclWinAPI.GetProcAddress(FOldDll, "BluetoothEnableDiscovery", typeof(PBluetoothEnableDiscovery));
        _BluetoothFindFirstDevice = (PBluetoothFindFirstDevice)wclWinAPI.GetProcAddress(FOldDll, "BluetoothFindFirstDevice", typeof(PBluetoothFindFirstDevice));
        _BluetoothFindNextDevice = (PBluetoothFindNextDevice)wclWinAPI.GetProcAddress(FOldDll, "BluetoothFindNextDevice", typeof(PBluetoothFindNextDevice));
        _BluetoothFindDeviceClose = (PBluetoothFindDeviceClose)wclWinAPI.GetProcAddress(FOldDll, "BluetoothFindDeviceClose", typeof(PBluetoothFindDeviceClose));
        _BluetoothGetDeviceInfo = (PBluetoothGetDeviceInfo)wclWinAPI.GetProcAddress(FOldDll, "BluetoothGetDeviceInfo", typeof(PBluetoothGetDeviceInfo));
        _BluetoothSetServiceState = (PBluetoothSetServiceState)wclWinAPI.GetProcAddress(FOldDll, "BluetoothSetServiceState", typeof(PBluetoothSetServiceState));
        _BluetoothRemoveDevice = (PBluetoothRemoveDevice)wclWinAPI.GetProcAddress(FOldDll, "BluetoothRemoveDevice", typeof(PBluetoothRemoveDevice));
        _BluetoothUnregisterAuthentication = (PBluetoothUnregisterAuthentication)wclWinAPI.GetProcAddress(FOldDll, "BluetoothUnregisterAuthentication", typeof(PBluetoothUnregisterAuthentication));

        // Above Windows XP the Ex authentication functions are resolved, and otherwise the older
        // ones. The other set's fields are left as they were.
        if (wclOsVersion.OsVersion > wclWinVer.verWinXP)
        {
          _BluetoothRegisterForAuthenticationEx = (PBluetoothRegisterForAuthenticationEx)wclWinAPI.GetProcAddress(FOldDll, "BluetoothRegisterForAuthenticationEx", typeof(PBluetoothRegisterForAuthenticationEx));
          _BluetoothAuthenticateDeviceEx = (PBluetoothAuthenticateDeviceEx)wclWinAPI.GetProcAddress(FOldDll, "BluetoothAuthenticateDeviceEx", typeof(PBluetoothAuthenticateDeviceEx));
          _BluetoothSendAuthenticationResponseEx = (PBluetoothSendAuthenticationResponseEx)wclWinAPI.GetProcAddress(FOldDll, "BluetoothSendAuthenticationResponseEx", typeof(PBluetoothSendAuthenticationResponseEx));
        }
        else
        {
          _BluetoothRegisterForAuthentication = (PBluetoothRegisterForAuthentication)wclWinAPI.GetProcAddress(FOldDll, "BluetoothRegisterForAuthentication", typeof(PBluetoothRegisterForAuthentication));
          _BluetoothAuthenticateDevice = (PBluetoothAuthenticateDevice)wclWinAPI.GetProcAddress(FOldDll, "BluetoothAuthenticateDevice", typeof(PBluetoothAuthenticateDevice));
          _BluetoothSendAuthenticationResponse = (PBluetoothSendAuthenticationResponse)wclWinAPI.GetProcAddress(FOldDll, "BluetoothSendAuthenticationResponse", typeof(PBluetoothSendAuthenticationResponse));
        }

        // The GATT functions and BthpEnableConnectableAndDiscoverable are resolved only from
        // BluetoothAPIs.dll. When that module is not loaded, they keep whatever values they
        // already had.
        if (FNewDll != IntPtr.Zero)
        {
          _BthpEnableConnectableAndDiscoverable = (PBthpEnableConnectableAndDiscoverable)wclWinAPI.GetProcAddress(FNewDll, "BthpEnableConnectableAndDiscoverable", typeof(PBthpEnableConnectableAndDiscoverable));

          _BluetoothGATTAbortReliableWrite = (PBluetoothGATTAbortReliableWrite)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTAbortReliableWrite", typeof(PBluetoothGATTAbortReliableWrite));
          _BluetoothGATTBeginReliableWrite = (PBluetoothGATTBeginReliableWrite)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTBeginReliableWrite", typeof(PBluetoothGATTBeginReliableWrite));
          _BluetoothGATTEndReliableWrite = (PBluetoothGATTEndReliableWrite)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTEndReliableWrite", typeof(PBluetoothGATTEndReliableWrite));
          _BluetoothGATTGetCharacteristics = (PBluetoothGATTGetCharacteristics)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTGetCharacteristics", typeof(PBluetoothGATTGetCharacteristics));
          _BluetoothGATTGetServices = (PBluetoothGATTGetServices)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTGetServices", typeof(PBluetoothGATTGetServices));
          _BluetoothGATTGetIncludedServices = (PBluetoothGATTGetIncludedServices)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTGetIncludedServices", typeof(PBluetoothGATTGetIncludedServices));
          _BluetoothGATTGetDescriptors = (PBluetoothGATTGetDescriptors)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTGetDescriptors", typeof(PBluetoothGATTGetDescriptors));
          _BluetoothGATTGetCharacteristicValue = (PBluetoothGATTGetCharacteristicValue)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTGetCharacteristicValue", typeof(PBluetoothGATTGetCharacteristicValue));
          _BluetoothGATTGetDescriptorValue = (PBluetoothGATTGetDescriptorValue)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTGetDescriptorValue", typeof(PBluetoothGATTGetDescriptorValue));
          _BluetoothGATTSetCharacteristicValue = (PBluetoothGATTSetCharacteristicValue)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTSetCharacteristicValue", typeof(PBluetoothGATTSetCharacteristicValue));
          _BluetoothGATTSetDescriptorValue = (PBluetoothGATTSetDescriptorValue)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTSetDescriptorValue", typeof(PBluetoothGATTSetDescriptorValue));
          _BluetoothGATTRegisterEvent = (PBluetoothGATTRegisterEvent)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTRegisterEvent", typeof(PBluetoothGATTRegisterEvent));
          _BluetoothGATTUnregisterEvent = (PBluetoothGATTUnregisterEvent)wclWinAPI.GetProcAddress(FNewDll, "BluetoothGATTUnregisterEvent", typeof(PBluetoothGATTUnregisterEvent));
        }

        // FWin10 depends on whether BthpEnableConnectableAndDiscoverable was resolved, not on the
        // OS version number.
        FWin10 = _BthpEnableConnectableAndDiscoverable != null;

        // Success is returned without checking whether each individual entry point was found.
        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalInitialize()
      {
        wclWinSock.WSADATA WSAData = new wclWinSock.WSADATA();
        // Winsock is started first. If it fails, the method returns before FBleDevices, COM or the
        // radio handle are set up.
        if (wclWinSock.WSAStartup(wclWinSock.WINSOCK_VERSION, ref WSAData) != 0)
          return 327687;

        FBleDevices = new List<long>();

        // Windows 10 build 15063 exactly gets multithreaded COM and also a process-wide
        // CoInitializeSecurity call with identify impersonation. The result of
        // CoInitializeSecurity is not checked.
        if (wclOsVersion.OsVersion == wclWinVer.verWin10 && wclOsVersion.OsBuild == 15063)
        {
          int Res = wclOle.CoInitializeEx(IntPtr.Zero, wclOle.COINIT_MULTITHREADED);
          FComInitialized = Res == wclOle.S_OK || Res == wclOle.S_FALSE; // we can uninitialize only if COM was initialized by us
          wclOle.CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero, wclOle.RPC_C_AUTHN_LEVEL_DEFAULT, wclOle.RPC_C_IMP_LEVEL_IDENTIFY,
            IntPtr.Zero, 0, IntPtr.Zero);
        }
        else if (wclOsVersion.OsVersion >= wclWinVer.verWin8)
        {
          // Other versions from Windows 8 onward only initialize COM. Versions below Windows 8
          // leave FComInitialized as it was.
          int Res = wclOle.CoInitializeEx(IntPtr.Zero, wclOle.COINIT_MULTITHREADED);
          FComInitialized = Res == wclOle.S_OK || Res == wclOle.S_FALSE; // we can uninitialize only if COM was initialized by us
        }

        // These steps run after COM setup. FPlugged is true when the radio instance string is not
        // empty.
        OpenRadioHandle();
        CreateReaders();
        FPlugged = GetRadioInstanceString() != "";

        // FCS is created last and set back to null in HalUninitialize.
        FCS = new object();

        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalLoadApi()
      {
        // bthprops.cpl is tried first, with irprops.cpl as the fallback for the classic API
        // module.
        FOldDll = wclWinAPI.LoadLibrary("bthprops.cpl");
        if (FOldDll == IntPtr.Zero)
          FOldDll = wclWinAPI.LoadLibrary("irprops.cpl");

        FNewDll = wclWinAPI.LoadLibrary("BluetoothAPIs.dll");

        // Loading fails only when neither the classic module nor BluetoothAPIs.dll could be
        // loaded.
        if (FNewDll == IntPtr.Zero && FOldDll == IntPtr.Zero)
          return 327688;

        // When only BluetoothAPIs.dll loaded, FOldDll points to the same module so the classic
        // lookups use it. HalUnloadApi compares the two handles so the module is not freed twice.
        if (FOldDll == IntPtr.Zero)
          FOldDll = FNewDll;

        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalRegisterCallbacks()
      {
        // Without HandlePairing, EnableAuthAgent is called instead, and no thread, event or
        // callback is created.
        if (!Manager.HandlePairing)
        {
          EnableAuthAgent();
          return wclErrors.WCL_E_SUCCESS;
        }

        // A manual-reset event, initially unsignaled, that is later set to stop RegChangeThread.
        FRegChangeThreadEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FRegChangeThreadEvent == IntPtr.Zero)
          return 327809;

        int Result;
        // A second manual-reset event, waited on right after the thread starts.
        // FRegChangeThreadResult is reset to success beforehand and is not read in this method.
        FRegChangeThreadResultEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FRegChangeThreadResultEvent == IntPtr.Zero)
          Result = 327810;
        else
        {
          FRegChangeThreadResult = wclErrors.WCL_E_SUCCESS;
          try
          {
            // If creating the thread throws, the exception is caught, the thread is set to null,
            // and the method reports its own error code.
            FRegChangeThread = new Thread(RegChangeThread);
          }
          catch
          {
            FRegChangeThread = null;
          }

          if (FRegChangeThread == null)
            Result = 327811;
          else
          {
            FRegChangeThread.Start();
            // Blocks on the result event, with BT_PORT_ANY passed as the timeout, before the
            // authentication callback is registered.
            wclWinAPI.WaitForSingleObject(FRegChangeThreadResultEvent, BT_PORT_ANY);

            uint Res;
            if (wclOsVersion.OsVersion > wclWinVer.verWinXP)
            {
              // The delegate is stored in a field so it stays referenced while native code holds
              // the callback. The Ex variant is used above Windows XP, matching the set of
              // functions HalGetFunctions resolved.
              FAuthCbEx = new PFN_AUTHENTICATION_CALLBACK_EX(AuthenticationCallbackEx);
              Res = BluetoothRegisterForAuthenticationEx(IntPtr.Zero, out FAuthHandle, FAuthCbEx, IntPtr.Zero);
            }
            else
            {
              FAuthCb = new PFN_AUTHENTICATION_CALLBACK(AuthenticationCallback);
              Res = BluetoothRegisterForAuthentication(IntPtr.Zero, out FAuthHandle, FAuthCb, IntPtr.Zero);
            }

            // A nonzero return means registration failed, so both delegate fields are cleared.
            if (Res != 0)
            {
              FAuthCb = null;
              FAuthCbEx = null;
              Result = 327812;
            }
            else
              Result = wclErrors.WCL_E_SUCCESS;

            // On failure the thread is signaled through FRegChangeThreadEvent and joined, so it is
            // not left running.
            if (Result != 0)
            {
              wclWinAPI.SetEvent(FRegChangeThreadEvent);
              FRegChangeThread.Join();
              FRegChangeThread = null;
            }
          }

          // The result event is closed on every path once it exists. On success the stop event
          // stays open for HalUnregisterCallbacks.
          wclWinAPI.CloseHandle(FRegChangeThreadResultEvent);
          FRegChangeThreadResultEvent = IntPtr.Zero;
        }

        if (Result != 0)
        {
          // On any failure the stop event is closed too, leaving no event handles open.
          wclWinAPI.CloseHandle(FRegChangeThreadEvent);
          FRegChangeThreadEvent = IntPtr.Zero;
        }

        return Result;
      }

      protected override int HalSetGlobalInstance()
      {
        // Stores this radio in wclMicrosoftRadioInst; HalClearGlobalInstance sets it back to null.
        wclMicrosoftRadioInst = this;
        return wclErrors.WCL_E_SUCCESS;
      }

      protected override void HalClearFunctions()
      {
        // Sets every entry point that HalGetFunctions resolves to null, including both
        // authentication variants. FWin10 is not reset here.
        _BluetoothFindFirstRadio = null;
        _BluetoothFindRadioClose = null;
        _BluetoothGetRadioInfo = null;
        _BluetoothIsConnectable = null;
        _BluetoothIsDiscoverable = null;
        _BluetoothEnableIncomingConnections = null;
        _BluetoothEnableDiscovery = null;
        _BluetoothFindFirstDevice = null;
        _BluetoothFindNextDevice = null;
        _BluetoothFindDeviceClose = null;
        _BluetoothGetDeviceInfo = null;
        _BluetoothRemoveDevice = null;
        _BluetoothRegisterForAuthentication = null;
        _BluetoothRegisterForAuthenticationEx = null;
        _BluetoothUnregisterAuthentication = null;
        _BluetoothAuthenticateDevice = null;
        _BluetoothAuthenticateDeviceEx = null;
        _BluetoothSendAuthenticationResponse = null;
        _BluetoothSendAuthenticationResponseEx = null;
        _BluetoothSetServiceState = null;
        _BthpEnableConnectableAndDiscoverable = null;
        _BluetoothGATTAbortReliableWrite = null;
        _BluetoothGATTBeginReliableWrite = null;
        _BluetoothGATTEndReliableWrite = null;
        _BluetoothGATTGetCharacteristics = null;
        _BluetoothGATTGetServices = null;
        _BluetoothGATTGetIncludedServices = null;
        _BluetoothGATTGetDescriptors = null;
        _BluetoothGATTGetCharacteristicValue = null;
        _BluetoothGATTGetDescriptorValue = null;
        _BluetoothGATTSetCharacteristicValue = null;
        _BluetoothGATTSetDescriptorValue = null;
        _BluetoothGATTRegisterEvent = null;
        _BluetoothGATTUnregisterEvent = null;
      }

      protected override void HalClearGlobalInstance()
      {
        wclMicrosoftRadioInst = null;
      }

      protected override void HalTerminateOperations()
      {
        // Closes the discovery and pairing thread handles, the same calls MessageReceived makes
        // when those operations finish.
        CloseDiscoverThreadHandle();
        ClosePairingThreadHandle();
      }

      protected override void HalUninitialize()
      {
        // Readers are destroyed before the radio handle is closed, and then Winsock is cleaned up.
        DestroyReaders();
        CloseRadioHandle();
        FPlugged = false;

        wclWinSock.WSACleanup();

        // FBleDevices is cleared and dropped, so it must be created again by HalInitialize before
        // use.
        FBleDevices.Clear();
        FBleDevices = null;
        FPrecreatedComs = null;

        // CoUninitialize is called only when CoInitializeEx returned S_OK or S_FALSE, which keeps
        // the COM calls balanced.
        if (FComInitialized)
        {
          wclOle.CoUninitialize();
          FComInitialized = false;
        }

        FCS = null;
      }

      protected override void HalUnloadApi()
      {
        if (FOldDll != IntPtr.Zero)
        {
          // FOldDll is freed only when it is a separate module. When it points to FNewDll, the
          // single FreeLibrary below releases the module.
          if (FOldDll != FNewDll)
            wclWinAPI.FreeLibrary(FOldDll);
          FOldDll = IntPtr.Zero;
        }

        if (FNewDll != IntPtr.Zero)
        {
          wclWinAPI.FreeLibrary(FNewDll);
          FNewDll = IntPtr.Zero;
        }
      }

      protected override void HalUnregisterCallbacks()
      {
        // Teardown runs only while HandlePairing is true, mirroring the branch in
        // HalRegisterCallbacks.
        if (Manager.HandlePairing)
        {
          if (FAuthHandle != IntPtr.Zero)
          {
            // Authentication is unregistered before the delegates are cleared, so the callback
            // stays referenced until native code lets go of it.
            BluetoothUnregisterAuthentication(FAuthHandle);
            FAuthHandle = IntPtr.Zero;
            FAuthCb = null;
            FAuthCbEx = null;
          }

          if (FRegChangeThread != null)
          {
            // The thread is signaled to stop and joined, and then its event is closed. The result
            // field is reset so a later registration starts clean.
            wclWinAPI.SetEvent(FRegChangeThreadEvent);
            FRegChangeThread.Join();
            FRegChangeThread = null;
            wclWinAPI.CloseHandle(FRegChangeThreadEvent);
            FRegChangeThreadEvent = IntPtr.Zero;
            FRegChangeThreadResult = wclErrors.WCL_E_SUCCESS;
          }
        }
      }
    }
  }
}
