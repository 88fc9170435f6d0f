/*
 * Declares COM views of the Windows Runtime Bluetooth signal strength filter, of a GATT
 * characteristic in its three interface versions, and of the read-only vector that lists
 * characteristics. A characteristic taken from the vector view's GetAt exposes reads, writes,
 * descriptor lookup and value-change events. IGattCharacteristic2 and IGattCharacteristic3 are
 * reached by casting the same runtime object, which issues QueryInterface for their IIDs.
 * Asynchronous calls return operation objects whose completion and results follow the handler
 * pattern of the async operation interfaces. Method order in each declaration must match the
 * native vtable exactly.
 */
using System;
using System.Runtime.InteropServices;
using soldeTix;
using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{
    static partial class wclMicrosoft
    {
        // Windows.Devices.Bluetooth.BluetoothSignalStrengthFilter
        [System.Runtime.InteropServices.ComImport]
        [Guid("DF7B7391-6BB5-4CFE-90B1-5D7324EDCF7F")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothSignalStrengthFilter
        {
            /// <summary>
            /// IInspectable methods occupy the first slots after IUnknown, so they must stay ahead
            /// of the filter properties.
            /// </summary>
            [PreserveSig]
            int GetIids(out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [PreserveSig]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [PreserveSig]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// Thresholds are passed as reference interfaces rather than plain shorts, so a null
            /// pointer means the threshold has no value.
            /// </summary>
            [PreserveSig]
            int get_InRangeThresholdInDBm([MarshalAs(UnmanagedType.Interface)] out IShortReference value);

            [PreserveSig]
            int put_InRangeThresholdInDBm([In, MarshalAs(UnmanagedType.Interface)] IShortReference value);

            [PreserveSig]
            int get_OutOfRangeThresholdInDBm([MarshalAs(UnmanagedType.Interface)] out IShortReference value);

            [PreserveSig]
            int put_OutOfRangeThresholdInDBm([In, MarshalAs(UnmanagedType.Interface)] IShortReference value);

            /// <summary>
            /// Timeout and interval use a TimeSpan reference for the same reason; the runtime's
            /// TimeSpan counts 100-nanosecond ticks.
            /// </summary>
            [PreserveSig]
            int get_OutOfRangeTimeout([MarshalAs(UnmanagedType.Interface)] out ITimeSpanReference value);

            [PreserveSig]
            int put_OutOfRangeTimeout([In, MarshalAs(UnmanagedType.Interface)] ITimeSpanReference value);

            [PreserveSig]
            int get_SamplingInterval([MarshalAs(UnmanagedType.Interface)] out ITimeSpanReference value);

            [PreserveSig]
            int put_SamplingInterval([In, MarshalAs(UnmanagedType.Interface)] ITimeSpanReference value);
        }

        // Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic
        [ComImport]
        [Guid("59CB50C1-5934-4F68-A198-EB864FA44E6B")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattCharacteristic
        {
            /// <summary>
            /// Same IInspectable prefix as every interface here; the characteristic members only
            /// start after these three.
            /// </summary>
            [PreserveSig]
            int GetIids(out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [PreserveSig]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [PreserveSig]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// Synchronous descriptor lookup by UUID with the Guid passed by value; the
            /// asynchronous variants are on IGattCharacteristic3.
            /// </summary>
            [PreserveSig]
            int GetDescriptors([In] Guid descriptorUuid, [MarshalAs(UnmanagedType.Interface)] out IGattDescriptorVectorView value);

            /// <summary>
            /// The property bit flags come back as a 32-bit value.
            /// </summary>
            [PreserveSig]
            int get_CharacteristicProperties([MarshalAs(UnmanagedType.U4)] out GattCharacteristicProperties value);


            [PreserveSig]
            int get_ProtectionLevel([MarshalAs(UnmanagedType.U4)] out GattProtectionLevel value);

            [PreserveSig]
            int put_ProtectionLevel([In, MarshalAs(UnmanagedType.U4)] GattProtectionLevel value);

            /// <summary>
            /// The user description is a raw HSTRING handle owned by the caller, which must convert
            /// and release it.
            /// </summary>
            [PreserveSig]
            int get_UserDescription([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

            [PreserveSig]
            int get_Uuid(out Guid value);
 
            /// <summary>
            /// The attribute handle is a 16-bit value, marshalled as U2 to match the native size.
            /// </summary>
            [PreserveSig]
            int get_AttributeHandle([MarshalAs(UnmanagedType.U2)] out ushort value);

            [PreserveSig]
            int get_PresentationFormats([MarshalAs(UnmanagedType.Interface)] out IGattPresentationFormatVectorView value);

            /// <summary>
            /// This only starts the read; the value arrives through the read operation's results
            /// after completion.
            /// </summary>
            [PreserveSig]
            int ReadValueAsync([MarshalAs(UnmanagedType.Interface)] out IGattReadAsyncOperation value);

            /// <summary>
            /// Same as ReadValueAsync, but the caller chooses whether a cached value may satisfy
            /// the read.
            /// </summary>
            [PreserveSig]
            int ReadValueWithCacheModeAsync([In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode,
              [MarshalAs(UnmanagedType.Interface)] out IGattReadAsyncOperation value);

            /// <summary>
            /// Writes started here report only a communication status; IGattCharacteristic3 offers
            /// writes that return a result object.
            /// </summary>
            [PreserveSig]
            int WriteValueAsync([In, MarshalAs(UnmanagedType.Interface)] IBuffer value,
              [MarshalAs(UnmanagedType.Interface)] out IGattCommunicationStatusAsyncOperation asyncOp);

            [PreserveSig]
            int WriteValueWithOptionAsync([In, MarshalAs(UnmanagedType.Interface)] IBuffer value, [In, MarshalAs(UnmanagedType.U4)] GattWriteOption writeOption,
              [MarshalAs(UnmanagedType.Interface)] out IGattCommunicationStatusAsyncOperation asyncOp);

            /// <summary>
            /// Reads the client characteristic configuration descriptor, which governs notify and
            /// indicate subscriptions.
            /// </summary>
            [PreserveSig]
            int ReadClientCharacteristicConfigurationDescriptorAsync([MarshalAs(UnmanagedType.Interface)] out IGattReadClientCharacteristicConfigurationDescriptorAsyncOperation asyncOp);

            /// <summary>
            /// Writing this descriptor turns notifications or indications on or off for this
            /// client, and ValueChanged events depend on it being enabled.
            /// </summary>
            [PreserveSig]
            int WriteClientCharacteristicConfigurationDescriptorAsync([In, MarshalAs(UnmanagedType.U4)] GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue,
              [MarshalAs(UnmanagedType.Interface)] out IGattCommunicationStatusAsyncOperation asyncOp);

            /// <summary>
            /// Registers a value-change handler and returns a token; keep the token, because
            /// remove_ValueChanged needs the same token to unregister.
            /// </summary>
            [PreserveSig]
            int add_ValueChanged([In, MarshalAs(UnmanagedType.Interface)] IGattValueChangedEventHandler valueChangedHandler,
              out EventRegistrationToken valueChangedEventCookie);

            [PreserveSig]
            int remove_ValueChanged([In] EventRegistrationToken valueChangedEventCookie);
        }

        /// <summary>
        /// Second interface version, reached by a cast on the same object; it adds the owning
        /// service and an unfiltered descriptor list.
        /// </summary>
        [ComImport]
        [Guid("AE1AB578-EC06-4764-B780-9835A1D35D6E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattCharacteristic2
        {
            [PreserveSig]
            int GetIids(out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [PreserveSig]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [PreserveSig]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            [PreserveSig]
            int get_Service([MarshalAs(UnmanagedType.Interface)] out IGattDeviceService value);

            [PreserveSig]
            int GetAllDescriptors([MarshalAs(UnmanagedType.Interface)] out IGattDescriptorVectorView descriptors);
        }

        /// <summary>
        /// Third interface version, with asynchronous descriptor queries and writes that return a
        /// write operation instead of a bare status.
        /// </summary>
        [ComImport]
        [Guid("3F3C663E-93D4-406B-B817-DB81F8ED53B3")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattCharacteristic3
        {
            [PreserveSig]
            int GetIids(out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [PreserveSig]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [PreserveSig]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            [PreserveSig]
            int GetDescriptorsAsync([MarshalAs(UnmanagedType.Interface)] out IGattDescriptorsAsyncOperation operation);

            [PreserveSig]
            int GetDescriptorsWithCacheModeAsync([In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode,
              [MarshalAs(UnmanagedType.Interface)] out IGattDescriptorsAsyncOperation operation);

            /// <summary>
            /// The UUID variants restrict the returned descriptors to that UUID; the cache-mode
            /// variants also choose between cached and uncached data.
            /// </summary>
            [PreserveSig]
            int GetDescriptorsForUuidAsync([In] Guid descriptorUuid, [MarshalAs(UnmanagedType.Interface)] out IGattDescriptorsAsyncOperation operation);

            [PreserveSig]
            int GetDescriptorsForUuidWithCacheModeAsync([In] Guid descriptorUuid, [In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode,
              [MarshalAs(UnmanagedType.Interface)] out IGattDescriptorsAsyncOperation operation);

            [PreserveSig]
            int WriteValueWithResultAsync([In, MarshalAs(UnmanagedType.Interface)] IBuffer value,
              [MarshalAs(UnmanagedType.Interface)] out IGattWriteAsyncOperation operation);

            [PreserveSig]
            int WriteValueWithResultAndOptionAsync([In, MarshalAs(UnmanagedType.Interface)] IBuffer value, [In, MarshalAs(UnmanagedType.U4)] GattWriteOption writeOption,
              [MarshalAs(UnmanagedType.Interface)] out IGattWriteAsyncOperation operation);

            /// <summary>
            /// Same descriptor write as on the first interface, but reported through a write
            /// operation object.
            /// </summary>
            [PreserveSig]
            int WriteClientCharacteristicConfigurationDescriptorWithResultAsync([In, MarshalAs(UnmanagedType.U4)] GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue,
              [MarshalAs(UnmanagedType.Interface)] out IGattWriteAsyncOperation operation);
        }


        // Windows.Foundation Generics
        // soldeTix.wclMicrosoft.IGattCharacteristicVectorView
        [ComImport]
        [Guid("cb3ab3ae-b561-504f-a808-599deceb2df4")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattCharacteristicVectorView
        {
            /// <summary>
            /// Vector view of characteristics; this is what the characteristics result's
            /// get_Characteristics hands back.
            /// </summary>
            [PreserveSig]
            int GetIids(out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [PreserveSig]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [PreserveSig]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// Fails with an HRESULT when index is not below the size from get_Size.
            /// </summary>
            [PreserveSig]
            int GetAt([In, MarshalAs(UnmanagedType.U4)] uint index, [MarshalAs(UnmanagedType.Interface)] out IGattCharacteristic item);

            [PreserveSig]
            int get_Size([MarshalAs(UnmanagedType.U4)] out uint size);

            [PreserveSig]
            int IndexOf([In, MarshalAs(UnmanagedType.Interface)] IGattCharacteristic item, [MarshalAs(UnmanagedType.U4)] out uint index,
              [MarshalAs(UnmanagedType.U1)] out bool found);

            /// <summary>
            /// Fills up to capacity entries from startIndex and sets actual to how many were
            /// written. The array must be at least capacity long, because SizeParamIndex = 1 ties
            /// its marshalled length to that argument.
            /// </summary>
            [PreserveSig]
            int GetMany([In, MarshalAs(UnmanagedType.U4)] uint startIndex, [In, MarshalAs(UnmanagedType.U4)] uint capacity,
              [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref IGattCharacteristic[] items,
              [MarshalAs(UnmanagedType.U4)] out uint actual);
        }
    }
}
