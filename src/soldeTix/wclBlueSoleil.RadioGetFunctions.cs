/*
 * Binds the native entry points of an already loaded module to delegate fields of the radio class,
 * so the rest of the class can call the native API through those fields. The single method first
 * tests the handle wclBlueSoleilDll and returns 327686 without touching any field when it is zero.
 * Otherwise it looks up each export by name together with the delegate type it is bound to, and
 * stores the result in the matching underscore-prefixed field. It finishes with two exports from a
 * second handle, wclBlueSoleilOldDll. The module must be loaded before this call, and the method
 * reports success without testing the fields one by one, so each later use of a field depends on
 * its own lookup having succeeded.
 */
using System;
using wclCommon;

namespace soldeTix
{
internal static partial class wclBlueSoleil
{
  private partial class wclBlueSoleilRadio : soldeTixRadio
  {
    /// <summary>
    /// Overrides the base radio's hook for binding native functions and returns one of two codes:
    /// 327686 from the guard, or wclErrors.WCL_E_SUCCESS after the last lookup. No exception
    /// handling is done here, so if a lookup or a delegate cast throws, the exception reaches the
    /// caller and only the fields assigned before it keep their new values.
    /// </summary>
    protected override int HalGetFunctions()
    {
      // A zero wclBlueSoleilDll handle leaves nothing to look up in, so the method stops before
      // the first assignment and every field keeps its earlier value. Calling again once the
      // handle is set fills them all.
      if (wclBlueSoleilDll == IntPtr.Zero)
        return 327686;

      // Each line passes an export name and a delegate type, then casts the returned object to
      // that same type. The string, the typeof argument and the cast must name matching items, and
      // all three must be changed together when an entry is added or edited, or the field ends up
      // bound to the wrong signature. This first group covers init, done and the readiness and
      // hardware checks.
      _Btsdk_Init = (PBtsdk_Init)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_Init", typeof(PBtsdk_Init));
      _Btsdk_Done = (PBtsdk_Done)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_Done", typeof(PBtsdk_Done));
      _Btsdk_IsSDKInitialized = (PBtsdk_IsSDKInitialized)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_IsSDKInitialized", typeof(PBtsdk_IsSDKInitialized));
      _Btsdk_IsBluetoothReady = (PBtsdk_IsBluetoothReady)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_IsBluetoothReady", typeof(PBtsdk_IsBluetoothReady));
      _Btsdk_IsBluetoothHardwareExisted = (PBtsdk_IsBluetoothHardwareExisted)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_IsBluetoothHardwareExisted", typeof(PBtsdk_IsBluetoothHardwareExisted));
      // The status-info and callback registration exports are bound in the same pass as the init
      // exports. Any code that registers callbacks through these fields must therefore run after
      // this method has completed.
      _Btsdk_RegisterGetStatusInfoCB4ThirdParty = (PBtsdk_RegisterGetStatusInfoCB4ThirdParty)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_RegisterGetStatusInfoCB4ThirdParty", typeof(PBtsdk_RegisterGetStatusInfoCB4ThirdParty));
      _Btsdk_SetStatusInfoFlag = (PBtsdk_SetStatusInfoFlag)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_SetStatusInfoFlag", typeof(PBtsdk_SetStatusInfoFlag));
      _Btsdk_RegisterCallback4ThirdParty = (PBtsdk_RegisterCallback4ThirdParty)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_RegisterCallback4ThirdParty", typeof(PBtsdk_RegisterCallback4ThirdParty));
      _Btsdk_RegisterCallbackEx = (PBtsdk_RegisterCallbackEx)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_RegisterCallbackEx", typeof(PBtsdk_RegisterCallbackEx));
      // The lines down to the stop call bind the local adapter operations: reading the address,
      // discovery mode, LMP information, name and device class, setting discovery mode, name, I/O
      // capability and class, and starting and stopping.
      _Btsdk_GetLocalDeviceAddress = (PBtsdk_GetLocalDeviceAddress)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetLocalDeviceAddress", typeof(PBtsdk_GetLocalDeviceAddress));
      _Btsdk_GetDiscoveryMode = (PBtsdk_GetDiscoveryMode)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetDiscoveryMode", typeof(PBtsdk_GetDiscoveryMode));
      _Btsdk_GetLocalLMPInfo = (PBtsdk_GetLocalLMPInfo)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetLocalLMPInfo", typeof(PBtsdk_GetLocalLMPInfo));
      _Btsdk_GetLocalName = (PBtsdk_GetLocalName)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetLocalName", typeof(PBtsdk_GetLocalName));
      _Btsdk_SetDiscoveryMode = (PBtsdk_SetDiscoveryMode)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_SetDiscoveryMode", typeof(PBtsdk_SetDiscoveryMode));
      _Btsdk_SetLocalName = (PBtsdk_SetLocalName)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_SetLocalName", typeof(PBtsdk_SetLocalName));
      _Btsdk_SetIOCapability = (PBtsdk_SetIOCapability)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_SetIOCapability", typeof(PBtsdk_SetIOCapability));
      _Btsdk_GetLocalDeviceClass = (PBtsdk_GetLocalDeviceClass)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetLocalDeviceClass", typeof(PBtsdk_GetLocalDeviceClass));
      _Btsdk_SetLocalDeviceClass = (PBtsdk_SetLocalDeviceClass)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_SetLocalDeviceClass", typeof(PBtsdk_SetLocalDeviceClass));
      _Btsdk_StartBluetooth = (PBtsdk_StartBluetooth)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StartBluetooth", typeof(PBtsdk_StartBluetooth));
      _Btsdk_StopBluetooth = (PBtsdk_StopBluetooth)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StopBluetooth", typeof(PBtsdk_StopBluetooth));

      // Remote-device enumeration uses three exports: start, step and end. They are bound side by
      // side so that a caller holding the start function also has the step and end functions it is
      // paired with.
      _Btsdk_StartEnumRemoteDevice = (PBtsdk_StartEnumRemoteDevice)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StartEnumRemoteDevice", typeof(PBtsdk_StartEnumRemoteDevice));
      _Btsdk_EnumRemoteDevice = (PBtsdk_EnumRemoteDevice)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EnumRemoteDevice", typeof(PBtsdk_EnumRemoteDevice));
      _Btsdk_EndEnumRemoteDevice = (PBtsdk_EndEnumRemoteDevice)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EndEnumRemoteDevice", typeof(PBtsdk_EndEnumRemoteDevice));
      _Btsdk_StartDeviceDiscovery = (PBtsdk_StartDeviceDiscovery)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StartDeviceDiscovery", typeof(PBtsdk_StartDeviceDiscovery));
      _Btsdk_StopDeviceDiscovery = (PBtsdk_StopDeviceDiscovery)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StopDeviceDiscovery", typeof(PBtsdk_StopDeviceDiscovery));
      // These fields cover single remote-device queries and updates: adding a device, finding its
      // handle, and reading its address, class, type, name, RSSI and address type. They also
      // include the name refresh and the paired and connected checks.
      _Btsdk_AddRemoteDevice = (PBtsdk_AddRemoteDevice)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_AddRemoteDevice", typeof(PBtsdk_AddRemoteDevice));
      _Btsdk_GetRemoteDeviceHandle = (PBtsdk_GetRemoteDeviceHandle)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetRemoteDeviceHandle", typeof(PBtsdk_GetRemoteDeviceHandle));
      _Btsdk_GetRemoteDeviceAddress = (PBtsdk_GetRemoteDeviceAddress)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetRemoteDeviceAddress", typeof(PBtsdk_GetRemoteDeviceAddress));
      _Btsdk_GetRemoteDeviceClass = (PBtsdk_GetRemoteDeviceClass)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetRemoteDeviceClass", typeof(PBtsdk_GetRemoteDeviceClass));
      _Btsdk_GetRemoteDeviceType = (PBtsdk_GetRemoteDeviceType)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetRemoteDeviceType", typeof(PBtsdk_GetRemoteDeviceType));
      _Btsdk_GetRemoteDeviceName = (PBtsdk_GetRemoteDeviceName)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetRemoteDeviceName", typeof(PBtsdk_GetRemoteDeviceName));
      _Btsdk_GetRemoteRSSI = (PBtsdk_GetRemoteRSSI)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetRemoteRSSI", typeof(PBtsdk_GetRemoteRSSI));
      _Btsdk_GetRemoteDeviceAddressType = (PBtsdk_GetRemoteDeviceAddressType)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetRemoteDeviceAddressType", typeof(PBtsdk_GetRemoteDeviceAddressType));
      _Btsdk_UpdateRemoteDeviceName = (PBtsdk_UpdateRemoteDeviceName)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_UpdateRemoteDeviceName", typeof(PBtsdk_UpdateRemoteDeviceName));
      _Btsdk_IsDevicePaired = (PBtsdk_IsDevicePaired)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_IsDevicePaired", typeof(PBtsdk_IsDevicePaired));
      _Btsdk_IsDeviceConnected = (PBtsdk_IsDeviceConnected)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_IsDeviceConnected", typeof(PBtsdk_IsDeviceConnected));
      // Service discovery includes the SPP search, the plain and extended browse calls, the
      // attribute refresh, and another start, step and end triplet. Here the end is listed before
      // the start. That order has no effect, since each line writes only its own field.
      _Btsdk_SearchAppExtSPPService = (PBtsdk_SearchAppExtSPPService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_SearchAppExtSPPService", typeof(PBtsdk_SearchAppExtSPPService));
      _Btsdk_BrowseRemoteServicesEx = (PBtsdk_BrowseRemoteServicesEx)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_BrowseRemoteServicesEx", typeof(PBtsdk_BrowseRemoteServicesEx));
      _Btsdk_RefreshRemoteServiceAttributes = (PBtsdk_RefreshRemoteServiceAttributes)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_RefreshRemoteServiceAttributes", typeof(PBtsdk_RefreshRemoteServiceAttributes));
      _Btsdk_BrowseRemoteServices = (PBtsdk_BrowseRemoteServices)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_BrowseRemoteServices", typeof(PBtsdk_BrowseRemoteServices));
      _Btsdk_EnumRemoteService = (PBtsdk_EnumRemoteService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EnumRemoteService", typeof(PBtsdk_EnumRemoteService));
      _Btsdk_EndEnumRemoteService = (PBtsdk_EndEnumRemoteService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EndEnumRemoteService", typeof(PBtsdk_EndEnumRemoteService));
      _Btsdk_StartEnumRemoteService = (PBtsdk_StartEnumRemoteService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StartEnumRemoteService", typeof(PBtsdk_StartEnumRemoteService));
      // These fields cover starting and removing pairing, plus one reply function for each kind of
      // pairing request: I/O capability reply or reject, user confirmation, passkey, PIN code and
      // out-of-band data.
      _Btsdk_PairDevice = (PBtsdk_PairDevice)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_PairDevice", typeof(PBtsdk_PairDevice));
      _Btsdk_UnPairDevice = (PBtsdk_UnPairDevice)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_UnPairDevice", typeof(PBtsdk_UnPairDevice));
      _Btsdk_IOCapReqReply = (PBtsdk_IOCapReqReply)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_IOCapReqReply", typeof(PBtsdk_IOCapReqReply));
      _Btsdk_IOCapReqReject = (PBtsdk_IOCapReqReject)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_IOCapReqReject", typeof(PBtsdk_IOCapReqReject));
      _Btsdk_UsrCfmReqReply = (PBtsdk_UsrCfmReqReply)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_UsrCfmReqReply", typeof(PBtsdk_UsrCfmReqReply));
      _Btsdk_PasskeyReqReply = (PBtsdk_PasskeyReqReply)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_PasskeyReqReply", typeof(PBtsdk_PasskeyReqReply));
      _Btsdk_PinCodeReply = (PBtsdk_PinCodeReply)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_PinCodeReply", typeof(PBtsdk_PinCodeReply));
      _Btsdk_RemOOBDataReqReply = (PBtsdk_RemOOBDataReqReply)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_RemOOBDataReqReply", typeof(PBtsdk_RemOOBDataReqReply));

      // The connection group covers the SPP connect call, disconnect, the COM port query, and the
      // general connect export.
      _Btsdk_ConnectAppExtSPPService = (PBtsdk_ConnectAppExtSPPService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_ConnectAppExtSPPService", typeof(PBtsdk_ConnectAppExtSPPService));
      _Btsdk_Disconnect = (PBtsdk_Disconnect)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_Disconnect", typeof(PBtsdk_Disconnect));
      _Btsdk_GetAvailableExtSPPCOMPort = (PBtsdk_GetAvailableExtSPPCOMPort)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetAvailableExtSPPCOMPort", typeof(PBtsdk_GetAvailableExtSPPCOMPort));
      _Btsdk_ConnectEx = (PBtsdk_ConnectEx)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_ConnectEx", typeof(PBtsdk_ConnectEx));
      // This line uses the same export name as the line above but a second delegate type. Both
      // fields end up pointing at one native function, so the two delegate types must describe
      // calls that the function accepts.
      _Btsdk_ConnectEx2 = (PBtsdk_ConnectEx2)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_ConnectEx", typeof(PBtsdk_ConnectEx2));
      // Local server handling includes a start, step and end enumeration triplet, status, start
      // and stop, and reading and updating server attributes.
      _Btsdk_StartEnumLocalServer = (PBtsdk_StartEnumLocalServer)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StartEnumLocalServer", typeof(PBtsdk_StartEnumLocalServer));
      _Btsdk_EnumLocalServer = (PBtsdk_EnumLocalServer)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EnumLocalServer", typeof(PBtsdk_EnumLocalServer));
      _Btsdk_EndEnumLocalServer = (PBtsdk_EndEnumLocalServer)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EndEnumLocalServer", typeof(PBtsdk_EndEnumLocalServer));
      _Btsdk_GetServerStatus = (PBtsdk_GetServerStatus)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetServerStatus", typeof(PBtsdk_GetServerStatus));
      _Btsdk_StopServer = (PBtsdk_StopServer)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StopServer", typeof(PBtsdk_StopServer));
      _Btsdk_StartServer = (PBtsdk_StartServer)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StartServer", typeof(PBtsdk_StartServer));
      _Btsdk_UpdateServerAttributes = (PBtsdk_UpdateServerAttributes)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_UpdateServerAttributes", typeof(PBtsdk_UpdateServerAttributes));
      _Btsdk_GetServerAttributes = (PBtsdk_GetServerAttributes)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetServerAttributes", typeof(PBtsdk_GetServerAttributes));
      // Connection enumeration follows the same three-call pattern, plus a call that reads the
      // properties of one connection.
      _Btsdk_StartEnumConnection = (PBtsdk_StartEnumConnection)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_StartEnumConnection", typeof(PBtsdk_StartEnumConnection));
      _Btsdk_EnumConnection = (PBtsdk_EnumConnection)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EnumConnection", typeof(PBtsdk_EnumConnection));
      _Btsdk_EndEnumConnection = (PBtsdk_EndEnumConnection)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_EndEnumConnection", typeof(PBtsdk_EndEnumConnection));
      _Btsdk_GetConnectionProperty = (PBtsdk_GetConnectionProperty)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetConnectionProperty", typeof(PBtsdk_GetConnectionProperty));

      // Raw HCI command execution is bound next, followed by the GATT client calls: closing a
      // session, reading services, included services, characteristics and descriptors, and reading
      // and writing characteristic and descriptor values.
      _Btsdk_ExecuteHCICommandEx = (PBtsdk_ExecuteHCICommandEx)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_ExecuteHCICommandEx", typeof(PBtsdk_ExecuteHCICommandEx));
      _Btsdk_GATTCloseSession = (PBtsdk_GATTCloseSession)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTCloseSession", typeof(PBtsdk_GATTCloseSession));
      _Btsdk_GATTGetCharacteristics = (PBtsdk_GATTGetCharacteristics)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTGetCharacteristics", typeof(PBtsdk_GATTGetCharacteristics));
      _Btsdk_GATTGetCharacteristicValue = (PBtsdk_GATTGetCharacteristicValue)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTGetCharacteristicValue", typeof(PBtsdk_GATTGetCharacteristicValue));
      _Btsdk_GATTGetDescriptors = (PBtsdk_GATTGetDescriptors)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTGetDescriptors", typeof(PBtsdk_GATTGetDescriptors));
      _Btsdk_GATTGetDescriptorValue = (PBtsdk_GATTGetDescriptorValue)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTGetDescriptorValue", typeof(PBtsdk_GATTGetDescriptorValue));
      _Btsdk_GATTGetIncludedServices = (PBtsdk_GATTGetIncludedServices)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTGetIncludedServices", typeof(PBtsdk_GATTGetIncludedServices));
      _Btsdk_GATTGetServices = (PBtsdk_GATTGetServices)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTGetServices", typeof(PBtsdk_GATTGetServices));
      _Btsdk_GATTSetCharacteristicValue = (PBtsdk_GATTSetCharacteristicValue)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTSetCharacteristicValue", typeof(PBtsdk_GATTSetCharacteristicValue));
      _Btsdk_GATTSetDescriptorValue = (PBtsdk_GATTSetDescriptorValue)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTSetDescriptorValue", typeof(PBtsdk_GATTSetDescriptorValue));

      // The remaining client-side GATT calls come next: begin, end and abort for reliable writes,
      // registering and unregistering for events, and turning LE scanning on or off.
      _Btsdk_GATTAbortReliableWrite = (PBtsdk_GATTAbortReliableWrite)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTAbortReliableWrite", typeof(PBtsdk_GATTAbortReliableWrite));
      _Btsdk_GATTBeginReliableWrite = (PBtsdk_GATTBeginReliableWrite)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTBeginReliableWrite", typeof(PBtsdk_GATTBeginReliableWrite));
      _Btsdk_GATTEndReliableWrite = (PBtsdk_GATTEndReliableWrite)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTEndReliableWrite", typeof(PBtsdk_GATTEndReliableWrite));
      _Btsdk_GATTRegisterEvent = (PBtsdk_GATTRegisterEvent)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTRegisterEvent", typeof(PBtsdk_GATTRegisterEvent));
      _Btsdk_GATTUnregisterEvent = (PBtsdk_GATTUnregisterEvent)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTUnregisterEvent", typeof(PBtsdk_GATTUnregisterEvent));
      _Btsdk_LESetScanEnable = (PBtsdk_LESetScanEnable)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_LESetScanEnable", typeof(PBtsdk_LESetScanEnable));
      // The GATT server side follows: registering and unregistering a server, building a service
      // from characteristics, descriptors and includes, adding and removing it, responding to
      // requests, and pushing descriptor changes and characteristic notifications.
      _Btsdk_GATTRegisterServerEx = (PBtsdk_GATTRegisterServerEx)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTRegisterServerEx", typeof(PBtsdk_GATTRegisterServerEx));
      _Btsdk_GATTUnregisterServer = (PBtsdk_GATTUnregisterServer)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTUnregisterServer", typeof(PBtsdk_GATTUnregisterServer));
      _Btsdk_GATTCreateService = (PBtsdk_GATTCreateService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTCreateService", typeof(PBtsdk_GATTCreateService));
      _Btsdk_GATTAddCharacteristic = (PBtsdk_GATTAddCharacteristic)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTAddCharacteristic", typeof(PBtsdk_GATTAddCharacteristic));
      _Btsdk_GATTAddDescriptor = (PBtsdk_GATTAddDescriptor)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTAddDescriptor", typeof(PBtsdk_GATTAddDescriptor));
      _Btsdk_GATTAddInclude = (PBtsdk_GATTAddInclude)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTAddInclude", typeof(PBtsdk_GATTAddInclude));
      _Btsdk_GATTAddService = (PBtsdk_GATTAddService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTAddService", typeof(PBtsdk_GATTAddService));
      _Btsdk_GATTRemoveService = (PBtsdk_GATTRemoveService)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTRemoveService", typeof(PBtsdk_GATTRemoveService));
      _Btsdk_GATTSendResponse = (PBtsdk_GATTSendResponse)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTSendResponse", typeof(PBtsdk_GATTSendResponse));
      _Btsdk_GATTChangeDescriptorValue = (PBtsdk_GATTChangeDescriptorValue)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTChangeDescriptorValue", typeof(PBtsdk_GATTChangeDescriptorValue));
      _Btsdk_GATTNotifyCharacteristicChanged = (PBtsdk_GATTNotifyCharacteristicChanged)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GATTNotifyCharacteristicChanged", typeof(PBtsdk_GATTNotifyCharacteristicChanged));
      // The last exports from the main handle cover LE advertising, shortcut lookup by device
      // handle and shortcut properties, HID unplug, and the native allocate and free pair, which
      // are bound side by side.
      _Btsdk_LESetAdvertisingEnable = (PBtsdk_LESetAdvertisingEnable)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_LESetAdvertisingEnable", typeof(PBtsdk_LESetAdvertisingEnable));
      _Btsdk_GetShortCutByDeviceHandle = (PBtsdk_GetShortCutByDeviceHandle)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetShortCutByDeviceHandle", typeof(PBtsdk_GetShortCutByDeviceHandle));
      _Btsdk_GetShortCutProperty = (PBtsdk_GetShortCutProperty)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_GetShortCutProperty", typeof(PBtsdk_GetShortCutProperty));
      _Btsdk_Hid_ClntUnPluggedDev = (PBtsdk_Hid_ClntUnPluggedDev)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_Hid_ClntUnPluggedDev", typeof(PBtsdk_Hid_ClntUnPluggedDev));
      _Btsdk_MallocMemory = (PBtsdk_MallocMemory)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_MallocMemory", typeof(PBtsdk_MallocMemory));
      _Btsdk_FreeMemory = (PBtsdk_FreeMemory)wclWinAPI.GetProcAddress(wclBlueSoleilDll, "Btsdk_FreeMemory", typeof(PBtsdk_FreeMemory));

      // These two exports are looked up in wclBlueSoleilOldDll rather than wclBlueSoleilDll. The
      // zero test at the top of the method covers only the main handle.
      _BT_StartSPPExService = (PBT_StartSPPExService)wclWinAPI.GetProcAddress(wclBlueSoleilOldDll, "BT_StartSPPExService", typeof(PBT_StartSPPExService));
      // Success is returned once every lookup line has run. The result does not reflect whether
      // any single field was filled.
      _BT_StopSPPExService = (PBT_StopSPPExService)wclWinAPI.GetProcAddress(wclBlueSoleilOldDll, "BT_StopSPPExService", typeof(PBT_StopSPPExService));      return wclErrors.WCL_E_SUCCESS;
    }
  }
}
}
