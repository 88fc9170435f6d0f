/*
 * Tests through the model classes' own jobs: FlGeom bounds, planar area and 3D path length, the
 * point geography, the cascaded union of segment polygons in FlAgrArea, and the sample grid rows.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NetTopologySuite.Geometries;

namespace EltaDor.Common.Test
{
    [TestClass]
    public class TestModels
    {
        [TestMethod]
        public void CheckMinMaxXyzWidensBoundsAndIgnoresNaN()
        {
            // The two points widen the bounds to X 4..10, Y 20..25 and Z 5..5, and the NaN call
            // must then leave every bound as it was.
            var geom = new FlGeom();
            geom.CheckMinMaxXyz(10, 20, 5);
            geom.CheckMinMaxXyz(4, 25, 5);
            geom.CheckMinMaxXyz(double.NaN, double.NaN, double.NaN);

            Assert.AreEqual(4, geom.MinX);
            Assert.AreEqual(10, geom.MaxX);
            Assert.AreEqual(20, geom.MinY);
            Assert.AreEqual(25, geom.MaxY);
            Assert.AreEqual(5, geom.MinZ);
            Assert.AreEqual(5, geom.MaxZ);
        }

        [TestMethod]
        public void XyzList2PolygonAreaOfProjectedRectangle()
        {
            var geom = new FlGeom();
            // Clockwise ring at UTM-sized coordinates: the shoelace sign is dropped.
            foreach (var p in new[] { new[] { 500000.0, 5400000, 0 }, new[] { 500000.0, 5400020, 0 }, new[] { 500010.0, 5400020, 0 }, new[] { 500010.0, 5400000, 0 } })
            {
                geom.XyzList.Add(p);
                geom.CheckMinMaxXyz(p[0], p[1], p[2]);
            }

            // XyzList2PolygonArea must give 0 while IsMinMaxXY is false, even though the bounds
            // are already filled.
            Assert.AreEqual(0, geom.XyzList2PolygonArea(), "bounds not marked yet");
            geom.IsMinMaxXY = true;
            // The rectangle is 10 m by 20 m, so its area is 200, and the result must also be kept
            // in PolygonArea.
            Assert.AreEqual(200, geom.XyzList2PolygonArea(), 1e-9);
            Assert.AreEqual(200, geom.PolygonArea, 1e-9);
        }

        [TestMethod]
        public void XyzList2PathLengthSumsSpatialSegments()
        {
            var geom = new FlGeom();
            geom.XyzList.Add(new[] { 0.0, 0, 0 });
            geom.XyzList.Add(new[] { 3.0, 4, 0 });
            geom.XyzList.Add(new[] { 3.0, 4, 12 });

            // The legs are 5 (the 3-4-5 triangle in the XY plane) and 12 (straight up in Z), which
            // sum to 17, so Z must count in the length.
            Assert.AreEqual(17, geom.XyzList2PathLength(), 1e-9);
            Assert.AreEqual(17, geom.PathLength, 1e-9);
        }

        [TestMethod]
        public void LonLatAltList2SqlGeomBuildsPoint()
        {
            var geom = new FlGeom { IsPoint = true };
            geom.LonLatAltList.Add(new[] { 12.724, 51.235, 158.9 });

            // The list order is lon, lat, alt: the test expects the first element as Long and the
            // second as Lat, with SRID 4326.
            Assert.IsTrue(geom.LonLatAltList2SqlGeom());
            Assert.AreEqual(51.235, geom.SqlGeom.Lat.Value, 1e-9);
            Assert.AreEqual(12.724, geom.SqlGeom.Long.Value, 1e-9);
            Assert.AreEqual(4326, geom.SqlGeom.STSrid.Value);
        }

        [TestMethod]
        public void LonLatAltList2SqlGeomFailsOnEmptyList()
        {
            var geom = new FlGeom { IsPoint = true };

            // With no point in the list, the conversion must report failure instead of building a
            // geometry.
            Assert.IsFalse(geom.LonLatAltList2SqlGeom());
        }

        [TestMethod]
        public void SegPolysCascadedPolygonUnionOfOverlappingSquares()
        {
            var factory = new GeometryFactory();
            // Each ring repeats its first coordinate at the end, which closes the 2 by 2 square.
            Polygon Square(double x, double y) => factory.CreatePolygon(new[] { new Coordinate(x, y), new Coordinate(x + 2, y), new Coordinate(x + 2, y + 2), new Coordinate(x, y + 2), new Coordinate(x, y) });
            var area = new FlAgrArea();
            area.SegPolys.Add(Square(0, 0));
            area.SegPolys.Add(Square(1, 1));

            Assert.IsTrue(area.SegPolysCascadedPolygonUnion());
            // The squares overlap in a 1 by 1 cell, so the union covers 4 + 4 - 1 = 7 and comes
            // out as a single polygon.
            Assert.AreEqual(7, area.AreaUnited, 1e-9);
            Assert.IsInstanceOfType(area.UnitedPoly, typeof(Polygon));
        }

        [TestMethod]
        public void GridViewDataGivesThreeSampleRows()
        {
            var rows = GridViewData.GenerateDataMainRadGridView();

            CollectionAssert.AreEqual(new[] { "Last Location", "New Location", "Any Location" }, rows.Select(r => r.Name).ToList());
            Assert.IsTrue(rows.All(r => r.Geometry == "Point" && r.Features == "Single Location"));
            // Each call must build a new collection and not hand back a shared one.
            Assert.AreNotSame(rows, GridViewData.GenerateDataMainRadGridView());
        }
    }
}
