/*
 * Stand-in for DotSpatial.Projections, which no package registry reachable here serves. It holds
 * only the names EltaDor calls: ProjectionInfo and the two predefined systems
 * KnownCoordinateSystems.Geographic.World.WGS1984 and KnownCoordinateSystems.Projected.World.Mercatorworld.
 * It projects nothing.
 */
namespace DotSpatial.Projections
{
    /// <summary>
    /// A coordinate system definition; the stand-in carries no parameters.
    /// </summary>
    public class ProjectionInfo
    {
    }

    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static readonly ProjectionInfo WGS1984 = new ProjectionInfo();
            }
        }

        public static class Projected
        {
            public static class World
            {
                public static readonly ProjectionInfo Mercatorworld = new ProjectionInfo();
            }
        }
    }
}
