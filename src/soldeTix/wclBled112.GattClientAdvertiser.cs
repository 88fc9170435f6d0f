/*
 * Implements the BLED112 dongle's side of the generic GATT client and LE advertiser connections by
 * translating their HAL calls into commands on a wclBled112Device. Descriptor and service reads
 * use per-connection caches, and the cache is refilled from the device only when the caller asks
 * for a device read or nothing is cached yet. Descriptor values arrive as raw byte arrays and are
 * parsed by descriptor type; any bytes left over are passed on untouched. Subscriptions are
 * tracked as a lock-protected list of characteristic value handles. The advertiser runs a worker
 * thread that first sets a name packet and then rotates through the user's advertisements, posting
 * begin, end and error messages to the receiver.
 */
using System;
using System.Device;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using wclCommon;
using wclCommunication;


namespace soldeTix
{
    internal static partial class wclBled112
    {

      /// <summary>
      /// A single attribute (service,
      /// characteristic or
      /// descriptor).
      /// </summary>
      private struct wclBled112AttGroup
      {
        /// <summary>
        /// Start is reported to callers as the service handle.
        /// </summary>
        public ushort Start;

        public ushort _End;

        /// <summary>
        /// A length of 2 marks a 16-bit short UUID; any other length is read as a long UUID.
        /// </summary>
        public uint8array Uuid;
      }

      private struct wclBled112AttInfo
      {
        public ushort Handle;

        public uint8array Uuid;
      }

      private struct wclBled112AttValue
      {
        public ushort Handle;

        /// <summary>
        /// Only the first len bytes of Value.data are meaningful, and the parsers below index by
        /// that length.
        /// </summary>
        public uint8array Value;
      }

      /// <summary>
      /// The signatures below carry raw dongle fields such as the connection number, address, bond
      /// handle and RSSI through to the code that handles the events.
      /// </summary>
      private delegate void wclBled112ConDisconnectEvent(object Sender, byte Connection,
        int Reason);

      private delegate void wclBled112ConStatusEvent(object Sender, byte Connection,
        long Address, soldeTixAddressType AddrType, byte BondHdl, ushort ConnInterval, byte Flags,
        ushort Latency, ushort Timeout);

      private delegate void wclBled112GapScanResponseEvent(object Sender, long Address,
        soldeTixAddressType AddrType, byte BondHandle, uint8array Data, byte PacketType,
        sbyte Rssi);

      private delegate void wclBled112SmPasskeyDisplayEvent(object Sender, byte Connection,
        uint Passkey);

      private delegate void wclBled112AttClientValueEvent(object Sender, byte Connection,
        ushort Handle, byte _Type, uint8array Value);

      private delegate void wclBled112SmBondingFailEvent(object Sender, byte Connection,
        int Error);

      private delegate void wclBled112SmPasskeyRequestEvent(object Sender, byte Connection);

      /// <summary>
      /// Fields of a stored bond, kept as the raw bytes the dongle reports.
      /// </summary>
      private struct wclBled112Bond
      {
        public byte Handle;

        public byte KeySize;

        public bool Mitm;

        public byte Keys;
      }


      private partial class wclBled112GattClientConnection : wclGattClientConnection
      {
        //HAL implementation methods

        protected override int HalReadDescriptors(wclGattCharacteristic Characteristic, wclGattOperationFlag Flag, out wclGattDescriptor[] Descriptors)
        {
          // Descriptors stays null unless the cache ends up non-empty, so success with a null
          // array means the characteristic has no descriptors.
          Descriptors = null;

          wclBled112GattCharacteristic bCharacteristic;
          ushort bNextCharacteristicHandle;
          // FindCharacteristic also yields the handle of the next characteristic, which bounds the
          // handle range where this characteristic's descriptors can sit.
          int Result = FindCharacteristic(Characteristic.ServiceHandle, Characteristic.Handle,
              out bCharacteristic, out bNextCharacteristicHandle);
          if (Result == wclErrors.WCL_E_SUCCESS)
          {
            // The cache is refreshed only on an explicit device read or when it has never been
            // filled; otherwise the stored list is returned as it is.
            if (Flag == wclGattOperationFlag.goReadFromDevice || !bCharacteristic.Descriptors.Cached)
            {
              // Descriptors follow the value handle. For example, with a value handle of 0x0010
              // and a next handle of 0x0014, the search starts at 0x0011. If Start is already past
              // the bound, nothing is read and the existing cache is used.
              ushort Start = (ushort)(Characteristic.ValueHandle + 1);
              if (Start <= bNextCharacteristicHandle)
                Result = InternalReadDescriptors(bCharacteristic, Start, bNextCharacteristicHandle);
              else
                Result = wclErrors.WCL_E_SUCCESS;
            }
            else
              Result = wclErrors.WCL_E_SUCCESS;
          }

          // This also runs when only the cache was used, so every successful path copies
          // bCharacteristic.Descriptors.Cache into the output array.
          if (Result == wclErrors.WCL_E_SUCCESS)
          {
            List<wclBled112GattDescriptor> bDescriptors = bCharacteristic.Descriptors.Cache;
            if (bDescriptors.Count > 0)
            {
              Descriptors = new wclGattDescriptor[bDescriptors.Count];

              for (int i = 0; i < bDescriptors.Count; i++)
              {
                wclBled112GattDescriptor bDescriptor = bDescriptors[i];

                Descriptors[i].ServiceHandle = Characteristic.ServiceHandle;
                Descriptors[i].CharacteristicHandle = Characteristic.Handle;
                Descriptors[i].Handle = bDescriptor.Attribute;

                // Same UUID rule as for services: a length of 2 gives a short UUID read from
                // offset 0, and anything else is parsed as a long UUID.
                Descriptors[i].Uuid.IsShortUuid = bDescriptor.Uuid.len == 2;
                if (Descriptors[i].Uuid.IsShortUuid)
                  Descriptors[i].Uuid.ShortUuid = GetShortUuid(bDescriptor.Uuid, 0);
                else
                  Descriptors[i].Uuid.LongUuid = GetLongUuid(bDescriptor.Uuid, 0);

                // Only the standard short UUIDs map to typed descriptors; every long UUID and any
                // unknown short UUID is reported as a custom descriptor.
                if (!Descriptors[i].Uuid.IsShortUuid)
                  Descriptors[i].DescriptorType = wclGattDescriptorType.dtCustomDescriptor;
                else
                {
                  switch (Descriptors[i].Uuid.ShortUuid)
                  {
                    case WCL_GATT_CHARACTERISTIC_EXTENDED_PROPERTIES_UUID:
                      Descriptors[i].DescriptorType = wclGattDescriptorType.dtCharacteristicExtendedProperties; break;
                    case WCL_GATT_CHARACTERISTIC_USER_DESCRIPTION_UUID:
                      Descriptors[i].DescriptorType = wclGattDescriptorType.dtCharacteristicUserDescription; break;
                    case WCL_GATT_CLIENT_CHARACTERISTIC_CONFIGURATION_UUID:
                      Descriptors[i].DescriptorType = wclGattDescriptorType.dtClientCharacteristicConfiguration; break;
                    case WCL_GATT_SERVER_CHARACTERISTIC_CONFIGURATION_UUID:
                      Descriptors[i].DescriptorType = wclGattDescriptorType.dtServerCharacteristicConfiguration; break;
                    case WCL_GATT_CHARACTERISTIC_FORMAT_UUID:
                      Descriptors[i].DescriptorType = wclGattDescriptorType.dtCharacteristicFormat; break;
                    case WCL_GATT_CHARACTERISTIC_AGGREGATE_FORMAT_UUID:
                      Descriptors[i].DescriptorType = wclGattDescriptorType.dtCharacteristicAggregateFormat; break;
                    default:
                      Descriptors[i].DescriptorType = wclGattDescriptorType.dtCustomDescriptor; break;
                  }
                }
              }
            }
          }

          return Result;
        }

        protected override int HalReadDescriptorValue(wclGattDescriptor Descriptor,
          wclGattOperationFlag Flag, wclGattProtectionLevel Protection,
          ref wclGattDescriptorValue Value)
        {
          // With MITM enabled, requests at protection levels plNone or plAuthentication are
          // refused before any radio traffic takes place.
          if (FMitmEnabled && (Protection == wclGattProtectionLevel.plNone || Protection == wclGattProtectionLevel.plAuthentication))
            return 331780;

          wclBled112AttValue bValue;
          int Result = FDevice.attclient_read_by_handle(FConnection, Descriptor.Handle,
              out bValue);
          if (Result == 0)
          {
            Value.AType = Descriptor.DescriptorType;
            Value.Uuid = Descriptor.Uuid;

            // Len counts the bytes the typed parser consumed. Bytes after Len are copied to
            // Value.Data below, so an unparsed tail is never lost.
            uint Len = 0;
            switch (Descriptor.DescriptorType)
            {
              case wclGattDescriptorType.dtCharacteristicExtendedProperties:
              {
                // An empty value is accepted as all flags false, a one-byte value is rejected, and
                // two or more bytes are decoded from the first byte.
                if (bValue.Value.len < 0x02)
                {
                  if (bValue.Value.len == 0)
                  {
                    Value.CharacteristicExtendedProperties.IsReliableWriteEnabled = false;
                    Value.CharacteristicExtendedProperties.IsAuxiliariesWritable = false;
                  }
                  else
                    Result = 331779;
                }
                else
                {
                  Len = 0x02;
                  // Bit 0 of the first byte sets reliable write and bit 1 sets writable
                  // auxiliaries; the second byte is counted as consumed but is not inspected.
                  Value.CharacteristicExtendedProperties.IsReliableWriteEnabled = (bValue.Value.data[0] & 0x01) != 0;
                  Value.CharacteristicExtendedProperties.IsAuxiliariesWritable = (bValue.Value.data[0] & 0x02) != 0;
                }
              }
              break;

              // The whole value is decoded as UTF-8, so Len equals the full length and Value.Data
              // is never filled for this type.
              case wclGattDescriptorType.dtCharacteristicUserDescription:
              {
                Len = bValue.Value.len;
                if (Len > 0)
                  Value.UserDescription.Description = Encoding.UTF8.GetString(bValue.Value.data, 0, (int)Len);
              }
              break;

              case wclGattDescriptorType.dtClientCharacteristicConfiguration:
              {
                if (bValue.Value.len < 0x02)
                {
                  if (bValue.Value.len == 0)
                  {
                    // A zero-length value reads as not subscribed to either notifications or
                    // indications; a one-byte value is rejected, just as for extended properties.
                    Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = false;
                    Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = false;
                  }
                  else
                    Result = 331779;
                }
                else
                {
                  Len = 0x02;
                  Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = (bValue.Value.data[0] & 0x01) != 0;
                  Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = (bValue.Value.data[0] & 0x02) != 0;
                }
              }
              break;

              // Unlike the two-byte descriptors above, any non-empty value is accepted here, and
              // only bit 0 of its first byte is read.
              case wclGattDescriptorType.dtServerCharacteristicConfiguration:
              {
                if (bValue.Value.len < 0x01)
                  Value.ServerCharacteristicConfiguration.IsBroadcast = false;
                else
                {
                  Len = 0x01;
                  Value.ServerCharacteristicConfiguration.IsBroadcast = (bValue.Value.data[0] & 0x01) != 0;
                }
              }
              break;

              case wclGattDescriptorType.dtCharacteristicFormat:
              {
                // The format descriptor needs at least 7 bytes: format, exponent, a two-byte unit,
                // namespace and a two-byte description. Shorter values return an error code.
                if (bValue.Value.len < 0x07)
                  Result = 331779;
                else
                {
                  Len = 0x07;
                  Value.CharacteristicFormat.Format = (wclGattPresentationFormat)bValue.Value.data[0];
                  Value.CharacteristicFormat.Exponent = bValue.Value.data[1];
                  // The unit is little-endian; bytes 0x27 0x00 give AUnit 0x0027. Description is
                  // decoded the same way from bytes 5 and 6.
                  Value.CharacteristicFormat.AUnit = (ushort)(bValue.Value.data[2] + (bValue.Value.data[3] << 0x8));
                  Value.CharacteristicFormat.NameSpace = (byte)bValue.Value.data[4];
                  Value.CharacteristicFormat.Description = (ushort)(bValue.Value.data[5] + (bValue.Value.data[6] << 0x8));
                }
              }
              break;

              case wclGattDescriptorType.dtCharacteristicAggregateFormat:
              {
                // Len takes the full length, so nothing goes to Value.Data. Count is len/2; with 5
                // bytes, Count is 2 and the fifth byte is not decoded into any handle.
                if (bValue.Value.len > 0x00)
                {
                  Len = bValue.Value.len;
                  int Count = (int)(Len / 0x02);
                  Value.CharacteristicAggregateFormat.Handles = new ushort[Count];
                  for (int j = 0; j < Count; j++)
                  {
                    int i = j * 0x02;
                    // Each pair is little-endian, so 0x2A 0x00 gives 0x002A.
                    Value.CharacteristicAggregateFormat.Handles[j] = (ushort)(bValue.Value.data[i] + (bValue.Value.data[i + 0x01] << 0x08));
                  }
                }
              }
              break;
            }

            // For example, a 3-byte extended-properties value has Len 2, so Value.Data receives
            // one byte.
            if (Result == wclErrors.WCL_E_SUCCESS && Len < bValue.Value.len)
            {
              Value.Data = new byte[bValue.Value.len - Len];
              Array.Copy(bValue.Value.data, (int)Len, Value.Data, 0, bValue.Value.len - Len);
            }
          }

          return Result;
        }

        protected override int HalReadIncludedServices(wclGattService Service, wclGattOperationFlag Flag, out wclGattService[] Services)
        {
          // Included services always fail here with a fixed error code and a null array.
          Services = null;
          return 331871;
        }

        protected override int HalReadServices(wclGattOperationFlag Flag, out wclGattService[] Services)
        {
          Services = null;

          int aRes = wclErrors.WCL_E_SUCCESS;
          // InternalReadServices refills FServices.Cache; without a device read flag and with a
          // filled cache, the stored list is reused.
          if (Flag == wclGattOperationFlag.goReadFromDevice || !FServices.Cached)
            aRes = InternalReadServices();

          // An empty cache yields success with Services left null.
          if (aRes == wclErrors.WCL_E_SUCCESS && FServices.Cache.Count > 0)
          {
            Services = new wclGattService[FServices.Cache.Count];
            for (int i = 0; i < FServices.Cache.Count; i++)
            {
              wclBled112AttGroup group = FServices.Cache[i].Attribute;
              Services[i].Handle = group.Start;

              Services[i].Uuid.IsShortUuid = group.Uuid.len == 2;
              if (Services[i].Uuid.IsShortUuid)
                Services[i].Uuid.ShortUuid = GetShortUuid(group.Uuid, 0);
              else
                Services[i].Uuid.LongUuid = GetLongUuid(group.Uuid, 0);
            }
          }

          return aRes;
        }

        protected override int HalWriteCharacteristicValue(wclGattCharacteristic Characteristic,
          wclGattProtectionLevel Protection, byte[] Value)
        {
          if (FMitmEnabled && (Protection == wclGattProtectionLevel.plNone || Protection == wclGattProtectionLevel.plAuthentication))
            return 331780;

          int Result;
          // A value of more than 20 bytes needs a long write. Write-without-response
          // characteristics cannot take one, so the call is refused. A null or short value goes
          // through a single short write.
          if (Value != null && Value.Length > 20)
          {
            if (Characteristic.IsWritableWithoutResponse)
              return 331832;

            Result = ExecuteLongWrite(Characteristic, Value);
          }
          else
            Result = ExecuteShortWrite(Characteristic, Value);

          // After a successful write the cached characteristic value is updated. If the
          // characteristic can't be found in the cache, the write result is still returned
          // unchanged.
          if (Result == wclErrors.WCL_E_SUCCESS)
          {
            wclBled112GattCharacteristic bCharacteristic;
            ushort bNextCharacteristicHandle;
            // let's update characteristic value
            if (FindCharacteristic(Characteristic.ServiceHandle, Characteristic.Handle,
                out bCharacteristic, out bNextCharacteristicHandle) == wclErrors.WCL_E_SUCCESS)
              bCharacteristic.SetValue(Value);
          }

          return Result;
        }

        protected override int HalWriteDescriptorValue(wclGattDescriptor Descriptor,
          wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
        {
          if (FMitmEnabled && (Protection == wclGattProtectionLevel.plNone || Protection == wclGattProtectionLevel.plAuthentication))
            return 331780;

          // BufValue keeps len 0 and null data if a custom descriptor has no data, so an empty
          // value is written.
          uint8array BufValue = new uint8array();

          switch (Value.AType)
          {
            case wclGattDescriptorType.dtClientCharacteristicConfiguration:
            {
              // Notification sets bit 0 and indication sets bit 1 of the first byte, and the
              // second byte stays zero. Subscribing to both gives 0x03 0x00.
              BufValue.len = 0x02;
              BufValue.data = new byte[0x02];
              if (Value.ClientCharacteristicConfiguration.IsSubscribeToNotification)
                BufValue.data[0] |= 0x01;
              if (Value.ClientCharacteristicConfiguration.IsSubscribeToIndication)
                BufValue.data[0] |= 0x02;
            }
            break;

            case wclGattDescriptorType.dtServerCharacteristicConfiguration:
            {
              // This is written as two bytes, with only bit 0 of the first byte ever set.
              BufValue.len = 0x02;
              BufValue.data = new byte[0x02];
              if (Value.ServerCharacteristicConfiguration.IsBroadcast)
                BufValue.data[0] = 0x01;
            }
            break;

            case wclGattDescriptorType.dtCustomDescriptor:
            {
              if (Value.Data != null && Value.Data.Length > 0)
              {
                // uint8array.len is a byte, so custom data longer than 255 bytes is refused
                // instead of being truncated.
                if (Value.Data.Length > byte.MaxValue)
                  return 65536;
                else
                {
                  BufValue.len = (byte)(Value.Data.Length);
                  BufValue.data = Value.Data;
                }
              }
            }
            break;

            // Other descriptor types, such as user description or format, can't be written through
            // this method.
            default:
              return 65536;
          }

          // Returns the device's result code directly; no descriptor cache is updated here.
          return FDevice.attclient_attribute_write(FConnection, Descriptor.Handle, BufValue);
        }

        protected override int HalSubscribe(wclGattCharacteristic Characteristic, out IntPtr Hdl)
        {
          Hdl = IntPtr.Zero;
          // The lock guards FSubscriptions against concurrent subscribe and unsubscribe calls.
          // Only this local list changes here, and no command is sent to the device.
          lock (FSubscriptionsCs)
          {
            if (FSubscriptions.Count > 0)
            {
              for (int i = 0; i < FSubscriptions.Count; i++)
              {
                // A value handle can be subscribed only once; a second attempt returns an error
                // code.
                if (FSubscriptions[i] == Characteristic.ValueHandle)
                  return 331801;
              }
            }

            FSubscriptions.Add(Characteristic.ValueHandle);
            // The value handle itself becomes the subscription handle, which HalUnsubscribe
            // converts back to a ushort.
            Hdl = (IntPtr)Characteristic.ValueHandle;
          }

          return wclErrors.WCL_E_SUCCESS;
        }

        protected override int HalUnsubscribe(IntPtr Hdl)
        {
          // The handle goes through int because the list stores ushort value handles. It holds one
          // whenever it came from HalSubscribe.
          ushort hVal = (ushort)(int)Hdl;
          lock (FSubscriptionsCs)
          {
            if (FSubscriptions.Count > 0)
            {
              for (int i = 0; i < FSubscriptions.Count; i++)
              {
                if (FSubscriptions[i] == hVal)
                {
                  FSubscriptions.RemoveAt(i);
                  return wclErrors.WCL_E_SUCCESS;
                }
              }
            }
          }

          // This point is reached when the handle was never subscribed or was already removed.
          return 331802;
        }

        protected override int HalGetConnectionParams(out soldeTixLeConnectionParameters Params)
        {
          // The values come from the fields this connection stores; the device is not queried.
          Params.Interval = FInterval;
          Params.Latency = FLatency;
          Params.LinkTimeout = FLinkTimeout;

          return wclErrors.WCL_E_SUCCESS;
        }

        protected override int HalSetConnectionParams(soldeTixLeConnectionParametersType Params)
        {
          // The connection_update arguments use the usual LE units: intervals in steps of 1.25 ms,
          // so 24 × 1.25 = 30 ms, and timeout in steps of 10 ms, so 400 × 10 ms = 4 s.
          ushort MinInterval = 0;
          ushort MaxInterval = 0;
          ushort Latency = 0;
          ushort LinkTimeout = 0;

          int Result = wclErrors.WCL_E_SUCCESS;

          switch (Params)
          {
            case soldeTixLeConnectionParametersType.ppBalanced:
            {
              MinInterval = 24; // 30 - 60 ms 
              MaxInterval = 48;
              LinkTimeout = 400; // 4 seconds
              Latency = 0;
            }
            break;

            case soldeTixLeConnectionParametersType.ppPowerOptimized:
            {
              MinInterval = 72; // 90 - 180 ms 
              MaxInterval = 144;
              LinkTimeout = 600; // 6 seconds
              Latency = 0x0; // In order to manage connection robustness, the Latency should be set to 0. A higher value means slave can skip a certain number of connection events which can lead to connection drop if those packets were important.
            }
            break;

            case soldeTixLeConnectionParametersType.ppThroughputOptimized:
            {
              MinInterval = 12; // 15 ms
              MaxInterval = 12;
              LinkTimeout = 200; // 2 seconds
              Latency = 0;
            }
            break;

            default:
              // An unknown preset returns an error code without contacting the device.
              Result = 331968;
            break;
          }

          if (Result == wclErrors.WCL_E_SUCCESS)
            Result = FDevice.connection_update(FConnection, MinInterval, MaxInterval, Latency, LinkTimeout);

          return Result;
        }

        protected override int HalSetConnectionParams(soldeTixLeConnectionParametersValue Params)
        {

          // Caller values are passed through unchecked; any validation is left to the device's
          // reply.
          return FDevice.connection_update(FConnection, Params.MinInterval,
              Params.MaxInterval, Params.Latency, Params.LinkTimeout);
        }

        protected override int HalGetMaxPduSize(out ushort Size)
        {
          // Always reports 23, the value that matches the 20-byte limit on short writes (23 minus
          // a 3-byte write header).
          Size = 23;

          return wclErrors.WCL_E_SUCCESS;
        }
        //HAL implementation methods

        //ctor(s) and dtor
        public wclBled112GattClientConnection(soldeTixRadio Radio) : base(Radio)
        {
          // Only a radio whose Api is baBled112 is accepted, because the cast to wclBled112Radio
          // below depends on it.
          if ((Radio.Api != soldeTixApi.baBled112))
            throw new wclCommon.wclECritical("Wrong radio object!");

          FConnectEvent = null;
          FParamsEvent = null;
          FConnected = false;
          // The connection starts as not connected, with connection number 0xFF and zeroed link
          // parameters.
          FConnection = 0xFF;
          FDevice = ((wclBled112Radio)Radio).Device;
          FInterval = 0;
          FLatency = 0;
          FLinkTimeout = 0;
          FServices = null;
          FSubscriptions = new List<ushort>();
          FSubscriptionsCs = new object();
        }
        //ctor(s) and dtor
      }

      private class wclBled112AdvertiserConnection : soldeTixLeAdvertiserConnection
      {
        //HAL methods implementation

        private bool InitAdvertisement(soldeTixLeAdvertisement Adv, ref uint8array AdData)
        {
          // Requires AdData.data to have at least 255 bytes, since every byte is cleared before
          // the frames are packed.
          AdData.len = 0;

          soldeTixLeAdvertisementFrame[] fs;
          for (int j = 0; j < 255; j++)
            AdData.data[j] = 0;

          Adv.GetFrames(out fs);
          if (fs == null || fs.Length == 0)
            return false;

          byte count = 0;
          foreach (soldeTixLeAdvertisementFrame frame in fs)
          {
            int len = frame.Data.Length;
            if (len != 0)
            {
              // Each frame adds its data plus a length byte and a type byte; company-assigned
              // frames add two more bytes for the company ID. A company frame with 4 data bytes
              // adds 8 bytes in all.
              AdData.len += (byte)(len + 0x02);
              if (frame.DataType == wclUUIDs.LE_GAP_AD_TYPE_MANUFACTURER)
                AdData.len += 0x02;

              // The length byte counts the type byte and the payload but not itself, so that
              // company frame gets a length byte of 7.
              AdData.data[count] = (byte)(len + 0x01);
              if (frame.DataType == wclUUIDs.LE_GAP_AD_TYPE_MANUFACTURER)
                AdData.data[count] += 0x02;
              count++;
              AdData.data[count] = frame.DataType;
              count++;

              // The company ID goes low byte first, followed by the frame data.
              if (frame.DataType == wclUUIDs.LE_GAP_AD_TYPE_MANUFACTURER)
              {
                AdData.data[count] = wclHelpers.LoByte(frame.CompanyId);
                count++;
                AdData.data[count] = wclHelpers.HiByte(frame.CompanyId);
                count++;
                Array.Copy(frame.Data, 0, AdData.data, count, len);
                count += (byte)len;
              }
              else
              {
                Array.Copy(frame.Data, 0, AdData.data, count, len);
                count += (byte)len;
              }
            }
          }

          // Returns false when there are no frames or when every frame is empty, so nothing usable
          // was packed.
          return AdData.len > 0;
        }

        private void ThreadProc()
        {
          // Mode (0x00, 0x00) is set before anything is configured and again when the loop ends.
          FDevice.gap_set_mode(0x00, 0x00);

          string sDeviceName;
          // The radio name is needed for the first packet, so a failure here stops setup and is
          // reported through FInitResult.
          FInitResult = FRadio._HalGetName(out sDeviceName);
          if (FInitResult == 0)
            FInitResult = FDevice.gap_set_adv_parameters(Interval, Interval, 0x07);

          uint8array[] adData = new uint8array[2];
          adData[0] = new uint8array();
          adData[0].data = new byte[255];
          adData[1] = new uint8array();
          adData[1].data = new byte[255];
          if (FInitResult == 0)
          {
            // The first packet starts with the three bytes 0x02 0x01 0x04, a single
            // length-type-value structure.
            adData[0].len = 0x03;
            adData[0].data = new byte[255];
            adData[0].data[0x00] = 0x02;
            adData[0].data[0x01] = 0x01;
            adData[0].data[0x02] = 0x04;

            int nameLen = sDeviceName.Length;
            if (nameLen > 0)
            {
              // The name is cut to 26 characters and the structure type changes from 0x09 to 0x08.
              // A 30-character name gives nameLen 26, a length byte of 27 and a total packet
              // length of 3 + 28 = 31 bytes.
              if (nameLen > 26)
              {
                nameLen = 26;
                adData[0].data[0x04] = 0x08;
              }
              else
                adData[0].data[0x04] = 0x09;

              adData[0].len += (byte)(0x02 + nameLen);
              adData[0].data[0x03] = (byte)(nameLen + 0x01);
              // The name is encoded as ASCII, so each character takes one byte and nameLen matches
              // the byte count.
              Array.Copy(Encoding.ASCII.GetBytes(sDeviceName), 0, adData[0].data, 0x05, nameLen);
            }

            FInitResult = FDevice.gap_set_adv_data(false, adData[0]);
            if (FInitResult == 0)
              FInitResult = FDevice.gap_set_mode(0x00, 0x04);
          }

          // FInitResult must be set before this signal because HalStart reads it as soon as the
          // wait returns.
          FInitEvent.Set();
          if (FInitResult == 0)
          {
            int index = 0;
            bool bRes = true;
            while (true)
            {
              bool bTerminated;
              if (bRes)
              {
                // Each packet stays on air for (1000 + Interval × 0.625) × (Multiplier + 1) ms.
                // With Interval 160 and Multiplier 2, that is 1100 × 3 = 3300 ms. Setting
                // FTermEvent ends the wait early.
                bTerminated = FTermEvent.WaitOne((int)((1000.0 + (Interval * 0.625)) * ((Multiplier + 1))));
                // index is already one past the packet just shown, so the end message goes out for
                // index − 1. It is skipped on the first pass.
                if (index > 0)
                {
                  wclMessage aMsg = new soldeTixLeAdvertisingEndMessage(soldeTixApi.baBled112, index - 0x01);
                  Receiver.Post(aMsg, false);
                  aMsg.Release();
                }
              }
              else
                bTerminated = FTermEvent.WaitOne(0);

              if (bTerminated)
                break;

              // Once every advertisement has been shown, the name packet is restored and the cycle
              // starts again. With an empty list, only the name packet is rewritten each period.
              if (index == Advertisements.Count)
              {
                FDevice.gap_set_adv_data(false, adData[0]);
                index = 0;
                bRes = true;
              }
              else
              {
                soldeTixLeAdvertisement Adv = Advertisements[index];
                // adData[1] is reused for every advertisement, and InitAdvertisement clears it
                // first.
                bRes = InitAdvertisement(Adv, ref adData[1]);

                wclMessage Msg;
                if (bRes)
                {
                  FDevice.gap_set_adv_data(false, adData[1]);
                  Msg = new soldeTixLeAdvertisingBeginMessage(soldeTixApi.baBled112, index);
                }
                else
                  Msg = new soldeTixLeAdvertisingErrorMessage(soldeTixApi.baBled112, index,
                      331963);

                Receiver.Post(Msg, false);
                Msg.Release();

                index++;
              }
            }

            // Advertising stops only when the loop exits through termination, and HalStop waits
            // for this in Join.
            FDevice.gap_set_mode(0x00, 0x00);
          }
        }

        protected override int HalStart()
        {
          // A running worker thread means advertising has already started.
          if (FThread != null)
            return 331827;

          // Only legacy advertising is built by this class, so extended advertising is refused.
          if (UseExtendedAdvertisement)
            return 331970;

          try
          {
            // Each failure to create a resource returns its own error code.
            FTermEvent = new ManualResetEvent(false);
          }
          catch (Exception)
          {
            FTermEvent = null;
          }

          if (FTermEvent == null)
            return 331830;

          try
          {
            FInitEvent = new ManualResetEvent(false);
          }
          catch (Exception)
          {
            FInitEvent = null;
          }

          int Result;
          if (FInitEvent == null)
            Result = 331829;
          else
          {
            try
            {
              FThread = new Thread(ThreadProc);
            }
            catch (Exception)
            {
              FThread = null;
            }

            if (FThread == null)
              Result = 331831;
            else
            {
              FThread.Start();
              // The call blocks until the worker has finished setup, whether it succeeded or not,
              // and then returns the worker's result.
              FInitEvent.WaitOne();
              Result = FInitResult;
              if (Result != wclErrors.WCL_E_SUCCESS)
                FThread = null;
            }

            // The worker only sets FInitEvent once, before its loop, so the event can be closed
            // here on every path.
            FInitEvent.Close();
            FInitEvent = null;
          }

          // On a failed setup the worker skips its loop and does not use FTermEvent, so the event
          // is released at once.
          if (Result != wclErrors.WCL_E_SUCCESS)
          {
            FTermEvent.Close();
            FTermEvent = null;
          }

          return Result;
        }

        protected override int HalStop()
        {
          if (FThread == null)
            return 331828;

          // Signalling the event cuts short the current wait. Join then waits for the final mode
          // change on the worker thread.
          FTermEvent.Set();
          FThread.Join();
          FThread = null;
          FTermEvent.Close();
          FTermEvent = null;
          // FInitResult is reset so the next start begins from a success value.
          FInitResult = wclErrors.WCL_E_SUCCESS;

          return wclErrors.WCL_E_SUCCESS;
        }
        //HAL methods implementation

        //ctor(s) and dtor
        public wclBled112AdvertiserConnection(soldeTixRadio Radio) : base(Radio)
        {
          FInitEvent = null;
          FInitResult = wclErrors.WCL_E_SUCCESS;
          FTermEvent = null;
          FThread = null;
          FRadio = (wclBled112Radio)Radio;
          FDevice = FRadio.Device;
        }
        //ctor(s) and dtor

        private ManualResetEvent FInitEvent;
        /// <summary>
        /// Written by the worker thread before FInitEvent is set, and read by HalStart after the
        /// wait.
        /// </summary>
        private int FInitResult;
        private ManualResetEvent FTermEvent;
        private Thread FThread;
        private wclBled112Device FDevice;
        private wclBled112Radio FRadio;
      }
    }
}
