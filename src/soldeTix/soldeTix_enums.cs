/*
 * Declares the value sets that the soldeTix Bluetooth types use: LE advertising, pairing and
 * connection options, GATT descriptor, format and property codes, and Wii Remote extension and IR
 * settings. Enums without explicit values number their members from zero in declaration order, so
 * moving a member changes the number it maps to. The byte- and ushort-backed enums fix each value
 * instead, so they can be cast to and from raw fields.
 */
using System;

namespace soldeTix
{
    public enum soldeTixIoCapability { iocapDisplayOnly, iocapDisplayYesNo, iocapKeyboardOnly, iocapNoInputNoOutput, iocapDisplayKeyboard, iocapNotDefined }
    public enum soldeTixLeAdvertisementType { atConnectableUndirected, atConnectableDirected, atScannableUndirected, atNonConnectableUndirected, atScanResponse, atExtended, atUnknown }
    /// <summary>
    /// Each member is one bit of a byte, so values combine: afGeneralDiscoverableMode |
    /// afClassicNotSupported is 2 + 4 = 6, and afNone (0) means no bit is set.
    /// </summary>
    [Flags]
    public enum soldeTixLeAdvertisementFlag : byte { afNone = 0, afLimitedDiscoverableMode = 1, afGeneralDiscoverableMode = 2, afClassicNotSupported = 4, afDualModeControllerCapable = 8, afDualModeHostCapable = 16 }
    /// <summary>
    /// No member is zero, so default(soldeTixLeExtendedFrameFlag) and a frame with no bits set hold
    /// 0 with no named value; test bits with AND rather than equality.
    /// </summary>
    [Flags]
    public enum soldeTixLeExtendedFrameFlag : byte { efAnonymous = 1, efConnectable = 2, efDirected = 4, efScannable = 8, efScanResponse = 16 }
    public enum soldeTixLeAdvertisingPduType { ptAdvInd, ptAdvDirectInd, ptAdvNonConnInd, ptScanReq, ptAuxScanReq, ptScanRsp, ptConnectInd, ptAuxConnectReq, ptAdvScanInd, ptAdvExtInd, ptAuxAdvInd, ptAuxScanRsp, ptAuxSyncInd, ptAuxChainInd, ptAuxConnectRsp }
    public enum soldeTixLeConnectionParametersType { ppBalanced, ppPowerOptimized, ppThroughputOptimized }
    public enum soldeTixLeProtectionLevel { pplDefault, pplNone, pplEncryption, pplEncryptionAndAuthentication }
    public enum soldeTixMitmProtection { mitmProtectionNotRequired, mitmProtectionRequired, mitmProtectionNotRequiredBonding, mitmProtectionRequiredBonding, mitmProtectionNotRequiredGeneralBonding, mitmProtectionRequiredGeneralBonding, mitmProtectionNotDefined }
    public enum soldeTixPairingMethod { pmAuto, pmClassic, pmLe }
    public enum soldeTixLeScanningMode { smActive, smPassive }
    public enum wclGattDescriptorType { dtCharacteristicExtendedProperties, dtCharacteristicUserDescription, dtClientCharacteristicConfiguration, dtServerCharacteristicConfiguration, dtCharacteristicFormat, dtCharacteristicAggregateFormat, dtCustomDescriptor }
    /// <summary>
    /// Not marked [Flags], so the three members are plain sequential values 0, 1 and 2, and OR-ing
    /// two of them gives 3, which has no name.
    /// </summary>
    public enum wclGattOperationFlag { goNone, goReadFromDevice, goReadFromCache }
    /// <summary>
    /// Codes run without gaps from 0x00 to 0x1B. Because the enum is byte-backed, a raw byte casts
    /// directly; a byte above 0x1B still casts but matches no member.
    /// </summary>
    public enum wclGattPresentationFormat : byte
    {
        fmtRfu = 0x00,
        fmtBoolean = 0x01,
        fmt2Bit = 0x02,
        fmtNibble = 0x03,
        fmtUInt8 = 0x04,
        fmtUInt12 = 0x05,
        fmtUInt16 = 0x06,
        fmtUInt24 = 0x07,
        fmtUInt32 = 0x08,
        fmtUInt48 = 0x09,
        fmtUInt64 = 0x0A,
        fmtUInt128 = 0x0B,
        fmtSInt8 = 0x0C,
        fmtSInt12 = 0x0D,
        fmtSInt16 = 0x0E,
        fmtSInt24 = 0x0F,
        fmtSInt32 = 0x10,
        fmtSInt48 = 0x11,
        fmtSInt64 = 0x12,
        fmtSInt128 = 0x13,
        fmtFloat32 = 0x14,
        fmtFloat64 = 0x15,
        fmtSFloat = 0x16,
        fmtFloat = 0x17,
        fmtDUint16 = 0x18,
        fmtUtf8S = 0x19,
        fmtUtf16S = 0x1A,
        fmtStruct = 0x1B
    }
    public enum wclGattProtectionLevel { plNone, plAuthentication, plEncryption, plEncryptionAndAuthentication }
    /// <summary>
    /// Ten single-bit flags in a ushort, bits 0 through 9, combined with OR: cpReadable |
    /// cpNotifiable is 0x0020 | 0x0010 = 0x0030.
    /// </summary>
    [Flags]
    public enum wclGattLocalCharacteristicProperty : ushort
    {
        cpNone = 0x0000,
        cpAuthenticatedSignedWritable = 0x0001,
        cpBroadcastable = 0x0002,
        cpExtendedProperties = 0x0004,
        cpIndicatable = 0x0008,
        cpNotifiable = 0x0010,
        cpReadable = 0x0020,
        cpReliableWritable = 0x0040,
        cpWritableAuxiliaries = 0x0080,
        cpWritable = 0x0100,
        cpWritableWithoutResponse = 0x0200
    }
    public enum wclWiiRemoteExtension { wiiNoExtension, wiiNunchuk, wiiClassicController, wiiGuitar, wiiDrums, wiiBalanceBoard }
    public enum wclWiiRemoteGuitarType { wiiGuitarHero3, wiiGuitarHeroWorldTour }
    public enum wclWiiRemoteIrMode { wiiIrOff, wiiIrBasicMode, wiiIrExtendedMode, wiiIrFullMode }
    /// <summary>
    /// The seven levels map to 0 through 6, with wiiIrLevelOff at 0 and wiiIrLevelMax at 6.
    /// </summary>
    public enum wclWiiRemoteIrSensitivity { wiiIrLevelOff, wiiIrLevel1, wiiIrLevel2, wiiIrLevel3, wiiIrLevel4, wiiIrLevel5, wiiIrLevelMax }
}
