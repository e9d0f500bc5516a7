using System.Runtime.InteropServices;

namespace MelroBex
{
    /// <summary>
    /// The add-on's version, passed by value to AddonBase_Create.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BTVersion
    {
        public int iMajor;
        public int iMinor;
        public int iBuild;
    }
}
