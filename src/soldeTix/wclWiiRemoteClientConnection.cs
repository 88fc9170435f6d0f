/*
 * Groups the byte report identifiers, 32-bit register addresses, mode bytes and 48-bit extension
 * identifiers that the partial connection class shares as private constants.
 */
namespace soldeTix;

public abstract partial class wclWiiRemoteClientConnection
{
    /// <summary>
    /// Input report identifiers are one byte each: the 0x2x values cover status, read replies and
    /// output acknowledgements, and the 0x3x values name data layouts by their contents.
    /// </summary>
    private const byte WCL_WII_REMOTE_INPUT_REPORT_STATUS				= 0x20;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_READ_DATA			= 0x21;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_OUTPUT_ACK			= 0x22;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_BUTTONS				= 0x30;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL			= 0x31;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR		= 0x33;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_EXTENSION		= 0x34;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_EXTENSION	= 0x35;
    private const byte WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR_EXTENSION	= 0x37;

    /// <summary>
    /// Output identifiers run from 0x11 to 0x1A, below every input identifier, so the one byte
    /// alone tells the two sets apart.
    /// </summary>
    private const byte WCL_WII_REMOTE_OUTPUT_REPORT_LEDS			= 0x11;
    private const byte WCL_WII_REMOTE_OUTPUT_REPORT_TYPE			= 0x12;
    private const byte WCL_WII_REMOTE_OUTPUT_REPORT_IR				= 0x13;
    private const byte WCL_WII_REMOTE_OUTPUT_REPORT_STATUS			= 0x15;
    private const byte WCL_WII_REMOTE_OUTPUT_REPORT_WRITE_MEMORY		= 0x16;
    private const byte WCL_WII_REMOTE_OUTPUT_REPORT_READ_MEMORY			= 0x17;
    private const byte WCL_WII_REMOTE_OUTPUT_REPORT_IR2				= 0x1A;

    /// <summary>
    /// The IR registers share the 0x04B000 prefix, so IR_MODE lies 3 bytes past REGISTER_IR and
    /// SENSITIVITY_2 lies 0x1A bytes past SENSITIVITY_1.
    /// </summary>
    private const uint WCL_WII_REMOTE_REGISTER_IR				= 0x04B00030;
    private const uint WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_1		= 0x04B00000;
    private const uint WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_2		= 0x04B0001A;
    private const uint WCL_WII_REMOTE_REGISTER_IR_MODE			= 0x04B00033;
    private const uint WCL_WII_REMOTE_REGISTER_EXTENSION_INIT_1		= 0x04A400F0;
    private const uint WCL_WII_REMOTE_REGISTER_EXTENSION_INIT_2		= 0x04A400FB;
    private const uint WCL_WII_REMOTE_REGISTER_EXTENSION_TYPE		= 0x04A400FA;
    private const uint WCL_WII_REMOTE_REGISTER_EXTENSION_CALIBRATION	= 0x04A40020;

    /// <summary>
    /// Multiplying kilograms by this factor gives pounds, so 10 kg becomes 22.0462262.
    /// </summary>
    private const double WCL_WII_REMOTE_KG2LB				= 2.20462262;

    private const byte WCL_WII_REMOTE_BSL				= (byte)0x2B;
    private const byte WCL_WII_REMOTE_BSW				= (byte)0x18;
    private const byte WCL_WII_REMOTE_IR_MODE_OFF				= 0x00;
    private const byte WCL_WII_REMOTE_IR_MODE_BASIC			= 0x01;
    private const byte WCL_WII_REMOTE_IR_MODE_EXTENDED			= 0x03;
    private const byte WCL_WII_REMOTE_IR_MODE_FULL			= 0x05;

    /// <summary>
    /// A ulong is needed because DRUMS takes six bytes, which is GUITAR with 0x01 added as a top
    /// byte, and PARTIALLY_INSERTED sets all 48 low bits.
    /// </summary>
    private const ulong WCL_WII_REMOTE_EXTENSION_NONE				= 0x0000000000;
    private const ulong WCL_WII_REMOTE_EXTENSION_NUNCHUK				= 0x00A4200000;
    private const ulong WCL_WII_REMOTE_EXTENSION_CLASSIC_CONTROLLER		= 0x00A4200101;
    private const ulong WCL_WII_REMOTE_EXTENSION_GUITAR				= 0x00A4200103;
    private const ulong WCL_WII_REMOTE_EXTENSION_DRUMS				= 0x0100A4200103;
    private const ulong WCL_WII_REMOTE_EXTENSION_BALANCE_BOARD		= 0x00A4200402;
    private const ulong WCL_WII_REMOTE_EXTENSION_PARTIALLY_INSERTED		= 0xFFFFFFFFFFFF;

    private const byte WCL_WII_REMOTE_RUMBLE_OFF				= 0x00;
    private const byte WCL_WII_REMOTE_RUMBLE_ON				= 0x01;
}
