/*
 * Carries one position fix: times, GGA fix quality, geographic and projected coordinates, speed
 * and direction readings, values measured from the previous fix, and coordinates relative to the
 * farm record. Every number starts at a marker (double.MinValue, or -1 for fix quality) and both
 * times start at null, so unset fields can be told apart from real zeros.
 */
using System;

namespace EltaDor
{
    internal class FlPos
    {
        public DateTime? LocalSysDateTime { get; set; }
        public DateTime? NmeaZdaDateTime { get; set; }

        public int NmeaGgaFixQuality { get; set; }
        public bool IsRtkFixed { get; set; }

        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }

        public double ProjectedX { get; set; }
        public double ProjectedY { get; set; }
        public double ProjectedZ { get; set; }

        /// <summary>
        /// kilometers per hour
        /// </summary>
        public double ActualSpeedOverGround { get; set; }
        public double ActualCourseOverGround { get; set; }
        public double ActualHeading { get; set; }
        public double ActualRtkCoG { get; set; }
        public double ActualImuYaw { get; set; }

        public double RhumbLineBearingFromLastPos { get; set; }
        public double DistanceFromLastPos2D { get; set; }
        public double AngleFromLastPos2D { get; set; }

        public double FarmRecRelX { get; set; }
        public double FarmRecRelY { get; set; }
        public double FarmRecRelZ { get; set; }

        public FlPos()
        {
            LocalSysDateTime = null;
            NmeaZdaDateTime = null;

            // -1 lies outside the NMEA GGA fix-quality range, which starts at 0; IsRtkFixed is
            // kept separately and is not derived from this value here.
            NmeaGgaFixQuality = -1;
            IsRtkFixed = false;

            // Test for double.MinValue before doing arithmetic: a sum or difference with it yields
            // a huge or infinite number instead of a usable coordinate.
            Longitude = double.MinValue;
            Latitude = double.MinValue;
            Altitude = double.MinValue;

            ProjectedX = double.MinValue;
            ProjectedY = double.MinValue;
            ProjectedZ = double.MinValue;

            ActualSpeedOverGround = double.MinValue;
            ActualCourseOverGround = double.MinValue;
            ActualHeading = double.MinValue;
            ActualRtkCoG = double.MinValue;
            ActualImuYaw = double.MinValue;

            RhumbLineBearingFromLastPos = double.MinValue;
            DistanceFromLastPos2D = double.MinValue;
            AngleFromLastPos2D = double.MinValue;

            FarmRecRelX = double.MinValue;
            FarmRecRelY = double.MinValue;
            FarmRecRelZ = double.MinValue;
        }
    }
}
