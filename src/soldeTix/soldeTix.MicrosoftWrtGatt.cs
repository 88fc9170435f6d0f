/*
 * Wraps WinRT GATT objects for synchronous use. wclWrtGattDescriptor reads and writes a
 * descriptor, starting each WinRT async operation and blocking on it with WaitAsync. It turns raw
 * bytes into the typed fields of wclGattDescriptorValue according to the descriptor's standard
 * UUID. wclWrtGattCharacteristicValueChangedHandler is a COM-callable callback that copies each
 * characteristic notification buffer into a message posted to a receiver. wclWrtGattCharacteristic
 * holds a characteristic, its service, an event registration and its descriptor wrappers. Every
 * async info object that is obtained is closed after waiting, and failed async results are
 * translated through wclMsDecodeAttErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using wclCommon;
using wclCommunication;
using wclWinRT = wclCommon.wclWinRT;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    /// <summary>
    /// Pairs a WinRT descriptor with its owning characteristic. Some descriptor kinds are served
    /// through characteristic APIs rather than the descriptor itself.
    /// </summary>
    private class wclWrtGattDescriptor
    {
      private IGattCharacteristic FCharacteristic;
      private IGattDescriptor FDescriptor;

      /// <summary>
      /// The client configuration is written through the characteristic's dedicated API, so the
      /// protection level is set on the characteristic, not the descriptor.
      /// </summary>
      private int WriteClientConfiguration(wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
      {
        int Result = FCharacteristic.put_ProtectionLevel(wclMicrosoft.wclWrtGattConvertProtection(Protection));
        if (wclHelpers.Failed(Result))
          return wclErrors.WCL_E_GATT_SET_ATTRIBUTE_PROTECTION_LEVEL_FAILED;

        // Builds the flag value from the two subscription booleans. For example, both true gives
        // Notify | Indicate, and both false leaves None, which unsubscribes.
        GattClientCharacteristicConfigurationDescriptorValue Val = GattClientCharacteristicConfigurationDescriptorValue.GattClientCharacteristicConfigurationDescriptorValue_None;
        if (Value.ClientCharacteristicConfiguration.IsSubscribeToNotification)
          Val = Val | GattClientCharacteristicConfigurationDescriptorValue.GattClientCharacteristicConfigurationDescriptorValue_Notify;
        if (Value.ClientCharacteristicConfiguration.IsSubscribeToIndication)
          Val = Val | GattClientCharacteristicConfigurationDescriptorValue.GattClientCharacteristicConfigurationDescriptorValue_Indicate;
        
        IGattCommunicationStatusAsyncOperation AsyncOperation;
        Result = FCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(Val, out AsyncOperation);
        if (wclHelpers.Failed(Result))
          return 331816;

        // This error code is returned if the operation cannot be viewed as IAsyncInfo and so
        // cannot be waited on.
        int Error = 331817;

        wclWinRT.IAsyncInfo AsyncInfo;
        try
        {
          AsyncInfo = AsyncOperation as wclWinRT.IAsyncInfo;
        }
        catch
        {
          AsyncInfo = null;
        }

        if (AsyncInfo != null)
        {
          Error = wclWinRT.WaitAsync(AsyncInfo);
          // A failed wait is replaced by the decoded ATT error only when the async object itself
          // reports a failing error code. Otherwise the WaitAsync error is kept.
          if ((Error != wclErrors.WCL_E_SUCCESS) && wclHelpers.Succeeded(AsyncInfo.get_ErrorCode(out Result)) && wclHelpers.Failed(Result))
            Error = wclMicrosoft.wclMsDecodeAttErrorCode(Result);

          // The async info is closed whether the wait succeeded or not.
          AsyncInfo.Close();
        }

        return Error;
      }

      /// <summary>
      /// The server configuration is written as a 16-bit value through the descriptor, with bit 0
      /// as the broadcast flag. Broadcast true writes 1, otherwise 0.
      /// </summary>
      private int WriteServerConfiguration(wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
      {
        int Result = FDescriptor.put_ProtectionLevel(wclMicrosoft.wclWrtGattConvertProtection(Protection));
        if (wclHelpers.Failed(Result))
          return wclErrors.WCL_E_GATT_SET_ATTRIBUTE_PROTECTION_LEVEL_FAILED;

        ushort BitValue = 0;
        if (Value.ServerCharacteristicConfiguration.IsBroadcast)
          BitValue = 1;

        wclWinRT.IInspectable Instance;
        // A WinRT DataWriter builds the IBuffer that WriteValueAsync requires.
        int Error = wclWinRT.CreateInstance(wclWinRT.cTWinRTDataWriter, 
          typeof(wclWinRT.IDataWriter).GUID, out Instance);
        
        if (Error == wclErrors.WCL_E_SUCCESS)
        {
          wclWinRT.IDataWriter Writer = Instance as wclWinRT.IDataWriter;

          Result = Writer.WriteUInt16(BitValue);
          // A failure to append the value is reported as out of memory.
          if (wclHelpers.Failed(Result))
            Error = wclErrors.WCL_E_OUT_OF_MEMORY;

          else
          {
            wclWinRT.IBuffer Buffer;

            Result = Writer.DetachBuffer(out Buffer);
            if (wclHelpers.Failed(Result))
              Error = wclErrors.WCL_E_WINRT_BUFFER_DETACH_FAILED;

            else
            {
              IGattCommunicationStatusAsyncOperation AsyncOperation;
              Result = FDescriptor.WriteValueAsync(Buffer, out AsyncOperation);
              if (wclHelpers.Failed(Result))
                Error = 331816;

              else
              {
                wclWinRT.IAsyncInfo AsyncInfo;
                try
                {
                  AsyncInfo = AsyncOperation as wclWinRT.IAsyncInfo;
                }
                catch
                {
                  AsyncInfo = null;
                }

                if (AsyncInfo == null)
                  Error = 331817;

                else
                {
                  Error = wclWinRT.WaitAsync(AsyncInfo);

                  if ((Error != wclErrors.WCL_E_SUCCESS) && wclHelpers.Succeeded(AsyncInfo.get_ErrorCode(out Result)) && wclHelpers.Failed(Result))
                    Error = wclMicrosoft.wclMsDecodeAttErrorCode(Result);

                  AsyncInfo.Close();
                }
              }
            }
          }
        }

        return Error;
      }

      /// <summary>
      /// Writes Value.Data unchanged to a custom descriptor through a DataWriter buffer, with the
      /// protection level set on the descriptor.
      /// </summary>
      private int WriteCustom(wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
      {
        // Empty or null data is rejected before any WinRT call is made.
        if ((Value.Data == null) || (Value.Data.Length == 0))
          return wclErrors.WCL_E_INVALID_ARGUMENT;

        int Result = FDescriptor.put_ProtectionLevel(wclMicrosoft.wclWrtGattConvertProtection(Protection));
        if (wclHelpers.Failed(Result))
          return wclErrors.WCL_E_GATT_SET_ATTRIBUTE_PROTECTION_LEVEL_FAILED;

        wclWinRT.IInspectable Instance;
        int Error = wclWinRT.CreateInstance(wclWinRT.cTWinRTDataWriter,
          typeof(wclWinRT.IDataWriter).GUID, out Instance);

        if (Error == wclErrors.WCL_E_SUCCESS)
        {
          wclWinRT.IDataWriter Writer = Instance as wclWinRT.IDataWriter;

          Result = Writer.WriteBytes((uint)Value.Data.Length, Value.Data);
          if (wclHelpers.Failed(Result))
            Error = wclErrors.WCL_E_OUT_OF_MEMORY;

          else
          {
            wclWinRT.IBuffer Buffer;

            Result = Writer.DetachBuffer(out Buffer);
            if (wclHelpers.Failed(Result))
              Error = wclErrors.WCL_E_WINRT_BUFFER_DETACH_FAILED;

            else
            {
              IGattCommunicationStatusAsyncOperation AsyncOperation;
              Result = FDescriptor.WriteValueAsync(Buffer, out AsyncOperation);
              if (wclHelpers.Failed(Result))
                Error = 331816;

              else
              {
                wclWinRT.IAsyncInfo AsyncInfo;
                try
                {
                  AsyncInfo = AsyncOperation as wclWinRT.IAsyncInfo;
                }
                catch
                {
                  AsyncInfo = null;
                }

                if (wclHelpers.Failed(Result))
                  Error = 331817;

                else
                {
                  Error = wclWinRT.WaitAsync(AsyncInfo);

                  if ((Error != wclErrors.WCL_E_SUCCESS) && wclHelpers.Succeeded(AsyncInfo.get_ErrorCode(out Result)) && wclHelpers.Failed(Result))
                    Error = wclMicrosoft.wclMsDecodeAttErrorCode(Result);
                  
                  AsyncInfo.Close();
                }
              }
            }
          }
        }

        return Error;
      }

      /// <summary>
      /// The user description comes from the characteristic's UserDescription property, not from a
      /// descriptor read. The returned HSTRING is converted and then deleted.
      /// </summary>
      private int ReadUserDescription(ref wclGattDescriptorValue Value)
      {
        IntPtr Addr;
        if (wclHelpers.Failed(FCharacteristic.get_UserDescription(out Addr)))
          return 331983;

        Value.UserDescription.Description = wclWinRT.HStringToString(Addr);
        wclWinRT.DeleteHString(Addr);
        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Fills CharacteristicFormat from the first presentation format the characteristic exposes.
      /// Any further formats are ignored.
      /// </summary>
      private int ReadCharacteristicFormat(ref wclGattDescriptorValue Value)
      {
        IGattPresentationFormatVectorView Formats;
        if (wclHelpers.Failed(FCharacteristic.get_PresentationFormats(out Formats)))
          return wclErrors.WCL_E_GATT_GET_CHARACTERISTIC_FORMAT_FAILED;

        // Both a null vector and an empty one return WCL_E_GATT_FORMAT_NOT_FOUND, which ReadValue
        // treats as a cue to read the raw descriptor instead.
        if (Formats == null)
          return wclErrors.WCL_E_GATT_FORMAT_NOT_FOUND;

        int Error = wclErrors.WCL_E_SUCCESS;

        uint Size;
        if (wclHelpers.Failed( Formats.get_Size(out Size)))
          Error = wclErrors.WCL_E_GATT_GET_PRESENTATION_FORMAT_SIZE_FAILED;

        else if (Size == 0)
          Error = wclErrors.WCL_E_GATT_FORMAT_NOT_FOUND;

        else
        {
          IGattPresentationFormat Format;

          if (wclHelpers.Failed(Formats.GetAt(0, out Format)))
            Error = wclErrors.WCL_E_GATT_GET_PRESENTATION_FORMAT_FAILED;

          else
          {
            byte FormatType;
            if (wclHelpers.Failed(Format.get_FormatType(out FormatType)))
              Error = wclErrors.WCL_E_GATT_GET_PRESENTATION_FORMAT_TYPE_FAILED;

            // Each later getter runs only while Error is still success, so the first failing
            // property decides the error code.
            int Exponent = 0;

            if ((Error == wclErrors.WCL_E_SUCCESS) && wclHelpers.Failed(Format.get_Exponent(out Exponent)))
              Error = wclErrors.WCL_E_GATT_GET_PRESENTATION_FORMAT_EXPONENT_FAILED;

            ushort Unit = 0;
            if ((Error == wclErrors.WCL_E_SUCCESS) && wclHelpers.Failed(Format.get_Unit(out Unit)))
              Error = wclErrors.WCL_E_GATT_GET_PRESENTATION_FORMAT_UNIT_FAILED;

            byte NameSpace = 0;
            if ((Error == wclErrors.WCL_E_SUCCESS) && wclHelpers.Failed(Format.get_Namespace(out NameSpace)))
              Error = wclErrors.WCL_E_GATT_GET_PRESENTATION_FORMAT_NAMESPACE_FAILED;

            ushort Description = 0;
            if ((Error == wclErrors.WCL_E_SUCCESS) && wclHelpers.Failed(Format.get_Description(out Description)))
              Error = wclErrors.WCL_E_GATT_GET_PRESENTATION_FORMAT_DESCRIPTOR_FAILED;

            if (Error == wclErrors.WCL_E_SUCCESS)
            {
              Value.CharacteristicFormat.Format = (wclGattPresentationFormat)FormatType;
              // The exponent is fetched as an int and truncated to a byte for storage.
              Value.CharacteristicFormat.Exponent = (byte)Exponent;
              Value.CharacteristicFormat.AUnit = Unit;
              Value.CharacteristicFormat.NameSpace = NameSpace;
              Value.CharacteristicFormat.Description = Description;
            }
          }
        }

        return Error;
      }

      /// <summary>
      /// Reads the raw descriptor value and decodes it by Value.AType. Bytes beyond the fixed part
      /// of each standard layout end up in Value.Data.
      /// </summary>
      private int ReadCustom(wclGattDescriptor Descriptor, wclGattOperationFlag Flag, 
        wclGattProtectionLevel Protection, ref wclGattDescriptorValue Value)
      {
        BluetoothCacheMode CMode;

        // The cache mode applies only when Flag is not goNone. goReadFromDevice forces an uncached
        // read, and any other non-None flag reads from cache.
        if (Flag == wclGattOperationFlag.goReadFromDevice)
          CMode = BluetoothCacheMode.BluetoothCacheMode_Uncached;
        
        else
          CMode = BluetoothCacheMode.BluetoothCacheMode_Cached;

        int Result;
        IGattReadAsyncOperation AsyncOperation;
        // goNone uses the plain ReadValueAsync and leaves the cache choice to WinRT.
        if (Flag == wclGattOperationFlag.goNone)
          Result = FDescriptor.ReadValueAsync(out AsyncOperation);
        else
          Result = FDescriptor.ReadValueWithCacheModeAsync(CMode, out AsyncOperation);

        if (wclHelpers.Failed(Result))
          return 331816;

        // This code is returned if the operation cannot be treated as IAsyncInfo.
        int Error = 331817;

        wclWinRT.IAsyncInfo AsyncInfo;
        try
        {
          AsyncInfo = AsyncOperation as wclWinRT.IAsyncInfo;
        }
        catch
        {
          AsyncInfo = null;
        }

        if (AsyncInfo != null)
        {
          Error = wclWinRT.WaitAsync(AsyncInfo);
          if (Error != wclErrors.WCL_E_SUCCESS)
          {
            if (wclHelpers.Succeeded(AsyncInfo.get_ErrorCode(out Result)) && wclHelpers.Failed(Result))
              Error = wclMicrosoft.wclMsDecodeAttErrorCode(Result);
          }

          else
          {
            IGattReadResult Res;

            // Results are fetched only after a successful wait.
            Result = AsyncOperation.GetResults(out Res);
            if (wclHelpers.Failed(Result))
              Error = wclErrors.WCL_E_GATT_DESCRIPTOR_READ_RESULT_FAILED;

            else
            {
              wclWinRT.IBuffer Buffer;
              Result = Res.get_Value(out Buffer);

              if (wclHelpers.Failed(Result))
                Error = wclErrors.WCL_E_GATT_DESCRIPTOR_READ_RESULT_BUFFER_FAILED;

              else if (Buffer != null)
              {
                uint BuffLen;
                Result = Buffer.get_Length(out BuffLen);

                if (wclHelpers.Failed(Result))
                  Error = wclErrors.WCL_E_GATT_READ_DESCRIPTOR_RESULT_BUFFER_LEGNTH_FAILED;

                else if (BuffLen > 0)
                {
                  wclWinRT.IBufferByteAccess ByteAccess;
                  try
                  {
                    ByteAccess = Buffer as wclWinRT.IBufferByteAccess;
                  }
                  catch
                  {
                    ByteAccess = null;
                  }

                  if (ByteAccess == null)
                    Error = wclErrors.WCL_E_GATT_IBUFFEBYTEACCESS_NOT_SUPPORTED;

                  else
                  {
                    IntPtr Ptr;
                    Result = ByteAccess.Buffer(out Ptr);

                    if (wclHelpers.Failed(Result))
                      Error = wclErrors.WCL_E_GATT_IBUFFEBYTEACCESS_READ_BUFFER_FAILED;

                    else if (Ptr != IntPtr.Zero)
                    {
                      // DataOfs counts how many leading bytes the typed decode consumed. The
                      // remaining bytes become Value.Data.
                      uint DataOfs = 0;

                      // The native buffer is copied into a managed array before decoding.
                      byte[] Bytes = new byte[BuffLen];
                      Marshal.Copy(Ptr, Bytes, 0, (int)BuffLen);

                      switch (Value.AType)
                      {
                        case wclGattDescriptorType.dtCharacteristicExtendedProperties:

                          // This layout takes 2 bytes but only the first is decoded. A 1-byte
                          // value is a length error, and an empty value means both flags are
                          // false.
                          if (BuffLen < 2)
                          {
                            if (BuffLen == 0)
                            {
                              Value.CharacteristicExtendedProperties.IsReliableWriteEnabled = false;
                              Value.CharacteristicExtendedProperties.IsAuxiliariesWritable = false;
                            }

                            else
                              Error = wclErrors.WCL_E_GATT_DESCRIPTOR_READ_VALUE_LENGTH_FAILED;
                          }

                          else
                          {
                            // For example, bytes 03 00 set both flags, consume 2 bytes, and leave
                            // Data null.
                            DataOfs = 2;

                            Value.CharacteristicExtendedProperties.IsReliableWriteEnabled = (Bytes[0] & 1) != 0;
                            Value.CharacteristicExtendedProperties.IsAuxiliariesWritable = (Bytes[0] & 2) != 0;
                          }

                          break;

                        case wclGattDescriptorType.dtClientCharacteristicConfiguration:

                          // The same 2-byte rule as the extended properties applies. For example,
                          // a 3-byte read 02 00 FF sets only indication and puts FF into Data.
                          if (BuffLen < 2)
                          {
                            if (BuffLen == 0)
                            {
                              Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = false;
                              Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = false;
                            }

                            else
                              Error = wclErrors.WCL_E_GATT_DESCRIPTOR_READ_VALUE_LENGTH_FAILED;
                          }

                          else
                          {
                            DataOfs = 2;

                            Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = (Bytes[0] & 1) != 0;
                            Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = (Bytes[0] & 2) != 0;
                          }

                          break;

                        case wclGattDescriptorType.dtServerCharacteristicConfiguration:

                          // The server configuration needs only 1 byte, and an empty value means
                          // broadcast is off.
                          if (BuffLen < 1)
                            Value.ServerCharacteristicConfiguration.IsBroadcast = false;

                          else
                          {
                            DataOfs = 1;
                            Value.ServerCharacteristicConfiguration.IsBroadcast = (Bytes[0] & 1) != 0;
                          }

                          break;

                        case wclGattDescriptorType.dtCharacteristicFormat:

                          // The presentation format is 7 bytes: format, exponent, a little-endian
                          // 16-bit unit, namespace, and a little-endian 16-bit description.
                          // Anything shorter is a length error.
                          if (BuffLen < 7)
                            Error = wclErrors.WCL_E_GATT_DESCRIPTOR_READ_VALUE_LENGTH_FAILED;

                          else
                          {
                            DataOfs = 7;

                            Value.CharacteristicFormat.Format = (wclGattPresentationFormat)Bytes[0];
                            Value.CharacteristicFormat.Exponent = Bytes[1];
                            // Little-endian combine. For example, Bytes[2]=0x27 and Bytes[3]=0x10
                            // give 0x1027.
                            Value.CharacteristicFormat.AUnit = (ushort)(Bytes[2] + (Bytes[3] << 8));
                            Value.CharacteristicFormat.NameSpace = Bytes[4];
                            Value.CharacteristicFormat.Description = (ushort)(Bytes[5] + (Bytes[6] << 8));
                          }

                          break;

                        case wclGattDescriptorType.dtCharacteristicAggregateFormat:

                          // The whole buffer is read as little-endian 16-bit handles. For example,
                          // 5 bytes give 2 handles and the fifth byte is ignored. Because DataOfs
                          // equals BuffLen, Data stays null.
                          if (BuffLen > 0)
                          {
                            DataOfs = BuffLen;

                            Value.CharacteristicAggregateFormat.Handles = new ushort[DataOfs / 2];
                            uint j = 0;

                            for (uint i = 0; i + 1 < DataOfs; i += 2)
                            {
                              Value.CharacteristicAggregateFormat.Handles[j] = (ushort)(Bytes[i] + (Bytes[i + 1] << 8));
                              j++;
                            }
                          }

                          break;
                      }

                      // Leftover bytes are copied only on success and only when the typed decode
                      // did not consume everything.
                      if ((Error == wclErrors.WCL_E_SUCCESS) && (DataOfs < BuffLen))
                      {
                        Value.Data = new byte[BuffLen - DataOfs];
                        for (uint i = DataOfs; i < BuffLen; i++)
                          Value.Data[i - DataOfs] = Bytes[i];
                      }
                    }
                  }
                }
              }
            }
          }

          AsyncInfo.Close();
        }

        return Error;
      }

      /// <summary>
      /// Both WinRT objects are required. A null argument throws wclECritical.
      /// </summary>
      public wclWrtGattDescriptor(IGattCharacteristic Characteristic, IGattDescriptor Descriptor)
      {
        if (Characteristic == null)
          throw new wclECritical("Characteristic parameter is NULL!");

        if (Descriptor == null)
          throw new wclECritical("Descriptor parameter is NULL!");

        FCharacteristic = Characteristic;
        FDescriptor = Descriptor;
      }

      /// <summary>
      /// Closes only the descriptor, when it supports IClosable. The characteristic reference is
      /// dropped without being closed.
      /// </summary>
      public void Destroy()
      {
        wclWinRT.IClosable Closable;
        try
        {
          Closable = FDescriptor as wclWinRT.IClosable;
        }
        catch
        {
          Closable = null;
        }

        if (Closable != null)
          Closable.Close();

        FDescriptor = null;
        FCharacteristic = null;
      }

      /// <summary>
      /// Gathers the service, characteristic and descriptor handles plus the UUID, and classifies
      /// the descriptor. On error, Descriptor stays as newly constructed.
      /// </summary>
      public int Get(out wclGattDescriptor Descriptor)
      {
        Descriptor = new wclGattDescriptor();

        // The owning service is exposed only through IGattCharacteristic2, so characteristics
        // without it cannot be described.
        IGattCharacteristic2 Charactertistic;
        try
        {
          Charactertistic = FCharacteristic as IGattCharacteristic2;
        }
        catch
        {
          Charactertistic = null;
        }

        if (Charactertistic == null)
          return wclErrors.WCL_E_GATT_GATT_CHARACTERISTIC_IS_NOT_GATTCHARACTERISTIC2;

        IGattDeviceService Service;

        int Error;
        if (wclHelpers.Failed(Charactertistic.get_Service(out Service)))
          Error = wclErrors.WCL_E_GATT_DECVICE_SERVICE_FAILED;

        else
        {
          ushort ServiceHandle = 0, CharacteristicHandle = 0, DescriptorHandle = 0;
          Guid Guid = Guid.Empty;

          // The checks run in order and the first failure sets Error.
          if (wclHelpers.Failed(Service.get_AttributeHandle(out ServiceHandle)))
            Error = wclErrors.WCL_E_GATT_SERVICE_HANDLE_FAILED;

          else if (wclHelpers.Failed(FCharacteristic.get_AttributeHandle(out CharacteristicHandle)))
            Error = wclErrors.WCL_E_GATT_CHARACTERISTIC_HANDLE_FAILED;

          else if (wclHelpers.Failed(FDescriptor.get_AttributeHandle(out DescriptorHandle)))
            Error = wclErrors.WCL_E_GATT_DESCRIPTOR_HANDLE_FAILED;

          else if (wclHelpers.Failed(FDescriptor.get_Uuid(out Guid)))
            Error = wclErrors.WCL_E_GATT_DESCRIPTOR_UUID_FAILED;

          else
            Error = wclErrors.WCL_E_SUCCESS;

          if (Error == wclErrors.WCL_E_SUCCESS)
          {
            Descriptor.CharacteristicHandle = CharacteristicHandle;
            Descriptor.Handle = DescriptorHandle;
            Descriptor.ServiceHandle = ServiceHandle;
            Descriptor.Uuid = wclMicrosoft.wclWrtGattGuidToUuid(Guid);

            // The 16-bit UUIDs 0x2900 to 0x2905 are the standard Bluetooth descriptor types. Any
            // other short UUID, and every long UUID, is treated as custom.
            if (Descriptor.Uuid.IsShortUuid)
            {
              switch (Descriptor.Uuid.ShortUuid)
              {
                case 0x2900:
                  Descriptor.DescriptorType = wclGattDescriptorType.dtCharacteristicExtendedProperties;
                  break;

                case 0x2901:
                  Descriptor.DescriptorType = wclGattDescriptorType.dtCharacteristicUserDescription;
                  break;

                case 0x2902:
                  Descriptor.DescriptorType = wclGattDescriptorType.dtClientCharacteristicConfiguration;
                  break;

                case 0x2903:
                  Descriptor.DescriptorType = wclGattDescriptorType.dtServerCharacteristicConfiguration;
                  break;

                case 0x2904:
                  Descriptor.DescriptorType = wclGattDescriptorType.dtCharacteristicFormat;
                  break;

                case 0x2905:
                  Descriptor.DescriptorType = wclGattDescriptorType.dtCharacteristicAggregateFormat;
                  break;

                default:
                  Descriptor.DescriptorType = wclGattDescriptorType.dtCustomDescriptor;
                  break;
              }
            }

            else
              Descriptor.DescriptorType = wclGattDescriptorType.dtCustomDescriptor;
          }
        }

        return Error;
      }

      /// <summary>
      /// Value is fully initialised first, so the caller receives well-defined defaults even when
      /// an error is returned.
      /// </summary>
      public int ReadValue(wclGattOperationFlag Flag, wclGattProtectionLevel Protection, out wclGattDescriptorValue Value)
      {
        Value = new wclGattDescriptorValue();
        Value.AType = wclGattDescriptorType.dtCustomDescriptor;
        Value.Uuid = new wclGattUuid();
        Value.Uuid.IsShortUuid = false;
        Value.Uuid.ShortUuid = 0;
        Value.Uuid.LongUuid = Guid.Empty;

        Value.CharacteristicExtendedProperties = new wclGattCharacteristicExtendedProperties();
        Value.CharacteristicExtendedProperties.IsReliableWriteEnabled = false;
        Value.CharacteristicExtendedProperties.IsAuxiliariesWritable = false;

        Value.ClientCharacteristicConfiguration = new wclGattClientCharacteristicConfiguration();
        Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = false;
        Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = false;

        Value.ServerCharacteristicConfiguration = new wclGattServerCharacteristicConfiguration();
        Value.ServerCharacteristicConfiguration.IsBroadcast = false;

        Value.CharacteristicFormat = new wclGattCharacteristicFormat();
        Value.CharacteristicFormat.Format = wclGattPresentationFormat.fmtRfu;
        Value.CharacteristicFormat.Exponent = 0;
        Value.CharacteristicFormat.AUnit = 0;
        Value.CharacteristicFormat.NameSpace = 0;
        Value.CharacteristicFormat.Description = 0;

        Value.CharacteristicAggregateFormat = new wclGattCharacteristicAggregateFormat();
        Value.CharacteristicAggregateFormat.Handles = null;

        Value.UserDescription = new wclGattCharactertisticUserDescription();
        Value.UserDescription.Description = "";
        
        Value.Data = null;

        wclGattDescriptor Descriptor;
        // The type and UUID come from Get, so decoding follows the descriptor's real UUID rather
        // than anything the caller supplies.
        int Error = Get(out Descriptor);
        if (Error != wclErrors.WCL_E_SUCCESS)
          return Error;

        Value.AType = Descriptor.DescriptorType;
        Value.Uuid = Descriptor.Uuid;

        switch (Value.AType)
        {
          case wclGattDescriptorType.dtCharacteristicUserDescription:
            return ReadUserDescription(ref Value);

          case wclGattDescriptorType.dtCharacteristicFormat:
            Error = ReadCharacteristicFormat(ref Value);

            // If the characteristic exposes no presentation format, the descriptor's own bytes are
            // read and decoded instead.
            if (Error == wclErrors.WCL_E_GATT_FORMAT_NOT_FOUND)
              Error = ReadCustom(Descriptor, Flag, Protection, ref Value);

            return Error;

          default:
            return ReadCustom(Descriptor, Flag, Protection, ref Value);
        }
      }

      /// <summary>
      /// Dispatches on the caller's Value.AType. Only client configuration, server configuration
      /// and custom descriptors can be written. Any other type returns an invalid-argument error.
      /// </summary>
      public int WriteValue(wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
      {
        switch (Value.AType)
        {
          case wclGattDescriptorType.dtClientCharacteristicConfiguration:
            return WriteClientConfiguration(Protection, Value);

          case wclGattDescriptorType.dtServerCharacteristicConfiguration:
            return WriteServerConfiguration(Protection, Value);

          case wclGattDescriptorType.dtCustomDescriptor:
            return WriteCustom(Protection, Value);
          
          default:
            return wclErrors.WCL_E_INVALID_ARGUMENT;
        }
      }
    };

    /// <summary>
    /// Exposed to COM with IGattValueChangedEventHandler as its default interface, so WinRT can
    /// call Invoke as the ValueChanged callback.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IGattValueChangedEventHandler))]
    [ComVisible(true)]
    private class wclWrtGattCharacteristicValueChangedHandler : IGattValueChangedEventHandler
    {
      private wclMessageReceiver FReceiver;

      /// <summary>
      /// Wraps the handle and bytes in a characteristic-changed message for the Microsoft API and
      /// posts it to the receiver. The message is released right after Post.
      /// </summary>
      private void SendNotification(ushort Handle, byte[] Bytes)
      {
        wclMessage Msg = new soldeTixLeCharacteristicChangedMessage(
          soldeTixApi.baMicrosoft, Handle, Bytes);

        FReceiver.Post(Msg, false);
        Msg.Release();
      }

      /// <summary>
      /// Returns the HRESULT of the first failing step, or success. A message is posted only when
      /// the handle and the value buffer were both obtained.
      /// </summary>
      [return: MarshalAs(UnmanagedType.I4)]
      public int Invoke([In][MarshalAs(UnmanagedType.Interface)] IGattCharacteristic sender,
        [In][MarshalAs(UnmanagedType.Interface)] IGattValueChangedEventArgs e)
      {
        ushort Handle;
        int Error = sender.get_AttributeHandle(out Handle);

        if (wclHelpers.Succeeded(Error))
        {
          wclWinRT.IBuffer Buff;

          Error = e.get_CharacteristicValue(out Buff);
          if (wclHelpers.Succeeded(Error))
          {
            // A null buffer and an empty buffer both post a message with null bytes, so listeners
            // see every change, including empty values.
            if (Buff == null)
              SendNotification(Handle, null);

            else
            {
              uint Len;
              Error = Buff.get_Length(out Len);

              if (wclHelpers.Succeeded(Error))
              {
                if (Len == 0)
                  SendNotification(Handle, null);

                else
                {
                  wclWinRT.IBufferByteAccess Access;
                  try
                  {
                    Access = Buff as wclWinRT.IBufferByteAccess;
                  }
                  catch
                  {
                    Access = null;
                  }

                  // If the buffer offers no byte access, -1 is returned and no message is sent.
                  if (Access == null)
                    Error = -1;

                  else
                  {
                    IntPtr Ptr;
                    Error = Access.Buffer(out Ptr);

                    if (wclHelpers.Succeeded(Error))
                    {
                      // The bytes are copied out of the WinRT buffer so the posted message owns
                      // its own data.
                      byte[] Bytes = new byte[Len];
                      Marshal.Copy(Ptr, Bytes, 0, (int)Len);
                      SendNotification(Handle, Bytes);
                    }
                  }
                }
              }
            }
          }
        }

        return Error;
      }

      public wclWrtGattCharacteristicValueChangedHandler(wclMessageReceiver Receiver)
      {
        if (Receiver == null)
          throw new wclECritical("Receiver parameter is NULL!");

        FReceiver = Receiver;
      }
    }

    private partial class wclWrtGattCharacteristic
    {
      private IGattCharacteristic FCharacteristic;
      private IGattDeviceService FService;
      /// <summary>
      /// Stores a WinRT event registration token.
      /// </summary>
      private wclWinRT.EventRegistrationToken FToken;
      private wclMessageReceiver FReceiver;
      /// <summary>
      /// Each descriptor wrapper held in this list is released through ClearDescriptors.
      /// </summary>
      private List<wclWrtGattDescriptor> FDescriptors;

      /// <summary>
      /// Destroys every descriptor wrapper before emptying the list, so their WinRT descriptors are
      /// closed rather than just forgotten.
      /// </summary>
      private void ClearDescriptors()
      {
        if (FDescriptors.Count > 0)
        {
          foreach (wclWrtGattDescriptor Descriptor in FDescriptors)
            Descriptor.Destroy();

          FDescriptors.Clear();
        }
      }
    };
  }
}
