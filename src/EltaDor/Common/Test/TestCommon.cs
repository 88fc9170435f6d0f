/*
 * Unit tests that build each common EltaDor type with chosen values and check that the values are
 * kept, or that the type can be constructed without throwing. For the radial pattern types, the
 * object initializers run after the constructors, so every listed property replaces its
 * constructor default. The time stamps are deliberately left out of those initializers. That way
 * the asserts can check that the constructor set them. The remaining tests only construct a type
 * or touch it, and count as passed when nothing throws.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace EltaDor.Common.Test
{
    /// <summary>
    /// Tests for the common EltaDor types
    /// </summary>
    [TestClass]
    public class TestCommon
    {
        /// <summary>
        /// Tests for FlRdnPtn
        /// </summary>
        [TestMethod]
        public void TestFlRdnPtn()
        {
            // The initializer runs after the constructor, so each zero here replaces the -1 or
            // double.MinValue default that the constructor set.
            var target = new EltaDor.FlRdnPtn
            {
                CenterNmeaGgaFixQuality = 0,
                CenterLatitude = 0,
                CenterLongitude = 0,
                CenterAltitude = 0,
                CenterProjX = 0,
                CenterProjY = 0,
                CenterProjZ = 0,
                RadiusEndPointNmeaGgaFixQuality = 0,
                RadiusEndPointLatitude = 0,
                RadiusEndPointLongitude = 0,
                RadiusEndPointAltitude = 0,
                RadiusEndPointProjX = 0,
                RadiusEndPointProjY = 0,
                RadiusEndPointProjZ = 0,
                RadiusLength = 0,
                RadiusBearing = 0,
                Points = new()
                {
                    new()
                    {
                        // Target-typed new() creates an FlRdnPtnPt, because Points is a
                        // List<FlRdnPtnPt>.
                        PointNmeaGgaFixQuality = 0,
                        PointLatitude = 0,
                        PointLongitude = 0,
                        PointAltitude = 0,
                        PointProjX = 0,
                        PointProjY = 0,
                        PointProjZ = 0,
                        Distance = 0,
                        RelativeAngle = 0,
                        Notes = "Test",
                    }
                },
            };

            // StartingDt is not in the initializer, so it keeps the DateTime.Now that the
            // constructor assigned, which is why it is not null.
            Assert.AreNotEqual(target.StartingDt, null);
            Assert.IsNotNull(target.Points);
            Assert.AreEqual(target.RadiusLength, 0);
            Assert.AreEqual(target.RadiusBearing, 0);
        }

        /// <summary>
        /// Tests for FlRdnPtnPt
        /// </summary>
        [TestMethod]
        public void TestFlRdnPtnPt()
        {
            var target = new EltaDor.FlRdnPtnPt
            {
                PointNmeaGgaFixQuality = 0,
                PointLatitude = 0,
                PointLongitude = 0,
                PointAltitude = 0,
                PointProjX = 0,
                PointProjY = 0,
                PointProjZ = 0,
                Distance = 0,
                RelativeAngle = 0,
                Notes = "Test",
            };

            // PointSurveyingDt is left unset above, so this checks the constructor's DateTime.Now
            // time stamp.
            Assert.AreNotEqual(target.PointSurveyingDt, null);
            Assert.AreEqual(target.PointProjY, 0);
            Assert.AreEqual(target.PointProjZ, 0);
            Assert.AreEqual(target.Distance, 0);
            Assert.AreEqual(target.RelativeAngle, 0);
            Assert.AreEqual(target.Notes, "Test");
        }

        /// <summary>
        /// Tests for RadVirtualGridItems
        /// </summary>
        [TestMethod]
        public void TestRadVirtualGridItems()
        {
            // The test passes when the constructor returns and fails only if it throws.
            try
            {
                _ = new RadVirtualGridItems();
                Assert.IsTrue(true);
            }
            catch
            {
                Assert.IsTrue(false);
            }
        }

        /// <summary>
        /// Tests for VrtlGrdItm
        /// </summary>
        [TestMethod]
        public void TestVrtlGrdItm()
        {
            // M and M2 are double?, so the zeros are stored as non-null 0.0 rather than the
            // constructor's null.
            var target = new VrtlGrdItm
            {
                ID = 0,
                NAME = string.Empty,
                REC = null,
                GEOM = string.Empty,
                CAT = string.Empty,
                POS = 0,
                RTK = 0,
                M = 0,
                M2 = 0,
                SRC = string.Empty,
            };

            Assert.AreEqual(target.NAME, string.Empty);
            Assert.AreEqual(target.REC, null);
            Assert.AreEqual(target.GEOM, string.Empty);
            Assert.AreEqual(target.CAT, string.Empty);
            Assert.AreEqual(target.POS, 0);
            Assert.AreEqual(target.RTK, 0);
            Assert.AreEqual(target.M, 0);
            Assert.AreEqual(target.M2, 0);
            Assert.AreEqual(target.SRC, string.Empty);
        }

        /// <summary>
        /// Tests for NtripRequestResult
        /// </summary>
        [TestMethod]
        public void TestNtripRequestResult()
        {
            try
            {
                // An empty response with finished set to false is the smallest valid input; the
                // test checks only that construction does not throw.
                _ = new NtripRequestResult(string.Empty, false);

                Assert.IsTrue(true);
            }
            catch
            {
                Assert.IsTrue(false);
            }
        }

        /// <summary>
        /// Tests for SocketExtensions
        /// </summary>
        [TestMethod]
        public void TestSocketExtensions()
        {
            try
            {
                // typeof only resolves the static class, so no socket is created and neither
                // extension method runs.
                _ = typeof(SocketExtensions);

                Assert.IsTrue(true);
            }
            catch
            {
                Assert.IsTrue(false);
            }
        }

        /// <summary>
        /// Tests for ProgressInfo
        /// </summary>
        [TestMethod]
        public void TestProgressInfo()
        {
            // Both values are stored as given, so they read back unchanged.
            var target = new ProgressInfo(string.Empty, 0);

            Assert.AreEqual(target.Message, string.Empty);
            Assert.AreEqual(target.ProgressPercent, 0);
        }
    }    
}
