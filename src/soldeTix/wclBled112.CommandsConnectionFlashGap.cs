/*
 * Wraps each dongle command in one method that fills a command struct, turns it into an unmanaged
 * pointer, sends it with Execute while holding FExeCs, and reads the fixed-size reply into a
 * result code through ConvertError. Most methods allocate a response buffer first with
 * AllocateResponse and release both blocks with Marshal.FreeHGlobal on every path once the
 * exchange ends. Commands whose data arrives after the immediate reply (features, version,
 * persistent-store dump) call PrepareAsync before Execute and WaitAsync after it, keeping the lock
 * for the whole sequence so the shared fields they read back are not touched by another command.
 * Discovery is reference counted in FDiscCnt: gap_discover and gap_end_procedure(bool) only
 * contact the dongle when the count moves between zero and one, and gap_discover_restart re-sends
 * discovery only while the count is positive.
 */
using System;
using System.Runtime.InteropServices;


namespace soldeTix
{
  internal static partial class wclBled112
  {
    private abstract partial class wclBled112Commands : wclBled112EventParser
    {
      /// <summary>
      /// Sends the disconnect command for one connection handle and returns the dongle's result
      /// converted by ConvertError; a failed Execute returns its own code and the response is not
      /// read.
      /// </summary>
      public int connection_disconnect(byte Connection)
      {
        UInt16 rsize = ble_msg_connection_disconnect_rsp.Size;

        // The response buffer is allocated before the command struct exists, so an out-of-memory
        // return here leaves nothing to free.
        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_disconnect_cmd cmd = new ble_msg_connection_disconnect_cmd();

        cmd.connection = Connection;

        // The command struct converts implicitly to an unmanaged pointer; this method owns that
        // block and releases it with Marshal.FreeHGlobal, which happens only in the branch where
        // the conversion gave a non-zero pointer.
        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          // Only the exchange itself is locked; the reply sits in the local buffer p1, so decoding
          // it after the lock is released cannot be disturbed by another caller.
          lock (FExeCs) {
            res = Execute(ble_cmd_connection_disconnect_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          // The reply is decoded only when Execute succeeded; otherwise the transport error is
          // returned unchanged.
          if (res == WCL_E_SUCCESS) {
            ble_msg_connection_disconnect_rsp rp = new ble_msg_connection_disconnect_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        // p1 is freed on every path after its allocation, including the one where the command
        // pointer could not be created.
        Marshal.FreeHGlobal(p1);

        return res;
      }

      public int connection_features_get(byte Connection, out uint8array Features)
      {
        // Features is set to an empty array first so callers get an empty value on any failure.
        Features = new uint8array();

        UInt16 rsize = ble_msg_connection_features_get_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_features_get_cmd cmd = new ble_msg_connection_features_get_cmd();

        cmd.connection = Connection;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          // Everything from PrepareAsync to reading FFeatures stays inside the lock, because
          // FFeatures is shared state that another command started in between could overwrite.
          lock (FExeCs) {
            // PrepareAsync is given the connection handle before Execute, and WaitAsync runs after
            // a successful reply; every asynchronous command in this class keeps that order.
            PrepareAsync(Connection);

            res = Execute(ble_cmd_connection_features_get_id,
              p2, cmd.Size, p1, rsize, 2000);

            if (res == WCL_E_SUCCESS) {
              ble_msg_connection_features_get_rsp rp = new ble_msg_connection_features_get_rsp(p1);
              res = ConvertError(rp.result);

              // Both stages must succeed: the immediate reply carries only a result code, and the
              // features are taken from FFeatures only after WaitAsync also returns success.
              if (res == WCL_E_SUCCESS) {
                res = WaitAsync();

                if (res == WCL_E_SUCCESS) {
                  Features = FFeatures;
                };
              };
            };
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      public int connection_get_rssi(byte Connection, out sbyte Rssi)
      {
        // Rssi starts at -1 and is overwritten only when the reading is accepted below.
        Rssi = -1;

        UInt16 rsize = ble_msg_connection_get_rssi_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_get_rssi_cmd cmd = new ble_msg_connection_get_rssi_cmd();

        cmd.connection = Connection;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_connection_get_rssi_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_connection_get_rssi_rsp rp = new ble_msg_connection_get_rssi_rsp(p1);

            // The reply's rssi field is checked directly instead of a result code: a reading of 0
            // and a reading of 127 are each turned into a fixed error code, and any other value,
            // for example -60, is passed back in Rssi with WCL_E_SUCCESS.
            if (rp.rssi == 0) {
              res = 0x00030001;
            } else
              if (rp.rssi == 127) {
                res = 0x00010000;
              } else {
                Rssi = rp.rssi;
              };
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Sends raw bytes on a connection; the returned code is Execute's own, since the reply is
      /// received into p1 but its contents are not examined.
      /// </summary>
      public int connection_raw_tx(byte Connection, uint8array Data)
      {
        UInt16 rsize = ble_msg_connection_raw_tx_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_raw_tx_cmd cmd = new ble_msg_connection_raw_tx_cmd();

        cmd.connection = Connection;
        cmd.data = Data;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_connection_raw_tx_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// No connection handle is passed, so the setting is sent for the dongle as a whole;
      /// BoolToByte turns Disable into the byte the command field holds.
      /// </summary>
      public int connection_slave_latency_disable(bool Disable)
      {

        UInt16 rsize = ble_msg_connection_slave_latency_disable_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_slave_latency_disable_cmd cmd = new ble_msg_connection_slave_latency_disable_cmd();

        cmd.disable = BoolToByte(Disable);

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_connection_slave_latency_disable_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_connection_slave_latency_disable_rsp rp = new ble_msg_connection_slave_latency_disable_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Returns only Execute's result; the reply lands in p1 but is not decoded, so no status
      /// value reaches the caller.
      /// </summary>
      public int connection_get_status(byte Connection)
      {
        UInt16 rsize = ble_msg_connection_get_status_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_get_status_cmd cmd = new ble_msg_connection_get_status_cmd();

        cmd.connection = Connection;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_connection_get_status_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// The four link parameters are copied unchanged; no range check happens here, so a bad
      /// combination is reported only through rp.result after ConvertError.
      /// </summary>
      public int connection_update(byte Connection, UInt16 MinInterval, UInt16 MaxInterval, UInt16 Latency, UInt16 Timeout)
      {
        UInt16 rsize = ble_msg_connection_update_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_update_cmd cmd = new ble_msg_connection_update_cmd();

        cmd.connection = Connection;
        cmd.interval_min = MinInterval;
        cmd.interval_max = MaxInterval;
        cmd.latency = Latency;
        cmd.timeout = Timeout;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_connection_update_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_connection_update_rsp rp = new ble_msg_connection_update_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      public int connection_version_update(byte Connection, out byte HciVer, out UInt16 HciRev, out UInt16 Manu)
      { 
        // All three out values are zeroed first so callers get 0 for each on any failure.
        HciVer = 0;
        HciRev = 0;
        Manu = 0;

        UInt16 rsize = ble_msg_connection_version_update_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_connection_version_update_cmd cmd = new ble_msg_connection_version_update_cmd();

        cmd.connection = Connection;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            // Clearing the shared fields before PrepareAsync keeps a previous call's values from
            // being reported if this request does not set them again.
            FHciVer = 0;
            FHciRev = 0;
            FManu = 0;

            PrepareAsync(Connection);

            res = Execute(ble_cmd_connection_version_update_id,
              p2, cmd.Size, p1, rsize, 2000);

            if (res == WCL_E_SUCCESS) {
              ble_msg_connection_version_update_rsp rp = new ble_msg_connection_version_update_rsp(p1);
              res = ConvertError(rp.result);

              if (res == WCL_E_SUCCESS) {
                res = WaitAsync();

                if (res == WCL_E_SUCCESS) {
                  HciVer = FHciVer;
                  HciRev = FHciRev;
                  Manu = FManu;
                };
              };
            };

            // The fields are cleared once more before the lock is released, on success and failure
            // alike, so the next version request starts from zero.
            FHciVer = 0;
            FHciRev = 0;
            FManu = 0;
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Only an address is sent; dfu_flash_upload carries no address field in this class, so this
      /// is the one command here that supplies a location for uploaded firmware data.
      /// </summary>
      public int dfu_flash_set_address(UInt32 Address)
      {
        UInt16 rsize = ble_msg_dfu_flash_set_address_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_dfu_flash_set_address_cmd cmd = new ble_msg_dfu_flash_set_address_cmd();

        cmd.address = Address;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_dfu_flash_set_address_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_dfu_flash_set_address_rsp rp = new ble_msg_dfu_flash_set_address_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Sends one block of Data and returns the dongle's converted result; the struct carries no
      /// offset, so each call relies on whatever position the dongle is tracking.
      /// </summary>
      public int dfu_flash_upload(uint8array Data)
      {
        UInt16 rsize = ble_msg_dfu_flash_upload_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_dfu_flash_upload_cmd cmd = new ble_msg_dfu_flash_upload_cmd();

        cmd.data = Data;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_dfu_flash_upload_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_dfu_flash_upload_rsp rp = new ble_msg_dfu_flash_upload_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// The command has no parameters, so IntPtr.Zero with length 0 is sent as the payload and
      /// only the response buffer needs freeing.
      /// </summary>
      public int dfu_flash_upload_finish()
      {
        UInt16 rsize = ble_msg_dfu_flash_upload_finish_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        lock (FExeCs) {
          res = Execute(ble_cmd_dfu_flash_upload_finish_id,
            IntPtr.Zero, 0, p1, rsize, 2000);
        };

        if (res == WCL_E_SUCCESS) {
          ble_msg_dfu_flash_upload_finish_rsp rp = new ble_msg_dfu_flash_upload_finish_rsp(p1);
          res = ConvertError(rp.result);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// No response buffer is passed to Execute (IntPtr.Zero and 0), so the return value is the
      /// transport result alone and ConvertError is never applied.
      /// </summary>
      public int dfu_reset(bool Dfu)
      {
        ble_msg_dfu_reset_cmd cmd = new ble_msg_dfu_reset_cmd();

        cmd.dfu = BoolToByte(Dfu);

        IntPtr p1 = cmd;

        // With no response buffer to allocate, the command pointer is the only allocation, and an
        // out-of-memory result returns before anything needs freeing.
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        lock (FExeCs) {
          res = Execute(ble_cmd_dfu_reset_id,
            p1, cmd.Size, IntPtr.Zero, 0, 2000);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Page is a single byte, so values 0 to 255 can be named; whether the page is valid is left
      /// to the dongle's converted result.
      /// </summary>
      public int flash_erase_page(Byte Page)
      {
        UInt16 rsize = ble_msg_flash_erase_page_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_flash_erase_page_cmd cmd = new ble_msg_flash_erase_page_cmd();

        cmd.page = Page;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_flash_erase_page_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_flash_erase_page_rsp rp = new ble_msg_flash_erase_page_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Neither payload nor response buffer is used, so nothing is allocated and the result is
      /// Execute's code alone.
      /// </summary>
      public int flash_ps_defrag()
      {
        int res;

        lock (FExeCs) {
          res = Execute(ble_cmd_flash_ps_defrag_id,
            IntPtr.Zero, 0, IntPtr.Zero, 0, 2000);
        };

        return res;
      }

      public int flash_ps_dump(out ble_msg_flash_ps_key_evt[] Keys)
      {
        // Keys stays null on any failure; the whole operation, including the return, runs inside
        // the lock because FPsKeys is shared.
        Keys = null;

        lock (FExeCs) {
          // FPsKeys is cleared before the dump so entries from an earlier call are not mixed in,
          // and again after copying so the shared list holds nothing between calls.
          FPsKeys.Clear();

          // The dump belongs to no connection, so PrepareAsync receives
          // WCL_BLED112_ASYNC_NO_HANDLE in place of a handle.
          PrepareAsync(WCL_BLED112_ASYNC_NO_HANDLE);

          // No response buffer is passed, so a success here covers only the send; the keys come
          // from FPsKeys once WaitAsync has also succeeded.
          int res = Execute(ble_cmd_flash_ps_dump_id,
            IntPtr.Zero, 0, IntPtr.Zero, 0, 2000);

          if (res == WCL_E_SUCCESS) {
            res = WaitAsync();

            if (res == WCL_E_SUCCESS) {
              Keys = FPsKeys.ToArray();
            };
          };

          FPsKeys.Clear();

          return res;
        };
      }

      /// <summary>
      /// Like flash_ps_erase_all and flash_ps_defrag, nothing is decoded from a reply, so the
      /// returned code is Execute's own.
      /// </summary>
      public int flash_ps_erase(UInt16 Key)
      {
        ble_msg_flash_ps_erase_cmd cmd = new ble_msg_flash_ps_erase_cmd();

        cmd.key = Key;

        IntPtr p1 = cmd;

        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        lock (FExeCs) {
          res = Execute(ble_cmd_flash_ps_erase_id,
            p1, cmd.Size, IntPtr.Zero, 0, 2000);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      public int flash_ps_erase_all()
      {
        int res;

        lock (FExeCs) {
          res = Execute(ble_cmd_flash_ps_erase_all_id,
            IntPtr.Zero, 0, IntPtr.Zero, 0, 2000);
        };

        return res;
      }

      public int flash_ps_load(UInt16 Key, out uint8array Value)
      {
        // Value starts empty and is replaced by rp.value only when both Execute and the dongle's
        // converted result succeed.
        Value = new uint8array();

        UInt16 rsize = ble_msg_flash_ps_load_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_flash_ps_load_cmd cmd = new ble_msg_flash_ps_load_cmd();

        cmd.key = Key;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_flash_ps_load_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_flash_ps_load_rsp rp = new ble_msg_flash_ps_load_rsp(p1);
            res = ConvertError(rp.result);

            if (res == WCL_E_SUCCESS) {
              Value = rp.value;
            };
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Key and Value go out in one command; the outcome is the dongle's result after
      /// ConvertError.
      /// </summary>
      public int flash_ps_save(UInt16 Key, uint8array Value)
      {
        UInt16 rsize = ble_msg_flash_ps_save_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_flash_ps_save_cmd cmd = new ble_msg_flash_ps_save_cmd();

        cmd.key = Key;
        cmd.value = Value;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_flash_ps_save_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_flash_ps_save_rsp rp = new ble_msg_flash_ps_save_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      public int flash_read_data(UInt32 Address, Byte Len, out uint8array Data)
      {
        // Len is a byte, so at most 255 bytes are requested per call; Data is taken from rp.data
        // whenever Execute succeeds, with no result field passed through ConvertError.
        Data = new uint8array();

        UInt16 rsize = ble_msg_flash_read_data_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_flash_read_data_cmd cmd = new ble_msg_flash_read_data_cmd();

        cmd.address = Address;
        cmd.length = Len;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_flash_read_data_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_flash_read_data_rsp rp = new ble_msg_flash_read_data_rsp(p1);
            Data = rp.data;
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Address and Data are sent together in one command, and the dongle's result is converted as
      /// in the other flash writes.
      /// </summary>
      public int flash_write_data(UInt32 Address, uint8array Data)
      {
        UInt16 rsize = ble_msg_flash_write_data_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_flash_write_data_cmd cmd = new ble_msg_flash_write_data_cmd();

        cmd.address = Address;
        cmd.data = Data;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_flash_write_data_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_flash_write_data_rsp rp = new ble_msg_flash_write_data_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      public int gap_connect_direct(Int64 Address, soldeTixAddressType AddrType, UInt16 MinConnInterval, UInt16 MaxConnInterval, UInt16 Timeout,
        UInt16 Latency, out byte Connection)
      {
        // Connection starts at 0xFF and receives rp.connection_handle only when the converted
        // result is success, so 0xFF is what callers see after any failure.
        Connection = 0xFF;

        UInt16 rsize = ble_msg_gap_connect_direct_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_connect_direct_cmd cmd = new ble_msg_gap_connect_direct_cmd();

        // ConvertAddress and ConvertAddressType turn the Int64 address and the library's address
        // type into the command's field formats; gap_set_directed_connectable_mode uses the same
        // pair.
        cmd.address = ConvertAddress(Address);
        cmd.addr_type = ConvertAddressType(AddrType);
        cmd.conn_interval_min = MinConnInterval;
        cmd.conn_interval_max = MaxConnInterval;
        cmd.timeout = Timeout;
        cmd.latency = Latency;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_gap_connect_direct_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_connect_direct_rsp rp = new ble_msg_gap_connect_direct_rsp(p1);
            res = ConvertError(rp.result);

            if (res == WCL_E_SUCCESS) {
              Connection = rp.connection_handle;
            };
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      public int gap_connect_selective(UInt16 MinConnInterval, UInt16 MaxConnInterval, UInt16 Timeout, UInt16 Latency,
        out Byte Connection)
      {
        // Same flow as gap_connect_direct without a target address; Connection stays 0xFF unless
        // the dongle reports success.
        Connection = 0xFF;

        UInt16 rsize = ble_msg_gap_connect_selective_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_connect_selective_cmd cmd = new ble_msg_gap_connect_selective_cmd();

        cmd.conn_interval_min = MinConnInterval;
        cmd.conn_interval_max = MaxConnInterval;
        cmd.timeout = Timeout;
        cmd.latency = Latency;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_gap_connect_selective_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_connect_selective_rsp rp = new ble_msg_gap_connect_selective_rsp(p1);
            res = ConvertError(rp.result);

            if (res == WCL_E_SUCCESS) {
              Connection = rp.connection_handle;
            };
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Discovery is shared by reference count: each call raises FDiscCnt under the lock, and only
      /// the call that takes it from 0 to 1 sends the command. For example, with two callers in
      /// turn, the first sends gap_discover and leaves the count at 1, while the second only raises
      /// it to 2 and returns success without contacting the dongle.
      /// </summary>
      public int gap_discover(byte Mode)
      {
        UInt16 rsize = ble_msg_gap_discover_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_discover_cmd cmd = new ble_msg_gap_discover_cmd();

        cmd.mode = Mode;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            FDiscCnt++;

            if (FDiscCnt == 1) {
              res = Execute(ble_cmd_gap_discover_id,
              p2, cmd.Size, p1, rsize, 2000);

              if (res == WCL_E_SUCCESS) {
                ble_msg_gap_discover_rsp rp = new ble_msg_gap_discover_rsp(p1);
                res = ConvertError(rp.result);
              };

              // If that first start fails the count returns to 0, so the next caller sends the
              // command again instead of counting on discovery already running.
              if (res != WCL_E_SUCCESS) {
                FDiscCnt = 0;
              };
            } else {
              // Later callers get success without any exchange; their reference is released by
              // gap_end_procedure(bool).
              res = WCL_E_SUCCESS;
            };
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Re-sends the discover command with the given Mode while at least one caller holds
      /// discovery (FDiscCnt above 0), leaving the count unchanged; the Execute result and the
      /// reply are not examined, and a failed allocation simply skips the send.
      /// </summary>
      public void gap_discover_restart(byte Mode)
      {
        lock (FExeCs) {
          if (FDiscCnt > 0) {
            UInt16 rsize = ble_msg_gap_discover_rsp.Size;

            IntPtr p1 = AllocateResponse(rsize);

            if (p1 != IntPtr.Zero) {
              ble_msg_gap_discover_cmd cmd = new ble_msg_gap_discover_cmd();

              cmd.mode = Mode;

              IntPtr p2 = cmd;

              if (p2 != IntPtr.Zero) {
                Execute(ble_cmd_gap_discover_id,
                  p2, cmd.Size, p1, rsize, 2000);

                Marshal.FreeHGlobal(p2);
              };

              Marshal.FreeHGlobal(p1);
            };
          };
        };
      }

      /// <summary>
      /// Sends the end-procedure command unconditionally and does not touch FDiscCnt; the overload
      /// taking Init is the one that follows the discovery count.
      /// </summary>
      public int gap_end_procedure()
      {
        UInt16 rsize = ble_msg_gap_end_procedure_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        lock (FExeCs) {
          res = Execute(ble_cmd_gap_end_procedure_id,
          IntPtr.Zero, 0, p1, rsize, 2000);

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_end_procedure_rsp rp = new ble_msg_gap_end_procedure_rsp(p1);
            res = ConvertError(rp.result);
          };
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Releases one discovery reference. With FDiscCnt at 2, a first call drops it to 1 and
      /// returns success without a command, and a second drops it to 0 and sends gap_end_procedure;
      /// a call made at 0 leaves it at 0 and still sends the command.
      /// </summary>
      public int gap_end_procedure(bool Init)
      {
        int res;

        lock (FExeCs) {
          if (FDiscCnt > 0) {
            FDiscCnt--;
          };

          if (FDiscCnt == 0) {
            // The parameterless overload locks FExeCs again while this method already holds it,
            // which the C# lock statement allows on the same thread; its result becomes this
            // method's result.
            res = gap_end_procedure();

            // When ending fails and Init is false, the count is set back to 1 so discovery is
            // still recorded as running and a later release tries again; with Init true the count
            // stays 0 despite the failure.
            if (res != WCL_E_SUCCESS && !Init) {
              FDiscCnt = 1;
            };
          } else {
            res = WCL_E_SUCCESS;
          };
        };

        return res;
      }

      /// <summary>
      /// ScanResp becomes the set_scanrsp byte through BoolToByte, and Data is passed as adv_data
      /// in either case; the dongle's converted result is returned.
      /// </summary>
      public int gap_set_adv_data(bool ScanResp, uint8array Data)
      {
        UInt16 rsize = ble_msg_gap_set_adv_data_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_set_adv_data_cmd cmd = new ble_msg_gap_set_adv_data_cmd();

        cmd.set_scanrsp = BoolToByte(ScanResp);
        cmd.adv_data = Data;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_gap_set_adv_data_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_set_adv_data_rsp rp = new ble_msg_gap_set_adv_data_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Both intervals and the Channels byte are copied unchanged; nothing here checks that
      /// MinInterval does not exceed MaxInterval, so such a pair is reported only by the dongle's
      /// result.
      /// </summary>
      public int gap_set_adv_parameters(UInt16 MinInterval, UInt16 MaxInterval, byte Channels)
      {
        UInt16 rsize = ble_msg_gap_set_adv_parameters_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_set_adv_parameters_cmd cmd = new ble_msg_gap_set_adv_parameters_cmd();

        cmd.adv_interval_min = MinInterval;
        cmd.adv_interval_max = MaxInterval;
        cmd.adv_channels = Channels;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_gap_set_adv_parameters_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_set_adv_parameters_rsp rp = new ble_msg_gap_set_adv_parameters_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// The target address goes through the same ConvertAddress and ConvertAddressType pair as
      /// gap_connect_direct, so both commands accept identical address values.
      /// </summary>
      public int gap_set_directed_connectable_mode(Int64 Address, soldeTixAddressType AddrType)
      {
        UInt16 rsize = ble_msg_gap_set_directed_connectable_mode_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_set_directed_connectable_mode_cmd cmd = new ble_msg_gap_set_directed_connectable_mode_cmd();

        cmd.address = ConvertAddress(Address);
        cmd.addr_type = ConvertAddressType(AddrType);

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_gap_set_directed_connectable_mode_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_set_directed_connectable_mode_rsp rp = new ble_msg_gap_set_directed_connectable_mode_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// The two policy bytes are passed through unchanged, and only the duplicate-filter flag is
      /// converted with BoolToByte.
      /// </summary>
      public int gap_set_filtering(Byte ScanPolicy, Byte AdvPolicy, bool FilterDuplicates)
      {
        UInt16 rsize = ble_msg_gap_set_filtering_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_set_filtering_cmd cmd = new ble_msg_gap_set_filtering_cmd();

        cmd.scan_policy = ScanPolicy;
        cmd.adv_policy = AdvPolicy;
        cmd.scan_duplicate_filtering = BoolToByte(FilterDuplicates);

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_gap_set_filtering_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_set_filtering_rsp rp = new ble_msg_gap_set_filtering_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

      /// <summary>
      /// Interval and Window go into scan_interval and scan_window as given; as with the other
      /// setters, a bad pair is reported only through the dongle's result after ConvertError.
      /// </summary>
      public int gap_set_initiating_con_parameters(UInt16 Interval, UInt16 Window)
      {
        UInt16 rsize = ble_msg_gap_set_initiating_con_parameters_rsp.Size;

        IntPtr p1 = AllocateResponse(rsize);
        if (p1 == IntPtr.Zero) { return WCL_E_OUTOFMEMORY; };

        int res;

        ble_msg_gap_set_initiating_con_parameters_cmd cmd = new ble_msg_gap_set_initiating_con_parameters_cmd();

        cmd.scan_interval = Interval;
        cmd.scan_window = Window;

        IntPtr p2 = cmd;

        if (p2 == IntPtr.Zero) {
          res = WCL_E_OUTOFMEMORY;
        } else {
          lock (FExeCs) {
            res = Execute(ble_cmd_gap_set_initiating_con_parameters_id,
              p2, cmd.Size, p1, rsize, 2000);
          };

          if (res == WCL_E_SUCCESS) {
            ble_msg_gap_set_initiating_con_parameters_rsp rp = new ble_msg_gap_set_initiating_con_parameters_rsp(p1);
            res = ConvertError(rp.result);
          };

          Marshal.FreeHGlobal(p2);
        };

        Marshal.FreeHGlobal(p1);

        return res;
      }

    } // class wclBled112Commands
  } // static class wclBled112
}
