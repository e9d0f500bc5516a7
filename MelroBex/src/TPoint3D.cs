using System.Runtime.InteropServices;

namespace MelroBex
{
    /// <summary>
    /// A point in 3D, filled by ProjectSettings_GetCoordinateSystemOffset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TPoint3D
    {
        public double iX;
        public double iY;
        public double iZ;
    }
}
