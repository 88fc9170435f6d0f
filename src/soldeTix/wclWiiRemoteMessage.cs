/*
 * Defines the messages for Wii Remote state changes, each a wclCommon.wclWiiCategoryMessage tagged
 * with one of ten ids. Every concrete subclass fixes its id in its constructor and stores the
 * changed state it was given, exposed through get-only properties. The status message carries two
 * values and every other subclass carries one. The id tells which subclass, and so which payload,
 * a message holds.
 */
namespace soldeTix
{
    internal class wclWiiRemoteMessage : wclCommon.wclWiiCategoryMessage
    {
        /// <summary>
        /// Ids are offsets from this base: buttons gets 0 + 1 = 1 and extension state gets 0 + 10 =
        /// 10. No message here uses id 0 itself, and changing the base shifts all ten ids together.
        /// </summary>
        public const byte WCL_MSG_ID_WII_BASE = 0;

        public const byte WCL_MSG_ID_WII_BUTTONS_CHANGED = (WCL_MSG_ID_WII_BASE + 1);
        public const byte WCL_MSG_ID_WII_ACCEL_CHANGED = (WCL_MSG_ID_WII_BASE + 2);
        public const byte WCL_MSG_ID_WII_IR_CHANGED = (WCL_MSG_ID_WII_BASE + 3);
        public const byte WCL_MSG_ID_WII_NUNCHUK_CHANGED = (WCL_MSG_ID_WII_BASE + 4);
        public const byte WCL_MSG_ID_WII_CLASSIC_CONTROLLER_CHANGED = (WCL_MSG_ID_WII_BASE + 5);
        public const byte WCL_MSG_ID_WII_GUITAR_CHANGED = (WCL_MSG_ID_WII_BASE + 6);
        public const byte WCL_MSG_ID_WII_DRUMS_CHANGED = (WCL_MSG_ID_WII_BASE + 7);
        public const byte WCL_MSG_ID_WII_BALANCE_BOARD_CHANGED = (WCL_MSG_ID_WII_BASE + 8);
        public const byte WCL_MSG_ID_WII_STATUS_CHANGED = (WCL_MSG_ID_WII_BASE + 9);
        public const byte WCL_MSG_ID_WII_EXTENSION_STATE_CHANGED = (WCL_MSG_ID_WII_BASE + 10);

        /// <summary>
        /// The class is not abstract and its constructor is public, so it can also be built
        /// directly with any id.
        /// </summary>
        public wclWiiRemoteMessage(byte Id)
            : base(Id)
        {
        }
    }

    internal class wclWiiRemoteButtonsChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteButtons FButtons;

        /// <summary>
        /// Uses id 1, and stores the button state as passed.
        /// </summary>
        public wclWiiRemoteButtonsChangedMessage(wclWiiRemoteButtons Buttons)
            : base(WCL_MSG_ID_WII_BUTTONS_CHANGED)
        {
            FButtons = Buttons;
        }

        public wclWiiRemoteButtons Buttons
        {
            get
            {
                return FButtons;
            }
        }
    }

    internal class wclWiiRemoteAccelChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteAccel FAccel;

        /// <summary>
        /// Uses id 2, and stores the accelerometer value as passed.
        /// </summary>
        public wclWiiRemoteAccelChangedMessage(wclWiiRemoteAccel Accel)
            : base(WCL_MSG_ID_WII_ACCEL_CHANGED)
        {
            FAccel = Accel;
        }

        public wclWiiRemoteAccel Accel
        {
            get
            {
                return FAccel;
            }
        }
    }

    internal class wclWiiRemoteIrChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteIrSensors FIr;

        /// <summary>
        /// Uses id 3, and stores the IR sensor data as passed.
        /// </summary>
        public wclWiiRemoteIrChangedMessage(wclWiiRemoteIrSensors Ir)
            : base(WCL_MSG_ID_WII_IR_CHANGED)
        {
            FIr = Ir;
        }

        public wclWiiRemoteIrSensors Ir
        {
            get
            {
                return FIr;
            }
        }
    }

    internal class wclWiiRemoteNunchukChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteNunchuk FNunchuk;

        /// <summary>
        /// Uses id 4, for nunchuk state.
        /// </summary>
        public wclWiiRemoteNunchukChangedMessage(wclWiiRemoteNunchuk Nunchuk)
            : base(WCL_MSG_ID_WII_NUNCHUK_CHANGED)
        {
            FNunchuk = Nunchuk;
        }

        public wclWiiRemoteNunchuk Nunchuk
        {
            get
            {
                return FNunchuk;
            }
        }
    }

    internal class wclWiiRemoteClassicControllerChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteClassicController FController;

        /// <summary>
        /// Uses id 5, for classic controller state.
        /// </summary>
        public wclWiiRemoteClassicControllerChangedMessage(wclWiiRemoteClassicController Controller)
            : base(WCL_MSG_ID_WII_CLASSIC_CONTROLLER_CHANGED)
        {
            FController = Controller;
        }

        public wclWiiRemoteClassicController Controller
        {
            get
            {
                return FController;
            }
        }
    }

    internal class wclWiiRemoteGuitarChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteGuitar FGuitar;

        /// <summary>
        /// Uses id 6, for guitar state.
        /// </summary>
        public wclWiiRemoteGuitarChangedMessage(wclWiiRemoteGuitar Guitar)
            : base(WCL_MSG_ID_WII_GUITAR_CHANGED)
        {
            FGuitar = Guitar;
        }

        public wclWiiRemoteGuitar Guitar
        {
            get
            {
                return FGuitar;
            }
        }
    }

    internal class wclWiiRemoteDrumsChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteDrums FDrums;

        /// <summary>
        /// Uses id 7, for drums state.
        /// </summary>
        public wclWiiRemoteDrumsChangedMessage(wclWiiRemoteDrums Drums)
            : base(WCL_MSG_ID_WII_DRUMS_CHANGED)
        {
            FDrums = Drums;
        }

        public wclWiiRemoteDrums Drums
        {
            get
            {
                return FDrums;
            }
        }
    }

    internal class wclWiiRemoteBalanceBoardChangedMessage : wclWiiRemoteMessage
    {
        private readonly wclWiiRemoteBalanceBoard FBoard;

        /// <summary>
        /// Uses id 8, for balance board state.
        /// </summary>
        public wclWiiRemoteBalanceBoardChangedMessage(wclWiiRemoteBalanceBoard Board)
            : base(WCL_MSG_ID_WII_BALANCE_BOARD_CHANGED)
        {
            FBoard = Board;
        }

        public wclWiiRemoteBalanceBoard Board
        {
            get
            {
                return FBoard;
            }
        }
    }

    internal class wclWiiRemoteStatusChangedMessage : wclWiiRemoteMessage
    {
        private readonly double FBatt;
        private readonly wclWiiRemoteLeds FLeds;

        /// <summary>
        /// Uses id 9, and carries both values in one message, so a reader gets them together. The
        /// battery level is a double kept exactly as passed, with no range enforced.
        /// </summary>
        public wclWiiRemoteStatusChangedMessage(double Batt, wclWiiRemoteLeds Leds)
            : base(WCL_MSG_ID_WII_STATUS_CHANGED)
        {
            FBatt = Batt;
            FLeds = Leds;
        }

        public double Batt
        {
            get
            {
                return FBatt;
            }
        }

        public wclWiiRemoteLeds Leds
        {
            get
            {
                return FLeds;
            }
        }
    }

    internal class wclWiiRemoteExtensionStateChangedMessage : wclWiiRemoteMessage
    {
        private readonly bool FAttached;

        /// <summary>
        /// Uses id 10. Only an attached-or-not flag is carried; which extension is attached is not
        /// part of this message.
        /// </summary>
        public wclWiiRemoteExtensionStateChangedMessage(bool Attached)
            : base(WCL_MSG_ID_WII_EXTENSION_STATE_CHANGED)
        {
            FAttached = Attached;
        }

        public bool Attached
        {
            get
            {
                return FAttached;
            }
        }
    }

}
