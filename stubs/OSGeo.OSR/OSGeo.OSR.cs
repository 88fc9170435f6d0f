/*
 * Stand-in for GDAL's OSGeo.OSR, which no package registry reachable here serves. EltaDor only
 * names the type SpatialReference (as property types in FlGeom); nothing here calls into GDAL.
 */
namespace OSGeo.OSR
{
    public class SpatialReference
    {
    }
}
