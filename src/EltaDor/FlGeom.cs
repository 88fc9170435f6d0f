/*
 * Holds one spatial feature (a point, line or polygon) as both a geographic [lon, lat, alt] list
 * and a projected [x, y, z] list, along with names, times, fix qualities and bounds. Callers fill
 * the lists, pass every point to CheckMinMaxXyz and then set IsMinMaxXY, after which
 * XyzList2PolygonArea gives a planar area and XyzList2PathLength a 3D length from XyzList.
 * Separately, LonLatAltList2SqlGeom builds a SqlGeography from LonLatAltList and stores its
 * ellipsoidal length and area. Because the projected and geographic figures come from different
 * lists, they can disagree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;


using NetTopologySuite.Geometries;

using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.SqlServer.Types;

using DotSpatial.Projections;

using OSGeo.OSR;

namespace EltaDor
{
    // EltaDorGeometry
    internal class FlGeom
    {
        private readonly CultureInfo enCultureInfo = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// The Id will be set according to
        /// the index a spatial item will be
        /// assigned to while building the
        /// output format, e.g. kml.
        /// </summary>
        public uint Id { get; set; }

        public bool IsPoint { get; set; }
        public bool IsLineString { get; set; }
        public bool IsPolygon { get; set; }
        public bool IsFarmField { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string LocationSource { get; set; }

        public DateTime? RecDateTime { get; set; }
        public DateTime? RecStartDateTime { get; set; }
        public DateTime? RecFinishDateTime { get; set; }

        public Dictionary<string, string> ExtendedData { get; set; }

        /// <summary>
        /// Each entry is [longitude, latitude, altitude]; LonLatAltList2SqlGeom reads index 0 as
        /// longitude and index 1 as latitude, and ignores altitude.
        /// </summary>
        public List<double[]> LonLatAltList { get; set; }
        public List<List<double[]>> PolygonHolesLonLatAltLists { get; set; }
        public bool IsLonLatAltListProjEpsg4326 { get; set; }
        public int LonLatAltListProjEpsgCode { get; set; }
        public SpatialReference LonLatAltListOsrRef { get; set; }
        public ProjectionInfo LonLatAltListProjectionInfo { get; set; }
        public bool IsLonLatAltListProjectionInfoDefined { get; set; }

        /// <summary>
        /// Each entry is [x, y, z]; XyzList2PathLength reads all three indices, so every array
        /// needs at least three elements.
        /// </summary>
        public List<double[]> XyzList { get; set; }
        public List<List<double[]>> PolygonHolesXyzLists { get; set; }

        public SpatialReference XyzListOsrRef { get; set; }
        public ProjectionInfo XyzListProjectionInfo { get; set; }
        public bool IsXyzListProjectionInfoDefined { get; set; }

        public List<DateTime> DateTimeList { get; set; }

        /// <summary>
        /// counted as long as RTK fixed and isn't reset by gaps
        /// or RTK float or standard DGNSS positions
        /// </summary>
        public int RtkFixedPosCount { get; set; }
        public List<int> NmeaGgaFixQualityList { get; set; }

        /// <summary>
        /// CheckMinMaxXyz does not set this; callers must set it once the bounds are filled,
        /// because XyzList2PolygonArea returns 0 while it is false.
        /// </summary>
        public bool IsMinMaxXY { get; set; }
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }

        public bool IsMinMaxZ { get; set; }
        public double MinZ { get; set; }
        public double MaxZ { get; set; }

        public SqlGeography SqlGeom { get; set; }
        public double SqlGeomLength { get; set; }
        public double SqlGeomArea { get; set; }

        public double AvgLon { get; set; }
        public double AvgLat { get; set; }
        public double AvgAlt { get; set; }
        public double PolygonArea { get; set; }
        public double PathLength { get; set; }

        public FlGeom()
        {
            Id = 0;

            IsPoint = false;
            IsLineString = false;
            IsPolygon = false;
            IsFarmField = false;

            Name = string.Empty;
            Description = string.Empty;
            Category = string.Empty;
            LocationSource = string.Empty;

            RecDateTime = null;
            RecStartDateTime = null;
            RecFinishDateTime = null;

            ExtendedData = new Dictionary<string, string>();

            LonLatAltList = new List<double[]>();
            PolygonHolesLonLatAltLists = new List<List<double[]>>();
            // The geographic lists default to EPSG 4326 (WGS 84), which matches the SRID that
            // LonLatAltList2SqlGeom always uses.
            IsLonLatAltListProjEpsg4326 = true;
            LonLatAltListProjEpsgCode = 4326;
            LonLatAltListProjectionInfo = KnownCoordinateSystems.Geographic.World.WGS1984;
            IsLonLatAltListProjectionInfoDefined = false;

            XyzList = new List<double[]>();
            PolygonHolesXyzLists = new List<List<double[]>>();
            // This defaults to DotSpatial's world Mercator while IsXyzListProjectionInfoDefined
            // stays false; the flag, not the object, shows whether a projection was assigned.
            XyzListProjectionInfo = KnownCoordinateSystems.Projected.World.Mercatorworld;
            IsXyzListProjectionInfoDefined = false;

            DateTimeList = new List<DateTime>();
            RtkFixedPosCount = 0;
            NmeaGgaFixQualityList = new List<int>();

            IsMinMaxXY = false;
            MinX = double.MaxValue;
            MaxX = double.MinValue;
            MinY = double.MaxValue;
            MaxY = double.MinValue;

            IsMinMaxZ = false;
            MinZ = double.MaxValue;
            MaxZ = double.MinValue;

            SqlGeom = new SqlGeography();
            SqlGeomLength = 0;
            SqlGeomArea = 0;
            AvgLon = 0;
            AvgLat = 0;
            AvgAlt = 0;
            PolygonArea = 0;
            PathLength = 0;
        }

        /// <summary>
        /// Widens the bounding box by one point, one axis at a time; the inverted start values mean
        /// the first call sets both min and max. For example, after (10, 20, 5) and then (4, 25,
        /// 5), MinX = 4, MaxX = 10, MinY = 20, MaxY = 25 and MinZ = MaxZ = 5. A NaN never compares
        /// true, so it leaves the bounds unchanged.
        /// </summary>
        public void CheckMinMaxXyz(double x, double y, double z)
        {
            if (x < MinX) { MinX = x; }
            if (x > MaxX) { MaxX = x; }
            if (y < MinY) { MinY = y; }
            if (y > MaxY) { MaxY = y; }
            if (z < MinZ) { MinZ = z; }
            if (z > MaxZ) { MaxZ = z; }
        }

        /// <summary>
        /// Builds SqlGeom from LonLatAltList with SRID 4326 (WGS 84, so lengths are in metres and
        /// areas in square metres) and returns true once a geometry is made. Each type flag is
        /// tested on its own, and with no flag set the result is false. An empty list, which fails
        /// at LonLatAltList[0], or any builder error is caught and also yields false.
        /// </summary>
        public bool LonLatAltList2SqlGeom()
        {
            bool lonLatAltList2SqlGeom = false;
            try
            {
                SqlGeographyBuilder sqlGeogBuilder = new SqlGeographyBuilder();
                string sqlGeomWKT = string.Empty;
                int ctsEpsg = 4326;
                double[] lla = new double[3];
                double lon, lat;

                if (IsPoint)
                {
                    sqlGeogBuilder.SetSrid(ctsEpsg);
                    sqlGeogBuilder.BeginGeography(Microsoft.SqlServer.Types.OpenGisGeographyType.Point);
                    double[] act = LonLatAltList[0];
                    lon = act[0];
                    lat = act[1];
                    // The builder takes latitude first, while the list stores longitude first,
                    // hence the swap.
                    sqlGeogBuilder.BeginFigure(lat, lon);
                    sqlGeogBuilder.EndFigure();
                    sqlGeogBuilder.EndGeography();
                    SqlGeom = sqlGeogBuilder.ConstructedGeography;
                    lonLatAltList2SqlGeom = true;
                }

                if (IsLineString)
                {
                    sqlGeogBuilder.SetSrid(ctsEpsg);
                    sqlGeogBuilder.BeginGeography(Microsoft.SqlServer.Types.OpenGisGeographyType.LineString);

                    double[] act = LonLatAltList[0];
                    lon = act[0];
                    lat = act[1];
                    sqlGeogBuilder.BeginFigure(lat, lon);
                    // The first point opens the figure and each later point adds a line to it.
                    for (int i = 1; i < LonLatAltList.Count; i++)
                    {
                        act = LonLatAltList[i];
                        lon = act[0];
                        lat = act[1];
                        sqlGeogBuilder.AddLine(lat, lon);
                    }
                    sqlGeogBuilder.EndFigure();
                    sqlGeogBuilder.EndGeography();
                    SqlGeom = sqlGeogBuilder.ConstructedGeography;
                    // The length is measured on the ellipsoid and leaves out altitude, unlike
                    // XyzList2PathLength.
                    var len = SqlGeom.STLength();
                    SqlGeomLength = len.Value;
                    lonLatAltList2SqlGeom = true;
                }

                if (IsPolygon)
                {
                    sqlGeogBuilder.SetSrid(ctsEpsg);
                    sqlGeogBuilder.BeginGeography(Microsoft.SqlServer.Types.OpenGisGeographyType.Polygon);

                    double[] act = LonLatAltList[0];
                    lon = act[0];
                    lat = act[1];
                    // Points are passed exactly as stored, so a polygon ring must already end on
                    // its starting point, with the first point repeated at the end of the list.
                    sqlGeogBuilder.BeginFigure(lat, lon);
                    for (int i = 1; i < LonLatAltList.Count; i++)
                    {
                        act = LonLatAltList[i];
                        lon = act[0];
                        lat = act[1];
                        sqlGeogBuilder.AddLine(lat, lon);
                    }
                    sqlGeogBuilder.EndFigure();
                    sqlGeogBuilder.EndGeography();
                    // SqlGeography uses a ring's direction to decide which side is inside, so a
                    // ring drawn the wrong way describes nearly the whole globe. Its envelope
                    // angle then exceeds 90 degrees, and ReorientObject flips it back to the small
                    // field area.
                    if (sqlGeogBuilder.ConstructedGeography.EnvelopeAngle() > 90) { SqlGeom = sqlGeogBuilder.ConstructedGeography.ReorientObject(); }
                    else { SqlGeom = sqlGeogBuilder.ConstructedGeography; }
                    var len = SqlGeom.STLength();
                    SqlGeomLength = len.Value;
                    var are = SqlGeom.STArea();
                    SqlGeomArea = are.Value;
                    lonLatAltList2SqlGeom = true;
                }
            }
            catch (Exception)
            {
                lonLatAltList2SqlGeom = false;
            }
            return lonLatAltList2SqlGeom;
        }

        /// <summary>
        /// Computes the polygon area from projected coordinates.
        /// </summary>
        public double XyzList2PolygonArea()
        {
            double xyz2polgonArea = 0;
            try
            {
                List<double> relXList = new List<double>();
                List<double> relYList = new List<double>();
                int pointsCount = XyzList.Count;

                // Needs IsMinMaxXY and at least three points; otherwise the result stays 0 and
                // PolygonArea is left unchanged.
                if (IsMinMaxXY && pointsCount > 2)
                {
                    foreach (double[] xyz in XyzList)
                    {
                        // Shifting by MinX and MinY keeps the numbers small. Projected coordinates
                        // such as a northing of 5400000 make the shoelace products large enough to
                        // lose precision.
                        double relXDoub = xyz[0] - MinX;
                        double relYDoub = xyz[1] - MinY;
                        relXList.Add(relXDoub);
                        relYList.Add(relYDoub);
                    }
                    xyz2polgonArea = GetArea(relXList, relYList, pointsCount);
                    // The sign depends on ring direction, so only the magnitude is kept; the unit
                    // square (0,0), (1,0), (1,1), (0,1) gives -1 from GetArea and 1 here.
                    if (xyz2polgonArea < 0) { xyz2polgonArea *= -1; }
                    PolygonArea = xyz2polgonArea;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return xyz2polgonArea;
        }

        /// <summary>
        /// This is the shoelace formula. j trails i and starts at the last index, so the edge from
        /// the last point back to the first is included; if the list already repeats its first
        /// point at the end, that closing edge adds zero.
        /// </summary>
        private double GetArea(List<double> xList, List<double> yList, int points)
        {
            double polygArea = 0;
            int j = points - 1;

            for (int i = 0; i < points; i++)
            {
                // For the unit square, i = 2 with j = 1 gives (1 + 1) * (0 - 1) = -2 and the other
                // three terms are 0, so the sum -2 halves to -1.
                polygArea += ((xList[j] + xList[i]) * (yList[j] - yList[i]));
                j = i;
            }
            return (polygArea * 0.5);
        }

        /// <summary>
        /// Sums the straight 3D distances between consecutive XyzList points, including height, and
        /// stores the total in PathLength; fewer than two points give 0. For example, (0,0,0),
        /// (3,4,0), (3,4,12) gives 5 + 12 = 17.
        /// </summary>
        public double XyzList2PathLength()
        {
            double xyz2pathLength = 0;
            try
            {
                double xOne = 0;
                double yOne = 0;
                double zOne = 0;

                double xTwo = 0;
                double yTwo = 0;
                double zTwo = 0;

                double xDiff = 0;
                double yDiff = 0;
                double zDiff = 0;

                double power = 2;
                bool isNotFirst = false;

                foreach (double[] xyz in XyzList)
                {
                    if (isNotFirst) 
                    {
                        xOne = xTwo;
                        yOne = yTwo;
                        zOne = zTwo;
                    }

                    xTwo = xyz[0];
                    yTwo = xyz[1];
                    zTwo = xyz[2];
                    
                    if (isNotFirst) 
                    {
                        xDiff = Math.Pow((xTwo - xOne), power);
                        yDiff = Math.Pow((yTwo - yOne), power);
                        zDiff = Math.Pow((zTwo - zOne), power);
                        
                        xyz2pathLength += Math.Sqrt(xDiff + yDiff + zDiff);
                    }
                    else { isNotFirst = true; }
                }
                PathLength = xyz2pathLength;
            }
            catch (Exception)
            {
                throw;
            }
            return xyz2pathLength;
        }
    }
}
