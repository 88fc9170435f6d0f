/*
 * A radial survey pattern holds a centre, a radius end point and a list of measured points. Each
 * position carries an NMEA GGA fix quality, geographic coordinates and projected X/Y/Z
 * coordinates. The constructor fills every position with a value that cannot come from a real
 * reading.
 */
using System;
using System.Collections.Generic;

namespace EltaDor
{
    /// <summary>
    /// Radial survey pattern with a centre, a radius end point and the measured points
    /// </summary>
    public class FlRdnPtn
    {
        public DateTime? StartingDt { get; set; }

        public int CenterNmeaGgaFixQuality { get; set; }

        public double CenterLongitude { get; set; }

        public double CenterLatitude { get; set; }

        public double CenterAltitude { get; set; }

        public double CenterProjX { get; set; }

        public double CenterProjY { get; set; }

        public double CenterProjZ { get; set; }

        public int RadiusEndPointNmeaGgaFixQuality { get; set; }

        public double RadiusEndPointLongitude { get; set; }

        public double RadiusEndPointLatitude { get; set; }

        public double RadiusEndPointAltitude { get; set; }

        public double RadiusEndPointProjX { get; set; }

        public double RadiusEndPointProjY { get; set; }

        public double RadiusEndPointProjZ { get; set; }

        public double RadiusLength { get; set; }

        public double RadiusBearing { get; set; }

        /// <summary>
        /// Points starts as an empty list rather than null, so callers can add to it directly.
        /// </summary>
        public List<FlRdnPtnPt> Points { get; set; }

        public FlRdnPtn()
        {
            // The start time is taken from the local clock when the object is created, not from a
            // GNSS time.
            StartingDt = DateTime.Now;
            // A fix quality of -1 lies outside the range that GGA sentences report, so it marks a
            // position that has not been set.
            CenterNmeaGgaFixQuality = -1;
            // double.MinValue marks each coordinate as unset; any real latitude, longitude or
            // projected value is greater.
            CenterLongitude = double.MinValue;
            CenterLatitude = double.MinValue;
            CenterAltitude = double.MinValue;
            CenterProjX = double.MinValue;
            CenterProjY = double.MinValue;
            CenterProjZ = double.MinValue;
            RadiusEndPointNmeaGgaFixQuality = -1;
            RadiusEndPointLongitude = double.MinValue;
            RadiusEndPointLatitude = double.MinValue;
            RadiusEndPointAltitude = double.MinValue;
            RadiusEndPointProjX = double.MinValue;
            RadiusEndPointProjY = double.MinValue;
            RadiusEndPointProjZ = double.MinValue;
            // Length and bearing start at zero instead of a sentinel, so an unset radius cannot be
            // told apart from a measured zero.
            RadiusLength = 0d;
            RadiusBearing = 0d;
            Points = new List<FlRdnPtnPt>();
        }
    }
}
