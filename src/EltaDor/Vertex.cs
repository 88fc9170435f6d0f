/*
 * A vertex of the farm record's relative frame, as FlAgrArea.FarmRecRelVertices lists them. Its
 * users only create the list, so the type carries nothing yet.
 */
namespace EltaDor
{
    internal class Vertex
    {
    }
}
