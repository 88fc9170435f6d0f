using System;

using wclCommon;

namespace soldeTix
{
  // Bluetooth APIs (stacks) a radio works through. The manager's Open takes a
  // combination of them; baUnknown names none.
  [Flags]
  public enum soldeTixApi
  {
    baUnknown = 0x00,
    baMicrosoft = 0x01,
    baBlueSoleil = 0x02,
    baToshiba = 0x04,
    baBled112 = 0x08
  }

  // Address type of a remote Bluetooth device.
  public enum soldeTixAddressType
  {
    // The type is not known.
    atUnspecified,
    // Classic (BR/EDR) device address.
    atClassic,
    // Bluetooth LE public address.
    atPublic,
    // Bluetooth LE random address.
    atRandom
  }

  // Kind of a remote Bluetooth device.
  public enum soldeTixDeviceType
  {
    dtUnknown,
    // Classic (BR/EDR) device.
    dtClassic,
    // Bluetooth LE device.
    dtBle,
    // Dual mode device (classic and LE).
    dtMixed
  }

  // Kind of connection object a radio creates (soldeTixRadio.CreateConnection).
  public enum soldeTixConnectionType
  {
    ctRfCommClient,
    ctRfCommServer,
    ctGattClient,
    ctGattServer,
    ctBeaconWatcher,
    ctLeAdvertiser,
    ctWiiRemote
  }

  // Link layer data of a CONNECT_IND advertising PDU (Bluetooth Core
  // specification, Vol 6, Part B, 2.3.3.1) reported by an LE sniffer.
  public struct wclBleSnifferLlData
  {
    public uint AccessAddress;
    public uint CrcInit;
    public byte WinSize;
    public ushort WinOffset;
    public ushort Interval;
    public ushort Latency;
    public ushort Timeout;
    public byte[] ChannelMap;
    public byte Hop;
    public byte Sca;
  }

  // Base exception of the Bluetooth framework.
  public class wclEBluetooth : wclException
  {
    public wclEBluetooth(string message) : base(message)
    {
    }
  }

  // Raised by the Bluetooth client components.
  public class wclEBluetoothClient : wclEBluetooth
  {
    public wclEBluetoothClient(string message) : base(message)
    {
    }
  }
}
