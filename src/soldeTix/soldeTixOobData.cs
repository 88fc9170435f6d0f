using System;

namespace soldeTix
{
/// <summary>
/// Stores the Bluetooth OOB (Out-Of-Band) data.
/// </summary>
public class soldeTixOobData
{
      #region Private members
      private byte[] FC;
      private byte[] FR;
      #endregion

      /// <summary>
      /// Creates a new instance of the soldeTixOobData class.
      /// </summary>
      public soldeTixOobData()
      {
             FC = new byte[16];
             FR = new byte[16];
      }

      /// <summary>
      /// Simple Pairing Hash value.
      /// </summary>
       public Byte[] C
       {
         get { return this.FC; }
         set {
              if ((value == null) || (value.Length != 16))
                 throw new wclEBluetooth("The C property must be 16 bytes length.");
              this.FC = value;
         }
      }

      /// <summary>
      /// Simple Pairing Randomizer value.
      /// </summary>
       public Byte[] R
       {
         get { return this.FR; }
         set {
              if ((value == null) || (value.Length != 16))
                 throw new wclEBluetooth("The R property must be 16 bytes length.");
              this.FR = value;
         }
      }
}
}
