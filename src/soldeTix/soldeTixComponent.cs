using System;
using System.Threading;

namespace soldeTix
{
  // Base class of the Bluetooth components (beacon watcher, advertiser,
  // RFCOMM and GATT clients and servers, Wii Remote client).
  // A component guards its state with a critical section: use the Enter and
  // Leave methods to protect calling multiple methods.
  public abstract class soldeTixComponent
  {
    private readonly Object FCS;

    // Creates the component and its critical section.
    public soldeTixComponent()
    {
      FCS = new Object();
    }

    // Enters the component's critical section.
    public void Enter()
    {
      Monitor.Enter(FCS);
    }

    // Leaves the component's critical section.
    public void Leave()
    {
      Monitor.Exit(FCS);
    }
  }
}
