/*
 * Gives the rest of the class private static methods that each forward their arguments to a
 * matching underscore-prefixed delegate field and return the native result unchanged. When that
 * delegate is null, the call does not reach native code and the wrapper returns a fallback
 * instead. The fallback is BTSDK_ER_FAIL_INITIALIZE_BTSDK for most status calls, 0 for several
 * calls that return handles or flags, -1 for the address-type query, and IntPtr.Zero for
 * allocation. Out parameters are set to zero on the fallback path, because C# requires them
 * assigned on every return. Callers can therefore call a wrapper before its entry point is
 * available and get a plain error value rather than a null-reference exception.
 */
using System;
using System.Runtime.InteropServices;

namespace soldeTix
{
    internal static partial class wclBlueSoleil
    {
        /// <summary>
        /// The radio code passes null here to drop its status callback after a failed setup. The
        /// caller must keep any delegate passed in reachable for as long as it stays registered.
        /// </summary>
        private static int Btsdk_RegisterGetStatusInfoCB4ThirdParty(wclBlueSoleil.Func_ReceiveBluetoothStatusInfo statusCBK)
        {
            if (_Btsdk_RegisterGetStatusInfoCB4ThirdParty != null)
            {
                return _Btsdk_RegisterGetStatusInfoCB4ThirdParty(statusCBK);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The radio code passes 2 here, the same message type its status callback filters on.
        /// </summary>
        private static int Btsdk_SetStatusInfoFlag(UInt16 usMsgType)
        {
            if (_Btsdk_SetStatusInfoFlag != null)
            {
                return _Btsdk_SetStatusInfoFlag(usMsgType);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The struct is passed by reference, so native code reads type_ and func from the caller's
        /// variable. Passing an earlier type_ with a null func is how the radio code undoes a
        /// registration.
        /// </summary>
        private static int Btsdk_RegisterCallback4ThirdParty(ref wclBlueSoleil.BtSdkCallbackStru call_back)
        {
            if (_Btsdk_RegisterCallback4ThirdParty != null)
            {
                return _Btsdk_RegisterCallback4ThirdParty(ref call_back);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Takes the same registration struct as the third-party variant, plus a priority value
        /// passed through unchanged.
        /// </summary>
        private static int Btsdk_RegisterCallbackEx(ref wclBlueSoleil.BtSdkCallbackStru call_back, UInt32 priority)
        {
            if (_Btsdk_RegisterCallbackEx != null)
            {
                return _Btsdk_RegisterCallbackEx(ref call_back, priority);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Native code fills the caller's buffer. The wrapper neither allocates nor sizes it.
        /// </summary>
        private static int Btsdk_GetLocalDeviceAddress(byte[] bd_addr)
        {
            if (_Btsdk_GetLocalDeviceAddress != null)
            {
                return _Btsdk_GetLocalDeviceAddress(bd_addr);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// mode is passed by ref, so on the fallback path it keeps the value the caller set.
        /// </summary>
        private static int Btsdk_GetDiscoveryMode(ref UInt16 mode)
        {
            if (_Btsdk_GetDiscoveryMode != null)
            {
                return _Btsdk_GetDiscoveryMode(ref mode);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GetLocalLMPInfo(ref wclBlueSoleil.BtSdkLocalLMPInfoStru lmp_info)
        {
            if (_Btsdk_GetLocalLMPInfo != null)
            {
                return _Btsdk_GetLocalLMPInfo(ref lmp_info);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// len is passed by ref together with the caller's name buffer. On the fallback path, both
        /// stay as the caller left them.
        /// </summary>
        private static int Btsdk_GetLocalName(byte[] name, ref UInt16 len)
        {
            if (_Btsdk_GetLocalName != null)
            {
                return _Btsdk_GetLocalName(name, ref len);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns the native status unchanged; the same fallback applies as for the getter.
        /// </summary>
        private static int Btsdk_SetDiscoveryMode(UInt16 mode)
        {
            if (_Btsdk_SetDiscoveryMode != null)
            {
                return _Btsdk_SetDiscoveryMode(mode);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_SetLocalName(byte[] name, UInt16 len)
        {
            if (_Btsdk_SetLocalName != null)
            {
                return _Btsdk_SetLocalName(name, len);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_SetIOCapability(byte io_cap)
        {
            if (_Btsdk_SetIOCapability != null)
            {
                return _Btsdk_SetIOCapability(io_cap);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Unlike the ref-based getters, this one uses out, so pdevice_class is 0 whenever the
        /// delegate is missing.
        /// </summary>
        private static int Btsdk_GetLocalDeviceClass(out UInt32 pdevice_class)
        {
            if (_Btsdk_GetLocalDeviceClass != null)
            {
                return _Btsdk_GetLocalDeviceClass(out pdevice_class);
            }

            pdevice_class = 0;
            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_SetLocalDeviceClass(UInt32 device_class)
        {
            if (_Btsdk_SetLocalDeviceClass != null)
            {
                return _Btsdk_SetLocalDeviceClass(device_class);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_StartBluetooth()
        {
            if (_Btsdk_StartBluetooth != null)
            {
                return _Btsdk_StartBluetooth();
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_StopBluetooth()
        {
            if (_Btsdk_StopBluetooth != null)
            {
                return _Btsdk_StopBluetooth();
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns an unsigned handle rather than a status, so the fallback is 0 instead of the
        /// initialize-failure code.
        /// </summary>
        private static UInt32 Btsdk_StartEnumRemoteDevice(UInt32 flag, UInt32 dev_class)
        {
            if (_Btsdk_StartEnumRemoteDevice != null)
            {
                return _Btsdk_StartEnumRemoteDevice(flag, dev_class);
            }

            return 0;
        }

        /// <summary>
        /// rmt_dev_prop is a raw pointer, so the caller owns the memory that native code writes
        /// into. The fallback result is 0.
        /// </summary>
        private static UInt32 Btsdk_EnumRemoteDevice(UInt32 enum_handle, IntPtr rmt_dev_prop)
        {
            if (_Btsdk_EnumRemoteDevice != null)
            {
                return _Btsdk_EnumRemoteDevice(enum_handle, rmt_dev_prop);
            }

            return 0;
        }

        private static int Btsdk_EndEnumRemoteDevice(UInt32 enum_handle)
        {
            if (_Btsdk_EndEnumRemoteDevice != null)
            {
                return _Btsdk_EndEnumRemoteDevice(enum_handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The class filter, the maximum count and the maximum seconds are passed straight through.
        /// </summary>
        private static int Btsdk_StartDeviceDiscovery(UInt32 device_class, UInt16 max_num, UInt16 max_seconds)
        {
            if (_Btsdk_StartDeviceDiscovery != null)
            {
                return _Btsdk_StartDeviceDiscovery(device_class, max_num, max_seconds);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_StopDeviceDiscovery()
        {
            if (_Btsdk_StopDeviceDiscovery != null)
            {
                return _Btsdk_StopDeviceDiscovery();
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns a device handle, with 0 as the fallback value.
        /// </summary>
        private static UInt32 Btsdk_AddRemoteDevice(byte[] bd_addr)
        {
            if (_Btsdk_AddRemoteDevice != null)
            {
                return _Btsdk_AddRemoteDevice(bd_addr);
            }

            return 0;
        }

        /// <summary>
        /// Returns a device handle, with 0 as the fallback. wclBlueSoleilPairThread treats a handle
        /// of 0 as no device and does not pair.
        /// </summary>
        private static UInt32 Btsdk_GetRemoteDeviceHandle(byte[] bd_addr)
        {
            if (_Btsdk_GetRemoteDeviceHandle != null)
            {
                return _Btsdk_GetRemoteDeviceHandle(bd_addr);
            }

            return 0;
        }

        /// <summary>
        /// The radio callbacks pass a 6-byte buffer and use the address only when this returns 0.
        /// </summary>
        private static int Btsdk_GetRemoteDeviceAddress(UInt32 dev_hdl,
            byte[] bd_addr)
        {
            if (_Btsdk_GetRemoteDeviceAddress != null)
            {
                return _Btsdk_GetRemoteDeviceAddress(dev_hdl, bd_addr);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GetRemoteDeviceClass(uint dev_hdl,
            ref UInt32 pdevice_class)
        {
            if (_Btsdk_GetRemoteDeviceClass != null)
            {
                return _Btsdk_GetRemoteDeviceClass(dev_hdl, ref pdevice_class);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns the device type itself as an int rather than a status. The callbacks compare
        /// this value with BtSdkRemDevTypeEnum members.
        /// </summary>
        private static int Btsdk_GetRemoteDeviceType(uint dev_hdl)
        {
            if (_Btsdk_GetRemoteDeviceType != null)
            {
                return _Btsdk_GetRemoteDeviceType(dev_hdl);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// plen goes in by ref alongside the caller's name buffer.
        /// </summary>
        private static int Btsdk_GetRemoteDeviceName(uint dev_hdl,
            byte[] name, ref UInt16 plen)
        {
            if (_Btsdk_GetRemoteDeviceName != null)
            {
                return _Btsdk_GetRemoteDeviceName(dev_hdl, name, ref plen);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Has the same parameter shape as Btsdk_GetRemoteDeviceName: a caller buffer plus a length
        /// passed by ref.
        /// </summary>
        private static int Btsdk_UpdateRemoteDeviceName(uint dev_hdl,
            byte[] name, ref UInt16 plen)
        {
            if (_Btsdk_UpdateRemoteDeviceName != null)
            {
                return _Btsdk_UpdateRemoteDeviceName(dev_hdl, name, ref plen);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The paired flag comes back as a byte through the ref parameter. On the fallback path it
        /// keeps the caller's value.
        /// </summary>
        private static int Btsdk_IsDevicePaired(uint dev_hdl,
            ref byte pis_paired)
        {
            if (_Btsdk_IsDevicePaired != null)
            {
                return _Btsdk_IsDevicePaired(dev_hdl, ref pis_paired);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns a byte flag rather than a status, with 0 as the fallback.
        /// </summary>
        private static byte Btsdk_IsDeviceConnected(uint dev_hdl)
        {
            if (_Btsdk_IsDeviceConnected != null)
            {
                return _Btsdk_IsDeviceConnected(dev_hdl);
            }

            return 0;
        }

        /// <summary>
        /// The result is unsigned, but the fallback is still the initialize-failure code, converted
        /// to the return type.
        /// </summary>
        private static UInt32 Btsdk_SearchAppExtSPPService(uint dev_hdl,
            ref wclBlueSoleil.BtSdkAppExtSPPAttrStru psvc)
        {
            if (_Btsdk_SearchAppExtSPPService != null)
            {
                return _Btsdk_SearchAppExtSPPService(dev_hdl, ref psvc);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Takes an array of search patterns with its count and a caller-provided handle array.
        /// svc_count goes in and comes back by ref.
        /// </summary>
        private static int Btsdk_BrowseRemoteServicesEx(UInt32 dev_hdl,
            wclBlueSoleil.BtSdkSDPSearchPatternStru[] psch_ptn,
            UInt32 ptn_num, UInt32[] svc_hdl, ref UInt32 svc_count)
        {
            if (_Btsdk_BrowseRemoteServicesEx != null)
            {
                return _Btsdk_BrowseRemoteServicesEx(dev_hdl, psch_ptn,
                    ptn_num, svc_hdl, ref svc_count);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_RefreshRemoteServiceAttributes(uint svc_hdl,
            ref wclBlueSoleil.BtSdkRemoteServiceAttrStru attribute)
        {
            if (_Btsdk_RefreshRemoteServiceAttributes != null)
            {
                return _Btsdk_RefreshRemoteServiceAttributes(svc_hdl,
                    ref attribute);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// svc_hdl is a raw caller-owned pointer. svc_count is out and is set to 0 on the fallback
        /// path.
        /// </summary>
        private static int Btsdk_BrowseRemoteServices(UInt32 dev_hdl,
            IntPtr svc_hdl, out UInt32 svc_count)
        {
            if (_Btsdk_BrowseRemoteServices != null)
            {
                return _Btsdk_BrowseRemoteServices(dev_hdl, svc_hdl,
                    out svc_count);
            }

            svc_count = 0;
            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The result is unsigned, and the fallback is the initialize-failure code, not 0.
        /// </summary>
        private static UInt32 Btsdk_EnumRemoteService(uint enum_handle,
            ref wclBlueSoleil.BtSdkRemoteServiceAttrStru attribute)
        {
            if (_Btsdk_EnumRemoteService != null)
            {
                return _Btsdk_EnumRemoteService(enum_handle, ref attribute);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_EndEnumRemoteService(uint enum_handle)
        {
            if (_Btsdk_EndEnumRemoteService != null)
            {
                return _Btsdk_EndEnumRemoteService(enum_handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns an unsigned handle, with 0 as the fallback.
        /// </summary>
        private static UInt32 Btsdk_StartEnumRemoteService(uint dev_hdl)
        {
            if (_Btsdk_StartEnumRemoteService != null)
            {
                return _Btsdk_StartEnumRemoteService(dev_hdl);
            }

            return 0;
        }

        /// <summary>
        /// wclBlueSoleilPairThread calls this with the radio mutex released and decodes the result
        /// with wclDecodeBlueSoleilError.
        /// </summary>
        private static int Btsdk_PairDevice(UInt32 dev_hdl)
        {
            if (_Btsdk_PairDevice != null)
            {
                return _Btsdk_PairDevice(dev_hdl);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_UnPairDevice(uint dev_hdl)
        {
            if (_Btsdk_UnPairDevice != null)
            {
                return _Btsdk_UnPairDevice(dev_hdl);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Passes the three byte arguments through unchanged.
        /// </summary>
        private static int Btsdk_IOCapReqReply(uint dev_hdl,
            byte io_cap, byte oob_data_present, byte authen_req)
        {
            if (_Btsdk_IOCapReqReply != null)
            {
                return _Btsdk_IOCapReqReply(dev_hdl, io_cap, oob_data_present,
                    authen_req);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_IOCapReqReject(uint dev_hdl)
        {
            if (_Btsdk_IOCapReqReject != null)
            {
                return _Btsdk_IOCapReqReject(dev_hdl);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// accepted is passed as a byte, not a bool, exactly as given.
        /// </summary>
        private static int Btsdk_UsrCfmReqReply(uint dev_hdl, byte accepted)
        {
            if (_Btsdk_UsrCfmReqReply != null)
            {
                return _Btsdk_UsrCfmReqReply(dev_hdl, accepted);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_PasskeyReqReply(uint dev_hdl, UInt32 num_value)
        {
            if (_Btsdk_PasskeyReqReply != null)
            {
                return _Btsdk_PasskeyReqReply(dev_hdl, num_value);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The PIN string and its size are passed separately. The wrapper does not derive size from
        /// pin_code.
        /// </summary>
        private static int Btsdk_PinCodeReply(uint dev_hdl, string pin_code,
            ushort size)
        {
            if (_Btsdk_PinCodeReply != null)
            {
                return _Btsdk_PinCodeReply(dev_hdl, pin_code, size);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Both value arrays go to native code as given, with no length passed alongside.
        /// </summary>
        private static int Btsdk_RemOOBDataReqReply(uint dev_hdl,
            byte[] c_val, byte[] r_val)
        {
            if (_Btsdk_RemOOBDataReqReply != null)
            {
                return _Btsdk_RemOOBDataReqReply(dev_hdl, c_val, r_val);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GATTCloseSession(uint hDevice, uint Flags)
        {
            if (_Btsdk_GATTCloseSession != null)
            {
                return _Btsdk_GATTCloseSession(hDevice, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The caller provides the buffer array and its count. The number of entries actually
        /// written comes back through CharacteristicsBufferActual by ref.
        /// </summary>
        private static int Btsdk_GATTGetCharacteristics(UInt32 hDevice,
            ref BtsdkGATTServiceStru Service,
            UInt16 CharacteristicsBufferCount,
            BtsdkGATTCharacteristicStru[] CharacteristicsBuffer,
            ref UInt16 CharacteristicsBufferActual, UInt32 Flags)
        {
            if (_Btsdk_GATTGetCharacteristics != null)
            {
                return _Btsdk_GATTGetCharacteristics(hDevice, ref Service,
                    CharacteristicsBufferCount, CharacteristicsBuffer,
                    ref CharacteristicsBufferActual, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The value buffer is a raw pointer whose size goes in as CharacteristicValueDataSize.
        /// Native code reports a size back through CharacteristicValueSizeRequired.
        /// </summary>
        private static int Btsdk_GATTGetCharacteristicValue(UInt32 hDevice,
            ref BtsdkGATTCharacteristicStru Characteristic,
            UInt16 CharacteristicValueDataSize, IntPtr CharacteristicValue,
            ref UInt16 CharacteristicValueSizeRequired, UInt32 Flags)
        {
            if (_Btsdk_GATTGetCharacteristicValue != null)
            {
                return _Btsdk_GATTGetCharacteristicValue(hDevice,
                    ref Characteristic, CharacteristicValueDataSize,
                    CharacteristicValue, ref CharacteristicValueSizeRequired,
                    Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Follows the same buffer, count and actual-count pattern as Btsdk_GATTGetCharacteristics,
        /// keyed by a characteristic instead of a service.
        /// </summary>
        private static int Btsdk_GATTGetDescriptors(UInt32 hDevice,
            ref BtsdkGATTCharacteristicStru Characteristic,
            UInt16 DescriptorsBufferCount,
            BtsdkGATTDescriptorStru[] DescriptorsBuffer,
            ref UInt16 DescriptorsBufferActual, UInt32 Flags)
        {
            if (_Btsdk_GATTGetDescriptors != null)
            {
                return _Btsdk_GATTGetDescriptors(hDevice, ref Characteristic,
                    DescriptorsBufferCount, DescriptorsBuffer,
                    ref DescriptorsBufferActual, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }
        /// <summary>
        /// Follows the same raw-buffer and required-size pattern as
        /// Btsdk_GATTGetCharacteristicValue, but for a descriptor.
        /// </summary>
        private static int Btsdk_GATTGetDescriptorValue(UInt32 hDevice,
            ref BtsdkGATTDescriptorStru Descriptor,
            UInt16 DescriptorValueDataSize, IntPtr DescriptorValue,
            ref UInt16 DescriptorValueSizeRequired, UInt32 Flags)
        {
            if (_Btsdk_GATTGetDescriptorValue != null)
            {
                return _Btsdk_GATTGetDescriptorValue(hDevice, ref Descriptor,
                    DescriptorValueDataSize, DescriptorValue,
                    ref DescriptorValueSizeRequired, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }
        /// <summary>
        /// Uses the buffer and actual-count pattern, with the parent service passed by ref.
        /// </summary>
        private static int Btsdk_GATTGetIncludedServices(UInt32 hDevice,
            ref BtsdkGATTServiceStru ParentService,
            UInt16 IncludedServicesBufferCount,
            BtsdkGATTServiceStru[] IncludedServicesBuffer,
            ref UInt16 IncludedServicesBufferActual, UInt32 Flags)
        {
            if (_Btsdk_GATTGetIncludedServices != null)
            {
                return _Btsdk_GATTGetIncludedServices(hDevice,
                    ref ParentService, IncludedServicesBufferCount,
                    IncludedServicesBuffer, ref IncludedServicesBufferActual,
                    Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Takes no parent argument. Only hDevice, the buffer, its count and the actual-count ref
        /// are passed.
        /// </summary>
        private static int Btsdk_GATTGetServices(UInt32 hDevice,
            UInt16 ServicesBufferCount,
            [In, Out] BtsdkGATTServiceStru[] ServicesBuffer,
            ref UInt16 ServicesBufferActual, UInt32 Flags)
        {
            if (_Btsdk_GATTGetServices != null)
            {
                return _Btsdk_GATTGetServices(hDevice, ServicesBufferCount,
                    ServicesBuffer, ref ServicesBufferActual, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// ReliableWriteContext is passed by value here and in the End and Abort calls. Only
        /// Btsdk_GATTBeginReliableWrite takes it by ref, so native code can fill it.
        /// </summary>
        private static int Btsdk_GATTSetCharacteristicValue(UInt32 hDevice,
            ref BtsdkGATTCharacteristicStru Characteristic,
            IntPtr CharacteristicValue, UInt32 ReliableWriteContext, UInt32 Flags)
        {
            if (_Btsdk_GATTSetCharacteristicValue != null)
            {
                return _Btsdk_GATTSetCharacteristicValue(hDevice, ref Characteristic,
                    CharacteristicValue, ReliableWriteContext, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GATTSetDescriptorValue(uint hDevice,
            ref BtsdkGATTDescriptorStru Descriptor, IntPtr DescriptorValue,
            uint Flags)
        {
            if (_Btsdk_GATTSetDescriptorValue != null)
            {
                return _Btsdk_GATTSetDescriptorValue(hDevice, ref Descriptor,
                    DescriptorValue, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GATTAbortReliableWrite(uint hDevice,
            uint ReliableWriteContext, uint Flags)
        {
            if (_Btsdk_GATTAbortReliableWrite != null)
            {
                return _Btsdk_GATTAbortReliableWrite(hDevice,
                    ReliableWriteContext, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GATTBeginReliableWrite(uint hDevice,
            ref UInt32 ReliableWriteContext, uint Flags)
        {
            if (_Btsdk_GATTBeginReliableWrite != null)
            {
                return _Btsdk_GATTBeginReliableWrite(hDevice,
                    ref ReliableWriteContext, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }
        private static int Btsdk_GATTEndReliableWrite(uint hDevice,
            uint ReliableWriteContext, uint Flags)
        {
            if (_Btsdk_GATTEndReliableWrite != null)
            {
                return _Btsdk_GATTEndReliableWrite(hDevice,
                    ReliableWriteContext, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The callback and an opaque context pointer are passed through, and the event handle
        /// comes back through pEventHandle. A delegate given here must stay reachable for as long
        /// as it is registered.
        /// </summary>
        private static int Btsdk_GATTRegisterEvent(uint hDevice, BTSDK_GATT_EVENT_TYPE EventType,
            ref BtsdkGATTCharacteristicStru EventParameter,
            FNBLUETOOTH_GATT_NOTIFICATION_CALLBACK Callback,
            IntPtr CallbackContext, ref UInt32 pEventHandle, uint Flags)
        {
            if (_Btsdk_GATTRegisterEvent != null)
            {
                return _Btsdk_GATTRegisterEvent(hDevice, EventType, ref EventParameter,
                    Callback, CallbackContext, ref pEventHandle, Flags);
            }
            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GATTUnregisterEvent(uint EventHandle, uint Flags)
        {
            if (_Btsdk_GATTUnregisterEvent != null)
            {
                return _Btsdk_GATTUnregisterEvent(EventHandle, Flags);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Both the service struct and conn_hdl are passed by ref. The unsigned result falls back
        /// to the initialize-failure code.
        /// </summary>
        private static UInt32 Btsdk_ConnectAppExtSPPService(uint dev_hdl,
            ref BtSdkAppExtSPPAttrStru psvc, ref UInt32 conn_hdl)
        {
            if (_Btsdk_ConnectAppExtSPPService != null)
            {
                return _Btsdk_ConnectAppExtSPPService(dev_hdl, ref psvc,
                    ref conn_hdl);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_Disconnect(uint handle)
        {
            if (_Btsdk_Disconnect != null)
            {
                return _Btsdk_Disconnect(handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns a byte, with 0 as the fallback.
        /// </summary>
        private static Byte Btsdk_GetAvailableExtSPPCOMPort(byte bIsForLocalSPPService)
        {
            if (_Btsdk_GetAvailableExtSPPCOMPort != null)
            {
                return _Btsdk_GetAvailableExtSPPCOMPort(bIsForLocalSPPService);
            }

            return 0;
        }

        /// <summary>
        /// The two overloads differ only in lParam: a plain uint here, and a ref struct in the
        /// other, which forwards to _Btsdk_ConnectEx2. Both set pconnection_handle to 0 before
        /// anything else, so it stays 0 when the delegate is missing.
        /// </summary>
        private static int Btsdk_ConnectEx(UInt32 device_handle, ushort service_class,
            uint lParam, out UInt32 pconnection_handle)
        {
            pconnection_handle = 0;
            if (_Btsdk_ConnectEx != null)
            {
                return _Btsdk_ConnectEx(device_handle, service_class, lParam,
                    out pconnection_handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_ConnectEx(uint device_handle, ushort service_class,
            ref BtSdk_SDAP_PNPINFO lParam, out uint pconnection_handle)
        {
            pconnection_handle = 0;
            if (_Btsdk_ConnectEx2 != null)
            {
                return _Btsdk_ConnectEx2(device_handle, service_class, ref lParam,
                    out pconnection_handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns an unsigned handle, with 0 as the fallback.
        /// </summary>
        private static UInt32 Btsdk_StartEnumLocalServer()
        {
            if (_Btsdk_StartEnumLocalServer != null)
            {
                return _Btsdk_StartEnumLocalServer();
            }

            return 0;
        }

        /// <summary>
        /// The attribute struct is filled through ref. The unsigned result falls back to 0.
        /// </summary>
        private static UInt32 Btsdk_EnumLocalServer(uint enum_handle,
            ref BtSdkLocalServerAttrStru attribute)
        {
            if (_Btsdk_EnumLocalServer != null)
            {
                return _Btsdk_EnumLocalServer(enum_handle, ref attribute);
            }

            return 0;
        }

        private static int Btsdk_EndEnumLocalServer(uint enum_handle)
        {
            if (_Btsdk_EndEnumLocalServer != null)
            {
                return _Btsdk_EndEnumLocalServer(enum_handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// status is passed by ref, so it keeps the caller's value on the fallback path.
        /// </summary>
        private static int Btsdk_GetServerStatus(uint svc_hdl, ref UInt16 status)
        {
            if (_Btsdk_GetServerStatus != null)
            {
                return _Btsdk_GetServerStatus(svc_hdl, ref status);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_StopServer(UInt32 handle)
        {
            if (_Btsdk_StopServer != null)
            {
                return _Btsdk_StopServer(handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_UpdateServerAttributes(UInt32 handle,
            ref BtSdkLocalServerAttrStru attribute)
        {
            if (_Btsdk_UpdateServerAttributes != null)
            {
                return _Btsdk_UpdateServerAttributes(handle, ref attribute);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GetServerAttributes(UInt32 handle,
            ref BtSdkLocalServerAttrStru attribute)
        {
            if (_Btsdk_GetServerAttributes != null)
            {
                return _Btsdk_GetServerAttributes(handle, ref attribute);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_StartServer(UInt32 handle)
        {
            if (_Btsdk_StartServer != null)
            {
                return _Btsdk_StartServer(handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns an unsigned handle, with 0 as the fallback.
        /// </summary>
        private static UInt32 Btsdk_StartEnumConnection()
        {
            if (_Btsdk_StartEnumConnection != null)
            {
                return _Btsdk_StartEnumConnection();
            }

            return 0;
        }

        /// <summary>
        /// conn_prop is filled through ref, and the result falls back to 0.
        /// </summary>
        private static UInt32 Btsdk_EnumConnection(uint enum_handle,
            ref BtSdkConnectionPropertyStru conn_prop)
        {
            if (_Btsdk_EnumConnection != null)
            {
                return _Btsdk_EnumConnection(enum_handle, ref conn_prop);
            }

            return 0;
        }

        private static int Btsdk_EndEnumConnection(uint enum_handle)
        {
            if (_Btsdk_EndEnumConnection != null)
            {
                return _Btsdk_EndEnumConnection(enum_handle);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Fills the same connection-property struct type that the connection-event callback
        /// receives.
        /// </summary>
        private static int Btsdk_GetConnectionProperty(UInt32 conn_hdl,
            ref BtSdkConnectionPropertyStru conn_prop)
        {
            if (_Btsdk_GetConnectionProperty != null)
            {
                return _Btsdk_GetConnectionProperty(conn_hdl, ref conn_prop);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The command and event buffers are raw caller-owned pointers, each with an explicit
        /// length.
        /// </summary>
        private static int Btsdk_ExecuteHCICommandEx(byte cmd_idx,
            UInt32 cmd_len, IntPtr cmd_param, UInt32 ev_len, IntPtr ev_param)
        {
            if (_Btsdk_ExecuteHCICommandEx != null)
            {
                return _Btsdk_ExecuteHCICommandEx(cmd_idx, cmd_len, cmd_param,
                    ev_len, ev_param);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The signal strength comes back as a signed byte through ref.
        /// </summary>
        private static int Btsdk_GetRemoteRSSI(uint device_handle, ref SByte prssi)
        {
            if (_Btsdk_GetRemoteRSSI != null)
            {
                return _Btsdk_GetRemoteRSSI(device_handle, ref prssi);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// This is the only wrapper whose fallback is negative: it returns -1.
        /// </summary>
        private static sbyte Btsdk_GetRemoteDeviceAddressType(uint dev_hdl)
        {
            if (_Btsdk_GetRemoteDeviceAddressType != null)
            {
                return _Btsdk_GetRemoteDeviceAddressType(dev_hdl);
            }

            return -1;
        }

        /// <summary>
        /// The inquiry-complete callback calls this with 0 and 2 when a BLE discovery ends.
        /// </summary>
        private static int Btsdk_LESetScanEnable(byte le_discovery_mode, byte speed)
        {
            if (_Btsdk_LESetScanEnable != null)
            {
                return _Btsdk_LESetScanEnable(le_discovery_mode, speed);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// hServer is set to 0 first. The callback, the context pointer and the mutex name string
        /// are passed through unchanged.
        /// </summary>
        private static int Btsdk_GATTRegisterServerEx(
            FNBLUETOOTH_GATT_SERVER_CALLBACK Callback, IntPtr CallbackContext,
            string mutext_name, out uint hServer)
        {
            hServer = 0;
            if (_Btsdk_GATTRegisterServerEx != null)
            {
                return _Btsdk_GATTRegisterServerEx(Callback, CallbackContext,
                    mutext_name, out hServer);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GATTUnregisterServer(uint hServer)
        {
            if (_Btsdk_GATTUnregisterServer != null)
            {
                return _Btsdk_GATTUnregisterServer(hServer);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The struct parameters here are taken by value and then passed by ref, so native code
        /// gets a pointer to the wrapper's local copy and changes it makes do not reach the caller.
        /// ServiceID is set to 0 first.
        /// </summary>
        private static int Btsdk_GATTCreateService(uint hServer,
            BtsdkGATTUUIDStru ServiceUuid, BTSDK_GATT_SERVICE_TYPE ServiceType,
            out uint ServiceID)
        {
            ServiceID = 0;
            if (_Btsdk_GATTCreateService != null)
            {
                return _Btsdk_GATTCreateService(hServer, ref ServiceUuid,
                    ServiceType, out ServiceID);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Both structs are local copies passed by ref, as in Btsdk_GATTCreateService.
        /// CharacteristicID is set to 0 first.
        /// </summary>
        private static int Btsdk_GATTAddCharacteristic(uint ServiceID,
            BtsdkGATTCharacteristicStru CharacteristicProperties,
            BtsdkGATTCharacteristicValueStru CharacteristicValue,
            out uint CharacteristicID)
        {
            CharacteristicID = 0;
            if (_Btsdk_GATTAddCharacteristic != null)
            {
                return _Btsdk_GATTAddCharacteristic(ServiceID,
                    ref CharacteristicProperties, ref CharacteristicValue,
                    out CharacteristicID);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Both structs are local copies passed by ref, and nothing is returned except the status.
        /// </summary>
        private static int Btsdk_GATTAddDescriptor(uint CharacteristicID,
            BtsdkGATTDescriptorValueStru DescriptorValue,
            BtsdkGATTDescriptorPermissionStru Permissions)
        {
            if (_Btsdk_GATTAddDescriptor != null)
            {
                return _Btsdk_GATTAddDescriptor(CharacteristicID,
                    ref DescriptorValue, ref Permissions);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The included-service struct is a local copy passed by ref.
        /// </summary>
        private static int Btsdk_GATTAddInclude(uint ServiceID, BtsdkGATTServiceStru Include)
        {
            if (_Btsdk_GATTAddInclude != null)
            {
                return _Btsdk_GATTAddInclude(ServiceID, ref Include);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        private static int Btsdk_GATTAddService(uint ServiceID)
        {
            if (_Btsdk_GATTAddService != null)
            {
                return _Btsdk_GATTAddService(ServiceID);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// FindByUuid is a byte flag, and the service struct is a local copy passed by ref.
        /// </summary>
        private static int Btsdk_GATTRemoveService(byte FindByUuid,
            BtsdkGATTServiceStru Service)
        {
            if (_Btsdk_GATTRemoveService != null)
            {
                return _Btsdk_GATTRemoveService(FindByUuid, ref Service);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The response data and its size are passed as separate arguments. DataSize is forwarded
        /// as given.
        /// </summary>
        private static int Btsdk_GATTSendResponse(UInt32 hDevice, UInt32 RequestID,
            Int32 Status, UInt32 Offset, byte[] Data, uint DataSize)
        {
            if (_Btsdk_GATTSendResponse != null)
            {
                return _Btsdk_GATTSendResponse(hDevice, RequestID, Status, Offset,
                    Data, DataSize);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The descriptor value is a local copy passed by ref, addressed by its attribute handle.
        /// </summary>
        private static int Btsdk_GATTChangeDescriptorValue(UInt16 AttributeHandle,
            BtsdkGATTDescriptorValueStru DescriptorValue)
        {
            if (_Btsdk_GATTChangeDescriptorValue != null)
            {
                return _Btsdk_GATTChangeDescriptorValue(AttributeHandle,
                    ref DescriptorValue);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The data and its size are forwarded as separate arguments, as in Btsdk_GATTSendResponse.
        /// </summary>
        private static int Btsdk_GATTNotifyCharacteristicChanged(UInt32 hDevice,
            UInt16 AttributeHandle, byte[] Data, uint DataSize)
        {
            if (_Btsdk_GATTNotifyCharacteristicChanged != null)
            {
                return _Btsdk_GATTNotifyCharacteristicChanged(hDevice,
                    AttributeHandle, Data, DataSize);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Has the same two-byte parameter shape as Btsdk_LESetScanEnable.
        /// </summary>
        private static int Btsdk_LESetAdvertisingEnable(byte le_discovery_mode,
            byte speed)
        {
            if (_Btsdk_LESetAdvertisingEnable != null)
            {
                return _Btsdk_LESetAdvertisingEnable(le_discovery_mode, speed);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// pshc_hdl is a raw caller buffer with a maximum entry count. The unsigned result falls
        /// back to 0.
        /// </summary>
        private static UInt32 Btsdk_GetShortCutByDeviceHandle(UInt32 dev_hdl,
            UInt16 service_class, IntPtr pshc_hdl, UInt32 max_shc_num)
        {
            if (_Btsdk_GetShortCutByDeviceHandle != null)
            {
                return _Btsdk_GetShortCutByDeviceHandle(dev_hdl, service_class,
                    pshc_hdl, max_shc_num);
            }

            return 0;
        }

        private static int Btsdk_GetShortCutProperty(ref BtSdkShortCutPropertyStru pshc_prop)
        {
            if (_Btsdk_GetShortCutProperty != null)
            {
                return _Btsdk_GetShortCutProperty(ref pshc_prop);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// The unsigned result falls back to the initialize-failure code.
        /// </summary>
        private static UInt32 Btsdk_Hid_ClntUnPluggedDev(byte[] bdaddr)
        {
            if (_Btsdk_Hid_ClntUnPluggedDev != null)
            {
                return _Btsdk_Hid_ClntUnPluggedDev(bdaddr);
            }

            return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
        }

        /// <summary>
        /// Returns IntPtr.Zero when the allocator entry point is missing, so callers must check for
        /// a zero pointer before using the block.
        /// </summary>
        private static IntPtr Btsdk_MallocMemory(uint size)
        {
            if (_Btsdk_MallocMemory != null)
            {
                return _Btsdk_MallocMemory(size);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Does nothing when the delegate is missing, so the block is not freed on that path.
        /// </summary>
        private static void Btsdk_FreeMemory(IntPtr memblock)
        {
            if (_Btsdk_FreeMemory != null)
            {
                _Btsdk_FreeMemory(memblock);
            }
        }

        /// <summary>
        /// The service info and the server handle are both passed by ref. The unsigned result falls
        /// back to 0.
        /// </summary>
        private static UInt32 BT_StartSPPExService(ref SPPEX_SERVICE_INFO pServiceInfo,
            ref UInt32 lpServerHandle)
        {
            if (_BT_StartSPPExService != null)
            {
                return _BT_StartSPPExService(ref pServiceInfo, ref lpServerHandle);
            }

            return 0;
        }

        /// <summary>
        /// Returns the native result, with 0 as the fallback.
        /// </summary>
        private static UInt32 BT_StopSPPExService(UInt32 dwServerHandle)
        {
            if (_BT_StopSPPExService != null)
            {
                return _BT_StopSPPExService(dwServerHandle);
            }

            return 0;
        }
    }
}
