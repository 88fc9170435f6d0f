using System;
using System.Collections.Generic;

using wclCommon;
using wclCommunication;

namespace wclCommon
{
  // Radio codes returned through wclErrors.
  public static partial class wclErrors
  {
    // The radio is opened but the Bluetooth hardware is not available
    // (turned off, removed or not ready). Also the reason the radio's
    // connections get when it becomes unavailable.
    public const Int32 WCL_E_BLUETOOTH_RADIO_UNAVAILABLE = 0x0005000B;
    // Open was called on a radio that is already opened.
    public const Int32 WCL_E_BLUETOOTH_RADIO_ALREADY_OPENED = 0x0005000C;
    // Connect/Listen called on an RFCOMM connection that is not disconnected.
    public const Int32 WCL_E_BLUETOOTH_CONNECTION_INVALID_STATE = 0x0005000D;
  }
}

namespace soldeTix
{
  // Bluetooth radio: the base every stack backend (Microsoft, BlueSoleil,
  // Toshiba, BLED112) derives from. A backend overrides the Hal* methods; the
  // radio reaches each of them through one public method that first checks the
  // radio is opened (WCL_E_BLUETOOTH_API_NOT_INITIALIZED) and available
  // (WCL_E_BLUETOOTH_RADIO_UNAVAILABLE).
  // The manager opens the radio (Open) and closes it (Close). The backend posts
  // its stack's notifications as soldeTixMessage to the radio's Receiver; the
  // radio turns them into its own and the manager's events, answers pairing
  // requests through the Hal*Reply methods and tells its connections when the
  // hardware is gone.
  public abstract partial class soldeTixRadio
  {
    private readonly Object FCS;
    private readonly soldeTixManager FManager;
    private readonly wclMessageReceiver FReceiver;
    private readonly List<wclCustomConnection> FConnections;

    private Boolean FActive;
    private Boolean FWasAvailable;
    private Boolean FDiscovering;
    private Boolean FLeDiscovering;
    private Boolean FPairing;
    private Int64 FPairAddress;
    private Boolean FClassicDiscoveringCheckPaired;

    #region Hal: API lifecycle
    // Loads the stack's library (or opens the device).
    protected abstract Int32 HalLoadApi();
    // Gets the library's functions.
    protected abstract Int32 HalGetFunctions();
    // Publishes this radio to the stack's static callbacks.
    protected abstract Int32 HalSetGlobalInstance();
    // Initializes the stack.
    protected abstract Int32 HalInitialize();
    // Registers the stack's callbacks.
    protected abstract Int32 HalRegisterCallbacks();
    // Stops any running operation (discovering, pairing) before closing.
    protected abstract void HalTerminateOperations();
    protected abstract void HalUnregisterCallbacks();
    protected abstract void HalUninitialize();
    protected abstract void HalClearGlobalInstance();
    protected abstract void HalClearFunctions();
    protected abstract void HalUnloadApi();
    #endregion

    #region Hal: radio
    protected abstract Int32 HalGetAddress(out Int64 Address);
    protected abstract Int32 HalGetCod(out UInt32 Cod);
    protected abstract Int32 HalGetConnectable(out Boolean Connectable);
    protected abstract Int32 HalGetDiscoverable(out Boolean Discoverable);
    protected abstract Int32 HalGetHciVersion(out Byte Version, out UInt16 Revision);
    protected abstract Int32 HalGetLmpVersion(out Byte Version, out UInt16 Subversion);
    protected abstract Int32 HalGetManufacturer(out UInt16 Manu);
    protected abstract Int32 HalGetName(out String Name);
    protected abstract Int32 HalSetCod(UInt32 Cod);
    protected abstract Int32 HalSetConnectable(Boolean Connectable);
    protected abstract Int32 HalSetDiscoverable(Boolean Discoverable);
    protected abstract Int32 HalSetName(String Name);
    protected abstract Int32 HalTurnOn();
    protected abstract Int32 HalTurnOff();
    protected abstract Int32 HalGetSimplePairingMode(out Boolean Enabled);
    protected abstract Int32 HalSetSimplePairingMode(Boolean Enable);
    #endregion

    #region Hal: discovering and remote devices
    protected abstract Int32 HalDiscoverClassic(Byte Timeout);
    protected abstract Int32 HalDiscoverBle(Byte Timeout);
    protected abstract Int32 HalTerminate();
    protected abstract Int32 HalEnumPairedDevices(out Int64[] Devices);
    protected abstract Int32 HalEnumConnectedDevices(out Int64[] Devices);
    protected abstract Int32 HalEnumRemoteServices(Int64 Address, Guid Uuid, out soldeTixService[] Services);
    protected abstract Int32 HalIsRemoteDeviceInRange(Int64 Address, out Boolean InRange);
    protected abstract Int32 HalRemoteDisconnect(Int64 Address);
    protected abstract Int32 HalGetRemoteAddressType(Int64 Address, out soldeTixAddressType AddrType);
    protected abstract Int32 HalGetRemoteCod(Int64 Address, out UInt32 Cod);
    protected abstract Int32 HalGetRemoteDeviceType(Int64 Address, out soldeTixDeviceType DevType);
    protected abstract Int32 HalGetRemoteName(Int64 Address, out String Name);
    protected abstract Int32 HalGetRemotePaired(Int64 Address, out Boolean Paired);
    protected abstract Int32 HalGetRemoteConnectedStatus(Int64 Address, out Boolean Connected);
    protected abstract Int32 HalGetRemoteRssi(Int64 Address, out SByte Rssi);
    #endregion

    #region Hal: pairing
    protected abstract Int32 HalConfirmReply(Int64 Address, Boolean Confirm);
    protected abstract Int32 HalIoCapabilityReply(Int64 Address, soldeTixMitmProtection Mitm, soldeTixIoCapability IoCapability, Boolean OobPresent);
    protected abstract Int32 HalNumericComparisonReply(Int64 Address, UInt32 Value, Boolean Confirm);
    protected abstract Int32 HalOobDataReply(Int64 Address, soldeTixOobData OobData);
    protected abstract Int32 HalPasskeyReply(Int64 Address, UInt32 Passkey);
    protected abstract Int32 HalPinReply(Int64 Address, String Pin);
    protected abstract Int32 HalProtectionLevelReply(Int64 Address, soldeTixLeProtectionLevel Protection);
    protected abstract Int32 HalRemotePair(Int64 Address, soldeTixPairingMethod Method);
    protected abstract Int32 HalRemoteUnpair(Int64 Address, soldeTixPairingMethod Method);
    #endregion

    #region Hal: connections, virtual COM ports, LE parameters
    protected abstract Int32 HalCreateConnection(soldeTixConnectionType ConnectionType, out wclCustomConnection Connection);
    protected abstract Int32 HalCreateComPort(Int64 Address, Guid Service, out UInt16 Number);
    protected abstract Int32 HalDestroyComPort(UInt16 Number);
    protected abstract Int32 HalEnumComPorts(out wclVirtualComPort[] ComPorts);
    protected abstract Int32 HalInstallDevice(Int64 Address, Guid Service);
    protected abstract Int32 HalUninstallDevice(Int64 Address, Guid Service);
    protected abstract Int32 HalSetLeScanParams(UInt16 Interval, UInt16 Window);
    protected abstract Int32 HalGetLeScanParams(out UInt16 Interval, out UInt16 Window);
    protected abstract Int32 HalResetLeScanParams();
    protected abstract Int32 HalSetLeAdvParams(UInt16 Interval);
    protected abstract Int32 HalGetLeAdvParams(out UInt16 Interval);
    protected abstract Int32 HalResetLeAdvParams();
    #endregion

    #region Hal: identity
    protected abstract soldeTixApi HalGetApi();
    protected abstract String HalGetApiName();
    protected abstract Boolean HalGetAvailable();
    protected abstract Boolean HalGetPlugged();
    #endregion
  }
}
