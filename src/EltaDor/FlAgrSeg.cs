/*
 * Describes one track segment between two positions, Pos0 and Pos1, with heading values at both
 * ends, tool-centre coordinates, vertex lists in projected, geographic and relative form, GeoAPI
 * hull geometries, an area and a 3D polyline for display. The constructor creates every list and
 * object except RawMultiPoint, RawConvexHull and HullPolygon, which stay null.
 */
using System;
using System.Collections.Generic;

using NetTopologySuite.Geometries;
using DotSpatial.Projections;

using MathNet.Spatial.Euclidean;
using System.Data.SqlTypes;

using Ab3d.Visuals;
using System.Windows.Media.Media3D;

namespace EltaDor
{
    internal class FlAgrSeg
    {
        public int Index { get; set; }
        public FlPos Pos0 { get; set; }
        public FlPos Pos1 { get; set; }

        public double Hdt0 { get; set; }
        public double Hdt1 { get; set; }

        public double FarmRecReToolCentr0X { get; set; }
        public double FarmRecReToolCentr0Y { get; set; }
        public double FarmRecReToolCentr1X { get; set; }
        public double FarmRecReToolCentr1Y { get; set; }

        public List<double[]> VerticesProjXyzList { get; set; }
        public Geometry RawMultiPoint { get; set; }
        public Geometry RawConvexHull { get; set; }
        public Polygon HullPolygon { get; set; }

        public List<double[]> VerticesLonLatAltList { get; set; }
        public List<double[]> VerticesActRelXyzList { get; set; }

        public FlGeom SegGeom { get; set; }

        public double Area { get; set; }

        public PolyLineVisual3D PlnVsl3d { get; set; }
        public Point3DCollection PlnVsl3dPts { get; set; }

        public FlAgrSeg()
        {
            // -1 marks a segment that has not been numbered yet; FlAgrArea keys SegDict by this
            // value, so assign it before adding the segment.
            Index = -1;

            Pos0 = new FlPos();
            Pos1 = new FlPos();

            Hdt0 = 0;
            Hdt1 = 0;

            FarmRecReToolCentr0X = 0;
            FarmRecReToolCentr0Y = 0;
            FarmRecReToolCentr1X = 0;
            FarmRecReToolCentr1Y = 0;

            VerticesProjXyzList = new List<double[]>();
            VerticesLonLatAltList = new List<double[]>();
            VerticesActRelXyzList = new List<double[]>();

            SegGeom = new FlGeom();
            SegGeom.IsPolygon = true;

            Area = 0;

            PlnVsl3d = new PolyLineVisual3D();
            PlnVsl3dPts = new Point3DCollection();
            // The link between PlnVsl3d.Positions and PlnVsl3dPts is made only here, so add points
            // through PlnVsl3dPts instead of assigning a new collection to that property, which
            // would leave the visual on the old one.
            PlnVsl3d.Positions = PlnVsl3dPts;

        }
    }
}
