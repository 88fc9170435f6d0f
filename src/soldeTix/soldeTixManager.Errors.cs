using System;

using wclCommon;

namespace soldeTix
{
  // Error codes the backends and components return as soldeTixManager.WCL_E_*.
  // Where a backend returns the same failure as a literal, the value is that literal
  // (e.g. 327700 "not supported", 327708 "already discovering"); the others have
  // values that no other code returns.
  public partial class soldeTixManager
  {
    public const Int32 WCL_E_SUCCESS = wclErrors.WCL_E_SUCCESS;
    public const Int32 WCL_E_INVALID_ARGUMENT = wclErrors.WCL_E_INVALID_ARGUMENT;

    public const Int32 WCL_E_CANNOT_CREATE_THREAD = 0x00010010;
    public const Int32 WCL_E_CANNOT_CREATE_EVENT = 0x00010011;
    public const Int32 WCL_E_CUSTOM_CONNECTION_UNKNOWN = 0x00030010;

    public const Int32 WCL_E_BLUETOOTH_RADIO_LIBRARY_NOT_LOADED = 0x00050006;
    public const Int32 WCL_E_BLUETOOTH_RADIO_FUNCTIONS_NOT_LOADED = 0x0005000E;
    public const Int32 WCL_E_BLUETOOTH_RADIO_STACK_NOT_INSTALLED = 0x00050008;
    public const Int32 WCL_E_BLUETOOTH_RADIO_CANNOT_CREATE_EVENT = 0x00050052;
    public const Int32 WCL_E_BLUETOOTH_RADIO_CANNOT_START_THREAD = 0x00050069;
    public const Int32 WCL_E_BLUETOOTH_UNSUPPORTED = 0x00050014;
    public const Int32 WCL_E_BLUETOOTH_DISCOVERING = 0x0005001C;
    public const Int32 WCL_E_BLUETOOTH_NOT_DISCOVERING = 0x0005001D;
    public const Int32 WCL_E_BLUETOOTH_DISCOVERING_TERMINATED = 0x0005001E;
    public const Int32 WCL_E_BLUETOOTH_DEVICE_NOT_FOUND = 0x00050024;
    public const Int32 WCL_E_BLUETOOTH_DEVICE_NOT_PAIRED = 0x0005000F;
    public const Int32 WCL_E_BLUETOOTH_DEVICE_NOT_CONNECTED = 0x0005008B;
    public const Int32 WCL_E_BLUETOOTH_NOT_AUTHENTICATED = 0x00050032;
    public const Int32 WCL_E_GATT_FUNCTION_FAILED = 0x0005107B;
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
    public const Int32 WCL_E_FAILED_CREATE_SYNCHRONIZATION_OBJECT = 0x0005003B;
    public const Int32 WCL_E_BLUETOOTH_API_NOT_INITIALIZED = 0x00050009;
    public const Int32 WCL_E_BLUETOOTH_RADIO_NOT_FOUND = 0x0005000A;
  }
}
