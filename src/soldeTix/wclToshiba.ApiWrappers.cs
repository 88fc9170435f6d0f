/*
 * Wraps the stack's native entry points in methods that still work when an entry point is absent,
 * and holds the conversion helpers that the radio code shares. Most Bt* wrappers call their
 * delegate field when it is set. Otherwise they give their out values neutral defaults, report
 * WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE as the status and return false, so callers treat a
 * missing function like a failed call. Callers pass the status of a false result to
 * wclDecodeToshibaError, which turns it into a library error code. Address and UUID helpers
 * convert between the stack's byte arrays and the long and Guid values used elsewhere, and Load
 * creates the radio object.
 */
namespace soldeTix
{
    using System;
    using wclCommon;

    internal static partial class wclToshiba 
    {
        /// <summary>
        /// The stack returns the list in memory it allocated. GetConnectedDevices builds its list
        /// from that buffer and then releases it with BtMemFree.
        /// </summary>
        private static bool BtGetConnectedDeviceList2(out IntPtr pMemConnectDevList, out int plStatus)
        {
            // A null delegate means the entry point is not available. When it is set, the native
            // return value and status pass through unchanged.
            if (_BtGetConnectedDeviceList2 != null)
                return _BtGetConnectedDeviceList2(out pMemConnectDevList, out plStatus);

            // Out parameters must be assigned before returning. The pointer is therefore
            // IntPtr.Zero, and the status is the not-available code, which wclDecodeToshibaError
            // maps to 327686.
            pMemConnectDevList = IntPtr.Zero;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Lists the open channels with their link handles. HalRemoteDisconnect compares each
        /// entry's wConnectHandle with a device's link handle to choose which channels to close.
        /// </summary>
        private static bool BtGetCIDList2(out IntPtr pMemCIDList, out int plStatus)
        {
            if (_BtGetCIDList2 != null)
                return _BtGetCIDList2(out pMemCIDList, out plStatus);

            pMemCIDList = IntPtr.Zero;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Takes a connection handle rather than an address, so HalGetRemoteRssi first gets one
        /// through GetConnectHandle. The fallback leaves the RSSI at 0, so the value means nothing
        /// unless the result is true.
        /// </summary>
        private static bool BtGetRSSI(ushort wConnectHandle, out sbyte pchRSSI, out int plStatus)
        {
            if (_BtGetRSSI != null)
                return _BtGetRSSI(wConnectHandle, out pchRSSI, out plStatus);

            pchRSSI = 0;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// On fallback the handle is 0 and the result is false.
        /// </summary>
        private static bool BtGetConnectionHandle(ushort wCID, out ushort pwConnectHandle, out int plStatus)
        {
            if (_BtGetConnectionHandle != null)
                return _BtGetConnectionHandle(wCID, out pwConnectHandle, out plStatus);

            pwConnectHandle = 0;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// pDeviceList is passed by ref to the native function, and HalRemoteUnpair fills it with
        /// one address. The fallback sets only the status and leaves the caller's struct untouched.
        /// </summary>
        private static bool BtDeleteLinkKey(ref BTDEVICELIST pDeviceList, out int plStatus)
        {
            if (_BtDeleteLinkKey != null)
                return _BtDeleteLinkKey(ref pDeviceList, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Only a status comes back. HalSetSimplePairingMode calls this after its HandlePairing
        /// check.
        /// </summary>
        private static bool BtSetSimplePairingMode(bool fSimplePairingMode, out int plStatus)
        {
            if (_BtSetSimplePairingMode != null)
                return _BtSetSimplePairingMode(fSimplePairingMode, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// On fallback the mode reads as false, alongside a false result.
        /// </summary>
        private static bool BtGetSimplePairingMode(out bool pfSimplePairingMode, out int plStatus)
        {
            if (_BtGetSimplePairingMode != null)
                return _BtGetSimplePairingMode(out pfSimplePairingMode, out plStatus);

            pfSimplePairingMode = false;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;
                            
            return false;
        }

        /// <summary>
        /// The native function fills pwSimplePairingMode for the address in pBdAddr, which must
        /// hold the 6 address bytes.
        /// </summary>
        private static bool BtGetRemoteSimplePairingMode(byte[] pBdAddr, out ushort pwSimplePairingMode, out int plStatus)
        {
            if (_BtGetRemoteSimplePairingMode != null)
                return _BtGetRemoteSimplePairingMode(pBdAddr, out pwSimplePairingMode, out plStatus);

            // This mode is reported when the function is missing. HalRemotePair ignores this
            // wrapper's result and treats any mode other than TOSBTAPI_REMOTESIMPLEPAIRING_ON as
            // legacy pairing, so this value alone decides that choice.
            pwSimplePairingMode = 0x0002;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// The three byte arguments are passed through as given. HalIoCapabilityReply maps the
        /// library's enums onto them.
        /// </summary>
        private static bool BtSetIOCapabilityResponse(byte[] pBdAddr, byte IOCapability, byte OOBDataPresent, byte AuthenticationRequirements, out int plStatus)
        {
            if (_BtSetIOCapabilityResponse != null)
                return _BtSetIOCapabilityResponse(pBdAddr, IOCapability, OOBDataPresent, AuthenticationRequirements, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtSetAutoReplyPinCode(byte[] BdAddr, byte[] pPinCode, ushort wSizeOfPinCode, out int plStatus)
        {
            // The native function takes the address wrapped in an HlpBdAdd rather than as a bare
            // array. The helper is built before the delegate check, even when the function is
            // missing.
            HlpBdAdd HlpBdAdd = new HlpBdAdd();
            HlpBdAdd.BdAddr = BdAddr;

            if (_BtSetAutoReplyPinCode != null)
                return _BtSetAutoReplyPinCode(HlpBdAdd, pPinCode, wSizeOfPinCode, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtClearAutoReplyPinCode(byte[] BdAddr, out int plStatus)
        {
            // The address is wrapped in the same way as in BtSetAutoReplyPinCode.
            HlpBdAdd HlpBdAdd = new HlpBdAdd();
            HlpBdAdd.BdAddr = BdAddr;

            if (_BtClearAutoReplyPinCode != null)
                    return _BtClearAutoReplyPinCode(HlpBdAdd, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Takes status and channel output as raw pointers, together with separate window, message
        /// and lParam values for connect and for receive notifications.
        /// </summary>
        private static bool BtConnect(byte[] pBdAddr, ushort wPSM, IntPtr pBtLocalConfig, IntPtr pwCID, IntPtr pBtRemoteConfig, uint dwOption, IntPtr plStatus, IntPtr hWndAppConnect, uint uMessageConnect, IntPtr lParamConnect, IntPtr hWndAppRecv, uint uMessageRecv, IntPtr lParamRecv)
        {
            if (_BtConnect != null)
                return _BtConnect(pBdAddr, wPSM, pBtLocalConfig, pwCID, pBtRemoteConfig, dwOption, plStatus, hWndAppConnect, uMessageConnect, lParamConnect, hWndAppRecv, uMessageRecv, lParamRecv);

            // Status is a raw pointer here, not an out int, so the fallback writes the
            // not-available code into it with Marshal.WriteInt32. The caller must pass a pointer
            // to at least four writable bytes, as HalCreateComPort does with AllocHGlobal(4).
            System.Runtime.InteropServices.Marshal.WriteInt32(plStatus, WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE);

            return false;
        }

        private static bool BtDisconnect(ushort wCID, out int plStatus)
        {
            if (_BtDisconnect != null)
                return _BtDisconnect(wCID, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// pdwProcSize reports how many of the dwWriteSize bytes the stack accepted. On fallback it
        /// is 0.
        /// </summary>
        private static bool BtSendData(ushort wCID, byte[] pbBuffer, uint dwWriteSize, out uint pdwProcSize, out int plStatus)
        {
            if (_BtSendData != null)
                return _BtSendData(wCID, pbBuffer, dwWriteSize, out pdwProcSize, out plStatus);

            pdwProcSize = 0;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// The receive buffer is unmanaged memory of dwBufferSize bytes supplied by the caller.
        /// pdwReadSize tells how many bytes were filled, and it is 0 on fallback.
        /// </summary>
        private static bool BtRecvData(ushort wCID, IntPtr pbBuffer, uint dwBufferSize, out uint pdwReadSize, out int plStatus)
        {
            if (_BtRecvData != null)
                return _BtRecvData(wCID, pbBuffer, dwBufferSize, out pdwReadSize, out plStatus);

            pdwReadSize = 0;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtNotify(ushort wCID, IntPtr pBtNotifyInfo, IntPtr plStatus, IntPtr hWndApp, uint uMessage, IntPtr lParam)
        {
            if (_BtNotify != null)
                return _BtNotify(wCID, pBtNotifyInfo, plStatus, hWndApp, uMessage, lParam);

            // This follows the same raw status pointer rule as BtConnect.
            System.Runtime.InteropServices.Marshal.WriteInt32(plStatus, WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE);

            return false;
        }

        private static bool BtCancelNotify(ushort wCID, out int plStatus)
        {
            if (_BtCancelNotify != null)
                return _BtCancelNotify(wCID, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Builds an encoded search pattern from a UUID list as a size and pointer pair, which
        /// BtServiceSearchAttribute2 takes as its pattern arguments. Both are zero on fallback.
        /// </summary>
        private static bool BtMakeServiceSearchPattern2(ref BTUUIDLIST pBtServClassUUIDs, out uint pdwServiceSearchPatternSize, out IntPtr pMemServiceSearchPattern, out int plStatus)
        {
            if (_BtMakeServiceSearchPattern2 != null)
                return _BtMakeServiceSearchPattern2(ref pBtServClassUUIDs, out pdwServiceSearchPatternSize, out pMemServiceSearchPattern, out plStatus);

            pdwServiceSearchPatternSize = 0;
            pMemServiceSearchPattern = IntPtr.Zero;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Produces the attribute ID list as a size and pointer pair in the same way.
        /// BtServiceSearchAttribute2 takes this pair after the pattern.
        /// </summary>
        private static bool BtMakeAttributeIDList2(uint BtUnivAttribute, out uint pdwAttributeIDListSize, out IntPtr pMemAttributeIDList, out int plStatus)
        {
            if (_BtMakeAttributeIDList2 != null)
                return _BtMakeAttributeIDList2(BtUnivAttribute, out pdwAttributeIDListSize, out pMemAttributeIDList, out plStatus);

            pdwAttributeIDListSize = 0;
            pMemAttributeIDList = IntPtr.Zero;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtConnectSDP(byte[] pBdAddr, IntPtr pwCID, IntPtr plStatus, IntPtr hWndApp, uint uMessage, IntPtr lParam)
        {
            if (_BtConnectSDP != null)
                return _BtConnectSDP(pBdAddr, pwCID, plStatus, hWndApp, uMessage, lParam);

            // The status pointer must point at four writable bytes, as it must for BtConnect.
            System.Runtime.InteropServices.Marshal.WriteInt32(plStatus, WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE);

            return false;
        }

        private static bool BtDisconnectSDP(ushort wCID, out int plStatus)
        {
            if (_BtDisconnectSDP != null)
                return _BtDisconnectSDP(wCID, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtServiceSearchAttribute2(ushort wCID, uint dwServiceSearchPatternSize, IntPtr pbServiceSearchPattern, uint dwAttributeIDListSize, IntPtr pbAttributeIDList, IntPtr pMemSDP_SSA_Result, IntPtr plStatus, IntPtr hWndApp, uint uMessage, IntPtr lParam)
        {
            if (_BtServiceSearchAttribute2 != null)
                return _BtServiceSearchAttribute2(wCID, dwServiceSearchPatternSize, pbServiceSearchPattern, dwAttributeIDListSize, pbAttributeIDList, pMemSDP_SSA_Result, plStatus, hWndApp, uMessage, lParam);

            // Only the status is written on fallback. pMemSDP_SSA_Result is left as the caller
            // passed it.
            System.Runtime.InteropServices.Marshal.WriteInt32(plStatus, WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE);

            return false;
        }

        /// <summary>
        /// Parses the search result at pBtSDPSSAResult into a list the stack allocates. The output
        /// pointer is IntPtr.Zero on fallback.
        /// </summary>
        private static bool BtAnalyzeServiceAttributeLists2(uint BtUnivAttribute, IntPtr pBtSDPSSAResult, out IntPtr pMemAnalyzedAttributeList, out int plStatus)
        {
            if (_BtAnalyzeServiceAttributeLists2 != null)
                return _BtAnalyzeServiceAttributeLists2(BtUnivAttribute, pBtSDPSSAResult, out pMemAnalyzedAttributeList, out plStatus);

            pMemAnalyzedAttributeList = IntPtr.Zero;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Takes the pointer by ref, so the native function can change the caller's variable. On
        /// fallback the variable is left as it was.
        /// </summary>
        private static bool BtFreePBTANALYZEDATTRLIST2(ref IntPtr pMemAnalyzedAttributeList, out int plStatus)
        {
            if (_BtFreePBTANALYZEDATTRLIST2 != null)
                return _BtFreePBTANALYZEDATTRLIST2(ref pMemAnalyzedAttributeList, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// pBtProtocolParam is filled in place through ref. On fallback it keeps whatever the
        /// caller set.
        /// </summary>
        private static bool BtAnalyzeProtocolParameter2(IntPtr pBtProtocolList, ref BTPROTOCOLPARAM pBtProtocolParam, out int plStatus)
        {
            if (_BtAnalyzeProtocolParameter2 != null)
                return _BtAnalyzeProtocolParameter2(pBtProtocolList, ref pBtProtocolParam, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// bSCN and wPSM are passed through. HalCreateComPort passes SCN 0 here and sets the real
        /// channel afterwards through BtSetAutoConnectCOMMInfo.
        /// </summary>
        private static bool BtCreateCOMM(string pszPortName, byte bSCN, ushort wPSM, IntPtr plStatus)
        {
            if (_BtCreateCOMM != null)
                return _BtCreateCOMM(pszPortName, bSCN, wPSM, plStatus);

            System.Runtime.InteropServices.Marshal.WriteInt32(plStatus, WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE);

            return false;
        }

        /// <summary>
        /// Ports are named by string, such as "COM5", in this and the other COMM wrappers.
        /// </summary>
        private static bool BtDestroyCOMM(string pszPortName, out int plStatus)
        {
            if (_BtDestroyCOMM != null)
                return _BtDestroyCOMM(pszPortName, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtConnectCOMM2(string pszPortName, IntPtr pBdAddr, byte bServerChannelNum, ushort wPSM, IntPtr pwCID, uint dwOption, IntPtr plStatus, IntPtr hWndApp, uint uMessage, IntPtr lParam)
        {
            if (_BtConnectCOMM2 != null)
                return _BtConnectCOMM2(pszPortName, pBdAddr, bServerChannelNum, wPSM, pwCID, dwOption, plStatus, hWndApp, uMessage, lParam);

            // The status pointer follows the raw pointer rule set out at BtConnect.
            System.Runtime.InteropServices.Marshal.WriteInt32(plStatus, WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE);

            return false;
        }

        private static bool BtDisconnectCOMM(string pszPortName, out int plStatus)
        {
            if (_BtDisconnectCOMM != null)
                return _BtDisconnectCOMM(pszPortName, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtNotifyCOMM(string pszPortName, ushort wEventMask, IntPtr pBdAddr, IntPtr pwCID, IntPtr plStatus, IntPtr hWndApp, uint uMessage, IntPtr lParam)
        {
            if (_BtNotifyCOMM != null)
                return _BtNotifyCOMM(pszPortName, wEventMask, pBdAddr, pwCID, plStatus, hWndApp, uMessage, lParam);

            // The same four-byte raw status rule applies here.
            System.Runtime.InteropServices.Marshal.WriteInt32(plStatus, WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE);

            return false;
        }

        /// <summary>
        /// On fallback the channel is 0 and the result is false.
        /// </summary>
        private static bool BtAssignSCN(out byte pbSCN, out int plStatus)
        {
            if (_BtAssignSCN != null)
                return _BtAssignSCN(out pbSCN, out plStatus);

            pbSCN = 0;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtFreeSCN(byte bSCN, out int plStatus)
        {
            if (_BtFreeSCN != null)
                return _BtFreeSCN(bSCN, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// pbSDRecord points at dwRecordSize bytes of record data. The handle it returns is the one
        /// BtRemoveServiceRecord takes, and it is 0 on fallback.
        /// </summary>
        private static bool BtAddServiceRecord(byte[] pBdAddr, uint dwRecordSize, IntPtr pbSDRecord, out uint pulRecHandle, out int plStatus)
        {
            if (_BtAddServiceRecord != null)
                return _BtAddServiceRecord(pBdAddr, dwRecordSize, pbSDRecord, out pulRecHandle, out plStatus);

            pulRecHandle = 0;
            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtRemoveServiceRecord(byte[] pBdAddr, uint ulRecHandle, out int plStatus)
        {
            if (_BtRemoveServiceRecord != null)
                return _BtRemoveServiceRecord(pBdAddr, ulRecHandle, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Returns no status. IntPtr.Zero is the only sign of failure or of a missing function, so
        /// callers must test the pointer.
        /// </summary>
        private static IntPtr BtMemAlloc(uint dwBytes, uint dwFlags)
        {
            if (_BtMemAlloc != null)
                return _BtMemAlloc(dwBytes, dwFlags);

            return IntPtr.Zero;
        }

        /// <summary>
        /// Does nothing when the entry point is missing. GetConnectedDevices and
        /// HalRemoteDisconnect call it right after copying a stack buffer.
        /// </summary>
        private static void BtMemFree(IntPtr pMem)
        {
            if (_BtMemFree != null)
                _BtMemFree(pMem);
        }


        private static bool BtSetPowerSwitch(ushort bSwitch, out int plStatus)
        {
            if (_BtSetPowerSwitch != null)
                return _BtSetPowerSwitch(bSwitch, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// The caller fills the whole struct, including dwSize, as HalCreateComPort does.
        /// </summary>
        private static bool BtSetAutoConnectCOMMInfo(ref BTAUTOCONNECTCOMMINFO pBtAutoConnectCOMMInfo, out int plStatus)
        {
            if (_BtSetAutoConnectCOMMInfo != null)
                return _BtSetAutoConnectCOMMInfo(ref pBtAutoConnectCOMMInfo, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// pMemCOMMInfoList is passed by ref, so it stays as the caller set it when the function is
        /// missing.
        /// </summary>
        private static bool BtGetAutoConnectCOMMInfoList(ref IntPtr pMemCOMMInfoList, out int plStatus)
        {
            if (_BtGetAutoConnectCOMMInfoList != null)
                return _BtGetAutoConnectCOMMInfoList(ref pMemCOMMInfoList, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        private static bool BtSetAutoConnectCOMMState(string pszPortName, ushort wAutoConnect, out int plStatus)
        {
            if (_BtSetAutoConnectCOMMState != null)
                return _BtSetAutoConnectCOMMState(pszPortName, wAutoConnect, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// This behaves like BtGetAutoConnectCOMMInfoList: the pointer is passed by ref and only
        /// the status changes on fallback.
        /// </summary>
        private static bool BtGetCOMMInfoList2(ref IntPtr pMemCOMMInfoList, out int plStatus)
        {
            if (_BtGetCOMMInfoList2 != null)
                return _BtGetCOMMInfoList2(ref pMemCOMMInfoList, out plStatus);

            plStatus = WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE;

            return false;
        }

        /// <summary>
        /// Maps a stack status to a library error code. 0 stays 0, listed codes map to fixed
        /// values, and any other code gives 327701. Several stack codes share one result, so the
        /// mapping cannot be reversed. For example, -3 and -1003 both give 327703, and -4 and -1994
        /// both give WCL_E_OUT_OF_MEMORY.
        /// </summary>
        private static int wclDecodeToshibaError(int Error)
        {
            switch (Error)
            {
                case(0):
                    return 0;

                case(-2):
                    return 327684;

                case(-3):
                    return 327703;

                case(-4):
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                case(-7):
                    return 327715;

                case(-9):
                    return 65536;

                case(-10):
                    return 327714;

                case(-11):
                    return 327759;

                case(-1000):
                    return 327763;

                case(-1001):
                    return 327767;

                case(-1002):
                    return 327768;

                case(-1003):
                    return 327703;

                case(-1004):
                    return 327732;

                case(-1005):
                    return 327755;

                case(-1006):
                    return 327769;

                case(-1007):
                    return 327770;

                case(-1008):
                    return 327771;

                case(-1009):
                    return 327772;

                case(-1010):
                    return 327773;

                case(-1013):
                    return 327774;

                case(-1014):
                    return 327775;

                case(-1015):
                    return 327776;

                case(-1019):
                    return 327777;

                case(-1025):
                    return 327778;

                case(-1035):
                    return 327779;

                case(-1036):
                    return 327780;

                case(-1037):
                    return 327722;

                case(-1038):
                    return 327712;

                case(TOSBTAPI_ERROR_ANALYZEDIATTRIBUTELISTS):
                    return 327781;

                case(TOSBTAPI_ERROR_GETRSSI):
                    return 327782;

                // Several setting and pairing failures collapse to 327783. For example, -1104
                // returns it.
                case(TOSBTAPI_ERROR_SETSIMPLEPAIRINGMODE):
                case(-1100):
                case(-1104):
                case(-1105):
                case(-1106):
                    return 327783;

                // The status the wrappers report for a missing entry point ends up as 327686 here.
                case(WCL_TOSBTAPI_ERROR_FUNCTION_NOT_AVAILABLE):
                    return 327686;

                case(-1994):
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                // This group is 2000 and every code from -1995 to -2012, and all of them return
                // 327784.
                case(2000):
                case(-1995):
                case(-1996):
                case(-1997):
                case(-1998):
                case(-1999):
                case(-2000):
                case(-2001):
                case(-2002):
                case(-2003):
                case(-2004):
                case(-2005):
                case(-2006):
                case(-2007):
                case(-2008):
                case(-2009):
                case(-2010):
                case(-2011):
                case(-2012):
                    return 327784;

                // TOSBTAPI_ERROR_SERVICENOTRUNNING, -3003 and -3004 all give 327689.
                case(TOSBTAPI_ERROR_SERVICENOTRUNNING):
                    return 327689;

                case(-3001):
                    return 327687;

                case(-3002):
                    return 327781;

                case(-3003):
                    return 327689;

                case(-3004):
                    return 327689;

                case(-3005):
                    return 327687;

                // Any unlisted code, positive or negative, falls here.
                default:
                    return 327701;
            }
        }

        /// <summary>
        /// Packs a 6-byte address into a long, with BtAddr[0] as the most significant byte. Null or
        /// any length other than 6 returns 0.
        /// </summary>
        private static long wclConvertAddress(byte[] BtAddr)
        {
            if ((BtAddr == null) || (BtAddr.Length != 6))
                return 0;

            // The L suffixes make each product a long. Without them, BtAddr[2] * 0x1000000 would
            // be int arithmetic and would overflow for bytes of 0x80 and above. Example:
            // {0x00,0x11,0x22,0x33,0x44,0x55} gives 0x001122334455.
            return BtAddr[5] + BtAddr[4] * 0x100L + BtAddr[3] * 0x10000L
                             + BtAddr[2] * 0x1000000L + BtAddr[1] * 0x100000000 + BtAddr[0] * 0x10000000000;
        }

        /// <summary>
        /// Reverses the packing above. Only the low 48 bits of Addr are used, and higher bits are
        /// dropped.
        /// </summary>
        private static void wclConvertAddress(long Addr, out byte[] BtAddr)
        {
            BtAddr = new byte[6];
            // Example: 0x001122334455 gives BtAddr {0x00,0x11,0x22,0x33,0x44,0x55}, so BtAddr[5]
            // takes the lowest byte.
            BtAddr[5] = (byte)(Addr & 0x000000FF);
            BtAddr[4] = (byte)((Addr & 0x0000FF00) >> 8);
            BtAddr[3] = (byte)((Addr & 0x00FF0000) >> 16);
            BtAddr[2] = (byte)((Addr & 0xFF000000) >> 24);
            BtAddr[1] = (byte)((Addr & 0x000000FF00000000) >> 32);
            BtAddr[0] = (byte)((Addr & 0x0000FF0000000000) >> 40);
        }

        /// <summary>
        /// Guid.ToByteArray stores its first 4-byte field and its two 2-byte fields low byte first.
        /// Swapping inside those fields gives the bytes in the order the Guid is written as text,
        /// and the last 8 bytes keep their order.
        /// </summary>
        private static byte[] wclInverUUidBytes(byte[] Raw)
        {
            // Example: 00112233-4455-6677-8899-aabbccddeeff arrives as 33 22 11 00 55 44 77 66 88
            // 99 … and leaves as 00 11 22 33 44 55 66 77 88 99 …. The swap is its own inverse, and
            // Raw needs at least 16 bytes or indexing throws.
            return new byte[] { Raw[3], Raw[2], Raw[1], Raw[0],
                                Raw[5], Raw[4],
                                Raw[7], Raw[6],
                                Raw[8], Raw[9], Raw[10], Raw[11], Raw[12], Raw[13], Raw[14], Raw[15] };
        }

        /// <summary>
        /// Gives the stack's byte order for a Guid. Because the swap is symmetric, the method below
        /// uses the same helper to go back.
        /// </summary>
        private static void wclConvertUuid(System.Guid Uuid, out byte[] BtUuid)
        {
            BtUuid = wclInverUUidBytes(Uuid.ToByteArray());
        }

        private static void wclConvertUuid(byte[] BtUuid, out System.Guid Uuid)
        {
            // wclInverUUidBytes always returns 16 bytes, which is the length the Guid constructor
            // requires.
            Uuid = new Guid(wclInverUUidBytes(BtUuid));
        }

        /// <summary>
        /// Two addresses are equal only if both are non-null, both are 6 bytes long and every byte
        /// matches. Two null arrays therefore compare as unequal.
        /// </summary>
        private static bool wclCompareAddr(byte[] Addr1, byte[] Addr2)
        {
            if ((Addr1 == null) || (Addr2 == null))
                return false;

            if ((Addr1.Length != 6) || (Addr2.Length != 6))
                return false;

            for (byte i = 0; i < 6; ++i)
                if (Addr1[i] != Addr2[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Writes Data to an open port handle with overlapped I/O and blocks until the write ends.
        /// It returns 0 on success or a library error code, with Written holding the byte count.
        /// </summary>
        private static int wclToshibaWrite(IntPtr ComPort, byte[] Data, out uint Written)
        {
            Written = 0;

            // Creates a manual-reset event, initially unsignalled, that the OVERLAPPED uses. If it
            // cannot be created, 327740 is returned before anything is allocated.
            IntPtr OvlEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
            if (OvlEvent == IntPtr.Zero)
                return 327740;

            int Res = 0;

            wclWinAPI.OVERLAPPED OvlData = new wclWinAPI.OVERLAPPED();
            OvlData.hEvent = OvlEvent;

            // The OVERLAPPED is copied to unmanaged memory so its address stays fixed during the
            // write. The garbage collector could move a managed copy.
            IntPtr OvlPtr = wclCommon.wclHelpers.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(OvlData));
            if (OvlPtr == IntPtr.Zero)
                Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(OvlData, OvlPtr, false);

                // A true result means the write finished at once, and Written was already set by
                // WriteFile.
                if (!wclWinAPI.WriteFile(ComPort, Data, (uint)Data.Length, out Written, OvlPtr))
                {
                    // Only last error 997 goes on to wait for the write. Any other failure returns
                    // 327758.
                    if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() != 997)
                        Res = 327758;
                    else
                    {
                        // With bWait true, GetOverlappedResult blocks until the write completes
                        // and sets Written.
                        if (!wclWinAPI.GetOverlappedResult(ComPort, OvlPtr, out Written, true))
                        {
                            // If this call fails with 996, the event is waited on with
                            // uint.MaxValue, which means no timeout. Other failures give 327758.
                            if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() != 996)
                                Res = 327758;
                            else
                                wclWinAPI.WaitForSingleObject(OvlEvent, uint.MaxValue);
                        }
                    }
                }

                // The block is freed only after the write has finished or failed, so it outlives
                // the I/O that uses it.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(OvlPtr);
            }

            // The event is closed on every path after it was created, including the out-of-memory
            // path.
            wclWinAPI.CloseHandle(OvlEvent);

            return Res;
        }

        /// <summary>
        /// Creates the radio object for this stack, bound to the given manager, and returns it
        /// typed as the common soldeTixRadio.
        /// </summary>
        public static soldeTixRadio Load(soldeTixManager Manager)
        {
            return new wclToshibaRadio(Manager);
        }
    }
}
