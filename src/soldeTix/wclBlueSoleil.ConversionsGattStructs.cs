using System;
using System.Runtime.InteropServices;
using System.Threading;
using wclCommon;
using wclCommunication;
using static wclCommon.wclWinAPI;

namespace soldeTix
{
    /// <summary>
    /// This class implements BlueSoleil access.
    /// </summary>
    internal static partial class wclBlueSoleil
    {
        private static int wclDecodeBlueSoleilError(int Error)
        {
            if(Error == 0)
                return 0;

            switch(Error)
            {
                case 0x000006:
                    return 0x050006;
                case 0x0000C0:
                    return 0x050046;
                case 0x0000C1:
                case 0x0000C2:
                case 0x000301:
                    return 0x050036;
                case 0x000302:
                    return 0x050017;
                case 0x000303:
                    return 0x050009;
                case 0x000304:
                case 0x000305:
                    return 0x010000;
                case 0x000306:
                case 0x000307:
                    return 0x010001;
                case 0x000308:
                    return 0x050014;
                case 0x000309:
                    return 0x05002A;
                case 0x00030A:
                    return 0x050030;
                case 0x00030B:
                    return 0x050018;
                case 0x00030C:
                    return 0x050019;
                case 0x00030D:
                    return 0x05001A;
                case 0x00030E:
                    return 0x05001B;
                case 0x00030F:
                    return 0x050028;
                case 0x000402:
                    return 0x050031;
                case 0x000404:
                    return 0x050020;
                case 0x000405:
                case 0x000406:
                    return 0x05002A;
                case 0x000407:
                    return 0x010001;
                case 0x000408:
                    return 0x050020;
                case 0x000409:
                case 0x00040A:
                    return 0x050019;
                case 0x00040B:
                    return 0x050030;
                case 0x00040C:
                case 0x00040D:
                case 0x00040E:
                case 0x00040F:
                    return 0x05002B;
                case 0x000410:
                    return 0x050020;
                case 0x000411:
                    return 0x050014;
                case 0x000418:
                    return 0x05002A;
                case 0x00041A:
                    return 0x050014;
                case 0x000425:
                case 0x000429:
                    return 0x05002A;
                case 0x00042F:
                    return 0x050029;
                case 0x000801:
                    return 0x051000;
                case 0x000802:
                    return 0x051001;
                case 0x000803:
                    return 0x051002;
                case 0x000804:
                    return 0x051003;
                case 0x000805:
                    return 0x051004;
                case 0x000806:
                    return 0x051005;
                case 0x000807:
                    return 0x051006;
                case 0x000808:
                    return 0x051007;
                case 0x000809:
                    return 0x051008;
                case 0x00080A:
                    return 0x051009;
                case 0x00080B:
                    return 0x05100A;
                case 0x00080C:
                    return 0x05100B;
                case 0x00080D:
                    return 0x05100C;
                case 0x00080E:
                    return 0x05101B;
                case 0x00080F:
                    return 0x05100D;
                case 0x000810:
                    return 0x05100E;
                case 0x000811:
                    return 0x05100F;
                case 0x0008E9:
                    return 0x051010;
                case 0x0008EB:
                    return 0x051011;
                case 0x0008EC:
                    return 0x050005;
                case 0x0008ED:
                    return 0x051012;
                case 0x0008EE:
                    return 0x051013;
                case 0x0008FD:
                    return 0x051014;
                case 0x0008FE:
                    return 0x051015;
                case 0x0008FF:
                    return 0x051016;
            }

            return 0x050015;
        }

        private static BtSdkUUIDStru wclUuidToBsUuid(Guid Uuid)
        {
            BtSdkUUIDStru Result = new BtSdkUUIDStru();

            byte[] Buf = Uuid.ToByteArray();
            Result.Data1 = BitConverter.ToUInt32(Buf, 0);
            Result.Data2 = BitConverter.ToUInt16(Buf, 4);
            Result.Data3 = BitConverter.ToUInt16(Buf, 6);
            Result.Data4 = new byte[8];
            Buffer.BlockCopy(Buf, 8, Result.Data4, 0, 8);

            return Result;
        }

        private static Guid wclBsUuidToUuid(BtSdkUUIDStru Uuid)
        {
            return new Guid((int)Uuid.Data1, (short)Uuid.Data2, (short)Uuid.Data3, Uuid.Data4);
        }

        private static bool wclBtBoolToBool(byte Val)
        {
            return Val == 1;
        }

        private static byte wclBoolToBtBool(bool Val)
        {
            if(Val)
                return 1;
            else
                return 0;
        }

        private static wclGattUuid wclGattUuidToUuid(BtsdkGATTUUIDStru Uuid)
        {
            wclGattUuid Result = new wclGattUuid();

            Result.IsShortUuid = wclBtBoolToBool((byte)Uuid.IsShortUuid);
            if(Result.IsShortUuid)
                Result.ShortUuid = Uuid.ShortUuid;
            else
                Result.LongUuid = new Guid(
                    ((uint)Uuid.LongUuid.Data4[7] << 0x18) + ((uint)Uuid.LongUuid.Data4[6] << 0x10) + ((uint)Uuid.LongUuid.Data4[5] << 0x08) + Uuid.LongUuid.Data4[4],
                    (ushort)((Uuid.LongUuid.Data4[3] << 0x08) + Uuid.LongUuid.Data4[2]),
                    (ushort)((Uuid.LongUuid.Data4[1] << 0x08) + Uuid.LongUuid.Data4[0]),
                    (byte)((Uuid.LongUuid.Data3 & 0xFF00) >> 0x08),
                    (byte)(Uuid.LongUuid.Data3 & 0xFF),
                    (byte)((Uuid.LongUuid.Data2 & 0xFF00) >> 0x08),
                    (byte)(Uuid.LongUuid.Data2 & 0xFF),
                    (byte)((Uuid.LongUuid.Data1 & 0xFF000000) >> 0x18),
                    (byte)((Uuid.LongUuid.Data1 & 0xFF0000) >> 0x10),
                    (byte)((Uuid.LongUuid.Data1 & 0xFF00) >> 0x08),
                    (byte)(Uuid.LongUuid.Data1 & 0xFF));

            return Result;
        }

        private static BtsdkGATTUUIDStru wclUuidToGattUuid(wclGattUuid Uuid)
        {
            BtsdkGATTUUIDStru Result = new BtsdkGATTUUIDStru();

            Result.IsShortUuid = wclBoolToBtBool(Uuid.IsShortUuid);
            if(Uuid.IsShortUuid)
                Result.ShortUuid = Uuid.ShortUuid;
            else
            {
                byte[] Buf = Uuid.LongUuid.ToByteArray();
                Result.LongUuid.Data3 = (ushort)((Buf[8] << 8) + Buf[9]);
                Result.LongUuid.Data2 = (ushort)((Buf[10] << 8) + Buf[11]);
                Result.LongUuid.Data1 = (uint)((Buf[12] << 0x18) + (Buf[13] << 0x10) + (Buf[14] << 8) + Buf[15]);
                Result.LongUuid.Data4 = new byte[8];
                Result.LongUuid.Data4[0] = Buf[6];
                Result.LongUuid.Data4[1] = Buf[7];
                Result.LongUuid.Data4[2] = Buf[4];
                Result.LongUuid.Data4[3] = Buf[5];
                Result.LongUuid.Data4[4] = Buf[0];
                Result.LongUuid.Data4[5] = Buf[1];
                Result.LongUuid.Data4[6] = Buf[2];
                Result.LongUuid.Data4[7] = Buf[3];
            }

            return Result;
        }

        private static byte[] wclAddrToBtAddr(long Addr)
        {
            return new byte[]{
                (byte)(Addr & 0xFF),
                (byte)((Addr & 0xFF00) >> 0x8),
                (byte)((Addr & 0xFF0000) >> 0x10),
                (byte)((Addr & 0xFF000000) >> 0x18),
                (byte)((Addr & 0xFF00000000) >> 0x20),
                (byte)((Addr & 0xFF0000000000) >> 0x28)};
        }

        private static long wclBtAddrToAddr(byte[] BtAddr)
        {
            if(BtAddr == null)
                return 0;
            if(BtAddr.Length != 6)
                return 0;

            return BtAddr[0] + BtAddr[1] * 0x100L + BtAddr[2] * 0x10000L + BtAddr[3] * 0x1000000L +
                BtAddr[4] * 0x100000000L + BtAddr[5] * 0x10000000000L;
        }

        private static int wclBlueSoleilWrite(IntPtr ComPort, byte[] Data, out UInt32 Written)
        {
            Written = 0;

            IntPtr WriteEvent = CreateEvent(IntPtr.Zero, true, false, null);
            if(WriteEvent == IntPtr.Zero)
                return 0x05003C;

            int Res = 0;
            OVERLAPPED Overlapped = new OVERLAPPED();
            Overlapped.hEvent = WriteEvent;
            IntPtr OverlappedPtr = wclHelpers.AllocHGlobal(Marshal.SizeOf(Overlapped));
            if(OverlappedPtr == IntPtr.Zero)
                Res = 0x010001;
            else
            {
                Marshal.StructureToPtr(Overlapped, OverlappedPtr, false);
                if(!WriteFile(ComPort, Data, (uint)Data.Length, out Written, OverlappedPtr))
                {
                    if(Marshal.GetLastWin32Error() != 997)
                        Res = 0x05004E;
                    else
                    {
                        if(!GetOverlappedResult(ComPort, OverlappedPtr, out Written, true))
                        {
                            if(Marshal.GetLastWin32Error() != 996)
                                Res = 0x05004E;
                            else
                                WaitForSingleObject(WriteEvent, 0xFFFFFFFF);
                        }
                    }
                }
                Marshal.FreeHGlobal(OverlappedPtr);
            }
            CloseHandle(WriteEvent);

            return Res;
        }

        public static soldeTixRadio Load(soldeTixManager Manager)
        {
            return new wclBlueSoleilRadio(Manager);
        }

        /// <summary>
        /// The structure is used to describe a GATT transaction parameter.
        /// It is used internally for handling GATT communication.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTCharacteristicValueStru
        {
            /// <summary>
            /// Length (in bytes) of the Data.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;
            /// <summary>
            /// Transaction parameter data.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Data;

            public BtsdkGATTCharacteristicValueStru(IntPtr p)
            {
                Type LocType = typeof(BtsdkGATTCharacteristicValueStru);

                DataSize = (uint)Marshal.ReadInt32(p, Marshal.OffsetOf(LocType, "DataSize").ToInt32());

                this.Data = new byte[this.DataSize];

                int Start = Marshal.OffsetOf(LocType, "Data").ToInt32();

                for(UInt32 i = 0; i < this.DataSize; i++)
                    this.Data[i] = Marshal.ReadByte(p, Start + (int)i);
            }
        }

        /// <summary>
        /// The structure is used as descriptor to GATT operations.
        /// It is used internally for handling GATT communication.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTDescriptorValueStru
        {
            /// <summary>
            /// Descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public BTSDK_GATT_DESCRIPTOR_TYPE DescriptorType;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            public BtsdkGATTUUIDStru DescriptorUuid;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
            public byte[] Dummy;
            /// <summary>
            /// Length (in bytes) of the Data;
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;
            /// <summary>
            /// Descriptor operation data.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U1)]
            public byte[] Data;

            public BtsdkGATTDescriptorValueStru(IntPtr p)
            {
                Type LocType = typeof(BtsdkGATTDescriptorValueStru);

                int Start = Marshal.OffsetOf(LocType, "DescriptorType").ToInt32();
                this.DescriptorType = (BTSDK_GATT_DESCRIPTOR_TYPE)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "DescriptorUuid").ToInt32();
                IntPtr P2 = wclHelpers.IncPtr(p, Start);
                this.DescriptorUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(P2, typeof(BtsdkGATTUUIDStru));

                this.Dummy = new byte[56];

                Start = Marshal.OffsetOf(LocType, "DataSize").ToInt32();
                this.DataSize = (uint)Marshal.ReadInt32(p, Start);

                this.Data = new byte[this.DataSize];
                if(this.DataSize > 0)
                {
                    Start = Marshal.OffsetOf(LocType, "Data").ToInt32();

                    for(int i = 0; i < (int)this.DataSize; i++)
                        this.Data[i] = Marshal.ReadByte(p, Start + i);
                }
            }
        }

        /// <summary>
        /// The structure is used as descriptor to GATT operations.
        /// It is used internally for handling GATT communication.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTCharacteristicExtendedProperties
        {
            /// <summary>
            /// Descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public BTSDK_GATT_DESCRIPTOR_TYPE DescriptorType;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            public BtsdkGATTUUIDStru DescriptorUuid;
            /// <summary>
            /// Specifies whether reliable write is enabled.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsReliableWriteEnabled;
            /// <summary>
            /// Specifies whether auxiliaries is writable.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsAuxiliariesWritable;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] Dummy;
            /// <summary>
            /// Length (in bytes) of the Data;
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Data;

            public BtsdkGATTCharacteristicExtendedProperties(IntPtr p)
            {
                Type LocType = typeof(BtsdkGATTCharacteristicExtendedProperties);

                int Start = Marshal.OffsetOf(LocType, "DescriptorType").ToInt32();
                this.DescriptorType = (BTSDK_GATT_DESCRIPTOR_TYPE)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "DescriptorUuid").ToInt32();
                IntPtr P2 = wclHelpers.IncPtr(p, Start);
                this.DescriptorUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(P2, typeof(BtsdkGATTUUIDStru));

                Start = Marshal.OffsetOf(LocType, "IsReliableWriteEnabled").ToInt32();
                this.IsReliableWriteEnabled = Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "IsAuxiliariesWritable").ToInt32();
                this.IsAuxiliariesWritable = Marshal.ReadInt32(p, Start);

                this.Dummy = new byte[48];

                Start = Marshal.OffsetOf(LocType, "DataSize").ToInt32();
                this.DataSize = (uint)Marshal.ReadInt32(p, Start);

                this.Data = new byte[this.DataSize];
                if(this.DataSize > 0)
                {
                    Start = Marshal.OffsetOf(LocType, "Data").ToInt32();

                    for(int i = 0; i < (int)this.DataSize; i++)
                        this.Data[i] = Marshal.ReadByte(p, Start + i);
                }
            }
        }

        /// <summary>
        /// The structure is used as descriptor to GATT operations.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTClientCharacteristicConfiguration
        {
            /// <summary>
            /// Descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public BTSDK_GATT_DESCRIPTOR_TYPE DescriptorType;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            public BtsdkGATTUUIDStru DescriptorUuid;
            /// <summary>
            /// Specifies whether the client wants to subscribe notification.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsSubscribeToNotification;
            /// <summary>
            /// Specifies whether the client wants to subscribe indication.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsSubscribeToIndication;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] Dummy;
            /// <summary>
            /// Length (in bytes) of the Data;
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Data;

            public BtsdkGATTClientCharacteristicConfiguration(IntPtr p)
            {
                Type LocType = typeof(BtsdkGATTClientCharacteristicConfiguration);

                int Start = Marshal.OffsetOf(LocType, "DescriptorType").ToInt32();
                this.DescriptorType = (BTSDK_GATT_DESCRIPTOR_TYPE)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "DescriptorUuid").ToInt32();
                IntPtr P2 = wclHelpers.IncPtr(p, Start);
                this.DescriptorUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(P2, typeof(BtsdkGATTUUIDStru));

                Start = Marshal.OffsetOf(LocType, "IsSubscribeToNotification").ToInt32();
                this.IsSubscribeToNotification = Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "IsSubscribeToIndication").ToInt32();
                this.IsSubscribeToIndication = Marshal.ReadInt32(p, Start);

                this.Dummy = new byte[48];

                Start = Marshal.OffsetOf(LocType, "DataSize").ToInt32();
                this.DataSize = (uint)Marshal.ReadInt32(p, Start);

                this.Data = new byte[this.DataSize];
                if(this.DataSize > 0)
                {
                    Start = Marshal.OffsetOf(LocType, "Data").ToInt32();

                    for(int i = 0; i < (int)this.DataSize; i++)
                        this.Data[i] = Marshal.ReadByte(p, Start + i);
                }
            }
        }

        /// <summary>
        /// The structure is used as descriptor to GATT operations.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTServerCharacteristicConfiguratio
        {
            /// <summary>
            /// Descriptor type
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public BTSDK_GATT_DESCRIPTOR_TYPE DescriptorType;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            public BtsdkGATTUUIDStru DescriptorUuid;
            /// <summary>
            /// Specifies whether Server config allow broadcast.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsBroadcast;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 52)]
            public byte[] Dummy;
            /// <summary>
            /// Length (in bytes) of the Data;
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Data;

            public BtsdkGATTServerCharacteristicConfiguratio(IntPtr p)
            {
                Type LocType = typeof(BtsdkGATTServerCharacteristicConfiguratio);

                int Start = Marshal.OffsetOf(LocType, "DescriptorType").ToInt32();
                this.DescriptorType = (BTSDK_GATT_DESCRIPTOR_TYPE)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "DescriptorUuid").ToInt32();
                IntPtr P2 = wclHelpers.IncPtr(p, Start);
                this.DescriptorUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(P2, typeof(BtsdkGATTUUIDStru));

                Start = Marshal.OffsetOf(LocType, "IsBroadcast").ToInt32();
                this.IsBroadcast = Marshal.ReadInt32(p, Start);

                this.Dummy = new byte[52];

                Start = Marshal.OffsetOf(LocType, "DataSize").ToInt32();
                this.DataSize = (uint)Marshal.ReadInt32(p, Start);

                this.Data = new byte[this.DataSize];
                if(this.DataSize > 0)
                {
                    Start = Marshal.OffsetOf(LocType, "Data").ToInt32();

                    for(int i = 0; i < (int)this.DataSize; i++)
                        this.Data[i] = Marshal.ReadByte(p, Start + i);
                }
            }
        }

        /// <summary>
        /// The structure is used as descriptor to GATT operations.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTCharacteristicFormat
        {
            /// <summary>
            /// Descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public BTSDK_GATT_DESCRIPTOR_TYPE DescriptorType;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            public BtsdkGATTUUIDStru DescriptorUuid;
            /// <summary>
            /// Identifies format of the characteristic's value.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte Format;
            /// <summary>
            /// Exponent field to determine how the value of the characteristic's value is further formatted.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte Exponent;
            /// <summary>
            /// UUID from SIG Defined units table that identifies the measurement units for this characteristic's value.
            /// </summary>
            public BtsdkGATTUUIDStru Unit_;
            /// <summary>
            /// Name space of the description.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte NameSpace;
            /// <summary>
            /// FSIG defined value that further identifies the purpose of the characteristic's value.
            /// </summary>
            public BtsdkGATTUUIDStru Description;
            /// <summary>
            /// Length (in bytes) of the Data;
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;
            /// <summary>
            /// This member has no meaning for this descriptor type.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Data;

            public BtsdkGATTCharacteristicFormat(IntPtr p)
            {
                Type LocType = typeof(BtsdkGATTCharacteristicFormat);

                int Start = Marshal.OffsetOf(LocType, "DescriptorType").ToInt32();
                this.DescriptorType = (BTSDK_GATT_DESCRIPTOR_TYPE)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "DescriptorUuid").ToInt32();
                IntPtr P2 = wclHelpers.IncPtr(p, Start);
                this.DescriptorUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(P2, typeof(BtsdkGATTUUIDStru));

                Start = Marshal.OffsetOf(LocType, "Format").ToInt32();
                this.Format = Marshal.ReadByte(p, Start);

                Start = Marshal.OffsetOf(LocType, "Exponent").ToInt32();
                this.Exponent = Marshal.ReadByte(p, Start);

                Start = Marshal.OffsetOf(LocType, "Unit_").ToInt32();
                this.Unit_ = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(wclHelpers.IncPtr(p, Start), typeof(BtsdkGATTUUIDStru));

                Start = Marshal.OffsetOf(LocType, "NameSpace").ToInt32();
                this.NameSpace = Marshal.ReadByte(p, Start);

                Start = Marshal.OffsetOf(LocType, "Description").ToInt32();
                this.Description = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(wclHelpers.IncPtr(p, Start),
                    typeof(BtsdkGATTUUIDStru));

                Start = Marshal.OffsetOf(LocType, "DataSize").ToInt32();
                this.DataSize = (uint)Marshal.ReadInt32(p, Start);

                this.Data = new byte[this.DataSize];
                if(this.DataSize > 0)
                {
                    Start = Marshal.OffsetOf(LocType, "Data").ToInt32();

                    for(int i = 0; i < (int)this.DataSize; i++)
                        this.Data[i] = Marshal.ReadByte(p, Start + i);
                }
            }
        }

        /// <summary>
        /// The structure is used as descriptor to GATT operations.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTCharacteristicWriteRequestStru
        {
            /// <summary>
            /// Defines what kind of operation is carried out.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public BTSDK_GATT_WRITE_TYPE TypeWrite;
            /// <summary>
            /// The device to be used for writing operation.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 hDevice;
            /// <summary>
            /// Identifies the characteristic. Can be 16 or 128 bit UUID.
            /// </summary>
            public BtsdkGATTUUIDStru CharacteristicUuid;
            /// <summary>
            /// Identifies the service. This value is obtained during service discovery.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ServiceHandle;
            /// <summary>
            /// Identifies the value of the characteristic. This value is obtained during characteristic discovery.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ValueHandle;
            /// <summary>
            /// Offset (in bytes) at which the device to be writen.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Offset;
            /// <summary>
            /// Length (in bytes) of the Data.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;
            /// <summary>
            /// Actual data to be written.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Data;

            public BtsdkGATTCharacteristicWriteRequestStru(IntPtr p)
            {
                Type LocType = typeof(BtsdkGATTCharacteristicWriteRequestStru);

                int Start = Marshal.OffsetOf(LocType, "TypeWrite").ToInt32();
                this.TypeWrite = (BTSDK_GATT_WRITE_TYPE)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "hDevice").ToInt32();
                this.hDevice = (uint)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "CharacteristicUuid").ToInt32();
                IntPtr P2 = wclHelpers.IncPtr(p, Start);
                this.CharacteristicUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(P2, typeof(BtsdkGATTUUIDStru));

                Start = Marshal.OffsetOf(LocType, "ServiceHandle").ToInt32();
                this.ServiceHandle = (UInt16)Marshal.ReadInt16(p, Start);

                Start = Marshal.OffsetOf(LocType, "ValueHandle").ToInt32();
                this.ValueHandle = (UInt16)Marshal.ReadInt16(p, Start);

                Start = Marshal.OffsetOf(LocType, "Offset").ToInt32();
                this.Offset = (uint)Marshal.ReadInt32(p, Start);

                Start = Marshal.OffsetOf(LocType, "DataSize").ToInt32();
                this.DataSize = (uint)Marshal.ReadInt32(p, Start);

                this.Data = new byte[this.DataSize];
                if(this.DataSize > 0)
                {
                    Start = Marshal.OffsetOf(LocType, "Data").ToInt32();

                    for(int i = 0; i < (int)this.DataSize; i++)
                        this.Data[i] = Marshal.ReadByte(p, Start + i);
                }
            }
        }

        /// <summary>
        /// The structure is used as descriptor to GATT operations.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private partial struct BtsdkGATTDescriptorWriteRequestStru
        {
            /// <summary>
            /// Defines what kind of operation is carried out.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public BTSDK_GATT_WRITE_TYPE TypeWrite;

            /// <summary>
            ///  The device to be used for writing operation.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 hDevice;

            /// <summary>
            /// Identifies the characteristic. Can be 16 or 128 bit UUID.
            /// </summary>
            public BtsdkGATTUUIDStru CharacteristicUuid;

            /// <summary>
            /// Identifies the service. This value is obtained during service discovery.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ServiceHandle;

            /// <summary>
            /// Identifies the value of the characteristic. This value is obtained during characteristic discovery.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ValueHandle;

            /// <summary>
            /// Handle to the descriptor.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 DescriptorHandle;

            /// <summary>
            /// UUID of the descriptor.
            /// </summary>
            public BtsdkGATTUUIDStru DescriptorUuid;

            /// <summary>
            /// Offset (in bytes) at which the device to be writen.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Offset;

            /// <summary>
            /// Length (in bytes) of the data to write. If length is zero, no data is sent and Data is ignored.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 DataSize;

            /// <summary>
            /// Actual data to be written.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Data;
        }
    }
}
