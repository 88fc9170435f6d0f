/*
 * Talks to the dongle over its COM port. Every message on the wire is a 4-byte header followed by
 * the payload: byte 0 has bit 7 set for an event (clear for a command or response) and carries the
 * top 3 bits of the payload length in bits 0..2, byte 1 the low 8 bits of the length, byte 2 the
 * message class and byte 3 the message number within the class (together the 16-bit ids of
 * wclBled112.cs). Execute sends one command and waits until the response with the same id has been
 * copied into the caller's buffer. A reader thread takes the messages off the port: responses go
 * straight to the waiting Execute, events are queued to one of two threads that build the event
 * struct from the payload and call the virtual method for it, each in the order of the wire. The
 * events a waiting command needs (the results of the procedures commands start) go to one; the
 * events the dongle sends on its own (connection status, disconnection, scan responses, security
 * requests, and a device's notifications and indications) go to the other, whose handlers may
 * themselves send commands: such a handler waiting behind a waiting command does not hold back
 * the event that command waits for. Terminate ends the session from any thread: it wakes a
 * waiting Execute with the reason and posts a disconnect message to the Receiver, whose thread
 * then closes the port and raises OnDisconnect.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
    internal static partial class wclBled112
    {
        private abstract class wclBled112EventParser : wclCustomConnection
        {
            private readonly String FPort;
            private SerialPort FSerial;
            private Stream FStream;
            private volatile Boolean FConnected;
            private volatile Boolean FClosing;

            private Thread FReadThread;
            private Thread FEventThread;
            private BlockingCollection<byte[]> FEvents;
            private Thread FNoticeThread;
            private BlockingCollection<byte[]> FNotices;

            // The one command in flight: its id, the caller's response buffer and the result.
            private readonly Object FCmdCs;
            private ManualResetEvent FRspEvent;
            private UInt16 FCmdId;
            private IntPtr FRsp;
            private UInt16 FRspSize;
            private int FCmdResult;

            private Boolean ReadBytes(byte[] Buffer, int Offset, int Count)
            {
                while (Count > 0)
                {
                    int Read;
                    try
                    {
                        Read = FStream.Read(Buffer, Offset, Count);
                    }
                    catch
                    {
                        return false;
                    }
                    if (Read <= 0)
                        return false;
                    Offset += Read;
                    Count -= Read;
                }
                return true;
            }

            private void ReadThread()
            {
                byte[] Header = new byte[WCL_BLED112_HEADER_SIZE];
                while (ReadBytes(Header, 0, WCL_BLED112_HEADER_SIZE))
                {
                    int Len = ((Header[0] & 0x07) << 8) | Header[1];
                    byte[] Packet = new byte[WCL_BLED112_HEADER_SIZE + Len];
                    Array.Copy(Header, Packet, WCL_BLED112_HEADER_SIZE);
                    if (!ReadBytes(Packet, WCL_BLED112_HEADER_SIZE, Len))
                        break;

                    if ((Packet[0] & 0x80) == 0)
                        ResponseReceived(Packet);
                    else if (IsNotice(Packet))
                        FNotices.Add(Packet);
                    else
                        FEvents.Add(Packet);
                }

                // The port was lost (not closed by Disconnect): the session ends.
                if (!FClosing)
                    Terminate(wclConnectionErrors.WCL_E_CONNECTION_CLOSED);
            }

            private void ResponseReceived(byte[] Packet)
            {
                UInt16 Id = (UInt16)((Packet[2] << 8) | Packet[3]);
                lock (FCmdCs)
                {
                    // A response nobody waits for (its Execute timed out) is dropped.
                    if (Id == FCmdId)
                    {
                        int Len = Math.Min(Packet.Length - WCL_BLED112_HEADER_SIZE, (int)FRspSize);
                        if (Len > 0)
                            Marshal.Copy(Packet, WCL_BLED112_HEADER_SIZE, FRsp, Len);
                        FCmdId = WCL_BLED112_NO_COMMAND;
                        FCmdResult = WCL_E_SUCCESS;
                        FRspEvent.Set();
                    }
                }
            }

            /// <summary>
            /// True for an event the dongle sends on its own, not as the result of a command. An
            /// attribute value of type 1, 2 or 5 is a device's notification or indication; the
            /// other types are read results (a payload too short for the type reads it as 0, as the
            /// event struct does).
            /// </summary>
            private static Boolean IsNotice(byte[] Packet)
            {
                switch ((UInt16)((Packet[2] << 8) | Packet[3]))
                {
                    case ble_evt_connection_status_id:
                    case ble_evt_connection_disconnected_id:
                    case ble_evt_gap_scan_response_id:
                    case ble_evt_sm_bonding_fail_id:
                    case ble_evt_sm_passkey_display_id:
                    case ble_evt_sm_passkey_request_id:
                        return true;
                    case ble_evt_attclient_attribute_value_id:
                        if (Packet.Length <= WCL_BLED112_HEADER_SIZE + 3)
                            return false;
                        byte Type = Packet[WCL_BLED112_HEADER_SIZE + 3];
                        return (Type == 1) || (Type == 2) || (Type == 5);
                    default:
                        return false;
                }
            }

            private void EventThread(Object Queue)
            {
                // The payload is copied into a zeroed buffer, so a struct reading past a short
                // payload reads zeros.
                byte[] Payload = new byte[WCL_BLED112_PAYLOAD_SIZE];
                IntPtr P = Marshal.AllocHGlobal(WCL_BLED112_PAYLOAD_SIZE);
                try
                {
                    foreach (byte[] Packet in ((BlockingCollection<byte[]>)Queue).GetConsumingEnumerable())
                    {
                        Array.Clear(Payload, 0, Payload.Length);
                        Array.Copy(Packet, WCL_BLED112_HEADER_SIZE, Payload, 0, Packet.Length - WCL_BLED112_HEADER_SIZE);
                        Marshal.Copy(Payload, 0, P, Payload.Length);
                        DispatchEvent((UInt16)((Packet[2] << 8) | Packet[3]), P);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(P);
                }
            }

            private void DispatchEvent(UInt16 Id, IntPtr P)
            {
                switch (Id)
                {
                    case ble_evt_system_protocol_error_id:
                        SysProtocolErrorEvent(new ble_msg_system_protocol_error_evt(P));
                        break;
                    case ble_evt_flash_ps_key_id:
                        FlashPsKeyEvent(new ble_msg_flash_ps_key_evt(P));
                        break;
                    case ble_evt_connection_status_id:
                        ConStatusEvent(new ble_msg_connection_status_evt(P));
                        break;
                    case ble_evt_connection_version_ind_id:
                        ConVersionEvent(new ble_msg_connection_version_ind_evt(P));
                        break;
                    case ble_evt_connection_feature_ind_id:
                        ConFeatureEvent(new ble_msg_connection_feature_ind_evt(P));
                        break;
                    case ble_evt_connection_disconnected_id:
                        ConDisconnectedEvent(new ble_msg_connection_disconnected_evt(P));
                        break;
                    case ble_evt_attclient_procedure_completed_id:
                        AttClientProcedureCompletedEvent(new ble_msg_attclient_procedure_completed_evt(P));
                        break;
                    case ble_evt_attclient_group_found_id:
                        AttClientGroupFoundEvent(new ble_msg_attclient_group_found_evt(P));
                        break;
                    case ble_evt_attclient_find_information_found_id:
                        AttClientFindInformationFoundEvent(new ble_msg_attclient_find_information_found_evt(P));
                        break;
                    case ble_evt_attclient_attribute_value_id:
                        AttClientAttributeValueEvent(new ble_msg_attclient_attribute_value_evt(P));
                        break;
                    case ble_evt_attclient_read_multiple_response_id:
                        AttClientReadMultipleResponseEvent(new ble_msg_attclient_read_multiple_response_evt(P));
                        break;
                    case ble_evt_sm_bonding_fail_id:
                        SmBondingFailEvent(new ble_msg_sm_bonding_fail_evt(P));
                        break;
                    case ble_evt_sm_passkey_display_id:
                        SmPasskeyDisplayEvent(new ble_msg_sm_passkey_display_evt(P));
                        break;
                    case ble_evt_sm_passkey_request_id:
                        SmPasskeyRequestEvent(new ble_msg_sm_passkey_request_evt(P));
                        break;
                    case ble_evt_sm_bond_status_id:
                        SmBondStatusEvent(new ble_msg_sm_bond_status_evt(P));
                        break;
                    case ble_evt_gap_scan_response_id:
                        GapScanResponseEvent(new ble_msg_gap_scan_response_evt(P));
                        break;
                    case ble_evt_hardware_adc_result_id:
                        HardwareAdcResultEvent(new ble_msg_hardware_adc_result_evt(P));
                        break;
                }
            }

            /// <summary>
            /// Starts the session on an opened stream: initializes, then starts the reader and both
            /// event threads.
            /// </summary>
            private int Open(Stream Stream)
            {
                FStream = Stream;
                FClosing = false;
                int Res = Initialize();
                if (Res != WCL_E_SUCCESS)
                {
                    FStream = null;
                    return Res;
                }

                FConnected = true;
                FEventThread = new Thread(EventThread);
                FEventThread.IsBackground = true;
                FEventThread.Start(FEvents);
                FNoticeThread = new Thread(EventThread);
                FNoticeThread.IsBackground = true;
                FNoticeThread.Start(FNotices);
                FReadThread = new Thread(ReadThread);
                FReadThread.IsBackground = true;
                FReadThread.Start();
                return WCL_E_SUCCESS;
            }

            /// <summary>
            /// Closes the port, stops the threads and uninitializes.
            /// </summary>
            private void Close()
            {
                FConnected = false;
                FClosing = true;
                FStream.Close();
                if (FSerial != null)
                    FSerial.Close();
                if (Thread.CurrentThread != FReadThread)
                    FReadThread.Join();
                FEvents.CompleteAdding();
                FNotices.CompleteAdding();
                if (Thread.CurrentThread != FEventThread)
                    FEventThread.Join();
                if (Thread.CurrentThread != FNoticeThread)
                    FNoticeThread.Join();
                FReadThread = null;
                FEventThread = null;
                FNoticeThread = null;

                Uninitialize();
                FStream = null;
                FSerial = null;
            }

            private void DoDisconnect(int Reason)
            {
                if (OnDisconnect != null)
                    OnDisconnect(this, Reason);
            }

            protected override void MessageReceived(wclMessage Message)
            {
                base.MessageReceived(Message);

                // Posted by Terminate, or by the radio when the dongle is unplugged.
                soldeTixBled112DisconnectMessage Msg = Message as soldeTixBled112DisconnectMessage;
                if (Msg != null && Msg.Port == FPort && FStream != null)
                {
                    Close();
                    Receiver.Close();
                    DoDisconnect(Msg.Reason);
                }
            }

            /// <summary>
            /// Creates what the command exchange needs. Overrides call it and add their own.
            /// </summary>
            protected virtual int Initialize()
            {
                FRspEvent = new ManualResetEvent(false);
                FEvents = new BlockingCollection<byte[]>();
                FNotices = new BlockingCollection<byte[]>();
                FCmdId = WCL_BLED112_NO_COMMAND;
                FRsp = IntPtr.Zero;
                FRspSize = 0;
                return WCL_E_SUCCESS;
            }

            protected virtual int Uninitialize()
            {
                FRspEvent.Close();
                FRspEvent = null;
                FEvents.Dispose();
                FEvents = null;
                FNotices.Dispose();
                FNotices = null;
                return WCL_E_SUCCESS;
            }

            /// <summary>
            /// Ends the session with Reason: a waiting Execute returns Reason, later ones fail, and
            /// the Receiver's thread closes the port and raises OnDisconnect.
            /// </summary>
            protected virtual void Terminate(int Reason)
            {
                FConnected = false;
                lock (FCmdCs)
                {
                    if (FCmdId != WCL_BLED112_NO_COMMAND)
                    {
                        FCmdId = WCL_BLED112_NO_COMMAND;
                        FCmdResult = Reason;
                        FRspEvent.Set();
                    }
                }

                wclMessage Msg = new soldeTixBled112DisconnectMessage(FPort, Reason);
                Receiver.Post(Msg, false);
                Msg.Release();
            }

            /// <summary>
            /// Sends command Id with CmdSize bytes from Cmd and waits up to Timeout ms for its
            /// response, whose payload (at most RspSize bytes) is copied to Rsp.
            /// </summary>
            protected int Execute(UInt16 Id, IntPtr Cmd, UInt16 CmdSize, IntPtr Rsp, UInt16 RspSize, UInt32 Timeout)
            {
                if (!FConnected)
                    return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

                byte[] Packet = new byte[WCL_BLED112_HEADER_SIZE + CmdSize];
                Packet[0] = (byte)((CmdSize >> 8) & 0x07);
                Packet[1] = (byte)(CmdSize & 0xFF);
                Packet[2] = (byte)(Id >> 8);
                Packet[3] = (byte)(Id & 0xFF);
                if (CmdSize > 0)
                    Marshal.Copy(Cmd, Packet, WCL_BLED112_HEADER_SIZE, CmdSize);

                // The resets restart the dongle and are never answered.
                Boolean Answered = (Id != ble_cmd_system_reset_id) && (Id != ble_cmd_dfu_reset_id);
                lock (FCmdCs)
                {
                    FRspEvent.Reset();
                    FRsp = Rsp;
                    FRspSize = RspSize;
                    FCmdResult = wclConnectionErrors.WCL_E_CONNECTION_TIMEOUT;
                    FCmdId = Answered ? Id : WCL_BLED112_NO_COMMAND;
                }

                try
                {
                    FStream.Write(Packet, 0, Packet.Length);
                    FStream.Flush();
                }
                catch
                {
                    lock (FCmdCs)
                        FCmdId = WCL_BLED112_NO_COMMAND;
                    return wclConnectionErrors.WCL_E_CONNECTION_CLOSED;
                }

                if (!Answered)
                    return WCL_E_SUCCESS;

                FRspEvent.WaitOne((int)Timeout);
                lock (FCmdCs)
                {
                    FCmdId = WCL_BLED112_NO_COMMAND;
                    FRsp = IntPtr.Zero;
                    FRspSize = 0;
                    return FCmdResult;
                }
            }

            /// <summary>
            /// A zero-filled unmanaged buffer for a response (a response may be shorter than its
            /// struct); IntPtr.Zero if it cannot be allocated.
            /// </summary>
            protected static IntPtr AllocateResponse(UInt16 Size)
            {
                IntPtr p = wclHelpers.AllocHGlobal(Size);
                if (p != IntPtr.Zero)
                    Marshal.Copy(new byte[Size], 0, p, Size);
                return p;
            }

            /// <summary>
            /// The dongle's 16-bit result: 0 (and the stack's own success 0x0200) is success, any
            /// other value is returned as is (the high byte names the error space).
            /// </summary>
            protected static int ConvertError(UInt16 Error)
            {
                if ((Error == ble_err_success) || (Error == ble_err_bt_error_success))
                    return WCL_E_SUCCESS;
                return Error;
            }

            /// <summary>
            /// The dongle sends the address least significant byte first.
            /// </summary>
            protected static long ConvertAddress(bd_addr Address)
            {
                long Result = 0;
                for (int i = WCL_BLED112_ADDRESS_LEN - 1; i >= 0; i--)
                    Result = (Result << 8) | Address.addr[i];
                return Result;
            }

            protected static bd_addr ConvertAddress(long Address)
            {
                bd_addr Result = new bd_addr();
                Result.addr = new byte[WCL_BLED112_ADDRESS_LEN];
                for (int i = 0; i < WCL_BLED112_ADDRESS_LEN; i++)
                    Result.addr[i] = (byte)((Address >> (8 * i)) & 0xFF);
                return Result;
            }

            /// <summary>
            /// The dongle's address types: 0 public, 1 random.
            /// </summary>
            protected static soldeTixAddressType ConvertAddressType(byte AddrType)
            {
                switch (AddrType)
                {
                    case 0:
                        return soldeTixAddressType.atPublic;
                    case 1:
                        return soldeTixAddressType.atRandom;
                    default:
                        return soldeTixAddressType.atUnspecified;
                }
            }

            protected static byte ConvertAddressType(soldeTixAddressType AddrType)
            {
                if (AddrType == soldeTixAddressType.atRandom)
                    return 1;
                return 0;
            }

            protected static byte ConvertIoCaps(soldeTixIoCapability IoCap)
            {
                switch (IoCap)
                {
                    case soldeTixIoCapability.iocapDisplayOnly:
                        return sm_io_capability_displayonly;
                    case soldeTixIoCapability.iocapDisplayYesNo:
                        return sm_io_capability_displayyesno;
                    case soldeTixIoCapability.iocapKeyboardOnly:
                        return sm_io_capability_keyboardonly;
                    case soldeTixIoCapability.iocapDisplayKeyboard:
                        return sm_io_capability_keyboarddisplay;
                    default:
                        return sm_io_capability_noinputnooutput;
                }
            }

            protected static byte BoolToByte(Boolean Value)
            {
                return (byte)(Value ? 1 : 0);
            }

            protected static Boolean ByteToBool(byte Value)
            {
                return Value != 0;
            }

            // Events, called on their event thread (see IsNotice) with the struct read from the
            // payload.

            protected virtual void SysProtocolErrorEvent(ble_msg_system_protocol_error_evt Param) { }
            protected virtual void FlashPsKeyEvent(ble_msg_flash_ps_key_evt Param) { }
            protected virtual void ConStatusEvent(ble_msg_connection_status_evt Param) { }
            protected virtual void ConVersionEvent(ble_msg_connection_version_ind_evt Param) { }
            protected virtual void ConFeatureEvent(ble_msg_connection_feature_ind_evt Param) { }
            protected virtual void ConDisconnectedEvent(ble_msg_connection_disconnected_evt Param) { }
            protected virtual void AttClientProcedureCompletedEvent(ble_msg_attclient_procedure_completed_evt Param) { }
            protected virtual void AttClientGroupFoundEvent(ble_msg_attclient_group_found_evt Param) { }
            protected virtual void AttClientFindInformationFoundEvent(ble_msg_attclient_find_information_found_evt Param) { }
            protected virtual void AttClientAttributeValueEvent(ble_msg_attclient_attribute_value_evt Param) { }
            protected virtual void AttClientReadMultipleResponseEvent(ble_msg_attclient_read_multiple_response_evt Param) { }
            protected virtual void SmBondingFailEvent(ble_msg_sm_bonding_fail_evt Param) { }
            protected virtual void SmPasskeyDisplayEvent(ble_msg_sm_passkey_display_evt Param) { }
            protected virtual void SmPasskeyRequestEvent(ble_msg_sm_passkey_request_evt Param) { }
            protected virtual void SmBondStatusEvent(ble_msg_sm_bond_status_evt Param) { }
            protected virtual void GapScanResponseEvent(ble_msg_gap_scan_response_evt Param) { }
            protected virtual void HardwareAdcResultEvent(ble_msg_hardware_adc_result_evt Param) { }

            public wclBled112EventParser(String Port)
            {
                FPort = Port;
                FSerial = null;
                FStream = null;
                FConnected = false;
                FCmdCs = new Object();
                FCmdId = WCL_BLED112_NO_COMMAND;
                OnDisconnect = null;
            }

            /// <summary>
            /// Opens the COM port and starts the session.
            /// </summary>
            public int Connect()
            {
                if (FStream != null)
                    return wclConnectionErrors.WCL_E_CONNECTION_ACTIVE;

                int Res = Receiver.Open();
                if (Res != WCL_E_SUCCESS)
                    return Res;

                try
                {
                    FSerial = new SerialPort(FPort, 115200, Parity.None, 8, StopBits.One);
                    FSerial.Open();
                    Res = Open(FSerial.BaseStream);
                }
                catch
                {
                    Res = wclConnectionErrors.WCL_E_CONNECTION_SYSTEM_ERROR;
                }

                if (Res != WCL_E_SUCCESS)
                {
                    if (FSerial != null)
                        FSerial.Dispose();
                    FSerial = null;
                    Receiver.Close();
                }
                return Res;
            }

            public int Disconnect()
            {
                if (FStream == null)
                    return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

                Close();
                Receiver.Close();
                DoDisconnect(WCL_E_SUCCESS);
                return WCL_E_SUCCESS;
            }

            public Boolean Connected
            {
                get { return FConnected; }
            }

            public String Port
            {
                get { return FPort; }
            }

            public event wclClientConnectionDisconnectEvent OnDisconnect;
        }
    }
}
