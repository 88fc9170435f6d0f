/*
 * Collects the worked area of one farm record. Each FlAgrSeg is stored in SegDict under its Index,
 * and ActualMaxIndex follows the last one added. Per-segment polygons gather in SegPolys and their
 * joined shape goes in UnitedPoly, with the raw and joined areas kept apart in AreaRaw and
 * AreaUnited. The RecFile properties hold the settings tied to the record file, while the PosCount
 * and Contains members tally position quality and heading sources. The StartPosProj offsets and
 * the FarmRecRel bounds describe the local frame that the record's coordinates are moved into.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NetTopologySuite.Geometries;
using Microsoft.SqlServer.Types;

using OSGeo.OSR;

using DotSpatial.Projections;

using Point3D = System.Windows.Media.Media3D.Point3D;
using Point3DCollection = System.Windows.Media.Media3D.Point3DCollection;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Rect3D = System.Windows.Media.Media3D.Rect3D;
using Quaternion = System.Windows.Media.Media3D.Quaternion;

namespace EltaDor
{
    /// <summary>
    /// Holds state only: apart from the constructor defaults, every value is filled in by its
    /// users, and nothing here keeps SegDict, ActualMaxIndex, the counters or the bounds in step
    /// with each other.
    /// </summary>
    internal class FlAgrArea
    {
        /// <summary>
        /// Dictionary containing FlAgrSeg as values with their .Index int as keys.
        /// </summary>
        public Dictionary<int, FlAgrSeg> SegDict { get; set; }
        /// <summary>
        /// Index of last FlAgrSeg added to SegDict
        /// </summary>
        public int ActualMaxIndex { get; set; }

        /// <summary>
        /// The constructor marks this as a polygon, so FlGeom.LonLatAltList2SqlGeom takes its
        /// polygon branch for it and fills SqlGeomLength and SqlGeomArea.
        /// </summary>
        public FlGeom ActGeom { get; set; }

        public string DirectionDataSource { get; set; }

        /// <summary>
        /// Sum of segments area before aggregation.
        /// </summary>
        public double AreaRaw { get; set; }
        /// <summary>
        /// Area of aggregate segments in Z-axis.
        /// </summary>
        public double AreaUnited { get; set; }

        /// <summary>
        /// Translation X coordinate offset.
        /// </summary>
        public double StartPosProjX { get; set; }
        /// <summary>
        /// Translation Y coordinate offset.
        /// </summary>
        public double StartPosProjY { get; set; }
        /// <summary>
        /// Translation Z coordinate offset.
        /// </summary>
        public double StartPosProjZ { get; set; }
        /// <summary>
        /// The farm record total extent, X or Y axis.
        /// </summary>
        public double MaxExt { get; set; }

        /// <summary>
        /// These bounds start inverted (min at double.MaxValue, max at double.MinValue), so the
        /// first value compared with &lt; and &gt; replaces both; while max is still below min, no
        /// point has been seen.
        /// </summary>
        public double FarmRecRelMinX { get; set; }
        public double FarmRecRelMaxX { get; set; }
        public double FarmRecRelMinY { get; set; }
        public double FarmRecRelMaxY { get; set; }
        public double FarmRecRelMinZ { get; set; }
        public double FarmRecRelMaxZ { get; set; }

        public List<Geometry> SegPolys { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null until a union result is stored;
        /// check for null before use.
        /// </summary>
        public Geometry UnitedPoly { get; set; }
        public List<Vertex> FarmRecRelVertices { get; set; }

        public string RecFileName { get; set; }
        public int EltaDorVersion { get; set; }
        public bool KmlFileExisting { get; set; }
        public DateTime RecFileLocalSysDateTime { get; set; }
        public DateTime RecFileInputGnssActualNmeaZdaDateTime { get; set; }
        public string RecFileGeodeticProjection { get; set; }
        public bool RecFileAutoUtmProjDef { get; set; }
        public ProjectionInfo RecFileAutoUtmProjSys { get; set; }
        public int RecFileGeodeticProjectionEpsgCode { get; set; }
        public string RecFileGeographicCoordinateSystem { get; set; }
        public string RecFileLocationProvider { get; set; }
        public string RecFileBluetoothDeviceAddress { get; set; }
        public double RecFileMapObjectsGenericVehicleLength { get; set; }
        public double RecFileMapObjectsGenericVehicleWidth { get; set; }
        public double RecFileMapObjectsGenericVehicleHeight { get; set; }
        public double RecFileMapObjectsVehicleCenterGnssAntennaOffsetX { get; set; }
        public double RecFileMapObjectsVehicleCenterGnssAntennaOffsetY { get; set; }
        public double RecFileMapObjectsVehicleGroundGnssAntennaOffsetZ { get; set; }
        public double RecFileAgriculturalLaneWidth { get; set; }
        public double RecFileAgriculturalTireWidth { get; set; }
        public double RecFileAgriculturalToolWidth { get; set; }
        public double RecFileAgriculturalToolDistance { get; set; }
        public double RecFileAgriculturalToolOffset { get; set; }
        public bool RecFileAgriculturalToolMountingGnssAntenna { get; set; }
        public double RecFileAgriculturalToolMountedGnssAntennaOffsetX { get; set; }
        public double RecFileAgriculturalToolMountedGnssAntennaOffsetY { get; set; }
        public double RecFileAgriculturalToolMountedGnssAntennaOffsetZ { get; set; }
        public double RecFileGnssAntennaAgriToolCenterFinalOffsetX { get; set; }
        public double RecFileGnssAntennaAgriToolCenterFinalOffsetY { get; set; }
        public double RecFileGnssAntennaAgriToolCenterFinalOffsetZ { get; set; }
        /// <summary>
        /// These start at 0, whereas StartPosProjX, StartPosProjY and StartPosProjZ start at
        /// double.MinValue, so only the latter can tell "never set" apart from an origin at zero.
        /// </summary>
        public double RecFileFarmRecMaxExt { get; set; }
        public double RecFileFarmRecStartPosProjX { get; set; }
        public double RecFileFarmRecStartPosProjY { get; set; }
        public double RecFileFarmRecStartPosProjZ { get; set; }

        /// <summary>
        /// Counts all available positions.
        /// </summary>
        public int PosCountAll { get; set; }
        /// <summary>
        /// Counts all positions with an RTK fixed sol.
        /// </summary>
        public int PosCountRtkFixed { get; set; }
        /// <summary>
        /// Counts all positions with an RTK float sol.
        /// </summary>
        public int PosCountRtkFloat { get; set; }
        /// <summary>
        /// Counts all positions with an standard DGNSS sol.
        /// </summary>
        public int PosCountDgnss { get; set; }

        /// <summary>
        /// Counts valid course over ground values from NMEA messages.
        /// </summary>
        public int PosCountWithNmeaCogValue { get; set; }
        /// <summary>
        /// Counts valid true heading degree true values from NMEA messages.
        /// </summary>
        public int PosCountWithNmeaHdtValue { get; set; }
        /// <summary>
        /// Counts valid course over ground values.
        /// </summary>
        public int PosCountWithRtkCogValue { get; set; }
        /// <summary>
        /// Counts valid IMU yaw data.
        /// </summary>
        public int PosCountWithImuYawValue { get; set; }

        /// <summary>
        /// Total East-West track distance.
        /// </summary>
        public double PosDeltaX { get; set; }
        /// <summary>
        /// Total North-South track distance.
        /// </summary>
        public double PosDeltaY { get; set; }
        /// <summary>
        /// Raw length of track line.
        /// </summary>
        public double RawLength2D { get; set; }

        /// <summary>
        /// The flags default to false and are separate from the PosCountWith counters; nothing here
        /// sets one from the other, so a counter above zero does not by itself make its flag true.
        /// </summary>
        public bool ContainsNmeaCoG { get; set; }
        public bool ContainsNmeaHdt { get; set; }
        public bool ContainsRtkCoG { get; set; }
        public bool ContainsImuYaw { get; set; }

        /// <summary>
        /// Every reference property except UnitedPoly gets a non-null value here, so callers can
        /// add to SegDict, SegPolys and FarmRecRelVertices straight away.
        /// </summary>
        public FlAgrArea()
        {
            SegDict = new Dictionary<int, FlAgrSeg>();
            ActualMaxIndex = 0;

            ActGeom = new FlGeom();
            ActGeom.IsPolygon = true;

            DirectionDataSource = string.Empty;

            AreaRaw = 0;
            AreaUnited = 0;

            // double.MinValue marks an offset as unset; subtracting it from a real coordinate such
            // as 500000 gives about 1.8e308, so test for it before translating.
            StartPosProjX = double.MinValue;
            StartPosProjY = double.MinValue;
            StartPosProjZ = double.MinValue;
            MaxExt = 0;

            FarmRecRelMinX = double.MaxValue;
            FarmRecRelMaxX = double.MinValue;
            FarmRecRelMinY = double.MaxValue;
            FarmRecRelMaxY = double.MinValue;
            FarmRecRelMinZ = double.MaxValue;
            FarmRecRelMaxZ = double.MinValue;

            SegPolys = new List<Geometry>();
            FarmRecRelVertices = new List<Vertex>();

            RecFileName = string.Empty;
            EltaDorVersion = 0;

            KmlFileExisting = false;

            // Both record times start as the construction time rather than an empty marker, so an
            // unfilled record cannot be recognised by its dates alone.
            RecFileLocalSysDateTime = DateTime.Now;
            RecFileInputGnssActualNmeaZdaDateTime = DateTime.Now;

            RecFileGeodeticProjection = string.Empty;
            RecFileAutoUtmProjDef = false;
            // This defaults to DotSpatial's world Mercator definition while RecFileAutoUtmProjDef
            // stays false; read the flag before relying on this projection.
            RecFileAutoUtmProjSys = KnownCoordinateSystems.Projected.World.Mercatorworld;

            RecFileGeodeticProjectionEpsgCode = 0;
            RecFileGeographicCoordinateSystem = string.Empty;

            RecFileLocationProvider = string.Empty;
            RecFileBluetoothDeviceAddress = string.Empty;
            RecFileMapObjectsGenericVehicleLength = 0;
            RecFileMapObjectsGenericVehicleWidth = 0;
            RecFileMapObjectsGenericVehicleHeight = 0;
            RecFileMapObjectsVehicleCenterGnssAntennaOffsetX = 0;
            RecFileMapObjectsVehicleCenterGnssAntennaOffsetY = 0;
            RecFileMapObjectsVehicleGroundGnssAntennaOffsetZ = 0;

            RecFileAgriculturalLaneWidth = 0;
            RecFileAgriculturalTireWidth = 0;
            RecFileAgriculturalToolWidth = 0;
            RecFileAgriculturalToolDistance = 0;
            RecFileAgriculturalToolOffset = 0;
            RecFileAgriculturalToolMountingGnssAntenna = false;
            RecFileAgriculturalToolMountedGnssAntennaOffsetX = 0;
            RecFileAgriculturalToolMountedGnssAntennaOffsetY = 0;
            RecFileAgriculturalToolMountedGnssAntennaOffsetZ = 0;
            RecFileGnssAntennaAgriToolCenterFinalOffsetX = 0;
            RecFileGnssAntennaAgriToolCenterFinalOffsetY = 0;
            RecFileGnssAntennaAgriToolCenterFinalOffsetZ = 0;
            RecFileFarmRecMaxExt = 0;
            RecFileFarmRecStartPosProjX = 0;
            RecFileFarmRecStartPosProjY = 0;
            RecFileFarmRecStartPosProjZ = 0;

            PosCountAll = 0;
            PosCountRtkFixed = 0;
            PosCountRtkFloat = 0;
            PosCountDgnss = 0;

            PosCountWithNmeaCogValue = 0;
            PosCountWithNmeaHdtValue = 0;
            PosCountWithRtkCogValue = 0;
            PosCountWithImuYawValue = 0;

            PosDeltaX = 0;
            PosDeltaY = 0;
            RawLength2D = 0;

            ContainsNmeaCoG = false;
            ContainsNmeaHdt = false;
            ContainsRtkCoG = false;
            ContainsImuYaw = false;
        }

        public bool SegPolysCascadedPolygonUnion()
        {
            try
            {
                UnitedPoly = NetTopologySuite.Operation.Union.CascadedPolygonUnion.Union(SegPolys);
                AreaUnited = UnitedPoly.Area;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
