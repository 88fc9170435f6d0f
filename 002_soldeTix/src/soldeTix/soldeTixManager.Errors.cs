using System;

using wclCommon;

namespace soldeTix
{
  // Error codes the backends and components return as soldeTixManager.WCL_E_*.
  // Where a backend returns one of them as a literal, the value is that literal.
  public partial class soldeTixManager
  {
    public const Int32 WCL_E_SUCCESS = wclErrors.WCL_E_SUCCESS;
    public const Int32 WCL_E_INVALID_ARGUMENT = wclErrors.WCL_E_INVALID_ARGUMENT;

    public const Int32 WCL_E_CANNOT_CREATE_THREAD = 0x00010010;
    public const Int32 WCL_E_CANNOT_CREATE_EVENT = 0x00010011;
    public const Int32 WCL_E_CUSTOM_CONNECTION_UNKNOWN = 0x00030010;

    public const Int32 WCL_E_BLUETOOTH_RADIO_LIBRARY_NOT_LOADED = 0x00050006;
    public const Int32 WCL_E_BLUETOOTH_RADIO_FUNCTIONS_NOT_LOADED = 0x00050007;
    public const Int32 WCL_E_BLUETOOTH_RADIO_STACK_NOT_INSTALLED = 0x00050008;
    public const Int32 WCL_E_BLUETOOTH_RADIO_CANNOT_CREATE_EVENT = 0x00050052;
    public const Int32 WCL_E_BLUETOOTH_RADIO_CANNOT_START_THREAD = 0x00050069;
    public const Int32 WCL_E_BLUETOOTH_UNSUPPORTED = 0x00050070;
    public const Int32 WCL_E_BLUETOOTH_DISCOVERING = 0x00050071;
    public const Int32 WCL_E_BLUETOOTH_NOT_DISCOVERING = 0x00050072;
    public const Int32 WCL_E_BLUETOOTH_DISCOVERING_TERMINATED = 0x00050073;
    public const Int32 WCL_E_BLUETOOTH_DEVICE_NOT_FOUND = 0x00050074;
    public const Int32 WCL_E_BLUETOOTH_DEVICE_NOT_PAIRED = 0x00050075;
    public const Int32 WCL_E_BLUETOOTH_DEVICE_NOT_CONNECTED = 0x00050076;
    public const Int32 WCL_E_BLUETOOTH_NOT_AUTHENTICATED = 0x00050077;
    public const Int32 WCL_E_GATT_FUNCTION_FAILED = 0x00051040;
  }
}

namespace wclCommon
{
  // The manager's own codes that it returns through wclErrors.
  public static partial class wclErrors
  {
    public const Int32 WCL_E_INVALID_PARAMETER = WCL_E_INVALID_ARGUMENT;
    public const Int32 WCL_E_BLUETOOTH_MANAGER_NOT_OPENED = 0x00050001;
    public const Int32 WCL_E_BLUETOOTH_MANAGER_ALREADY_OPENED = 0x00050002;
    public const Int32 WCL_E_FAILED_CREATE_SYNCHRONIZATION_OBJECT = 0x00050004;
    public const Int32 WCL_E_BLUETOOTH_API_NOT_INITIALIZED = 0x00050009;
    public const Int32 WCL_E_BLUETOOTH_RADIO_NOT_FOUND = 0x0005000A;
  }
}
