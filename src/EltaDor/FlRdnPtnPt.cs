/*
 * A measured point of a radial pattern holds its own fix quality, geographic and projected
 * coordinates, and a distance and angle. The constructor gives these the same unset markers that
 * FlRdnPtn uses.
 */
using System;

namespace EltaDor
{
    /// <summary>
    /// Measured point of a radial survey pattern
    /// </summary>
    public class FlRdnPtnPt
    {
        public DateTime? PointSurveyingDt { get; set; }

        public int PointNmeaGgaFixQuality { get; set; }

        public double PointLongitude { get; set; }

        public double PointLatitude { get; set; }

        public double PointAltitude { get; set; }

        public double PointProjX { get; set; }

        public double PointProjY { get; set; }

        public double PointProjZ { get; set; }

        public double Distance { get; set; }

        public double RelativeAngle { get; set; }

        public string Notes { get; set; }

        public FlRdnPtnPt()
        {
            // The point is stamped with the local time at which the object is created.
            PointSurveyingDt = DateTime.Now;
            PointNmeaGgaFixQuality = -1;
            PointLongitude = double.MinValue;
            PointLatitude = double.MinValue;
            PointAltitude = double.MinValue;
            PointProjX = double.MinValue;
            PointProjY = double.MinValue;
            PointProjZ = double.MinValue;
            // Distance and angle start at zero rather than at a sentinel, and Notes starts empty
            // rather than null.
            Distance = 0d;
            RelativeAngle = 0d;
            Notes = string.Empty;
        }
    }
}
