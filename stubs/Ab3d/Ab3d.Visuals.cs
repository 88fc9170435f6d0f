/*
 * Stand-in for Ab3d.PowerToys (Ab3d.Visuals), a WPF 3D renderer that no package registry reachable
 * here serves. PolyLineVisual3D is a plain class here, not a Visual3D: it only keeps the points
 * FlAgrSeg hands it in Positions and draws nothing.
 */
using System.Windows.Media.Media3D;

namespace Ab3d.Visuals
{
    public class PolyLineVisual3D
    {
        public Point3DCollection Positions { get; set; }
    }
}
