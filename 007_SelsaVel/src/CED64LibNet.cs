/*
 * Wraps a native data file library for managed callers. Most public methods pass their arguments
 * to a matching NativeMethods function and return its result, sometimes with an unsigned cast.
 * Files are named by the integer handle that OpenFile or Create returns, and channels and masks by
 * plain integers, so the class keeps no state between calls. Strings go out as short-lived ANSI
 * copies in unmanaged memory and come back through caller-sized buffers, and arrays are pinned
 * with fixed for one call. Markers are copied from the managed S64MarkerNet class into the
 * sequential S64Marker struct, and ReadExtMarks unpacks raw extended-mark items by hand into
 * markers and wave points.
 */
using System;
using System.Runtime.InteropServices;

namespace SelsaVel
{
    public class CED64LibNet
    {
        /// <summary>
        /// The class has no fields, so every instance behaves the same and one instance can be
        /// shared.
        /// </summary>
        public CED64LibNet()
        {
        }

        unsafe public int OpenFile(string Filename, int nFlag)
        {
            // StringToHGlobalAnsi makes a null-terminated ANSI copy in unmanaged memory. It is
            // freed right after the call returns, so the native side must not keep the pointer.
            var p = Marshal.StringToHGlobalAnsi(Filename);
            var result = NativeMethods.S64Open((sbyte*)p.ToPointer(), nFlag);
            Marshal.FreeHGlobal(p);
            return result;
        }
        public int CloseFile(int nFid)
        {
            return NativeMethods.S64Close(nFid);
        }
        public int FileCount()
        {
            return NativeMethods.S64FileCount();
        }
        public int CloseAll()
        {
            return NativeMethods.S64CloseAll();
        }
        unsafe public int Create(string Filename, int nChans, int nBig)
        {
            // Uses the same copy, call and free sequence as OpenFile. nChans and nBig reach the
            // native call unchanged.
            var p = Marshal.StringToHGlobalAnsi(Filename);
            var result = NativeMethods.S64Create((sbyte*)p.ToPointer(), nChans, nBig);
            Marshal.FreeHGlobal(p);
            return result;
        }
        public int isOpen(int nFid)
        {
            return NativeMethods.S64IsOpen(nFid);
        }
        public int Empty(int nFid)
        {
            return NativeMethods.S64Empty(nFid);
        }
        /// <summary>
        /// The native call writes the comment into an unmanaged buffer of nGetSize bytes, which is
        /// read back into Comment as ANSI text.
        /// </summary>
        unsafe public int GetFileComment(int nFid, int nInd, out string Comment, int nGetSize)
        {
            // The buffer is freed only after PtrToStringAnsi has copied the text out, so Comment
            // does not depend on it. The copy stops at the first zero byte.
            var p = Marshal.AllocHGlobal(nGetSize);
            var result = NativeMethods.S64GetFileComment(nFid, nInd, (sbyte*)p.ToPointer(), nGetSize);
            Comment = Marshal.PtrToStringAnsi(p);
            Marshal.FreeHGlobal(p);
            return result;
        }
        unsafe public int SetFileComment(int nFid, int nInd, string Comment)
        {
            // The ANSI copy lives only for this call, so a later change to Comment cannot reach
            // the native side through it.
            var p = Marshal.StringToHGlobalAnsi(Comment);
            var result = NativeMethods.S64SetFileComment(nFid, nInd, (sbyte*)p.ToPointer());
            Marshal.FreeHGlobal(p);
            return result;
        }
        public int GetFreeChan(int nFid)
        {
            return NativeMethods.S64GetFreeChan(nFid);
        }
        public int MaxChans(int nFid)
        {
            return NativeMethods.S64MaxChans(nFid);
        }
        public double GetTimeBase(int nFid)
        {
            return NativeMethods.S64GetTimeBase(nFid);
        }
        public int SetTimeBase(int nFid, double dSecPerTick)
        {
            return NativeMethods.S64SetTimeBase(nFid, dSecPerTick);
        }
        public Int64 SecsToTicks(int nFid, double dSec)
        {
            return NativeMethods.S64SecsToTicks(nFid, dSec);
        }
        /// <summary>
        /// tSec carries a tick count despite its name, and it has the same Int64 type that
        /// SecsToTicks returns.
        /// </summary>
        public double TicksToSecs(int nFid, Int64 tSec)
        {
            return NativeMethods.S64TicksToSecs(nFid, tSec);
        }
        public int GetVersion(int nFid)
        {
            return NativeMethods.S64GetVersion(nFid);
        }
        public UInt64 FileSize(int nFid)
        {
            return ((UInt64)NativeMethods.S64FileSize(nFid));
        }
        public UInt64 MaxTime(int nFid)
        {
            return ((UInt64)NativeMethods.S64MaxTime(nFid));
        }
        public int ChanType(int nFid, int nChan)
        {
            return NativeMethods.S64ChanType(nFid, nChan);
        }
        public UInt64 ChanDivide(int nFid, int nChan)
        {
            return (UInt64)NativeMethods.S64ChanDivide(nFid, nChan);
        }
        public double GetIdealRate(int nFid, int nChan)
        {
            return NativeMethods.S64GetIdealRate(nFid, nChan);
        }
        /// <summary>
        /// This setter returns a double, unlike the other setters, which return an int.
        /// </summary>
        public double SetIdealRate(int nFid, int nChan, double dRate)
        {
            return NativeMethods.S64SetIdealRate(nFid, nChan, dRate);
        }
        /// <summary>
        /// Like GetFileComment, the native side fills a buffer of nGetSize bytes that comes back as
        /// Comment.
        /// </summary>
        unsafe public int GetChanComment(int nFid, int nChan, out string Comment, int nGetSize)
        {
            var p = Marshal.AllocHGlobal(nGetSize);
            var result = NativeMethods.S64GetChanComment(nFid, nChan, (sbyte*)p.ToPointer(), nGetSize);
            Comment = Marshal.PtrToStringAnsi(p);
            Marshal.FreeHGlobal(p);
            return result;
        }
        unsafe public int SetChanComment(int nFid, int nChan, string Comment)
        {
            var p = Marshal.StringToHGlobalAnsi(Comment);
            var result = NativeMethods.S64SetChanComment(nFid, nChan, (sbyte*)p.ToPointer());
            Marshal.FreeHGlobal(p);
            return result;
        }
        /// <summary>
        /// Title follows the same buffer pattern as GetChanComment.
        /// </summary>
        unsafe public int GetChanTitle(int nFid, int nChan, out string Title, int nGetSize)
        {
            var p = Marshal.AllocHGlobal(nGetSize);
            var result = NativeMethods.S64GetChanTitle(nFid, nChan, (sbyte*)p.ToPointer(), nGetSize);
            Title = Marshal.PtrToStringAnsi(p);
            Marshal.FreeHGlobal(p);
            return result;
        }
        unsafe public int SetChanTitle(int nFid, int nChan, string Title)
        {
            var p = Marshal.StringToHGlobalAnsi(Title);
            var result = NativeMethods.S64SetChanTitle(nFid, nChan, (sbyte*)p.ToPointer());
            Marshal.FreeHGlobal(p);
            return result;
        }
        public int SetChanScale(int nFid, int nChan, double dScale)
        {
            return NativeMethods.S64SetChanScale(nFid, nChan, dScale);
        }
        public int SetChanOffset(int nFid, int nChan, double dOffset)
        {
            return NativeMethods.S64SetChanOffset(nFid, nChan, dOffset);
        }
        /// <summary>
        /// Units follows the same buffer pattern as GetChanComment.
        /// </summary>
        unsafe public int GetChanUnits(int nFid, int nChan, out string Units, int nGetSize) 
        {
            var p = Marshal.AllocHGlobal(nGetSize);
            var result = NativeMethods.S64GetChanUnits(nFid, nChan, (sbyte*)p.ToPointer(), nGetSize);
            Units = Marshal.PtrToStringAnsi(p);
            Marshal.FreeHGlobal(p);
            return result;
        }
        unsafe public int SetChanUnits(int nFid, int nChan, string Units)
        {
            var p = Marshal.StringToHGlobalAnsi(Units);
            var result = NativeMethods.S64SetChanUnits(nFid, nChan, (sbyte*)p.ToPointer());
            Marshal.FreeHGlobal(p);
            return result;
        }
        public UInt64 ChanMaxTime(int nFid, int nChan)
        {
            return ((UInt64)NativeMethods.S64ChanMaxTime(nFid, nChan));
        }
        public UInt64 PrevNTime(int nFid, int nChan, UInt64 tFrom, UInt64 tTo, int n, int nMask, int nAsWave)
        {
            // tFrom and tTo are cast to Int64 for the native call, so a value above Int64.MaxValue
            // wraps to a negative tick. The result is cast back to UInt64.
            return ((UInt64)NativeMethods.S64PrevNTime(nFid, nChan, (Int64)tFrom, (Int64)tTo, n, nMask, nAsWave));
        }
        public int ChanDelete(int nFid, int nChan)
        {
            return NativeMethods.S64ChanDelete(nFid, nChan);
        }
        public int ChanUndelete(int nFid, int nChan)
        {
            return NativeMethods.S64ChanUndelete(nFid, nChan);
        }
        public int SetChanYRange(int nFid, int nChan, double dLow, double dHigh)
        {
            return NativeMethods.S64SetChanYRange(nFid, nChan, dLow, dHigh);
        }
        public int ItemSize(int nFid, int nChan)
        {
            return NativeMethods.S64ItemSize(nFid, nChan);
        }
        public int SetEventChan(int nFid, int nChan, double dRate, int iType)
        {
            return NativeMethods.S64SetEventChan(nFid, nChan, dRate, iType);
        }
        public int SetMarkerChan(int nFid, int nChan, double dRate, int nkind)
        {
            return NativeMethods.S64SetMarkerChan(nFid, nChan, dRate, nkind);
        }
        /// <summary>
        /// The mask calls take a mask number and no file handle, so mask settings are not tied to
        /// any one open file.
        /// </summary>
        public int GetMaskMode(int nMask)
        {
            return NativeMethods.S64GetMaskMode(nMask);
        }
        public int SetMaskMode(int nMask, int nMode)
        {
            return NativeMethods.S64SetMaskMode(nMask, nMode);
        }
        public int SetMaskCol(int nMask, int nCol)
        {
            return NativeMethods.S64SetMaskCol(nMask, nCol);
        }
        public int GetMaskCol(int nMask)
        {
            return NativeMethods.S64GetMaskCol(nMask);
        }
        public int ResetMask(int nMask)
        {
            return NativeMethods.S64ResetMask(nMask);
        }
        public int ResetAllMasks()
        {
            return NativeMethods.S64ResetAllMasks();
        }
        public int SetLevelChan(int nFid, int nChan, double dRate)
        {
            return NativeMethods.S64SetLevelChan(nFid, nChan, dRate);
        }
        public int SetInitLevel(int nFid, int nChan, int nLevel)
        {
            return NativeMethods.S64SetInitLevel(nFid, nChan, nLevel);
        }
        public int SetTextMarkChan(int nFid, int nChan, double dRate, int nMax)
        {
            return NativeMethods.S64SetTextMarkChan(nFid, nChan, dRate, nMax);
        }
        public int SetExtMarkChan(int nFid, int nChan, double dRate, int nType, int nRows, int nCols, Int64 tDiv)
        {
            return NativeMethods.S64SetExtMarkChan(nFid, nChan, dRate, nType, nRows, nCols, tDiv);
        }
        public int SetWaveChan(int nFid, int nChan, Int64 tDiv, int nType, double dRate)
        {
            return NativeMethods.S64SetWaveChan(nFid, nChan, tDiv, nType, dRate);
        }

        /// <summary>
        /// Writes nCount samples from tFrom on and returns the time after the last one (or a
        /// negative error), which is where the next contiguous block starts.
        /// </summary>
        unsafe public Int64 WriteWaveS(int nFid, int nChan, short[] Data, int nCount, Int64 tFrom)
        {
            // fixed pins Data so the garbage collector cannot move it while native code uses the
            // pointer. A null or empty array gives a null pointer. Only the pointer and nCount
            // cross, so nCount must not exceed Data.Length.
            fixed (short* p = Data)
            {
                return NativeMethods.S64WriteWaveS(nFid, nChan, p, nCount, tFrom);
            }
        }
        /// <summary>
        /// The marker is copied into the native fixed layout; Data holds its nCount wave points.
        /// </summary>
        unsafe public int Write1WaveMark(int nFid, int nChan, S64MarkerNet Marker, short[] Data, int nCount)
        {
            // m is a local struct, so & can take its address without pinning. Changes the native
            // side makes to m are not copied back into Marker.
            var m = ToNative(Marker);
            fixed (short* p = Data)
            {
                return NativeMethods.S64Write1WaveMark(nFid, nChan, &m, p, nCount);
            }
        }
        unsafe public int WriteEvents(int nFid, int nChan, Int64[] Times, int nCount)
        {
            // Times stays pinned only for this call. The native side sees just the pointer and
            // nCount, so nCount must be within Times.Length.
            fixed (Int64* p = Times)
            {
                return NativeMethods.S64WriteEvents(nFid, nChan, p, nCount);
            }
        }
        /// <summary>
        /// Marker holds one marker, copied into the native fixed layout, so at most one is written.
        /// </summary>
        unsafe public int WriteMarkers(int nFid, int nChan, S64MarkerNet Marker, int nCount)
        {
            var m = ToNative(Marker);
            // Math.Min keeps the count within the single struct that &m points at. A count of zero
            // or below passes through as is, so 0 stays 0 and -3 stays -3.
            return NativeMethods.S64WriteMarkers(nFid, nChan, &m, Math.Min(nCount, 1));
        }
        /// <summary>
        /// Reads up to nMax contiguous samples from the first one at or after tFrom and before
        /// tUpto; tFirst gets the time of the first. Returns the count read or a negative error.
        /// </summary>
        unsafe public int ReadWaveS(int nFid, int nChan, short[] Data, int nMax, Int64 tFrom, Int64 tUpto, out Int64 tFirst, int nMask)
        {
            // t is a local because & cannot be applied to an out parameter without fixing it. It
            // starts at -1, so tFirst comes back as -1 if the native call never writes it.
            Int64 t = -1;
            int result;
            fixed (short* p = Data)
            {
                // Data must hold at least nMax shorts, since the native side gets only the pointer
                // and nMax.
                result = NativeMethods.S64ReadWaveS(nFid, nChan, p, nMax, tFrom, tUpto, &t, nMask);
            }
            tFirst = t;
            return result;
        }
        /// <summary>
        /// Reads up to nMax marks in [tFrom, tUpto) into Markers; the wave points of each (the
        /// item size less the 16-byte marker, as shorts) follow one another in Data when it is given.
        /// Returns the count read or a negative error.
        /// </summary>
        unsafe public int ReadExtMarks(int nFid, int nChan, S64MarkerNet[] Markers, short[] Data, int nMax, Int64 tFrom, Int64 tUpto, int nMask)
        {
            // The channel's item size in bytes sets the stride through the raw buffer. A negative
            // value is an error code and is returned before any buffer is made.
            int size = NativeMethods.S64ItemSize(nFid, nChan);
            if (size < 0)
                return size;
            // The buffer has room for nMax whole items. With a 36-byte item and nMax of 5, it is
            // 180 bytes.
            var buffer = new byte[size * nMax];
            int result;
            fixed (byte* p = buffer)
            {
                result = NativeMethods.S64ReadExtMarks(nFid, nChan, p, nMax, tFrom, tUpto, nMask);
            }
            // Each item is a 16-byte marker followed by shorts. A 36-byte item gives (36 - 16) / 2
            // = 10 points, and an item of exactly 16 bytes gives 0, so nothing is copied into
            // Data.
            int points = (size - 16) / 2;
            // A negative result skips the loop and is returned as the error. Markers must have at
            // least result slots, or the loop throws.
            for (int i = 0; i < result; i++)
            {
                // The time is read from the first 8 bytes in the machine's byte order. Bytes 8 to
                // 11 are the four codes, and bytes 12 to 15 are skipped, matching the padded
                // 16-byte S64Marker layout.
                Markers[i] = new S64MarkerNet
                {
                    m_Time = BitConverter.ToInt64(buffer, i * size),
                    m_Code1 = buffer[i * size + 8],
                    m_Code2 = buffer[i * size + 9],
                    m_Code3 = buffer[i * size + 10],
                    m_Code4 = buffer[i * size + 11]
                };
                // With 36-byte items and 10 points, item 2's wave starts at byte 2*36+16 = 88 of
                // buffer and lands at short 20 (byte 40) of Data. Data therefore needs
                // result*points shorts.
                if (Data != null)
                    Buffer.BlockCopy(buffer, i * size + 16, Data, i * points * 2, points * 2);
            }
            return result;
        }
        /// <summary>
        /// Copies field by field into the sequential struct, because a pointer can be taken to the
        /// struct but not to the managed class.
        /// </summary>
        static S64Marker ToNative(S64MarkerNet m)
        {
            return new S64Marker { m_Time = m.m_Time, m_Code1 = m.m_Code1, m_Code2 = m.m_Code2, m_Code3 = m.m_Code3, m_Code4 = m.m_Code4 };
        }

        /// <summary>
        /// Returns unmanaged memory that the caller owns and must release with Marshal.FreeHGlobal.
        /// Its body is identical to StringToCharP's.
        /// </summary>
        unsafe sbyte* StringToCharPConst(string s)
        {
            var p = Marshal.StringToHGlobalAnsi(s);
            return (sbyte*)p.ToPointer();
        }
        /// <summary>
        /// Like StringToCharPConst, it leaves the unmanaged copy alive after returning, so the
        /// caller must free it.
        /// </summary>
        unsafe sbyte* StringToCharP(string s)
        {
            var p = Marshal.StringToHGlobalAnsi(s);
            return (sbyte*)p.ToPointer();
        }
    }
}
