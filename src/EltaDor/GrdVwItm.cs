/*
 * Defines one table row of integer counters, distances, two flags and a timestamp, with counters
 * named after the same position-quality and heading sources that FlAgrArea tallies. The
 * constructor sets every member to zero, false or empty, so a fresh row shows no data.
 */
using System;


namespace EltaDor
{
    public class GrdVwItm
    {
        public int ID { get; set; }
        public string Y { get; set; }
        public string M { get; set; }
        public DateTime REC { get; set; }
        public double W { get; set; }
        public int POS { get; set; }
        public int RTK { get; set; }
        public int FLOAT { get; set; }
        public int DGNSS { get; set; }
        public int CoG { get; set; }
        public int HDT { get; set; }
        public int IMU { get; set; }
        public double dX { get; set; }
        public double dY { get; set; }
        public double L2D { get; set; }
        public bool KML { get; set; }
        public bool aUTM { get; set; }
        public int V { get; set; }

        public GrdVwItm()
        {
            ID = 0;
            Y = string.Empty;
            M = string.Empty;
            // REC takes the local time at construction, so each new row carries its creation time
            // until it is assigned.
            REC = DateTime.Now;
            W = 0;
            POS = 0;
            RTK = 0;
            FLOAT = 0;
            DGNSS = 0;
            CoG = 0;
            HDT = 0;
            IMU = 0;
            dX = 0;
            dY = 0;
            L2D = 0;
            KML = false;
            aUTM = false;
            V = 0;
        }
    }
}
