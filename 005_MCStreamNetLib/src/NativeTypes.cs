/*
 * Declares opaque value types that give native objects a fixed size on the managed side without
 * exposing their fields. Each struct sets its byte count through StructLayout Size and holds one
 * private long or int, which sets its alignment. Code reaches the contents only through pointers
 * passed to NativeMethods. The sizes matter where managed code allocates: CMCLayout's 248 and
 * CMCSAStreamFile's 960 are the byte counts that the wrapper constructors request and free.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The NativeBlob types differ only in size and field width; a long field gives them 8-byte
/// alignment.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlob36
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 37)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlob37
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlob38
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlob40
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 42)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlob42
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 43)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlob43
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlob47
{
    private long m_data;
}

/// <summary>
/// These hold an int, so they align on 4 bytes, where the long-based blobs align on 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeBlob28A
{
    private int m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeBlob20
{
    private int m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeBlob28B
{
    private int m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct NativeBlob12
{
    private int m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
[NativeCppClass]
internal struct AnalyzerData
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 248)]
[NativeCppClass]
public struct CMCLayout
{
    private long m_data;

    /// <summary>
    /// The nested types are opaque as well; the wrappers use them only as CConfiguration* and
    /// CAvailTypes*. CLSCompliant(false) marks them as outside the Common Language Specification.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 88)]
    [CLSCompliant(false)]
    [NativeCppClass]
    [UnsafeValueType]
    public struct CAmplifier
    {
        private long m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [CLSCompliant(false)]
    [NativeCppClass]
    public struct CAvailAmpl
    {
        private long m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct CAvailHard
    {
        private long m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [CLSCompliant(false)]
    [NativeCppClass]
    public struct CAvailMeas
    {
        private long m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct CAvailTypes
    {
        private long m_data;
    }

    /// <summary>
    /// Spans 1368 bytes but holds an int, so it aligns on 4 while the nested types around it align
    /// on 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1368)]
    [NativeCppClass]
    [UnsafeValueType]
    [CLSCompliant(false)]
    public struct CChannelLayout
    {
        private int m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct CConfiguration
    {
        private long m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 112)]
    [NativeCppClass]
    [CLSCompliant(false)]
    [UnsafeValueType]
    public struct CHardware
    {
        private long m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [CLSCompliant(false)]
    [NativeCppClass]
    public struct CLayoutSelection
    {
        private int m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 88)]
    [NativeCppClass]
    [UnsafeValueType]
    [CLSCompliant(false)]
    public struct CMea
    {
        private long m_data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 88)]
    [UnsafeValueType]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct CType
    {
        private long m_data;
    }
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
public struct CMCSAChannel
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
[NativeCppClass]
[UnsafeValueType]
public struct CMCSAChunk
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 120)]
[NativeCppClass]
[UnsafeValueType]
public struct CMCSAEvent
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 192)]
[UnsafeValueType]
[NativeCppClass]
public struct CMCSAEvtSpike
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 136)]
[NativeCppClass]
[UnsafeValueType]
public struct CMCSAEvtTrigger
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 112)]
[UnsafeValueType]
[NativeCppClass]
public struct CMCSAInfoSpike
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 120)]
[NativeCppClass]
[UnsafeValueType]
public struct CMCSAStream
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 960)]
[NativeCppClass]
[UnsafeValueType]
internal struct CMCSAStreamFile
{
    private long m_data;
}

/// <summary>
/// Only native code reads these 48 bytes. The managed side reaches the fields only through the
/// NativeMethods accessors.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
[UnsafeValueType]
public struct CMCSATimeStamp
{
    private long m_data;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct CMGenericParameterEventDataIterator
{
    private long m_data;
}

/// <summary>
/// Native layout source; values match MeaSourceTypeNet.
/// </summary>
internal enum MeaSourceType
{
    /// <summary>
    /// InitLayoutIfNeeded casts MeaSourceTypeNet to this enum by number, so each value here must
    /// stay equal to the public value of the same name.
    /// </summary>
    FINALMEA = 0,
    PLAYINPUT = 1,
    PRESETS = 2
}
