using System;
using System.Threading;

namespace wclCommon
{
    /// <summary>
    /// This is the base class to send the request messages via one of native transports that are located in the wclFramework
    /// or BluetoothFramework. Every transport defines own messaging id (see child classes description) with using the constants.
    /// A message carries its category and id and is reference counted.
    /// </summary>
    public class wclMessage
    {
        private readonly byte FId;
        private readonly byte FCategory;
        private int FRefCounter;

        /// <summary>
        /// System category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_SYSTEM = 0x01;

        /// <summary>
        /// Wifi category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_WIFI = 0x02;

        /// <summary>
        /// Bluetooth category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_BLUETOOTH = 0x03;

        /// <summary>
        /// IrDA category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_IRDA = 0x04;

        /// <summary>
        /// Serial category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_SERIAL = 0x05;

        /// <summary>
        /// USB category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_USB = 0x06;

        /// <summary>
        /// Wii category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_WII = 0x07;

        /// <summary>
        /// Kinect camera category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_KINECT = 0x08;

        /// <summary>
        /// Connection point of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_CONNECTION = 0x09;

        /// <summary>
        /// User-defined category of messages.
        /// </summary>
        public const byte WCL_MSG_CATEGORY_USER = 0xC8;

        /// <summary>
        /// Notifies the device change (arrival or instance removal).
        /// </summary>
        public const byte WCL_MSG_ID_SYS_HARDWARE_CHANGED = 0x01;

        /// <summary>
        /// Notifies suspend state (turn machine into sleep/hibernate) or back from suspend state.
        /// </summary>
        public const byte WCL_MSG_ID_SYS_POWER_STATE_CHANGED = 0x02;

        /// <summary>
        /// Sends a signal to the thread.
        /// </summary>
        /// <see cref="wclCommon.wclSystemThread.Signal"/>
        public const byte WCL_MSG_ID_SYS_THREAD_SIGNAL = 0x03;

        /// <summary>
        /// Synchronizes communication between threads.
        /// </summary>
        public const byte WCL_MSG_ID_SYS_THREAD_SYNCHRONIZE = 0x04;

        /// <summary>
        /// What should be performed in the derived classes to free the resource allocated.
        /// </summary>
        protected virtual void Free()
        {
        }

        /// <summary>
        /// Creates a new instance of the wclMessage class.
        /// </summary>
        public wclMessage(byte Id, byte Category)
        {
            FId = Id;
            FCategory = Category;
            FRefCounter = 1;
        }

        /// <summary>
        /// Increments the number to reference this object. This method is thread-safe
        /// and internally uses the Interlocked.Increment (C#) method.
        /// </summary>
        public void AddRef()
        {
            Interlocked.Increment(ref FRefCounter);
        }

        /// <summary>
        /// Decrements the number to reference this object. This method is thread-safe
        /// and internally uses the Interlocked.Decrement (C#) method.
        /// When the number to references equals zero the Free method is called.
        /// </summary>
        public void Release()
        {
            if (Interlocked.Decrement(ref FRefCounter) == 0)
                Free();
        }

        /// <summary>
        /// The category of the message.
        /// </summary>
        public byte Category { get { return FCategory; } }

        /// <summary>
        /// The id of the message.
        /// </summary>
        public byte Id { get { return FId; } }
    }

    /// <summary>
    /// This is the base system category message.
    /// </summary>
    public class wclSystemCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclSystemCategoryMessage class.
        /// </summary>
        public wclSystemCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_SYSTEM)
        {

        }
    }

    /// <summary>
    /// This is the hardware change message.
    /// </summary>
    /// <see cref="wclSystemCategoryMessage.WCL_MSG_ID_SYS_HARDWARE_CHANGED"/>
    public class wclHardwareChangeMessage : wclSystemCategoryMessage
    {
        private readonly Guid FInterfaceClass;
        private readonly Guid FDeviceClass;
        private readonly String FInstance;
        private readonly bool FInserted;

        /// <summary>
        /// Creates a new instance of the wclHardwareChangeMessage class.
        /// </summary>
        public wclHardwareChangeMessage(Guid InterfaceClass, Guid DeviceClass, String Instance, bool Inserted) :
            base(WCL_MSG_ID_SYS_HARDWARE_CHANGED)
        {
            FInterfaceClass = InterfaceClass;
            FDeviceClass = DeviceClass;
            FInstance = Instance;
            FInserted = Inserted;
        }

        /// <summary>
        /// The interface class.
        /// </summary>
        public Guid InterfaceClass { get { return FInterfaceClass; } }

        /// <summary>
        /// The device class.
        /// </summary>
        public Guid DeviceClass { get { return FDeviceClass; } }

        /// <summary>
        /// The device instance.
        /// </summary>
        public String Instance { get { return FInstance; } }

        /// <summary>
        /// The device presencses.
        /// </summary>
        public bool Inserted { get { return FInserted; } }
    }

    /// <summary>
    /// This is the power state change message.
    /// </summary>
    /// <see cref="wclSystemCategoryMessage.WCL_MSG_ID_SYS_POWER_STATE_CHANGED"/>
    public class wclPowerStateChangeMessage : wclSystemCategoryMessage
    {
        private readonly UInt32 FState;

        /// <summary>
        /// Creates a new instance of the wclPowerStateChangeMessage class.
        /// </summary>
        public wclPowerStateChangeMessage(UInt32 State) :
            base(WCL_MSG_ID_SYS_POWER_STATE_CHANGED)
        {
            FState = State;
        }

        /// <summary>
        /// The state.
        /// </summary>
        public UInt32 State { get { return FState; } }
    }

    /// <summary>
    /// This is the thread signal message.
    /// </summary>
    /// <see cref="wclSystemCategoryMessage.WCL_MSG_ID_SYS_THREAD_SIGNAL"/>
    public class wclThreadSignalMessage : wclSystemCategoryMessage
    {
        private readonly byte FSignal;

        /// <summary>
        /// Creates a new instance of the wclThreadSignalMessage class.
        /// </summary>
        public wclThreadSignalMessage(byte Signal) :
            base(WCL_MSG_ID_SYS_THREAD_SIGNAL)
        {
            FSignal = Signal;
        }

        /// <summary>
        /// The signal value.
        /// </summary>
        public byte Signal { get { return FSignal; } }
    }

    /// <summary>
    /// This is the thread synchronize message.
    /// </summary>
    /// <see cref="wclSystemCategoryMessage.WCL_MSG_ID_SYS_THREAD_SYNCHRONIZE"/>
    /// @see wclSystemSynchronizer.Synchronize(wclSystemThread Thread, wclThreadSynchronizeMessage Msg, UInt32 Timeout)
    public class wclThreadSynchronizeMessage : wclSystemCategoryMessage
    {
        private readonly ManualResetEvent FEvent;        
        private readonly object FParam;

        /// <summary>
        /// Sets the event when the message is freed.
        /// </summary>
        protected override void Free()
        {
            FEvent.Set();

            base.Free();
        }

        /// <summary>
        /// Creates a new instance of the wclThreadSynchronizeMessage class.
        /// </summary>
        public wclThreadSynchronizeMessage(ManualResetEvent Event, object Param) :
            base(WCL_MSG_ID_SYS_THREAD_SYNCHRONIZE)
        {
            if (Event == null)
                throw new wclEInvalidArgument("The event can not be NULL.");

            FEvent = Event;
            FParam = Param;
        }

        /// <summary>
        /// The parameter.
        /// </summary>
        public object Param { get { return FParam; } }
    }

    /// <summary>
    /// This is the wifi category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_WIFI"/>
    public class wclWiFiCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclWiFiCategoryMessage class.
        /// </summary>
        public wclWiFiCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_WIFI)
        {
        }
    }

    /// <summary>
    /// This is the bluetooth category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_BLUETOOTH"/>
    public class soldeTixCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the soldeTixCategoryMessage class.
        /// </summary>
        public soldeTixCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_BLUETOOTH)
        {
        }
    }

    /// <summary>
    /// This is the IRDA category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_IRDA"/>
    public class wclIrDACategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclIrDACategoryMessage class.
        /// </summary>
        public wclIrDACategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_IRDA)
        {
        }
    }

    /// <summary>
    /// This is the serial category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_SERIAL"/>
    public class wclSerialCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclSerialCategoryMessage class.
        /// </summary>
        public wclSerialCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_SERIAL)
        {
        }
    }

    /// <summary>
    /// This is the USB category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_USB"/>
    public class wclUsbCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclUsbCategoryMessage class.
        /// </summary>
        public wclUsbCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_USB)
        {
        }
    }

    /// <summary>
    /// This is the wii category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_WII"/>
    public class wclWiiCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclWiiCategoryMessage class.
        /// </summary>
        public wclWiiCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_WII)
        {
        }
    }

    /// <summary>
    /// This is the kinect category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_KINECT"/>
    public class wclKinectCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclKinectCategoryMessage class.
        /// </summary>
        public wclKinectCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_KINECT)
        {
        }
    }

    /// <summary>
    /// This is the connection category message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_CONNECTION"/>
    public class wclConnectionCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclConnectionCategoryMessage class.
        /// </summary>
        public wclConnectionCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_CONNECTION)
        {
        }
    }

    /// <summary>
    /// This is the user defined message.
    /// </summary>
    /// <see cref="wclCommon.wclMessage.WCL_MSG_CATEGORY_USER"/>
    public class wclUserDefinedCategoryMessage : wclMessage
    {
        /// <summary>
        /// Creates a new instance of the wclUserDefinedCategoryMessage class.
        /// </summary>
        public wclUserDefinedCategoryMessage(byte Id) :
            base(Id, WCL_MSG_CATEGORY_USER)
        {
        }
    }
}
