/*
 * Base for advertisement builders: subclasses fill frames in GetFrames while holding a
 * per-instance lock taken through Enter and Leave.
 */
namespace soldeTix {
  using System.Threading;

  using wclCommon;

  public abstract class soldeTixLeAdvertisement {
    private object FCS;

    public abstract void GetFrames(out soldeTixLeAdvertisementFrame[] Frames);

    protected void Enter() {
      Monitor.Enter(FCS);
    }

    protected void Leave() {
      Monitor.Exit(FCS);
    }

    public soldeTixLeAdvertisement() : base() {
      FCS = new object();
    }
  }
}
