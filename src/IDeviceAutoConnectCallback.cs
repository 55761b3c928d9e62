using Microsoft.VisualC;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// Opaque 8-byte native type with a single reserved field.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8), MiscellaneousBits(0x40), DebugInfoInPDB]
internal struct IDeviceAutoConnectCallback
{
    private long reserved;
}
