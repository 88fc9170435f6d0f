using System;
using System.Threading;

using wclCommon;

namespace wclCommunication
{
  /// Base class for wrapped connection objects.
  /// It initializes all common wrapped objects properties
  public abstract class wclCustomConnection
  {
    private readonly Object FCS;
    private readonly wclMessageReceiver FReceiver;

    //The thread Id created the wrapped object 
    private readonly int FThreadId;

    protected virtual void MessageReceived(wclMessage Message)
      {
      }

    protected void Enter()
      {
      System.Threading.Monitor.Enter(FCS);
      }

    protected void Leave()
      {
      System.Threading.Monitor.Exit(FCS);
      }

    public wclCustomConnection()
      {
      FCS = new Object();
      FReceiver = new wclMessageReceiver();
      FReceiver.OnMessage += MessageReceived;
      FThreadId = Thread.CurrentThread.ManagedThreadId;
      }

    public wclMessageReceiver Receiver
      {
      get { return FReceiver; }
      }

    public int ThreadId
      {
      get { return FThreadId; }
      }

  }// wclCustomConnection
}// namespace wclCommunication
