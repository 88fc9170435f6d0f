/*
 * Stores a transmit RSSI for all beacon advertisements, checked once in the constructor.
 */
namespace soldeTix {
  public abstract class soldeTixLeTxRssiAdvertisement : soldeTixLeAdvertisement {
    private sbyte FTxRssi;

    public soldeTixLeTxRssiAdvertisement(sbyte TxRssi) : base() {

      // Bounds are inclusive: -100 and 20 pass, -101 or 21 throws.
      if (TxRssi < -100 || TxRssi > 20) {
        throw new wclCommon.wclEInvalidArgument("The TX RSSI value must be in range betwee -100 and +20");
      }

      FTxRssi = TxRssi;
    }

    public sbyte TxRssi {
      get { return FTxRssi; }
    }
  }
}
