// Stand-in for small Unity enums that no other stand-in file owns: PrimitiveType (GameObject.CreatePrimitive).
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }
}
