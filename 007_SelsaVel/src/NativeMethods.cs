using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Declarations of the native SON64 entry points (ceds64int). Every call except open, create, the file count
/// and the mask calls takes the file id returned by S64Open or S64Create as p0; the per-channel calls take the
/// channel number as p1.
/// </summary>
internal class NativeMethods
{
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64Open(sbyte* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64Close(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64FileCount();
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64CloseAll();
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64Create(sbyte* p0, int p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64IsOpen(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64Empty(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetFileComment(int p0, int p1, sbyte* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetFileComment(int p0, int p1, sbyte* p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetFreeChan(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64MaxChans(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64GetTimeBase(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetTimeBase(int p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64SecsToTicks(int p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64TicksToSecs(int p0, long p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetVersion(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64FileSize(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64MaxTime(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ChanType(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64ChanDivide(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64GetIdealRate(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64SetIdealRate(int p0, int p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetChanComment(int p0, int p1, sbyte* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetChanComment(int p0, int p1, sbyte* p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetChanTitle(int p0, int p1, sbyte* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetChanTitle(int p0, int p1, sbyte* p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetChanScale(int p0, int p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetChanOffset(int p0, int p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetChanUnits(int p0, int p1, sbyte* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetChanUnits(int p0, int p1, sbyte* p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64ChanMaxTime(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64PrevNTime(int p0, int p1, long p2, long p3, int p4, int p5, int p6);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ChanDelete(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ChanUndelete(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetChanYRange(int p0, int p1, double p2, double p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ItemSize(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetEventChan(int p0, int p1, double p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetMarkerChan(int p0, int p1, double p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetMaskMode(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetMaskMode(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetMaskCol(int p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetMaskCol(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ResetMask(int p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ResetAllMasks();
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetLevelChan(int p0, int p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetInitLevel(int p0, int p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetTextMarkChan(int p0, int p1, double p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetExtMarkChan(int p0, int p1, double p2, int p3, int p4, int p5, long p6);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetWaveChan(int p0, int p1, long p2, int p3, double p4);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe long S64WriteWaveS(int p0, int p1, short* p2, int p3, long p4);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64Write1WaveMark(int p0, int p1, SelsaVel.S64Marker* p2, short* p3, int p4);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64WriteEvents(int p0, int p1, long* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64WriteMarkers(int p0, int p1, SelsaVel.S64Marker* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64ReadWaveS(int p0, int p1, short* p2, int p3, long p4, long p5, long* p6, int p7);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64ReadExtMarks(int p0, int p1, byte* p2, int p3, long p4, long p5, int p6);
}
