/*
 * Produces sample rows for a Telerik RadGridView. GenerateDataMainRadGridView builds three fixed
 * GridViewItem rows, each with text for Name, Geometry, Purpose and Features, and returns them in
 * an ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;

namespace EltaDor
{
    public class GridViewData
    {
        /// <summary>
        /// Telerik GridViewData.
        /// </summary>
        /// <returns>Collection of GridViewItem rows</returns>
        public static ObservableCollection<GridViewItem> GenerateDataMainRadGridView()
        {
            // A new collection and new rows are made on each call, so grids bound to separate
            // calls share nothing; ObservableCollection raises change notices for later adds and
            // removes.
            ObservableCollection<GridViewItem> itemsOC = new ObservableCollection<GridViewItem>();

            GridViewItem gridViewItem_1 = new GridViewItem();
            gridViewItem_1.Name = "Last Location";
            gridViewItem_1.Geometry = "Point";
            gridViewItem_1.Purpose = "Remembering";
            gridViewItem_1.Features = "Single Location";
            itemsOC.Add(gridViewItem_1);

            GridViewItem gridViewItem_2 = new GridViewItem();
            gridViewItem_2.Name = "New Location";
            gridViewItem_2.Geometry = "Point";
            gridViewItem_2.Purpose = "Who knows";
            gridViewItem_2.Features = "Single Location";
            itemsOC.Add(gridViewItem_2);

            GridViewItem gridViewItem_3 = new GridViewItem();
            gridViewItem_3.Name = "Any Location";
            gridViewItem_3.Geometry = "Point";
            gridViewItem_3.Purpose = "Who cares";
            gridViewItem_3.Features = "Single Location";
            itemsOC.Add(gridViewItem_3);

            return itemsOC;
        }
    }

    /// <summary>
    /// A plain row type with no constructor, so any property left unassigned stays null.
    /// </summary>
    public class GridViewItem
    {
        public string Name { get; set; }
        public string Geometry { get; set; }
        public string Purpose { get; set; }
        public string Features { get; set; }
    }
}
