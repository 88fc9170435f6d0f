using System;
using System.Runtime.InteropServices;

namespace wclCommon;

public static partial class wclWinRT
{
  /// <summary>
  /// Values are implicit, so they run 0 through 8 in declaration order: PlainSocket is 0 and Tls12
  /// is 8. The number crosses the ABI as a uint, so reordering or inserting a member changes what
  /// native code receives.
  /// </summary>
  public enum SocketProtectionLevel : uint
  {
    /// <summary>
    /// Zero, which is also the value a default-initialized field of this enum holds.
    /// </summary>
    SocketProtectionLevel_PlainSocket,
    SocketProtectionLevel_Ssl,
    SocketProtectionLevel_SslAllowNullEncryption,
    SocketProtectionLevel_BluetoothEncryptionAllowNullAuthentication,
    SocketProtectionLevel_BluetoothEncryptionWithAuthentication,
    SocketProtectionLevel_Ssl3AllowWeakEncryption,
    SocketProtectionLevel_Tls10,
    SocketProtectionLevel_Tls11,
    SocketProtectionLevel_Tls12
  }

  /// <summary>
  /// Implicit numbering gives Normal 0 and LowLatency 1; the uint base keeps the enum four bytes
  /// wide.
  /// </summary>
  public enum SocketQualityOfService : uint
  {
    SocketQualityOfService_Normal,
    SocketQualityOfService_LowLatency
  }

  /// <summary>
  /// The type of every GetTrustLevel out parameter here, marshalled as four unsigned bytes; values
  /// run 0, 1, 2 in order.
  /// </summary>
  public enum TrustLevel : uint
  {
    /// <summary>
    /// Value 0; ShortReference reports this level.
    /// </summary>
    BaseTrust,
    PartialTrust,
    FullTrust
  }

  /// <summary>
  /// Read and set through IDataWriter's encoding property as U4; Utf8 is 0, Utf16LE 1 and Utf16BE
  /// 2.
  /// </summary>
  public enum UnicodeEncoding : uint
  {
    UnicodeEncoding_Utf8,
    UnicodeEncoding_Utf16LE,
    UnicodeEncoding_Utf16BE
  }

  /// <summary>
  /// Windows.Foundation.TimeSpan as the ABI lays it out: one signed 64-bit count of 100-nanosecond
  /// ticks, so one second is 10,000,000 and one millisecond 10,000. Inside wclWinRT this name hides
  /// System.TimeSpan, so code here that wants the framework type has to qualify it.
  /// </summary>
  public struct TimeSpan
  {
    /// <summary>
    /// Forced to an eight-byte integer so the struct has exactly the size native code reads by
    /// value, as in ITimeSpanReference.get_Value and IDataWriter.WriteTimeSpan.
    /// </summary>
    [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I8)]
    public long Duration;
  }

  /// <summary>
  /// Three states numbered 0, 1, 2 by declaration order, uint-based like the other enums here.
  /// </summary>
  public enum WebAccountState : uint
  {
    WebAccountState_None,
    WebAccountState_Connected,
    WebAccountState_Error
  }

  #region WinRT ABI (ms-winrt)
  // Windows Runtime ABI as the wclMicrosoft pieces call it (inspectable.h, asyncinfo.h, eventtoken.h,
  // robuffer.h, windows.foundation.h, windows.foundation.collections.h, windows.storage.streams.h,
  // windows.devices.enumeration.h, windows.networking.h): interfaces in the ABI vtable order.

  public enum AsyncStatus : uint
  {
    /// <summary>
    /// The operation is still running; a polling caller keeps waiting while get_Status reads this
    /// value.
    /// </summary>
    Started = 0,
    /// <summary>
    /// The state in which a caller reads the outcome through the operation's GetResults.
    /// </summary>
    Completed = 1,
    /// <summary>
    /// Reached after cancellation, for instance following IAsyncInfo.Cancel; a caller treats it as
    /// having no result.
    /// </summary>
    Canceled = 2,
    /// <summary>
    /// On this state IAsyncInfo.get_ErrorCode gives the failing HRESULT.
    /// </summary>
    Error = 3
  }

  /// <summary>
  /// Sequential layout with one 64-bit field matches the native token: add_ methods fill it and the
  /// matching remove_ method takes it back by value to unregister the same handler.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct EventRegistrationToken
  {
    /// <summary>
    /// Opaque to the caller: only the event source that issued it gives it meaning, so it is stored
    /// and passed back unchanged.
    /// </summary>
    [MarshalAs(UnmanagedType.I8)]
    public Int64 value;
  }

  /// <summary>
  /// Windows.Foundation.DateTime as passed by value, for example to IDataWriter.WriteDateTime;
  /// inside wclWinRT this name hides System.DateTime, so framework dates must be written with a
  /// qualified name.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct DateTime
  {
    /// <summary>
    /// Count of 100-nanosecond ticks as a signed 64-bit value; ten million ticks make one second.
    /// </summary>
    [MarshalAs(UnmanagedType.I8)]
    public Int64 UniversalTime;
  }

  /// <summary>
  /// Declared IUnknown-based so the runtime supplies QueryInterface, AddRef and Release as slots 0
  /// to 2 and these three methods take slots 3 to 5; the other IInspectable-derived interfaces copy
  /// the same three declarations at their top for the same slot alignment.
  /// </summary>
  [ComImport]
  [Guid("af86e2e0-b12d-4c6a-9c5a-d7aa65101e90")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IInspectable
  {
    /// <summary>
    /// SizeParamIndex = 0 tells the marshaller that iidCount holds the element count of the
    /// returned Guid array.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    /// <summary>
    /// The class name comes back as a raw HSTRING handle; no string conversion is done, so a caller
    /// turns it into text and releases it with the Windows string functions.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
  }

  /// <summary>
  /// Status interface shared by WinRT async actions and operations; a caller queries it from an
  /// operation object to read state and error, cancel, or close. With IUnknown's three slots and
  /// the three IInspectable ones before it, get_Id lands in slot 6.
  /// </summary>
  [ComImport]
  [Guid("00000036-0000-0000-c000-000000000046")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IAsyncInfo
  {
    /// <summary>
    /// Removing these three IInspectable entries would shift get_Id and every later call onto the
    /// wrong native function.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Slot 6: a number identifying the operation.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Id([MarshalAs(UnmanagedType.U4)] out UInt32 id);

    /// <summary>
    /// Slot 7: the current AsyncStatus; a polling caller loops while it reads Started.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Status([MarshalAs(UnmanagedType.U4)] out AsyncStatus status);

    /// <summary>
    /// Slot 8: the HRESULT behind an Error status, read as signed four bytes so failure codes,
    /// which have the high bit set, show up as negative numbers.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_ErrorCode([MarshalAs(UnmanagedType.I4)] out Int32 errorCode);

    /// <summary>
    /// Slot 9: requests cancellation; the final state is still read through get_Status.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Cancel();

    /// <summary>
    /// Slot 10: releases the operation's results, so under the WinRT async pattern it comes after
    /// they have been read.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Close();
  }

  // Windows::Storage::Streams::IBufferByteAccess (robuffer.h): an IUnknown interface.
  [ComImport]
  [Guid("905a0fef-bc53-11df-8c49-001e4fc686da")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IBufferByteAccess
  {
    /// <summary>
    /// The only method after IUnknown's three slots, since this interface does not derive from
    /// IInspectable. It yields a raw pointer to the first byte of the buffer's storage, usable only
    /// while a reference to that buffer is held; the filled bytes are the first get_Length of them.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Buffer([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);
  }

  /// <summary>
  /// IReference&lt;Int16&gt;, a boxed optional Int16; ShortReference implements it so a managed
  /// value can be passed where WinRT expects this reference.
  /// </summary>
  [ComImport]
  [Guid("6ec9e41b-6709-5647-9918-a1270110fc4e")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IShortReference
  {
    /// <summary>
    /// IInspectable slots, matched by ShortReference's public methods of the same names.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Slot 6: the boxed value as a two-byte signed integer.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Value([MarshalAs(UnmanagedType.I2)] out Int16 value);
  }

  /// <summary>
  /// Same layout as IShortReference with a four-byte value, the IReference&lt;Int32&gt; form a
  /// boxed map entry can be queried for.
  /// </summary>
  [ComImport]
  [Guid("548cefbd-bc8a-5fa0-8df2-957440fc8bf4")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IIntReference
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Slot 6 returns the boxed value as a four-byte signed integer.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Value([MarshalAs(UnmanagedType.I4)] out Int32 value);
  }

  /// <summary>
  /// IReference&lt;Byte&gt;: the same three IInspectable slots and a one-byte value.
  /// </summary>
  [ComImport]
  [Guid("e5198cc8-2873-55f5-b0a1-84ff9e4aad62")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IByteReference
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// U1 keeps the out value to a single unsigned byte.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Value([MarshalAs(UnmanagedType.U1)] out Byte value);
  }

  /// <summary>
  /// IReference&lt;TimeSpan&gt;; its value is the wclWinRT TimeSpan struct, not System.TimeSpan.
  /// </summary>
  [ComImport]
  [Guid("604d0c4c-91de-5c2a-935f-362f13eaf800")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ITimeSpanReference
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// No MarshalAs is needed: the struct's single I8 field is copied as eight bytes. Converting is
    /// a matter of ticks, e.g. a Duration of 25,000,000 is 2.5 seconds.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Value(out TimeSpan value);
  }

  /// <summary>
  /// Read-only vector of IBuffer items; after the IInspectable slots come GetAt, get_Size, IndexOf
  /// and GetMany in that fixed ABI order.
  /// </summary>
  [ComImport]
  [Guid("fd944562-11d6-5eab-bd72-701993b68fac")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IBufferVectorView
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Valid indexes run 0 to size minus one; because of PreserveSig an index outside that range
    /// surfaces as a failure HRESULT, not an exception.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.Interface)] out IBuffer item);

    /// <summary>
    /// Element count, the bound for GetAt loops.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

    /// <summary>
    /// found is a one-byte WinRT boolean; index means something only when found is true.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 IndexOf([In][MarshalAs(UnmanagedType.Interface)] IBuffer item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out bool found);

    /// <summary>
    /// The caller allocates items with capacity entries (SizeParamIndex = 1 points at capacity) and
    /// actual reports how many were filled; startIndex 4 and capacity 10 on a six-item view fill 2.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetMany([In][MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In][MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IBuffer[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
  }

  /// <summary>
  /// Read-only map from HSTRING keys to boxed values, the type the Properties getters of the device
  /// interfaces return.
  /// </summary>
  [ComImport]
  [Guid("bb78502a-f79d-54fa-92c9-90c5039fdf7e")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IHSTRINGMapView
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// key is a raw HSTRING the caller creates and frees; value comes back as an object which, for
    /// scalar entries, can be cast to an IReference interface such as IIntReference to read it.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Lookup([In][MarshalAs(UnmanagedType.SysInt)] IntPtr key, [MarshalAs(UnmanagedType.Interface)] out object value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

    /// <summary>
    /// Lets a caller test for a key before Lookup, whose failure on a missing key would otherwise
    /// only show as an HRESULT.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 HasKey([In][MarshalAs(UnmanagedType.SysInt)] IntPtr key, [MarshalAs(UnmanagedType.U1)] out bool found);

    /// <summary>
    /// Divides the view in two; both halves have the same interface type, so they can be split
    /// again.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Split([MarshalAs(UnmanagedType.Interface)] out IHSTRINGMapView first, [MarshalAs(UnmanagedType.Interface)] out IHSTRINGMapView second);
  }

  /// <summary>
  /// Mutable vector of Guid values; the methods follow IVector's ABI order, so SetAt, InsertAt and
  /// the rest must keep this sequence.
  /// </summary>
  [ComImport]
  [Guid("482e676d-b913-5ec1-afa8-5f96922e94ae")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IGUIDVector
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Guid travels as its 16-byte struct without extra MarshalAs.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index, out Guid item);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

    /// <summary>
    /// Read-only view returned as a raw interface pointer whose reference the caller owns.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetView([MarshalAs(UnmanagedType.SysInt)] out IntPtr view);

    /// <summary>
    /// Linear search; index is meaningful only when found is true.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 IndexOf([In] Guid item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out bool found);

    /// <summary>
    /// Replaces an existing element, so index must be below the current size.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 SetAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index, [In] Guid item);

    /// <summary>
    /// Inserts before index and shifts later items up by one.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 InsertAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index, [In] Guid item);

    /// <summary>
    /// Removes the element and shifts later items down by one.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 RemoveAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Append([In] Guid item);

    /// <summary>
    /// Removes the last element; on an empty vector the failure comes back as the HRESULT.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 RemoveAtEnd();

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Clear();

    /// <summary>
    /// Same fill pattern as the buffer view's GetMany: a caller-sized array, capacity as its
    /// length, actual as the filled count.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetMany([In][MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In][MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In, Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Guid[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);

    /// <summary>
    /// Replaces the whole contents with count items from the array, so count should equal
    /// items.Length since native code reads count elements.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 ReplaceAll([In][MarshalAs(UnmanagedType.U4)] UInt32 count, [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Guid[] items);
  }

  /// <summary>
  /// Read-only map from UInt32 keys to IBuffer values.
  /// </summary>
  [ComImport]
  [Guid("57dc41e6-8b4d-5910-9703-d7c668436852")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IUInt32BufferMapView
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// The key is passed by value as four bytes; value is the buffer stored under it.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Lookup([In][MarshalAs(UnmanagedType.U4)] UInt32 key, [MarshalAs(UnmanagedType.Interface)] out IBuffer value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 HasKey([In][MarshalAs(UnmanagedType.U4)] UInt32 key, [MarshalAs(UnmanagedType.U1)] out bool found);

    /// <summary>
    /// Splits the map into two views of the same type.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Split([MarshalAs(UnmanagedType.Interface)] out IUInt32BufferMapView first, [MarshalAs(UnmanagedType.Interface)] out IUInt32BufferMapView second);
  }

  /// <summary>
  /// IIterable&lt;HSTRING&gt;, the type the device statics take as additionalProperties, a sequence
  /// of property names.
  /// </summary>
  [ComImport]
  [Guid("e2fcc7c1-3bfc-5a0b-b2b0-72e769d1cb7e")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IIterableHString
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Begins iteration by returning an iterator positioned on the first element.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 First([MarshalAs(UnmanagedType.Interface)] out IIteratorHString first);
  }

  /// <summary>
  /// Iterator over HSTRING items; a walk checks get_HasCurrent, reads get_Current, then calls
  /// MoveNext until it reports false.
  /// </summary>
  [ComImport]
  [Guid("8c304ebb-6615-50a4-8829-879ecd443236")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IIteratorHString
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Current element as a raw HSTRING.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Current([MarshalAs(UnmanagedType.SysInt)] out IntPtr current);

    /// <summary>
    /// False once the iterator has moved past the last element, and from the start on an empty
    /// sequence.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_HasCurrent([MarshalAs(UnmanagedType.U1)] out bool hasCurrent);

    /// <summary>
    /// Advances and reports in the same call whether there is now a current element.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 MoveNext([MarshalAs(UnmanagedType.U1)] out bool hasCurrent);

    /// <summary>
    /// Fills up to capacity handles (SizeParamIndex = 0 here, as there is no start index) and
    /// advances past them; actual gives how many were written.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetMany([In][MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt, SizeParamIndex = 0)] IntPtr[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
  }

  /// <summary>
  /// Close-only interface that a stream, writer or other closable WinRT object can be queried for.
  /// </summary>
  [ComImport]
  [Guid("30d5a829-7fa4-4026-83bb-d75bae4ea99e")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IClosable
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Slot 6, straight after the IInspectable slots.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Close();
  }

  /// <summary>
  /// WinRT byte buffer: this interface exposes only sizes, and the bytes themselves are reached by
  /// querying the same object for IBufferByteAccess.
  /// </summary>
  [ComImport]
  [Guid("905a0fe0-bc53-11df-8c49-001e4fc686da")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IBuffer
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Total bytes the storage can hold.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Capacity([MarshalAs(UnmanagedType.U4)] out UInt32 value);

    /// <summary>
    /// Bytes currently counted as filled, from the start of the storage.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Length([MarshalAs(UnmanagedType.U4)] out UInt32 value);

    /// <summary>
    /// Sets how many bytes count as filled, for instance after writing through the
    /// IBufferByteAccess pointer.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_Length([In][MarshalAs(UnmanagedType.U4)] UInt32 value);
  }

  /// <summary>
  /// DataWriter: stages typed values in memory, then StoreAsync moves them to an attached stream or
  /// DetachBuffer hands them out as an IBuffer. Methods follow the ABI order exactly, and each
  /// write returns an HRESULT the caller checks.
  /// </summary>
  [ComImport]
  [Guid("64b89265-d341-4922-b38a-dd4af8808c4e")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDataWriter
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Bytes written so far that have not yet been stored to a stream.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_UnstoredBufferLength([MarshalAs(UnmanagedType.U4)] out UInt32 value);

    /// <summary>
    /// Encoding used by WriteString and MeasureString.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_UnicodeEncoding([MarshalAs(UnmanagedType.U4)] out UnicodeEncoding value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_UnicodeEncoding([In][MarshalAs(UnmanagedType.U4)] UnicodeEncoding value);

    /// <summary>
    /// Byte order as a raw uint; it governs multi-byte writes such as WriteInt32.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_ByteOrder([MarshalAs(UnmanagedType.U4)] out UInt32 value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_ByteOrder([In][MarshalAs(UnmanagedType.U4)] UInt32 value);

    /// <summary>
    /// Each Write method appends its value's binary form to the pending bytes.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteByte([In][MarshalAs(UnmanagedType.U1)] Byte value);

    /// <summary>
    /// __valueSize should equal value.Length: native code reads that many bytes from the array
    /// pointer. Writing {1, 2, 3} takes a size of 3.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteBytes([In][MarshalAs(UnmanagedType.U4)] UInt32 __valueSize, [In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Byte[] value);

    /// <summary>
    /// Appends the buffer's filled bytes.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteBuffer([In][MarshalAs(UnmanagedType.Interface)] IBuffer buffer);

    /// <summary>
    /// Appends count bytes starting at offset start; start 2 and count 3 copy bytes 2, 3 and 4, so
    /// start plus count must stay within the buffer's length.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteBufferRange([In][MarshalAs(UnmanagedType.Interface)] IBuffer buffer, [In][MarshalAs(UnmanagedType.U4)] UInt32 start, [In][MarshalAs(UnmanagedType.U4)] UInt32 count);

    /// <summary>
    /// One byte, matching the WinRT boolean.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteBoolean([In][MarshalAs(UnmanagedType.U1)] bool value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteGuid([In] Guid value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteInt16([In][MarshalAs(UnmanagedType.I2)] Int16 value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteInt32([In][MarshalAs(UnmanagedType.I4)] Int32 value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteInt64([In][MarshalAs(UnmanagedType.I8)] Int64 value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteUInt16([In][MarshalAs(UnmanagedType.U2)] UInt16 value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteUInt32([In][MarshalAs(UnmanagedType.U4)] UInt32 value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteUInt64([In][MarshalAs(UnmanagedType.U8)] UInt64 value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteSingle([In][MarshalAs(UnmanagedType.R4)] Single value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteDouble([In][MarshalAs(UnmanagedType.R8)] Double value);

    /// <summary>
    /// Takes the wclWinRT DateTime struct, not System.DateTime.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteDateTime([In] DateTime value);

    /// <summary>
    /// Takes the wclWinRT TimeSpan struct.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteTimeSpan([In] TimeSpan value);

    /// <summary>
    /// value is a raw HSTRING; codeUnitCount reports how many code units were written in the
    /// encoding set by put_UnicodeEncoding.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 WriteString([In][MarshalAs(UnmanagedType.SysInt)] IntPtr value, [MarshalAs(UnmanagedType.U4)] out UInt32 codeUnitCount);

    /// <summary>
    /// Gives the count WriteString would report without appending anything, so a caller can write a
    /// length before the text.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 MeasureString([In][MarshalAs(UnmanagedType.SysInt)] IntPtr value, [MarshalAs(UnmanagedType.U4)] out UInt32 codeUnitCount);

    /// <summary>
    /// Starts storing the pending bytes to the attached stream; the async operation comes back as a
    /// raw pointer whose reference the caller owns.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 StoreAsync([MarshalAs(UnmanagedType.SysInt)] out IntPtr operation);

    /// <summary>
    /// Flush of the attached stream, likewise returned as a raw async-operation pointer.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 FlushAsync([MarshalAs(UnmanagedType.SysInt)] out IntPtr operation);

    /// <summary>
    /// Hands the pending bytes out as an IBuffer, the way to obtain them from a writer without an
    /// attached stream.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 DetachBuffer([MarshalAs(UnmanagedType.Interface)] out IBuffer buffer);

    /// <summary>
    /// Releases the writer's hold on its stream so the stream can outlive the writer; returned as a
    /// raw pointer.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 DetachStream([MarshalAs(UnmanagedType.SysInt)] out IntPtr outputStream);
  }

  /// <summary>
  /// One enumerated device; after the IInspectable slots the getters keep the ABI order, and the
  /// string ones return raw HSTRINGs.
  /// </summary>
  [ComImport]
  [Guid("aba0fb95-4398-489d-8e44-e6130927011f")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Device id as an HSTRING, which CreateFromIdAsync takes to look the same device up again.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Id([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Name([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    /// <summary>
    /// Booleans here are one byte, as everywhere in these declarations.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_IsEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_IsDefault([MarshalAs(UnmanagedType.U1)] out bool value);

    /// <summary>
    /// Kept as a raw interface pointer, so the caller queries and releases it itself.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_EnclosureLocation([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    /// <summary>
    /// Map of property names to boxed values; scalar entries are read through the IReference
    /// interfaces above.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Properties([MarshalAs(UnmanagedType.Interface)] out IHSTRINGMapView value);

    /// <summary>
    /// Applies an update delivered by a watcher's Updated event to this object.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Update([In][MarshalAs(UnmanagedType.Interface)] IDeviceInformationUpdate updateInfo);

    /// <summary>
    /// Both thumbnail operations come back as raw pointers the caller manages.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetThumbnailAsync([MarshalAs(UnmanagedType.SysInt)] out IntPtr asyncOp);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetGlyphThumbnailAsync([MarshalAs(UnmanagedType.SysInt)] out IntPtr asyncOp);
  }

  /// <summary>
  /// Second interface of the same device object, reached by querying an IDeviceInformation; it adds
  /// the kind and the pairing entry point.
  /// </summary>
  [ComImport]
  [Guid("f156a638-7997-48d9-a10c-269d46533f48")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformation2
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Kind([MarshalAs(UnmanagedType.U4)] out DeviceInformationKind value);

    /// <summary>
    /// Pairing interface; IDeviceInformationPairing2 is reached by querying this result.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Pairing([MarshalAs(UnmanagedType.Interface)] out IDeviceInformationPairing value);
  }

  /// <summary>
  /// Static factory of the DeviceInformation class, obtained from the runtime's activation factory;
  /// each method starts an async lookup or creates a watcher.
  /// </summary>
  [ComImport]
  [Guid("c17f100e-3a46-4a78-8013-769dc9b97390")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationStatics
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// deviceId is a raw HSTRING owned by the caller; the operation yields one IDeviceInformation.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateFromIdAsync([In][MarshalAs(UnmanagedType.SysInt)] IntPtr deviceId, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformationAsyncOperation asyncOp);

    /// <summary>
    /// additionalProperties names extra properties to load into Properties.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateFromIdAsyncAdditionalProperties([In][MarshalAs(UnmanagedType.SysInt)] IntPtr deviceId, [In][MarshalAs(UnmanagedType.Interface)] IIterableHString additionalProperties, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformationAsyncOperation asyncOp);

    /// <summary>
    /// Enumerates devices; the operation's result is an IDeviceInformationVectorView.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 FindAllAsync([MarshalAs(UnmanagedType.Interface)] out IDeviceInformationCollectionAsyncOperation asyncOp);

    /// <summary>
    /// deviceClass is passed as a raw uint.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 FindAllAsyncDeviceClass([In][MarshalAs(UnmanagedType.U4)] UInt32 deviceClass, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformationCollectionAsyncOperation asyncOp);

    /// <summary>
    /// aqsFilter is an HSTRING AQS query selecting which devices are returned.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 FindAllAsyncAqsFilter([In][MarshalAs(UnmanagedType.SysInt)] IntPtr aqsFilter, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformationCollectionAsyncOperation asyncOp);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 FindAllAsyncAqsFilterAndAdditionalProperties([In][MarshalAs(UnmanagedType.SysInt)] IntPtr aqsFilter, [In][MarshalAs(UnmanagedType.Interface)] IIterableHString additionalProperties, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformationCollectionAsyncOperation asyncOp);

    /// <summary>
    /// The watcher variants mirror the FindAll ones but report through events instead of a single
    /// result.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateWatcher([MarshalAs(UnmanagedType.Interface)] out IDeviceWatcher watcher);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateWatcherDeviceClass([In][MarshalAs(UnmanagedType.U4)] UInt32 deviceClass, [MarshalAs(UnmanagedType.Interface)] out IDeviceWatcher watcher);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateWatcherAqsFilter([In][MarshalAs(UnmanagedType.SysInt)] IntPtr aqsFilter, [MarshalAs(UnmanagedType.Interface)] out IDeviceWatcher watcher);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateWatcherAqsFilterAndAdditionalProperties([In][MarshalAs(UnmanagedType.SysInt)] IntPtr aqsFilter, [In][MarshalAs(UnmanagedType.Interface)] IIterableHString additionalProperties, [MarshalAs(UnmanagedType.Interface)] out IDeviceWatcher watcher);
  }

  /// <summary>
  /// Later statics of the same class that add a DeviceInformationKind to lookups and watchers.
  /// </summary>
  [ComImport]
  [Guid("493b4f34-a84f-45fd-9167-15d1cb1bd1f9")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationStatics2
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Turns a device class into the AQS string the filter-taking methods accept; the returned
    /// HSTRING is the caller's to release.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetAqsFilterFromDeviceClass([In][MarshalAs(UnmanagedType.U4)] UInt32 deviceClass, [MarshalAs(UnmanagedType.SysInt)] out IntPtr aqsFilter);

    /// <summary>
    /// kind says what the id refers to, e.g. DeviceInformationKind_AssociationEndpoint, which is 5.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateFromIdAsyncWithKindAndAdditionalProperties([In][MarshalAs(UnmanagedType.SysInt)] IntPtr deviceId, [In][MarshalAs(UnmanagedType.Interface)] IIterableHString additionalProperties, [In][MarshalAs(UnmanagedType.U4)] DeviceInformationKind kind, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformationAsyncOperation asyncOp);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 FindAllAsyncWithKindAqsFilterAndAdditionalProperties([In][MarshalAs(UnmanagedType.SysInt)] IntPtr aqsFilter, [In][MarshalAs(UnmanagedType.Interface)] IIterableHString additionalProperties, [In][MarshalAs(UnmanagedType.U4)] DeviceInformationKind kind, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformationCollectionAsyncOperation asyncOp);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 CreateWatcherWithKindAqsFilterAndAdditionalProperties([In][MarshalAs(UnmanagedType.SysInt)] IntPtr aqsFilter, [In][MarshalAs(UnmanagedType.Interface)] IIterableHString additionalProperties, [In][MarshalAs(UnmanagedType.U4)] DeviceInformationKind kind, [MarshalAs(UnmanagedType.Interface)] out IDeviceWatcher watcher);
  }

  /// <summary>
  /// Change notice from a watcher's Updated or Removed event: the device id and the changed
  /// properties.
  /// </summary>
  [ComImport]
  [Guid("8f315305-d972-44b7-a37e-9e822c78213b")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationUpdate
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Id of the device the update belongs to, to match against stored IDeviceInformation ids.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Id([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Properties([MarshalAs(UnmanagedType.Interface)] out IHSTRINGMapView value);
  }

  /// <summary>
  /// Read-only vector of devices, the result of the FindAll operations.
  /// </summary>
  [ComImport]
  [Guid("e170688f-3495-5bf6-aab5-9cac17e0f10f")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationVectorView
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// index must be below get_Size.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.Interface)] out IDeviceInformation item);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 IndexOf([In][MarshalAs(UnmanagedType.Interface)] IDeviceInformation item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out bool found);

    /// <summary>
    /// Batch read into a caller-supplied array of capacity entries; actual tells how many are set.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetMany([In][MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In][MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] IDeviceInformation[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
  }

  /// <summary>
  /// IAsyncOperation&lt;DeviceInformation&gt;: the completion handler goes in as a raw pointer, and
  /// GetResults is read once the operation has completed.
  /// </summary>
  [ComImport]
  [Guid("07faa053-eb2f-5cba-b25b-d9d57be6715f")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationAsyncOperation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Sets the completion delegate as a raw interface pointer.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_Completed([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Completed([MarshalAs(UnmanagedType.SysInt)] out IntPtr handler);

    /// <summary>
    /// The device, read after status reaches Completed.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetResults([MarshalAs(UnmanagedType.Interface)] out IDeviceInformation results);
  }

  /// <summary>
  /// IAsyncOperation&lt;DeviceInformationCollection&gt;: the same three members as the
  /// single-device operation, with a vector view as the result.
  /// </summary>
  [ComImport]
  [Guid("45180254-082e-5274-b2e7-ac0517f44d07")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationCollectionAsyncOperation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_Completed([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Completed([MarshalAs(UnmanagedType.SysInt)] out IntPtr handler);

    /// <summary>
    /// Result collection, read through GetAt or GetMany.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetResults([MarshalAs(UnmanagedType.Interface)] out IDeviceInformationVectorView results);
  }

  /// <summary>
  /// Long-lived device watcher: handlers are attached with add_ methods, each returning a token the
  /// matching remove_ method takes back, then Start begins and Stop ends it, with Stopped raised
  /// afterwards.
  /// </summary>
  [ComImport]
  [Guid("c9eab97d-8f6b-4f96-a9f4-abc814e22271")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceWatcher
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// Added delivers each found device as an IDeviceInformation; keep the token for remove_Added.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 add_Added([In][MarshalAs(UnmanagedType.Interface)] IDeviceInformationEventHandler handler, out EventRegistrationToken token);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 remove_Added([In] EventRegistrationToken token);

    /// <summary>
    /// Updated and Removed share the update handler type, both delivering an
    /// IDeviceInformationUpdate.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 add_Updated([In][MarshalAs(UnmanagedType.Interface)] IDeviceInformationUpdateEventHandler handler, out EventRegistrationToken token);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 remove_Updated([In] EventRegistrationToken token);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 add_Removed([In][MarshalAs(UnmanagedType.Interface)] IDeviceInformationUpdateEventHandler handler, out EventRegistrationToken token);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 remove_Removed([In] EventRegistrationToken token);

    /// <summary>
    /// Raised when the initial pass over existing devices is finished.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 add_EnumerationCompleted([In][MarshalAs(UnmanagedType.Interface)] IDeviceWatcherEventHandler handler, out EventRegistrationToken token);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 remove_EnumerationCompleted([In] EventRegistrationToken token);

    /// <summary>
    /// DeviceWatcherStoppedEventHandler implements this handler type and signals its event here.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 add_Stopped([In][MarshalAs(UnmanagedType.Interface)] IDeviceWatcherEventHandler handler, out EventRegistrationToken token);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 remove_Stopped([In] EventRegistrationToken token);

    /// <summary>
    /// Watcher status as a raw uint.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Status([MarshalAs(UnmanagedType.U4)] out UInt32 status);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Start();

    /// <summary>
    /// Requests a stop; completion is reported through Stopped, not by the return of this call.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Stop();
  }

  /// <summary>
  /// Delegate for Added. Delegates derive from IUnknown, so Invoke follows IUnknown's slots
  /// directly with no IInspectable methods before it; a managed class implementing it is passed to
  /// add_Added and called back.
  /// </summary>
  [ComImport]
  [Guid("03c5a07b-990c-5d09-b0b8-5734eaa38222")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationEventHandler
  {
    /// <summary>
    /// An implementation returns 0 to report success to the event source.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IDeviceWatcher sender, [In][MarshalAs(UnmanagedType.Interface)] IDeviceInformation e);
  }

  /// <summary>
  /// Delegate for Updated and Removed; like the other delegates it has no IInspectable slots.
  /// </summary>
  [ComImport]
  [Guid("906f1254-79ad-54fc-93c4-cdb99b437899")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationUpdateEventHandler
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IDeviceWatcher sender, [In][MarshalAs(UnmanagedType.Interface)] IDeviceInformationUpdate e);
  }

  /// <summary>
  /// Delegate for EnumerationCompleted and Stopped; the event argument is a plain IInspectable.
  /// </summary>
  [ComImport]
  [Guid("9234630f-1ff4-54f6-9e3f-ac20369b7725")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceWatcherEventHandler
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IDeviceWatcher sender, [In][MarshalAs(UnmanagedType.Interface)] IInspectable e);
  }

  /// <summary>
  /// Basic pairing state and entry points of a device.
  /// </summary>
  [ComImport]
  [Guid("2c4769f5-f684-40d5-8469-e8dbaab70485")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationPairing
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_IsPaired([MarshalAs(UnmanagedType.U1)] out bool value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_CanPair([MarshalAs(UnmanagedType.U1)] out bool value);

    /// <summary>
    /// Starts pairing with default settings; the result object carries a DevicePairingResultStatus.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 PairAsync([MarshalAs(UnmanagedType.Interface)] out IDevicePairingResultAsyncOperation result);

    /// <summary>
    /// minProtectionLevel is the lowest level the caller accepts.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 PairWithProtectionLevelAsync([In][MarshalAs(UnmanagedType.U4)] DevicePairingProtectionLevel minProtectionLevel, [MarshalAs(UnmanagedType.Interface)] out IDevicePairingResultAsyncOperation result);
  }

  /// <summary>
  /// Extended pairing interface of the same object, adding custom pairing and unpairing.
  /// </summary>
  [ComImport]
  [Guid("f68612fd-0aee-4328-85cc-1c742bb1790d")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationPairing2
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_ProtectionLevel([MarshalAs(UnmanagedType.U4)] out DevicePairingProtectionLevel value);

    /// <summary>
    /// Custom pairing lets the caller answer the ceremony itself through PairingRequested.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Custom([MarshalAs(UnmanagedType.Interface)] out IDeviceInformationCustomPairing value);

    /// <summary>
    /// devicePairingSettings is a raw interface pointer passed through unchanged.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 PairWithProtectionLevelAndSettingsAsync([In][MarshalAs(UnmanagedType.U4)] DevicePairingProtectionLevel minProtectionLevel, [In][MarshalAs(UnmanagedType.SysInt)] IntPtr devicePairingSettings, [MarshalAs(UnmanagedType.Interface)] out IDevicePairingResultAsyncOperation result);

    /// <summary>
    /// Unpairing, whose operation returns its result as a raw pointer.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 UnpairAsync([MarshalAs(UnmanagedType.Interface)] out IDeviceUnpairingResultAsyncOperation result);
  }

  /// <summary>
  /// Custom pairing: the caller registers a PairingRequested handler, then starts a PairAsync
  /// variant with the DevicePairingKinds it can answer.
  /// </summary>
  [ComImport]
  [Guid("85138c02-4ee6-4914-8370-107a39144c0e")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceInformationCustomPairing
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// pairingKindsSupported is a bit mask; offering ConfirmOnly and ProvidePin gives 0x1 | 0x4 =
    /// 0x5.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 PairAsync([In][MarshalAs(UnmanagedType.U4)] DevicePairingKinds pairingKindsSupported, [MarshalAs(UnmanagedType.Interface)] out IDevicePairingResultAsyncOperation result);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 PairWithProtectionLevelAsync([In][MarshalAs(UnmanagedType.U4)] DevicePairingKinds pairingKindsSupported, [In][MarshalAs(UnmanagedType.U4)] DevicePairingProtectionLevel minProtectionLevel, [MarshalAs(UnmanagedType.Interface)] out IDevicePairingResultAsyncOperation result);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 PairWithProtectionLevelAndSettingsAsync([In][MarshalAs(UnmanagedType.U4)] DevicePairingKinds pairingKindsSupported, [In][MarshalAs(UnmanagedType.U4)] DevicePairingProtectionLevel minProtectionLevel, [In][MarshalAs(UnmanagedType.SysInt)] IntPtr devicePairingSettings, [MarshalAs(UnmanagedType.Interface)] out IDevicePairingResultAsyncOperation result);

    /// <summary>
    /// The handler receives each request during pairing; keep the token to remove it later.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 add_PairingRequested([In][MarshalAs(UnmanagedType.Interface)] IDevicePairingRequestedEventHandler handler, out EventRegistrationToken token);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 remove_PairingRequested([In] EventRegistrationToken token);
  }

  /// <summary>
  /// Arguments of one PairingRequested call: the device, the requested ceremony, a PIN where one
  /// applies, and the ways to answer.
  /// </summary>
  [ComImport]
  [Guid("f717fc56-de6b-487f-8376-0180aca69963")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDevicePairingRequestedEventArgs
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_DeviceInformation([MarshalAs(UnmanagedType.Interface)] out IDeviceInformation value);

    /// <summary>
    /// A single DevicePairingKinds value naming the ceremony asked for.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_PairingKind([MarshalAs(UnmanagedType.U4)] out DevicePairingKinds value);

    /// <summary>
    /// PIN as a raw HSTRING.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Pin([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    /// <summary>
    /// Accepts without supplying a PIN.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Accept();

    /// <summary>
    /// Accepts with a caller-supplied PIN passed as a raw HSTRING.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 AcceptWithPin([In][MarshalAs(UnmanagedType.SysInt)] IntPtr pin);

    /// <summary>
    /// Lets the handler return from Invoke before answering; the answer comes later, followed by
    /// IDeferral.Complete.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetDeferral([MarshalAs(UnmanagedType.Interface)] out IDeferral result);
  }

  /// <summary>
  /// Delegate for PairingRequested; Invoke follows IUnknown's slots directly.
  /// </summary>
  [ComImport]
  [Guid("fa65231f-4178-5de1-b2cc-03e22d7702b4")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDevicePairingRequestedEventHandler
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IDeviceInformationCustomPairing sender, [In][MarshalAs(UnmanagedType.Interface)] IDevicePairingRequestedEventArgs e);
  }

  /// <summary>
  /// Outcome of a pairing operation.
  /// </summary>
  [ComImport]
  [Guid("072b02bf-dd95-4025-9b37-de51adba37b7")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDevicePairingResult
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    /// <summary>
    /// A DevicePairingResultStatus, marshalled as four bytes.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Status([MarshalAs(UnmanagedType.U4)] out DevicePairingResultStatus status);

    /// <summary>
    /// Protection level the pairing actually used.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_ProtectionLevelUsed([MarshalAs(UnmanagedType.U4)] out DevicePairingProtectionLevel value);
  }

  /// <summary>
  /// IAsyncOperation&lt;DevicePairingResult&gt;, with the same put_Completed, get_Completed and
  /// GetResults layout as the device operations.
  /// </summary>
  [ComImport]
  [Guid("1002db74-8948-591e-815d-e40b667599a3")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDevicePairingResultAsyncOperation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_Completed([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Completed([MarshalAs(UnmanagedType.SysInt)] out IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetResults([MarshalAs(UnmanagedType.Interface)] out IDevicePairingResult results);
  }

  /// <summary>
  /// Unpairing operation whose result comes back as a raw pointer.
  /// </summary>
  [ComImport]
  [Guid("2bb4df3d-bd7e-5fe0-9020-56dc0d30b935")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceUnpairingResultAsyncOperation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_Completed([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Completed([MarshalAs(UnmanagedType.SysInt)] out IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetResults([MarshalAs(UnmanagedType.SysInt)] out IntPtr results);
  }

  /// <summary>
  /// Device access status with a change event whose handler is passed as a raw pointer.
  /// </summary>
  [ComImport]
  [Guid("0baa9a73-6de5-4915-8ddd-9a0554a6f545")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceAccessInformation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 add_AccessChanged([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler, out EventRegistrationToken cookie);

    /// <summary>
    /// Takes back the cookie add_AccessChanged returned.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 remove_AccessChanged([In] EventRegistrationToken cookie);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_CurrentStatus([MarshalAs(UnmanagedType.U4)] out UInt32 status);
  }

  /// <summary>
  /// Async operation whose result is a four-byte access status.
  /// </summary>
  [ComImport]
  [Guid("c00bc2f2-a7f8-5f3f-80d1-2808ef6bca10")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeviceAccessStatusAsyncOperation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 put_Completed([In][MarshalAs(UnmanagedType.SysInt)] IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Completed([MarshalAs(UnmanagedType.SysInt)] out IntPtr handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetResults([MarshalAs(UnmanagedType.U4)] out UInt32 results);
  }

  /// <summary>
  /// Deferral handed out by GetDeferral; Complete tells the event source the delayed handling is
  /// done.
  /// </summary>
  [ComImport]
  [Guid("d6269732-3b7f-46a7-b40b-4fdca2a2c693")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IDeferral
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 Complete();
  }

  /// <summary>
  /// Network host name whose several string forms come back as raw HSTRINGs.
  /// </summary>
  [ComImport]
  [Guid("bf8ecaad-ed96-49a7-9084-d416cae88dcb")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IHostName
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_IPInformation([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_RawName([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_DisplayName([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_CanonicalName([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);

    /// <summary>
    /// Host-name type as a raw uint.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 get_Type([MarshalAs(UnmanagedType.U4)] out UInt32 value);

    /// <summary>
    /// Compares with another host name; one-byte boolean result.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    Int32 IsEqual([In][MarshalAs(UnmanagedType.Interface)] IHostName hostName, [MarshalAs(UnmanagedType.U1)] out bool isEqual);
  }

  /// <summary>
  /// Bit flags combined with |: None is 0 and each other member is its own bit, from 0x1 up to
  /// 0x20.
  /// </summary>
  public enum DevicePairingKinds : uint
  {
    DevicePairingKinds_None = 0x0,
    DevicePairingKinds_ConfirmOnly = 0x1,
    DevicePairingKinds_DisplayPin = 0x2,
    DevicePairingKinds_ProvidePin = 0x4,
    DevicePairingKinds_ConfirmPinMatch = 0x8,
    DevicePairingKinds_ProvidePasswordCredential = 0x10,
    DevicePairingKinds_ProvideAddress = 0x20
  };

  /// <summary>
  /// Ordered from Default 0 to EncryptionAndAuthentication 3.
  /// </summary>
  public enum DevicePairingProtectionLevel : uint
  {
    DevicePairingProtectionLevel_Default = 0,
    DevicePairingProtectionLevel_None = 1,
    DevicePairingProtectionLevel_Encryption = 2,
    DevicePairingProtectionLevel_EncryptionAndAuthentication = 3
  };

  /// <summary>
  /// Explicit values 0 to 19 fixed to the native numbering; Paired is 0.
  /// </summary>
  public enum DevicePairingResultStatus : uint
  {
    DevicePairingResultStatus_Paired = 0,
    DevicePairingResultStatus_NotReadyToPair = 1,
    DevicePairingResultStatus_NotPaired = 2,
    DevicePairingResultStatus_AlreadyPaired = 3,
    DevicePairingResultStatus_ConnectionRejected = 4,
    DevicePairingResultStatus_TooManyConnections = 5,
    DevicePairingResultStatus_HardwareFailure = 6,
    DevicePairingResultStatus_AuthenticationTimeout = 7,
    DevicePairingResultStatus_AuthenticationNotAllowed = 8,
    DevicePairingResultStatus_AuthenticationFailure = 9,
    DevicePairingResultStatus_NoSupportedProfiles = 10,
    DevicePairingResultStatus_ProtectionLevelCouldNotBeMet = 11,
    DevicePairingResultStatus_AccessDenied = 12,
    DevicePairingResultStatus_InvalidCeremonyData = 13,
    DevicePairingResultStatus_PairingCanceled = 14,
    DevicePairingResultStatus_OperationAlreadyInProgress = 15,
    DevicePairingResultStatus_RequiredHandlerNotRegistered = 16,
    DevicePairingResultStatus_RejectedByHandler = 17,
    DevicePairingResultStatus_RemoteDeviceHasAssociation = 18,
    DevicePairingResultStatus_Failed = 19
  };

  /// <summary>
  /// Explicit values 0 to 9, passed as U4 to the kind-taking statics.
  /// </summary>
  public enum DeviceInformationKind : uint
  {
    DeviceInformationKind_Unknown = 0,
    DeviceInformationKind_DeviceInterface = 1,
    DeviceInformationKind_DeviceContainer = 2,
    DeviceInformationKind_Device = 3,
    DeviceInformationKind_DeviceInterfaceClass = 4,
    DeviceInformationKind_AssociationEndpoint = 5,
    DeviceInformationKind_AssociationEndpointContainer = 6,
    DeviceInformationKind_AssociationEndpointService = 7,
    DeviceInformationKind_DevicePanel = 8,
    DeviceInformationKind_AssociationEndpointProtocol = 9
  };

  // IReference<Int16> passed to WinRT (an optional Int16 value).
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public class ShortReference : IShortReference
  {
    /// <summary>
    /// The value get_Value reports; set in the constructor and not changed afterwards.
    /// </summary>
    private Int16 FValue;

    /// <summary>
    /// The object reaches native code as a COM callable wrapper; ClassInterfaceType.None means that
    /// wrapper exposes IShortReference rather than a generated class interface.
    /// </summary>
    public ShortReference(Int16 Value)
    {
      FValue = Value;
    }

    /// <summary>
    /// Lists only IShortReference's IID, so the count returned is always 1.
    /// </summary>
    public Int32 GetIids(out UInt32 iidCount, out Guid[] iids)
    {
      // typeof(...).GUID reads the Guid attribute on the interface declaration.
      iids = new Guid[] { typeof(IShortReference).GUID };
      iidCount = (UInt32)iids.Length;
      return 0;
    }

    /// <summary>
    /// Gives a zero pointer as the class name and reports success.
    /// </summary>
    public Int32 GetRuntimeClassName(out IntPtr className)
    {
      className = IntPtr.Zero;
      return 0;
    }

    /// <summary>
    /// Reports BaseTrust with success.
    /// </summary>
    public Int32 GetTrustLevel(out TrustLevel trust)
    {
      trust = TrustLevel.BaseTrust;
      return 0;
    }

    /// <summary>
    /// Returns the constructor's value with a success code of 0.
    /// </summary>
    public Int32 get_Value(out Int16 value)
    {
      value = FValue;
      return 0;
    }
  }

  // DeviceWatcher.Stopped handler: sets the event when the watcher has stopped.
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public class DeviceWatcherStoppedEventHandler : IDeviceWatcherEventHandler
  {
    /// <summary>
    /// Event supplied by the creator; Invoke signals it.
    /// </summary>
    private System.Threading.ManualResetEvent FEvent;

    /// <summary>
    /// A null Event is accepted here but would make Invoke throw NullReferenceException.
    /// </summary>
    public DeviceWatcherStoppedEventHandler(System.Threading.ManualResetEvent Event)
    {
      FEvent = Event;
    }

    /// <summary>
    /// Ignores sender and e. Setting a manual-reset event releases any thread waiting on it and
    /// leaves it set until something resets it, so a wait that starts after Stopped fired still
    /// returns at once. Returns 0 for success.
    /// </summary>
    public Int32 Invoke(IDeviceWatcher sender, IInspectable e)
    {
      FEvent.Set();
      return 0;
    }
  }
  #endregion // WinRT ABI (ms-winrt)
}
