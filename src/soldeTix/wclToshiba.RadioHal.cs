/*
 * Implements the radio hardware-abstraction hooks of the base radio class on top of a native stack
 * DLL. HalLoadApi loads the library and allocates a native status cell, HalGetFunctions binds each
 * export to a delegate field, and HalInitialize starts a worker thread and blocks until that
 * thread reports its startup result. Property getters and setters call helpers that return a bool
 * plus a native error code, and failures are translated into library error codes. Classic
 * discovery passes FWnd and FCommonMsg to the native call, while SDP enumeration runs on a
 * separate thread that the caller joins, with data exchanged through shared FSdp fields. Shutdown
 * posts WM_CLOSE to end the worker, then HalUnloadApi frees the DLL and the status cell.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using System.Runtime.InteropServices.ComTypes;

using wclCommon;
using soldeTix;

namespace soldeTix
{
  // Toshiba Bluetooth Stack class
  static internal partial class wclToshiba
  {
    #region wclToshibaRadio

    private partial class wclToshibaRadio : soldeTixRadio
    {
      protected override int HalGetFunctions()
      {
        // HalLoadApi must have set FDll first; without it no delegate is touched and the
        // not-loaded code is returned.
        if (FDll == IntPtr.Zero)
          return soldeTixManager.WCL_E_BLUETOOTH_RADIO_LIBRARY_NOT_LOADED;

        // Each export is looked up by name and cast to its delegate type. Apart from the four
        // tested below, none of these results is checked here, so code that calls an optional
        // entry point must cope with its field being null.
        _BtOpenAPI = (PBtOpenAPI)wclWinAPI.GetProcAddress(FDll, "BtOpenAPI", typeof(PBtOpenAPI));
        _BtCloseAPI = (PBtCloseAPI)wclWinAPI.GetProcAddress(FDll, "BtCloseAPI", typeof(PBtCloseAPI));
        _BtExecBtMng = (PBtExecBtMng)wclWinAPI.GetProcAddress(FDll, "BtExecBtMng", typeof(PBtExecBtMng));
        _BtNotifyEvent = (PBtNotifyEvent)wclWinAPI.GetProcAddress(FDll, "BtNotifyEvent", typeof(PBtNotifyEvent));
        _BtGetLocalInfo2 = (PBtGetLocalInfo2)wclWinAPI.GetProcAddress(FDll, "BtGetLocalInfo2", typeof(PBtGetLocalInfo2));
        _BtGetConnectabilityMode = (PBtGetConnectabilityMode)wclWinAPI.GetProcAddress(FDll, "BtGetConnectabilityMode", typeof(PBtGetConnectabilityMode));
        _BtSetConnectabilityMode = (PBtSetConnectabilityMode)wclWinAPI.GetProcAddress(FDll, "BtSetConnectabilityMode", typeof(PBtSetConnectabilityMode));
        _BtGetDiscoverabilityMode = (PBtGetDiscoverabilityMode)wclWinAPI.GetProcAddress(FDll, "BtGetDiscoverabilityMode", typeof(PBtGetDiscoverabilityMode));
        _BtSetDiscoverabilityMode = (PBtSetDiscoverabilityMode)wclWinAPI.GetProcAddress(FDll, "BtSetDiscoverabilityMode", typeof(PBtSetDiscoverabilityMode));
        _BtGetLocalDeviceName = (PBtGetLocalDeviceName)wclWinAPI.GetProcAddress(FDll, "BtGetLocalDeviceName", typeof(PBtGetLocalDeviceName));
        _BtSetLocalDeviceName = (PBtSetLocalDeviceName)wclWinAPI.GetProcAddress(FDll, "BtSetLocalDeviceName", typeof(PBtSetLocalDeviceName));
        _BtGetClassOfDevice = (PBtGetClassOfDevice)wclWinAPI.GetProcAddress(FDll, "BtGetClassOfDevice", typeof(PBtGetClassOfDevice));
        _BtSetClassOfDevice = (PBtSetClassOfDevice)wclWinAPI.GetProcAddress(FDll, "BtSetClassOfDevice", typeof(PBtSetClassOfDevice));
        _BtDiscoverRemoteDevice2 = (PBtDiscoverRemoteDevice2)wclWinAPI.GetProcAddress(FDll, "BtDiscoverRemoteDevice2", typeof(PBtDiscoverRemoteDevice2));
        _BtCancelDiscoverRemoteDevice = (PBtCancelDiscoverRemoteDevice)wclWinAPI.GetProcAddress(FDll, "BtCancelDiscoverRemoteDevice", typeof(PBtCancelDiscoverRemoteDevice));
        _BtGetRemoteDeviceList2 = (PBtGetRemoteDeviceList2)wclWinAPI.GetProcAddress(FDll, "BtGetRemoteDeviceList2", typeof(PBtGetRemoteDeviceList2));
        _BtGetRemoteClassOfDevice = (PBtGetRemoteClassOfDevice)wclWinAPI.GetProcAddress(FDll, "BtGetRemoteClassOfDevice", typeof(PBtGetRemoteClassOfDevice));
        _BtGetRemoteName = (PBtGetRemoteName)wclWinAPI.GetProcAddress(FDll, "BtGetRemoteName", typeof(PBtGetRemoteName));
        _BtDiscoverRemoteName = (PBtDiscoverRemoteName)wclWinAPI.GetProcAddress(FDll, "BtDiscoverRemoteName", typeof(PBtDiscoverRemoteName));
        _BtGetConnectedDeviceList2 = (PBtGetConnectedDeviceList2)wclWinAPI.GetProcAddress(FDll, "BtGetConnectedDeviceList2", typeof(PBtGetConnectedDeviceList2));
        _BtGetCIDList2 = (PBtGetCIDList2)wclWinAPI.GetProcAddress(FDll, "BtGetCIDList2", typeof(PBtGetCIDList2));
        _BtGetRSSI = (PBtGetRSSI)wclWinAPI.GetProcAddress(FDll, "BtGetRSSI", typeof(PBtGetRSSI));
        _BtGetConnectionHandle = (PBtGetConnectionHandle)wclWinAPI.GetProcAddress(FDll, "BtGetConnectionHandle", typeof(PBtGetConnectionHandle));
        _BtDeleteLinkKey = (PBtDeleteLinkKey)wclWinAPI.GetProcAddress(FDll, "BtDeleteLinkKey", typeof(PBtDeleteLinkKey));
        _BtSetSimplePairingMode = (PBtSetSimplePairingMode)wclWinAPI.GetProcAddress(FDll, "BtSetSimplePairingMode", typeof(PBtSetSimplePairingMode));
        _BtGetSimplePairingMode = (PBtGetSimplePairingMode)wclWinAPI.GetProcAddress(FDll, "BtGetSimplePairingMode", typeof(PBtGetSimplePairingMode));
        _BtGetRemoteSimplePairingMode = (PBtGetRemoteSimplePairingMode)wclWinAPI.GetProcAddress(FDll, "BtGetRemoteSimplePairingMode", typeof(PBtGetRemoteSimplePairingMode));
        _BtSetIOCapabilityResponse = (PBtSetIOCapabilityResponse)wclWinAPI.GetProcAddress(FDll, "BtSetIOCapabilityResponse", typeof(PBtSetIOCapabilityResponse));
        _BtSetAutoReplyPinCode = (PBtSetAutoReplyPinCode)wclWinAPI.GetProcAddress(FDll, "BtSetAutoReplyPinCode", typeof(PBtSetAutoReplyPinCode));
        _BtClearAutoReplyPinCode = (PBtClearAutoReplyPinCode)wclWinAPI.GetProcAddress(FDll, "BtClearAutoReplyPinCode", typeof(PBtClearAutoReplyPinCode));
        _BtConnect = (PBtConnect)wclWinAPI.GetProcAddress(FDll, "BtConnect", typeof(PBtConnect));
        _BtDisconnect = (PBtDisconnect)wclWinAPI.GetProcAddress(FDll, "BtDisconnect", typeof(PBtDisconnect));
        _BtSendData = (PBtSendData)wclWinAPI.GetProcAddress(FDll, "BtSendData", typeof(PBtSendData));
        _BtRecvData = (PBtRecvData)wclWinAPI.GetProcAddress(FDll, "BtRecvData", typeof(PBtRecvData));
        _BtNotify = (PBtNotify)wclWinAPI.GetProcAddress(FDll, "BtNotify", typeof(PBtNotify));
        _BtCancelNotify = (PBtCancelNotify)wclWinAPI.GetProcAddress(FDll, "BtCancelNotify", typeof(PBtCancelNotify));
        _BtMakeServiceSearchPattern2 = (PBtMakeServiceSearchPattern2)wclWinAPI.GetProcAddress(FDll, "BtMakeServiceSearchPattern2", typeof(PBtMakeServiceSearchPattern2));
        _BtMakeAttributeIDList2 = (PBtMakeAttributeIDList2)wclWinAPI.GetProcAddress(FDll, "BtMakeAttributeIDList2", typeof(PBtMakeAttributeIDList2));
        _BtConnectSDP = (PBtConnectSDP)wclWinAPI.GetProcAddress(FDll, "BtConnectSDP", typeof(PBtConnectSDP));
        _BtDisconnectSDP = (PBtDisconnectSDP)wclWinAPI.GetProcAddress(FDll, "BtDisconnectSDP", typeof(PBtDisconnectSDP));
        _BtServiceSearchAttribute2 = (PBtServiceSearchAttribute2)wclWinAPI.GetProcAddress(FDll, "BtServiceSearchAttribute2", typeof(PBtServiceSearchAttribute2));
        _BtAnalyzeServiceAttributeLists2 = (PBtAnalyzeServiceAttributeLists2)wclWinAPI.GetProcAddress(FDll, "BtAnalyzeServiceAttributeLists2", typeof(PBtAnalyzeServiceAttributeLists2));
        _BtFreePBTANALYZEDATTRLIST2 = (PBtFreePBTANALYZEDATTRLIST2)wclWinAPI.GetProcAddress(FDll, "BtFreePBTANALYZEDATTRLIST2", typeof(PBtFreePBTANALYZEDATTRLIST2));
        _BtAnalyzeProtocolParameter2 = (PBtAnalyzeProtocolParameter2)wclWinAPI.GetProcAddress(FDll, "BtAnalyzeProtocolParameter2", typeof(PBtAnalyzeProtocolParameter2));
        _BtCreateCOMM = (PBtCreateCOMM)wclWinAPI.GetProcAddress(FDll, "BtCreateCOMM", typeof(PBtCreateCOMM));
        _BtDestroyCOMM = (PBtDestroyCOMM)wclWinAPI.GetProcAddress(FDll, "BtDestroyCOMM", typeof(PBtDestroyCOMM));
        _BtConnectCOMM2 = (PBtConnectCOMM2)wclWinAPI.GetProcAddress(FDll, "BtConnectCOMM2", typeof(PBtConnectCOMM2));
        _BtDisconnectCOMM = (PBtDisconnectCOMM)wclWinAPI.GetProcAddress(FDll, "BtDisconnectCOMM", typeof(PBtDisconnectCOMM));
        _BtNotifyCOMM = (PBtNotifyCOMM)wclWinAPI.GetProcAddress(FDll, "BtNotifyCOMM", typeof(PBtNotifyCOMM));
        _BtAssignSCN = (PBtAssignSCN)wclWinAPI.GetProcAddress(FDll, "BtAssignSCN", typeof(PBtAssignSCN));
        _BtFreeSCN = (PBtFreeSCN)wclWinAPI.GetProcAddress(FDll, "BtFreeSCN", typeof(PBtFreeSCN));
        _BtAddServiceRecord = (PBtAddServiceRecord)wclWinAPI.GetProcAddress(FDll, "BtAddServiceRecord", typeof(PBtAddServiceRecord));
        _BtRemoveServiceRecord = (PBtRemoveServiceRecord)wclWinAPI.GetProcAddress(FDll, "BtRemoveServiceRecord", typeof(PBtRemoveServiceRecord));
        _BtMemAlloc = (PBtMemAlloc)wclWinAPI.GetProcAddress(FDll, "BtMemAlloc", typeof(PBtMemAlloc));
        _BtMemFree = (PBtMemFree)wclWinAPI.GetProcAddress(FDll, "BtMemFree", typeof(PBtMemFree));
        _BtSetPowerSwitch = (PBtSetPowerSwitch)wclWinAPI.GetProcAddress(FDll, "BtSetPowerSwitch", typeof(PBtSetPowerSwitch));
        _BtSetAutoConnectCOMMInfo = (PBtSetAutoConnectCOMMInfo)wclWinAPI.GetProcAddress(FDll, "BtSetAutoConnectCOMMInfo", typeof(PBtSetAutoConnectCOMMInfo));
        _BtGetAutoConnectCOMMInfoList = (PBtGetAutoConnectCOMMInfoList)wclWinAPI.GetProcAddress(FDll, "BtGetAutoConnectCOMMInfoList", typeof(PBtGetAutoConnectCOMMInfoList));
        _BtSetAutoConnectCOMMState = (PBtSetAutoConnectCOMMState)wclWinAPI.GetProcAddress(FDll, "BtSetAutoConnectCOMMState", typeof(PBtSetAutoConnectCOMMState));
        _BtGetCOMMInfoList2 = (PBtGetCOMMInfoList2)wclWinAPI.GetProcAddress(FDll, "BtGetCOMMInfoList2", typeof(PBtGetCOMMInfoList2));

        // Only these four pairing and PIN auto-reply entry points are required. If any is null,
        // every delegate is cleared so no half-bound set survives; FDll stays loaded and is left
        // for HalUnloadApi to free.
        if ((_BtSetSimplePairingMode == null) || (_BtSetIOCapabilityResponse == null) ||
          (_BtSetAutoReplyPinCode == null) || (_BtClearAutoReplyPinCode == null))
        {
          HalClearFunctions();
          return soldeTixManager.WCL_E_BLUETOOTH_RADIO_FUNCTIONS_NOT_LOADED;
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalInitialize()
      {
        // The event is manual-reset and starts unsignaled. ThreadProc has to store its startup
        // result in FError and then signal this event, because the wait below uses uint.MaxValue,
        // the Win32 INFINITE timeout, and returns only after that signal.
        FThreadEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FThreadEvent == IntPtr.Zero)
          return soldeTixManager.WCL_E_BLUETOOTH_RADIO_CANNOT_CREATE_EVENT;

        // FError is reset before the thread starts, so a value left by an earlier run cannot be
        // read as this run's result.
        FError = wclErrors.WCL_E_SUCCESS;
        try
        { FThread = new Thread(ThreadProc); }
        catch { FThread = null; }

        int Res;
        // When the Thread object cannot be constructed, a fixed error code is returned and no wait
        // takes place, since nothing could ever signal the event.
        if (FThread == null)
          Res = 327785;
        else
        {
          FThread.Start();

          wclWinAPI.WaitForSingleObject(FThreadEvent, uint.MaxValue);
          Res = FError;
        }

        // The event exists only for the startup handshake, so it is closed on both the success
        // path and the failure path.
        wclWinAPI.CloseHandle(FThreadEvent);
        FThreadEvent = IntPtr.Zero;

        // Hardware availability is taken from whether a local-info query succeeds right after
        // startup; the returned structure and error are discarded.
        if (Res == wclErrors.WCL_E_SUCCESS)
          FHwAvailable = BtGetLocalInfo2(out BTLOCALDEVINFO2 _, out int _);
        else
        {
          // On a startup failure the worker has already reported back, so Join waits for it to
          // finish before the reference is dropped. When the thread was never created, nothing is
          // joined.
          if (FThread != null)
          {
            FThread.Join();
            FThread = null;
          }
        }

        return Res;
      }

      protected override int HalLoadApi()
      {
        // A failed load is reported as the stack not being installed, and no other resources are
        // allocated in that case.
        FDll = wclWinAPI.LoadLibrary("TosBtAPI.dll");
        if (FDll == IntPtr.Zero)
          return soldeTixManager.WCL_E_BLUETOOTH_RADIO_STACK_NOT_INSTALLED;

        // This int-sized unmanaged cell is handed to the native discovery call as its status
        // output. HalDiscoverClassic reads it back on failure, so it must live at a fixed native
        // address for as long as the API is loaded.
        FDiscoveringStatus = wclHelpers.AllocHGlobal(sizeof(int));
        if (FDiscoveringStatus == IntPtr.Zero)
        {
          // HalUnloadApi frees the DLL that was just loaded, and it skips the null status pointer.
          HalUnloadApi();
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// No callbacks are registered at this point, so this hook and the global-instance hook below
      /// only report success.
      /// </summary>
      protected override int HalRegisterCallbacks() {
        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalSetGlobalInstance() {
        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Resets every delegate bound in HalGetFunctions. HalGetFunctions calls it when a required
      /// export is missing, so partial bindings never remain.
      /// </summary>
      protected override void HalClearFunctions()
      {
        _BtOpenAPI = null;
        _BtCloseAPI = null;
        _BtExecBtMng = null;
        _BtNotifyEvent = null;
        _BtGetLocalInfo2 = null;
        _BtGetConnectabilityMode = null;
        _BtSetConnectabilityMode = null;
        _BtGetDiscoverabilityMode = null;
        _BtSetDiscoverabilityMode = null;
        _BtGetLocalDeviceName = null;
        _BtSetLocalDeviceName = null;
        _BtGetClassOfDevice = null;
        _BtSetClassOfDevice = null;
        _BtDiscoverRemoteDevice2 = null;
        _BtCancelDiscoverRemoteDevice = null;
        _BtGetRemoteDeviceList2 = null;
        _BtGetRemoteClassOfDevice = null;
        _BtGetRemoteName = null;
        _BtDiscoverRemoteName = null;
        _BtGetConnectedDeviceList2 = null;
        _BtGetCIDList2 = null;
        _BtGetRSSI = null;
        _BtGetConnectionHandle = null;
        _BtDeleteLinkKey = null;
        _BtSetSimplePairingMode = null;
        _BtGetSimplePairingMode = null;
        _BtGetRemoteSimplePairingMode = null;
        _BtSetIOCapabilityResponse = null;
        _BtSetAutoReplyPinCode = null;
        _BtClearAutoReplyPinCode = null;
        _BtConnect = null;
        _BtDisconnect = null;
        _BtSendData = null;
        _BtRecvData = null;
        _BtNotify = null;
        _BtCancelNotify = null;
        _BtMakeServiceSearchPattern2 = null;
        _BtMakeAttributeIDList2 = null;
        _BtConnectSDP = null;
        _BtDisconnectSDP = null;
        _BtServiceSearchAttribute2 = null;
        _BtAnalyzeServiceAttributeLists2 = null;
        _BtFreePBTANALYZEDATTRLIST2 = null;
        _BtAnalyzeProtocolParameter2 = null;
        _BtCreateCOMM = null;
        _BtDestroyCOMM = null;
        _BtConnectCOMM2 = null;
        _BtDisconnectCOMM = null;
        _BtNotifyCOMM = null;
        _BtAssignSCN = null;
        _BtFreeSCN = null;
        _BtAddServiceRecord = null;
        _BtRemoveServiceRecord = null;
        _BtMemAlloc = null;
        _BtMemFree = null;
        _BtSetPowerSwitch = null;
        _BtSetAutoConnectCOMMInfo = null;
        _BtGetAutoConnectCOMMInfoList = null;
        _BtSetAutoConnectCOMMState = null;
        _BtGetCOMMInfoList2 = null;
      }

      /// <summary>
      /// No global instance or pending operations are kept by this class, so these two hooks have
      /// nothing to do.
      /// </summary>
      protected override void HalClearGlobalInstance() { }

      protected override void HalTerminateOperations()
      { }

      protected override void HalUninitialize()
      {
        // WM_CLOSE is the standard Win32 close message. Posting it to FWnd is how the worker
        // thread started by HalInitialize is told to end; PostMessage only queues it, and Join
        // below then waits until the thread has exited.
        const uint WM_CLOSE = 0x0010;
        _ = wclUser32.PostMessage(FWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

        FThread.Join();
        FThread = null;

        // Hardware is marked unavailable only after the worker is gone, so HalInitialize must run
        // again before the radio is reported usable.
        FHwAvailable = false;
      }

      protected override void HalUnloadApi()
      {
        // Each resource is checked and zeroed after release, so a repeated call does nothing. This
        // also covers the partial state left when HalLoadApi fails after LoadLibrary succeeds.
        if (FDll != IntPtr.Zero)
        {
          wclWinAPI.FreeLibrary(FDll);
          FDll = IntPtr.Zero;
        }

        if (FDiscoveringStatus != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FDiscoveringStatus);
          FDiscoveringStatus = IntPtr.Zero;
        }
      }

      /// <summary>
      /// The only per-instance callback resource released here is the pairing thread handle.
      /// </summary>
      protected override void HalUnregisterCallbacks() {
        ClosePairingThreadHandle();
      }

      protected override int HalGetAddress(out long Address) {
        // The local address comes from the same info structure used for version data, converted by
        // wclConvertAddress. Like the other getters, every out value gets a neutral value on
        // failure, so callers always receive assigned outputs together with the decoded error.
        if (BtGetLocalInfo2(out BTLOCALDEVINFO2 Info, out int Error))
        {
          Address = wclConvertAddress(Info.BdAddr);
          return wclErrors.WCL_E_SUCCESS;
        }
        else
        {
          Address = 0;
          return wclDecodeToshibaError(Error);
        }
      }

      protected override int HalGetCod(out uint Cod)
      {
        // The class of device is passed through unchanged from the native query.
        if (BtGetClassOfDevice(out Cod, out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalGetConnectable(out bool Connectable)
      {
        if (BtGetConnectabilityMode(out ushort Mode, out int Error))
        {
          // Only WCL_BT_MODE_ON counts as connectable; any other mode value the stack returns is
          // reported as false.
          Connectable = Mode == WCL_BT_MODE_ON;
          return wclErrors.WCL_E_SUCCESS;
        }
        else
        {
          Connectable = false;
          return wclDecodeToshibaError(Error);
        }
      }

      protected override int HalGetDiscoverable(out bool Discoverable)
      {
        if (BtGetDiscoverabilityMode(out ushort Mode, out int Error))
        {
          // Same mapping as connectability: any mode other than WCL_BT_MODE_ON reports not
          // discoverable.
          Discoverable = Mode == WCL_BT_MODE_ON;
          return wclErrors.WCL_E_SUCCESS;
        }
        else
        {
          Discoverable = false;
          return wclDecodeToshibaError(Error);
        }
      }

      protected override int HalGetHciVersion(out byte Version, out ushort Revision)
      {
        // Each version getter makes its own native query instead of caching the structure. Two
        // successive calls can therefore see different stack states, but each result is current.
        if (BtGetLocalInfo2(out BTLOCALDEVINFO2 Info, out int Error))
        {
          Version = Info.Version.bHCIVer;
          Revision = Info.Version.wHCIRev;
          return wclErrors.WCL_E_SUCCESS;
        }
        else
        {
          Version = 0;
          Revision = 0;
          return wclDecodeToshibaError(Error);
        }
      }

      protected override int HalGetLmpVersion(out byte Version, out ushort Subversion)
      {
        if (BtGetLocalInfo2(out BTLOCALDEVINFO2 Info, out int Error))
        {
          Version = Info.Version.bLMPVer;
          Subversion = Info.Version.wLMPSubVer;
          return wclErrors.WCL_E_SUCCESS;
        }
        else
        {
          Version = 0;
          Subversion = 0;
          return wclDecodeToshibaError(Error);
        }
      }

      protected override int HalGetManufacturer(out ushort Manu)
      {
        if (BtGetLocalInfo2(out BTLOCALDEVINFO2 Info, out int Error))
        {
          // The manufacturer value is taken from the version block of the local info structure.
          Manu = Info.Version.wManufuctureName;
          return wclErrors.WCL_E_SUCCESS;
        }
        else
        {
          Manu = 0;
          return wclDecodeToshibaError(Error);
        }
      }

      protected override int HalGetName(out string Name)
      {
        // The buffer holds WCL_MAX_BT_NAME_LEN bytes plus two, the same size HalSetName pads to.
        // This leaves room for terminating zero bytes.
        byte[] NameArray = new byte[soldeTixLocal.WCL_MAX_BT_NAME_LEN + 2];
        if (BtGetLocalDeviceName(NameArray, out int Error))
        {
          // The whole buffer is decoded, so its unused zero bytes become '\0' characters that
          // TrimEnd then removes. For example, bytes 'L','a','b' followed by zeros give "Lab".
          // Only trailing NULs are trimmed.
          Name = Encoding.UTF8.GetString(NameArray);
          Name = Name.TrimEnd('\0');
          return wclErrors.WCL_E_SUCCESS;
        }
        else
        {
          Name = "";
          return wclDecodeToshibaError(Error);
        }
      }

      protected override int HalSetCod(uint Cod)
      {
        // The value is written as given; no bits are validated or masked here.
        if (BtSetClassOfDevice(Cod, out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalSetConnectable(bool Connectable)
      {
        ushort Mode;
        // The bool is mapped onto the stack's on/off mode constants, the reverse of the getter
        // mapping.
        if (Connectable)
          Mode = WCL_BT_MODE_ON;
        else
          Mode = WCL_BT_MODE_OFF;

        if (BtSetConnectabilityMode(Mode, out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalSetDiscoverable(bool Discoverable)
      {
        ushort Mode;
        if (Discoverable)
          Mode = WCL_BT_MODE_ON;
        else
          Mode = WCL_BT_MODE_OFF;

        if (BtSetDiscoverabilityMode(Mode, out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalSetName(string Name)
      {
        // The limit counts UTF-8 bytes, not characters. A name of WCL_MAX_BT_NAME_LEN ASCII
        // letters fits, but a name that uses multi-byte characters is rejected at fewer
        // characters.
        byte[] NameArray = Encoding.UTF8.GetBytes(Name);
        if (NameArray.Length > soldeTixLocal.WCL_MAX_BT_NAME_LEN)
          return wclErrors.WCL_E_INVALID_PROPERTY_VALUE;
        // Resizing pads the encoded name with zero bytes up to the same fixed size HalGetName
        // reads. For example, "Lab" becomes 3 bytes followed by WCL_MAX_BT_NAME_LEN - 1 zeros.
        Array.Resize(ref NameArray, soldeTixLocal.WCL_MAX_BT_NAME_LEN + 2);

        if (BtSetLocalDeviceName(NameArray, out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalTurnOn()
      {
        // Power on and power off share one native switch call, which differs only in the value
        // constant.
        if (BtSetPowerSwitch(WCL_BT_VALUE_ON, out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalTurnOff()
      {
        if (BtSetPowerSwitch(WCL_BT_VALUE_OFF, out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalDiscoverClassic(byte Timeout)
      {
        // The status cell is cleared before each attempt, so a failure code read below always
        // comes from this call.
        Marshal.WriteInt32(FDiscoveringStatus, 0);

        // A pointer-sized unmanaged cell is handed to the stack to receive the device list. It is
        // freed here only on failure; on success it stays allocated under FDevList.
        FDevList = wclHelpers.AllocHGlobal(IntPtr.Size);
        if (FDevList == IntPtr.Zero)
          return wclErrors.WCL_E_OUT_OF_MEMORY;

        // The stack is given the worker's window and FCommonMsg along with the class filter and
        // retry count; the retry count is packed into an IntPtr. The Timeout argument is not
        // passed to the native call.
        if (BtDiscoverRemoteDevice2(FDevList, WCL_BT_CLS_BOTH, FDiscoveringStatus,
          FWnd, FCommonMsg, new IntPtr(BTS_NUMBER_OF_RETRY)))
        {
          return wclErrors.WCL_E_SUCCESS;
        }

        Marshal.FreeHGlobal(FDevList);
        FDevList = IntPtr.Zero;
        // On failure the error is read from the status cell that the native call filled, not from
        // an out parameter.
        return wclDecodeToshibaError(Marshal.ReadInt32(FDiscoveringStatus));
      }

      protected override int HalDiscoverBle(byte Timeout)
      {
        // Only classic discovery is available through this stack, so any BLE request returns the
        // unsupported code.
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override int HalTerminate()
      {
        // Cancels the classic discovery started by HalDiscoverClassic, and maps a native failure
        // in the usual way.
        if (BtCancelDiscoverRemoteDevice(out int Error))
          return wclErrors.WCL_E_SUCCESS;
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalEnumPairedDevices(out long[] Devices)
      {
        // Devices stays null, not an empty array, when the stack returns no buffer or a zero
        // count, even though the method reports success.
        Devices = null;

        System.Runtime.InteropServices.ComTypes.FILETIME LastSeen = new System.Runtime.InteropServices.ComTypes.FILETIME();

        int Error;
        uint Num = 0;
        IntPtr Buffer = IntPtr.Zero;
        // The request selects paired devices only, and LastSeen is passed as a default-constructed
        // FILETIME.
        if (BtGetRemoteDeviceList2(BTDI_PAIRED, LastSeen, out Num, out Buffer, out Error))
        {
          if (Buffer != IntPtr.Zero)
          {
            if (Num > 0)
            {
              Devices = new long[Num];

              // The buffer is walked as a packed array of BTDEVINFO with a stride of
              // Marshal.SizeOf. For example, with three entries of size S, the reads happen at
              // Buffer, Buffer+S and Buffer+2S.
              Type T = typeof(BTDEVINFO);
              int Size = Marshal.SizeOf(T);
              IntPtr Ptr = Buffer;
              for (uint i = 0; i < Num; i++)
              {
                BTDEVINFO DevInfo = (BTDEVINFO)Marshal.PtrToStructure(Ptr, T);
                Ptr = wclHelpers.IncPtr(Ptr, Size);

                Devices[i] = wclConvertAddress(DevInfo.BdAddr);
              }
            }

            // The buffer is allocated by the stack, so it is released with BtMemFree after all
            // addresses are copied out. This happens even when the count is zero.
            BtMemFree(Buffer);
          }
          return wclErrors.WCL_E_SUCCESS;
        }
        else
          return wclDecodeToshibaError(Error);
      }

      protected override int HalEnumConnectedDevices(out long[] Devices)
      {
        Devices = null;

        IntPtr Buffer = IntPtr.Zero;
        // A failed query returns the decoded error before any buffer handling, leaving Devices
        // null.
        if (!BtGetConnectedDeviceList2(out Buffer, out int Error)) {
          return wclDecodeToshibaError(Error);
        }

        if (Buffer != IntPtr.Zero)
        {
          // The list object is built from the native buffer, and its dwDevNum and BtConnectDev
          // entries supply the addresses. Those entries are converted into managed longs before
          // the buffer is freed.
          BTCONNECTDEVLIST DeviceList = new BTCONNECTDEVLIST(Buffer);
          if (DeviceList.dwDevNum > 0)
          {
            List<long> List1 = new List<long>();
            for (uint i = 0; i < DeviceList.dwDevNum; i++)
              List1.Add(wclConvertAddress(DeviceList.BtConnectDev[i].BdAddr));
            Devices = List1.ToArray();
          }

          // The free happens after the addresses are copied, because the list object reads from
          // this buffer.
          BtMemFree(Buffer);
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      protected override int HalEnumRemoteServices(long Address, Guid Uuid,
        out soldeTixService[] Services)
      {
        Services = null;

        // The auto-reset event is created for SdpThreadProc to use. It exists only for the
        // duration of this call and is closed before returning.
        FSdpEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
        if (FSdpEvent == IntPtr.Zero)
          return soldeTixManager.WCL_E_BLUETOOTH_RADIO_CANNOT_CREATE_EVENT;

        // This code is returned when the thread cannot be created; the event is still closed on
        // that path.
        int Res = soldeTixManager.WCL_E_BLUETOOTH_RADIO_CANNOT_START_THREAD;
        Thread T;
        try { T = new Thread(SdpThreadProc); }
        catch { T = null; }
        if (T != null)
        {
          // Inputs and outputs travel through instance fields that are set before Start, so
          // SdpThreadProc reads this request. These fields are shared, so only one enumeration can
          // run at a time per instance.
          FSdpUuid = Uuid;
          FSdpResult = wclErrors.WCL_E_SUCCESS;
          FSdpServices = null;
          FSdpAddress = Address;

          T.Start();
          // Join makes the call synchronous: the caller blocks until the SDP thread has stored
          // FSdpResult and FSdpServices.
          T.Join();

          // Services is assigned only on success; on failure the caller gets null together with
          // the thread's error code.
          if (FSdpResult == wclErrors.WCL_E_SUCCESS)
            Services = FSdpServices;

          // The field is cleared so the instance keeps no reference to the returned array between
          // calls.
          FSdpServices = null;
          Res = FSdpResult;
        }

        _ = wclWinAPI.CloseHandle(FSdpEvent);
        FSdpEvent = IntPtr.Zero;

        return Res;
      }

      protected override int HalIsRemoteDeviceInRange(long Address, out bool InRange)
      {
        // Range is judged by an SDP search for the L2CAP protocol UUID at the address. Any
        // successful search means in range, and every failure, whatever its cause, reports not in
        // range. The method itself always returns success, so the answer is carried only in
        // InRange.
        InRange = HalEnumRemoteServices(Address, wclUUIDs.L2CAP_PROTOCOL_UUID, out _) ==
          wclErrors.WCL_E_SUCCESS;
        return wclErrors.WCL_E_SUCCESS;
      }
    }
    #endregion
  }
}
