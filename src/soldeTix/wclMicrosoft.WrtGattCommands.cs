/*
 * Runs GATT and connection-parameter operations for one Bluetooth LE device on a dedicated worker
 * thread, using Windows Runtime Bluetooth interfaces. ThreadProc loads WinRT, opens the device by
 * address, hooks its connection events and reads the services once through ConnectToDevice. It
 * then signals FResultEvent and enters the ProcessCommands loop. Requests cross threads through
 * shared fields: FCommand picks the operation, FCommandParam holds one of the command classes for
 * inputs and outputs, and ExecuteCommand signals FCommandEvent and waits for FResultEvent before
 * returning FResult. Session events post a max-PDU-size message to the receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;//ComVisible
using System.Net.Sockets;//AddressFamily
using System.Net;//AddressFamily
using wclCommon;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    #region Gatt Session Events

    private partial class wclWrtGattSessionMaxPduSizeChanged : IGattSessionEventHandler
    {
      /// <summary>
      /// Called when the GATT session reports a new maximum PDU size. It resolves the device
      /// address from the sending session and posts a message carrying that address to FReceiver.
      /// It always returns 0, so WinRT sees the notification as handled.
      /// </summary>
      public int Invoke([In, MarshalAs(UnmanagedType.Interface)] IGattSession sender,
        [In, MarshalAs(UnmanagedType.Interface)] wclWinRT.IInspectable e)
      {
        long Address;
        wclWinRtGetLeDeviceAddress(sender, out Address);
        wclMessage Message = new soldeTixLeMaxPduSizeChangedMessage(soldeTixApi.baMicrosoft, Address);
        // The message is posted rather than handled here, so the receiver processes it on its own
        // side instead of on the WinRT callback thread.
        FReceiver.Post(Message, false);
        // Release follows Post, so this method keeps no hold on the message once it has been
        // handed over.
        Message.Release();
        return 0;
      }

      public wclWrtGattSessionMaxPduSizeChanged(wclMessageReceiver Receiver)
        : base()
      {
        // A receiver is required because Invoke posts to it unconditionally. A null receiver fails
        // here at registration rather than later inside the callback.
        if (Receiver == null) throw new wclECritical("Receiver parameter is NULL!");
        FReceiver = Receiver;
      }
    }
    #endregion

    #region BluetoothLE Preferred Connection Parameters class

    /// <summary>
    /// A COM-visible object that WinRT reads custom preferred connection parameters from.
    /// ExecSetConnectionParamsByValue builds one and passes it to
    /// RequestPreferredConnectionParameters. The four values are checked once in the constructor
    /// and never change after that.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None),
      ComDefaultInterface(typeof(IBluetoothLEPreferredConnectionParameters))]
    private class soldeTixLECustomPreferredConnectionParameters : IBluetoothLEPreferredConnectionParameters
    {
      private ushort FLinkTimeout;
      private ushort FConnectionLatency;
      private ushort FMinConnectionInterval;
      private ushort FMaxConnectionInterval;

      /// <summary>
      /// The IInspectable members report E_NOTIMPL. Only the four parameter getters return data.
      /// </summary>
      public int GetIids([Out] out uint iidCount, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids)
      {
        iidCount = 0;
        iids = null;
        return wclWinRT.E_NOTIMPL;
      }

      public int GetRuntimeClassName(out IntPtr className)
      {
        className = IntPtr.Zero;
        return wclWinRT.E_NOTIMPL;
      }

      public int GetTrustLevel(out wclWinRT.TrustLevel trust)
      {
        // The out value is set to FullTrust, but the method still returns E_NOTIMPL.
        trust = wclWinRT.TrustLevel.FullTrust;
        return wclWinRT.E_NOTIMPL;
      }

      /// <summary>
      /// Each getter returns the value stored by the constructor with S_OK, and never fails.
      /// </summary>
      public int get_LinkTimeout(out ushort value)
      {
        value = FLinkTimeout;
        return wclWinRT.S_OK;
      }

      public int get_ConnectionLatency(out ushort value)
      {
        value = FConnectionLatency;
        return wclWinRT.S_OK;
      }

      public int get_MinConnectionInterval(out ushort value)
      {
        value = FMinConnectionInterval;
        return wclWinRT.S_OK;
      }

      public int get_MaxConnectionInterval(out ushort value)
      {
        value = FMaxConnectionInterval;
        return wclWinRT.S_OK;
      }

      /// <summary>
      /// Rejects values outside the allowed ranges with wclEInvalidArgument, so no object with
      /// unchecked values can exist. Example: Min 24, Max 40, latency 0, timeout 400 passes every
      /// check. Min 40 with Max 24 passes both range checks but fails the Min &lt;= Max check.
      /// </summary>
      public soldeTixLECustomPreferredConnectionParameters(ushort LinkTimeout, ushort ConnectionLatency,
        ushort MinConnectionInterval, ushort MaxConnectionInterval)
      {
        // Both interval bounds share the inclusive range 6..3200, so 6 and 3200 are accepted and 5
        // or 3201 are rejected.
        if ((MinConnectionInterval < 6) || (MinConnectionInterval > 3200))
        {
          throw new wclEInvalidArgument("Min connection interval must be in range from 6 to 3200.");
        }
        if ((MaxConnectionInterval < 6) || (MaxConnectionInterval > 3200))
        {
          throw new wclEInvalidArgument("Max connection interval must be in range from 6 to 3200.");
        }
        if (MinConnectionInterval > MaxConnectionInterval)
        {
          throw new wclEInvalidArgument("The Min connection interval must be less or equal to the Max connection interval.");
        }
        // Latency is only capped at 499 from above, because a ushort can never be negative.
        if (ConnectionLatency > 499)
        {
          throw new wclEInvalidArgument("The Connection latency must be less or equal to 499");
        }
        // The link timeout has a higher lower bound than the intervals: 10..3200 inclusive.
        if ((LinkTimeout < 10) || (LinkTimeout > 3200))
        {
          throw new wclEInvalidArgument("The Link timeout must be in range from 10 to 3200.");
        }

        // The fields are assigned only after every check has passed.
        FLinkTimeout = LinkTimeout;
        FConnectionLatency = ConnectionLatency;
        FMinConnectionInterval = MinConnectionInterval;
        FMaxConnectionInterval = MaxConnectionInterval;
      }
    }
    #endregion

    #region IWclDeviceInfo Command Classes
    /// <summary>
    /// Command payload for reading the device's services. Flag is the input, and Services is filled
    /// by the worker thread; it stays null when no service could be returned.
    /// </summary>
    private class wclWrtGattReadServicesCmd
    {
      public wclGattOperationFlag Flag;
      public wclGattService[] Services;

      public wclWrtGattReadServicesCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Command payload for reading the services included in Service. Service is matched by its
    /// Handle.
    /// </summary>
    private class wclWrtGattReadIncludedServicesCmd
    {
      public wclGattOperationFlag Flag;
      public wclGattService Service;
      public wclGattService[] Services;

      public wclWrtGattReadIncludedServicesCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Command payload for listing the characteristics of Service. On success the result lands in
    /// Characteristics.
    /// </summary>
    private class wclWrtGattReadCharacteristicsCmd
    {
      public wclGattOperationFlag Flag;
      public wclGattService Service;
      public wclGattCharacteristic[] Characteristics;

      public wclWrtGattReadCharacteristicsCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Shared by the characteristic read and write commands. A read fills Value, and a write sends
    /// Value.
    /// </summary>
    private class wclWrtGattCharacteristicValueCmd
    {
      public wclGattOperationFlag Flag;
      public wclGattProtectionLevel Protection;
      public wclGattCharacteristic Characteristic;
      public byte[] Value;

      public wclWrtGattCharacteristicValueCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Handle is filled by a successful subscribe and must be passed back unchanged to unsubscribe.
    /// It stays IntPtr.Zero if the subscribe fails.
    /// </summary>
    private class wclWrtGattSubscribeCmd
    {
      public wclGattCharacteristic Characteristic;
      public IntPtr Handle = IntPtr.Zero;

      public wclWrtGattSubscribeCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Command payload for listing the descriptors of Characteristic, found through its
    /// ServiceHandle and Handle.
    /// </summary>
    private class wclWrtGattReadDescriptorsCmd
    {
      public wclGattOperationFlag Flag;
      public wclGattCharacteristic Characteristic;
      public wclGattDescriptor[] Descriptors;

      public wclWrtGattReadDescriptorsCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Shared by the descriptor read and write commands. The descriptor is found by three handles:
    /// service, characteristic and descriptor.
    /// </summary>
    private class wclWrtGattDescriptorValueCmd
    {
      public wclGattOperationFlag Flag;
      public wclGattProtectionLevel Protection;
      public wclGattDescriptor Descriptor;
      public wclGattDescriptorValue Value;

      public wclWrtGattDescriptorValueCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Output of the get-connection-parameters command. The three fields are written only when
    /// every getter succeeded.
    /// </summary>
    private class soldeTixLeConnectionParametersCmd
    {
      public ushort Interval;
      public ushort Latency;
      public ushort Timeout;

      public soldeTixLeConnectionParametersCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Input for requesting one of the predefined parameter sets.
    /// </summary>
    private class soldeTixLeConnectionParametersTypeCmd
    {
      public soldeTixLeConnectionParametersType Type;

      public soldeTixLeConnectionParametersTypeCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Input for requesting custom parameter values. The values are checked by
    /// soldeTixLECustomPreferredConnectionParameters.
    /// </summary>
    private class soldeTixLeConnectionParametersValueCmd
    {
      public soldeTixLeConnectionParametersValue Value;

      public soldeTixLeConnectionParametersValueCmd()
        : base()
      {
      }
    }

    /// <summary>
    /// Output of the get-max-PDU-size command.
    /// </summary>
    private class soldeTixLeMaxPduSizeCmd
    {
      public UInt16 Size;

      public soldeTixLeMaxPduSizeCmd()
        : base()
      {
      }
    }
    #endregion

    #region WRT GATT Device Thread
    private partial class wclWrtGattDevice
    {
      /// <summary>
      /// Bluetooth address used to open the device in ThreadProc.
      /// </summary>
      private long FAddress;
      /// <summary>
      /// When true, ConnectToDevice skips its initial service read.
      /// </summary>
      private bool FConnectOnRead;
      /// <summary>
      /// Required device interface. ThreadProc fails with 331871 if the device does not expose it.
      /// </summary>
      private IBluetoothLEDevice3 FDevice;
      /// <summary>
      /// Optional newer device interface. When it is null, the connection-parameter commands return
      /// 331871.
      /// </summary>
      private IBluetoothLEDevice6 FDevice6;
      private wclMessageReceiver FReceiver;
      /// <summary>
      /// When true, the first service read at connect time bypasses the cache.
      /// </summary>
      private bool FWasPaired;
      private wclWinRT.EventRegistrationToken FMaxPduSizeChanged;
      /// <summary>
      /// Records whether the PDU handler was registered, so ReleaseSession removes the token only
      /// when it is valid.
      /// </summary>
      private bool FMaxPduSizeChangedSet;
      /// <summary>
      /// Taken from the first service returned by a service read. It stays null until a read finds
      /// at least one service.
      /// </summary>
      private IGattSession FSession;
      /// <summary>
      /// Cache of wrapped services that every lookup and read command works from. ClearServices
      /// destroys and empties it.
      /// </summary>
      private List<wclWrtGattService> FServices;
      private Thread FThread;
      /// <summary>
      /// Written by the worker thread and read by the caller after FResultEvent is signaled, both
      /// for startup and for each command.
      /// </summary>
      private int FResult;
      private IntPtr FResultEvent;
      /// <summary>
      /// The operation code for the next command. It is reset to 0 after each command runs.
      /// </summary>
      private byte FCommand;
      private IntPtr FCommandEvent;
      /// <summary>
      /// Holds the command object for the current FCommand. Each Exec method casts it to the type
      /// it expects.
      /// </summary>
      private object FCommandParam;
      private object FCS;

      /// <summary>
      /// Maps a preferred-parameters request status to this library's result codes. Success becomes
      /// 0, and any status not listed falls through to 331969.
      /// </summary>
      private int DecodeParamsRequestStatus(BluetoothLEPreferredConnectionParametersRequestStatus Status)
      {
        switch (Status)
        {
          case BluetoothLEPreferredConnectionParametersRequestStatus.BluetoothLEPreferredConnectionParametersRequestStatus_Success:
            return 0;
          case BluetoothLEPreferredConnectionParametersRequestStatus.BluetoothLEPreferredConnectionParametersRequestStatus_DeviceNotAvailable:
            return 331868;
          case BluetoothLEPreferredConnectionParametersRequestStatus.BluetoothLEPreferredConnectionParametersRequestStatus_AccessDenied:
            return 331799;
          default: return 331969;
        }
      }

      /// <summary>
      /// Destroys every cached service wrapper before emptying the list, so no wrapper outlives the
      /// cache.
      /// </summary>
      private void ClearServices()
      {
        if (FServices.Count > 0)
        {
          foreach (wclWrtGattService Service in FServices) Service.Destroy();
          FServices.Clear();
        }
      }

      /// <summary>
      /// Obtains the GATT session only once per device, because later calls return at once while
      /// FSession is set. The session comes through the newer service interface. If the service
      /// does not expose that interface, FSession stays null and the PDU command later returns
      /// 331871.
      /// </summary>
      private void SetSession(IGattDeviceService Service)
      {
        if (FSession == null)
        {
          IGattDeviceService3 Service3;
          try
          {
            // A failed cast and an exception during it both leave Service3 null. Either way, no
            // session is taken.
            Service3 = Service as IGattDeviceService3;
          }
          catch
          {
            Service3 = null;
          }
          if (Service3 != null)
          {
            if (wclHelpers.Succeeded(Service3.get_Session(out FSession)))
            {
              wclWrtGattSessionMaxPduSizeChanged Handler = new wclWrtGattSessionMaxPduSizeChanged(FReceiver);
              // The PDU handler is registered only when the session was obtained. Its success is
              // recorded so the token is removed only if it was really added.
              FMaxPduSizeChangedSet = wclHelpers.Succeeded(FSession.add_MaxPduSizeChanged(Handler,
                out FMaxPduSizeChanged));
            }
          }
        }
      }

      /// <summary>
      /// Unregisters the PDU handler and clears the token and flag, so a later SetSession starts
      /// clean. Setting FSession to null is what lets SetSession run again.
      /// </summary>
      private void ReleaseSession()
      {
        if (FSession != null)
        {
          if (FMaxPduSizeChangedSet)
          {
            FSession.remove_MaxPduSizeChanged(FMaxPduSizeChanged);
            FMaxPduSizeChanged.value = 0;
            FMaxPduSizeChangedSet = false;
          }
          FSession = null;
        }
      }

      /// <summary>
      /// Fills FServices from the device and returns 0 or an error code. Cached flags reuse a
      /// non-empty list: with goNone and 3 services already loaded, it returns 0 at once.
      /// goReadFromDevice always reloads. The list is cleared before the request, so any failure
      /// leaves it empty.
      /// </summary>
      private int DoReadServices(wclGattOperationFlag Flag)
      {
        if ((Flag != wclGattOperationFlag.goReadFromDevice) && (FServices.Count > 0))
        {
          return 0;
        }

        int Res;

        ClearServices();

        BluetoothCacheMode CacheMode;
        // goReadFromDevice asks for Uncached data. Any other flag, apart from goNone which uses
        // the call without a cache mode, asks for Cached data.
        if (Flag == wclGattOperationFlag.goReadFromDevice)
        {
          CacheMode = BluetoothCacheMode.BluetoothCacheMode_Uncached;
        }
        else
        {
          CacheMode = BluetoothCacheMode.BluetoothCacheMode_Cached;
        }

        IGattDeviceServicesAsyncOperation Operation;
        if (Flag == wclGattOperationFlag.goNone)
        {
          Res = FDevice.GetGattServicesAsync(out Operation);
        }
        else
        {
          Res = FDevice.GetGattServicesWithCacheModeAsync(CacheMode, out Operation);
        }
        if (wclHelpers.Failed(Res))
        {
          // The asynchronous request could not be started.
          return 331816;
        }

        wclWinRT.IAsyncInfo Info;
        try
        {
          Info = Operation as wclWinRT.IAsyncInfo;
        }
        catch
        {
          Info = null;
        }
        // Result 331817 is used when the operation cannot be waited on as IAsyncInfo.
        if (Info == null)
        {
          Res = 331817;
        }
        else
        {
          // Blocks this worker thread until the asynchronous operation ends.
          Res = wclWinRT.WaitAsync(Info);
          if (Res != 0)
          {
            int ErrorCode;
            // A failed wait is turned into an ATT-based code when the operation reports a failing
            // error code. Otherwise the wait's own result is kept.
            if (wclHelpers.Succeeded(Info.get_ErrorCode(out ErrorCode)) && wclHelpers.Failed(ErrorCode))
            {
              Res = wclMicrosoft.wclMsDecodeAttErrorCode(ErrorCode);
            }
          }
          else
          {
            IGattDeviceServicesResult Result;
            Res = Operation.GetResults(out Result);
            if (wclHelpers.Failed(Res))
            {
              Res = 331818;
            }
            else
            {
              GattCommunicationStatus CommunicationStatus;
              Res = Result.get_Status(out CommunicationStatus);
              if (wclHelpers.Failed(Res))
              {
                Res = 331818;
              }
              else
              {
                Res = wclMsDecodeCommunicationStatus(CommunicationStatus);
                // Two communication results are translated further: 327701 becomes 331794, and
                // 331910 is replaced by the protocol error taken from the result.
                if (Res == 327701)
                {
                  Res = 331794;
                }
                else if (Res == 331910)
                {
                  Res = wclMsGetProtocolError(Result);
                }
                if (Res == 0)
                {
                  IGattDeviceServiceVectorView Services;
                  Res = Result.get_Services(out Services);
                  if (wclHelpers.Failed(Res))
                  {
                    Res = 331818;
                  }
                  else if (Services != null)
                  {
                    uint Count;
                    Res = Services.get_Size(out Count);
                    if (wclHelpers.Failed(Res))
                    {
                      Res = 331903;
                    }
                    else
                    {
                      if (Count > 0)
                      {
                        for (uint I = 0; I < Count; I++)
                        {
                          IGattDeviceService Service;
                          Res = Services.GetAt(I, out Service);
                          // A service whose GetAt fails is skipped, and the rest are still added.
                          // Res is forced back to 0 after the loop.
                          if (wclHelpers.Succeeded(Res))
                          {
                            if (I == 0)
                            {
                              // Only the first service supplies the session, and SetSession
                              // ignores later calls once FSession is set.
                              SetSession(Service);
                            }
                            wclWrtGattService WrtService = new wclWrtGattService(FReceiver, FDevice, Service);
                            FServices.Add(WrtService);
                          }
                        }
                      }
                      Res = 0;
                    }
                  }
                  else
                  {
                    Res = 0;
                  }
                }
              }
            }
          }
          // Info is closed on every path that obtained it, success or failure.
          Info.Close();
        }
        return Res;
      }

      /// <summary>
      /// Reads or reuses the services, then copies each wrapper's data into a new array. Wrappers
      /// whose Get fails are left out. The result is 0 even when no service could be copied, and in
      /// that case Services stays null.
      /// </summary>
      private int InternalReadServices(wclGattOperationFlag Flag, out wclGattService[] Services)
      {
        Services = null;

        int Res = DoReadServices(Flag);
        if (Res != 0)
        {
          return Res;
        }

        if (FServices.Count > 0)
        {
          foreach (wclWrtGattService Service in FServices)
          {
            wclGattService MyService;
            Res = Service.Get(out MyService);
            if (Res == 0)
            {
              int Index = 0;
              if (Services == null)
              {
                Services = new wclGattService[1];
              }
              else
              {
                Index = Services.Length;
                // The array grows by one slot per copied service. With 3 services it ends with
                // Length 3.
                Array.Resize(ref Services, Index + 1);
              }
              Services[Index] = MyService;
            }
          }
        }

        return 0;
      }

      /// <summary>
      /// Finds the wrapper whose service Handle matches. It looks at top-level services first and
      /// then asks each one to search deeper through FindService. It reads services with goNone, so
      /// an already loaded list is reused. It returns 331785 when nothing matches.
      /// </summary>
      private int FindService(UInt16 Handle, out wclWrtGattService Service)
      {
        Service = null;

        int Res = DoReadServices(wclGattOperationFlag.goNone);
        if (Res != 0)
        {
          return Res;
        }

        if (FServices.Count > 0)
        {
          foreach (wclWrtGattService Next in FServices)
          {
            wclGattService MyService;
            Res = Next.Get(out MyService);
            if ((Res == 0) && (MyService.Handle == Handle))
            {
              Service = Next;
              break;
            }
          }
        }

        // The nested search runs only when no top-level service matched.
        if ((Service == null) && (FServices.Count > 0))
        {
          foreach (wclWrtGattService Next in FServices)
          {
            Res = Next.FindService(Handle, out Service);
            if ((Res == 0) && (Service != null))
            {
              break;
            }
          }
        }

        if (Service == null)
        {
          return 331785;
        }

        return 0;
      }

      /// <summary>
      /// Performs the startup service read, which sets FResult for ThreadProc. A previously paired
      /// device is first read uncached. On failure it is read again through goNone, unless the code
      /// was 331807 or 331799. For example, an uncached read returning 331816 is retried, while one
      /// returning 331807 is not retried and is reported as 331868. Any failure leaves the cache
      /// empty.
      /// </summary>
      private void ConnectToDevice()
      {
        if (!FConnectOnRead)
        {
          wclGattOperationFlag Flag = wclGattOperationFlag.goNone;
          if (FWasPaired)
          {
            Flag = wclGattOperationFlag.goReadFromDevice;
          }

          wclGattService[] Services;
          FResult = InternalReadServices(Flag, out Services);
          if ((Flag == wclGattOperationFlag.goReadFromDevice) && (FResult != 0) &&
            (FResult != 331807) &&
            (FResult != 331799))
          {
            FResult = InternalReadServices(wclGattOperationFlag.goNone, out Services);
          }
          if (FResult == 331807)
          {
            FResult = 331868;
          }
          if (FResult != 0)
          {
            ClearServices();
          }
        }
      }

      private void ExecReadServices()
      {
        wclWrtGattReadServicesCmd Cmd = (wclWrtGattReadServicesCmd)FCommandParam;
        // Writes the result array straight into the command object, so the caller reads it after
        // ExecuteCommand returns.
        FResult = InternalReadServices(Cmd.Flag, out Cmd.Services);
      }

      private void ExecReadIncludedServices()
      {
        wclWrtGattReadIncludedServicesCmd Cmd = (wclWrtGattReadIncludedServicesCmd)FCommandParam;
        wclWrtGattService Service;
        // Every command that targets a service, characteristic or descriptor starts with
        // FindService. That call may load services if the cache is empty.
        FResult = FindService(Cmd.Service.Handle, out Service);
        if (FResult == 0)
        {
          FResult = Service.ReadIncludedServices(Cmd.Flag, out Cmd.Services);
        }
      }

      private void ExecReadCharacteristics()
      {
        wclWrtGattReadCharacteristicsCmd Cmd = (wclWrtGattReadCharacteristicsCmd)FCommandParam;
        wclWrtGattService Service;
        FResult = FindService(Cmd.Service.Handle, out Service);
        if (FResult == 0)
        {
          FResult = Service.ReadCharacteristics(Cmd.Flag, out Cmd.Characteristics);
        }
      }

      private void ExecReadCharacteristicValue()
      {
        wclWrtGattCharacteristicValueCmd Cmd = (wclWrtGattCharacteristicValueCmd)FCommandParam;
        wclWrtGattService Service;
        FResult = FindService(Cmd.Characteristic.ServiceHandle, out Service);
        if (FResult == 0)
        {
          wclWrtGattCharacteristic Characteristic;
          FResult = Service.FindCharacteristic(Cmd.Characteristic.Handle, out Characteristic);
          if (FResult == 0)
          {
            // The characteristic is matched by its own Handle inside the service found by
            // ServiceHandle.
            FResult = Characteristic.ReadValue(Cmd.Flag, Cmd.Protection, out Cmd.Value);
          }
        }
      }

      private void ExecWriteCharacteristicValue()
      {
        wclWrtGattCharacteristicValueCmd Cmd = (wclWrtGattCharacteristicValueCmd)FCommandParam;
        wclWrtGattService Service;
        FResult = FindService(Cmd.Characteristic.ServiceHandle, out Service);
        if (FResult == 0)
        {
          wclWrtGattCharacteristic Characteristic;
          FResult = Service.FindCharacteristic(Cmd.Characteristic.Handle, out Characteristic);
          if (FResult == 0)
          {
            // IsWritableWithoutResponse from the caller's characteristic data is passed to the
            // write along with Value.
            FResult = Characteristic.WriteValue(Cmd.Protection, Cmd.Characteristic.IsWritableWithoutResponse, Cmd.Value);
          }
        }
      }

      private void ExecSubscribe()
      {
        wclWrtGattSubscribeCmd Cmd = (wclWrtGattSubscribeCmd)FCommandParam;
        wclWrtGattService Service;
        FResult = FindService(Cmd.Characteristic.ServiceHandle, out Service);
        if (FResult == 0)
        {
          wclWrtGattCharacteristic Characteristic;
          FResult = Service.FindCharacteristic(Cmd.Characteristic.Handle, out Characteristic);
          if (FResult == 0)
          {
            FResult = Characteristic.Subscribe();
            if (FResult == 0)
            {
              // The GCHandle keeps the subscribed wrapper reachable and turns it into an IntPtr
              // for the caller. ExecUnsubscribe depends on getting that same pointer back.
              GCHandle Handle = GCHandle.Alloc(Characteristic);
              Cmd.Handle = GCHandle.ToIntPtr(Handle);
            }
          }
        }
      }

      private void ExecUnsubscribe()
      {
        wclWrtGattSubscribeCmd Cmd = (wclWrtGattSubscribeCmd)FCommandParam;
        // Recovers the wrapper from the handle made by ExecSubscribe. It does not search by
        // handles, because the characteristic is known directly.
        GCHandle Handle = GCHandle.FromIntPtr(Cmd.Handle);
        wclWrtGattCharacteristic Characteristic = Handle.Target as wclWrtGattCharacteristic;
        FResult = Characteristic.Unsubscribe();
        // The handle is freed only after Unsubscribe has used its target.
        Handle.Free();
      }

      private void ExecReadDescriptors()
      {
        wclWrtGattReadDescriptorsCmd Cmd = (wclWrtGattReadDescriptorsCmd)FCommandParam;
        wclWrtGattService Service;
        FResult = FindService(Cmd.Characteristic.ServiceHandle, out Service);
        if (FResult == 0)
        {
          wclWrtGattCharacteristic Characteristic;
          FResult = Service.FindCharacteristic(Cmd.Characteristic.Handle, out Characteristic);
          if (FResult == 0)
          {
            FResult = Characteristic.ReadDescriptors(Cmd.Flag, out Cmd.Descriptors);
          }
        }
      }

      private void ExecReadDescriptorValue()
      {
        wclWrtGattDescriptorValueCmd Cmd = (wclWrtGattDescriptorValueCmd)FCommandParam;
        wclWrtGattService Service;
        FResult = FindService(Cmd.Descriptor.ServiceHandle, out Service);
        if (FResult == 0)
        {
          wclWrtGattCharacteristic Characteristic;
          // The descriptor is located in three steps: service by ServiceHandle, characteristic by
          // CharacteristicHandle, then descriptor by its own Handle.
          FResult = Service.FindCharacteristic(Cmd.Descriptor.CharacteristicHandle, out Characteristic);
          if (FResult == 0)
          {
            wclWrtGattDescriptor Descriptor;
            FResult = Characteristic.FindDescriptor(Cmd.Descriptor.Handle, out Descriptor);
            if (FResult == 0)
            {
              FResult = Descriptor.ReadValue(Cmd.Flag, Cmd.Protection, out Cmd.Value);
            }
          }
        }
      }

      private void ExecWriteDescriptorValue()
      {
        wclWrtGattDescriptorValueCmd Cmd = (wclWrtGattDescriptorValueCmd)FCommandParam;
        wclWrtGattService Service;
        FResult = FindService(Cmd.Descriptor.ServiceHandle, out Service);
        if (FResult == 0)
        {
          wclWrtGattCharacteristic Characteristic;
          FResult = Service.FindCharacteristic(Cmd.Descriptor.CharacteristicHandle, out Characteristic);
          if (FResult == 0)
          {
            wclWrtGattDescriptor Descriptor;
            FResult = Characteristic.FindDescriptor(Cmd.Descriptor.Handle, out Descriptor);
            if (FResult == 0)
            {
              FResult = Descriptor.WriteValue(Cmd.Protection, Cmd.Value);
            }
          }
        }
      }

      /// <summary>
      /// Reads the current link timeout, latency and interval from the device. The getters run in
      /// that order and stop at the first failure. Any failure yields 331967, and the command
      /// object is left untouched.
      /// </summary>
      private void ExecGetConnectionParams()
      {
        if (FDevice6 == null)
        {
          FResult = 331871;
          return;
        }

        IBluetoothLEConnectionParameters Params;
        int Res = FDevice6.GetConnectionParameters(out Params);
        if (!wclHelpers.Succeeded(Res))
        {
          FResult = 331967;
          return;
        }

        ushort Interval = 0;
        ushort Latency = 0;
        ushort Timeout = 0;

        Res = Params.get_LinkTimeout(out Timeout);
        if (wclHelpers.Succeeded(Res))
        {
          Res = Params.get_ConnectionLatency(out Latency);
        }
        if (wclHelpers.Succeeded(Res))
        {
          Res = Params.get_ConnectionInterval(out Interval);
        }

        if (!wclHelpers.Succeeded(Res))
        {
          FResult = 331967;
          return;
        }

        soldeTixLeConnectionParametersCmd Cmd = (soldeTixLeConnectionParametersCmd)FCommandParam;
        Cmd.Interval = Interval;
        Cmd.Latency = Latency;
        Cmd.Timeout = Timeout;
        FResult = 0;
      }

      /// <summary>
      /// Requests one of the predefined parameter sets through the WinRT statics factory. Example:
      /// a Type that matches no case leaves Res at 0 and Params at null, so FResult becomes 331968.
      /// A factory activation failure leaves its own code in FResult.
      /// </summary>
      private void ExecSetConnectionParamsByType()
      {
        if (FDevice6 == null)
        {
          FResult = 331871;
          return;
        }

        wclWinRT.IInspectable Insp;
        FResult = wclWinRT.ActivateFactory(BluetoothLEPreferredConnectionParametersName,
          typeof(IBluetoothLEPreferredConnectionParametersStatics).GUID, out Insp);
        if (FResult == 0)
        {
          IBluetoothLEPreferredConnectionParametersStatics Statics = Insp as IBluetoothLEPreferredConnectionParametersStatics;
          soldeTixLeConnectionParametersTypeCmd Cmd = (soldeTixLeConnectionParametersTypeCmd)FCommandParam;
          int Res = 0;
          IBluetoothLEPreferredConnectionParameters Params = null;
          switch (Cmd.Type)
          {
            case soldeTixLeConnectionParametersType.ppBalanced:
              Res = Statics.get_Balanced(out Params);
              break;
            case soldeTixLeConnectionParametersType.ppPowerOptimized:
              Res = Statics.get_PowerOptimized(out Params);
              break;
            case soldeTixLeConnectionParametersType.ppThroughputOptimized:
              Res = Statics.get_ThroughputOptimized(out Params);
              break;
          }
          // A failed getter gives 331969. A getter that succeeded but returned no object gives
          // 331968.
          if (wclHelpers.Failed(Res))
          {
            FResult = 331969;
          }
          else if (Params == null)
          {
            FResult = 331968;
          }
          else
          {
            FResult = 0;
          }

          if (FResult == 0)
          {
            IBluetoothLEPreferredConnectionParametersRequest Request;
            Res = FDevice6.RequestPreferredConnectionParameters(Params, out Request);
            if (wclHelpers.Failed(Res))
            {
              FResult = 331969;
              return;
            }

            BluetoothLEPreferredConnectionParametersRequestStatus RequestStatus;
            Res = Request.get_Status(out RequestStatus);
            if (wclHelpers.Failed(Res))
            {
              FResult = 331969;
              return;
            }
            // The final result comes from the request status, so a request that went through but
            // was refused still returns a nonzero code.
            FResult = DecodeParamsRequestStatus(RequestStatus);
          }
        }
      }

      /// <summary>
      /// Sends caller-supplied values as a custom parameter object. The constructor of that object
      /// checks the ranges before anything reaches the device. Request failures map to 331969 just
      /// as in the by-type command.
      /// </summary>
      private void ExecSetConnectionParamsByValue()
      {
        if (FDevice6 == null)
        {
          FResult = 331871;
          return;
        }

        soldeTixLeConnectionParametersValueCmd Cmd = (soldeTixLeConnectionParametersValueCmd)FCommandParam;
        IBluetoothLEPreferredConnectionParameters Params = new soldeTixLECustomPreferredConnectionParameters(
          Cmd.Value.LinkTimeout,
          Cmd.Value.Latency,
          Cmd.Value.MinInterval,
          Cmd.Value.MaxInterval);
        IBluetoothLEPreferredConnectionParametersRequest Request;
        if (wclHelpers.Failed(FDevice6.RequestPreferredConnectionParameters(Params, out Request)))
        {
          FResult = 331969;
          return;
        }

        BluetoothLEPreferredConnectionParametersRequestStatus RequestStatus;
        if (wclHelpers.Failed(Request.get_Status(out RequestStatus)))
        {
          FResult = 331969;
          return;
        }

        FResult = DecodeParamsRequestStatus(RequestStatus);
      }

      /// <summary>
      /// Reads the current maximum PDU size from the session obtained during the service read.
      /// Without a session it returns 331871, and if the read fails it returns 331975.
      /// </summary>
      private void ExecGetMaxPduSize()
      {
        if (FSession == null)
        {
          FResult = 331871;
          return;
        }

        soldeTixLeMaxPduSizeCmd Cmd = (soldeTixLeMaxPduSizeCmd)FCommandParam;
        if (wclHelpers.Failed(FSession.get_MaxPduSize(out Cmd.Size)))
        {
          FResult = 331975;
          return;
        }
        FResult = 0;
      }

      /// <summary>
      /// The worker thread's command loop. It handles one command per FCommandEvent signal, then
      /// signals FResultEvent so the waiting caller can read FResult. Command 1 releases the
      /// session, clears the services and ends the loop. Command 0 does nothing, and any other
      /// unknown code gives 331871.
      /// </summary>
      private void ProcessCommands()
      {
        bool Done = false;

        while (!Done)
        {
          wclWinAPI.WaitForSingleObject(FCommandEvent, BT_PORT_ANY);

          // FResult is reset before each command, so results from earlier commands never leak into
          // the next one.
          FResult = 0;
          switch (FCommand)
          {
            case 1:
              ReleaseSession();
              ClearServices();
              Done = true;
              break;
            case 2:
              ExecReadServices();
              break;
            case 3:
              ExecReadIncludedServices();
              break;
            case 4:
              ExecReadCharacteristics();
              break;
            case 5:
              ExecReadCharacteristicValue();
              break;
            case 6:
              ExecWriteCharacteristicValue();
              break;
            case 7:
              ExecSubscribe();
              break;
            case 8:
              ExecUnsubscribe();
              break;
            case 9:
              ExecReadDescriptors();
              break;
            case 10:
              ExecReadDescriptorValue();
              break;
            case 11:
              ExecWriteDescriptorValue();
              break;
            case 12:
              ExecGetConnectionParams();
              break;
            case 13:
              ExecSetConnectionParamsByType();
              break;
            case 14:
              ExecSetConnectionParamsByValue();
              break;
            case 15:
              ExecGetMaxPduSize();
              break;
            case 0:
              break;
            default:
              FResult = 331871;
              break;
          }

          // Clearing FCommand before signaling means that a signal arriving with no new command
          // runs the no-op case 0.
          FCommand = 0;
          wclWinAPI.SetEvent(FResultEvent);
        }
      }

      /// <summary>
      /// Worker thread body. It sets up WinRT and the device and reports startup success or failure
      /// through FResult and FResultEvent. On success it serves commands until command 1, then
      /// unregisters handlers, closes every device interface and unloads WinRT. On startup failure
      /// it undoes each completed step in reverse order.
      /// </summary>
      private void ThreadProc()
      {
        IBluetoothLEDevice Device = null;
        wclWinRT.EventRegistrationToken ConnectionStatusChanged = new wclWinRT.EventRegistrationToken();
        bool ConnectionParametersChangedSet = false;
        wclWinRT.EventRegistrationToken ConnectionParametersChanged = new wclWinRT.EventRegistrationToken();
        FResult = wclWinRT.Load();
        if (FResult == 0)
        {
          FResult = wclWinRtGetLeDeviceInstance(FAddress, out Device);
          if (FResult == 0)
          {
            wclWrtLeDeviceConnectionStatusChanged Handler = new wclWrtLeDeviceConnectionStatusChanged(FReceiver);
            // The connection status handler is registered before the interface casts, so a failure
            // after this point must remove it again.
            if (wclHelpers.Failed(Device.add_ConnectionStatusChanged(Handler, out ConnectionStatusChanged)))
            {
              FResult = 331813;
            }
            else
            {
              try
              {
                FDevice = Device as IBluetoothLEDevice3;
              }
              catch
              {
                FDevice = null;
              }

              if (FDevice == null)
              {
                FResult = 331871;
              }
              else
              {
                try
                {
                  FDevice6 = Device as IBluetoothLEDevice6;
                }
                catch
                {
                  FDevice6 = null;
                }

                // The parameter-change handler is added only when the newer interface exists, and
                // its success is tracked so it is removed only if it was added.
                if (FDevice6 != null)
                {
                  wclWrtLeDeviceConnectionParamsChanged Handler6 = new wclWrtLeDeviceConnectionParamsChanged(FReceiver);
                  ConnectionParametersChangedSet = wclHelpers.Succeeded(FDevice6.add_ConnectionParametersChanged(Handler6,
                    out ConnectionParametersChanged));
                }

                ConnectToDevice();
                // A failed startup read rolls back the optional interface and its handler, so no
                // device interface is kept.
                if (FResult != 0)
                {
                  if (FDevice6 != null)
                  {
                    if (ConnectionParametersChangedSet)
                    {
                      FDevice6.remove_ConnectionParametersChanged(ConnectionParametersChanged);
                      ConnectionParametersChangedSet = false;
                    }
                    FDevice6 = null;
                  }
                  FDevice = null;
                }
              }

              if (FResult != 0)
              {
                Device.remove_ConnectionStatusChanged(ConnectionStatusChanged);
              }
            }

            if (FResult != 0)
            {
              wclWinRT.IClosable Closable;
              try
              {
                Closable = Device as wclWinRT.IClosable;
              }
              catch
              {
                Closable = null;
              }
              if (Closable != null)
              {
                Closable.Close();
              }
            }
          }

          // WinRT is unloaded only when setup failed after the load succeeded. On success it stays
          // loaded until the command loop ends.
          if (FResult != 0)
          {
            wclWinRT.Unload();
          }
        }

        // Signaled on both success and failure, so whoever waits for startup can read FResult in
        // either case.
        wclWinAPI.SetEvent(FResultEvent);

        // The command loop and the cleanup after it run only when startup succeeded. On failure
        // the thread ends after the signal.
        if (FResult == 0)
        {
          ProcessCommands();

          wclWinRT.IClosable Closable;
          if (FDevice6 != null)
          {
            if (ConnectionParametersChangedSet)
            {
              FDevice6.remove_ConnectionParametersChanged(ConnectionParametersChanged);
            }
            try
            {
              Closable = FDevice6 as wclWinRT.IClosable;
            }
            catch
            {
              Closable = null;
            }
            if (Closable != null)
            {
              Closable.Close();
            }
            FDevice6 = null;
          }
          try
          {
            Closable = FDevice as wclWinRT.IClosable;
          }
          catch
          {
            Closable = null;
          }
          if (Closable != null)
          {
            Closable.Close();
          }
          FDevice = null;
          // The status handler is removed from the base device object it was registered on, before
          // that object is closed.
          Device.remove_ConnectionStatusChanged(ConnectionStatusChanged);
          try
          {
            Closable = Device as wclWinRT.IClosable;
          }
          catch
          {
            Closable = null;
          }
          if (Closable != null)
          {
            Closable.Close();
          }

          // Runs after every interface has been closed and cleared, just before WinRT is unloaded.
          wclMicrosoft.ForceGcCollect();
          wclWinRT.Unload();
        }
      }

      /// <summary>
      /// Hands the prepared command to the worker thread and blocks until that thread signals
      /// completion, then returns its FResult. FCommand and FCommandParam must be set before this
      /// call, because it does not set them.
      /// </summary>
      private int ExecuteCommand()
      {
        wclWinAPI.SetEvent(FCommandEvent);
        wclWinAPI.WaitForSingleObject(FResultEvent, BT_PORT_ANY);
        return FResult;
      }
    }
    #endregion
  }
}
