/*
 * Opaque 80-byte layout for a native type, seen from managed code only as one reserved field.
 */
using Microsoft.VisualC;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=80), MiscellaneousBits(0x40), DebugInfoInPDB]
internal struct CDeviceAutoConnectEvent
{
    private long reserved;
}
