/*
 * Declares private COM interop interfaces for GATT reads in both directions: a client reading a
 * value or its client characteristic configuration descriptor, and a server answering a remote
 * read. Each asynchronous step pairs an operation interface, with put_Completed, get_Completed and
 * GetResults, with a completion handler whose Invoke gets the operation and an AsyncStatus. On the
 * server side, control runs from IGattReadRequestedEventArgs through GetRequestAsync and its
 * operation to an IGattReadRequest. That request is answered with RespondWithValue or
 * RespondWithProtocolError. As in the rest of the partial wclMicrosoft class, methods return
 * HRESULTs as ints and follow native vtable order.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{
  partial class wclMicrosoft
  {
    /// <summary>
    /// Pending client read of a value. The caller registers a handler with put_Completed, and after
    /// that handler reports completion, GetResults gives the IGattReadResult.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("d40432a8-1e14-51d0-b49b-ae2ce1aa05e5")]
    private interface IGattReadAsyncOperation
    {
      /// <summary>
      /// IInspectable prefix. SizeParamIndex 0 sizes the Guid array from iidCount.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out][MarshalAs(UnmanagedType.U4)] out uint iidCount, 
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The handler is passed as an interface pointer, so a managed object implementing
      /// IGattReadAsyncOperationCompletedHandler reaches the runtime through a COM-callable
      /// wrapper.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In][MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadAsyncOperationCompletedHandler handler);

      /// <summary>
      /// Returns the handler registered through put_Completed.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([Out] [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattReadAsyncOperationCompletedHandler handler);

      /// <summary>
      /// Meant for use after the completion handler has fired with a finished status. Check the
      /// HRESULT before touching results.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([Out] [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattReadResult results);
    }

    /// <summary>
    /// Invoked with the read operation and its status. Check status before calling GetResults on
    /// asyncInfo, because only a completed operation has results.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("d8992aa0-eac2-55b7-92c5-894886beb0ca")]
    private interface IGattReadAsyncOperationCompletedHandler
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadAsyncOperation asyncInfo, [In][MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Same operation shape as IGattReadAsyncOperation, but GetResults yields the descriptor result
    /// instead of a value buffer.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("cf4444cc-4077-5719-8366-46e86b983685")]
    private interface IGattReadClientCharacteristicConfigurationDescriptorAsyncOperation
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out] [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In][MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadClientCharacteristicConfigurationDescriptorAsyncOperationCompletedHandler handler);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([Out][MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattReadClientCharacteristicConfigurationDescriptorAsyncOperationCompletedHandler handler);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([Out][MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattReadClientCharacteristicConfigurationDescriptorResult results);
    }

    /// <summary>
    /// Completion callback for the descriptor read. status arrives as a 32-bit AsyncStatus.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("98f9a6f3-4d29-5351-8b12-751dc977a331")]
    private interface IGattReadClientCharacteristicConfigurationDescriptorAsyncOperationCompletedHandler
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadClientCharacteristicConfigurationDescriptorAsyncOperation asyncInfo, [In][MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Both getters return 32-bit enums. Read the descriptor value only after checking get_Status.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("63A66F09-1AEA-4C4C-A50F-97BAE474B348")]
    private interface IGattReadClientCharacteristicConfigurationDescriptorResult
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out] [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The communication status is marshaled as U4 to match the native enum width.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Status([Out][MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus value);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ClientCharacteristicConfigurationDescriptor([Out][MarshalAs(UnmanagedType.U4)] out GattClientCharacteristicConfigurationDescriptorValue value);
    }

    /// <summary>
    /// Server-side read request from a remote client. Offset and length say which part of the value
    /// is wanted, and the request is answered with a buffer or a protocol error byte.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("F1DD6535-6ACD-42A6-A4BB-D789DAE0043E")]
    private interface IGattReadRequest
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out] [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// Offset and Length come back as 32-bit unsigned values.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Offset([Out][MarshalAs(UnmanagedType.U4)] out uint value);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Length([Out][MarshalAs(UnmanagedType.U4)] out uint value);

      /// <summary>
      /// Current request state, as a 32-bit GattRequestState.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_State([Out][MarshalAs(UnmanagedType.U4)] out GattRequestState value);

      /// <summary>
      /// Subscribes to state changes. Keep the returned token, because remove_StateChanged needs
      /// that same token to unsubscribe.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int add_StateChanged([In][MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadRequestStateChangedEventHandler handler, out EventRegistrationToken token);

      /// <summary>
      /// The token is passed by value, exactly as add_StateChanged produced it.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int remove_StateChanged([In] EventRegistrationToken token);

      /// <summary>
      /// Answers the read with the data in an IBuffer.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int RespondWithValue([In][MarshalAs(UnmanagedType.Interface)] IBuffer value);

      /// <summary>
      /// Answers with an error code, a byte of the same width the IGattProtocolErrorStatics getters
      /// return.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int RespondWithProtocolError([In][MarshalAs(UnmanagedType.U1)] byte protocolError);
    }

    /// <summary>
    /// Operation returned by GetRequestAsync on IGattReadRequestedEventArgs. Its GetResults yields
    /// the IGattReadRequest to answer.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4732cec2-d943-5ceb-8281-8d54a21b9a45")]
    private interface IGattReadRequestAsyncOperation
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out] [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In][MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadRequestAsyncOperationCompletedHandler handler);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([Out] [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattReadRequestAsyncOperationCompletedHandler handler);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([Out] [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattReadRequest results);
    }

    /// <summary>
    /// Completion callback for GetRequestAsync. Check status before reading the request from
    /// asyncInfo.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("31823848-3ab2-547a-8303-964dcc377c9c")]
    private interface IGattReadRequestAsyncOperationCompletedHandler
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadRequestAsyncOperation asyncInfo, [In][MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Receives the request whose state changed and an IGattRequestStateChangedEventArgs. It is
    /// registered through add_StateChanged.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0246e199-5199-5bdb-919d-8544ce30fd71")]
    private interface IGattReadRequestStateChangedEventHandler
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadRequest sender, [In] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattRequestStateChangedEventArgs e);
    }

    /// <summary>
    /// Event data for an incoming read. It exposes the session, a deferral and GetRequestAsync,
    /// which starts the chain that leads to an IGattReadRequest.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("93497243-F39C-484B-8AB6-996BA486CFA3")]
    private interface IGattReadRequestedEventArgs
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out] [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Session([Out] [MarshalAs(UnmanagedType.Interface)] out IGattSession value);

      /// <summary>
      /// Returns a deferral of the IDeferral type declared in wclCommon.wclWinRT, not one from this
      /// class.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetDeferral([Out] [MarshalAs(UnmanagedType.Interface)] out wclCommon.wclWinRT.IDeferral value);

      /// <summary>
      /// Starts fetching the request asynchronously. Completion is reported through
      /// IGattReadRequestAsyncOperationCompletedHandler.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRequestAsync([Out][MarshalAs(UnmanagedType.Interface)] out IGattReadRequestAsyncOperation operation);
    }

    /// <summary>
    /// Outcome of a client read: a 32-bit communication status and the value as an IBuffer. Check
    /// the status before reading the buffer.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("63A66F08-1AEA-4C4C-A50F-97BAE474B348")]
    private interface IGattReadResult
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out] [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Status([Out][MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus value);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Value([Out] [MarshalAs(UnmanagedType.Interface)] out IBuffer value);
    }

    /// <summary>
    /// Extra result interface with its own IID, queried separately from IGattReadResult. Its only
    /// own member is the protocol error.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A10F50A0-FB43-48AF-BAAA-638A5C6329FE")]
    private interface IGattReadResult2
    {
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([Out] [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([Out][MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([Out][MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The protocol error comes back typed as a plain object, so no specific interface is bound
      /// for it here.
      /// </summary>
      [MethodImplAttribute(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ProtocolError([Out] [MarshalAs(UnmanagedType.Interface)] out object value);
    }
  }
}
