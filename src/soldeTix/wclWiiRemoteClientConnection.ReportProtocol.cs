/*
 * Turns raw input reports into typed messages and builds the output reports that drive the remote.
 * Incoming reports enter through ProcessReport on the communication thread; ParseInputReport
 * dispatches on the report id and posts messages to Receiver, and MessageReceived later raises the
 * public events from them. Memory reads and writes are blocking request and reply pairs: a report
 * is sent, then the caller waits on FReadMemoryEvent or FWriteMemoryEvent, which the parser sets,
 * or on the disconnect event. DoConnect reads calibration and selects the first report type; the
 * first status report then detects an extension, and MessageReceived initializes it.
 * FAccelEnabled, FIrMode and FExtension together decide which input report id is requested.
 */
using System;

using wclCommon;
using wclCommunication;
using static wclCommon.wclCommonClasses;

namespace soldeTix;

// The event delegates of the Wii Remote are declared once, in soldeTix_eventargs.cs.

/// <summary>
///   <para>
///     The wclWiiRemoteClientConnection is an abstract class used to
///     control the Nintendo® Wii Remote® and the additional
///     devices.
///   </para>
/// </summary>
public abstract partial class wclWiiRemoteClientConnection : wclClientConnection
{
  /// <summary>
  /// Size of every output memory-write report; the transport sends it after a 1-byte header, 23
  /// bytes in all.
  /// </summary>
  public const byte WCL_WII_REMOTE_REPORT_LENGTH					= (byte)22;

  /// <summary>
  /// Device address stored by Connect before the base connect starts.
  /// </summary>
  private long FAddress;
  private bool FInitialized;
  private soldeTixRadio FRadio;
  /// <summary>
  /// Native event handle received in HalConnect; signaling it aborts any Wait in progress.
  /// </summary>
  private IntPtr FDisconnectEvent;
  /// <summary>
  /// Set by ParseReadMemory when FReadBuffer is full or the device reports a read error.
  /// </summary>
  private System.Threading.ManualResetEvent FReadMemoryEvent;
  private System.Threading.ManualResetEvent FWriteMemoryEvent;
  /// <summary>
  /// Destination of the memory read in progress; ParseReadMemory sets it to null to signal a read
  /// error, and ReadMemory then returns WCL_E_INVALID_ARGUMENT.
  /// </summary>
  private byte[] FReadBuffer;
  /// <summary>
  /// Number of bytes already copied into FReadBuffer.
  /// </summary>
  private ushort FReadOffset;
  private wclWiiRemoteAccelCalibration FAccelCalibration;
  private wclWiiRemoteBalanceBoardCalibration FBalanceBoardCalibration;
  private wclWiiRemoteClassicControllerCalibration FClassicControllerCalibration;
  private wclWiiRemoteNunchukCalibration FNunchukCalibration;
  /// <summary>
  /// Whether the requested report type includes accelerometer data; GetReportId uses it.
  /// </summary>
  private bool FAccelEnabled;
  private wclWiiRemoteExtension FExtension;
  private wclWiiRemoteIrMode FIrMode;
  private wclWiiRemoteIrSensitivity FIrSensitivity;
  private wclWiiRemoteLeds FLeds;
  /// <summary>
  /// ORed into the first data byte of every output report, so that sending any report keeps the
  /// motor in its current state.
  /// </summary>
  private bool FRumble;

  /// <summary>
  /// Sends one report to the device; the report id is Report[0].
  /// </summary>
  protected abstract int HalWrite(byte[] Report);

  /// <summary>
  /// Returns 196609 when the connection is not connected, WCL_E_WIIREMOTE_NOT_INITIALIZED before
  /// DoConnect has finished its setup, and 0 otherwise.
  /// </summary>
  private int CheckInitialized()
  {
    if (this.State != wclClientState.csConnected)
      return 196609;

    if (!FInitialized)
      return wclErrors.WCL_E_WIIREMOTE_NOT_INITIALIZED;

    return 0;
  }

  /// <summary>
  /// Packs the six identifier bytes big-endian into a 48-bit value and matches it against the known
  /// extension ids. A leading 0xFF byte is left out, so FF 01 02 03 04 05 gives 0x0102030405.
  /// </summary>
  private wclWiiRemoteExtension DecodeExtensionType(byte[] Report)
  {
    ulong val = 0;
    if (Report[0] != 0xFF)
      val = (ulong)Report[0] << 40;
    val |= ((ulong)Report[1] << 32) | ((ulong)Report[2] << 24) | ((ulong)Report[3] << 16) | ((ulong)Report[4] << 8) | Report[5];

    switch (val)
    {
      case WCL_WII_REMOTE_EXTENSION_NUNCHUK:
        return wclWiiRemoteExtension.wiiNunchuk;
      case WCL_WII_REMOTE_EXTENSION_CLASSIC_CONTROLLER:
        return wclWiiRemoteExtension.wiiClassicController;
      case WCL_WII_REMOTE_EXTENSION_GUITAR:
        return wclWiiRemoteExtension.wiiGuitar;
      case WCL_WII_REMOTE_EXTENSION_DRUMS:
        return wclWiiRemoteExtension.wiiDrums;
      case WCL_WII_REMOTE_EXTENSION_BALANCE_BOARD:
        return wclWiiRemoteExtension.wiiBalanceBoard;
    }

    return wclWiiRemoteExtension.wiiNoExtension;
  }

  /// <summary>
  /// Maps a raw reading piecewise-linearly through the three calibration points: Min to Mid becomes
  /// 0 to 68, Mid to Max becomes 68 to 136. With Min 1000, Mid 2000, Max 3000 and Sensor 2500, the
  /// result is 68 * 0.5 + 68 = 102.
  /// </summary>
  private double GetBalanceBoardSensorValue(ushort Sensor, ushort Min, ushort Mid, ushort Max)
  {
    // Equal calibration points would divide by zero, so uncalibrated sensors read as 0.
    if ((Max == Mid) || (Mid == Min))
      return 0;

    if (Sensor < Mid)
      return 68.0 * (((double)Sensor - Min) / ((double)Mid - Min));

    return 68.0 * (((double)Sensor - Mid) / ((double)Max - Mid)) + 68.0;
  }

  /// <summary>
  /// Picks the input report id from the three data sources wanted. Returns 0 for IR without the
  /// accelerometer, a combination with no report here; every caller treats 0 as
  /// WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION.
  /// </summary>
  private byte GetReportId(bool Accel, bool Ir, bool Ext)
  {
    byte res;

    if (Ext)
    {
      if (Accel)
      {
        if (Ir)
          res = WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR_EXTENSION;
        else
          res = WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_EXTENSION;
      }
      else
      {
        if (Ir)
          res = 0x00;
        else
          res = WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_EXTENSION;
      }
    }
    else
    {
      if (Accel)
      {
        if (Ir)
          res = WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR;
        else
          res = WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL;
      }
      else
      {
        if (Ir)
          res = 0x00;
        else
          res = WCL_WII_REMOTE_INPUT_REPORT_BUTTONS;
      }
    }

    return res;
  }

  private byte GetRumbleBit()
  {
    if (FRumble)
      return WCL_WII_REMOTE_RUMBLE_ON;

    return WCL_WII_REMOTE_RUMBLE_OFF;
  }

  /// <summary>
  /// Blocks with no timeout until the given event or the disconnect event is signaled. Returns 0
  /// for the event, 196613 for disconnect and 196617 for a failed wait; the disconnect handle must
  /// be set, so this works only between HalConnect and HalDisconnect.
  /// </summary>
  private int Wait(System.Threading.ManualResetEvent Event)
  {
    IntPtr[] evs = new IntPtr[2];
    evs[0] = Event.SafeWaitHandle.DangerousGetHandle();
    evs[1] = FDisconnectEvent;
    uint res = WaitForMultipleObjects(2, evs, false, WCL_INFINITE);
    switch (res)
    {
      case 0:
        return 0;
      case 1:
        return 196613;
      default:
        return 196617;
    }
  }

  /// <summary>
  /// Reads 8 bytes at 0x0016 and builds 10-bit values: the byte shifted left 2, plus two low bits
  /// from data[3] or data[7]. For data[0] = 0x80 and data[3] = 0x20, MinX = 0x200 | 2 = 514.
  /// </summary>
  private int ReadCalibration()
  {
    byte[] data;

    int res = ReadMemory(0x0016, 8, out data);
    if (res == 0)
    {
      FAccelCalibration.MinX = (ushort)((data[0] << 2) | (((data[3] & 0x30) >> 4) & 0x03));
      FAccelCalibration.MinY = (ushort)((data[1] << 2) | (((data[3] & 0x0C) >> 2) & 0x03));
      FAccelCalibration.MinZ = (ushort)((data[2] << 2) | ((data[3] & 0x03) & 0x03));
      FAccelCalibration.MaxX = (ushort)((data[4] << 2) | (((data[7] & 0x30) >> 4) & 0x03));
      FAccelCalibration.MaxY = (ushort)((data[5] << 2) | (((data[7] & 0x0C) >> 2) & 0x03));
      FAccelCalibration.MaxZ = (ushort)((data[6] << 2) | ((data[7] & 0x03) & 0x03));
    }

    return res;
  }

  /// <summary>
  /// Sends one read request and blocks until ParseReadMemory has filled Size bytes. ParseReadMemory
  /// runs on the thread that calls ProcessReport, so this must be called from another thread or it
  /// waits until disconnect; only one read can be in progress, because the buffer and offset are
  /// shared fields.
  /// </summary>
  private int ReadMemory(uint Address, ushort Size, out byte[] Data)
  {
    Data = null;

    try
    {
      FReadBuffer = new byte[Size];
    }
    catch
    {
      FReadBuffer = null;
    }
    if (FReadBuffer == null)
      return wclErrors.WCL_E_OUT_OF_MEMORY;

    // Reset and offset cleared before the request is sent, so a reply that arrives quickly cannot
    // be lost or written at a stale offset.
    FReadMemoryEvent.Reset();
    FReadOffset = 0;

    byte[] rep = new byte[7];
    rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_READ_MEMORY;
    // The address goes big-endian into bytes 1 to 4, with the rumble bit ORed into the top byte;
    // Address 0x0016 with rumble off gives 00 00 00 16.
    rep[1] = (byte)(((Address & 0xFF000000) >> 24) | GetRumbleBit());
    rep[2] = (byte)((Address & 0x00FF0000) >> 16);
    rep[3] = (byte)((Address & 0x0000FF00) >> 8);
    rep[4] = (byte)(Address & 0xFF);
    // The size is two big-endian bytes: 8 gives 00 08.
    rep[5] = (byte)((Size & 0xFF00) >> 8);
    rep[6] = (byte)(Size & 0xFF);

    int res = WriteReport(rep);
    if (res == 0)
    {
      res = Wait(FReadMemoryEvent);
      // A null buffer after a successful wait means ParseReadMemory saw an error flag in the
      // reply.
      if ((res == 0) && (FReadBuffer == null))
        res = wclErrors.WCL_E_INVALID_ARGUMENT;
      if (res == 0)
        Data = FReadBuffer;
    }

    // Cleared on every path, so late read-data reports are ignored by ParseReadMemory.
    FReadBuffer = null;
    FReadOffset = 0;

    return res;
  }

  /// <summary>
  /// Sends a memory write and blocks until any output acknowledgement report arrives. Data can be
  /// at most 16 bytes, because the payload starts at byte 6 of a 22-byte report; longer data makes
  /// Array.Copy throw.
  /// </summary>
  private int WriteMemory(uint Address, byte[] Data)
  {
    FWriteMemoryEvent.Reset();

    byte[] rep = new byte[WCL_WII_REMOTE_REPORT_LENGTH];
    rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_WRITE_MEMORY;
    rep[1] = (byte)(((Address & 0xFF000000) >> 24) | GetRumbleBit());
    rep[2] = (byte)((Address & 0x00FF0000) >> 16);
    rep[3] = (byte)((Address & 0x0000FF00) >> 8);
    rep[4] = (byte)(Address & 0xFF);
    rep[5] = (byte)(Data.Length & 0xFF);
    Array.Copy(Data, 0, rep, 6, Data.Length);

    int res = WriteReport(rep);
    if (res == 0)
      res = Wait(FWriteMemoryEvent);

    return res;
  }

  private int WriteMemory(uint Address, byte Data)
  {
    byte[] data = new byte[1];
    data[0] = Data;
    return WriteMemory(Address, data);
  }

  /// <summary>
  /// Rejects null or empty reports before they reach the transport.
  /// </summary>
  private int WriteReport(byte[] Report)
  {
    if ((Report == null) || (Report.Length == 0))
      return wclErrors.WCL_E_INVALID_ARGUMENT;

    return HalWrite(Report);
  }

  /// <summary>
  /// Sends both IR control reports with the enable bit 0x04 clear. The stored mode and sensitivity
  /// are set to off only when both sends succeed.
  /// </summary>
  private int DisableIr()
  {
    byte[] rep = new byte[2];
    rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_IR;
    rep[1] = (byte)(GetRumbleBit() | WCL_WII_REMOTE_RUMBLE_OFF);
    int res = WriteReport(rep);
    if (res == 0)
    {
      rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_IR2;
      rep[1] = (byte)(GetRumbleBit() | WCL_WII_REMOTE_RUMBLE_OFF);
      res = WriteReport(rep);
    }

    if (res == 0)
    {
      FIrMode = wclWiiRemoteIrMode.wiiIrOff;
      FIrSensitivity = wclWiiRemoteIrSensitivity.wiiIrLevelOff;
    }

    return res;
  }

  /// <summary>
  /// Sets bit 0x04 in both IR control reports, then writes 0x08 to WCL_WII_REMOTE_REGISTER_IR. Each
  /// step runs only if the one before succeeded.
  /// </summary>
  private int EnableIr()
  {
    byte[] rep = new byte[2];
    rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_IR;
    rep[1] = (byte)(GetRumbleBit() | WCL_WII_REMOTE_RUMBLE_OFF | 0x04);
    int res = WriteReport(rep);
    if (res == 0)
    {
      rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_IR2;
      rep[1] = (byte)(GetRumbleBit() | WCL_WII_REMOTE_RUMBLE_OFF | 0x04);
      res = WriteReport(rep);
      if (res == 0)
        res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR, 0x08);
    }

    return res;
  }

  /// <summary>
  /// Full IR setup: power on if IR is off, write the sensitivity blocks, write the mode, then write
  /// the IR register again. FIrMode and FIrSensitivity change only after every write has succeeded,
  /// so a failure part-way leaves the stored state as it was.
  /// </summary>
  private int EnableIr(wclWiiRemoteIrMode Mode, wclWiiRemoteIrSensitivity Sensitivity)
  {
    if ((Mode == wclWiiRemoteIrMode.wiiIrOff) ||
        (Sensitivity == wclWiiRemoteIrSensitivity.wiiIrLevelOff))
      return wclErrors.WCL_E_INVALID_ARGUMENT;

    int res = 0;

    // When IR is already on, the power-on reports are skipped and only the sensitivity and mode
    // are rewritten.
    if (FIrMode == wclWiiRemoteIrMode.wiiIrOff)
      res = EnableIr();

    // Write Sensitivity regs
    if (res == 0)
    {
      switch (Sensitivity)
      {
        case wclWiiRemoteIrSensitivity.wiiIrLevelOff:
          res = 335886;
          break;
        case wclWiiRemoteIrSensitivity.wiiIrLevel1:
          res = SetIrLevel1();
          break;
        case wclWiiRemoteIrSensitivity.wiiIrLevel2:
          res = SetIrLevel2();
          break;
        case wclWiiRemoteIrSensitivity.wiiIrLevel3:
          res = SetIrLevel3();
          break;
        case wclWiiRemoteIrSensitivity.wiiIrLevel4:
          res = SetIrLevel4();
          break;
        case wclWiiRemoteIrSensitivity.wiiIrLevel5:
          res = SetIrLevel5();
          break;
        case wclWiiRemoteIrSensitivity.wiiIrLevelMax:
          res = SetIrLevelMax();
          break;
        default:
          res = 335887;
          break;
      }

      if (res == 0)
      {
        byte m;
        switch (Mode)
        {
          case wclWiiRemoteIrMode.wiiIrOff:
            m = WCL_WII_REMOTE_IR_MODE_OFF;
            res = 335888;
            break;
          case wclWiiRemoteIrMode.wiiIrBasicMode:
            m = WCL_WII_REMOTE_IR_MODE_BASIC;
            break;
          case wclWiiRemoteIrMode.wiiIrExtendedMode:
            m = WCL_WII_REMOTE_IR_MODE_EXTENDED;
            break;
          case wclWiiRemoteIrMode.wiiIrFullMode:
            m = WCL_WII_REMOTE_IR_MODE_FULL;
            break;
          default:
            m = WCL_WII_REMOTE_IR_MODE_OFF;
            res = 335889;
            break;
        }

        if (res == 0)
        {
          // The mode register write comes after the sensitivity blocks, and the IR register write
          // comes last.
          res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_MODE, m);
          if (res == 0)
          {
            res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR, 0x08);
            if (res == 0)
            {
              FIrMode = Mode;
              FIrSensitivity = Sensitivity;
            }
          }
        }
      }
    }

    return res;
  }

  /// <summary>
  /// Each sensitivity level writes a 9-byte block to the first sensitivity register and then a
  /// 2-byte block to the second; the six levels differ only in the byte values.
  /// </summary>
  private int SetIrLevel1()
  {
    byte[] mem = new byte[9];
    mem[0] = 0x02;
    mem[1] = 0x00;
    mem[2] = 0x00;
    mem[3] = 0x71;
    mem[4] = 0x01;
    mem[5] = 0x00;
    mem[6] = 0x64;
    mem[7] = 0x00;
    mem[8] = 0xFE;

    int res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_1, mem);
    if (res == 0)
    {
      // Array.Resize keeps the first two elements, which are overwritten next, and drops the rest,
      // so the same array is reused for the 2-byte block.
      Array.Resize(ref mem, 2);
      mem[0] = 0xFD;
      mem[1] = 0x05;
      res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_2, mem);
    }

    return res;
  }

  private int SetIrLevel2()
  {
    byte[] mem = new byte[9];
    mem[0] = 0x02;
    mem[1] = 0x00;
    mem[2] = 0x00;
    mem[3] = 0x71;
    mem[4] = 0x01;
    mem[5] = 0x00;
    mem[6] = 0x96;
    mem[7] = 0x00;
    mem[8] = 0xB4;

    int res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_1, mem);
    if (res == 0)
    {
      Array.Resize(ref mem, 2);
      mem[0] = 0xB3;
      mem[1] = 0x04;
      res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_2, mem);
    }

    return res;
  }

  private int SetIrLevel3()
  {
    byte[] mem = new byte[9];
    mem[0] = 0x02;
    mem[1] = 0x00;
    mem[2] = 0x00;
    mem[3] = 0x71;
    mem[4] = 0x01;
    mem[5] = 0x00;
    mem[6] = 0xAA;
    mem[7] = 0x00;
    mem[8] = 0x64;

    int res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_1, mem);
    if (res == 0)
    {
      Array.Resize(ref mem, 2);
      mem[0] = 0x63;
      mem[1] = 0x03;
      res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_2, mem);
    }

    return res;
  }

  private int SetIrLevel4()
  {
    byte[] mem = new byte[9];
    mem[0] = 0x02;
    mem[1] = 0x00;
    mem[2] = 0x00;
    mem[3] = 0x71;
    mem[4] = 0x01;
    mem[5] = 0x00;
    mem[6] = 0xC8;
    mem[7] = 0x00;
    mem[8] = 0x36;

    int res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_1, mem);
    if (res == 0)
    {
      Array.Resize(ref mem, 2);
      mem[0] = 0x35;
      mem[1] = 0x03;
      res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_2, mem);
    }

    return res;
  }

  private int SetIrLevel5()
  {
    byte[] mem = new byte[9];
    mem[0] = 0x07;
    mem[1] = 0x00;
    mem[2] = 0x00;
    mem[3] = 0x71;
    mem[4] = 0x01;
    mem[5] = 0x00;
    mem[6] = 0x72;
    mem[7] = 0x00;
    mem[8] = 0x20;

    int res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_1, mem);
    if (res == 0)
    {
      Array.Resize(ref mem, 2);
      mem[0] = 0x1F;
      mem[1] = 0x03;
      res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_2, mem);
    }

    return res;
  }

  private int SetIrLevelMax()
  {
    byte[] mem = new byte[9];
    mem[0] = 0x02;
    mem[1] = 0x00;
    mem[2] = 0x00;
    mem[3] = 0x71;
    mem[4] = 0x01;
    mem[5] = 0x00;
    mem[6] = 0x90;
    mem[7] = 0x00;
    mem[8] = 0x41;

    int res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_1, mem);
    if (res == 0)
    {
      Array.Resize(ref mem, 2);
      mem[0] = 0x40;
      mem[1] = 0x00;
      res = WriteMemory(WCL_WII_REMOTE_REGISTER_IR_SENSITIVITY_2, mem);
    }

    return res;
  }

  /// <summary>
  /// Keeps the current sensitivity; used when only the accelerometer or extension part of the
  /// report changes.
  /// </summary>
  private int SetReportType(byte ReportType, bool Continuous)
  {
    return SetReportType(ReportType, FIrSensitivity, Continuous);
  }

  /// <summary>
  /// Configures IR to suit the report id and then sends the report-type request. The sensitivity is
  /// passed in separately, so SetIrSensitivity can apply a new level before it is stored.
  /// </summary>
  private int SetReportType(byte ReportType, wclWiiRemoteIrSensitivity Sensitivity, bool Continuous)
  {
    // With a balance board attached, every request is forced to the buttons-plus-extension report,
    // so IR and the accelerometer cannot be turned on.
    if (FExtension == wclWiiRemoteExtension.wiiBalanceBoard)
      ReportType = WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_EXTENSION;

    int res;

    // The accelerometer-plus-IR report uses extended IR mode; with an extension it uses basic
    // mode. Every other report turns IR off, so IR never stays on for a report that carries no IR
    // data.
    switch (ReportType)
    {
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR:
        res = EnableIr(wclWiiRemoteIrMode.wiiIrExtendedMode, Sensitivity);
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR_EXTENSION:
        res = EnableIr(wclWiiRemoteIrMode.wiiIrBasicMode, Sensitivity);
        break;
      default:
        res = DisableIr();
        break;
    }

    if (res == 0)
    {
      byte[] rep = new byte[3];
      rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_TYPE;
      // Bit 0x04 requests continuous reporting; without it the device reports only on change.
      if (Continuous)
        rep[1] = (byte)(0x04 | GetRumbleBit());
      else
        rep[1] = GetRumbleBit();
      rep[2] = ReportType;
      res = WriteReport(rep);
    }

    return res;
  }

  /// <summary>
  /// Selects the buttons-plus-extension report, clears FAccelEnabled to match, and reads 32
  /// calibration bytes. Bytes 4 to 27 hold twelve big-endian 16-bit values: the four sensors at
  /// each of three calibration points.
  /// </summary>
  private int InitializeBalanceBoard()
  {
    int res = SetReportType(WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_EXTENSION, false);
    if (res == 0)
    {
      FAccelEnabled = false;

      byte[] data;
      res = ReadMemory(WCL_WII_REMOTE_REGISTER_EXTENSION_CALIBRATION, 32, out data);
      if (res == 0)
      {
        FBalanceBoardCalibration.Kg0.TopRight    = (ushort)((data[4] << 8) | data[5]);
        FBalanceBoardCalibration.Kg0.BottomRight = (ushort)((data[6] << 8) | data[7]);
        FBalanceBoardCalibration.Kg0.TopLeft     = (ushort)((data[8] << 8) | data[9]);
        FBalanceBoardCalibration.Kg0.BottomLeft  = (ushort)((data[10] << 8) | data[11]);
        FBalanceBoardCalibration.Kg17.TopRight    = (ushort)((data[12] << 8) | data[13]);
        FBalanceBoardCalibration.Kg17.BottomRight = (ushort)((data[14] << 8) | data[15]);
        FBalanceBoardCalibration.Kg17.TopLeft     = (ushort)((data[16] << 8) | data[17]);
        FBalanceBoardCalibration.Kg17.BottomLeft  = (ushort)((data[18] << 8) | data[19]);
        FBalanceBoardCalibration.Kg34.TopRight    = (ushort)((data[20] << 8) | data[21]);
        FBalanceBoardCalibration.Kg34.BottomRight = (ushort)((data[22] << 8) | data[23]);
        FBalanceBoardCalibration.Kg34.TopLeft     = (ushort)((data[24] << 8) | data[25]);
        FBalanceBoardCalibration.Kg34.BottomLeft  = (ushort)((data[26] << 8) | data[27]);
      }
    }

    return res;
  }

  /// <summary>
  /// Keeps the current accelerometer and IR choices, adds the extension, and reads 16 calibration
  /// bytes.
  /// </summary>
  private int InitializeClassicController()
  {
    byte ir = GetReportId(FAccelEnabled, FIrMode != wclWiiRemoteIrMode.wiiIrOff, true);
    if (ir == 0)
      return wclErrors.WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION;

    int res = SetReportType(ir, false);
    if (res == 0)
    {
      byte[] data;
      res = ReadMemory(WCL_WII_REMOTE_REGISTER_EXTENSION_CALIBRATION, 16, out data);
      if (res == 0)
      {
        // Left-stick calibration bytes are shifted right 2 and right-stick bytes right 3, giving
        // the 6-bit and 5-bit ranges that ParseClassicControllerExtension reads from the sticks.
        FClassicControllerCalibration.LeftMaxX = (byte)(data[0] >> 2);
        FClassicControllerCalibration.LeftMinX = (byte)(data[1] >> 2);
        FClassicControllerCalibration.LeftMidX = (byte)(data[2] >> 2);
        FClassicControllerCalibration.LeftMaxY = (byte)(data[3] >> 2);
        FClassicControllerCalibration.LeftMinY = (byte)(data[4] >> 2);
        FClassicControllerCalibration.LeftMidY = (byte)(data[5] >> 2);
        FClassicControllerCalibration.RightMaxX = (byte)(data[6] >> 3);
        FClassicControllerCalibration.RightMinX = (byte)(data[7] >> 3);
        FClassicControllerCalibration.RightMidX = (byte)(data[8] >> 3);
        FClassicControllerCalibration.RightMaxY = (byte)(data[9] >> 3);
        FClassicControllerCalibration.RightMinY = (byte)(data[10] >> 3);
        FClassicControllerCalibration.RightMidY = (byte)(data[11] >> 3);
        // Triggers are 5-bit values, so their range is fixed at 0 to 0x1F instead of being read
        // from the device.
        FClassicControllerCalibration.LeftTriggerMin = 0;
        FClassicControllerCalibration.LeftTriggerMax = 0x1F;
        FClassicControllerCalibration.RightTriggerMin = 0;
        FClassicControllerCalibration.RightTriggerMax = 0x1F;
      }
    }

    return res;
  }

  /// <summary>
  /// Guitar and drums need no calibration; only the report type is changed.
  /// </summary>
  private int InitializeMusicExtensions()
  {
    byte ir = GetReportId(FAccelEnabled, FIrMode != wclWiiRemoteIrMode.wiiIrOff, true);
    if (ir == 0)
      return wclErrors.WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION;

    return SetReportType(ir, false);
  }

  /// <summary>
  /// The first 8 calibration bytes use the same 10-bit accelerometer packing as ReadCalibration;
  /// bytes 8 to 13 are the joystick max, min and mid for X and then Y.
  /// </summary>
  private int InitializeNunchuk()
  {
    byte ir = GetReportId(FAccelEnabled, FIrMode != wclWiiRemoteIrMode.wiiIrOff, true);
    if (ir == 0)
      return wclErrors.WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION;

    int res = SetReportType(ir, false);
    if (res == 0)
    {
      byte[] data;
      res = ReadMemory(WCL_WII_REMOTE_REGISTER_EXTENSION_CALIBRATION, 16, out data);
      if (res == 0)
      {
        FNunchukCalibration.Accel.MinX = (ushort)((data[0] << 2) | (((data[3] & 0x30) >> 4) & 0x03));
        FNunchukCalibration.Accel.MinY = (ushort)((data[1] << 2) | (((data[3] & 0x0C) >> 2) & 0x03));
        FNunchukCalibration.Accel.MinZ = (ushort)((data[2] << 2) | ((data[3] & 0x03) & 0x03));
        FNunchukCalibration.Accel.MaxX = (ushort)((data[4] << 2) | (((data[7] & 0x30) >> 4) & 0x03));
        FNunchukCalibration.Accel.MaxY = (ushort)((data[5] << 2) | (((data[7] & 0x0C) >> 2) & 0x03));
        FNunchukCalibration.Accel.MaxZ = (ushort)((data[6] << 2) | ((data[7] & 0x03) & 0x03));
        FNunchukCalibration.MaxX = data[8];
        FNunchukCalibration.MinX = data[9];
        FNunchukCalibration.MidX = data[10];
        FNunchukCalibration.MaxY = data[11];
        FNunchukCalibration.MinY = data[12];
        FNunchukCalibration.MidY = data[13];
      }
    }

    return res;
  }

  /// <summary>
  /// Writes 0x55 and then 0x00 to the two init registers, reads the 6-byte type id, and runs the
  /// matching setup. FExtension is set only on success, so ParseExtensions ignores extension data
  /// until setup has finished.
  /// </summary>
  private int InitializeExtension()
  {
    int res = WriteMemory(WCL_WII_REMOTE_REGISTER_EXTENSION_INIT_1, 0x55);
    if (res == 0)
    {
      res = WriteMemory(WCL_WII_REMOTE_REGISTER_EXTENSION_INIT_2, 0x00);
      if (res == 0)
      {
        byte[] data;
        res = ReadMemory(WCL_WII_REMOTE_REGISTER_EXTENSION_TYPE, 6, out data);
        if (res == 0)
        {
          wclWiiRemoteExtension ext = DecodeExtensionType(data);
          if (ext == wclWiiRemoteExtension.wiiNoExtension)
            res = wclErrors.WCL_E_WIIREMOTE_NO_EXTENSION;
          else
          {
            switch (ext)
            {
              case wclWiiRemoteExtension.wiiNunchuk:
                res = InitializeNunchuk();
                break;
              case wclWiiRemoteExtension.wiiClassicController:
                res = InitializeClassicController();
                break;
              case wclWiiRemoteExtension.wiiGuitar:
                res = InitializeMusicExtensions();
                break;
              case wclWiiRemoteExtension.wiiDrums:
                res = InitializeMusicExtensions();
                break;
              case wclWiiRemoteExtension.wiiBalanceBoard:
                res = InitializeBalanceBoard();
                break;
              default:
                res = wclErrors.WCL_E_WIIREMOTE_UNKNOWN_EXTENSION;
                break;
            }

            if (res == 0)
              FExtension = ext;
          }
        }
      }
    }

    return res;
  }

  /// <summary>
  /// Reads four big-endian 16-bit sensors starting at Offset, converts each through its
  /// calibration, and derives the weight and center of gravity.
  /// </summary>
  private void ParseBalanceBoardExtension(byte[] Report, byte Offset)
  {
    wclWiiRemoteBalanceBoard board = new wclWiiRemoteBalanceBoard();
    board.Calibration = FBalanceBoardCalibration;
    board.Sensors.TopRight    = (ushort)((Report[Offset] << 8) | Report[Offset + 1]);
    board.Sensors.BottomRight = (ushort)((Report[Offset + 2] << 8) | Report[Offset + 3]);
    board.Sensors.TopLeft     = (ushort)((Report[Offset + 4] << 8) | Report[Offset + 5]);
    board.Sensors.BottomLeft  = (ushort)((Report[Offset + 6] << 8) | Report[Offset + 7]);

    board.SensorsKg.TopLeft = GetBalanceBoardSensorValue(board.Sensors.TopLeft, board.Calibration.Kg0.TopLeft, board.Calibration.Kg17.TopLeft, board.Calibration.Kg34.TopLeft);
    board.SensorsKg.TopRight = GetBalanceBoardSensorValue(board.Sensors.TopRight, board.Calibration.Kg0.TopRight, board.Calibration.Kg17.TopRight, board.Calibration.Kg34.TopRight);
    board.SensorsKg.BottomLeft = GetBalanceBoardSensorValue(board.Sensors.BottomLeft, board.Calibration.Kg0.BottomLeft, board.Calibration.Kg17.BottomLeft, board.Calibration.Kg34.BottomLeft);
    board.SensorsKg.BottomRight = GetBalanceBoardSensorValue(board.Sensors.BottomRight, board.Calibration.Kg0.BottomRight, board.Calibration.Kg17.BottomRight, board.Calibration.Kg34.BottomRight);
    board.SensorsLb.TopLeft = board.SensorsKg.TopLeft * WCL_WII_REMOTE_KG2LB;
    board.SensorsLb.TopRight = board.SensorsKg.TopRight * WCL_WII_REMOTE_KG2LB;
    board.SensorsLb.BottomLeft = board.SensorsKg.BottomLeft * WCL_WII_REMOTE_KG2LB;
    board.SensorsLb.BottomRight = board.SensorsKg.BottomRight * WCL_WII_REMOTE_KG2LB;

    // The weight is the mean of the four sensor values, so four readings of 25 give 25.
    board.WeightKg = (board.SensorsKg.TopLeft + board.SensorsKg.TopRight + board.SensorsKg.BottomLeft + board.SensorsKg.BottomRight) / 4;
    board.WeightLb = (board.SensorsLb.TopLeft + board.SensorsLb.TopRight + board.SensorsLb.BottomLeft + board.SensorsLb.BottomRight) / 4;

    // The X ratio is left over right: TL + BL against TR + BR. It is 0 when the right side reads
    // nothing.
    double t = board.SensorsKg.TopLeft + board.SensorsKg.BottomLeft;
    double b = board.SensorsKg.TopRight + board.SensorsKg.BottomRight;
    double _x;
    if (b == 0)
      _x = 0;
    else
      _x = t / b;
    
    t = board.SensorsKg.TopLeft + board.SensorsKg.TopRight;
    b = board.SensorsKg.BottomLeft + board.SensorsKg.BottomRight;
    double _y;
    if (b == 0)
      _y = 0;
    else
      _y = t / b;

    // (x - 1) / (x + 1) equals (L - R) / (L + R). For left 30 and right 10, x = 3, so X = 0.5 *
    // -21 = -10.5. The check for -1 avoids a division by zero.
    if (_x == -1)
      board.CenterOfGravity.X = 0;
    else 
      board.CenterOfGravity.X = (_x - 1) / (_x + 1) * -21;
    if (_y == -1)
      board.CenterOfGravity.Y = 0;
    else
      board.CenterOfGravity.Y = (_y - 1) / (_y + 1) * -12;

    wclMessage Msg = new wclWiiRemoteBalanceBoardChangedMessage(board);
    Receiver.Post(Msg, false);
    Msg.Release();
  }

  /// <summary>
  /// Button bits are active-low: a bit value of 0 means pressed.
  /// </summary>
  private void ParseClassicControllerExtension(byte[] Report, byte Offset)
  {
    wclWiiRemoteClassicController con = new wclWiiRemoteClassicController();
    con.Calibration = FClassicControllerCalibration;

    // The left stick uses 6 bits. Right-stick X is 5 bits gathered from three bytes: bits 3-4 from
    // the top of Offset, bits 1-2 from the top of Offset + 1, and bit 0 from the top bit of Offset
    // + 2.
    con.LeftJoystick.X = (ushort)(Report[Offset] & 0x3F);
    con.LeftJoystick.Y = (ushort)(Report[Offset + 1] & 0x3F);
    con.RightJoystick.X = (ushort)((Report[Offset + 2] >> 7) | ((Report[Offset + 1] & 0xC0) >> 5) | ((Report[Offset] & 0xC0) >> 3));
    con.RightJoystick.Y = (ushort)(Report[Offset + 2] & 0x1F);
    // The left trigger takes bits 3-4 from Offset + 2 and bits 0-2 from the top of Offset + 3.
    con.LeftTrigger = (byte)((((Report[Offset + 2] & 0x60) >> 2) | ((Report[Offset + 3] & 0xE0) >> 5)));
    con.RightTrigger = (byte)(Report[Offset + 3] & 0x1F);
    con.Buttons.R = (Report[Offset + 4] & 0x02) == 0;
    con.Buttons.Plus = (Report[Offset + 4] & 0x04) == 0;
    con.Buttons.Home = (Report[Offset + 4] & 0x08) == 0;
    con.Buttons.Minus = (Report[Offset + 4] & 0x10) == 0;
    con.Buttons.L = (Report[Offset + 4] & 0x20) == 0;
    con.Buttons.Down = (Report[Offset + 4] & 0x40) == 0;
    con.Buttons.Right = (Report[Offset + 4] & 0x80) == 0;
    con.Buttons.Up = (Report[Offset + 5] & 0x01) == 0;
    con.Buttons.Left = (Report[Offset + 5] & 0x02) == 0;
    con.Buttons.ZR = (Report[Offset + 5] & 0x04) == 0;
    con.Buttons.X = (Report[Offset + 5] & 0x08) == 0;
    con.Buttons.A = (Report[Offset + 5] & 0x10) == 0;
    con.Buttons.Y = (Report[Offset + 5] & 0x20) == 0;
    con.Buttons.B = (Report[Offset + 5] & 0x40) == 0;
    con.Buttons.ZL = (Report[Offset + 5] & 0x80) == 0;

    wclMessage Msg = new wclWiiRemoteClassicControllerChangedMessage(con);
    Receiver.Post(Msg, false);
    Msg.Release();
  }

  /// <summary>
  /// Buttons are active-low. A velocity is recorded only when bit 0x40 of Offset + 2 is clear and
  /// the 3-bit value is not 7; the 5-bit field prt picks which pad receives it.
  /// </summary>
  private void ParseDrumsExtension(byte[] Report, byte Offset)
  {
    wclWiiRemoteDrums dr = new wclWiiRemoteDrums();
    dr.Joystick.X = (ushort)(Report[Offset] & 0x3F);
    dr.Joystick.Y = (ushort)(Report[Offset + 1] & 0x3F);
    dr.Plus = (Report[Offset + 4] & 0x04) == 0;
    dr.Minus = (Report[Offset + 4] & 0x10) == 0;
    dr.Pedal = (Report[Offset + 5] & 0x04) == 0;
    dr.Blue = (Report[Offset + 5] & 0x08) == 0;
    dr.Green = (Report[Offset + 5] & 0x10) == 0;
    dr.Yellow = (Report[Offset + 5] & 0x20) == 0;
    dr.Red = (Report[Offset + 5] & 0x40) == 0;
    dr.Orange = (Report[Offset + 5] & 0x80) == 0;

    if ((Report[Offset + 2] & 0x40) == 0)
    {
      byte prt = (byte)((Report[Offset + 2] & 0x3E) >> 1);
      byte evt = (byte)((Report[Offset + 3] & 0xE0) >> 5);
      if (evt != 0x07)
      {
        switch (prt)
        {
          case 0x10:
            break;
          case 0x0E:
            dr.OrangeVelocity = evt;
            break;
          case 0x0F:
            dr.BlueVelocity = evt;
            break;
          case 0x11:
            dr.YellowVelocity = evt;
            break;
          case 0x12:
            dr.GreenVelocity = evt;
            break;
          case 0x19:
            dr.RedVelocity = evt;
            break;
          case 0x1B:
            dr.PedalVelocity = evt;
            break;
          default:
            break;
        }
      }
    }

    wclMessage Msg = new wclWiiRemoteDrumsChangedMessage(dr);
    Receiver.Post(Msg, false);
    Msg.Release();
  }

  /// <summary>
  /// The top bit of the first byte chooses the guitar type; the fret and strum buttons are
  /// active-low.
  /// </summary>
  private void ParseGuitarExtension(byte[] Report, byte Offset)
  {
    wclWiiRemoteGuitar gr = new wclWiiRemoteGuitar();
    if ((Report[Offset] & 0x80) == 0)
      gr.GuitarType = wclWiiRemoteGuitarType.wiiGuitarHeroWorldTour;
    else
      gr.GuitarType = wclWiiRemoteGuitarType.wiiGuitarHero3;

    gr.Buttons.Plus = (Report[Offset + 4] & 0x04) == 0;
    gr.Buttons.Minus = (Report[Offset + 4] & 0x10) == 0;
    gr.Buttons.StrumDown = (Report[Offset + 4] & 0x40) == 0;
    gr.Buttons.StrumUp = (Report[Offset + 5] & 0x01) == 0;
    gr.FretButtons.Yellow = (Report[Offset + 5] & 0x08) == 0;
    gr.FretButtons.Green = (Report[Offset + 5] & 0x10) == 0;
    gr.FretButtons.Blue = (Report[Offset + 5] & 0x20) == 0;
    gr.FretButtons.Red = (Report[Offset + 5] & 0x40) == 0;
    gr.FretButtons.Orange = (Report[Offset + 5] & 0x80) == 0;

    gr.Joystick.X = (byte)(Report[Offset] & 0x3F);
    gr.Joystick.Y = (byte)(Report[Offset + 1] & 0x3F);
    gr.WhammyBar = (byte)(Report[Offset + 3] & 0x1F);
    gr.Touchbar.Yellow = false;
    gr.Touchbar.Green = false;
    gr.Touchbar.Blue = false;
    gr.Touchbar.Red = false;
    gr.Touchbar.Orange = false;

    // The low 5 bits of Offset + 2 select one or two touchbar segments; a value not listed leaves
    // all five segments false.
    switch (Report[Offset + 2] & 0x1F)
    {
      case 0x04:
        gr.Touchbar.Green = true;
        break;
      case 0x07:
        gr.Touchbar.Green = true;
        gr.Touchbar.Red= true;
        break;
      case 0x0A:
        gr.Touchbar.Red = true;
        break;
      case 0x0C:
      case 0x0D:
        gr.Touchbar.Red = true;
        gr.Touchbar.Yellow = true;
        break;
      case 0x12:
      case 0x13:
        gr.Touchbar.Yellow = true;
        break;
      case 0x14:
      case 0x15:
        gr.Touchbar.Yellow = true;
        gr.Touchbar.Blue = true;
        break;
      case 0x17:
      case 0x18:
        gr.Touchbar.Blue = true;
        break;
      case 0x1A:
        gr.Touchbar.Blue = true;
        gr.Touchbar.Orange = true;
        break;
      case 0x1F:
        gr.Touchbar.Orange = true;
        break;
    }

    wclMessage Msg = new wclWiiRemoteGuitarChangedMessage(gr);
    Receiver.Post(Msg, false);
    Msg.Release();
  }

  /// <summary>
  /// The joystick bytes are used as they are; each accelerometer axis gets its two low bits from
  /// Offset + 5. C and Z are active-low bits 1 and 0 of that byte.
  /// </summary>
  private void ParseNunchukExtension(byte[] Report, byte Offset)
  {
    wclWiiRemoteNunchuk nc = new wclWiiRemoteNunchuk();
    nc.Calibration = FNunchukCalibration;

    nc.Joystick.X = Report[Offset];
    nc.Joystick.Y = Report[Offset + 1];
    nc.Accel.Values.X = (ushort)((Report[Offset + 2] << 2) | ((Report[Offset + 5] >> 2) & 0x03));
    nc.Accel.Values.Y = (ushort)((Report[Offset + 3] << 2) | ((Report[Offset + 5] >> 4) & 0x03));
    nc.Accel.Values.Z = (ushort)((Report[Offset + 4] << 2) | ((Report[Offset + 5] >> 6) & 0x03));
    nc.C = (Report[Offset + 5] & 0x02) == 0;
    nc.Z = (Report[Offset + 5] & 0x01) == 0;

    wclMessage Msg = new wclWiiRemoteNunchukChangedMessage(nc);
    Receiver.Post(Msg, false);
    Msg.Release();
  }

  /// <summary>
  /// Does nothing while FExtension is wiiNoExtension, which covers the time before
  /// InitializeExtension succeeds.
  /// </summary>
  private void ParseExtensions(byte[] Report, byte Offset)
  {
    switch (FExtension)
    {
      case wclWiiRemoteExtension.wiiNunchuk:
        ParseNunchukExtension(Report, Offset);
        break;
      case wclWiiRemoteExtension.wiiClassicController:
        ParseClassicControllerExtension(Report, Offset);
        break;
      case wclWiiRemoteExtension.wiiGuitar:
        ParseGuitarExtension(Report, Offset);
        break;
      case wclWiiRemoteExtension.wiiDrums:
        ParseDrumsExtension(Report, Offset);
        break;
      case wclWiiRemoteExtension.wiiBalanceBoard:
        ParseBalanceBoardExtension(Report, Offset);
        break;
    }
  }

  /// <summary>
  /// Each axis is a report byte shifted left 2, plus low bits taken from the button bytes Report[1]
  /// and Report[2].
  /// </summary>
  private void ParseAccel(byte[] Report)
  {
    wclWiiRemoteAccel acc = new wclWiiRemoteAccel();
    acc.Calibration = FAccelCalibration;
    acc.Values.X = (ushort)((Report[3] << 2) | ((Report[1] >> 5) & 0x03));
    acc.Values.Y = (ushort)((Report[4] << 2) | ((Report[2] >> 4) & 0x02));
    acc.Values.Z = (ushort)((Report[5] << 2) | ((Report[2] >> 5) & 0x02));

    wclMessage Msg = new wclWiiRemoteAccelChangedMessage(acc);
    Receiver.Post(Msg, false);
    Msg.Release();
  }

  /// <summary>
  /// Report[1] and Report[2] are the button bytes present in every input report that
  /// ParseInputReport passes here; a set bit means pressed.
  /// </summary>
  private void ParseButtons(byte[] Report)
  {
    wclMessage Msg = new wclWiiRemoteButtonsChangedMessage(new wclWiiRemoteButtons()
    {
      Left = (Report[1] & 0x01) != 0,
      Right = (Report[1] & 0x02) != 0,
      Down = (Report[1] & 0x04) != 0,
      Up = (Report[1] & 0x08) != 0,
      Plus = (Report[1] & 0x10) != 0,
      Two = (Report[2] & 0x01) != 0,
      One = (Report[2] & 0x02) != 0,
      B = (Report[2] & 0x04) != 0,
      A = (Report[2] & 0x08) != 0,
      Minus = (Report[2] & 0x10) != 0,
      Home = (Report[2] & 0x80) != 0,
    });
    Receiver.Post(Msg, false);
    Msg.Release();
  }

  /// <summary>
  /// IR data starts at Report[6], after the id, 2 button bytes and 3 accelerometer bytes. Each
  /// coordinate is 10 bits. For Report[6] = 0x34 and Report[8] = 0x20, the top bits (0x20 &gt;&gt;
  /// 4) &amp; 3 = 2, so X = 0x234 = 564.
  /// </summary>
  private void ParseIr(byte[] Report)
  {
    wclWiiRemoteIrSensors ir = new wclWiiRemoteIrSensors();
    ir.Sensors = new wclWiiRemoteIrSensor[4];
    for (byte sid = 0; sid < 4; sid++)
      ir.Sensors[sid] = new wclWiiRemoteIrSensor();
    ir.Mode = FIrMode;
    ir.Sensitivity = FIrSensitivity;

    ir.Sensors[0].Position.X = (ushort)(Report[6] | (((Report[8] >> 4) & 0x03) << 8));
    ir.Sensors[0].Position.Y = (ushort)(Report[7] | (((Report[8] >> 6) & 0x03) << 8));
    bool data = true;

    switch (ir.Mode)
    {
      // Basic mode packs two points into 5 bytes; size is not reported, so it is 0.
      case wclWiiRemoteIrMode.wiiIrBasicMode:
        ir.Sensors[1].Position.X = (ushort)(Report[9] | ((Report[8] & 0x03) << 8));
        ir.Sensors[1].Position.Y = (ushort)(Report[10] | (((Report[8] >> 2) & 0x03) << 8));
        ir.Sensors[2].Position.X = (ushort)(Report[11] | (((Report[13] >> 4) & 0x03) << 8));
        ir.Sensors[2].Position.Y = (ushort)(Report[12] | (((Report[13] >> 6) & 0x03) << 8));
        ir.Sensors[3].Position.X = (ushort)(Report[14] | ((Report[13] & 0x03) << 8));
        ir.Sensors[3].Position.Y = (ushort)(Report[15] | (((Report[13] >> 2) & 0x03) << 8));

        ir.Sensors[0].Size = 0;
        ir.Sensors[1].Size = 0;
        ir.Sensors[2].Size = 0;
        ir.Sensors[3].Size = 0;

        // A point counts as found unless its coordinate bytes are all 0xFF.
        ir.Sensors[0].Found = (Report[6] != 0xFF) || (Report[7] != 0xFF);
        ir.Sensors[1].Found = (Report[9] != 0xFF) || (Report[10] != 0xFF);
        ir.Sensors[2].Found = (Report[11] != 0xFF) || (Report[12] != 0xFF);
        ir.Sensors[3].Found = (Report[14] != 0xFF) || (Report[15] != 0xFF);
        break;
      // Extended mode uses 3 bytes per point; the low nibble of the third byte is the size.
      case wclWiiRemoteIrMode.wiiIrExtendedMode:
        ir.Sensors[1].Position.X = (ushort)(Report[9] | (((Report[11] >> 4) & 0x03) << 8));
        ir.Sensors[1].Position.Y = (ushort)(Report[10] | (((Report[11] >> 6) & 0x03) << 8));
        ir.Sensors[2].Position.X = (ushort)(Report[12] | (((Report[14] >> 4) & 0x03) << 8));
        ir.Sensors[2].Position.Y = (ushort)(Report[13] | (((Report[14] >> 6) & 0x03) << 8));
        ir.Sensors[3].Position.X = (ushort)(Report[15] | (((Report[17] >> 4) & 0x03) << 8));
        ir.Sensors[3].Position.Y = (ushort)(Report[16] | (((Report[17] >> 6) & 0x03) << 8));

        ir.Sensors[0].Size = (byte)(Report[8] & 0x0F);
        ir.Sensors[1].Size = (byte)(Report[11] & 0x0F);
        ir.Sensors[2].Size = (byte)(Report[14] & 0x0F);
        ir.Sensors[3].Size = (byte)(Report[17] & 0x0F);

        ir.Sensors[0].Found = (Report[6] != 0xFF) || (Report[7] != 0xFF) || (Report[8] != 0xFF);
        ir.Sensors[1].Found = (Report[9] != 0xFF) || (Report[10] != 0xFF) || (Report[11] != 0xFF);
        ir.Sensors[2].Found = (Report[12] != 0xFF) || (Report[13] != 0xFF) || (Report[14] != 0xFF);
        ir.Sensors[3].Found = (Report[15] != 0xFF) || (Report[16] != 0xFF) || (Report[17] != 0xFF);
        break;
      // In any other mode no message is posted, because the byte layout is not known.
      default:
        data = false;
        break;
    }

    if (data)
    {
      wclMessage Msg = new wclWiiRemoteIrChangedMessage(ir);
      Receiver.Post(Msg, false);
      Msg.Release();
    }
  }

  /// <summary>
  /// Appends one read-data chunk to FReadBuffer. The top nibble of Report[3] plus 1 is the chunk
  /// length; a non-zero low nibble is an error, which ends the read.
  /// </summary>
  private void ParseReadMemory(byte[] Report)
  {
    byte[] buf = FReadBuffer;
    if ((buf == null) || (Report.Length < 6))
      return;

    if (((Report[3] & 0x08) == 0) && ((Report[3] & 0x07) == 0))
    {
      // For Report[3] = 0xF0, l = 16; for 0x30, l = 4.
      byte l = (byte)((Report[3] >> 4) + 1);
      if ((Report.Length - 6 < l) || (buf.Length - FReadOffset < l))
        return;

      Array.Copy(Report, 6, buf, FReadOffset, l);
      FReadOffset += l;
      // The read completes only when the total copied equals the requested size; for 32 bytes that
      // takes two 16-byte chunks.
      if (FReadOffset == buf.Length)
        FReadMemoryEvent.Set();
    }
    else
    {
      FReadBuffer = null;
      FReadMemoryEvent.Set();
    }
  }

  private void ParseStatus(byte[] Report)
  {
    // For Report[6] = 192: 4800 * 192 / 48 / 192 = 100; a value of 96 gives 50.
    double bat = 4800d * Report[6] / 48 / 192;
    wclWiiRemoteLeds l = new wclWiiRemoteLeds();
    l.Led1 = (Report[3] & 0x10) != 0;
    l.Led2 = (Report[3] & 0x20) != 0;
    l.Led3 = (Report[3] & 0x40) != 0;
    l.Led4 = (Report[3] & 0x80) != 0;

    wclMessage Msg = new wclWiiRemoteStatusChangedMessage(bat, l);
    Receiver.Post(Msg, false);
    Msg.Release();

    // Posts an extension change only when the device's flag disagrees with FExtension. Because
    // FExtension stays wiiNoExtension until setup succeeds, a failed setup is retried on the next
    // status report.
    bool ext = (Report[3] & 0x02) != 0;
    if (ext != (FExtension != wclWiiRemoteExtension.wiiNoExtension))
    {
      // On detach the state is cleared at once, so ParseExtensions stops parsing extension bytes
      // before MessageReceived handles the detach.
      if (!ext)
        FExtension = wclWiiRemoteExtension.wiiNoExtension;

      Msg = new wclWiiRemoteExtensionStateChangedMessage(ext);
      Receiver.Post(Msg, false);
      Msg.Release();
    }
  }

  /// <summary>
  /// The extension data offsets follow the payload before them: 3 after the id and buttons, 6 after
  /// the accelerometer, and 16 after 10 bytes of basic-mode IR.
  /// </summary>
  private void ParseInputReport(byte[] Report)
  {
    switch (Report[0])
    {
      case WCL_WII_REMOTE_INPUT_REPORT_STATUS:
        ParseButtons(Report);
        ParseStatus(Report);
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_READ_DATA:
        ParseButtons(Report);
        ParseReadMemory(Report);
        break;
      // An acknowledgement for any output report completes the pending WriteMemory.
      case WCL_WII_REMOTE_INPUT_REPORT_OUTPUT_ACK:
        FWriteMemoryEvent.Set();
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS:
        ParseButtons(Report);
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL:
        ParseButtons(Report);
        ParseAccel(Report);
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR:
        ParseButtons(Report);
        ParseAccel(Report);
        ParseIr(Report);
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_EXTENSION:
        ParseButtons(Report);
        ParseExtensions(Report, 3);
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_EXTENSION:
        ParseButtons(Report);
        ParseAccel(Report);
        ParseExtensions(Report, 6);
        break;
      case WCL_WII_REMOTE_INPUT_REPORT_BUTTONS_ACCEL_IR_EXTENSION:
        ParseButtons(Report);
        ParseAccel(Report);
        ParseIr(Report);
        ParseExtensions(Report, 16);
        break;
    }
  }

  /// <summary>
  /// Clears all calibration to default values; used at construction and after disconnect.
  /// </summary>
  private void ResetCalibrations()
  {
    FAccelCalibration = new wclWiiRemoteAccelCalibration();
    ResetExtensionCalibration();
  }

  private void ResetExtensionCalibration()
  {
    FBalanceBoardCalibration = new wclWiiRemoteBalanceBoardCalibration();
    FClassicControllerCalibration = new wclWiiRemoteClassicControllerCalibration();
    FNunchukCalibration = new wclWiiRemoteNunchukCalibration();
  }

  private void ResetStates()
  {
    FAccelEnabled = false;
    FExtension = wclWiiRemoteExtension.wiiNoExtension;
    FIrMode = wclWiiRemoteIrMode.wiiIrOff;
    FIrSensitivity = wclWiiRemoteIrSensitivity.wiiIrLevelOff;
    FRumble = false;
    FLeds = new wclWiiRemoteLeds();
  }

  /// <summary>
  /// Entry point for the transport's read loop; Report[0] must be the input report id.
  /// </summary>
  protected void ProcessReport(byte[] Report)
  {
    if ((Report == null) ||
        (Report.Length == 0))
      return;

    ParseInputReport(Report);
  }

  /// <summary>
  ///   <para>
  ///     Called when a new message is received.
  ///   </para>
  /// </summary>
  /// <param name="Message">
  ///   <para>
  ///     The new message.
  ///   </para>
  /// </param>
  protected override void MessageReceived(wclMessage Message)
  {
    base.MessageReceived(Message);

    // Wii messages are ignored until DoConnect has finished setup, so the events never fire during
    // the calibration reads.
    if (Message.Category != wclMessage.WCL_MSG_CATEGORY_WII)
      return;

    if (!FInitialized)
      return;

    switch (Message.Id)
    {
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_BUTTONS_CHANGED:
        DoButtonsChanged(((wclWiiRemoteButtonsChangedMessage)Message).Buttons);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_ACCEL_CHANGED:
        DoAccelChanged(((wclWiiRemoteAccelChangedMessage)Message).Accel);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_IR_CHANGED:
        DoIrChanged(((wclWiiRemoteIrChangedMessage)Message).Ir);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_NUNCHUK_CHANGED:
        DoNunchukChanged(((wclWiiRemoteNunchukChangedMessage)Message).Nunchuk);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_CLASSIC_CONTROLLER_CHANGED:
        DoClassicControllerChanged(((wclWiiRemoteClassicControllerChangedMessage)Message).Controller);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_GUITAR_CHANGED:
        DoGuitarChanged(((wclWiiRemoteGuitarChangedMessage)Message).Guitar);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_DRUMS_CHANGED:
        DoDrumsChanged(((wclWiiRemoteDrumsChangedMessage)Message).Drums);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_BALANCE_BOARD_CHANGED:
        DoBalanceBoardChanged(((wclWiiRemoteBalanceBoardChangedMessage)Message).Board);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_STATUS_CHANGED:
        DoStatusChanged(((wclWiiRemoteStatusChangedMessage)Message).Batt, 
                        ((wclWiiRemoteStatusChangedMessage)Message).Leds);
        break;
      case wclWiiRemoteMessage.WCL_MSG_ID_WII_EXTENSION_STATE_CHANGED:
        // On detach, the report type falls back to the same accelerometer and IR choice without
        // extension data.
        if (!((wclWiiRemoteExtensionStateChangedMessage)Message).Attached)
        {
          ResetExtensionCalibration();
          DoExtensionDetached();
          byte r = GetReportId(FAccelEnabled, FIrMode != wclWiiRemoteIrMode.wiiIrOff, false);
          SetReportType(r, false);
        }
        else
        {
          // Attach runs InitializeExtension, which blocks on memory reads, here in the message
          // handler and not on the thread that parses reports.
          if (InitializeExtension() == 0)
            DoExtensionAttached();
        }

        break;
    }
  }

  /// <summary>
  ///   Called when a connection starts.
  /// </summary>
  protected override int HalConnect(IntPtr Event)
  {
    try
    {
      FReadMemoryEvent = new System.Threading.ManualResetEvent(false);
    }
    catch
    {
      FReadMemoryEvent = null;
    }
    if (FReadMemoryEvent == null)
      return 335883;

    try
    {
      FWriteMemoryEvent = new System.Threading.ManualResetEvent(false);
    }
    catch
    {
      FWriteMemoryEvent = null;
    }
    if (FWriteMemoryEvent == null)
    {
      FReadMemoryEvent.Close();
      FReadMemoryEvent = null;
      return 335884;
    }

    // Stored for Wait; the transport's HalConnect calls this first, so the events exist before any
    // report is parsed.
    FDisconnectEvent = Event;
    return 0;
  }

  /// <summary>
  /// Closes the memory events and resets every calibration and state flag, so the next connect
  /// starts from defaults.
  /// </summary>
  protected override int HalDisconnect()
  {
    FDisconnectEvent = IntPtr.Zero;
    FReadMemoryEvent.Close();
    FReadMemoryEvent = null;
    FWriteMemoryEvent.Close();
    FWriteMemoryEvent = null;
    ResetCalibrations();
    ResetStates();
    return 0;
  }

  protected virtual void DoAccelChanged(wclWiiRemoteAccel Accel)
  {
    if (this.OnAccelChanged != null)
      this.OnAccelChanged(this, Accel);
  }

  protected virtual void DoBalanceBoardChanged(wclWiiRemoteBalanceBoard Board)
  {
    if (this.OnBalanceBoardChanged != null)
      this.OnBalanceBoardChanged(this, Board);
  }

  protected virtual void DoButtonsChanged(wclWiiRemoteButtons Buttons)
  {
    if (this.OnButtonsChanged != null)
      this.OnButtonsChanged(this, Buttons);
  }

  protected virtual void DoClassicControllerChanged(wclWiiRemoteClassicController Controller)
  {
    if (this.OnClassicControllerChanged != null)
      this.OnClassicControllerChanged(this, Controller);
  }

  /// <summary>
  /// On a successful link it reads calibration and selects the buttons-only report before marking
  /// the connection initialized; either failure disconnects and reports that error to the base
  /// instead.
  /// </summary>
  protected override void DoConnect(int Error)
  {
    int res = Error;
    if (res == 0)
    {
      res = ReadCalibration();
      if (res != 0)
        InternalDisconnect(res);
      else
      {
        res = SetReportType(WCL_WII_REMOTE_INPUT_REPORT_BUTTONS, false);
        if (res != 0)
          InternalDisconnect(res);
        else
          FInitialized = true;
      }
    }

    base.DoConnect(res);

    // The status request follows base.DoConnect; its reply detects any extension that is already
    // attached.
    if ((res == 0) && FInitialized)
      GetStatus();
  }

  /// <summary>
  /// Forwards the disconnect only once per initialized session, so a failure during DoConnect setup
  /// does not raise a second disconnect.
  /// </summary>
  protected override void DoDisconnect(int Reason)
  {
    if (FInitialized)
    {
      FInitialized = false;
      base.DoDisconnect(Reason);
    }
  }

  protected virtual void DoDrumsChanged(wclWiiRemoteDrums Drums)
  {
    if (this.OnDrumsChanged != null)
      this.OnDrumsChanged(this, Drums);
  }

  protected virtual void DoExtensionAttached()
  {
    if (this.OnExtensionAttached != null)
      this.OnExtensionAttached(this, EventArgs.Empty);
  }

  protected virtual void DoExtensionDetached()
  {
    if (this.OnExtensionDetached != null)
      this.OnExtensionDetached(this, EventArgs.Empty);
  }

  protected virtual void DoGuitarChanged(wclWiiRemoteGuitar Guitar)
  {
    if (this.OnGuitarChanged != null)
      this.OnGuitarChanged(this, Guitar);
  }

  protected virtual void DoIrChanged(wclWiiRemoteIrSensors Ir)
  {
    if (this.OnIrChanged != null)
      this.OnIrChanged(this, Ir);
  }

  protected virtual void DoNunchukChanged(wclWiiRemoteNunchuk Nunchuk)
  {
    if (this.OnNunchukChanged != null)
      this.OnNunchukChanged(this, Nunchuk);
  }

  protected virtual void DoStatusChanged(double Batt, wclWiiRemoteLeds Leds)
  {
    if (this.OnStatusChanged != null)
      this.OnStatusChanged(this, Batt, Leds);
  }

  protected IntPtr DisconnectEvent
  {
    get { return FDisconnectEvent; }
  }

  /// <summary>
  ///   <para>
  ///     Constructs an instance of the
  ///     wclWiiRemoteClientConnection class.
  ///   </para>
  /// </summary>
  /// <param name="Radio">
  ///   <para>
  ///     The bluetooth radio used to communicate with the
  ///     device.
  ///   </para>
  /// </param>
  public wclWiiRemoteClientConnection(soldeTixRadio Radio)
  {
    // The radio is kept for the life of the object and returned by Radio.
    if (Radio == null)
      throw new wclECritical("Radio parameter can not be nil!");

    FAddress = 0L;
    FInitialized = false;
    FRadio = Radio;
    FDisconnectEvent = IntPtr.Zero;
    FReadMemoryEvent = null;
    FWriteMemoryEvent = null;
    FReadBuffer = null;
    FReadOffset = 0;
    OnAccelChanged = null;
    OnBalanceBoardChanged = null;
    OnButtonsChanged = null;
    OnClassicControllerChanged = null;
    OnDrumsChanged = null;
    OnExtensionAttached = null;
    OnExtensionDetached = null;
    OnGuitarChanged = null;
    OnIrChanged = null;
    OnNunchukChanged = null;
    OnStatusChanged = null;

    ResetCalibrations();
    ResetStates();
  }

  /// <summary>
  ///   <para>
  ///     Requests an active connection to be established.
  ///   </para>
  /// </summary>
  /// <param name="Address">
  ///   <para>
  ///     The bluetooth address of the Wii device.
  ///   </para>
  /// </param>
  /// <param name="Timeout">
  ///   <para>
  ///     The connection timeout.
  ///   </para>
  /// </param>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int Connect(long Address, uint Timeout = 10000)
  {
    // Connect is allowed only from the fully disconnected state; an address of 0 is rejected.
    if (this.State != wclClientState.csDisconnected)
      return wclConnectionErrors.WCL_E_CONNECTION_ACTIVE;

    if ((FRadio == null) ||
        (Address == 0))
      return wclErrors.WCL_E_INVALID_ARGUMENT;

    FAddress = Address;
    return base.Connect(Timeout);
  }

  /// <summary>
  ///   <para>
  ///     Requests an active status report.
  ///   </para>
  /// </summary>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int GetStatus()
  {
    // The status request only asks for a status report; the result arrives later through
    // ParseStatus and OnStatusChanged.
    int res = CheckInitialized();
    if (res == 0)
    {
      byte[] rep = new byte[2];
      rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_STATUS;
      rep[1] = GetRumbleBit();
      res = WriteReport(rep);
    }

    return res;
  }

  /// <summary>
  ///   <para>
  ///     Changes the status of the LEDs of the Wii device.
  ///   </para>
  /// </summary>
  /// <param name="Leds">
  ///   <para>
  ///     The new state of the LEDs.
  ///   </para>
  /// </param>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int SetLeds(wclWiiRemoteLeds Leds)
  {
    // LED bits 0x10 to 0x80 map to LEDs 1 to 4; FLeds changes only after a successful send.
    int res = CheckInitialized();
    if (res == 0)
    {
      byte[] rep = new byte[2];
      rep[0] = WCL_WII_REMOTE_OUTPUT_REPORT_LEDS;
      rep[1] = 0x00;
      if (Leds.Led1)
        rep[1] |= 0x10;
      if (Leds.Led2)
        rep[1] |= 0x20;
      if (Leds.Led3)
        rep[1] |= 0x40;
      if (Leds.Led4)
        rep[1] |= 0x80;
      rep[1] |= GetRumbleBit();
      res = WriteReport(rep);
      if (res == 0)
        FLeds = Leds;
    }

    return res;
  }

  /// <summary>
  ///   <para>
  ///     Changes the status of the LEDs of the Wii device.
  ///   </para>
  /// </summary>
  /// <param name="Led1">
  ///   <para>
  ///     The new state of the LED 1.
  ///   </para>
  /// </param>
  /// <param name="Led2">
  ///   <para>
  ///     The new state of the LED 2.
  ///   </para>
  /// </param>
  /// <param name="Led3">
  ///   <para>
  ///     The new state of the LED 3.
  ///   </para>
  /// </param>
  /// <param name="Led4">
  ///   <para>
  ///     The new state of the LED 4.
  ///   </para>
  /// </param>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int SetLeds(bool Led1, bool Led2, bool Led3, bool Led4)
  {
    wclWiiRemoteLeds l = new wclWiiRemoteLeds();
    l.Led1 = Led1;
    l.Led2 = Led2;
    l.Led3 = Led3;
    l.Led4 = Led4;

    return SetLeds(l);
  }

  /// <summary>
  ///   <para>
  ///     Sends a command to turn on/off the rumbling motor.
  ///   </para>
  /// </summary>
  /// <param name="TurnOn">
  ///   <para>
  ///     <em>True</em> to turn on the rumbling motor.
  ///   </para>
  /// </param>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int SetRumble(bool TurnOn)
  {
    // The rumble bit travels in every report, so SetRumble resends the current LEDs with the new
    // bit. On failure the old value is restored, leaving FRumble consistent with what the device
    // last received.
    int res = CheckInitialized();
    if (res == 0)
    {
      bool r = FRumble;
      FRumble = TurnOn;
      res = SetLeds(FLeds);
      if (res != 0)
        FRumble = r;
    }

    return res;
  }

  /// <summary>
  ///   <para>
  ///     Sends a command to enable the accelerometer.
  ///   </para>
  /// </summary>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int EnableAccel()
  {
    int res = CheckInitialized();
    if (res == 0)
    {
      if (FAccelEnabled)
        res = wclErrors.WCL_E_WIIREMOTE_ACCEL_ALREADY_ENABLED;
      else
      {
        // The balance board forces its own report type, so the accelerometer cannot be added.
        if (FExtension == wclWiiRemoteExtension.wiiBalanceBoard)
          res = wclErrors.WCL_E_WIIREMOTE_BALANCE_BOARD_CONFLICT;
        else
        {
          byte ir = GetReportId(true, FIrMode != wclWiiRemoteIrMode.wiiIrOff, FExtension != wclWiiRemoteExtension.wiiNoExtension);
          if (ir == 0)
            res = wclErrors.WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION;
          else
          {
            res = SetReportType(ir, false);
            if (res == 0)
              FAccelEnabled = true;
          }
        }
      }
    }

    return res;
  }

  /// <summary>
  ///   <para>
  ///     Sends a command to disable the accelerometer.
  ///   </para>
  /// </summary>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int DisableAccel()
  {
    int res = CheckInitialized();
    if (res == 0)
    {
      if (!FAccelEnabled)
        res = wclErrors.WCL_E_WIIREMOTE_ACCEL_NOT_ENABLED;
      else
      {
        // With IR on, turning the accelerometer off gives report id 0, so the accelerometer cannot
        // be disabled while IR is on.
        byte ir = GetReportId(false, FIrMode != wclWiiRemoteIrMode.wiiIrOff, FExtension != wclWiiRemoteExtension.wiiNoExtension);
        if (ir == 0)
          res = wclErrors.WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION;
        else 
          res = SetReportType(ir, false);

        if (res == 0)
          FAccelEnabled = false;
      }
    }

    return res;
  }

  /// <summary>
  ///   <para>
  ///     Sends a command to set the IR sensitivity.
  ///   </para>
  /// </summary>
  /// <param name="Sensitivity">
  ///   <para>
  ///     The new IR sensor sensitivity level to set.
  ///   </para>
  /// </param>
  /// <returns>
  ///   <para>
  ///     Zero to indicate that the operation was successful,
  ///     otherwise an error code.
  ///   </para>
  /// </returns>
  public int SetIrSensitivity(wclWiiRemoteIrSensitivity Sensitivity)
  {
    int res = CheckInitialized();
    if (res == 0)
    {
      // Setting the current level again returns 0 without sending anything.
      if (FIrSensitivity == Sensitivity)
        res = 0;
      else
      {
        if (FExtension == wclWiiRemoteExtension.wiiBalanceBoard)
          res = wclErrors.WCL_E_WIIREMOTE_BALANCE_BOARD_CONFLICT;
        else
        {
          wclWiiRemoteIrSensitivity s = FIrSensitivity;
          // The new level is stored first, so GetReportId and SetReportType see it. wiiIrLevelOff
          // picks a report without IR, which disables IR, and the old level is restored if any
          // step fails.
          FIrSensitivity = Sensitivity;
          byte ir = GetReportId(FAccelEnabled, FIrSensitivity != wclWiiRemoteIrSensitivity.wiiIrLevelOff, 
                                FExtension != wclWiiRemoteExtension.wiiNoExtension);
          if (ir == 0)
            res = wclErrors.WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION;
          else
            res = SetReportType(ir, Sensitivity, false);

          if (res != 0)
            FIrSensitivity = s;
        }
      }
    }

    return res;
  }

  /// <summary>
  ///   <para>
  ///     The bluetooth address of the Wii device.
  ///   </para>
  /// </summary>
  public long Address
  {
    get { return FAddress; }
  }

  /// <summary>
  ///   <para>
  ///     Indicates if the accelerometer is enabled or not.
  ///   </para>
  /// </summary>
  public bool AccelEnabled
  {
    get { return FAccelEnabled; }
  }

  /// <summary>
  ///   <para>
  ///     The extension actually connected.
  ///   </para>
  /// </summary>
  public wclWiiRemoteExtension Extension
  {
    get { return FExtension; }
  }

  /// <summary>
  ///   <para>
  ///     The IR mode.
  ///   </para>
  /// </summary>
  public wclWiiRemoteIrMode IrMode
  {
    get { return FIrMode; }
  }

  /// <summary>
  ///   <para>
  ///     The IR sensitivity.
  ///   </para>
  /// </summary>
  public wclWiiRemoteIrSensitivity IrSensitivity
  {
    get { return FIrSensitivity; }
  }

  /// <summary>
  ///   <para>
  ///     The LEDs state.
  ///   </para>
  /// </summary>
  public wclWiiRemoteLeds Leds
  {
    get { return FLeds; }
  }

  /// <summary>
  ///   <para>
  ///     Returns the bluetooth radio used to communicate with
  ///     Wii device.
  ///   </para>
  /// </summary>
  public soldeTixRadio Radio
  {
    get { return FRadio; }
  }

  /// <summary>
  ///   <para>
  ///     Returns <em>True</em> if the rumble motor is turned
  ///     on.
  ///   </para>
  /// </summary>
  public bool Rumble
  {
    get { return FRumble; }
  }

  /// <summary>
  ///  Occurs when the accelerometer sensor values are changed.
  /// </summary>
  public event wclWiiRemoteAccelChangedEvent OnAccelChanged;
  /// <summary>
  ///  Occurs when the Wii Fit balance board status has changed.
  /// </summary>
  public event wclWiiRemoteBalanceBoardChangedEvent OnBalanceBoardChanged;
  /// <summary>
  ///  Occurs when the Wii remote buttons are changed.
  /// </summary>
  public event wclWiiRemoteButtonsChangedEvent OnButtonsChanged;
  /// <summary>
  ///  Occurs when the classic controller input status is
  ///  changed.
  /// </summary>
  public event wclWiiRemoteClassicControllerChangedEvent OnClassicControllerChanged;
  /// <summary>
  ///  Occurs when the Drums input status is changed.
  /// </summary>
  public event wclWiiRemoteDrumsChangedEvent OnDrumsChanged;
  /// <summary>
  ///   <para>
  ///     Occurs when an extension has been attached to the
  ///     controller.
  ///   </para>
  /// </summary>
  public event EventHandler OnExtensionAttached;
  /// <summary>
  ///   <para>
  ///     Occurs when an extension has been detached from the
  ///     controller.
  ///   </para>
  /// </summary>
  public event EventHandler OnExtensionDetached;
  /// <summary>
  ///  Occurs when the Guitar input status is changed.
  /// </summary>
  public event wclWiiRemoteGuitarChangedEvent OnGuitarChanged;
  /// <summary>
  ///  Occurs when the IR sensor values are changed.
  /// </summary>
  public event wclWiiRemoteIrChangedEvent OnIrChanged;
  /// <summary>
  ///  Occurs when the Nunchuk input status is changed.
  /// </summary>
  public event wclWiiRemoteNunchukChangedEvent OnNunchukChanged;
  /// <summary>
  ///   <para>
  ///     Occurs when the status changed message is received
  ///     from the Wii remote.
  ///   </para>
  ///   <para>
  ///     The status changed message contains information about the
  ///     Wii remote battery level and LEDs state.
  ///   </para>
  /// </summary>
  public event wclWiiRemoteStatusChangedEvent OnStatusChanged;
}
