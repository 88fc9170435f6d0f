/*
 * Gives managed code typed access to Bluetooth runtime objects: LE devices and their later
 * interface revisions, appearance, connection parameters and PHY, class of device, the
 * advertisement watcher and its events, publisher status events, RFCOMM service lists and the GATT
 * server write path, along with the enums their getters return. A caller obtains a runtime object,
 * casts it to the interface it needs, reads properties through the get_ methods, and subscribes
 * through the add_ methods, keeping each returned token to pass to the matching remove_ later. The
 * event and completion handler interfaces are implemented on the managed side and called back by
 * the runtime. Every method returns its HRESULT as an int.
 */
using System;
using System.Runtime.InteropServices;

using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{
  // WinRT ABI of Windows.Devices.Bluetooth, .Advertisement, .Rfcomm and .GenericAttributeProfile
  // (windows.devices.bluetooth*.h) that the wclMicrosoft pieces use and no other piece declares:
  // interfaces in the ABI vtable order with the Windows interface ids, enums with the Windows values.
  internal static partial class wclMicrosoft
  {
    /// <summary>
    /// The Guid selects this interface through QueryInterface, and the declaration order after the
    /// three IInspectable slots fixes the vtable, so members must not be reordered. The numbered
    /// revisions below are separate interfaces on the same runtime object; they are reached by
    /// casting, and a cast fails when the object does not implement that revision.
    /// </summary>
    [ComImport]
    [Guid("b5ee2f7b-4ad8-4642-ac48-80a0b500e887")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDevice
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// DeviceId and Name come back as HSTRING handles owned by the caller, which must copy the
      /// text and then release each handle.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_DeviceId([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Name([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_GattServices([MarshalAs(UnmanagedType.Interface)] out IGattDeviceServiceVectorView value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_ConnectionStatus([MarshalAs(UnmanagedType.U4)] out BluetoothConnectionStatus value);

      /// <summary>
      /// The 48-bit device address sits in the low bits of the 64-bit value; for example,
      /// AA:BB:CC:DD:EE:FF arrives as 0x0000AABBCCDDEEFF.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_BluetoothAddress([MarshalAs(UnmanagedType.U8)] out UInt64 value);

      /// <summary>
      /// The service id is passed by value as a 16-byte Guid, and service stays null unless the
      /// returned HRESULT shows success.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetGattService([In] Guid serviceUuid, [MarshalAs(UnmanagedType.Interface)] out IGattDeviceService service);

      /// <summary>
      /// Each add_ returns a token that identifies that single registration, and only remove_ with
      /// the same token detaches it; registering the same handler twice yields two tokens that must
      /// be removed separately.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_NameChanged([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEDeviceEventHandler handler, out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_NameChanged([In] EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_GattServicesChanged([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEDeviceEventHandler handler, out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_GattServicesChanged([In] EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_ConnectionStatusChanged([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEDeviceEventHandler handler, out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_ConnectionStatusChanged([In] EventRegistrationToken token);
    }

    /// <summary>
    /// The second revision adds device information, appearance and address type; the address type
    /// is a 32-bit enum, which is why it is marshaled as U4.
    /// </summary>
    [ComImport]
    [Guid("26f062b3-7aee-4d31-baba-b1b9775f5916")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDevice2
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_DeviceInformation([MarshalAs(UnmanagedType.Interface)] out IDeviceInformation value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Appearance([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAppearance value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_BluetoothAddressType([MarshalAs(UnmanagedType.U4)] out BluetoothAddressType value);
    }

    /// <summary>
    /// The asynchronous methods return an operation object at once, so a success HRESULT here only
    /// means the operation started; the access status or service list arrives through that
    /// operation.
    /// </summary>
    [ComImport]
    [Guid("aee9e493-44ac-40dc-af33-b2c13c01ca46")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDevice3
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_DeviceAccessInformation([MarshalAs(UnmanagedType.Interface)] out IDeviceAccessInformation value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 RequestAccessAsync([MarshalAs(UnmanagedType.Interface)] out IDeviceAccessStatusAsyncOperation operation);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetGattServicesAsync([MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);

      /// <summary>
      /// The cache mode is passed as a 32-bit value and chooses whether the service list may come
      /// from the system cache or must be read from the device.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetGattServicesWithCacheModeAsync([In][MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode, [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetGattServicesForUuidAsync([In] Guid serviceUuid, [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetGattServicesForUuidWithCacheModeAsync([In] Guid serviceUuid, [In][MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode, [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);
    }

    /// <summary>
    /// The fourth revision adds only the device id object.
    /// </summary>
    [ComImport]
    [Guid("2b605031-2248-4b2f-acf0-7cee36fc5870")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDevice4
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_BluetoothDeviceId([MarshalAs(UnmanagedType.Interface)] out IBluetoothDeviceId value);
    }

    /// <summary>
    /// RawValue is the 16-bit appearance code; in the Bluetooth layout the category occupies the
    /// upper ten bits and the subcategory the lower six, so raw 0x03C1 splits into category 0x0F
    /// and subcategory 0x01.
    /// </summary>
    [ComImport]
    [Guid("5d2079f2-66a8-4258-985e-02b4d9509f18")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAppearance
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_RawValue([MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Category([MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_SubCategory([MarshalAs(UnmanagedType.U2)] out UInt16 value);
    }

    /// <summary>
    /// This describes the parameters in use on a live link, with one ConnectionInterval value,
    /// unlike the preferred set that offers a minimum and maximum.
    /// </summary>
    [ComImport]
    [Guid("33cb0771-8da9-508f-a366-1ca388c929ab")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEConnectionParameters
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_LinkTimeout([MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_ConnectionLatency([MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_ConnectionInterval([MarshalAs(UnmanagedType.U2)] out UInt16 value);
    }

    /// <summary>
    /// TransmitInfo and ReceiveInfo return raw interface pointers with no managed wrapper, so
    /// following COM rules the caller holds one reference to each and must release it.
    /// </summary>
    [ComImport]
    [Guid("781e5e48-621e-5a7e-8be6-1b9561ff63c9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEConnectionPhy
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_TransmitInfo([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_ReceiveInfo([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);
    }

    /// <summary>
    /// RawValue is the 24-bit class-of-device field, and the other three getters expose parts of
    /// that same field.
    /// </summary>
    [ComImport]
    [Guid("d640227e-d7d7-4661-9454-65039ca17a2b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothClassOfDevice
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_RawValue([MarshalAs(UnmanagedType.U4)] out UInt32 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_MajorClass([MarshalAs(UnmanagedType.U4)] out BluetoothMajorClass value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_MinorClass([MarshalAs(UnmanagedType.U4)] out UInt32 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_ServiceCapabilities([MarshalAs(UnmanagedType.U4)] out UInt32 value);
    }

    /// <summary>
    /// The slots run from the sampling and timeout limits through the filters to Start, Stop and
    /// the two event pairs; that order mirrors the ABI and must be kept for the calls to reach the
    /// right functions.
    /// </summary>
    [ComImport]
    [Guid("a6ac336f-f3d3-4297-8d6c-c81ea6623f40")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementWatcher
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The type is qualified because using System and using static wclWinRT both bring a TimeSpan
      /// into scope. The WinRT TimeSpan counts 100-nanosecond units, so one second is 10,000,000.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_MinSamplingInterval(out wclWinRT.TimeSpan value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_MaxSamplingInterval(out wclWinRT.TimeSpan value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_MinOutOfRangeTimeout(out wclWinRT.TimeSpan value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_MaxOutOfRangeTimeout(out wclWinRT.TimeSpan value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Status([MarshalAs(UnmanagedType.U4)] out BluetoothLEAdvertisementWatcherStatus value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_ScanningMode([MarshalAs(UnmanagedType.U4)] out BluetoothLEScanningMode value);

      /// <summary>
      /// The scanning mode crosses as a 32-bit value; a failure shows up only in the returned
      /// HRESULT, since PreserveSig turns off exception mapping.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_ScanningMode([In][MarshalAs(UnmanagedType.U4)] BluetoothLEScanningMode value);

      /// <summary>
      /// Each filter has a get_ and put_ pair, and the put_ side passes an interface the caller has
      /// already built and configured.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_SignalStrengthFilter([MarshalAs(UnmanagedType.Interface)] out IBluetoothSignalStrengthFilter value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_SignalStrengthFilter([In][MarshalAs(UnmanagedType.Interface)] IBluetoothSignalStrengthFilter value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_AdvertisementFilter([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementFilter value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_AdvertisementFilter([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementFilter value);

      /// <summary>
      /// Start and Stop report failure only through their HRESULT; the reason a running watcher
      /// ended is delivered separately through the Stopped event arguments.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Start();

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Stop();

      /// <summary>
      /// The runtime keeps the handler for as long as the registration lasts, and remove_Received
      /// with the token from this call detaches it.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_Received([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementReceivedEventHandler handler, out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_Received([In] EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_Stopped([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementWatcherStoppedEventHandler handler, out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_Stopped([In] EventRegistrationToken token);
    }

    /// <summary>
    /// The flag is marshaled as U1 on both the getter and the setter because a WinRT boolean is a
    /// single byte, whereas the default bool marshaling would use four bytes.
    /// </summary>
    [ComImport]
    [Guid("01bf26bc-b164-5805-90a3-e8a7997ff225")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementWatcher2
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_AllowExtendedAdvertisements([MarshalAs(UnmanagedType.U1)] out bool value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_AllowExtendedAdvertisements([In][MarshalAs(UnmanagedType.U1)] bool value);
    }

    /// <summary>
    /// The runtime supplies one of these objects for each received advertisement, and it gives
    /// signal strength, address, type, timestamp and payload.
    /// </summary>
    [ComImport]
    [Guid("27987ddf-e596-41be-8d43-9e6731d4a913")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementReceivedEventArgs
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The signal strength is a signed 16-bit dBm value, so readings such as -70 are negative and
      /// must not be read as unsigned.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_RawSignalStrengthInDBm([MarshalAs(UnmanagedType.I2)] out Int16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_BluetoothAddress([MarshalAs(UnmanagedType.U8)] out UInt64 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_AdvertisementType([MarshalAs(UnmanagedType.U4)] out BluetoothLEAdvertisementType value);

      /// <summary>
      /// DateTime is qualified for the same reason as TimeSpan, since System and wclWinRT each
      /// define a type of that name.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Timestamp(out wclWinRT.DateTime value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Advertisement([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisement value);
    }

    [ComImport]
    [Guid("12d9c87b-0399-5f0e-a348-53b02b6b162e")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementReceivedEventArgs2
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_BluetoothAddressType([MarshalAs(UnmanagedType.U4)] out BluetoothAddressType value);

      /// <summary>
      /// The transmit power arrives as a general object rather than a number, so the caller has to
      /// query it further to read the value.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_TransmitPowerLevelInDBm([MarshalAs(UnmanagedType.Interface)] out object value);

      /// <summary>
      /// Each of these flags is a one-byte WinRT boolean, hence U1 on every getter.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_IsAnonymous([MarshalAs(UnmanagedType.U1)] out bool value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_IsConnectable([MarshalAs(UnmanagedType.U1)] out bool value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_IsScannable([MarshalAs(UnmanagedType.U1)] out bool value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_IsDirected([MarshalAs(UnmanagedType.U1)] out bool value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_IsScanResponse([MarshalAs(UnmanagedType.U1)] out bool value);
    }

    /// <summary>
    /// Error is the only property, and it tells the Stopped handler why the watcher ended.
    /// </summary>
    [ComImport]
    [Guid("dd40f84d-e7b9-43e3-9c04-0685d085fd8c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementWatcherStoppedEventArgs
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Error([MarshalAs(UnmanagedType.U4)] out BluetoothError value);
    }

    /// <summary>
    /// Managed code implements this handler; the runtime calls Invoke with the watcher and the
    /// arguments of each advertisement, and the int returned becomes the HRESULT seen by the
    /// runtime.
    /// </summary>
    [ComImport]
    [Guid("90eb4eca-d465-5ea0-a61c-033c8c5ecef2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementReceivedEventHandler
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementWatcher sender, [In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementReceivedEventArgs e);
    }

    /// <summary>
    /// This handler is registered through add_Stopped and receives the watcher with the stop
    /// arguments.
    /// </summary>
    [ComImport]
    [Guid("9936a4db-dc99-55c3-9e9b-bf4854bd9eab")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementWatcherStoppedEventHandler
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementWatcher sender, [In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementWatcherStoppedEventArgs e);
    }

    /// <summary>
    /// Status and Error are both 32-bit enums and together describe each change in the publisher's
    /// state.
    /// </summary>
    [ComImport]
    [Guid("09c2bd9f-2dff-4b23-86ee-0d14fb94aeae")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementPublisherStatusChangedEventArgs
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Status([MarshalAs(UnmanagedType.U4)] out BluetoothLEAdvertisementPublisherStatus value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Error([MarshalAs(UnmanagedType.U4)] out BluetoothError value);
    }

    /// <summary>
    /// The runtime calls Invoke with the publisher and its status arguments whenever the
    /// publisher's state changes.
    /// </summary>
    [ComImport]
    [Guid("c2ffa4f1-5893-54a8-bd94-aa1198b05d07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEAdvertisementPublisherStatusChangedEventHandler
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementPublisher sender, [In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementPublisherStatusChangedEventArgs e);
    }

    /// <summary>
    /// Elements cross as raw IntPtr values instead of managed interfaces, so each pointer returned
    /// by GetAt or GetMany carries a reference the caller must release.
    /// </summary>
    [ComImport]
    [Guid("97df6b82-d15c-597e-ba69-492207a1c108")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IRfcommDeviceServiceVectorView
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.SysInt)] out IntPtr item);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 IndexOf([In][MarshalAs(UnmanagedType.SysInt)] IntPtr item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out bool found);

      /// <summary>
      /// The caller allocates items with capacity elements, and the runtime fills the first actual
      /// of them starting at startIndex; the remaining slots are left untouched.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetMany([In][MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In][MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt, SizeParamIndex = 1)] IntPtr[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
    }

    /// <summary>
    /// The request gives the written bytes, where they go and how a reply is expected, and Respond
    /// or RespondWithProtocolError completes it.
    /// </summary>
    [ComImport]
    [Guid("aeb6a9ed-de2f-4fc2-a9a8-94ea7844f13d")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattWriteRequest
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// Value holds the written bytes and Offset their start within the attribute value; for
      /// example, five bytes at Offset 20 cover positions 20 to 24.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Value([MarshalAs(UnmanagedType.Interface)] out IBuffer value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Offset([MarshalAs(UnmanagedType.U4)] out UInt32 value);

      /// <summary>
      /// Option tells whether the writer expects an answer: WriteWithResponse is 0 and
      /// WriteWithoutResponse is 1.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Option([MarshalAs(UnmanagedType.U4)] out GattWriteOption value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_State([MarshalAs(UnmanagedType.U4)] out GattRequestState value);

      /// <summary>
      /// The state handler is passed as a raw interface pointer, so no managed handler interface is
      /// declared for it.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_StateChanged([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler, out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_StateChanged([In] EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Respond();

      /// <summary>
      /// The protocol error is a single byte because ATT error codes are one byte wide.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 RespondWithProtocolError([In][MarshalAs(UnmanagedType.U1)] Byte protocolError);
    }

    /// <summary>
    /// The Completed handler is passed and returned as raw pointers, and only GetResults is typed,
    /// yielding the write request.
    /// </summary>
    [ComImport]
    [Guid("fb8b3c18-2f60-5b43-b773-146045816e03")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattWriteRequestAsyncOperation
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_Completed([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Completed([MarshalAs(UnmanagedType.SysInt)] out IntPtr handler);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetResults([MarshalAs(UnmanagedType.Interface)] out IGattWriteRequest results);
    }

    /// <summary>
    /// Usage order: take a deferral, call GetRequestAsync, wait for the operation to finish, answer
    /// the request, and then complete the deferral.
    /// </summary>
    [ComImport]
    [Guid("2dec8bbe-a73a-471a-94d5-037deadd0806")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattWriteRequestedEventArgs
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Session([MarshalAs(UnmanagedType.Interface)] out IGattSession value);

      /// <summary>
      /// The deferral keeps the event open while the request is fetched asynchronously, and the
      /// event counts as handled once the deferral is completed.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeferral([MarshalAs(UnmanagedType.Interface)] out IDeferral value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRequestAsync([MarshalAs(UnmanagedType.Interface)] out IGattWriteRequestAsyncOperation operation);
    }

    [ComImport]
    [Guid("4991ddb1-cb2b-44f7-99fc-d29a2871dc9b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattWriteResult
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// Status is a 32-bit enum whose values are defined below.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Status([MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus value);

      /// <summary>
      /// The protocol error arrives as a general object and has to be queried for the byte it
      /// holds.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_ProtocolError([MarshalAs(UnmanagedType.Interface)] out object value);
    }

    /// <summary>
    /// Success is 0, so a zero-initialized status already reads as success, which differs from
    /// GattOpenStatus below.
    /// </summary>
    private enum GattCommunicationStatus : uint
    {
      GattCommunicationStatus_Success = 0,
      GattCommunicationStatus_Unreachable = 1,
      GattCommunicationStatus_ProtocolError = 2,
      GattCommunicationStatus_AccessDenied = 3
    };

    /// <summary>
    /// The values are sequential, and the last one is numerically Authentication plus Encryption,
    /// since 1 | 2 = 3.
    /// </summary>
    private enum GattProtectionLevel : uint
    {
      GattProtectionLevel_Plain = 0,
      GattProtectionLevel_AuthenticationRequired = 1,
      GattProtectionLevel_EncryptionRequired = 2,
      GattProtectionLevel_EncryptionAndAuthenticationRequired = 3
    };

    /// <summary>
    /// The values are single bits and combine by OR; for example, Read, Write and Notify give 0x2 |
    /// 0x8 | 0x10 = 0x1A, and a property is tested by AND against its bit.
    /// </summary>
    private enum GattCharacteristicProperties : uint
    {
      GattCharacteristicProperties_None = 0x0,
      GattCharacteristicProperties_Broadcast = 0x1,
      GattCharacteristicProperties_Read = 0x2,
      GattCharacteristicProperties_WriteWithoutResponse = 0x4,
      GattCharacteristicProperties_Write = 0x8,
      GattCharacteristicProperties_Notify = 0x10,
      GattCharacteristicProperties_Indicate = 0x20,
      GattCharacteristicProperties_AuthenticatedSignedWrites = 0x40,
      GattCharacteristicProperties_ExtendedProperties = 0x80,
      GattCharacteristicProperties_ReliableWrites = 0x100,
      GattCharacteristicProperties_WritableAuxiliaries = 0x200
    };

    /// <summary>
    /// Notify = 1 and Indicate = 2 match bits 0 and 1 of the Bluetooth client configuration
    /// descriptor, and None = 0 turns both off.
    /// </summary>
    private enum GattClientCharacteristicConfigurationDescriptorValue : uint
    {
      GattClientCharacteristicConfigurationDescriptorValue_None = 0,
      GattClientCharacteristicConfigurationDescriptorValue_Notify = 1,
      GattClientCharacteristicConfigurationDescriptorValue_Indicate = 2
    };

    /// <summary>
    /// A request starts as Pending (0) and ends either Completed or Canceled.
    /// </summary>
    private enum GattRequestState : uint
    {
      GattRequestState_Pending = 0,
      GattRequestState_Completed = 1,
      GattRequestState_Canceled = 2
    };

    /// <summary>
    /// Success is 1 and zero means Unspecified, so an open result must be compared against Success
    /// rather than against zero.
    /// </summary>
    private enum GattOpenStatus : uint
    {
      GattOpenStatus_Unspecified = 0,
      GattOpenStatus_Success = 1,
      GattOpenStatus_AlreadyOpened = 2,
      GattOpenStatus_NotFound = 3,
      GattOpenStatus_SharingViolation = 4,
      GattOpenStatus_AccessDenied = 5
    };

    /// <summary>
    /// StartedWithoutAllAdvertisementData (4) is a started state too, so a check for value 2 alone
    /// misses it.
    /// </summary>
    private enum GattServiceProviderAdvertisementStatus : uint
    {
      GattServiceProviderAdvertisementStatus_Created = 0,
      GattServiceProviderAdvertisementStatus_Stopped = 1,
      GattServiceProviderAdvertisementStatus_Started = 2,
      GattServiceProviderAdvertisementStatus_Aborted = 3,
      GattServiceProviderAdvertisementStatus_StartedWithoutAllAdvertisementData = 4
    };

    /// <summary>
    /// Closed is 0, so a zero-initialized session status reads as closed.
    /// </summary>
    private enum GattSessionStatus : uint
    {
      GattSessionStatus_Closed = 0,
      GattSessionStatus_Active = 1
    };

    /// <summary>
    /// Unspecified is 0, and the other three modes run from exclusive to shared read and write.
    /// </summary>
    private enum GattSharingMode : uint
    {
      GattSharingMode_Unspecified = 0,
      GattSharingMode_Exclusive = 1,
      GattSharingMode_SharedReadOnly = 2,
      GattSharingMode_SharedReadAndWrite = 3
    };

    /// <summary>
    /// These are the values get_Option returns through its U4 marshaling.
    /// </summary>
    private enum GattWriteOption : uint
    {
      GattWriteOption_WriteWithResponse = 0,
      GattWriteOption_WriteWithoutResponse = 1
    };
  } // class wclMicrosoft
} // namespace soldeTix
