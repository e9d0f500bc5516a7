using System.Runtime.InteropServices;

namespace MelroBex.Handlers
{
    /// <summary>
    /// The progress window that ProgressWindowHandler_HandleCommand is asked to act on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProgressWindowInfo
    {
    }
}
