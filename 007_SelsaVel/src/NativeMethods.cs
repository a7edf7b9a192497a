/*
 * Binds the exported functions of the native ceds64int library as static extern methods, one
 * declaration each, all using the C calling convention. The class keeps no fields, so any state,
 * such as open files and their channels, lives on the native side and is reached through the
 * integers passed in. Text and data buffers cross as raw pointers, which the runtime hands over
 * without copying or converting. Callers therefore encode strings to bytes themselves and keep
 * each buffer fixed in memory for the whole call, for example with fixed or stackalloc. A file id
 * from S64Open or S64Create must exist before any call that takes nFid.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Declarations of the native SON64 entry points (ceds64int). Every call except open, create, the file count
/// and the mask calls takes the file id returned by S64Open or S64Create as nFid; the per-channel calls take the
/// channel number as nChan.
/// </summary>
internal class NativeMethods
{
    /// <summary>
    /// The same three attributes appear on every declaration. SuppressUnmanagedCodeSecurity skips
    /// the per-call permission stack walk on .NET Framework and has no effect on .NET Core.
    /// PreserveSig keeps the signature exactly as declared, so the native int comes back as a plain
    /// value. Cdecl must match how the library was built: on 32-bit x86 a wrong convention corrupts
    /// the stack, while x64 has a single convention. Filename has no length argument, so the end of
    /// the name must be marked in the bytes themselves with a terminating zero.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64Open(sbyte* Filename, int nFlag);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64Close(int nFid);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64FileCount();
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64CloseAll();
    /// <summary>
    /// Unlike S64Open, this takes the channel count up front in nChans, with nBig passed as a plain
    /// int. Filename follows the same byte-string rules as in S64Open.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64Create(sbyte* Filename, int nChans, int nBig);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64IsOpen(int nFid);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64Empty(int nFid);
    /// <summary>
    /// Comment points at a caller-owned buffer that the native side writes into, and nGetSize
    /// passes its size, because a bare pointer carries no length. nInd picks which of the file's
    /// comments is read. The same buffer-plus-size pattern recurs in S64GetChanComment,
    /// S64GetChanTitle and S64GetChanUnits.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetFileComment(int nFid, int nInd, sbyte* Comment, int nGetSize);
    /// <summary>
    /// The setter takes no size, so, as with Filename, the text must carry its own terminating
    /// zero; the same holds for the channel comment, title and units setters.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetFileComment(int nFid, int nInd, sbyte* Comment);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetFreeChan(int nFid);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64MaxChans(int nFid);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64GetTimeBase(int nFid);
    /// <summary>
    /// Both conversion calls that follow take nFid as well, so the tick length set here belongs to
    /// each file rather than being one global value.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetTimeBase(int nFid, double dSecPerTick);
    /// <summary>
    /// Ticks are a long and seconds a double, so converting from seconds has to drop any fraction
    /// of a tick, and a round trip through S64TicksToSecs need not return the same double.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64SecsToTicks(int nFid, double dSec);
    /// <summary>
    /// tSec is a long, the same type that S64SecsToTicks returns, so that result can be passed
    /// straight back here.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64TicksToSecs(int nFid, long tSec);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetVersion(int nFid);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64FileSize(int nFid);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64MaxTime(int nFid);
    /// <summary>
    /// From here on the calls also take a channel number. The channel type comes back as a raw int
    /// whose values the native library defines.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ChanType(int nFid, int nChan);
    /// <summary>
    /// Returns a long, the same type as tDiv in S64SetWaveChan and S64SetExtMarkChan, so a divide
    /// read from one channel can be passed when setting up another.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64ChanDivide(int nFid, int nChan);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64GetIdealRate(int nFid, int nChan);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern double S64SetIdealRate(int nFid, int nChan, double dRate);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetChanComment(int nFid, int nChan, sbyte* Comment, int nGetSize);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetChanComment(int nFid, int nChan, sbyte* Comment);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetChanTitle(int nFid, int nChan, sbyte* Title, int nGetSize);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetChanTitle(int nFid, int nChan, sbyte* Title);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetChanScale(int nFid, int nChan, double dScale);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetChanOffset(int nFid, int nChan, double dOffset);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64GetChanUnits(int nFid, int nChan, sbyte* Units, int nGetSize);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64SetChanUnits(int nFid, int nChan, sbyte* Units);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64ChanMaxTime(int nFid, int nChan);
    /// <summary>
    /// Takes a time window from tFrom to tTo, a count n, a mask number, and nAsWave passed as an
    /// int. It returns a long, the same type as the times it takes.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern long S64PrevNTime(int nFid, int nChan, long tFrom, long tTo, int n, int nMask, int nAsWave);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ChanDelete(int nFid, int nChan);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ChanUndelete(int nFid, int nChan);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetChanYRange(int nFid, int nChan, double dLow, double dHigh);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ItemSize(int nFid, int nChan);
    /// <summary>
    /// The S64Set...Chan calls each take a channel number and a rate, and differ in their extra
    /// arguments. Here it is iType; markers take nkind, text markers nMax, extended markers nType
    /// with rows, columns and tDiv, and waves tDiv with nType. S64SetLevelChan takes no extra
    /// argument.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetEventChan(int nFid, int nChan, double dRate, int iType);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetMarkerChan(int nFid, int nChan, double dRate, int nkind);
    /// <summary>
    /// The mask calls take a mask number instead of a file id, so a mask is not tied to one file.
    /// The same number is what S64PrevNTime, S64ReadWaveS and S64ReadExtMarks take as nMask.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetMaskMode(int nMask);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetMaskMode(int nMask, int nMode);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetMaskCol(int nMask, int nCol);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64GetMaskCol(int nMask);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ResetMask(int nMask);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64ResetAllMasks();
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetLevelChan(int nFid, int nChan, double dRate);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetInitLevel(int nFid, int nChan, int nLevel);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetTextMarkChan(int nFid, int nChan, double dRate, int nMax);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetExtMarkChan(int nFid, int nChan, double dRate, int nType, int nRows, int nCols, long tDiv);
    /// <summary>
    /// The argument order differs from S64SetExtMarkChan: here tDiv comes first and the rate last,
    /// while there the rate comes first and tDiv last.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int S64SetWaveChan(int nFid, int nChan, long tDiv, int nType, double dRate);
    /// <summary>
    /// Data must hold at least nCount shorts, since the native side receives only the pointer.
    /// tFrom is a long like every other time in these calls.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe long S64WriteWaveS(int nFid, int nChan, short* Data, int nCount, long tFrom);
    /// <summary>
    /// Writes one marker together with nCount shorts of attached data. S64Marker must be an
    /// unmanaged struct for the pointer type to compile, and its field layout is what the native
    /// side reads.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64Write1WaveMark(int nFid, int nChan, SelsaVel.S64Marker* Marker, short* Data, int nCount);
    /// <summary>
    /// Times is a block of long values passed as a pointer, so pinning the array with fixed keeps
    /// the garbage collector from moving it during the call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64WriteEvents(int nFid, int nChan, long* Times, int nCount);
    /// <summary>
    /// Markers carries nCount S64Marker structs laid out back to back, which is what fixed over an
    /// S64Marker array provides.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64WriteMarkers(int nFid, int nChan, SelsaVel.S64Marker* Markers, int nCount);
    /// <summary>
    /// Reads into Data, up to nMax shorts, from the window tFrom to tUpto. tFirst is a pointer so
    /// the native side can write a value back through it; the caller passes the address of a long
    /// local.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64ReadWaveS(int nFid, int nChan, short* Data, int nMax, long tFrom, long tUpto, long* tFirst, int nMask);
    /// <summary>
    /// Items comes back as untyped bytes rather than S64Marker structs, so the caller must size the
    /// buffer in bytes and interpret its layout itself. nMax, the time window and the mask follow
    /// S64ReadWaveS.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("ceds64int", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int S64ReadExtMarks(int nFid, int nChan, byte* Items, int nMax, long tFrom, long tUpto, int nMask);
}
