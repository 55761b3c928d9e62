/*
 * Opaque 24-byte (0x18) native type that managed code reaches only through pointers, such as the
 * one held by CCLRDeviceAutoConnectEvent.
 */
using Microsoft.VisualC;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18), MiscellaneousBits(0x40), DebugInfoInPDB]
internal struct CNativeDeviceAutoConnectEvent
{
    private long reserved;

    /// <summary>
    /// The nested type is also 24 bytes and opaque.
    /// </summary>
    [NativeCppClass, MiscellaneousBits(0x40), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=0x18)]
    internal struct CNativeGCRegisterEventAgency
    {
        private long reserved;
    }
}
