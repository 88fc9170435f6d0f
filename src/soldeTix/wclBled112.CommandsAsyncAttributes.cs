/*
 * Sends commands to the dongle and turns each reply and its finishing events into one blocking
 * call. Every public command method builds a command structure, copies it to unmanaged memory, and
 * runs Execute while holding FExeCs, so only one command is in flight at a time. Commands that
 * finish later first call PrepareAsync with a handle, then block in WaitAsync. The event
 * overrides, running on the event parser's side, collect data into shared lists or fields under
 * FAsyncCs and call SetAsyncResult with the matching handle to wake the waiter. WaitAsync then
 * clears the pending handle; a command that skipped the wait leaves it to the next PrepareAsync.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using soldeTix;
namespace soldeTix
{
    static internal partial class wclBled112
    {
    private abstract partial class wclBled112Commands : wclBled112.wclBled112EventParser
   {
      /// <summary>
      /// Arms the single pending-operation slot: resets the event, records which handle the
      /// finishing event must carry, and clears the stored result. Every caller holds FExeCs, so a
      /// slot still armed here was left by a command that skipped WaitAsync (Execute or the
      /// dongle's reply failed) and is armed again.
      /// </summary>
      private int PrepareAsync(UInt32 Hdl = 0xEFFFFFFF)
      {
         lock (FAsyncCs)
         {
            // A ManualResetEvent stays signaled until it is reset, so without this a signal left
            // over from an earlier operation would let WaitAsync return at once.
            FAsyncEvent.Reset();
            FAsyncHdl = Hdl;
            FAsyncResult = WCL_E_SUCCESS;
            return WCL_E_SUCCESS;
         }
      }
      /// <summary>
      /// Completes the pending operation only when Hdl matches the armed handle or is the wildcard
      /// WCL_BLED112_ASYNC_ANY_HANDLE. Example: after PrepareAsync(2), a completion for connection
      /// 5 is ignored, while one for connection 2 stores Res and sets the event.
      /// </summary>
      private int SetAsyncResult(int Res, UInt32 Hdl = 0xEFFFFFFF)
      {
         lock (FAsyncCs)
         {
            // The wildcard lets Terminate wake any waiter no matter which handle it armed.
            if ((Hdl == FAsyncHdl) || (Hdl == WCL_BLED112_ASYNC_ANY_HANDLE))
            {
               FAsyncResult = Res;
               FAsyncEvent.Set();
               return WCL_E_SUCCESS;
            }
            else
            {
               // On a mismatch the event is not set and the result is not changed, so the waiter
               // keeps waiting.
               return 0x00030001;
            }
         }
      }
      /// <summary>
      /// Blocks until an event handler or Terminate signals, then returns the stored result and
      /// frees the slot for the next PrepareAsync.
      /// </summary>
      private int WaitAsync()
      {
         // The wait happens outside FAsyncCs because the handlers must take that lock to signal.
         // Waiting while holding it would deadlock. There is no timeout here, so the call returns
         // only after SetAsyncResult or Terminate sets the event.
         FAsyncEvent.WaitOne();
         lock (FAsyncCs)
         {
            int Result = FAsyncResult;
            // Resetting the handle after the wait makes later events for this connection stop
            // matching.
            FAsyncHdl = WCL_BLED112_ASYNC_NO_OPERATION;
            FAsyncResult = WCL_E_SUCCESS;
            return Result;
         }
      }
      /// <summary>
      /// After the base shutdown, this passes the termination reason to any blocked WaitAsync, so a
      /// command waiting for a finishing event returns the reason instead of hanging.
      /// </summary>
      protected override void Terminate(int Reason)
      {
         base.Terminate(Reason);
         SetAsyncResult(Reason, WCL_BLED112_ASYNC_ANY_HANDLE);
      }
      /// <summary>
      /// Creates the completion event before base initialization and the result lists only after
      /// base initialization succeeds. On failure nothing is left allocated.
      /// </summary>
      protected override int Initialize()
      {
         FDiscCnt = 1;
         try
         {
            FAsyncEvent = new System.Threading.ManualResetEvent(false);
         }
         catch
         {
            FAsyncEvent = null;
         }
         // If the event cannot be created, the method returns this code without calling
         // base.Initialize.
         if (FAsyncEvent == null)
         {
            return 0x00050052;
         }
         // The lists are created only on success. The command methods call Clear on them without
         // null checks, so they require a successful Initialize.
         int Result = base.Initialize();
         if (Result == WCL_E_SUCCESS)
         {
            FAttGroups = new List<wclBled112.wclBled112AttGroup>();
            FAttInfos = new List<wclBled112.wclBled112AttInfo>();
            FAttValues = new List<wclBled112.wclBled112AttValue>();
            FBonds = new List<wclBled112.wclBled112Bond>();
            FPsKeys = new List<wclBled112.ble_msg_flash_ps_key_evt>();
            return Result;
         }
         else
         {
            // Base initialization failed, so the event just created is released and the lists stay
            // null.
            FAsyncEvent.Close();
            FAsyncEvent = null;
            return Result;
         }
      }
      /// <summary>
      /// Releases the event and empties and drops every list before base uninitialization. After
      /// this the command methods that use the lists must not be called until Initialize runs
      /// again.
      /// </summary>
      protected override int Uninitialize()
      {
         FAsyncEvent.Close();
         FAsyncEvent = null;
         FAttGroups.Clear();
         FAttGroups = null;
         FAttInfos.Clear();
         FAttInfos = null;
         FAttValues.Clear();
         FAttValues = null;
         FBonds.Clear();
         FBonds = null;
         FPsKeys.Clear();
         FPsKeys = null;
         FDiscCnt = 0;
         return base.Uninitialize();
      }
      /// <summary>
      /// Handles attribute value events for the armed connection only. Type 0 supplies the single
      /// value awaited by attclient_read_by_handle and finishes the wait at once. Types 3 and 4
      /// only append to FAttValues, which the later procedure-completed event finishes.
      /// </summary>
      protected override void AttClientAttributeValueEvent(wclBled112.ble_msg_attclient_attribute_value_evt Param)
      {
         base.AttClientAttributeValueEvent(Param);
         // SetAsyncResult takes FAsyncCs again inside this block. C# lock is reentrant for the
         // same thread, so this does not deadlock.
         lock (FAsyncCs)
         {
            if (Param.connection == FAsyncHdl)
            {
               // Stores the value in the shared FAttValue field, which attclient_read_by_handle
               // copies out after WaitAsync returns success.
               if (Param._type == 0)
               {
                  FAttValue.Handle = Param.atthandle;
                  FAttValue.Value = Param.value;
                  SetAsyncResult(WCL_E_SUCCESS, Param.connection);
               }
               else if ((Param._type == 3) || (Param._type == 4))
               {
                  // Values of types 3 and 4 are accumulated without signaling. Any other type for
                  // this connection is dropped.
                  wclBled112.wclBled112AttValue Att = new wclBled112.wclBled112AttValue();
                  Att.Handle = Param.atthandle;
                  Att.Value = Param.value;
                  FAttValues.Add(Att);
               }
            }
         }
      }
      /// <summary>
      /// Appends each discovered handle and UUID to FAttInfos while attclient_find_information
      /// waits. The list is returned once the procedure-completed event finishes the wait.
      /// </summary>
      protected override void AttClientFindInformationFoundEvent(wclBled112.ble_msg_attclient_find_information_found_evt Param)
      {
         base.AttClientFindInformationFoundEvent(Param);
         lock (FAsyncCs)
         {
            if (Param.connection == FAsyncHdl)
            {
               wclBled112.wclBled112AttInfo Att = new wclBled112.wclBled112AttInfo();
               Att.Handle = Param.chrhandle;
               Att.Uuid = Param.uuid;
               FAttInfos.Add(Att);
            }
         }
      }
      /// <summary>
      /// Appends each group range and UUID to FAttGroups for the find-by-type-value and
      /// read-by-group-type calls. Groups for other connections are ignored.
      /// </summary>
      protected override void AttClientGroupFoundEvent(wclBled112.ble_msg_attclient_group_found_evt Param)
      {
         base.AttClientGroupFoundEvent(Param);
         lock (FAsyncCs)
         {
            if (Param.connection == FAsyncHdl)
            {
               wclBled112.wclBled112AttGroup Gr = new wclBled112.wclBled112AttGroup();
               Gr.Start = Param.start;
               Gr._End = Param._end;
               Gr.Uuid = Param.uuid;
               FAttGroups.Add(Gr);
            }
         }
      }
      /// <summary>
      /// Converts the dongle's result code and finishes the wait for that connection. This is the
      /// signal that ends the multi-event procedures, after which the collected lists are copied
      /// out.
      /// </summary>
      protected override void AttClientProcedureCompletedEvent(wclBled112.ble_msg_attclient_procedure_completed_evt Param)
      {
         base.AttClientProcedureCompletedEvent(Param);
         SetAsyncResult(ConvertError(Param.result), Param.connection);
      }
      /// <summary>
      /// Stores the raw handle data of a read-multiple reply in FAttValuesSet and finishes the wait
      /// for attclient_read_multiple.
      /// </summary>
      protected override void AttClientReadMultipleResponseEvent(wclBled112.ble_msg_attclient_read_multiple_response_evt Param)
      {
         base.AttClientReadMultipleResponseEvent(Param);
         lock (FAsyncCs)
         {
            if (FAsyncHdl == Param.connection)
            {
               FAttValuesSet = Param.handles;
               SetAsyncResult(WCL_E_SUCCESS, Param.connection);
            }
         }
      }
      /// <summary>
      /// Stores the reported feature data in FFeatures and finishes a wait armed with this
      /// connection number.
      /// </summary>
      protected override void ConFeatureEvent(wclBled112.ble_msg_connection_feature_ind_evt Param)
      {
         base.ConFeatureEvent(Param);
         lock (FAsyncCs)
         {
            if (Param.connection == FAsyncHdl)
            {
               FFeatures = Param.features;
               SetAsyncResult(WCL_E_SUCCESS, Param.connection);
            }
         }
      }
      /// <summary>
      /// Records the version number, subversion and company id from the indication, then finishes a
      /// wait armed with this connection number.
      /// </summary>
      protected override void ConVersionEvent(wclBled112.ble_msg_connection_version_ind_evt Param)
      {
         base.ConVersionEvent(Param);
         lock (FAsyncCs)
         {
            if (FAsyncHdl == Param.connection)
            {
               FHciVer = Param.vers_nr;
               FHciRev = Param.sub_vers_nr;
               FManu = Param.comp_id;
               SetAsyncResult(WCL_E_SUCCESS, Param.connection);
            }
         }
      }
      /// <summary>
      /// Collects persistent-store key/value pairs into FPsKeys. Pairs are added for any armed
      /// handle, but the end marker finishes the wait only when PrepareAsync was given
      /// WCL_BLED112_ASYNC_NO_HANDLE.
      /// </summary>
      protected override void FlashPsKeyEvent(wclBled112.ble_msg_flash_ps_key_evt Param)
      {
         base.FlashPsKeyEvent(Param);
         lock (FAsyncCs)
         {
            // Key 65535 is the end marker. It completes the wait and is not added to the list.
            if (Param.key == 65535)
            {
               SetAsyncResult(WCL_E_SUCCESS, WCL_BLED112_ASYNC_NO_HANDLE);
            }
            else
            {
               wclBled112.ble_msg_flash_ps_key_evt Pair = new wclBled112.ble_msg_flash_ps_key_evt();
               Pair.key = Param.key;
               Pair.value = Param.value;
               FPsKeys.Add(Pair);
            }
         }
      }
      /// <summary>
      /// Matches the input number against the armed handle, so a caller waiting for an ADC reading
      /// must arm PrepareAsync with that input number. The value goes to FAdcValue.
      /// </summary>
      protected override void HardwareAdcResultEvent(wclBled112.ble_msg_hardware_adc_result_evt Param)
      {
         base.HardwareAdcResultEvent(Param);
         lock (FAsyncCs)
         {
            if (Param.input == FAsyncHdl)
            {
               FAdcValue = Param.value;
               SetAsyncResult(WCL_E_SUCCESS, Param.input);
            }
         }
      }
      /// <summary>
      /// A protocol error ends the whole session. Terminate also releases any blocked waiter with
      /// the converted reason.
      /// </summary>
      protected override void SysProtocolErrorEvent(wclBled112.ble_msg_system_protocol_error_evt Param)
      {
         base.SysProtocolErrorEvent(Param);
         Terminate(ConvertError(Param.reason));
      }
      /// <summary>
      /// Counts bond reports down from FBondsCount and collects each one into FBonds. When the
      /// count reaches zero, the wait armed with WCL_BLED112_ASYNC_NO_HANDLE is finished.
      /// </summary>
      protected override void SmBondStatusEvent(wclBled112.ble_msg_sm_bond_status_evt Param)
      {
         base.SmBondStatusEvent(Param);
         lock (FAsyncCs)
         {
            // With a count of zero, reports are ignored and the list stays as it is, unless
            // sm_get_bonds has armed its wait and has not yet read the count from the response.
            if ((FBondsCount > 0) || (FAsyncHdl == WCL_BLED112_ASYNC_NO_HANDLE))
            {
               wclBled112.wclBled112Bond Bond = new wclBled112.wclBled112Bond();
               Bond.Handle = Param.bond;
               Bond.KeySize = Param.keysize;
               Bond.Mitm = ByteToBool(Param.mitm);
               Bond.Keys = Param.keys;
               FBonds.Add(Bond);
               // Example: with FBondsCount set to 3, the first two reports only append, and the
               // third appends and signals, leaving three bonds in FBonds.
               if ((FBondsCount > 0) && (--FBondsCount == 0))
               {
                  SetAsyncResult(WCL_E_SUCCESS, WCL_BLED112_ASYNC_NO_HANDLE);
               }
            }
         }
      }
      /// <summary>
      /// Creates both locks and puts every field into its idle state. The event and lists stay null
      /// until Initialize, and the handle starts as WCL_BLED112_ASYNC_NO_OPERATION so the first
      /// PrepareAsync succeeds.
      /// </summary>
      public wclBled112Commands(string Port)
         : base(Port)
      {
         FAsyncCs = new Object();
         FExeCs = new Object();
         FAsyncEvent = null;
         FAsyncHdl = WCL_BLED112_ASYNC_NO_OPERATION;
         FAsyncResult = WCL_E_SUCCESS;
         FAdcValue = 0;
         FAttGroups = null;
         FAttInfos = null;
         FAttValues = null;
         FBonds = null;
         FBondsCount = 0;
         FHciVer = 0;
         FHciRev = 0;
         FManu = 0;
         FPsKeys = null;
         FDiscCnt = 0;
      }
      /// <summary>
      /// Writes an attribute on a remote device and returns only after the procedure-completed
      /// event for this connection arrives. The result is an allocation code, the Execute status,
      /// the converted reply code, or the converted completion code, whichever fails first.
      /// </summary>
      public int attclient_attribute_write(byte Connection, UInt16 Handle, wclBled112.uint8array Data)
      {
         ushort ExpectedSize = wclBled112.ble_msg_attclient_attribute_write_rsp.Size;
         // The reply buffer is allocated before the command and freed at the end on every path
         // except this early return, where nothing else was allocated yet.
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_attribute_write_cmd cmd = new wclBled112.ble_msg_attclient_attribute_write_cmd();
         cmd.connection = Connection;
         cmd.atthandle = Handle;
         cmd.data = Data;
         // The explicit conversion yields unmanaged memory holding the command, which this method
         // must release with Marshal.FreeHGlobal.
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            // FExeCs covers both the send and the wait, so no other command can rearm the async
            // slot while this one waits for its finishing event.
            lock (FExeCs)
            {
               // The slot is armed before Execute so that a finishing event arriving right after
               // the reply is not missed.
               PrepareAsync(Connection);
               Result = Execute(0x0405, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_attribute_write_rsp rsp = new wclBled112.ble_msg_attclient_attribute_write_rsp(resp);
                  // A non-success reply means the dongle did not start the procedure, so no
                  // finishing event is awaited; the next PrepareAsync arms the slot again.
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     // Blocks until the procedure-completed event for this connection, or
                     // Terminate, supplies the final result.
                     Result = WaitAsync();
                  }
               }
            }
            // The command memory is freed after the lock is released, on both success and failure.
            Marshal.FreeHGlobal(CmdData);
         }
         // Always freed here, whatever Execute or the wait returned.
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Sends the commit flag, converted to a byte, for the queued writes on this connection. Like
      /// the attribute write, it waits for the procedure-completed event before returning.
      /// </summary>
      public int attclient_execute_write(byte Connection, bool Commit)
      {
         ushort ExpectedSize = wclBled112.ble_msg_attclient_execute_write_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_execute_write_cmd cmd = new wclBled112.ble_msg_attclient_execute_write_cmd();
         cmd.connection = Connection;
         cmd.commit = BoolToByte(Commit);
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               PrepareAsync(Connection);
               Result = Execute(0x040A, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_execute_write_rsp rsp = new wclBled112.ble_msg_attclient_execute_write_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                  }
               }
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Finds attribute groups by type and value. The group-found events for this connection fill
      /// FAttGroups, and the procedure-completed event ends the wait. Groups stays null unless
      /// every stage succeeds.
      /// </summary>
      public int attclient_find_by_type_value(byte Connection, UInt16 Start, UInt16 _End, UInt16 Uuid, wclBled112.uint8array Value, out wclBled112.wclBled112AttGroup[] Groups)
      {
         Groups = null;
         ushort ExpectedSize = wclBled112.ble_msg_attclient_find_by_type_value_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_find_by_type_value_cmd cmd = new wclBled112.ble_msg_attclient_find_by_type_value_cmd();
         cmd.connection = Connection;
         cmd.start = Start;
         cmd._end = _End;
         cmd.uuid = Uuid;
         cmd.value = Value;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               // Clearing before arming makes sure no entries from an earlier search are mixed
               // into this result.
               FAttGroups.Clear();
               PrepareAsync(Connection);
               Result = Execute(0x0400, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_find_by_type_value_rsp rsp = new wclBled112.ble_msg_attclient_find_by_type_value_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                     if (Result == WCL_E_SUCCESS)
                     {
                        // The array is copied while FExeCs is still held, so a later command
                        // cannot clear the list first. Events that arrived before completion are
                        // all included.
                        Groups = FAttGroups.ToArray();
                     }
                  }
               }
               // The list is emptied again on every path, so it never holds data between commands.
               FAttGroups.Clear();
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Discovers handle/UUID pairs in the Start to _End range. FAttInfos is filled by
      /// information-found events and returned once the procedure completes. Infos stays null on
      /// any failure.
      /// </summary>
      public int attclient_find_information(byte Connection, UInt16 Start, UInt16 _End, out wclBled112.wclBled112AttInfo[] Infos)
      {
         Infos = null;
         ushort ExpectedSize = wclBled112.ble_msg_attclient_find_information_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_find_information_cmd cmd = new wclBled112.ble_msg_attclient_find_information_cmd();
         cmd.connection = Connection;
         cmd.start = Start;
         cmd._end = _End;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               FAttInfos.Clear();
               PrepareAsync(Connection);
               Result = Execute(0x0403, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_find_information_rsp rsp = new wclBled112.ble_msg_attclient_find_information_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                     if (Result == WCL_E_SUCCESS)
                     {
                        Infos = FAttInfos.ToArray();
                     }
                  }
               }
               FAttInfos.Clear();
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Sends an indication confirmation that finishes with the direct reply alone. No async slot
      /// is armed and no event is awaited.
      /// </summary>
      public int attclient_indicate_confirm(byte Connection)
      {
         ushort ExpectedSize = wclBled112.ble_msg_attclient_indicate_confirm_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_indicate_confirm_cmd cmd = new wclBled112.ble_msg_attclient_indicate_confirm_cmd();
         cmd.connection = Connection;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0407, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            // The reply buffer belongs only to this call, so it is parsed after the lock is
            // released.
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_attclient_indicate_confirm_rsp rsp = new wclBled112.ble_msg_attclient_indicate_confirm_rsp(resp);
               Result = ConvertError(rsp.result);
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Queues one write fragment at Offset and waits for the procedure-completed event for this
      /// connection. attclient_execute_write then commits or cancels the queued fragments.
      /// </summary>
      public int attclient_prepare_write(byte Connection, UInt16 Handle, UInt16 Offset, wclBled112.uint8array Data)
      {
         ushort ExpectedSize = wclBled112.ble_msg_attclient_prepare_write_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_prepare_write_cmd cmd = new wclBled112.ble_msg_attclient_prepare_write_cmd();
         cmd.connection = Connection;
         cmd.atthandle = Handle;
         cmd.offset = Offset;
         cmd.data = Data;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               PrepareAsync(Connection);
               Result = Execute(0x0409, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_prepare_write_rsp rsp = new wclBled112.ble_msg_attclient_prepare_write_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                  }
               }
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Reads groups of the given type UUID in the range. It follows the same clear, arm, execute,
      /// wait and snapshot sequence on FAttGroups as attclient_find_by_type_value.
      /// </summary>
      public int attclient_read_by_group_type(byte Connection, UInt16 Start, UInt16 _End, wclBled112.uint8array Uuid, out wclBled112.wclBled112AttGroup[] Groups)
      {
         Groups = null;
         ushort ExpectedSize = wclBled112.ble_msg_attclient_read_by_group_type_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_read_by_group_type_cmd cmd = new wclBled112.ble_msg_attclient_read_by_group_type_cmd();
         cmd.connection = Connection;
         cmd.start = Start;
         cmd._end = _End;
         cmd.uuid = Uuid;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               FAttGroups.Clear();
               PrepareAsync(Connection);
               Result = Execute(0x0401, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_read_by_group_type_rsp rsp = new wclBled112.ble_msg_attclient_read_by_group_type_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                     if (Result == WCL_E_SUCCESS)
                     {
                        Groups = FAttGroups.ToArray();
                     }
                  }
               }
               FAttGroups.Clear();
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Reads one attribute value. It completes when the type-0 attribute value event for this
      /// connection copies the handle and value into FAttValue. A procedure-completed event for the
      /// same connection can end the wait instead, carrying its converted result.
      /// </summary>
      public int attclient_read_by_handle(byte Connection, UInt16 Handle, out wclBled112.wclBled112AttValue Value)
      {
         Value = default(wclBled112.wclBled112AttValue);
         ushort ExpectedSize = wclBled112.ble_msg_attclient_read_by_handle_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_read_by_handle_cmd cmd = new wclBled112.ble_msg_attclient_read_by_handle_cmd();
         cmd.connection = Connection;
         cmd.chrhandle = Handle;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               PrepareAsync(Connection);
               Result = Execute(0x0404, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_read_by_handle_rsp rsp = new wclBled112.ble_msg_attclient_read_by_handle_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                     if (Result == WCL_E_SUCCESS)
                     {
                        // FAttValue is not cleared beforehand. It is copied out only when the wait
                        // succeeds, and Value otherwise stays at its default.
                        Value = FAttValue;
                     }
                  }
               }
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Reads all attributes of a type in the range. Type 3 or 4 value events collect entries in
      /// FAttValues until the procedure-completed event ends the wait. Values stays null on
      /// failure.
      /// </summary>
      public int attclient_read_by_type(byte Connection, UInt16 Start, UInt16 _End, wclBled112.uint8array Uuid, out wclBled112.wclBled112AttValue[] Values)
      {
         Values = null;
         ushort ExpectedSize = wclBled112.ble_msg_attclient_read_by_type_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_read_by_type_cmd cmd = new wclBled112.ble_msg_attclient_read_by_type_cmd();
         cmd.connection = Connection;
         cmd.start = Start;
         cmd._end = _End;
         cmd.uuid = Uuid;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               FAttValues.Clear();
               PrepareAsync(Connection);
               Result = Execute(0x0402, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_read_by_type_rsp rsp = new wclBled112.ble_msg_attclient_read_by_type_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                     if (Result == WCL_E_SUCCESS)
                     {
                        Values = FAttValues.ToArray();
                     }
                  }
               }
               FAttValues.Clear();
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Reads a long attribute, which can arrive as several type 3 or 4 value events. They are
      /// appended in arrival order to FAttValues and returned as one array after completion.
      /// </summary>
      public int attclient_read_long(byte Connection, UInt16 Handle, out wclBled112.wclBled112AttValue[] Values)
      {
         Values = null;
         ushort ExpectedSize = wclBled112.ble_msg_attclient_read_long_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_read_long_cmd cmd = new wclBled112.ble_msg_attclient_read_long_cmd();
         cmd.connection = Connection;
         cmd.chrhandle = Handle;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               FAttValues.Clear();
               PrepareAsync(Connection);
               Result = Execute(0x0408, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_read_long_rsp rsp = new wclBled112.ble_msg_attclient_read_long_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                     if (Result == WCL_E_SUCCESS)
                     {
                        Values = FAttValues.ToArray();
                     }
                  }
               }
               FAttValues.Clear();
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Reads several handles in one request. The reply data arrives in a single read-multiple
      /// response event, which both stores FAttValuesSet and finishes the wait.
      /// </summary>
      public int attclient_read_multiple(byte Connection, wclBled112.uint8array Handles, out wclBled112.uint8array Values)
      {
         Values = default(wclBled112.uint8array);
         ushort ExpectedSize = wclBled112.ble_msg_attclient_read_multiple_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_read_multiple_cmd cmd = new wclBled112.ble_msg_attclient_read_multiple_cmd();
         cmd.connection = Connection;
         cmd.handles = Handles;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               // Resetting the shared field before arming keeps an earlier response from being
               // returned.
               FAttValuesSet = default(wclBled112.uint8array);
               PrepareAsync(Connection);
               Result = Execute(0x040B, CmdData, cmd.Size, resp, ExpectedSize, 2000);
               if (Result == WCL_E_SUCCESS)
               {
                  wclBled112.ble_msg_attclient_read_multiple_rsp rsp = new wclBled112.ble_msg_attclient_read_multiple_rsp(resp);
                  Result = ConvertError(rsp.result);
                  if (Result == WCL_E_SUCCESS)
                  {
                     Result = WaitAsync();
                     if (Result == WCL_E_SUCCESS)
                     {
                        Values = FAttValuesSet;
                     }
                  }
               }
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Writes without waiting for any event. The converted direct reply is the whole result.
      /// </summary>
      public int attclient_write_command(byte Connection, UInt16 Handle, wclBled112.uint8array Data)
      {
         ushort ExpectedSize = wclBled112.ble_msg_attclient_write_command_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attclient_write_command_cmd cmd = new wclBled112.ble_msg_attclient_write_command_cmd();
         cmd.connection = Connection;
         cmd.atthandle = Handle;
         cmd.data = Data;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0406, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_attclient_write_command_rsp rsp = new wclBled112.ble_msg_attclient_write_command_rsp(resp);
               Result = ConvertError(rsp.result);
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Reads a value from the local attribute database at the given offset. Value is filled only
      /// when both Execute and the converted reply code succeed.
      /// </summary>
      public int attributes_read(UInt16 Handle, UInt16 Offset, out wclBled112.uint8array Value)
      {
         Value = default(wclBled112.uint8array);
         ushort ExpectedSize = wclBled112.ble_msg_attributes_read_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attributes_read_cmd cmd = new wclBled112.ble_msg_attributes_read_cmd();
         cmd.handle = Handle;
         cmd.offset = Offset;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0201, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_attributes_read_rsp rsp = new wclBled112.ble_msg_attributes_read_rsp(resp);
               Result = ConvertError(rsp.result);
               if (Result == WCL_E_SUCCESS)
               {
                  // The value comes straight from the reply, so no event handling is involved.
                  Value = rsp.value;
               }
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Reads the type of a local attribute from the direct reply. Value stays default on any
      /// failure.
      /// </summary>
      public int attributes_read_type(UInt16 Handle, out wclBled112.uint8array Value)
      {
         Value = default(wclBled112.uint8array);
         ushort ExpectedSize = wclBled112.ble_msg_attributes_read_type_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attributes_read_type_cmd cmd = new wclBled112.ble_msg_attributes_read_type_cmd();
         cmd.handle = Handle;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0202, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_attributes_read_type_rsp rsp = new wclBled112.ble_msg_attributes_read_type_rsp(resp);
               Result = ConvertError(rsp.result);
               if (Result == WCL_E_SUCCESS)
               {
                  Value = rsp.value;
               }
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Sends a local attribute value to a connection and returns the converted direct reply code.
      /// Nothing is awaited.
      /// </summary>
      public int attributes_send(byte Connection, UInt16 Handle, wclBled112.uint8array Value)
      {
         ushort ExpectedSize = wclBled112.ble_msg_attributes_send_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attributes_send_cmd cmd = new wclBled112.ble_msg_attributes_send_cmd();
         cmd.connection = Connection;
         cmd.handle = Handle;
         cmd.value = Value;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0205, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_attributes_send_rsp rsp = new wclBled112.ble_msg_attributes_send_rsp(resp);
               Result = ConvertError(rsp.result);
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Answers a pending user read with an error code and value. Only the command memory is
      /// allocated, because no reply structure is read.
      /// </summary>
      public int attributes_user_read_response(byte Connection, byte AttError, wclBled112.uint8array Value)
      {
         wclBled112.ble_msg_attributes_user_read_response_cmd cmd = new wclBled112.ble_msg_attributes_user_read_response_cmd();
         cmd.connection = Connection;
         cmd.att_error = AttError;
         cmd.value = Value;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         lock (FExeCs)
         {
            // A zero pointer and zero size are passed for the reply, so the result is Execute's
            // status alone.
            Result = Execute(0x0203, CmdData, cmd.Size, IntPtr.Zero, 0, 2000);
         }
         Marshal.FreeHGlobal(CmdData);
         return Result;
      }
      /// <summary>
      /// Answers a pending user write with an error code. Like the read response, it passes no
      /// reply buffer and returns Execute's status.
      /// </summary>
      public int attributes_user_write_response(byte Connection, byte AttError)
      {
         wclBled112.ble_msg_attributes_user_write_response_cmd cmd = new wclBled112.ble_msg_attributes_user_write_response_cmd();
         cmd.connection = Connection;
         cmd.att_error = AttError;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         lock (FExeCs)
         {
            Result = Execute(0x0204, CmdData, cmd.Size, IntPtr.Zero, 0, 2000);
         }
         Marshal.FreeHGlobal(CmdData);
         return Result;
      }
      /// <summary>
      /// Writes a value into the local attribute database. The offset here is a byte, unlike the
      /// UInt16 offset in attributes_read.
      /// </summary>
      public int attributes_write(UInt16 Handle, byte Offset, wclBled112.uint8array Value)
      {
         ushort ExpectedSize = wclBled112.ble_msg_attributes_write_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_attributes_write_cmd cmd = new wclBled112.ble_msg_attributes_write_cmd();
         cmd.handle = Handle;
         cmd.offset = Offset;
         cmd.value = Value;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0200, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_attributes_write_rsp rsp = new wclBled112.ble_msg_attributes_write_rsp(resp);
               Result = ConvertError(rsp.result);
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Gets the channel map of a connection. The map is copied from the reply whenever Execute
      /// succeeds, and the result is Execute's status, with no reply code converted.
      /// </summary>
      public int connection_channel_map_get(byte Connection, out wclBled112.uint8array Map)
      {
         Map = default(wclBled112.uint8array);
         ushort ExpectedSize = wclBled112.ble_msg_connection_channel_map_get_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_connection_channel_map_get_cmd cmd = new wclBled112.ble_msg_connection_channel_map_get_cmd();
         cmd.connection = Connection;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0304, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_connection_channel_map_get_rsp rsp = new wclBled112.ble_msg_connection_channel_map_get_rsp(resp);
               // Map stays at its default unless Execute succeeded.
               Map = rsp.map;
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
      /// <summary>
      /// Sets the channel map of a connection. It returns the converted reply code when Execute
      /// succeeds, otherwise Execute's status.
      /// </summary>
      public int connection_channel_map_set(byte Connection, wclBled112.uint8array Map)
      {
         ushort ExpectedSize = wclBled112.ble_msg_connection_channel_map_set_rsp.Size;
         IntPtr resp = AllocateResponse(ExpectedSize);
         if (resp == IntPtr.Zero)
         {
            return WCL_E_OUTOFMEMORY;
         }
         int Result;
         wclBled112.ble_msg_connection_channel_map_set_cmd cmd = new wclBled112.ble_msg_connection_channel_map_set_cmd();
         cmd.connection = Connection;
         cmd.map = Map;
         IntPtr CmdData = (IntPtr)cmd;
         if (CmdData == IntPtr.Zero)
         {
            Result = WCL_E_OUTOFMEMORY;
         }
         else
         {
            lock (FExeCs)
            {
               Result = Execute(0x0305, CmdData, cmd.Size, resp, ExpectedSize, 2000);
            }
            if (Result == WCL_E_SUCCESS)
            {
               wclBled112.ble_msg_connection_channel_map_set_rsp rsp = new wclBled112.ble_msg_connection_channel_map_set_rsp(resp);
               Result = ConvertError(rsp.result);
            }
            Marshal.FreeHGlobal(CmdData);
         }
         Marshal.FreeHGlobal(resp);
         return Result;
      }
   }
    }
}
