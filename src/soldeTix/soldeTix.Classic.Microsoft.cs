/*
 * Implements a Bluetooth LE GATT client connection for Windows that serves each request either
 * through a WinRT device object (FWrtDevice) or through the Win32 BluetoothGATT* functions on a
 * device handle (FHandle), with UseWinRtApi deciding per call. HalConnect chooses the path from
 * the OS version and pairing state, and HalDisconnect tears down whichever path is in use. The
 * native read methods query a count or size first, allocate, and then query again. Subscriptions
 * share one callback delegate and one GCHandle to this object, reference-counted across
 * HalSubscribe and HalUnsubscribe. A wrapper for a GATT server session and the fields of a
 * COM-visible server event handler follow.
 */
using System;

using System.Collections.Generic;
using System.Runtime.InteropServices;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    private partial class wclMicrosoftGattClientConnection : wclGattClientConnection
    {
      /// <summary>
      /// Reacts to a device-disconnected Bluetooth message by closing this connection, after the
      /// base class has handled the message as usual.
      /// </summary>
      protected override void MessageReceived(wclMessage Message)
      {
        // Runs before the disconnect check, so the base class sees every message, including the
        // one that closes this connection.
        base.MessageReceived(Message);

        if ((Message.Category == wclMessage.WCL_MSG_CATEGORY_BLUETOOTH) && (Message.Id == soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_DEVICE_DISCONNECTED))
        {
          soldeTixLeDeviceDisconnectedMessage dm = (soldeTixLeDeviceDisconnectedMessage)Message;
          // An address of 0 matches every connection, so such a message closes this one as well as
          // any connection to the given address.
          if ((dm.Address == 0) || (dm.Address == this.Address))
          {
            // The close code shows whether the link dropped while still connecting (331905) or
            // after it was established (331804).
            if (this.State == wclClientState.csConnecting)
              this.NotifyClosed(331905);
            else
              this.NotifyClosed(331804);

            return;
          };
        };
      }

      /// <summary>
      /// Picks the connect path from the OS version. For example, on Windows 10 build 15063 with a
      /// paired device it returns ConnectClassic. On build 16299 it returns ConnectWinRt(Event,
      /// true), and on build 14393 or earlier it returns ConnectClassic.
      /// </summary>
      protected override Int32 HalConnect(IntPtr Event)
      {
        // Cleared on every attempt so a value left over from an earlier connection cannot change
        // how HalDisconnect releases the device.
        this.FPairedByUser = false;
        
        // WinRT is considered only on Windows 10 build 15030 or later, or on any newer OS version;
        // everything else takes the classic path.
        if (((wclOsVersion.OsVersion == wclWinVer.verWin10) && (wclOsVersion.OsBuild >= 15030)) || ((Int32)wclOsVersion.OsVersion > (Int32)wclWinVer.verWin10))
        {
          // ForceNotifications overrides the version choice and always uses the classic API.
          if (this.ForceNotifications)
            return this.ConnectClassic(Event);

          Boolean Pr;
          // If the pairing query fails, the device is treated as unpaired rather than failing the
          // connect.
          if (this.Radio.GetRemotePaired(this.Address, out Pr) != 0)
            Pr = false;

          // On Windows 10 builds 15030 through 15063, a paired device goes through the classic API
          // and an unpaired one through WinRT without the paired flag.
          if ((wclOsVersion.OsVersion == wclWinVer.verWin10) && (wclOsVersion.OsBuild <= 15063))
          {
            if (Pr)
              return this.ConnectClassic(Event);
            else
              return this.ConnectWinRt(Event, false);
          }
          else
            return this.ConnectWinRt(Event, Pr);
        }
        else
          return this.ConnectClassic(Event);
      }

      /// <summary>
      /// Releases the link through whichever API was used to connect and always returns success,
      /// even if the individual release calls fail.
      /// </summary>
      protected override Int32 HalDisconnect()
      {
        base.HalDisconnect();

        if (this.UseWinRtApi())
        {
          // The WinRT device is disconnected, destroyed and dropped in that order, so that
          // UseWinRtApi no longer sees a live device afterwards.
          this.FWrtDevice.Disconnect();
          this.FWrtDevice.Destroy();
          this.FWrtDevice = null;

          this.Radio.RemoteDisconnect(this.Address);
        }
        else
        {
          // The HCI disconnect handler is removed before the device handle is closed, and the
          // handle is reset so it is not closed a second time.
          this.RemoveHciDisconnectHandler();
          wclWinAPI.CloseHandle(this.FHandle);
          this.FHandle = wclWinAPI.INVALID_HANDLE_VALUE;

          // On Windows 10 after build 14393, or on any newer version, a device not marked as
          // paired by the user is unpaired; otherwise the remote device is only disconnected.
          if (((wclOsVersion.OsVersion == wclWinVer.verWin10) && (wclOsVersion.OsBuild > 14393)) || ((Int32)wclOsVersion.OsVersion > (Int32)wclWinVer.verWin10))
          {
            if (!this.FPairedByUser)
              this.Radio.RemoteUnpair(this.Address, soldeTixPairingMethod.pmAuto, false);
            else
              this.Radio.RemoteDisconnect(this.Address);
          }
          else
            this.Radio.RemoteDisconnect(this.Address);
        };

        // Forces a garbage collection once the native and WinRT objects have been released.
        wclMicrosoft.ForceGcCollect();

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Lists the characteristics of one service. Only the service's attribute handle is filled in
      /// before the native call.
      /// </summary>
      protected override Int32 HalReadCharacteristics(wclGattService Service, wclGattOperationFlag Flag, out wclGattCharacteristic[] Characteristics)
      {
        Characteristics = null;
        
        if (this.UseWinRtApi())
          return this.FWrtDevice.ReadCharacteristics(Flag, Service, out Characteristics);

        BTH_LE_GATT_SERVICE Srv = new BTH_LE_GATT_SERVICE();
        Srv.AttributeHandle = Service.Handle;

        UInt16 Cnt = 0;
        // The first call passes a zero-length buffer only to learn how many characteristics exist;
        // the count comes back in Cnt.
        Int32 Res = wclMsDecodeAttErrorCode(BluetoothGATTGetCharacteristics(this.FHandle, ref Srv, 0, null, out Cnt, 0));
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          if (Cnt > 0)
          {
            BTH_LE_GATT_CHARACTERISTIC[] Chars;
            try
            {
              // A failed allocation is caught and turned into WCL_E_OUT_OF_MEMORY instead of
              // throwing out of the method.
              Chars = new BTH_LE_GATT_CHARACTERISTIC[Cnt];
            }
            catch
            {
              Chars = null;
            };

            if (Chars == null)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              // The second call fills the buffer and rewrites Cnt, so the result array is sized
              // from the count actually returned. With a count of 0, Characteristics stays null
              // while the result is still success.
              Res = wclMsDecodeAttErrorCode(BluetoothGATTGetCharacteristics(this.FHandle, ref Srv, Cnt, Chars, out Cnt, 0));
              if ((Res == wclErrors.WCL_E_SUCCESS) && (Cnt > 0))
              {
                Characteristics = new wclGattCharacteristic[Cnt];
                for (UInt16 i = 0; i < Cnt; i++)
                {
                  BTH_LE_GATT_CHARACTERISTIC C = Chars[i];
                  Characteristics[i].ServiceHandle = C.ServiceHandle;
                  Characteristics[i].Handle = C.AttributeHandle;
                  Characteristics[i].ValueHandle = C.CharacteristicValueHandle;
                  Characteristics[i].Uuid = wclMicrosoft.wclGattUuidToUuid(C.CharacteristicUuid);

                  Characteristics[i].IsBroadcastable = C.IsBroadcastable;
                  Characteristics[i].IsReadable = C.IsReadable;
                  Characteristics[i].IsWritable = C.IsWritable;
                  Characteristics[i].IsWritableWithoutResponse = C.IsWritableWithoutResponse;
                  Characteristics[i].IsSignedWritable = C.IsSignedWritable;
                  Characteristics[i].IsNotifiable = C.IsNotifiable;
                  Characteristics[i].IsIndicatable = C.IsIndicatable;
                  Characteristics[i].HasExtendedProperties = C.HasExtendedProperties;
                };
              };
            };
          };
        };

        return Res;
      }

      /// <summary>
      /// Reads a characteristic value through a service handle opened for this call only, and
      /// closed before returning.
      /// </summary>
      protected override Int32 HalReadCharacteristicValue(wclGattCharacteristic Characteristic, wclGattOperationFlag Flag, wclGattProtectionLevel Protection, 
        out Byte[] Value)
      {
        Value = null;

        if (this.UseWinRtApi())
          return this.FWrtDevice.ReadCharacteristicValue(Flag, Characteristic, Protection, out Value);

        IntPtr Handle;
        Int32 Res = this.OpenServiceHandle(Flag, Characteristic.ServiceHandle, out Handle);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          BTH_LE_GATT_CHARACTERISTIC C;
          ConvertCharacteristic(Characteristic, out C);

          UInt16 Sz = 0;
          // The size query and the data read pass different second arguments to OpFlag, while Flag
          // and Protection are the same for both.
          Res = wclMsDecodeAttErrorCode(BluetoothGATTGetCharacteristicValue(Handle, ref C, 0, IntPtr.Zero, out Sz, OpFlag(Flag, false, Protection)));
          if ((Res == wclErrors.WCL_E_SUCCESS) && (Sz > 0))
          {
            // Sz is the byte size of the whole native value block the API reported, not just its
            // payload.
            IntPtr Val = wclHelpers.AllocHGlobal(Sz);
            if (Val == IntPtr.Zero)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              Res = wclMsDecodeAttErrorCode(BluetoothGATTGetCharacteristicValue(Handle, ref C, Sz, Val, out Sz, OpFlag(Flag, true, Protection)));
              if (Sz > 0)
              {
                // The payload is copied out of the unmanaged block into a new managed array,
                // because the block is freed just below.
                BTH_LE_GATT_CHARACTERISTIC_VALUE V = new BTH_LE_GATT_CHARACTERISTIC_VALUE(Val);
                if ((Res == wclErrors.WCL_E_SUCCESS) && (V.DataSize > 0))
                {
                  Value = new Byte[V.DataSize];
                  for (UInt32 i = 0; i < V.DataSize; i++)
                    Value[i] = V.Data[i];
                };
              };

              Marshal.FreeHGlobal(Val);
            };
          };

          // The result code 331808 is reported to callers as 331777 on this path.
          if (Res == 331808)
            Res = 331777;

          wclWinAPI.CloseHandle(Handle);
        };

        return Res;
      }

      /// <summary>
      /// Lists the descriptors of a characteristic. It uses the same count-then-fill pattern as
      /// HalReadCharacteristics and identifies the characteristic by its service handle and
      /// attribute handle.
      /// </summary>
      protected override Int32 HalReadDescriptors(wclGattCharacteristic Characteristic, wclGattOperationFlag Flag, out wclGattDescriptor[] Descriptors)
      {
        Descriptors = null;

        if (this.UseWinRtApi())
          return this.FWrtDevice.ReadDescriptors(Flag, Characteristic, out Descriptors);

        BTH_LE_GATT_CHARACTERISTIC C = new BTH_LE_GATT_CHARACTERISTIC();
        C.ServiceHandle = Characteristic.ServiceHandle;
        C.AttributeHandle = Characteristic.Handle;

        UInt16 Cnt = 0;
        Int32 Res = wclMsDecodeAttErrorCode(BluetoothGATTGetDescriptors(this.FHandle, ref C, 0, null, out Cnt, 0));
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          if (Cnt > 0)
          {
            BTH_LE_GATT_DESCRIPTOR[] Descrs;
            try
            {
              Descrs = new BTH_LE_GATT_DESCRIPTOR[Cnt];
            }
            catch
            {
              Descrs = null;
            };

            if (Descrs == null)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              Res = wclMsDecodeAttErrorCode(BluetoothGATTGetDescriptors(this.FHandle, ref C, Cnt, Descrs, out Cnt, 0));
              if ((Res == wclErrors.WCL_E_SUCCESS) && (Cnt > 0))
              {
                Descriptors = new wclGattDescriptor[Cnt];
                for (UInt16 i = 0; i < Cnt; i++)
                {
                  BTH_LE_GATT_DESCRIPTOR D = Descrs[i];
                  Descriptors[i].ServiceHandle = D.ServiceHandle;
                  Descriptors[i].CharacteristicHandle = D.CharacteristicHandle;
                  Descriptors[i].Handle = D.AttributeHandle;
                  Descriptors[i].Uuid = wclMicrosoft.wclGattUuidToUuid(D.DescriptorUuid);
                  // The native descriptor type is converted to the library's enum so the type can
                  // drive decoding in HalReadDescriptorValue.
                  Descriptors[i].DescriptorType = ConvertDescriptorType(D.DescriptorType);
                };
              };
            };
          };
        };

        return Res;
      }

      /// <summary>
      /// Value is reset first, so a failing call returns an empty descriptor value and never a
      /// partly filled one from the caller.
      /// </summary>
      protected override Int32 HalReadDescriptorValue(wclGattDescriptor Descriptor, wclGattOperationFlag Flag, wclGattProtectionLevel Protection, ref wclGattDescriptorValue Value)
      {
        Value = new wclGattDescriptorValue();

        if (this.UseWinRtApi())
          return this.FWrtDevice.ReadDescriptorValue(Flag, Descriptor, Protection, ref Value);

        IntPtr Handle;
        Int32 Res = this.OpenServiceHandle(Flag, Descriptor.ServiceHandle, out Handle);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          BTH_LE_GATT_DESCRIPTOR D = new BTH_LE_GATT_DESCRIPTOR();
          D.ServiceHandle = Descriptor.ServiceHandle;
          D.CharacteristicHandle = Descriptor.CharacteristicHandle;
          D.AttributeHandle = Descriptor.Handle;
          D.DescriptorType = ConvertDescriptorType(Descriptor.DescriptorType);
          D.DescriptorUuid = wclMicrosoft.wclUuidToGattUuid(Descriptor.Uuid);

          UInt16 Sz = 0;
          // Same two-step size query and read as HalReadCharacteristicValue, on a service handle
          // that is opened and closed inside this call.
          Res = wclMsDecodeAttErrorCode(BluetoothGATTGetDescriptorValue(Handle, ref D, 0, IntPtr.Zero, out Sz, OpFlag(Flag, false, Protection)));
          if ((Res == wclErrors.WCL_E_SUCCESS) && (Sz > 0))
          {
            IntPtr Val = wclHelpers.AllocHGlobal(Sz);
            if (Val == IntPtr.Zero)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              Res = wclMsDecodeAttErrorCode(BluetoothGATTGetDescriptorValue(Handle, ref D, Sz, Val, out Sz, OpFlag(Flag, true, Protection)));
              if (Res == wclErrors.WCL_E_SUCCESS)
              {
                BTH_LE_GATT_DESCRIPTOR_VALUE V = new BTH_LE_GATT_DESCRIPTOR_VALUE(Val);
                Value.AType = ConvertDescriptorType(V.DescriptorType);
                Value.Uuid = wclMicrosoft.wclGattUuidToUuid(V.DescriptorUuid);
                // The native value stores simple flags in its Format and Exponent fields, and the
                // switch maps them to the typed fields that match the descriptor type.
                switch (Value.AType)
                {
                  case wclGattDescriptorType.dtCharacteristicExtendedProperties:
                    // For extended properties, Format carries the reliable-write flag and Exponent
                    // carries the writable-auxiliaries flag.
                    Value.CharacteristicExtendedProperties.IsReliableWriteEnabled = (V.Format != 0);
                    Value.CharacteristicExtendedProperties.IsAuxiliariesWritable = (V.Exponent != 0);
                    break;

                  case wclGattDescriptorType.dtCharacteristicUserDescription:
                    if (V.DataSize > 0)
                      Value.UserDescription.Description = System.Text.Encoding.UTF8.GetString(V.Data, 0, (Int32)V.DataSize);
                    break;

                  case wclGattDescriptorType.dtClientCharacteristicConfiguration:
                    Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = (V.Format != 0);
                    Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = (V.Exponent != 0);
                    break;

                  case wclGattDescriptorType.dtServerCharacteristicConfiguration:
                    Value.ServerCharacteristicConfiguration.IsBroadcast = (V.Format != 0);
                    break;

                  case wclGattDescriptorType.dtCharacteristicFormat:
                    Value.CharacteristicFormat.Format = (wclGattPresentationFormat)V.Format;
                    Value.CharacteristicFormat.Exponent = V.Exponent;
                    Value.CharacteristicFormat.NameSpace = V.NameSpace;
                    Value.CharacteristicFormat.AUnit = V.Unit_.Uuid.ShortUuid;
                    Value.CharacteristicFormat.Description = V.Description.Uuid.ShortUuid;
                    break;

                  case wclGattDescriptorType.dtCharacteristicAggregateFormat:
                    if (V.DataSize > 0)
                    {
                      // The payload is read as little-endian 16-bit handles. For example, data 12
                      // 00 34 00 gives a two-element array with handles 0x0012 and 0x0034.
                      Value.CharacteristicAggregateFormat.Handles = new UInt16[(Byte)(V.DataSize / 2)];
                      Byte Pos = 0;
                      for (Byte i = 0; i < V.DataSize; i += 2)
                      {
                        Value.CharacteristicAggregateFormat.Handles[Pos] = (UInt16)(V.Data[i] + (V.Data[i + 1] << 8));
                        Pos++;
                      };
                    };
                    break;
                };

                // Every other descriptor type also keeps its raw payload in Value.Data. User
                // description and aggregate format are skipped because they were decoded into
                // their own fields.
                if ((V.DataSize > 0) && (Value.AType != wclGattDescriptorType.dtCharacteristicUserDescription) && 
                  (Value.AType != wclGattDescriptorType.dtCharacteristicAggregateFormat))
                {
                  Value.Data = new Byte[V.DataSize];
                  for (UInt32 i = 0; i < V.DataSize; i++)
                    Value.Data[i] = V.Data[i];
                };
              };

              Marshal.FreeHGlobal(Val);
            };
          };

          wclWinAPI.CloseHandle(Handle);
        };

        return Res;
      }

      /// <summary>
      /// Lists the services included by a service. It uses the same count-then-fill pattern as
      /// HalReadServices and passes only the service's attribute handle.
      /// </summary>
      protected override Int32 HalReadIncludedServices(wclGattService Service, wclGattOperationFlag Flag, out wclGattService[] Services)
      {
        Services = null;
        
        if (this.UseWinRtApi())
          return this.FWrtDevice.ReadIncludedServices(Flag, Service, out Services);

        BTH_LE_GATT_SERVICE S = new BTH_LE_GATT_SERVICE();
        S.AttributeHandle = Service.Handle;

        UInt16 Cnt = 0;
        Int32 Res = wclMsDecodeAttErrorCode(BluetoothGATTGetIncludedServices(this.FHandle, ref S, 0, null, out Cnt, 0));
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          if (Cnt > 0)
          {
            BTH_LE_GATT_SERVICE[] Incls;
            try
            {
              Incls = new BTH_LE_GATT_SERVICE[Cnt];
            }
            catch
            {
              Incls = null;
            };

            if (Incls == null)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              Res = wclMsDecodeAttErrorCode(BluetoothGATTGetIncludedServices(this.FHandle, ref S, Cnt, Incls, out Cnt, 0));
              if ((Res == wclErrors.WCL_E_SUCCESS) && (Cnt > 0))
              {
                Services = new wclGattService[Cnt];
                for (UInt16 i = 0; i < Cnt; i++)
                {
                  BTH_LE_GATT_SERVICE I = Incls[i];
                  Services[i].Handle = I.AttributeHandle;
                  Services[i].Uuid = wclMicrosoft.wclGattUuidToUuid(I.ServiceUuid);
                };
              };
            };
          };
        };

        return Res;
      }

      /// <summary>
      /// Enumerates the device's primary services from the device handle. A count of 0 leaves
      /// Services null while still returning success.
      /// </summary>
      protected override Int32 HalReadServices(wclGattOperationFlag Flag, out wclGattService[] Services)
      {
        Services = null;
        
        if (this.UseWinRtApi())
          return this.FWrtDevice.ReadService(Flag, out Services);

        UInt16 Cnt = 0;
        Int32 Res = wclMsDecodeAttErrorCode(BluetoothGATTGetServices(this.FHandle, 0, null, out Cnt, 0));
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          if (Cnt > 0)
          {
            BTH_LE_GATT_SERVICE[] Srvs;
            try
            {
              Srvs= new BTH_LE_GATT_SERVICE[Cnt];
            }
            catch
            {
              Srvs = null;
            };

            if (Srvs == null)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              Res = wclMsDecodeAttErrorCode(BluetoothGATTGetServices(this.FHandle, Cnt, Srvs, out Cnt, 0));
              if ((Res == wclErrors.WCL_E_SUCCESS) && (Cnt > 0))
              {
                Services = new wclGattService[Cnt];
                for (UInt16 i = 0; i < Cnt; i++)
                {
                  BTH_LE_GATT_SERVICE S = Srvs[i];

                  Services[i].Handle = S.AttributeHandle;
                  Services[i].Uuid = wclMicrosoft.wclGattUuidToUuid(S.ServiceUuid);
                };
              };
            };
          };
        };

        return Res;
      }

      /// <summary>
      /// Writes a characteristic value through a service handle opened with goNone for this call
      /// only.
      /// </summary>
      protected override Int32 HalWriteCharacteristicValue(wclGattCharacteristic Characteristic, wclGattProtectionLevel Protection, Byte[] Value)
      {
        if (this.UseWinRtApi())
          return this.FWrtDevice.WriteCharacteristicValue(Characteristic, Protection, Value);

        IntPtr Handle;
        Int32 Res = this.OpenServiceHandle(wclGattOperationFlag.goNone, Characteristic.ServiceHandle, out Handle);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          BTH_LE_GATT_CHARACTERISTIC C;
          ConvertCharacteristic(Characteristic, out C);

          IntPtr Val;
          // CopyValue places the bytes in unmanaged memory; that memory is freed below only when
          // the copy succeeded.
          Res = CopyValue(Value, out Val);
          if (Res == wclErrors.WCL_E_SUCCESS)
          {
            // SetFlags derives the write flags from the characteristic's properties, and
            // AddProtection then combines them with the requested protection level.
            UInt32 Flags = SetFlags(Characteristic);

            Res = wclMsDecodeAttErrorCode(BluetoothGATTSetCharacteristicValue(Handle, ref C, Val, 0, AddProtection(Protection, Flags)));
            // On this path 331808 is reported as 331778 and an invalid-argument result as 331832.
            if (Res == 331808)
              Res = 331778;
            else if (Res == wclErrors.WCL_E_INVALID_ARGUMENT)
              Res = 331832;

            Marshal.FreeHGlobal(Val);
          };

          wclWinAPI.CloseHandle(Handle);
        };

        return Res;
      }

      /// <summary>
      /// Builds a native descriptor value and writes it. Only client configuration, server
      /// configuration and custom descriptors can be written.
      /// </summary>
      protected override Int32 HalWriteDescriptorValue(wclGattDescriptor Descriptor, wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
      {
        Int32 Res;

        if (this.UseWinRtApi())
          return this.FWrtDevice.WriteDescriptorValue(Descriptor, Protection, Value);

        IntPtr Handle;
        Res = this.OpenServiceHandle(wclGattOperationFlag.goNone, Descriptor.ServiceHandle, out Handle);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          BTH_LE_GATT_DESCRIPTOR D = new BTH_LE_GATT_DESCRIPTOR();
          D.ServiceHandle = Descriptor.ServiceHandle;
          D.CharacteristicHandle = Descriptor.CharacteristicHandle;
          D.AttributeHandle = Descriptor.Handle;
          D.DescriptorUuid = wclMicrosoft.wclUuidToGattUuid(Descriptor.Uuid);
          D.DescriptorType = wclMicrosoft.ConvertDescriptorType(Descriptor.DescriptorType);

          BTH_LE_GATT_DESCRIPTOR_VALUE V = new BTH_LE_GATT_DESCRIPTOR_VALUE();
          V.DescriptorUuid = wclMicrosoft.wclUuidToGattUuid(Value.Uuid);
          V.DescriptorType = D.DescriptorType;
          // Res already holds success from OpenServiceHandle here, so only the default branch can
          // change it, to WCL_E_INVALID_ARGUMENT.
          switch (Value.AType)
          {
            case wclGattDescriptorType.dtClientCharacteristicConfiguration:
              // The notification flag goes into Format and the indication flag into Exponent, the
              // same layout that HalReadDescriptorValue decodes.
              if (Value.ClientCharacteristicConfiguration.IsSubscribeToNotification)
                V.Format = 1;
              else
                V.Format = 0;
              if (Value.ClientCharacteristicConfiguration.IsSubscribeToIndication)
                V.Exponent = 1;
              else
                V.Exponent = 0;
              break;

            case wclGattDescriptorType.dtServerCharacteristicConfiguration:
              if (Value.ServerCharacteristicConfiguration.IsBroadcast)
                V.Format = 1;
              else
                V.Format = 0;

              break;

            case wclGattDescriptorType.dtCustomDescriptor:
              break;

            default:
              Res = wclErrors.WCL_E_INVALID_ARGUMENT;
              break;
          };

          if (Res == wclErrors.WCL_E_SUCCESS)
          {
            V.DataSize = 0;
            // Only a custom descriptor carries a byte payload; for the configuration types
            // DataSize stays 0.
            if ((Value.AType == wclGattDescriptorType.dtCustomDescriptor) && (Value.Data != null))
              V.DataSize = (UInt32)Value.Data.Length;

            V.Data = new Byte[1];

            Type T = typeof(BTH_LE_GATT_DESCRIPTOR_VALUE);
            // The struct size already includes one data byte, so the block grows by DataSize minus
            // one. A 4-byte payload adds 3 bytes, and an empty payload keeps the plain struct
            // size.
            Int32 Sz = Marshal.SizeOf(T) + (Int32)V.DataSize - 1;
            if (V.DataSize == 0)
              Sz += 1;

            IntPtr Val = wclHelpers.AllocHGlobal(Sz);
            if (Val == IntPtr.Zero)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              // The struct is marshalled first, and the payload bytes are then written from the
              // Data field's offset so they overwrite its placeholder byte.
              Marshal.StructureToPtr(V, Val, false);
              if (V.DataSize > 0)
              {
                Int32 Off = Marshal.OffsetOf(T, "Data").ToInt32();
                IntPtr DataPtr = wclHelpers.IncPtr(Val, Off);
                for (UInt32 i = 0; i < V.DataSize; i++)
                  Marshal.WriteByte(DataPtr, (Int32)i, Value.Data[i]);
              };

              Res = wclMsDecodeAttErrorCode(BluetoothGATTSetDescriptorValue(Handle, ref D, Val, AddProtection(Protection, 0)));

              Marshal.FreeHGlobal(Val);
            };
          };

          wclWinAPI.CloseHandle(Handle);
        };

        return Res;
      }

      /// <summary>
      /// Registers for value-change events on one characteristic. On success the service handle
      /// stays open until HalUnsubscribe closes it.
      /// </summary>
      protected override Int32 HalSubscribe(wclGattCharacteristic Characteristic, out IntPtr Hdl)
      {
        Hdl = IntPtr.Zero;
        
        if (this.UseWinRtApi())
          return this.FWrtDevice.Subscribe(Characteristic, out Hdl);

        IntPtr Handle;
        Int32 Res = this.OpenServiceHandle(wclGattOperationFlag.goNone, Characteristic.ServiceHandle, out Handle);
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;

        // The registration describes a single characteristic, rebuilt from the library's
        // characteristic record.
        BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION V = new BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION();
        V.NumCharacteristics = 1;
        V.Characteristics = new BTH_LE_GATT_CHARACTERISTIC[1];
        V.Characteristics[0].ServiceHandle = Characteristic.ServiceHandle;
        V.Characteristics[0].AttributeHandle = Characteristic.Handle;
        V.Characteristics[0].CharacteristicValueHandle = Characteristic.ValueHandle;
        V.Characteristics[0].CharacteristicUuid = wclMicrosoft.wclUuidToGattUuid(Characteristic.Uuid);
        V.Characteristics[0].IsBroadcastable = Characteristic.IsBroadcastable;
        V.Characteristics[0].IsReadable = Characteristic.IsReadable;
        V.Characteristics[0].IsWritable = Characteristic.IsWritable;
        V.Characteristics[0].IsWritableWithoutResponse = Characteristic.IsWritableWithoutResponse;
        V.Characteristics[0].IsSignedWritable = Characteristic.IsSignedWritable;
        V.Characteristics[0].IsNotifiable = Characteristic.IsNotifiable;
        V.Characteristics[0].IsIndicatable = Characteristic.IsIndicatable;
        V.Characteristics[0].HasExtendedProperties = Characteristic.HasExtendedProperties;

        // The delegate is kept in a field so it stays reachable while native code can still call
        // it, and it is created only once for all subscriptions.
        if (this.FCb == null)
          this.FCb = new PFNBLUETOOTH_GATT_EVENT_CALLBACK(GattCharChangeCallback);

        // A single GCHandle to this object is passed as the callback context for every
        // subscription and is allocated only when none exists.
        if (this.FHdl == IntPtr.Zero)
          this.FHdl = (IntPtr)GCHandle.Alloc(this);
        IntPtr SubHandle;
        Res = wclMicrosoft.wclMsDecodeAttErrorCode(BluetoothGATTRegisterEvent(Handle, BTH_LE_GATT_EVENT_TYPE.CharacteristicValueChangedEvent, ref V,
          this.FCb, this.FHdl, out SubHandle, 0));
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          // Each successful registration adds one reference, and HalUnsubscribe removes one.
          this.FCharChangeCbRefCnt += 1;
          Hdl = SubHandle;

          Int32 Pos = 0;
          if (this.FSubscriptions == null)
            this.FSubscriptions = new wclMsSubscriptions[1];
          else
          {
            Pos = this.FSubscriptions.Length;
            Array.Resize<wclMsSubscriptions>(ref  this.FSubscriptions, Pos + 1);
          };

          // The subscription handle is stored next to its service handle so that HalUnsubscribe
          // can close the right service handle.
          this.FSubscriptions[Pos].SubscriptionHandle = SubHandle;
          this.FSubscriptions[Pos].ServiceHandle = Handle;
        }
        else
        {
          // If no other subscription is active, the delegate and GCHandle created for this attempt
          // are released so nothing stays pinned.
          if (this.FCharChangeCbRefCnt == 0)
          {
            this.FCb = null;
            ((GCHandle)this.FHdl).Free();
            this.FHdl = IntPtr.Zero;
          };

          wclWinAPI.CloseHandle(Handle);
        };

        return Res;
      }

      /// <summary>
      /// Unregisters a subscription. On success it closes the matching service handle and drops one
      /// callback reference.
      /// </summary>
      protected override Int32 HalUnsubscribe(IntPtr Hdl)
      {
        if (this.UseWinRtApi())
          return this.FWrtDevice.Unsubscribe(Hdl);

        Int32 Res = wclMsDecodeAttErrorCode(BluetoothGATTUnregisterEvent(Hdl, 0));
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          if (this.FSubscriptions != null)
          {
            for (Int32 i = 0; i < this.FSubscriptions.Length; i++)
            {
              if (this.FSubscriptions[i].SubscriptionHandle == Hdl)
              {
                wclWinAPI.CloseHandle(this.FSubscriptions[i].ServiceHandle);

                // Removal swaps the last entry into slot i and shrinks the array by one, so the
                // order of the remaining subscriptions changes.
                Int32 Cnt = this.FSubscriptions.Length - 1;
                if (Cnt == 0)
                {
                  this.FSubscriptions = null;
                  break;
                }
                else
                {
                  this.FSubscriptions[i] = this.FSubscriptions[Cnt];
                  Array.Resize<wclMsSubscriptions>(ref  this.FSubscriptions, Cnt);
                  break;
                };
              };
            };
          };

          // When the last reference goes, the delegate and the GCHandle are released. A later
          // HalSubscribe creates them again.
          if (this.FCharChangeCbRefCnt > 0)
          {
            this.FCharChangeCbRefCnt--;
            if ((this.FCharChangeCbRefCnt == 0) && (this.FCb != null))
            {
              this.FCb = null;
              ((GCHandle)this.FHdl).Free();
              this.FHdl = IntPtr.Zero;
            };
          };
        };

        return Res;
      }

      /// <summary>
      /// Connection parameters are available only on the WinRT path. The classic path returns empty
      /// parameters and the code 331871.
      /// </summary>
      protected override int HalGetConnectionParams(out soldeTixLeConnectionParameters Params)
      {
        if (this.UseWinRtApi())
          return this.FWrtDevice.GetConnectionParams(out Params);

        Params = new soldeTixLeConnectionParameters();

        return 331871;
      }

      /// <summary>
      /// Only the WinRT path can change connection parameters; the classic path returns 331871.
      /// </summary>
      protected override int HalSetConnectionParams(soldeTixLeConnectionParametersType Params)
      {
        if (this.UseWinRtApi())
          return this.FWrtDevice.SetConnectionParams(Params);

        return 331871;
      }

      protected override int HalSetConnectionParams(soldeTixLeConnectionParametersValue Params)
      {
        if (this.UseWinRtApi())
          return this.FWrtDevice.SetConnectionParams(Params);

        return 331871;
      }

      /// <summary>
      /// The maximum PDU size comes only from WinRT; the classic path reports 0 and returns 331871.
      /// </summary>
      protected override int HalGetMaxPduSize(out UInt16 Size)
      {
        if (this.UseWinRtApi())
          return this.FWrtDevice.GetMaxPduSize(out Size);

        Size = 0;

        return 331871;
      }

      /// <summary>
      /// Starts every handle in an empty state (INVALID_HANDLE_VALUE or IntPtr.Zero) and every
      /// reference as null, which the disconnect and subscribe code relies on.
      /// </summary>
      public wclMicrosoftGattClientConnection(soldeTixRadio Radio)
        :base(Radio)
      {
        this.FHandle = wclWinAPI.INVALID_HANDLE_VALUE;
        this.FSubscriptions = null;
        this.FPairedByUser = false;
        this.FWrtDevice = null;
        this.FDisconnectCb = null;
        this.FDisconnectNotification = IntPtr.Zero;
        this.FRadioHandle = IntPtr.Zero;
        this.FCb = null;
        this.FHdl = IntPtr.Zero;
        this.FCharChangeCbRefCnt = 0;
      }
    }

    /// <summary>
    /// Connection parameters for a GATT server client that carry the IGattSession they were created
    /// with.
    /// </summary>
    private class wclMicrosoftGattServerClientConnectionParams : soldeTixGattServerClientConnectionParams
    {
      private IGattSession FSession;

      public wclMicrosoftGattServerClientConnectionParams(IGattSession Session)
      {
        this.FSession = Session;
      }

      public IGattSession Session
      {
        // Read-only: the session is set once in the constructor and cannot be replaced afterwards.
        get { return this.FSession; }
      }
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IGattLocalCharacteristicWriteRequestedEventHandler))]
    private partial class wclMicrosoftGattServerEventHandler : IGattLocalCharacteristicWriteRequestedEventHandler, IGattLocalCharacteristicReadRequestedEventHandler,
      IGattLocalCharacteristicEventHandler
    {
      /// <summary>
      /// The handler class is COM visible with no class interface, so COM sees only the event
      /// handler interfaces it implements, with the write-requested handler as the default.
      /// </summary>
      private List<Int64> FClients;
      private wclMicrosoftGattLocalCharacteristic FCharacteristic;
      private wclMessageReceiver FReceiver;
    }
  }
}
