/*
 * A grid row of a recorded feature, whose constructor sets its strings to empty and its optional
 * values to null.
 */
using System;

namespace EltaDor
{
    /// <summary>
    /// Row of the virtual grid
    /// </summary>
    public class VrtlGrdItm
    {
        public uint ID { get; set; }

        public string NAME { get; set; }

        /// <summary>
        /// REC is nullable and starts as null, so a row can exist without a time.
        /// </summary>
        public DateTime? REC { get; set; }

        public string GEOM { get; set; }

        public string CAT { get; set; }

        public int POS { get; set; }

        public int RTK { get; set; }

        /// <summary>
        /// M and M2 start as null rather than zero, so a missing value stays distinct from a
        /// measured 0.
        /// </summary>
        public double? M { get; set; }

        public double? M2 { get; set; }

        public string SRC { get; set; }

        public VrtlGrdItm()
        {
            ID = 0u;
            NAME = string.Empty;
            REC = null;
            GEOM = string.Empty;
            CAT = string.Empty;
            POS = 0;
            RTK = 0;
            M = null;
            M2 = null;
            SRC = string.Empty;
        }
    }
}
