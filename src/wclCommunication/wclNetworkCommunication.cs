/*
 * Defines the connection-category messages that connection objects post to their own receiver from
 * background threads and handle in MessageReceived. Data messages carry received bytes, connect
 * and disconnect messages carry an error or reason code, and accept messages carry an event handle
 * plus a shared result holder so the posting thread can block until the handler answers.
 */
using System;

namespace wclCommunication
{
  using wclCommon;

  /// The prefix is WCL_MSG_ID_CONNECTION for Id constants
  internal abstract class wclConnectionMessage : wclConnectionCategoryMessage
  {
    // Connection messages
    public const byte WCL_MSG_ID_CONNECTION_BASE = 0x00; 
    /// <summary>
    /// MessageReceived matches these Ids together with the category and then casts to the matching
    /// class below, so each Id must stay paired with its class.
    /// </summary>
    public const byte WCL_MSG_ID_CONNECTION_DATA = 0x01; 
    public const byte WCL_MSG_ID_CONNECTION_CLIENT_CONNECT = 0x02;
    public const byte WCL_MSG_ID_CONNECTION_CLIENT_DISCONNECT = 0x03;
    public const byte WCL_MSG_ID_CONNECTION_CLIENT_ACCEPT = 0x04;

    public wclConnectionMessage(byte Id)
      : base(Id)
      {
      }

  }// wclConnectionMessage


  internal class wclConnectionDataMessage : wclConnectionMessage
  {
    private readonly byte[] FData;

    public wclConnectionDataMessage(byte[] Data)
      : base(WCL_MSG_ID_CONNECTION_DATA)
      {
      // Null or empty data throws, so NotifyDataReceived must never be called with an empty array.
      if (Data == null) 
        throw new wclEInvalidArgument("The Data parameter can not be nil.");

      if (Data.Length == 0) 
        throw new wclEInvalidArgument("The Size parameter can not be 0.");
      
      FData = Data;
      }


    public byte[] Data
      {
      get { return FData; }
      }

  }// wclConnectionDataMessage


  /// Is received when a client is connected to a server
  internal class wclClientConnectMessage : wclConnectionMessage
  {
    private readonly int FError;

    /// <summary>
    /// WCL_E_OPERATION_SUCCEEDED marks the client connected; any other code makes it disconnect
    /// with that code.
    /// </summary>
    public wclClientConnectMessage(int Error)
      : base(WCL_MSG_ID_CONNECTION_CLIENT_CONNECT)
      {
      FError = Error;
      }


    public int Error
      {
      get { return FError; }
      }

  }// wclClientConnectMessage


  /// Is received when a client has disconnected from a server
  internal class wclClientDisconnectMessage : wclConnectionMessage
  {
    private readonly int FReason;

    public wclClientDisconnectMessage(int Reason)
      : base(WCL_MSG_ID_CONNECTION_CLIENT_DISCONNECT)
      {
      FReason = Reason;
      }


    public int Reason
      {
      get { return FReason; }
      }

  }// wclClientDisconnectMessage



  internal class wclClientConnectionAcceptMessage : wclConnectionMessage
  {
    /// <summary>
    /// A reference holder lets CreateNewClientConnection read Result after its wait returns.
    /// </summary>
    public class ResultWrapper
      {
      public int Result;
      }

    private IntPtr FEvent;
    private Object FParams;
    private ResultWrapper FRes;

    /// <summary>
    /// The message owns the event handle once constructed, so Free closes it.
    /// </summary>
    protected override void Free()
      {
      wclWinAPI.CloseHandle(FEvent);
      FEvent = IntPtr.Zero;
      FParams = null;
      FRes = null;
      }

    public wclClientConnectionAcceptMessage(IntPtr Event, ResultWrapper Res, Object Params)
      : base(WCL_MSG_ID_CONNECTION_CLIENT_ACCEPT)
      {
      if (Event == IntPtr.Zero) 
        throw new wclEInvalidArgument("Event object must be specified.");

      if (Res == null)
        {
        // The handle is closed here before throwing, because ownership passed on entry; the caller
        // must not close it again.
        wclWinAPI.CloseHandle(Event);
        throw new wclEInvalidArgument("A pointer to a result must be valid.");
        }

      FRes = Res;
      FEvent = Event;
      FParams = Params;
      }


    public void SetRes(int Res)
      {
      // Result is written before the event is signaled, so the woken waiter reads the final value.
      FRes.Result = Res;
      wclWinAPI.SetEvent(FEvent);
      }

    public Object Params
      {
      get { return FParams; }
      }
  }// wclClientConnectionAcceptMessage



}// namespace wclCommunication
