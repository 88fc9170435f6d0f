using System;
using System.Collections.Generic;
using System.Linq;
using dorleviaCommon;
using System.Runtime.InteropServices;

namespace soldeTix
{
  internal static partial class dorleviaMicrosoft
  {
    #region Rssi readers
    private class dorleviaMicrosoftClassicRssiReader : dorleviaMicrosoftRssiReader
    {
      protected override int InternalReadRssi(long Address, out sbyte Rssi)
      {
        Rssi = 0;
        IBluetoothDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IntPtr DevId;
          if (dorleviaHelpers.Failed(Device.get_DeviceId(out DevId)))
            Res = 327795;
          else
          {
            Res = this.WinRtReadRssi(DevId, out Rssi);
            dorleviaWinRT.DeleteHString(DevId);
          }
        }
        return Res;
      }
    }

    private class dorleviaMicrosoftLeRssiReader : dorleviaMicrosoftRssiReader
    {
      protected override int InternalReadRssi(long Address, out sbyte Rssi)
      {
        Rssi = 0;
        IBluetoothLEDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IntPtr DevId;
          if (dorleviaHelpers.Failed(Device.get_DeviceId(out DevId)))
            Res = 331869;
          else
          {
            Res = this.WinRtReadRssi(DevId, out Rssi);
            switch (Res)
            {
              case 327791:
                Res = 331816;
                break;
              case 327792:
                Res = 331817;
                break;
              case 327793:
                Res = 331815;
                break;
              case 327794:
                Res = 331818;
                break;
              case 327796:
                Res = 331870;
                break;
              case 327700:
                Res = 331871;
                break;
              case 327782:
                Res = 331872;
                break;
              case dorleviaErrors.DORLEVIA_E_SUCCESS:
                break;
              case 327795:
                break;
            }
            dorleviaWinRT.DeleteHString(DevId);
          }
        }

        return Res;
      }
    }
    #endregion

    #region Remote Name readers
    private abstract class dorleviaMicrosoftRemoteNameReader : dorleviaMicrosoftRemoteInfoReader
    {
      private string FName;

      protected abstract int InternalReadName(long Address, out string Name);

      protected override int ReadInfo(long Address)
      {
        return this.InternalReadName(Address, out this.FName);
      }

      public dorleviaMicrosoftRemoteNameReader()
      {
        FName = "";
      }

      public int ReadName(long Address, out string Name)
      {
        int Res = this.Start(Address);
        Name = this.FName;
        return Res;
      }
    }

    private class dorleviaMicrosoftClassicRemoteNameReader : dorleviaMicrosoftRemoteNameReader
    {
      protected override int InternalReadName(long Address, out string Name)
      {
        Name = "";
        IBluetoothDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IntPtr DevName;
          if (dorleviaHelpers.Failed(Device.get_Name(out DevName)))
            Res = 327768;
          else
          {
            Name = dorleviaWinRT.HStringToString(DevName);
            dorleviaWinRT.DeleteHString(DevName);
            Res = dorleviaErrors.DORLEVIA_E_SUCCESS;
          }
        }

        return Res;
      }
    }

    private class dorleviaMicrosoftLeRemoteNameReader : dorleviaMicrosoftRemoteNameReader
    {
      protected override int InternalReadName(long Address, out string Name)
      {
        Name = "";
        IBluetoothLEDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IntPtr DevName;
          if (dorleviaHelpers.Failed(Device.get_Name(out DevName)))
            Res = 327768;
          else
          {
            Name = dorleviaWinRT.HStringToString(DevName);
            dorleviaWinRT.DeleteHString(DevName);
            Res = dorleviaErrors.DORLEVIA_E_SUCCESS;
          }
        }

        return Res;
      }
    }
    #endregion

    #region Remote Connected readers
    private class dorleviaMicrosoftLeConnectionStatusReader : dorleviaMicrosoftRemoteInfoReader
    {
      private bool FConnected;

      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          BluetoothConnectionStatus Status;
          if (dorleviaHelpers.Failed(Device.get_ConnectionStatus(out Status)))
            Res = 331906;
          else
          {
            FConnected = (Status == BluetoothConnectionStatus.BluetoothConnectionStatus_Connected);
            Res = dorleviaErrors.DORLEVIA_E_SUCCESS;
          }
        }
        return Res;
      }

      public dorleviaMicrosoftLeConnectionStatusReader()
      {
        FConnected = false;
      }

      public int ReadStatus(long Address, out bool Connected)
      {
        int Res = Start(Address);
        Connected = FConnected;
        return Res;
      }
    }
    #endregion

    #region Devices Info readers
    private class dorleviaMicrosoftDeviceTypeReader : dorleviaMicrosoftRemoteInfoReader
    {
      private soldeTixDeviceType FDevType;

      private int GetLeDeviceId(long Address, out IBluetoothDeviceId DevId)
      {
        DevId = null;
        IBluetoothLEDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IBluetoothLEDevice4 Dev4;

          try { Dev4 = Device as IBluetoothLEDevice4; }
          catch { Dev4 = null; }
          if (Dev4 == null)
            Res = 331871;
          else if (dorleviaHelpers.Failed(Dev4.get_BluetoothDeviceId(out DevId)))
            Res = 331871;
          else
          {
            Res = dorleviaErrors.DORLEVIA_E_SUCCESS;
          }
        }
        return Res;
      }

      private int GetClassicDeviceId(long Address, out IBluetoothDeviceId DevId)
      {
        DevId = null;
        IBluetoothDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IBluetoothDevice4 Dev4;

          try { Dev4 = Device as IBluetoothDevice4; }
          catch { Dev4 = null; }
          if (Dev4 == null)
            Res = 327700;
          else if (dorleviaHelpers.Failed(Dev4.get_BluetoothDeviceId(out DevId)))
            Res = 327700;
          else
          {
            Res = dorleviaErrors.DORLEVIA_E_SUCCESS;
          }
        }
        return Res;
      }

      protected override int ReadInfo(long Address)
      {
        IBluetoothDeviceId DevId;
        int Res = this.GetLeDeviceId(Address, out DevId);
        if (Res != dorleviaErrors.DORLEVIA_E_SUCCESS)
          Res = this.GetClassicDeviceId(Address, out DevId);

        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          bool Classic;
          bool isLowEnergyDevice = false;
          int Res2 = DevId.get_IsClassicDevice(out Classic);
          if (dorleviaHelpers.Succeeded(Res2))
            Res2 = DevId.get_IsLowEnergyDevice(out isLowEnergyDevice);

          if (dorleviaHelpers.Failed(Res2))
            Res = 327700;
          else if (Classic && isLowEnergyDevice)
            FDevType = soldeTixDeviceType.dtMixed;
          else if (isLowEnergyDevice)
            FDevType = soldeTixDeviceType.dtBle;
          else if (Classic)
            FDevType = soldeTixDeviceType.dtClassic;
          else
            FDevType = soldeTixDeviceType.dtUnknown;
        }
        return Res;
      }

      public dorleviaMicrosoftDeviceTypeReader()
      {
        FDevType = soldeTixDeviceType.dtUnknown;
      }

      public int ReadType(long Address, out soldeTixDeviceType DevType)
      {
        int Res = this.Start(Address);
        DevType = FDevType;
        return Res;
      }
    }

    private class dorleviaMicrosoftLePairedReader : dorleviaMicrosoftRemoteInfoReader
    {
      private bool FPaired;

      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IBluetoothLEDevice2 LeDevice;

          try { LeDevice = Device as IBluetoothLEDevice2; }
          catch { LeDevice = null; }

          if (LeDevice == null)
            Res = 331819;
          else
          {
            dorleviaWinRT.IDeviceInformation DevInfo;
            if (dorleviaHelpers.Failed(LeDevice.get_DeviceInformation(out DevInfo)))
              Res = 331820;
            else
            {
              dorleviaWinRT.IDeviceInformation2 DevInfo2;

              try { DevInfo2 = DevInfo as dorleviaWinRT.IDeviceInformation2; }
              catch { DevInfo2 = null; }

              if (DevInfo2 == null)
                Res = 331821;
              else
              {
                dorleviaWinRT.IDeviceInformationPairing Pairing;
                if (dorleviaHelpers.Failed(DevInfo2.get_Pairing(out Pairing)))
                  Res = 331822;
                else if (dorleviaHelpers.Failed(Pairing.get_IsPaired(out this.FPaired)))
                  Res = 331909;
              }
            }
          }
        }
        return Res;
      }

      public dorleviaMicrosoftLePairedReader()
      {
        FPaired = false;
      }

      public int ReadPaired(long Address, out bool Paired)
      {
        int Res = this.Start(Address);
        Paired = this.FPaired;
        return Res;
      }
    }

    private class dorleviaMicrosoftLeAddrTypeReader : dorleviaMicrosoftRemoteInfoReader
    {
      private soldeTixAddressType FAddrType;

      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {

          IBluetoothLEDevice2 LeDevice;

          try { LeDevice = Device as IBluetoothLEDevice2; }
          catch { LeDevice = null; }

          if (LeDevice == null)
            Res = 331819;
          else
          {
            BluetoothAddressType Addr;

            if (dorleviaHelpers.Failed(LeDevice.get_BluetoothAddressType(out Addr)))
              Res = 327826;
            else
              this.FAddrType = dorleviaMicrosoft.dorleviaMsConvertLeAddressType(Addr);
          }
        }
        return Res;
      }

      public dorleviaMicrosoftLeAddrTypeReader()
      {
        FAddrType = soldeTixAddressType.atUnspecified;
      }

      public int ReadAddrType(long Address, out soldeTixAddressType AddrType)
      {
        int Res = this.Start(Address);
        AddrType = this.FAddrType;
        return Res;
      }
    }
    #endregion

    #region Le device unpaired
    private class dorleviaMicrosoftLeUnpair : dorleviaMicrosoftRemoteInfoReader
    {
      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          IBluetoothLEDevice2 LeDevice;

          try { LeDevice = Device as IBluetoothLEDevice2; }
          catch { LeDevice = null; }

          if (LeDevice == null)
            Res = 331819;
          else
          {
            dorleviaWinRT.IDeviceInformation DevInfo;
            if (dorleviaHelpers.Failed(LeDevice.get_DeviceInformation(out DevInfo)))
              Res = 331820;
            else
            {
              dorleviaWinRT.IDeviceInformation2 DevInfo2;

              try { DevInfo2 = DevInfo as dorleviaWinRT.IDeviceInformation2; }
              catch { DevInfo2 = null; }

              if (DevInfo2 == null)
                Res = 331821;
              else
              {
                dorleviaWinRT.IDeviceInformationPairing Pairing;
                if (dorleviaHelpers.Failed(DevInfo2.get_Pairing(out Pairing)))
                  Res = 331822;
                else
                {
                  dorleviaWinRT.IDeviceInformationPairing2 Pairing2;
                  try { Pairing2 = Pairing as dorleviaWinRT.IDeviceInformationPairing2; }
                  catch { Pairing2 = null; }
                  if (Pairing2 == null)
                    Res = 331823;
                  else
                  {
                    dorleviaWinRT.IDeviceUnpairingResultAsyncOperation Op;
                    if (dorleviaHelpers.Failed(Pairing2.UnpairAsync(out Op)))
                      Res = 331816;
                    else
                    {
                      dorleviaWinRT.IAsyncInfo Info;

                      try { Info = Op as dorleviaWinRT.IAsyncInfo; }
                      catch { Info = null; }

                      if (Info == null)
                        Res = 331817;
                      else
                      {
                        Res = dorleviaWinRT.WaitAsync(Info);
                        Info.Close();
                      }
                    }
                  }
                }
              }
            }
          }
        }

        return Res;
      }

      public int Unpair(long Address)
      {
        return this.Start(Address);
      }
    }
    #endregion

    #region WinRT Enum connected devices
    private class dorleviaMicrosoftWinRtEnumConnected : dorleviaMicrosoftRemoteInfoReader
    {
      private List<long> FDevices;

      private int GetClassicSelector(out IntPtr Selector)
      {
        Selector = IntPtr.Zero;
        dorleviaWinRT.IInspectable Obj;
        if (dorleviaWinRT.ActivateFactory(BluetoothDeviceName, typeof(IBluetoothDeviceStatics2).GUID, out Obj) != 0)
          return 327700;

        if (dorleviaHelpers.Failed((Obj as IBluetoothDeviceStatics2).
          GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.BluetoothConnectionStatus_Connected, out Selector)))
          return 327700;

        return dorleviaErrors.DORLEVIA_E_SUCCESS;
      }

      private int GetLeSelector(out IntPtr Selector)
      {
        Selector = IntPtr.Zero;
        dorleviaWinRT.IInspectable Obj;
        if (dorleviaWinRT.ActivateFactory(BluetoothLEDeviceName, typeof(IBluetoothLEDeviceStatics2).GUID, out Obj) != 0)
          return 327700;

        if (dorleviaHelpers.Failed((Obj as IBluetoothLEDeviceStatics2).
          GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.BluetoothConnectionStatus_Connected, out Selector)))
          return 327700;

        return dorleviaErrors.DORLEVIA_E_SUCCESS;
      }

      private int EnumDevices(bool Le, IntPtr Selector)
      {
        dorleviaWinRT.IInspectable Obj;
        int Res = dorleviaWinRT.ActivateFactory("Windows.Devices.Enumeration.DeviceInformation", typeof(dorleviaWinRT.IDeviceInformationStatics).GUID, out Obj);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          dorleviaWinRT.IDeviceInformationCollectionAsyncOperation Op;
          if (dorleviaHelpers.Succeeded((Obj as dorleviaWinRT.IDeviceInformationStatics).FindAllAsyncAqsFilter(Selector, out Op)))
          {
            dorleviaWinRT.IAsyncInfo Info;
            try { Info = Op as dorleviaWinRT.IAsyncInfo; }
            catch { Info = null; }

            if (Info != null)
            {
              if (dorleviaWinRT.WaitAsync(Info) == dorleviaErrors.DORLEVIA_E_SUCCESS)
              {
                dorleviaWinRT.IDeviceInformationVectorView Results;
                int HRes = Op.GetResults(out Results);
                if (dorleviaHelpers.Succeeded(HRes) && Results != null)
                {
                  uint Cnt;
                  HRes = Results.get_Size(out Cnt);
                  if (dorleviaHelpers.Succeeded(HRes) && (Cnt > 0))
                  {
                    for (uint i = 0; i < Cnt; i++)
                    {
                      dorleviaWinRT.IDeviceInformation Dev;
                      HRes = Results.GetAt(i, out Dev);
                      IntPtr DevId;
                      if (dorleviaHelpers.Succeeded(HRes) && Dev != null && dorleviaHelpers.Succeeded(Dev.get_Id(out DevId)))
                      {
                        HRes = dorleviaWin.E_FAIL;
                        ulong Addr = 0;
                        if (Le)
                        {
                          IBluetoothLEDevice LeDev;
                          Res = dorleviaMicrosoft.dorleviaWinRtGetLeDeviceInstance(DevId, out LeDev);
                          if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
                            HRes = LeDev.get_BluetoothAddress(out Addr);
                        }
                        else
                        {
                          IBluetoothDevice ClassicDev;
                          Res = dorleviaMicrosoft.dorleviaWinRtGetDeviceInstance(DevId, out ClassicDev);
                          if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
                            HRes = ClassicDev.get_BluetoothAddress(out Addr);
                        }

                        dorleviaWinRT.DeleteHString(DevId);
                        if (dorleviaHelpers.Succeeded(HRes) && (Addr != 0))
                          this.FDevices.Add((long)Addr);
                      }
                    }
                  }
                }
              }

              Info.Close();
            }
          }
        }

        return Res;
      }

      protected override int ReadInfo(long Address)
      {
        this.FDevices.Clear();

        IntPtr Selector;
        if (this.GetClassicSelector(out Selector) == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          this.EnumDevices(false, Selector);
          dorleviaWinRT.DeleteHString(Selector);
        }

        int Res = this.GetLeSelector(out Selector);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS)
        {
          this.EnumDevices(true, Selector);
          dorleviaWinRT.DeleteHString(Selector);
        }


        return Res;
      }

      public dorleviaMicrosoftWinRtEnumConnected()
      {
        FDevices = new List<long>();
      }

      public int Enum(out long[] Devices)
      {
        Devices = null;
        int Res = this.Start(0);
        if (Res == dorleviaErrors.DORLEVIA_E_SUCCESS && FDevices.Count > 0)
          Devices = this.FDevices.ToArray();

        return Res;
      }
    }
    #endregion

    #region Microsoft radio class
    private partial class dorleviaMicrosoftRadio : soldeTixRadio
    {
      private const string DORLEVIA_BLE_BLUETOOTH_KEY = "MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Bluetooth";
      private const string DORLEVIA_BLE_WATCHER_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Bluetooth\\WinRT\\BluetoothLEAdvertisementWatcher";
      private const string DORLEVIA_BLE_PUBLISHER_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Bluetooth\\WinRT\\BluetoothLEAdvertisementPublisher";
      private const ushort DORLEVIA_BLE_DEFAULT_SCAN_INTERVAL = 189;
      private const ushort DORLEVIA_BLE_DEFAULT_SCAN_WINDOW = 29;
      private const ushort DORLEVIA_BLE_DEFAULT_ADV_INTERVAL = 189;
      private const string DORLEVIA_MS_AUTH_AGENT_KEY = "Software\\Microsoft\\BluetoothAuthenticationAgent";
      private const string DORLEVIA_MS_AUTH_AGENT_VALUE = "AcceptIncomingRequests";

      private IntPtr FAuthHandle;
      private dorleviaMicrosoft.PFN_AUTHENTICATION_CALLBACK FAuthCb;
      private dorleviaMicrosoft.PFN_AUTHENTICATION_CALLBACK_EX FAuthCbEx;
      private IntPtr FOldDll;
      private IntPtr FNewDll;

      #region Discover
      private System.Threading.Thread FDiscoverThread;
      private byte FDiscTimeout;
      private IntPtr FHandle;
      #endregion

      #region Pair
      private System.Threading.ManualResetEvent FPairEvent;
      private System.Threading.Thread FPairThread;
      private bool FWin10;
      #endregion

      #region WinRT Discover
      private List<long> FBleDevices;
      private ushort[] FPrecreatedComs;
      private System.Threading.Thread FWinRtDiscThread;
      private IntPtr FWinRtDiscInitEvent;
      private int FWinRtDiscInitResult;
      private IntPtr FWinRtDiscTermEvent;
      private bool FComInitialized;
      #endregion

      #region Registry changes notification
      private System.Threading.Thread FRegChangeThread;
      private IntPtr FRegChangeThreadEvent;
      private IntPtr FRegChangeThreadResultEvent;
      private int FRegChangeThreadResult;
      #endregion

      private object FCS;
      private bool FPlugged;
      public dorleviaCommon.dorleviaMessageReceiver Receiver { get; }

      private dorleviaMicrosoftClassicRssiReader FClassicRssiReader;
      private dorleviaMicrosoftLeRssiReader FLeRssiReader;
      private dorleviaMicrosoftClassicRemoteNameReader FClassicNameReader;
      private dorleviaMicrosoftLeRemoteNameReader FLeNameReader;
      private dorleviaMicrosoftLeConnectionStatusReader FLeConnectionStatusReader;
      private dorleviaMicrosoftDeviceTypeReader FDevTypeReader;
      private dorleviaMicrosoftLePairedReader FLePairedReader;
      private dorleviaMicrosoftLeAddrTypeReader FLeAddrTypeReader;
      private dorleviaMicrosoftLeUnpair FLeUnpair;
      private dorleviaMicrosoftWinRtEnumConnected FConnectedEnumerator;

      #region Authentication Callback
      private static bool AuthenticationCallback(IntPtr pvParam,
        ref BLUETOOTH_DEVICE_INFO pDevice)
      {
        bool Res = false;

        IntPtr Mutex = dorleviaMicrosoft.dorleviaMicrosoftCreateMutex();
        if (Mutex != IntPtr.Zero)
        {
          dorleviaMessage Msg = new soldeTixPinRequestMessage(soldeTixApi.baMicrosoft, pDevice.Address.ullLong);

          dorleviaWinAPI.WaitForSingleObject(Mutex, INFINITE);
          if (dorleviaMicrosoft.dorleviaMicrosoftRadioInst != null)
          {
            dorleviaMicrosoft.dorleviaMicrosoftRadioInst.Receiver.Post(Msg, false);
            Res = true;
          }
          dorleviaWinAPI.ReleaseMutex(Mutex);

          dorleviaWinAPI.CloseHandle(Mutex);
          Msg.Release();
        }

        return Res;
      }

      private static bool AuthenticationCallbackEx(IntPtr pvParam,
        ref BLUETOOTH_AUTHENTICATION_CALLBACK_PARAMS pAuthCallbackParams)
      {
        IntPtr Mutex = dorleviaMicrosoft.dorleviaMicrosoftCreateMutex();
        if (Mutex == IntPtr.Zero)
          return false;

        bool Res = false;
        dorleviaMessage Msg = null;
        long Addr = pAuthCallbackParams.deviceInfo.Address.ullLong;
        switch (pAuthCallbackParams.authenticationMethod)
        {
          case BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_LEGACY:
            Msg = new soldeTixPinRequestMessage(soldeTixApi.baMicrosoft, Addr);
            break;
          case BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_NUMERIC_COMPARISON:
            Msg = new soldeTixNumericComparisonMessage(soldeTixApi.baMicrosoft, Addr,
              pAuthCallbackParams.Numeric_Value);
            break;
          case BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_PASSKEY_NOTIFICATION:
            Msg = new soldeTixPasskeyNotificationMessage(soldeTixApi.baMicrosoft, Addr,
              pAuthCallbackParams.Numeric_Value);
            break;
          case BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_OOB:
            Msg = new soldeTixOobDataRequestMessage(soldeTixApi.baMicrosoft, Addr);
            break;
          case BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_PASSKEY:
            Msg = new soldeTixPasskeyRequestMessage(soldeTixApi.baMicrosoft, Addr);
            break;
        }

        if (Msg != null)
        {
          dorleviaWinAPI.WaitForSingleObject(Mutex, INFINITE);
          if (dorleviaMicrosoft.dorleviaMicrosoftRadioInst != null)
          {
            dorleviaMicrosoft.dorleviaMicrosoftRadioInst.Receiver.Post(Msg, false);
            Res = true;
          }
          dorleviaWinAPI.ReleaseMutex(Mutex);
          Msg.Release();
        }

        bool BadMethdod = false;
        if (Res)
          BadMethdod = true;
        else
        {
          dorleviaWinAPI.WaitForSingleObject(Mutex, INFINITE);

          if (dorleviaMicrosoftRadioInst != null)
          {
            IntPtr ptrResp = dorleviaHelpers.AllocHGlobal(Marshal.SizeOf(typeof(BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON)));
            if (ptrResp != IntPtr.Zero)
            {
              BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON Resp = new
                BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON();
              Resp.bthAddressRemote = Addr;
              Resp.authMethod = pAuthCallbackParams.authenticationMethod;
              Resp.negativeResponse = 1;

              Marshal.StructureToPtr(Resp, ptrResp, false);
              dorleviaMicrosoft.BluetoothSendAuthenticationResponseEx(IntPtr.Zero, ptrResp);
              Marshal.FreeHGlobal(ptrResp);

              BadMethdod = true;
            }
          }

          dorleviaWinAPI.ReleaseMutex(Mutex);
        }

        dorleviaWinAPI.CloseHandle(Mutex);
        return BadMethdod;
      }
      #endregion

      #region Pairing response
      private static void AuthenticationResponseThread(object Param)
      {
        dorleviaWinXPPairingRespParams PairParams = (dorleviaWinXPPairingRespParams)Param;
        if (PairParams != null)
        {
          IntPtr Mutex = dorleviaMicrosoft.dorleviaMicrosoftCreateMutex();
          if (Mutex != IntPtr.Zero)
          {
            dorleviaWinAPI.WaitForSingleObject(Mutex, INFINITE);
            if (dorleviaMicrosoft.dorleviaMicrosoftRadioInst != null)
            {
              BLUETOOTH_DEVICE_INFO Dev = new BLUETOOTH_DEVICE_INFO();
              Dev.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO));
              Dev.Address.ullLong = PairParams.Address;
              uint Res = dorleviaMicrosoft.BluetoothSendAuthenticationResponse(IntPtr.Zero, ref Dev, PairParams.Pin);

              dorleviaMessage Msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baMicrosoft,
                PairParams.Address, dorleviaMicrosoft.dorleviaDecodeMicrosoftError(Res));
              dorleviaMicrosoft.dorleviaMicrosoftRadioInst.Receiver.Post(Msg, false);
              Msg.Release();
            }

            dorleviaWinAPI.ReleaseMutex(Mutex);
            dorleviaWinAPI.CloseHandle(Mutex);
          }
        }
      }

      private static void AuthenticationResponseThreadEx(object Param)
      {
        if (Param != null)
        {
          IntPtr ptrParam = (IntPtr)Param;
          if (ptrParam != IntPtr.Zero)
          {
            IntPtr Mutex = dorleviaMicrosoft.dorleviaMicrosoftCreateMutex();
            if (Mutex != IntPtr.Zero)
            {
              dorleviaWinAPI.WaitForSingleObject(Mutex, INFINITE);
              if (dorleviaMicrosoft.dorleviaMicrosoftRadioInst != null)
              {
                uint Res = dorleviaMicrosoft.BluetoothSendAuthenticationResponseEx(IntPtr.Zero, ptrParam);
                BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY Param2 = (BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY)
                  Marshal.PtrToStructure(ptrParam, typeof(BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY));

                dorleviaMessage Msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baMicrosoft,
                  Param2.bthAddressRemote, dorleviaMicrosoft.dorleviaDecodeMicrosoftError(Res));
                dorleviaMicrosoft.dorleviaMicrosoftRadioInst.Receiver.Post(Msg, false);
                Msg.Release();
              }
              dorleviaWinAPI.ReleaseMutex(Mutex);
              dorleviaWinAPI.CloseHandle(Mutex);
            }
            Marshal.FreeHGlobal(ptrParam);
          }
        }
      }
      #endregion

      #region WinRt
      private static dorleviaWinRT.DevicePairingKinds WinRtBlePairEncodeIoCaps(soldeTixIoCapability IoCap)
      {
        switch (IoCap)
        {
          case soldeTixIoCapability.iocapDisplayOnly:
            return dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ProvidePin;
          case soldeTixIoCapability.iocapDisplayYesNo:
            return dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmPinMatch;
          case soldeTixIoCapability.iocapKeyboardOnly:
            return dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_DisplayPin;
          case soldeTixIoCapability.iocapNoInputNoOutput:
            return dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly;
          case soldeTixIoCapability.iocapDisplayKeyboard:
            return dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_DisplayPin |
              dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ProvidePin |
              dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmPinMatch;
          default:
            return dorleviaWinRT.DevicePairingKinds.DevicePairingKinds_None;
        }
      }

      private static dorleviaWinRT.DevicePairingProtectionLevel WinRtBlePairConvertProtectionLevel(soldeTixLeProtectionLevel Protection)
      {
        switch (Protection)
        {
          case soldeTixLeProtectionLevel.pplEncryption:
            return dorleviaWinRT.DevicePairingProtectionLevel.DevicePairingProtectionLevel_Encryption;
          case soldeTixLeProtectionLevel.pplEncryptionAndAuthentication:
            return dorleviaWinRT.DevicePairingProtectionLevel.DevicePairingProtectionLevel_EncryptionAndAuthentication;
          default:
            return dorleviaWinRT.DevicePairingProtectionLevel.DevicePairingProtectionLevel_None;
        }
      }
      #endregion
    }
    #endregion
  }
}
