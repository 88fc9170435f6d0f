/*
 * Provides empty observable collections of grid rows.
 */
using System.Collections.ObjectModel;

namespace EltaDor
{
    /// <summary>
    /// Item source for the virtual grid
    /// </summary>
    public class RadVirtualGridItems
    {
        /// <summary>
        /// Each call returns a new empty collection, so callers never share rows through this
        /// method.
        /// </summary>
        public static ObservableCollection<VrtlGrdItm> Init()
        {
            return new ObservableCollection<VrtlGrdItm>();
        }

        public RadVirtualGridItems()
        {
        }
    }
}
