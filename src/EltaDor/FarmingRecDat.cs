/*
 * Hands out a new, empty observable collection of GrdVwItm rows on each call, for binding.
 */
using System.Collections.ObjectModel;

namespace EltaDor
{
    public class FarmingRecDat
    {
        public static ObservableCollection<GrdVwItm> NwFrmRcsRdGrdVwDt()
        {
            ObservableCollection<GrdVwItm> returnOC = new ObservableCollection<GrdVwItm>();
            return returnOC;
        }
    }
}
