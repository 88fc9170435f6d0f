/*
 * Turns the radio's parsed notifications into .NET events. Each override first lets the base
 * command class handle the message, then raises the matching event if anyone has subscribed.
 * Addresses, address types and error codes go through ConvertAddress, ConvertAddressType and
 * ConvertError on the way out; every other field is forwarded unchanged. The constructor passes
 * the port name to the base class and starts with no subscribers.
 */
namespace soldeTix
{
    internal static partial class wclBled112
    {
        /// <summary>
        /// Command methods come from wclBled112Commands; this class only adds the public events on
        /// top of the base class's event overrides.
        /// </summary>
        private class wclBled112Device : wclBled112Commands
        {
            protected override void AttClientAttributeValueEvent(ble_msg_attclient_attribute_value_evt Param)
            {
                // The base override runs before any subscriber is called, so whatever it does with
                // the message is finished when a handler runs.
                base.AttClientAttributeValueEvent(Param);

                // Only values with _type 1, 2 or 5 reach subscribers. For example, a message with
                // _type 0 or 3 is still passed to the base class and then dropped here.
                if (Param._type == 1 ||
                    Param._type == 2 ||
                    Param._type == 5)
                {
                    if (AttClientValueEventHandler != null)
                    {
                        AttClientValueEventHandler(this, Param.connection, Param.atthandle, Param._type, Param.value);
                    }
                }
            }

            protected override void ConDisconnectedEvent(ble_msg_connection_disconnected_evt Param)
            {
                base.ConDisconnectedEvent(Param);
                if (ConDisconnectEventHandler != null)
                {
                    // The raw reason goes through ConvertError, so handlers get the same kind of
                    // int code that the command methods return.
                    ConDisconnectEventHandler(this, Param.connection, ConvertError(Param.reason));
                }
            }

            protected override void ConStatusEvent(ble_msg_connection_status_evt Param)
            {
                base.ConStatusEvent(Param);
                if (ConStatusEventHandler != null)
                {
                    // Address and address type are converted; bonding, interval, flags, latency
                    // and timeout are forwarded exactly as received.
                    ConStatusEventHandler(this, Param.connection, ConvertAddress(Param.address), ConvertAddressType(Param.address_type),
                        Param.bonding, Param.conn_interval, Param.flags, Param.latency, Param.timeout);
                }
            }

            protected override void GapScanResponseEvent(ble_msg_gap_scan_response_evt Param)
            {
                base.GapScanResponseEvent(Param);
                if (GapScanResponseEventHandler != null)
                {
                    GapScanResponseEventHandler(this, ConvertAddress(Param.sender), ConvertAddressType(Param.address_type),
                        Param.bond, Param.data, Param.packet_type, Param.rssi);
                }
            }

            protected override void SmBondingFailEvent(ble_msg_sm_bonding_fail_evt Param)
            {
                base.SmBondingFailEvent(Param);
                if (SmBondingFailEventHandler != null)
                {
                    SmBondingFailEventHandler(this, Param.handle, ConvertError(Param.result));
                }
            }

            protected override void SmPasskeyDisplayEvent(ble_msg_sm_passkey_display_evt Param)
            {
                base.SmPasskeyDisplayEvent(Param);
                if (SmPasskeyDisplayEventHandler != null)
                {
                    // The passkey is passed on as received, together with the handle it arrived
                    // on.
                    SmPasskeyDisplayEventHandler(this, Param.handle, Param.passkey);
                }
            }

            protected override void SmPasskeyRequestEvent(ble_msg_sm_passkey_request_evt Param)
            {
                base.SmPasskeyRequestEvent(Param);
                if (SmPasskeyRequestEventHandler != null)
                {
                    SmPasskeyRequestEventHandler(this, Param.handle);
                }
            }

            /// <summary>
            /// Each event stays null until subscribed, which is why every override checks for null
            /// before raising it.
            /// </summary>
            public event wclBled112AttClientValueEvent AttClientValueEventHandler;
            public event wclBled112ConDisconnectEvent ConDisconnectEventHandler;
            public event wclBled112ConStatusEvent ConStatusEventHandler;
            public event wclBled112GapScanResponseEvent GapScanResponseEventHandler;
            public event wclBled112SmBondingFailEvent SmBondingFailEventHandler;
            public event wclBled112SmPasskeyDisplayEvent SmPasskeyDisplayEventHandler;
            public event wclBled112SmPasskeyRequestEvent SmPasskeyRequestEventHandler;

            public wclBled112Device(string Port) : base(Port)
            {
                AttClientValueEventHandler = null;
                ConDisconnectEventHandler = null;
                ConStatusEventHandler = null;
                GapScanResponseEventHandler = null;
                SmBondingFailEventHandler = null;
                SmPasskeyDisplayEventHandler = null;
                SmPasskeyRequestEventHandler = null;
            }
        }
    }
}
