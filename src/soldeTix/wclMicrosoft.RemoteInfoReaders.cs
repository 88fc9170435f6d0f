/*
 * Reads single facts about a remote Bluetooth device through WinRT interfaces: RSSI, name, LE
 * connection state, device type, LE pairing state and LE address type. It also unpairs LE devices
 * and lists connected devices. Each reader overrides ReadInfo, or the
 * InternalReadRssi/InternalReadName hook, and stores its result in a private field. Its public
 * method calls Start, copies that field out and returns Start's code. Most readers look up the
 * device object by address, then cast to newer interface versions, giving each failing step its
 * own error code. The radio part posts pairing messages to the current radio instance under a
 * mutex, sends responses from worker threads, and converts IO capabilities and protection levels
 * into WinRT pairing values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using wclCommon;
using System.Runtime.InteropServices;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    #region Rssi readers
    /// <summary>
    /// Looks up the classic device by address, fetches its WinRT device-id string and passes it to
    /// the shared WinRtReadRssi.
    /// </summary>
    private class wclMicrosoftClassicRssiReader : wclMicrosoftRssiReader
    {
      protected override int InternalReadRssi(long Address, out sbyte Rssi)
      {
        // Rssi is zeroed first, so callers get 0 on every failure path.
        Rssi = 0;
        IBluetoothDevice Device;
        int Res = wclMicrosoft.wclWinRtGetDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IntPtr DevId;
          // A failed DeviceId getter is mapped to a fixed error code, and WinRtReadRssi is not
          // called.
          if (wclHelpers.Failed(Device.get_DeviceId(out DevId)))
            Res = 327795;
          else
          {
            Res = this.WinRtReadRssi(DevId, out Rssi);
            // The id is an HSTRING owned here, so it is deleted after WinRtReadRssi has used it,
            // whatever that call returned.
            wclWinRT.DeleteHString(DevId);
          }
        }
        return Res;
      }
    }

    /// <summary>
    /// LE counterpart of the classic RSSI reader: same steps, but it looks up an LE device and
    /// remaps the shared routine's error codes.
    /// </summary>
    private class wclMicrosoftLeRssiReader : wclMicrosoftRssiReader
    {
      protected override int InternalReadRssi(long Address, out sbyte Rssi)
      {
        Rssi = 0;
        IBluetoothLEDevice Device;
        int Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IntPtr DevId;
          if (wclHelpers.Failed(Device.get_DeviceId(out DevId)))
            Res = 331869;
          else
          {
            Res = this.WinRtReadRssi(DevId, out Rssi);
            // Converts codes from the shared RSSI routine into LE-specific codes, for example
            // 327791 becomes 331816. Success, 327795 and any code not listed pass through
            // unchanged.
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
              case soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED:
                Res = 331871;
                break;
              case 327782:
                Res = 331872;
                break;
              case wclErrors.WCL_E_SUCCESS:
                break;
              case 327795:
                break;
            }
            // Deleted after the remap, so the HSTRING is freed on every path where get_DeviceId
            // succeeded.
            wclWinRT.DeleteHString(DevId);
          }
        }

        return Res;
      }
    }
    #endregion

    #region Remote Name readers
    /// <summary>
    /// Base for the name readers: ReadInfo stores the subclass's InternalReadName result in FName,
    /// and ReadName hands it out together with Start's result.
    /// </summary>
    private abstract class wclMicrosoftRemoteNameReader : wclMicrosoftRemoteInfoReader
    {
      /// <summary>
      /// Holds the last name read; it starts as an empty string.
      /// </summary>
      private string FName;

      protected abstract int InternalReadName(long Address, out string Name);

      protected override int ReadInfo(long Address)
      {
        // Writes straight into FName, so a failed read leaves whatever the subclass assigned,
        // which is an empty string in both subclasses shown.
        return this.InternalReadName(Address, out this.FName);
      }

      public wclMicrosoftRemoteNameReader()
      {
        FName = "";
      }

      /// <summary>
      /// Name is copied from FName after Start returns, so on failure it holds the value left by
      /// the last InternalReadName or by the constructor.
      /// </summary>
      public int ReadName(long Address, out string Name)
      {
        int Res = this.Start(Address);
        Name = this.FName;
        return Res;
      }
    }

    /// <summary>
    /// Reads a classic device's name through IBluetoothDevice.get_Name.
    /// </summary>
    private class wclMicrosoftClassicRemoteNameReader : wclMicrosoftRemoteNameReader
    {
      protected override int InternalReadName(long Address, out string Name)
      {
        // Setting an empty name first gives the out value a defined content on every failure path.
        Name = "";
        IBluetoothDevice Device;
        int Res = wclMicrosoft.wclWinRtGetDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IntPtr DevName;
          if (wclHelpers.Failed(Device.get_Name(out DevName)))
            Res = 327768;
          else
          {
            // The HSTRING is converted to a managed string before it is deleted; reversing the
            // order would read a freed handle.
            Name = wclWinRT.HStringToString(DevName);
            wclWinRT.DeleteHString(DevName);
            Res = wclErrors.WCL_E_SUCCESS;
          }
        }

        return Res;
      }
    }

    /// <summary>
    /// LE variant of the name reader, with the same flow using IBluetoothLEDevice.
    /// </summary>
    private class wclMicrosoftLeRemoteNameReader : wclMicrosoftRemoteNameReader
    {
      protected override int InternalReadName(long Address, out string Name)
      {
        Name = "";
        IBluetoothLEDevice Device;
        int Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IntPtr DevName;
          if (wclHelpers.Failed(Device.get_Name(out DevName)))
            Res = 327768;
          else
          {
            // Same convert-then-delete order as the classic reader.
            Name = wclWinRT.HStringToString(DevName);
            wclWinRT.DeleteHString(DevName);
            Res = wclErrors.WCL_E_SUCCESS;
          }
        }

        return Res;
      }
    }
    #endregion

    #region Remote Connected readers
    /// <summary>
    /// Reports whether an LE device is currently connected, using the WinRT ConnectionStatus
    /// property.
    /// </summary>
    private class wclMicrosoftLeConnectionStatusReader : wclMicrosoftRemoteInfoReader
    {
      private bool FConnected;

      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          BluetoothConnectionStatus Status;
          if (wclHelpers.Failed(Device.get_ConnectionStatus(out Status)))
            Res = 331906;
          else
          {
            // Only the Connected enum value yields true; any other status gives false.
            FConnected = (Status == BluetoothConnectionStatus.BluetoothConnectionStatus_Connected);
            Res = wclErrors.WCL_E_SUCCESS;
          }
        }
        return Res;
      }

      public wclMicrosoftLeConnectionStatusReader()
      {
        FConnected = false;
      }

      /// <summary>
      /// Connected holds FConnected after Start, so a failed read returns the previous value, or
      /// false initially.
      /// </summary>
      public int ReadStatus(long Address, out bool Connected)
      {
        int Res = Start(Address);
        Connected = FConnected;
        return Res;
      }
    }
    #endregion

    #region Devices Info readers
    /// <summary>
    /// Decides whether a device is classic, LE, both or unknown through IBluetoothDeviceId. It
    /// tries the LE device object first and the classic one second.
    /// </summary>
    private class wclMicrosoftDeviceTypeReader : wclMicrosoftRemoteInfoReader
    {
      private soldeTixDeviceType FDevType;

      /// <summary>
      /// Gets the id object through IBluetoothLEDevice4. If the cast or the getter fails, the
      /// method returns an error code and DevId stays null.
      /// </summary>
      private int GetLeDeviceId(long Address, out IBluetoothDeviceId DevId)
      {
        DevId = null;
        IBluetoothLEDevice Device;
        int Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IBluetoothLEDevice4 Dev4;

          // The cast sits in try/catch, so an exception raised during the interface query is
          // treated the same as the interface being absent.
          try { Dev4 = Device as IBluetoothLEDevice4; }
          catch { Dev4 = null; }
          if (Dev4 == null)
            Res = 331871;
          else if (wclHelpers.Failed(Dev4.get_BluetoothDeviceId(out DevId)))
            Res = 331871;
          else
          {
            Res = wclErrors.WCL_E_SUCCESS;
          }
        }
        return Res;
      }

      /// <summary>
      /// Classic counterpart using IBluetoothDevice4; both of its failure cases map to
      /// WCL_E_BLUETOOTH_UNSUPPORTED.
      /// </summary>
      private int GetClassicDeviceId(long Address, out IBluetoothDeviceId DevId)
      {
        DevId = null;
        IBluetoothDevice Device;
        int Res = wclMicrosoft.wclWinRtGetDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IBluetoothDevice4 Dev4;

          try { Dev4 = Device as IBluetoothDevice4; }
          catch { Dev4 = null; }
          if (Dev4 == null)
            Res = soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
          else if (wclHelpers.Failed(Dev4.get_BluetoothDeviceId(out DevId)))
            Res = soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
          else
          {
            Res = wclErrors.WCL_E_SUCCESS;
          }
        }
        return Res;
      }

      protected override int ReadInfo(long Address)
      {
        IBluetoothDeviceId DevId;
        // The LE lookup runs first; only when it fails is the classic lookup tried, and its code
        // becomes the result.
        int Res = this.GetLeDeviceId(Address, out DevId);
        if (Res != wclErrors.WCL_E_SUCCESS)
          Res = this.GetClassicDeviceId(Address, out DevId);

        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          bool Classic;
          bool isLowEnergyDevice = false;
          // IsLowEnergyDevice is read only if IsClassicDevice succeeded. Either failure makes the
          // read unsupported and leaves FDevType untouched.
          int Res2 = DevId.get_IsClassicDevice(out Classic);
          if (wclHelpers.Succeeded(Res2))
            Res2 = DevId.get_IsLowEnergyDevice(out isLowEnergyDevice);

          // Examples: Classic true and LE true give dtMixed; Classic false and LE true give dtBle;
          // both false give dtUnknown.
          if (wclHelpers.Failed(Res2))
            Res = soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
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

      public wclMicrosoftDeviceTypeReader()
      {
        FDevType = soldeTixDeviceType.dtUnknown;
      }

      /// <summary>
      /// Returns FDevType after Start; it stays dtUnknown until a read succeeds.
      /// </summary>
      public int ReadType(long Address, out soldeTixDeviceType DevType)
      {
        int Res = this.Start(Address);
        DevType = FDevType;
        return Res;
      }
    }

    /// <summary>
    /// Reads LE pairing state along the chain IBluetoothLEDevice2, DeviceInformation,
    /// IDeviceInformation2, Pairing, IsPaired.
    /// </summary>
    private class wclMicrosoftLePairedReader : wclMicrosoftRemoteInfoReader
    {
      private bool FPaired;

      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IBluetoothLEDevice2 LeDevice;

          try { LeDevice = Device as IBluetoothLEDevice2; }
          catch { LeDevice = null; }

          // Each link of the chain has its own error code, so the caller can tell which interface
          // or getter failed.
          if (LeDevice == null)
            Res = 331819;
          else
          {
            wclWinRT.IDeviceInformation DevInfo;
            if (wclHelpers.Failed(LeDevice.get_DeviceInformation(out DevInfo)))
              Res = 331820;
            else
            {
              wclWinRT.IDeviceInformation2 DevInfo2;

              try { DevInfo2 = DevInfo as wclWinRT.IDeviceInformation2; }
              catch { DevInfo2 = null; }

              if (DevInfo2 == null)
                Res = 331821;
              else
              {
                wclWinRT.IDeviceInformationPairing Pairing;
                // IsPaired is written straight into FPaired; on that path Res keeps the success
                // code from the device lookup.
                if (wclHelpers.Failed(DevInfo2.get_Pairing(out Pairing)))
                  Res = 331822;
                else if (wclHelpers.Failed(Pairing.get_IsPaired(out this.FPaired)))
                  Res = 331909;
              }
            }
          }
        }
        return Res;
      }

      public wclMicrosoftLePairedReader()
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

    /// <summary>
    /// Reads an LE device's address type through IBluetoothLEDevice2 and converts it with
    /// wclMsConvertLeAddressType.
    /// </summary>
    private class wclMicrosoftLeAddrTypeReader : wclMicrosoftRemoteInfoReader
    {
      private soldeTixAddressType FAddrType;

      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {

          IBluetoothLEDevice2 LeDevice;

          try { LeDevice = Device as IBluetoothLEDevice2; }
          catch { LeDevice = null; }

          if (LeDevice == null)
            Res = 331819;
          else
          {
            BluetoothAddressType Addr;

            // If the getter fails, FAddrType is not changed, so ReadAddrType returns the earlier
            // value, which is atUnspecified initially.
            if (wclHelpers.Failed(LeDevice.get_BluetoothAddressType(out Addr)))
              Res = 327826;
            else
              this.FAddrType = wclMicrosoft.wclMsConvertLeAddressType(Addr);
          }
        }
        return Res;
      }

      public wclMicrosoftLeAddrTypeReader()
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
    /// <summary>
    /// Unpairs an LE device: walks the same DeviceInformation chain as the paired reader, then
    /// calls UnpairAsync through IDeviceInformationPairing2 and waits for it to finish.
    /// </summary>
    private class wclMicrosoftLeUnpair : wclMicrosoftRemoteInfoReader
    {
      protected override int ReadInfo(long Address)
      {
        IBluetoothLEDevice Device;
        int Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(Address, out Device);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          IBluetoothLEDevice2 LeDevice;

          try { LeDevice = Device as IBluetoothLEDevice2; }
          catch { LeDevice = null; }

          if (LeDevice == null)
            Res = 331819;
          else
          {
            wclWinRT.IDeviceInformation DevInfo;
            if (wclHelpers.Failed(LeDevice.get_DeviceInformation(out DevInfo)))
              Res = 331820;
            else
            {
              wclWinRT.IDeviceInformation2 DevInfo2;

              try { DevInfo2 = DevInfo as wclWinRT.IDeviceInformation2; }
              catch { DevInfo2 = null; }

              if (DevInfo2 == null)
                Res = 331821;
              else
              {
                wclWinRT.IDeviceInformationPairing Pairing;
                if (wclHelpers.Failed(DevInfo2.get_Pairing(out Pairing)))
                  Res = 331822;
                else
                {
                  wclWinRT.IDeviceInformationPairing2 Pairing2;
                  try { Pairing2 = Pairing as wclWinRT.IDeviceInformationPairing2; }
                  catch { Pairing2 = null; }
                  if (Pairing2 == null)
                    Res = 331823;
                  else
                  {
                    wclWinRT.IDeviceUnpairingResultAsyncOperation Op;
                    // UnpairAsync returns an operation object; its IAsyncInfo view is needed both
                    // to wait on the operation and to close it.
                    if (wclHelpers.Failed(Pairing2.UnpairAsync(out Op)))
                      Res = 331816;
                    else
                    {
                      wclWinRT.IAsyncInfo Info;

                      try { Info = Op as wclWinRT.IAsyncInfo; }
                      catch { Info = null; }

                      if (Info == null)
                        Res = 331817;
                      else
                      {
                        // The result of the wait becomes the return code, and Info is closed after
                        // the wait whatever it returned.
                        Res = wclWinRT.WaitAsync(Info);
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

      /// <summary>
      /// Passes the address to Start and returns Start's result.
      /// </summary>
      public int Unpair(long Address)
      {
        return this.Start(Address);
      }
    }
    #endregion

    #region WinRT Enum connected devices
    /// <summary>
    /// Lists connected devices. It builds classic and LE query selectors that filter on Connected
    /// status, runs a DeviceInformation search for each, and turns every found id into a Bluetooth
    /// address.
    /// </summary>
    private class wclMicrosoftWinRtEnumConnected : wclMicrosoftRemoteInfoReader
    {
      private List<long> FDevices;

      /// <summary>
      /// Activates the BluetoothDevice statics factory and asks it for the selector string; the
      /// caller owns the returned HSTRING and must delete it.
      /// </summary>
      private int GetClassicSelector(out IntPtr Selector)
      {
        Selector = IntPtr.Zero;
        wclWinRT.IInspectable Obj;
        if (wclWinRT.ActivateFactory(BluetoothDeviceName, typeof(IBluetoothDeviceStatics2).GUID, out Obj) != 0)
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

        if (wclHelpers.Failed((Obj as IBluetoothDeviceStatics2).
          GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.BluetoothConnectionStatus_Connected, out Selector)))
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

        return wclErrors.WCL_E_SUCCESS;
      }

      private int GetLeSelector(out IntPtr Selector)
      {
        Selector = IntPtr.Zero;
        wclWinRT.IInspectable Obj;
        if (wclWinRT.ActivateFactory(BluetoothLEDeviceName, typeof(IBluetoothLEDeviceStatics2).GUID, out Obj) != 0)
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

        if (wclHelpers.Failed((Obj as IBluetoothLEDeviceStatics2).
          GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.BluetoothConnectionStatus_Connected, out Selector)))
          return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// For each DeviceInformation in the results, the id is turned into a device object of the
      /// requested kind (chosen by Le) and its address is read. Only non-zero addresses are
      /// appended to FDevices.
      /// </summary>
      private int EnumDevices(bool Le, IntPtr Selector)
      {
        wclWinRT.IInspectable Obj;
        int Res = wclWinRT.ActivateFactory("Windows.Devices.Enumeration.DeviceInformation", typeof(wclWinRT.IDeviceInformationStatics).GUID, out Obj);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          wclWinRT.IDeviceInformationCollectionAsyncOperation Op;
          if (wclHelpers.Succeeded((Obj as wclWinRT.IDeviceInformationStatics).FindAllAsyncAqsFilter(Selector, out Op)))
          {
            wclWinRT.IAsyncInfo Info;
            try { Info = Op as wclWinRT.IAsyncInfo; }
            catch { Info = null; }

            if (Info != null)
            {
              // GetResults is called only after the async operation has completed with success.
              if (wclWinRT.WaitAsync(Info) == wclErrors.WCL_E_SUCCESS)
              {
                wclWinRT.IDeviceInformationVectorView Results;
                int HRes = Op.GetResults(out Results);
                if (wclHelpers.Succeeded(HRes) && Results != null)
                {
                  uint Cnt;
                  HRes = Results.get_Size(out Cnt);
                  if (wclHelpers.Succeeded(HRes) && (Cnt > 0))
                  {
                    for (uint i = 0; i < Cnt; i++)
                    {
                      wclWinRT.IDeviceInformation Dev;
                      HRes = Results.GetAt(i, out Dev);
                      IntPtr DevId;
                      if (wclHelpers.Succeeded(HRes) && Dev != null && wclHelpers.Succeeded(Dev.get_Id(out DevId)))
                      {
                        // HRes is preset to E_FAIL, so an address is added only when both the
                        // device lookup and get_BluetoothAddress succeed.
                        HRes = wclWinAPI.E_FAIL;
                        ulong Addr = 0;
                        if (Le)
                        {
                          IBluetoothLEDevice LeDev;
                          Res = wclMicrosoft.wclWinRtGetLeDeviceInstance(DevId, out LeDev);
                          if (Res == wclErrors.WCL_E_SUCCESS)
                            HRes = LeDev.get_BluetoothAddress(out Addr);
                        }
                        else
                        {
                          IBluetoothDevice ClassicDev;
                          Res = wclMicrosoft.wclWinRtGetDeviceInstance(DevId, out ClassicDev);
                          if (Res == wclErrors.WCL_E_SUCCESS)
                            HRes = ClassicDev.get_BluetoothAddress(out Addr);
                        }

                        // The id HSTRING is freed whether or not the address read succeeded.
                        wclWinRT.DeleteHString(DevId);
                        if (wclHelpers.Succeeded(HRes) && (Addr != 0))
                          this.FDevices.Add((long)Addr);
                      }
                    }
                  }
                }
              }

              // Info is closed whenever it was obtained, even if the wait or the result read
              // failed.
              Info.Close();
            }
          }
        }

        return Res;
      }

      /// <summary>
      /// The address argument is ignored. The list is cleared first so each call reports only the
      /// current enumeration, with classic devices listed before LE devices.
      /// </summary>
      protected override int ReadInfo(long Address)
      {
        this.FDevices.Clear();

        IntPtr Selector;
        // Classic enumeration runs only when its selector was built, and its outcome does not
        // affect the return code.
        if (this.GetClassicSelector(out Selector) == wclErrors.WCL_E_SUCCESS)
        {
          this.EnumDevices(false, Selector);
          wclWinRT.DeleteHString(Selector);
        }

        int Res = this.GetLeSelector(out Selector);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          this.EnumDevices(true, Selector);
          wclWinRT.DeleteHString(Selector);
        }


        // The returned code is the one from building the LE selector; EnumDevices' return values
        // are not used.
        return Res;
      }

      public wclMicrosoftWinRtEnumConnected()
      {
        FDevices = new List<long>();
      }

      /// <summary>
      /// Calls Start with 0 because ReadInfo ignores the address. Devices stays null when the read
      /// fails or no device was found; an empty array is never returned.
      /// </summary>
      public int Enum(out long[] Devices)
      {
        Devices = null;
        int Res = this.Start(0);
        if (Res == wclErrors.WCL_E_SUCCESS && FDevices.Count > 0)
          Devices = this.FDevices.ToArray();

        return Res;
      }
    }
    #endregion

    #region Microsoft radio class
    private partial class wclMicrosoftRadio : soldeTixRadio
    {
      private const string WCL_BLE_BLUETOOTH_KEY = "MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Bluetooth";
      private const string WCL_BLE_WATCHER_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Bluetooth\\WinRT\\BluetoothLEAdvertisementWatcher";
      private const string WCL_BLE_PUBLISHER_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Bluetooth\\WinRT\\BluetoothLEAdvertisementPublisher";
      private const ushort WCL_BLE_DEFAULT_SCAN_INTERVAL = 189;
      private const ushort WCL_BLE_DEFAULT_SCAN_WINDOW = 29;
      private const ushort WCL_BLE_DEFAULT_ADV_INTERVAL = 189;
      private const string WCL_MS_AUTH_AGENT_KEY = "Software\\Microsoft\\BluetoothAuthenticationAgent";
      private const string WCL_MS_AUTH_AGENT_VALUE = "AcceptIncomingRequests";

      private IntPtr FAuthHandle;
      private wclMicrosoft.PFN_AUTHENTICATION_CALLBACK FAuthCb;
      private wclMicrosoft.PFN_AUTHENTICATION_CALLBACK_EX FAuthCbEx;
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

      /// <summary>
      /// One reader instance per kind of query; each keeps its last result in its own field, so a
      /// reader's output belongs to its most recent call.
      /// </summary>
      private wclMicrosoftClassicRssiReader FClassicRssiReader;
      private wclMicrosoftLeRssiReader FLeRssiReader;
      private wclMicrosoftClassicRemoteNameReader FClassicNameReader;
      private wclMicrosoftLeRemoteNameReader FLeNameReader;
      private wclMicrosoftLeConnectionStatusReader FLeConnectionStatusReader;
      private wclMicrosoftDeviceTypeReader FDevTypeReader;
      private wclMicrosoftLePairedReader FLePairedReader;
      private wclMicrosoftLeAddrTypeReader FLeAddrTypeReader;
      private wclMicrosoftLeUnpair FLeUnpair;
      private wclMicrosoftWinRtEnumConnected FConnectedEnumerator;

      #region Authentication Callback
      /// <summary>
      /// Legacy PIN callback: posts a PIN request for the device address to the current radio
      /// instance's receiver. It returns true only if an instance existed and the message was
      /// posted, and false if the mutex could not be created.
      /// </summary>
      private static bool AuthenticationCallback(IntPtr pvParam,
        ref BLUETOOTH_DEVICE_INFO pDevice)
      {
        bool Res = false;

        IntPtr Mutex = wclMicrosoft.wclMicrosoftCreateMutex();
        if (Mutex != IntPtr.Zero)
        {
          // The message is built before the mutex is taken and released after posting, so once the
          // mutex exists this method always drops its own reference.
          wclMessage Msg = new soldeTixPinRequestMessage(soldeTixApi.baMicrosoft, pDevice.Address.ullLong);

          // Holding the mutex keeps wclMicrosoftRadioInst from changing between the null check and
          // the Post call.
          wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);
          if (wclMicrosoft.wclMicrosoftRadioInst != null)
          {
            wclMicrosoft.wclMicrosoftRadioInst.Receiver.Post(Msg, false);
            Res = true;
          }
          wclWinAPI.ReleaseMutex(Mutex);

          wclWinAPI.CloseHandle(Mutex);
          Msg.Release();
        }

        return Res;
      }

      /// <summary>
      /// Extended callback: builds a message matching the authentication method and posts it. If
      /// nothing was posted, it sends a negative response itself.
      /// </summary>
      private static bool AuthenticationCallbackEx(IntPtr pvParam,
        ref BLUETOOTH_AUTHENTICATION_CALLBACK_PARAMS pAuthCallbackParams)
      {
        IntPtr Mutex = wclMicrosoft.wclMicrosoftCreateMutex();
        if (Mutex == IntPtr.Zero)
          return false;

        bool Res = false;
        wclMessage Msg = null;
        long Addr = pAuthCallbackParams.deviceInfo.Address.ullLong;
        // Methods not listed leave Msg null, which leads to the negative-response path below.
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
          wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);
          if (wclMicrosoft.wclMicrosoftRadioInst != null)
          {
            wclMicrosoft.wclMicrosoftRadioInst.Receiver.Post(Msg, false);
            Res = true;
          }
          wclWinAPI.ReleaseMutex(Mutex);
          Msg.Release();
        }

        // Returns true if the message was posted or a negative response was sent, and false when
        // no radio instance exists or the allocation fails.
        bool BadMethdod = false;
        if (Res)
          BadMethdod = true;
        else
        {
          wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);

          if (wclMicrosoftRadioInst != null)
          {
            // The buffer is sized for the numeric-comparison response and filled with the address,
            // the method and negativeResponse = 1. It is then marshalled, sent and freed.
            IntPtr ptrResp = wclHelpers.AllocHGlobal(Marshal.SizeOf(typeof(BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON)));
            if (ptrResp != IntPtr.Zero)
            {
              BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON Resp = new
                BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON();
              Resp.bthAddressRemote = Addr;
              Resp.authMethod = pAuthCallbackParams.authenticationMethod;
              Resp.negativeResponse = 1;

              Marshal.StructureToPtr(Resp, ptrResp, false);
              wclMicrosoft.BluetoothSendAuthenticationResponseEx(IntPtr.Zero, ptrResp);
              Marshal.FreeHGlobal(ptrResp);

              BadMethdod = true;
            }
          }

          wclWinAPI.ReleaseMutex(Mutex);
        }

        wclWinAPI.CloseHandle(Mutex);
        return BadMethdod;
      }
      #endregion

      #region Pairing response
      /// <summary>
      /// Thread body that sends a legacy PIN answer for the address and PIN in the parameters. It
      /// then posts an authentication-completed message carrying the decoded result of
      /// BluetoothSendAuthenticationResponse.
      /// </summary>
      private static void AuthenticationResponseThread(object Param)
      {
        wclWinXPPairingRespParams PairParams = (wclWinXPPairingRespParams)Param;
        if (PairParams != null)
        {
          IntPtr Mutex = wclMicrosoft.wclMicrosoftCreateMutex();
          if (Mutex != IntPtr.Zero)
          {
            wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);
            if (wclMicrosoft.wclMicrosoftRadioInst != null)
            {
              BLUETOOTH_DEVICE_INFO Dev = new BLUETOOTH_DEVICE_INFO();
              // dwSize is set to the struct's marshalled size; the address is the only other field
              // filled.
              Dev.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO));
              Dev.Address.ullLong = PairParams.Address;
              uint Res = wclMicrosoft.BluetoothSendAuthenticationResponse(IntPtr.Zero, ref Dev, PairParams.Pin);

              wclMessage Msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baMicrosoft,
                PairParams.Address, wclMicrosoft.wclDecodeMicrosoftError(Res));
              wclMicrosoft.wclMicrosoftRadioInst.Receiver.Post(Msg, false);
              Msg.Release();
            }

            wclWinAPI.ReleaseMutex(Mutex);
            wclWinAPI.CloseHandle(Mutex);
          }
        }
      }

      /// <summary>
      /// Thread body for extended responses: Param boxes a pointer to an unmanaged response buffer,
      /// which this method frees once it is non-zero.
      /// </summary>
      private static void AuthenticationResponseThreadEx(object Param)
      {
        if (Param != null)
        {
          IntPtr ptrParam = (IntPtr)Param;
          if (ptrParam != IntPtr.Zero)
          {
            IntPtr Mutex = wclMicrosoft.wclMicrosoftCreateMutex();
            if (Mutex != IntPtr.Zero)
            {
              wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);
              if (wclMicrosoft.wclMicrosoftRadioInst != null)
              {
                uint Res = wclMicrosoft.BluetoothSendAuthenticationResponseEx(IntPtr.Zero, ptrParam);
                // The remote address for the completion message is read back by viewing the sent
                // buffer as the passkey-response struct.
                BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY Param2 = (BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY)
                  Marshal.PtrToStructure(ptrParam, typeof(BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY));

                wclMessage Msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baMicrosoft,
                  Param2.bthAddressRemote, wclMicrosoft.wclDecodeMicrosoftError(Res));
                wclMicrosoft.wclMicrosoftRadioInst.Receiver.Post(Msg, false);
                Msg.Release();
              }
              wclWinAPI.ReleaseMutex(Mutex);
              wclWinAPI.CloseHandle(Mutex);
            }
            // Freed outside the mutex block, so the buffer is released even when the mutex could
            // not be created.
            Marshal.FreeHGlobal(ptrParam);
          }
        }
      }
      #endregion

      #region WinRt
      /// <summary>
      /// Converts an IO capability into the WinRT pairing kinds to accept. Every listed capability
      /// includes ConfirmOnly, and unknown values give None; for example, iocapKeyboardOnly gives
      /// ConfirmOnly | ProvidePin.
      /// </summary>
      private static wclWinRT.DevicePairingKinds WinRtBlePairEncodeIoCaps(soldeTixIoCapability IoCap)
      {
        switch (IoCap)
        {
          case soldeTixIoCapability.iocapDisplayOnly:
            return wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              wclWinRT.DevicePairingKinds.DevicePairingKinds_DisplayPin;
          case soldeTixIoCapability.iocapDisplayYesNo:
            return wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmPinMatch;
          case soldeTixIoCapability.iocapKeyboardOnly:
            return wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              wclWinRT.DevicePairingKinds.DevicePairingKinds_ProvidePin;
          case soldeTixIoCapability.iocapNoInputNoOutput:
            return wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly;
          case soldeTixIoCapability.iocapDisplayKeyboard:
            return wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly |
              wclWinRT.DevicePairingKinds.DevicePairingKinds_DisplayPin |
              wclWinRT.DevicePairingKinds.DevicePairingKinds_ProvidePin |
              wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmPinMatch;
          default:
            return wclWinRT.DevicePairingKinds.DevicePairingKinds_None;
        }
      }

      /// <summary>
      /// Any level other than the two encryption levels becomes DevicePairingProtectionLevel_None.
      /// </summary>
      private static wclWinRT.DevicePairingProtectionLevel WinRtBlePairConvertProtectionLevel(soldeTixLeProtectionLevel Protection)
      {
        switch (Protection)
        {
          case soldeTixLeProtectionLevel.pplEncryption:
            return wclWinRT.DevicePairingProtectionLevel.DevicePairingProtectionLevel_Encryption;
          case soldeTixLeProtectionLevel.pplEncryptionAndAuthentication:
            return wclWinRT.DevicePairingProtectionLevel.DevicePairingProtectionLevel_EncryptionAndAuthentication;
          default:
            return wclWinRT.DevicePairingProtectionLevel.DevicePairingProtectionLevel_None;
        }
      }
      #endregion
    }
    #endregion
  }
}
