/*
 * This part of the wclToshiba class holds the delegate slots for the native stack's functions,
 * readers that copy variable-length native lists into managed arrays, a window subclass that
 * forwards messages to a handler, and the state fields of the radio class. Every list struct has
 * the same shape: a 32-bit count followed by an inline array that is declared with one element
 * only so the layout is known. Each constructor reads the count, moves the pointer to the array's
 * offset, and copies that many elements one after another. A count of zero leaves the array null,
 * never empty, so callers must check for null before indexing.
 */
namespace soldeTix
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using wclCommon;

    internal static partial class wclToshiba
    {

        /// <summary>
        /// Fixed device class identifier, parsed once when the class is initialized; the Guid
        /// constructor accepts the braced string form used here.
        /// </summary>
        private static readonly Guid GUID_DEVCLASS_BLUETOOTH_TOSHIBA = new Guid("{7240100f-6512-4548-8418-9ebb5c6a1a94}");

        /// <summary>
        /// One slot per native function, and every slot starts null. Each must be assigned before
        /// it is invoked, because calling a null delegate throws NullReferenceException rather than
        /// failing in native code.
        /// </summary>
        private static PBtOpenAPI _BtOpenAPI = null;
        private static PBtCloseAPI _BtCloseAPI = null;
        private static PBtExecBtMng _BtExecBtMng = null;
        private static PBtNotifyEvent _BtNotifyEvent = null;
        private static PBtGetLocalInfo2 _BtGetLocalInfo2 = null;
        private static PBtGetConnectabilityMode _BtGetConnectabilityMode = null;
        private static PBtSetConnectabilityMode _BtSetConnectabilityMode = null;
        private static PBtGetDiscoverabilityMode _BtGetDiscoverabilityMode = null;
        private static PBtSetDiscoverabilityMode _BtSetDiscoverabilityMode = null;
        private static PBtGetLocalDeviceName _BtGetLocalDeviceName = null;
        private static PBtSetLocalDeviceName _BtSetLocalDeviceName = null;
        private static PBtGetClassOfDevice _BtGetClassOfDevice = null;
        private static PBtSetClassOfDevice _BtSetClassOfDevice = null;
        private static PBtDiscoverRemoteDevice2 _BtDiscoverRemoteDevice2 = null;
        private static PBtCancelDiscoverRemoteDevice _BtCancelDiscoverRemoteDevice = null;
        private static PBtGetRemoteDeviceList2 _BtGetRemoteDeviceList2 = null;
        private static PBtGetRemoteClassOfDevice _BtGetRemoteClassOfDevice = null;
        private static PBtGetRemoteName _BtGetRemoteName = null;
        private static PBtDiscoverRemoteName _BtDiscoverRemoteName = null;
        private static PBtGetConnectedDeviceList2 _BtGetConnectedDeviceList2 = null;
        private static PBtGetCIDList2 _BtGetCIDList2 = null;
        private static PBtGetRSSI _BtGetRSSI = null;
        private static PBtGetConnectionHandle _BtGetConnectionHandle = null;
        private static PBtDeleteLinkKey _BtDeleteLinkKey = null;
        private static PBtSetSimplePairingMode _BtSetSimplePairingMode = null;
        private static PBtGetSimplePairingMode _BtGetSimplePairingMode = null;
        private static PBtGetRemoteSimplePairingMode _BtGetRemoteSimplePairingMode = null;
        private static PBtSetIOCapabilityResponse _BtSetIOCapabilityResponse = null;
        private static PBtSetAutoReplyPinCode _BtSetAutoReplyPinCode = null;
        private static PBtClearAutoReplyPinCode _BtClearAutoReplyPinCode = null;
        private static PBtConnect _BtConnect = null;
        private static PBtDisconnect _BtDisconnect = null;
        private static PBtSendData _BtSendData = null;
        private static PBtRecvData _BtRecvData = null;
        private static PBtNotify _BtNotify = null;
        private static PBtCancelNotify _BtCancelNotify = null;
        private static PBtMakeServiceSearchPattern2 _BtMakeServiceSearchPattern2 = null;
        private static PBtMakeAttributeIDList2 _BtMakeAttributeIDList2 = null;
        private static PBtConnectSDP _BtConnectSDP = null;
        private static PBtDisconnectSDP _BtDisconnectSDP = null;
        private static PBtServiceSearchAttribute2 _BtServiceSearchAttribute2 = null;
        private static PBtAnalyzeServiceAttributeLists2 _BtAnalyzeServiceAttributeLists2 = null;
        private static PBtFreePBTANALYZEDATTRLIST2 _BtFreePBTANALYZEDATTRLIST2 = null;
        private static PBtAnalyzeProtocolParameter2 _BtAnalyzeProtocolParameter2 = null;
        private static PBtCreateCOMM _BtCreateCOMM = null;
        private static PBtDestroyCOMM _BtDestroyCOMM = null;
        private static PBtConnectCOMM2 _BtConnectCOMM2 = null;
        private static PBtDisconnectCOMM _BtDisconnectCOMM = null;
        private static PBtNotifyCOMM _BtNotifyCOMM = null;
        private static PBtAssignSCN _BtAssignSCN = null;
        private static PBtFreeSCN _BtFreeSCN = null;
        private static PBtAddServiceRecord _BtAddServiceRecord = null;
        private static PBtRemoveServiceRecord _BtRemoveServiceRecord = null;
        private static PBtMemAlloc _BtMemAlloc = null;
        private static PBtMemFree _BtMemFree = null;
        private static PBtSetPowerSwitch _BtSetPowerSwitch = null;
        private static PBtSetAutoConnectCOMMInfo _BtSetAutoConnectCOMMInfo = null;
        private static PBtGetAutoConnectCOMMInfoList _BtGetAutoConnectCOMMInfoList = null;
        private static PBtSetAutoConnectCOMMState _BtSetAutoConnectCOMMState = null;
        private static PBtGetCOMMInfoList2 _BtGetCOMMInfoList2 = null;

        /// <summary>
        /// BTDEVINFOLIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTDEVINFOLIST
        {
            /// <summary>
            /// Element count written by the native side; the inline array below holds this many
            /// entries, not the one entry that SizeConst declares.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint dwDevListNum;
            /// <summary>
            /// SizeConst = 1 exists only so Marshal.OffsetOf can find where the inline array
            /// starts. Marshalling the whole struct with PtrToStructure would copy just one
            /// element, so the constructor reads the entries itself.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTDEVINFO[] DevInfo;

            /// <summary>
            /// Reads a native list at p. The caller must keep that memory valid for at least offset
            /// + count * element size bytes while this runs. Example: with Pack = 1 and a 4-byte
            /// count the array offset is 4, so for a count of 3 and element size s the entries are
            /// read at p+4, p+4+s and p+4+2s.
            /// </summary>
            public BTDEVINFOLIST(IntPtr p)
            {
                // The signed read is reinterpreted as unsigned, so the count keeps its exact bits.
                dwDevListNum = (uint)Marshal.ReadInt32(p);

                // The offset comes from the declared layout rather than a literal 4, so it follows
                // any change to the field list or the packing.
                Int32 i = Marshal.OffsetOf(typeof(BTDEVINFOLIST), "DevInfo").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                // With no entries nothing past the count is touched, and DevInfo is left null
                // instead of an empty array.
                if (dwDevListNum == 0)
                {
                    DevInfo = null;
                    return;
                }

                Type obj_type = typeof(BTDEVINFO);
                // The stride is the unmanaged size of one element. This assumes the native entries
                // sit back to back with no padding beyond that size.
                int obj_sz = Marshal.SizeOf(obj_type);

                DevInfo = new BTDEVINFO[dwDevListNum];
                for (uint idx = 0; idx < dwDevListNum; idx++)
                {
                    // PtrToStructure builds a new managed value for each entry, so the array stays
                    // usable after the native buffer is freed.
                    DevInfo[idx] = (BTDEVINFO)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTCONNECTDEVLIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTCONNECTDEVLIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwDevNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTCONNECTDEV[] BtConnectDev;

            /// <summary>
            /// Same count-then-entries reading as BTDEVINFOLIST, over connected-device records. A
            /// zero count leaves BtConnectDev null.
            /// </summary>
            public BTCONNECTDEVLIST(IntPtr p)
            {
                dwDevNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTCONNECTDEVLIST), "BtConnectDev").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwDevNum == 0)
                {
                    BtConnectDev = null;
                    return;
                }

                Type obj_type = typeof(BTCONNECTDEV);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtConnectDev = new BTCONNECTDEV[dwDevNum];
                for (uint idx = 0; idx < dwDevNum; idx++)
                {
                    BtConnectDev[idx] = (BTCONNECTDEV)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTCONNECTINFOLIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTCONNECTINFOLIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwCIDNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTCONNECTINFO[] BtConnectInfo;

            /// <summary>
            /// Reads a count of connection records, then that many BTCONNECTINFO entries at a
            /// stride of their unmanaged size. A zero count leaves the array null.
            /// </summary>
            public BTCONNECTINFOLIST(IntPtr p)
            {
                dwCIDNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTCONNECTINFOLIST), "BtConnectInfo").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwCIDNum == 0)
                {
                    BtConnectInfo = null;
                    return;
                }

                Type obj_type = typeof(BTCONNECTINFO);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtConnectInfo = new BTCONNECTINFO[dwCIDNum];
                for (uint idx = 0; idx < dwCIDNum; idx++)
                {
                    BtConnectInfo[idx] = (BTCONNECTINFO)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTDEVICELIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BTDEVICELIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwDevListNum;
            /// <summary>
            /// Declared as one 6-byte address so the offset is known; the constructor fills a flat
            /// array that holds every address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
            public byte[] BdAddr;

            /// <summary>
            /// Copies count addresses of 6 bytes each into one flat byte array. Example: a count of
            /// 2 gives 12 bytes, where BdAddr[0..5] is the first address and BdAddr[6..11] is the
            /// second.
            /// </summary>
            public BTDEVICELIST(IntPtr p)
            {
                dwDevListNum = (uint)Marshal.ReadInt32(p);

                int i = Marshal.OffsetOf(typeof(BTDEVICELIST), "BdAddr").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwDevListNum == 0)
                {
                    BdAddr = null;
                    return;
                }

                BdAddr = new byte[dwDevListNum * 6];
                // The bound is count * 6 in uint arithmetic, and p stays fixed while each byte is
                // read at offset idx from the array start.
                for (uint idx = 0; idx < dwDevListNum * 6; idx++)
                {
                    BdAddr[idx] = Marshal.ReadByte(p, (int)idx);
                }
            }
        }

        /// <summary>
        /// BTUUIDLIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTUUIDLIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwUUIDInfoNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTUUIDINFO[] BtUUIDInfo;

            /// <summary>
            /// Reads a count of UUID records, then that many BTUUIDINFO entries placed back to
            /// back. A zero count gives a null array.
            /// </summary>
            public BTUUIDLIST(IntPtr p)
            {
                dwUUIDInfoNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTUUIDLIST), "BtUUIDInfo").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwUUIDInfoNum == 0)
                {
                    BtUUIDInfo = null;
                    return;
                }

                Type obj_type = typeof(BTUUIDINFO);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtUUIDInfo = new BTUUIDINFO[dwUUIDInfoNum];
                for (uint idx = 0; idx < dwUUIDInfoNum; idx++)
                {
                    BtUUIDInfo[idx] = (BTUUIDINFO)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTSDPSSARESULT structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTSDPSSARESULT
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwAttributeListsByteCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U1)]
            public byte[] bAttributeLists;

            /// <summary>
            /// Copies the raw attribute-list bytes that follow the byte count, one byte at a time
            /// from offset idx. The bytes are not parsed here. A count of zero leaves
            /// bAttributeLists null.
            /// </summary>
            public BTSDPSSARESULT(IntPtr p)
            {
                dwAttributeListsByteCount = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTSDPSSARESULT), "bAttributeLists").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwAttributeListsByteCount == 0)
                {
                    bAttributeLists = null;
                    return;
                }

                bAttributeLists = new byte[dwAttributeListsByteCount];
                for (uint idx = 0; idx < dwAttributeListsByteCount; idx++)
                {
                    bAttributeLists[idx] = Marshal.ReadByte(p, (int)idx);
                }
            }
        }

        /// <summary>
        /// BTPROTOCOLLIST2 structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTPROTOCOLLIST2
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwProtocolNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTPROTOCOL2[] BtProtocol;

            /// <summary>
            /// Reads a count of protocol entries, then copies each BTPROTOCOL2 at a stride of its
            /// unmanaged size.
            /// </summary>
            public BTPROTOCOLLIST2(IntPtr p)
            {
                dwProtocolNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTPROTOCOLLIST2), "BtProtocol").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwProtocolNum == 0)
                {
                    BtProtocol = null;
                    return;
                }

                Type obj_type = typeof(BTPROTOCOL2);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtProtocol = new BTPROTOCOL2[dwProtocolNum];
                for (uint idx = 0; idx < dwProtocolNum; idx++)
                {
                    BtProtocol[idx] = (BTPROTOCOL2)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTPROTOCOLLISTALT2 structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BTPROTOCOLLISTALT2
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwProtocolListNum;
            /// <summary>
            /// The inline array holds native pointers, so its element width depends on the process:
            /// 4 bytes in a 32-bit process and 8 in a 64-bit one.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.SysInt)]
            public IntPtr[] pMemProtocolList;

            /// <summary>
            /// Copies count pointer values that follow the count. Only the addresses are copied;
            /// the memory they point to is not read here and stays owned by the native side.
            /// </summary>
            public BTPROTOCOLLISTALT2(IntPtr p)
            {
                dwProtocolListNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTPROTOCOLLISTALT2), "pMemProtocolList").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwProtocolListNum == 0)
                {
                    pMemProtocolList = null;
                    return;
                }

                // IntPtr.Size gives the stride, which matches the pointer width the native list
                // was laid out with in this process.
                int obj_sz = IntPtr.Size;

                pMemProtocolList = new IntPtr[dwProtocolListNum];
                for (uint idx = 0; idx < dwProtocolListNum; idx++)
                {
                    pMemProtocolList[idx] = Marshal.ReadIntPtr(p);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTLANGBASELIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTLANGBASELIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwLangBaseListNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTLANGBASE[] BtLangBase;

            /// <summary>
            /// Reads a count of language-base entries followed by that many BTLANGBASE records. A
            /// zero count leaves the array null.
            /// </summary>
            public BTLANGBASELIST(IntPtr p)
            {
                dwLangBaseListNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTLANGBASELIST), "BtLangBase").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwLangBaseListNum == 0)
                {
                    BtLangBase = null;
                    return;
                }

                Type obj_type = typeof(BTLANGBASE);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtLangBase = new BTLANGBASE[dwLangBaseListNum];
                for (uint idx = 0; idx < dwLangBaseListNum; idx++)
                {
                    BtLangBase[idx] = (BTLANGBASE)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTPROFILEDESCLIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BTPROFILEDESCLIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwProfileDescNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTPROFILEDESC[] BtProfileDesc;

            /// <summary>
            /// Reads a count of profile descriptors followed by that many BTPROFILEDESC records
            /// placed back to back.
            /// </summary>
            public BTPROFILEDESCLIST(IntPtr p)
            {
                dwProfileDescNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTPROFILEDESCLIST), "BtProfileDesc").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwProfileDescNum == 0)
                {
                    BtProfileDesc = null;
                    return;
                }

                Type obj_type = typeof(BTPROFILEDESC);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtProfileDesc = new BTPROFILEDESC[dwProfileDescNum];
                for (uint idx = 0; idx < dwProfileDescNum; idx++)
                {
                    BtProfileDesc[idx] = (BTPROFILEDESC)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTADDPROTOCOLLISTS structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTADDPROTOCOLLISTS
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwProtocolsNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.SysInt)]
            public IntPtr[] pMemAddProtocolDescLists;

            /// <summary>
            /// Like BTPROTOCOLLISTALT2, this copies count raw pointers at a stride of IntPtr.Size
            /// and does not follow them.
            /// </summary>
            public BTADDPROTOCOLLISTS(IntPtr p)
            {
                dwProtocolsNum = (uint)Marshal.ReadInt32(p);

                int i = Marshal.OffsetOf(typeof(BTADDPROTOCOLLISTS), "pMemAddProtocolDescLists").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwProtocolsNum == 0)
                {
                    pMemAddProtocolDescLists = null;
                    return;
                }

                int obj_sz = IntPtr.Size;

                pMemAddProtocolDescLists = new IntPtr[dwProtocolsNum];
                for (uint idx = 0; idx < dwProtocolsNum; idx++)
                {
                    pMemAddProtocolDescLists[idx] = Marshal.ReadIntPtr(p);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTANALYZEDATTRLIST2 structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTANALYZEDATTRLIST2
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTANALYZEDATTR2[] BtAnalyzedAttr;

            /// <summary>
            /// Reads a count of analysed attributes, then copies each BTANALYZEDATTR2 at a stride
            /// of its unmanaged size. A zero count gives a null array.
            /// </summary>
            public BTANALYZEDATTRLIST2(IntPtr p)
            {
                dwNum = (uint)Marshal.ReadInt32(p);

                int i = Marshal.OffsetOf(typeof(BTANALYZEDATTRLIST2), "BtAnalyzedAttr").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwNum == 0)
                {
                    BtAnalyzedAttr = null;
                    return;
                }

                Type obj_type = typeof(BTANALYZEDATTR2);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtAnalyzedAttr = new BTANALYZEDATTR2[dwNum];
                for (uint idx = 0; idx < dwNum; idx++)
                {
                    BtAnalyzedAttr[idx] = (BTANALYZEDATTR2)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTBNEPPARAM structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTBNEPPARAM
        {
            /// <summary>
            /// Unlike the other lists, a version record comes before the count, so the count is not
            /// at offset 0.
            /// </summary>
            public BTVER BtVer;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U2)]
            public ushort[] wSNPT;

            /// <summary>
            /// Reads the version record, then the count at its declared offset, then count 16-bit
            /// values. Example: with Pack = 1, if BTVER takes k bytes, the count sits at k and the
            /// values at k+4, k+6 and onward.
            /// </summary>
            public BTBNEPPARAM(IntPtr p)
            {
                Type obj_type = typeof(BTBNEPPARAM);

                // The version record starts at offset 0, so it is read straight from p before p is
                // moved.
                BtVer = (BTVER)Marshal.PtrToStructure(p, typeof(BTVER));

                int i = Marshal.OffsetOf(obj_type, "dwNum").ToInt32();
                // The count is read at an offset from the unmoved p; p is only moved afterwards,
                // to the start of the value array.
                dwNum = (uint)Marshal.ReadInt32(p, i);

                i = Marshal.OffsetOf(obj_type, "wSNPT").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwNum == 0)
                {
                    wSNPT = null;
                    return;
                }

                wSNPT = new ushort[dwNum];
                for (uint idx = 0; idx < dwNum; idx++)
                {
                    wSNPT[idx] = (ushort)Marshal.ReadInt16(p);
                    // Each value is 2 bytes wide, so p moves by sizeof(short) after every read.
                    p = wclHelpers.IncPtr(p, sizeof(short));
                }
            }
        }

        /// <summary>
        /// BTAUTOCONNECTCOMMINFOLIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTAUTOCONNECTCOMMINFOLIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwCOMMNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTAUTOCONNECTCOMMINFO[] BtCOMMInfo;

            /// <summary>
            /// Reads a count of auto-connect records followed by that many BTAUTOCONNECTCOMMINFO
            /// entries at a stride of their unmanaged size.
            /// </summary>
            public BTAUTOCONNECTCOMMINFOLIST(IntPtr p)
            {
                dwCOMMNum = (uint)Marshal.ReadInt32(p);

                Int32 i = Marshal.OffsetOf(typeof(BTAUTOCONNECTCOMMINFOLIST), "BtCOMMInfo").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwCOMMNum == 0)
                {
                    BtCOMMInfo = null;
                    return;
                }

                Type obj_type = typeof(BTAUTOCONNECTCOMMINFO);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtCOMMInfo = new BTAUTOCONNECTCOMMINFO[dwCOMMNum];
                for (uint idx = 0; idx < dwCOMMNum; idx++)
                {
                    BtCOMMInfo[idx] = (BTAUTOCONNECTCOMMINFO)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// BTCOMMINFOLIST structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct BTCOMMINFOLIST
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwCOMMNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTCOMMINFO[] BtCOMMInfo;

            /// <summary>
            /// Reads a count of COMM records followed by that many BTCOMMINFO entries. A zero count
            /// leaves BtCOMMInfo null.
            /// </summary>
            public BTCOMMINFOLIST(IntPtr p)
            {
                dwCOMMNum = (uint)Marshal.ReadInt32(p);

                int i = Marshal.OffsetOf(typeof(BTCOMMINFOLIST), "BtCOMMInfo").ToInt32();
                p = wclHelpers.IncPtr(p, i);

                if (dwCOMMNum == 0)
                {
                    BtCOMMInfo = null;
                    return;
                }

                Type obj_type = typeof(BTCOMMINFO);
                int obj_sz = Marshal.SizeOf(obj_type);

                BtCOMMInfo = new BTCOMMINFO[dwCOMMNum];
                for (uint idx = 0; idx < dwCOMMNum; idx++)
                {
                    BtCOMMInfo[idx] = (BTCOMMINFO)Marshal.PtrToStructure(p, obj_type);
                    p = wclHelpers.IncPtr(p, obj_sz);
                }
            }
        }

        /// <summary>
        /// Window proc for messages receiving from Toshiba stack.
        /// </summary>
        private class wclToshibaWnd
        {

            /// <summary>
            /// The window procedure that was in place before subclassing. ReleaseHandle puts it
            /// back.
            /// </summary>
            private IntPtr FOldWndproc;
            /// <summary>
            /// Holds the delegate whose function pointer is installed on the window. Without this
            /// reference the garbage collector could free the delegate while the window can still
            /// call it.
            /// </summary>
            private wclUser32.WindowProc FWndProc;
            private IntPtr FWnd;

            /// <summary>
            /// When a handler is attached and returns true, the message counts as handled and zero
            /// is returned. Otherwise the message goes to DefWindowProc, not to the saved previous
            /// procedure.
            /// </summary>
            private IntPtr WndProc(IntPtr hwnd, uint uMsg, IntPtr wParam, IntPtr lParam)
            {
                if (OnMessage != null && OnMessage(uMsg, wParam, lParam))
                {
                    return IntPtr.Zero;
                }

                return wclUser32.DefWindowProc(hwnd, uMsg, wParam, lParam);
            }

            /// <summary>
            /// Subclasses hWnd by swapping in this object's procedure through GWL_WNDPROC. The
            /// delegate is stored in the field before its pointer is taken, so it stays reachable
            /// from then on.
            /// </summary>
            public wclToshibaWnd(IntPtr hWnd)
            {
                FWnd = hWnd;
                FWndProc = WndProc;
                FOldWndproc = wclUser32.SetWindowLong(FWnd, wclUser32.GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(FWndProc));
                // No handler is attached at first, so any message that arrives early goes to
                // DefWindowProc.
                OnMessage = null;
            }

            /// <summary>
            /// Puts the previous procedure back before dropping the delegate reference. In the
            /// reverse order the window could call a delegate that had already been collected.
            /// </summary>
            public void ReleaseHandle()
            {
                wclUser32.SetWindowLong(FWnd, wclUser32.GWL_WNDPROC, FOldWndproc);
                FOldWndproc = IntPtr.Zero;
                FWndProc = null;
                FWnd = IntPtr.Zero;
            }

            /// <summary>
            /// A handler returns true to mark the message as handled. Only one return value
            /// matters, because WndProc invokes the event as a single call.
            /// </summary>
            public event wclToshibaWndProcHandle OnMessage;

        }

        /// <summary>
        /// Provides work with Toshiba Bluetooth radio.
        /// </summary>
        private partial class wclToshibaRadio : soldeTixRadio
        {

            /// <summary>
            /// Module handle and a flag kept with it. Both are held as radio state here.
            /// </summary>
            private IntPtr FDll;
            private bool FHwAvailable;

            /// <summary>
            /// Two message numbers, stored as uint to match the uMsg type that WndProc receives.
            /// </summary>
            private uint FCommonMsg;
            private uint FStatusMsg;
            private int FError;
            /// <summary>
            /// Worker thread and a native event handle kept with it, together with the window
            /// handle and its subclass wrapper.
            /// </summary>
            private Thread FThread;
            private IntPtr FThreadEvent;
            private IntPtr FWnd;
            private wclToshibaWnd FWndClass;

            /// <summary>
            /// Native pointer kept for the device list.
            /// </summary>
            private IntPtr FDevList;

            /// <summary>
            /// Discovery flag and a native status handle kept alongside it.
            /// </summary>
            private bool FDiscovering;
            private IntPtr FDiscoveringStatus;

            /// <summary>
            /// Pairing state: a second thread with its own event handle, a legacy-pairing flag and
            /// a PIN string.
            /// </summary>
            private Thread FPairThread;
            private IntPtr FPairThreadEvent;
            private bool FLegacyPairing;
            private string FPin;

            /// <summary>
            /// SDP query state: an event handle, the UUID searched for, an integer result, the
            /// services found and the remote address held as a long.
            /// </summary>
            private IntPtr FSdpEvent;
            private Guid FSdpUuid;
            private int FSdpResult;
            private soldeTixService[] FSdpServices;
            private long FSdpAddress;

        }

    }

}
