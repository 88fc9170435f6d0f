/*
 * Receives Bluetooth LE advertisement messages from the radio's message channel and turns them
 * into typed events. MessageReceived filters by message category and by the radio's Api, drops
 * frame messages unless monitoring is on, and routes each message id to one Do method.
 * Manufacturer data and 16-bit service data are first run through ParseManufacturerRawFrame and
 * ParseEddystoneBeacons, which raise iBeacon, AltBeacon and Eddystone events when the bytes match.
 * Start opens the inherited Receiver and then calls the subclass's HalStart. Stop calls HalStop
 * and then closes the Receiver, and FMonitoring changes only when both steps succeed.
 */
namespace soldeTix {
  using System;

  using wclCommon;
  using wclCommunication;


  public abstract class soldeTixLeBeaconWatcherConnection : wclCustomConnection {
    /// <summary>
    /// True only between a successful Start and a successful Stop; every frame message in
    /// MessageReceived is gated on it.
    /// </summary>
    private bool FMonitoring;
    /// <summary>
    /// Never null after construction; incoming messages must carry its Api value to be handled.
    /// </summary>
    private soldeTixRadio FRadio;
    /// <summary>
    /// Defaults to smActive and is overwritten by each Start call that is not rejected for already
    /// monitoring.
    /// </summary>
    private soldeTixLeScanningMode FScanningMode;

    /// <summary>
    /// Subclass hooks for the platform scan; Start and Stop treat 0 as success and return any other
    /// value unchanged.
    /// </summary>
    protected abstract int HalStart();
    protected abstract int HalStop();

    /// <summary>
    /// Decodes Eddystone payloads from 16-bit service data, where Data begins with the frame type
    /// byte; data that is too short or of another type raises no event.
    /// </summary>
    private void ParseEddystoneBeacons(long Address, long Timestamp, sbyte Rssi,
      ushort Uuid, byte[] Data) {

      // Only service UUID 0xFEAA is decoded; null or empty data returns without any event.
      if (Uuid == 0xFEAA && Data != null && Data.Length > 0) {

        var frameType = Data[0];

        switch (frameType) {

          case 0x00: // UID frame

            // 18 bytes are needed: type, TX power and a 16-byte identifier at offsets 2 to 17.
            if (Data.Length >= 18) {
              var txRssi = (sbyte)Data[1];
              // The identifier bytes are read big-endian into the first three Guid fields and in
              // order into the last eight, which reverses the byte swap done by the advertisement
              // classes' GetFrames; for example bytes 00 11 22 33 44 55 66 77 88 ... give a Guid
              // whose string starts 00112233-4455-6677-8899.
              var guid = new Guid(Data[5] + ((uint)Data[4] << 8) + ((uint)Data[3] << 16) +
                ((uint)Data[2] << 24), (ushort)(Data[7] + (Data[6] << 8)),
                (ushort)(Data[9] + (Data[8] << 8)), Data[10], Data[11], Data[12],
                Data[13], Data[14], Data[15], Data[16], Data[17]);

              byte[] data = null;

              // Bytes after the identifier are passed on as a copy; with exactly 18 bytes the
              // event gets null.
              if (Data.Length > 18) {
                data = new byte[Data.Length - 18];
                Array.Copy(Data, 18, data, 0, data.Length);
              }

              DoEddystoneUidFrame(Address, Timestamp, Rssi, txRssi, guid, data);
            }
            break;

          case 0x10: // URL frame

            if (Data.Length >= 3) {
              var txRssi = (sbyte)Data[1];

              var url = "";

              // Only scheme codes 0 to 3 produce a prefix; any other code leaves url empty, so no
              // URL event is raised.
              var schemeCode = Data[2];
              switch (schemeCode) {

                case 0:
                  url = "http://www.";
                  break;

                case 1:
                  url = "https://www.";
                  break;

                case 2:
                  url = "http://";
                  break;

                case 3:
                  url = "https://";
                  break;
              }

              if (url != "") {

                var i = 3;
                while (i < Data.Length) {

                  // Bytes 33 to 126 are copied as ASCII; a space (32), codes 14 to 32 and codes
                  // from 127 up match no expansion case and are silently dropped.
                  if (Data[i] > 32 && Data[i] < 127) {
                    url += Convert.ToChar(Data[i]).ToString();
                  } else {
                    var encoding = Data[i];

                    switch (encoding) {

                      case 0:
                        url += ".com/";
                        break;

                      case 1:
                        url += ".org/";
                        break;

                      case 2:
                        url += ".edu/";
                        break;

                      case 3:
                        url += ".net/";
                        break;

                      case 4:
                        url += ".info/";
                        break;

                      case 5:
                        url += ".biz/";
                        break;

                      case 6:
                        url += ".gov/";
                        break;

                      case 7:
                        url += ".com";
                        break;

                      case 8:
                        url += ".org";
                        break;

                      case 9:
                        url += ".edu";
                        break;

                      case 10:
                        url += ".net";
                        break;

                      case 11:
                        url += ".info";
                        break;

                      case 12:
                        url += ".biz";
                        break;

                      case 13:
                        url += ".gov";
                        break;
                    }
                  }

                  ++i;
                }

                // With exactly 3 bytes the event still fires, carrying only the scheme prefix.
                DoEddystoneUrlFrame(Address, Timestamp, Rssi, txRssi, url);
              }
            }
            break;

          case 0x20: // TLM frame

            // 14 bytes are needed; byte 1 is not read.
            if (Data.Length >= 14) {
              // Battery is the big-endian value of bytes 2 and 3, e.g. 0x0B 0xB8 gives 3000.
              var battery = (ushort)((Data[2] << 8) + Data[3]);
              // Temperature is a signed 8.8 fixed-point value: 0x19 0x80 gives 6528 / 256 = 25.5,
              // and the short cast makes 0xFF 0x80 give -128 / 256 = -0.5.
              var temp = (short)((Data[4] << 8) | Data[5]) / 256.0;

              // Both counters are 32-bit big-endian, taken from bytes 6 to 9 and 10 to 13; the
              // uint casts keep the shift by 24 from producing a negative int.
              var advCnt = ((uint)Data[6] << 24) + ((uint)Data[7] << 16) +
                ((uint)Data[8] << 8) + Data[9];

              var secCnt = ((uint)Data[10] << 24) + ((uint)Data[11] << 16) +
                ((uint)Data[12] << 8) + Data[13];

              byte[] data = null;

              // Trailing bytes beyond 14 are copied; otherwise the data passed on is null.
              if (Data.Length > 14) {
                data = new byte[Data.Length - 14];
                Array.Copy(Data, 14, data, 0, data.Length);
              }

              DoEddystoneTlmFrame(Address, Timestamp, Rssi, advCnt, battery, secCnt,
                temp, data);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Classifies manufacturer-specific data as the 02 15 layout or the BE AC layout by its first
    /// two bytes. CompanyId is only passed through and never checked, so either layout is
    /// recognised under any company.
    /// </summary>
    private void ParseManufacturerRawFrame(long Address, long Timestamp,
      sbyte Rssi, ushort CompanyId, byte[] Data) {

      // Both layouts need at least 23 bytes; shorter or null data raises no beacon event.
      if (Data != null && Data.Length >= 23) {

        // Prefix 02 15 selects the 23-byte layout that soldeTixLeiBeaconAdvertisement and
        // soldeTixLeProximityBeaconAdvertisement build.
        if (Data[0] == 0x02 && Data[1] == 0x15) { // iBeacon

          var guid = new Guid(Data[5] + ((uint)Data[4] << 8) + ((uint)Data[3] << 16) +
            ((uint)Data[2] << 24), (ushort)(Data[7] + (Data[6] << 8)),
            (ushort)(Data[9] + (Data[8] << 8)), Data[10], Data[11], Data[12],
            Data[13], Data[14], Data[15], Data[16], Data[17]);
          // Major and minor are big-endian at offsets 18-19 and 20-21, the order GetFrames writes
          // them.
          var major = (ushort)(Data[19] + (Data[18] << 8));
          var minor = (ushort)(Data[21] + (Data[20] << 8));
          // The cast restores the signed TX power, e.g. 0xC5 becomes -59.
          var txRssi = (sbyte)Data[22];

          byte[] data = null;

          // Bytes past 23 are copied into data; otherwise the event gets null.
          if (Data.Length > 23) {
            data = new byte[Data.Length - 23];
            Array.Copy(Data, 23, data, 0, data.Length);
          }

          DoProximityBeaconFrame(Address, Timestamp, Rssi, CompanyId, major, minor,
            guid, txRssi, data);

        } else {

          // AltBeacon needs one byte more for the reserved field at offset 23.
          if (Data.Length >= 24) {
            if (Data[0] == 0xBE && Data[1] == 0xAC) { // AltBeacon

              var guid = new Guid(Data[5] + ((uint)Data[4] << 8) + ((uint)Data[3] << 16) +
                ((uint)Data[2] << 24), (ushort)(Data[7] + (Data[6] << 8)),
                (ushort)(Data[9] + (Data[8] << 8)), Data[10], Data[11], Data[12],
                Data[13], Data[14], Data[15], Data[16], Data[17]);
              var major = (ushort)(Data[19] + (Data[18] << 8));
              var minor = (ushort)(Data[21] + (Data[20] << 8));
              var txRssi = (sbyte)Data[22];
              // The reserved byte is passed through without interpretation.
              var reserved = Data[23];

              byte[] data = null;

              if (Data.Length > 24) {
                data = new byte[Data.Length - 24];
                Array.Copy(Data, 24, data, 0, data.Length);
              }

              DoAltBeaconFrame(Address, Timestamp, Rssi, CompanyId, major, minor, guid,
                txRssi, reserved, data);
            }
          }
        }
      }
    }

    /// <summary>
    /// Base handling runs first; then only category 3 messages for this radio's Api are examined,
    /// and ids not listed below are ignored.
    /// </summary>
    protected override void MessageReceived(wclMessage Message) {
      base.MessageReceived(Message);

      if (Message.Category == 3) { // Bluetooth messages
        var msg = (soldeTixMessage)Message;

        // Messages carrying a different Api than FRadio are ignored.
        if (msg.Api == FRadio.Api) {

          switch (msg.Id) {

            // Stop's return value is discarded, so this does nothing when monitoring is already
            // off.
            case 2: // Another monitoring attempt
              Stop();
              break;

            // Frame messages arriving while not monitoring are dropped, for this id and every
            // frame id up to 61.
            case 50:
              if (FMonitoring) {
                var recMsg = (soldeTixLeManufacturerRawFrameMessage)msg;
                // The beacon parse runs before the raw callback, so OnProximityBeaconFrame or
                // OnAltBeaconFrame fires ahead of OnManufacturerRawFrame for the same message.
                ParseManufacturerRawFrame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.CompanyId, recMsg.Data);
                DoManufacturerRawFrame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.CompanyId, recMsg.Data);
              }
              break;

            case 51:
              if (FMonitoring) {
                var recMsg = (soldeTixLeAdvertisementRawFrameMessage)msg;
                DoAdvertisementRawFrame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.DataType, recMsg.Data);
              }
              break;

            case 52:
              if (FMonitoring) {
                var recMsg = (soldeTixLeAdvertisementFrameInformationMessage)msg;
                DoAdvertisementFrameInformation(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Name, recMsg.PacketType, recMsg.Flags);
              }
              break;

            case 53:
              if (FMonitoring) {
                var recMsg = (soldeTixLeAdvertisementUuidFrameMessage)msg;
                DoAdvertisementUuidFrame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Uuid);
              }
              break;

            case 54:
              if (FMonitoring) {
                var recMsg = (soldeTixLeAdvertisementExtFrameInformationMessage)msg;
                DoAdvertisementExtFrameInformation(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.AddressType, recMsg.TxPower, recMsg.Flags);
              }
              break;

            case 55:
              if (FMonitoring) {
                var recMsg = (soldeTixLeService16DataFrameMessage)msg;
                // As with id 50, any Eddystone event fires before the generic 16-bit service data
                // event.
                ParseEddystoneBeacons(recMsg.Address, recMsg.Timestamp, recMsg.Rssi,
                  recMsg.Uuid, recMsg.Data);
                DoAdvertisementService16DataFrame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Uuid, recMsg.Data);
              }
              break;

            case 56:
              if (FMonitoring) {
                var recMsg = (soldeTixLeService32DataFrameMessage)msg;
                DoAdvertisementService32DataFrame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Uuid, recMsg.Data);
              }
              break;

            case 57:
              if (FMonitoring) {
                var recMsg = (soldeTixLeService128DataFrameMessage)msg;
                DoAdvertisementService128DataFrame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Uuid, recMsg.Data);
              }
              break;

            case 58:
              if (FMonitoring) {
                var recMsg = (soldeTixLeServiceSol16FrameMessage)msg;
                DoAdvertisementServiceSol16Frame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Uuid);
              }
              break;

            case 59:
              if (FMonitoring) {
                var recMsg = (soldeTixLeServiceSol32FrameMessage)msg;
                DoAdvertisementServiceSol32Frame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Uuid);
              }
              break;

            case 60:
              if (FMonitoring) {
                var recMsg = (soldeTixLeServiceSol128FrameMessage)msg;
                DoAdvertisementServiceSol128Frame(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Uuid);
              }
              break;

            case 61:
              if (FMonitoring) {
                var recMsg = (soldeTixLeAdvertisementReceived)msg;
                DoAdvertisementReceived(recMsg.Address, recMsg.Timestamp,
                  recMsg.Rssi, recMsg.Data);
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// Each Do method raises its event only if a handler is attached; a subclass override replaces
    /// the event unless it calls the base method.
    /// </summary>
    protected virtual void DoAdvertisementFrameInformation(long Address,
      long Timestamp, sbyte Rssi, string Name, soldeTixLeAdvertisementType PacketType,
      soldeTixLeAdvertisementFlag Flags) {

      if (OnAdvertisementFrameInformation != null) {
        OnAdvertisementFrameInformation(this, Address, Timestamp, Rssi, Name, PacketType, Flags);
      }
    }

    protected virtual void DoAdvertisementExtFrameInformation(long Address,
      long Timestamp, sbyte Rssi, soldeTixAddressType AddressType,
      sbyte TxPower, soldeTixLeExtendedFrameFlag Flags) {

      if (OnAdvertisementExtFrameInformation != null) {
        OnAdvertisementExtFrameInformation(this, Address, Timestamp, Rssi,
          AddressType, TxPower, Flags);
      }
    }

    protected virtual void DoAdvertisementRawFrame(long Address,
      long Timestamp, sbyte Rssi, byte DataType, byte[] Data) {

      if (OnAdvertisementRawFrame != null) {
        OnAdvertisementRawFrame(this, Address, Timestamp, Rssi, DataType, Data);
      }
    }

    protected virtual void DoAdvertisementReceived(long Address,
      long Timestamp, sbyte Rssi, byte[] Data) {

      if (OnAdvertisementReceived != null) {
        OnAdvertisementReceived(this, Address, Timestamp, Rssi, Data);
      }
    }

    protected virtual void DoAdvertisementService16DataFrame(long Address,
      long Timestamp, sbyte Rssi, ushort Uuid, byte[] Data) {

      if (OnAdvertisementService16DataFrame != null) {
        OnAdvertisementService16DataFrame(this, Address, Timestamp, Rssi,
          Uuid, Data);
      }
    }

    protected virtual void DoAdvertisementService32DataFrame(long Address,
      long Timestamp, sbyte Rssi, uint Uuid, byte[] Data) {

      if (OnAdvertisementService32DataFrame != null) {
        OnAdvertisementService32DataFrame(this, Address, Timestamp, Rssi,
          Uuid, Data);
      }
    }

    protected virtual void DoAdvertisementService128DataFrame(long Address,
      long Timestamp, sbyte Rssi, Guid Uuid, byte[] Data) {

      if (OnAdvertisementService128DataFrame != null) {
        OnAdvertisementService128DataFrame(this, Address, Timestamp, Rssi,
          Uuid, Data);
      }
    }

    protected virtual void DoAdvertisementServiceSol16Frame(long Address,
      long Timestamp, sbyte Rssi, ushort Uuid) {

      if (OnAdvertisementServiceSol16Frame != null) {
        OnAdvertisementServiceSol16Frame(this, Address, Timestamp, Rssi, Uuid);
      }
    }

    protected virtual void DoAdvertisementServiceSol32Frame(long Address,
      long Timestamp, sbyte Rssi, uint Uuid) {

      if (OnAdvertisementServiceSol32Frame != null) {
        OnAdvertisementServiceSol32Frame(this, Address, Timestamp, Rssi, Uuid);
      }
    }

    protected virtual void DoAdvertisementServiceSol128Frame(long Address,
      long Timestamp, sbyte Rssi, Guid Uuid) {

      if (OnAdvertisementServiceSol128Frame != null) {
        OnAdvertisementServiceSol128Frame(this, Address, Timestamp, Rssi, Uuid);
      }
    }

    protected virtual void DoAdvertisementUuidFrame(long Address,
      long Timestamp, sbyte Rssi, Guid Uuid) {

      if (OnAdvertisementUuidFrame != null) {
        OnAdvertisementUuidFrame(this, Address, Timestamp, Rssi, Uuid);
      }
    }

    protected virtual void DoAltBeaconFrame(long Address,
      long Timestamp, sbyte Rssi, ushort CompanyId, ushort Major, ushort Minor, Guid Uuid, sbyte TxRssi,
      byte Reserved, byte[] Data) {

      if (OnAltBeaconFrame != null) {
        OnAltBeaconFrame(this, Address, Timestamp, Rssi, CompanyId, Major, Minor, Uuid, TxRssi, Reserved, Data);
      }
    }

    protected virtual void DoEddystoneTlmFrame(long Address,
      long Timestamp, sbyte Rssi, uint AdvCnt, ushort Batt, uint SecCnt, double Temp, byte[] Data) {

      if (OnEddystoneTlmFrame != null) {
        OnEddystoneTlmFrame(this, Address, Timestamp, Rssi, AdvCnt, Batt,
          SecCnt, Temp, Data);
      }
    }

    protected virtual void DoEddystoneUidFrame(long Address,
      long Timestamp, sbyte Rssi, sbyte TxRssi, Guid Uuid, byte[] Data) {

      if (OnEddystoneUidFrame != null) {
        OnEddystoneUidFrame(this, Address, Timestamp, Rssi, TxRssi, Uuid,
          Data);
      }
    }

    protected virtual void DoEddystoneUrlFrame(long Address,
      long Timestamp, sbyte Rssi, sbyte TxRssi, string Url) {

      if (OnEddystoneUrlFrame != null) {
        OnEddystoneUrlFrame(this, Address, Timestamp, Rssi, TxRssi, Url);
      }
    }

    protected virtual void DoManufacturerRawFrame(long Address,
      long Timestamp, sbyte Rssi, ushort CompanyId, byte[] Data) {

      if (OnManufacturerRawFrame != null) {
        OnManufacturerRawFrame(this, Address, Timestamp, Rssi, CompanyId,
          Data);
      }
    }

    protected virtual void DoProximityBeaconFrame(long Address,
      long Timestamp, sbyte Rssi, ushort CompanyId, ushort Major, ushort Minor, Guid Uuid, sbyte TxRssi,
      byte[] Data) {

      if (OnProximityBeaconFrame != null) {
        OnProximityBeaconFrame(this, Address, Timestamp, Rssi, CompanyId,
          Major, Minor, Uuid, TxRssi, Data);
      }
    }

    /// <summary>
    /// Called from Start only after FMonitoring is set, so handlers already see Monitoring as true.
    /// </summary>
    protected virtual void DoStarted() {
      if (OnStarted != null) {
        OnStarted(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Called from Stop after the Receiver is closed and FMonitoring is cleared.
    /// </summary>
    protected virtual void DoStopped() {
      if (OnStopped != null) {
        OnStopped(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// A null radio throws wclECritical; otherwise the watcher starts idle in active scanning mode
    /// with no handlers.
    /// </summary>
    public soldeTixLeBeaconWatcherConnection(soldeTixRadio Radio) {

      if (Radio == null) {
        throw new wclECritical("Radio parameter can not be nil!");
      }

      FMonitoring = false;
      FRadio = Radio;
      FScanningMode = soldeTixLeScanningMode.smActive;

      OnAdvertisementFrameInformation = null;
      OnAdvertisementExtFrameInformation = null;
      OnAdvertisementRawFrame = null;
      OnAdvertisementReceived = null;
      OnAdvertisementService16DataFrame = null;
      OnAdvertisementService32DataFrame = null;
      OnAdvertisementService128DataFrame = null;
      OnAdvertisementServiceSol16Frame = null;
      OnAdvertisementServiceSol32Frame = null;
      OnAdvertisementServiceSol128Frame = null;
      OnAdvertisementUuidFrame = null;
      OnEddystoneTlmFrame = null;
      OnEddystoneUidFrame = null;
      OnEddystoneUrlFrame = null;
      OnManufacturerRawFrame = null;
      OnProximityBeaconFrame = null;
      OnAltBeaconFrame = null;
      OnStarted = null;
      OnStopped = null;
    }

    /// <summary>
    /// Returns 0 on success or the first non-zero code from Receiver.Open or HalStart.
    /// </summary>
    public int Start(soldeTixLeScanningMode ScanningMode) {

      if (FMonitoring) {
        // Rejected without touching FScanningMode or the receiver.
        return 331825; // Monitoring already started
      } else {
        int Result;

        // Stored before HalStart runs, so ScanningMode reports the requested mode during HalStart;
        // it stays stored even if the start fails.
        FScanningMode = ScanningMode;

        // The receiver is opened before the scan starts; if it cannot open, HalStart is never
        // called.
        Result = Receiver.Open();

        if (Result == 0) {
          Result = HalStart();

          if (Result == 0) {
            FMonitoring = true;

            DoStarted();
          } else {
            // Closing here undoes the Open, so a failed start leaves no receiver open and
            // FMonitoring stays false.
            Receiver.Close();
          }
        }

        return Result;
      }
    }

    /// <summary>
    /// Returns 0 on success, the not-started code when idle, or HalStop's error.
    /// </summary>
    public int Stop() {

      if (!FMonitoring) {
        return 331826; // Monitoring not started
      } else {
        // The scan is stopped before the receiver closes; on failure the receiver stays open and
        // the watcher still counts as monitoring, so Stop can be called again.
        int Result = HalStop();

        if (Result == 0) {
          Receiver.Close();

          FMonitoring = false;

          DoStopped();
        }

        return Result;
      }
    }

    /// <summary>
    /// Frame events are only raised while this is true.
    /// </summary>
    public bool Monitoring {
      get { return FMonitoring; }
    }

    public soldeTixRadio Radio {
      get { return FRadio; }
    }

    /// <summary>
    /// Last mode passed to an accepted Start, or smActive before any Start.
    /// </summary>
    public soldeTixLeScanningMode ScanningMode {
      get { return FScanningMode; }
    }

    /// <summary>
    /// Each event below is raised only through its matching Do method, and every frame event also
    /// requires Monitoring to be true.
    /// </summary>
    public event soldeTixLeAdvertisementFrameInformationEvent OnAdvertisementFrameInformation;
    public event soldeTixLeAdvertisementExtFrameInformationEvent OnAdvertisementExtFrameInformation;
    public event soldeTixLeAdvertisementRawFrameEvent OnAdvertisementRawFrame;
    public event soldeTixLeAdvertisementReceivedEvent OnAdvertisementReceived;
    public event soldeTixLeAdvertisementService16DataFrameEvent OnAdvertisementService16DataFrame;
    public event soldeTixLeAdvertisementService32DataFrameEvent OnAdvertisementService32DataFrame;
    public event soldeTixLeAdvertisementService128DataFrameEvent OnAdvertisementService128DataFrame;
    public event soldeTixLeAdvertisementServiceSol16FrameEvent OnAdvertisementServiceSol16Frame;
    public event soldeTixLeAdvertisementServiceSol32FrameEvent OnAdvertisementServiceSol32Frame;
    public event soldeTixLeAdvertisementServiceSol128FrameEvent OnAdvertisementServiceSol128Frame;
    public event soldeTixLeAdvertisementUuidFrameEvent OnAdvertisementUuidFrame;
    public event soldeTixLeAltBeaconFrameEvent OnAltBeaconFrame;
    public event soldeTixLeEddystoneTlmFrameEvent OnEddystoneTlmFrame;
    public event soldeTixLeEddystoneUidFrameEvent OnEddystoneUidFrame;
    public event soldeTixLeEddystoneUrlFrameEvent OnEddystoneUrlFrame;
    public event soldeTixLeManufacturerRawFrameEvent OnManufacturerRawFrame;
    public event soldeTixLeProximityBeaconFrameEvent OnProximityBeaconFrame;
    public event EventHandler OnStarted;
    public event EventHandler OnStopped;
  }
}
