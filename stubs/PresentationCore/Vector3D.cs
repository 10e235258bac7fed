// Stand-in for Vector3D of WPF's PresentationCore, which Mono lacks: only the (x, y, z)
// constructor and the X, Y, Z that Form1 calls.
namespace System.Windows.Media.Media3D
{
    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}
