/*
 * Wraps native layout and stream-file objects in managed classes that forward each call through
 * NativeMethods. CMC_LayoutNet and CMC_StreamFileNet allocate their native object with
 * NativeMethods.@new, construct it in place, keep the pointer in a private field and release it
 * through Dispose. The objects they hand out (CConfigurationNet, CAvailTypesNet, CMC_StreamNet)
 * store the pointers they are given and free nothing. Strings go out as ANSI buffers on the
 * unmanaged heap and come back copied into managed strings. The DEBUG define keeps the
 * Debug.Assert calls here active in every build, and a helper class runs registered handlers when
 * the domain unloads or the process exits.
 */
#define DEBUG
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace std
{
    /// <summary>
    /// Opaque 16-byte value type whose bytes only native code touches; its two static helpers pass
    /// copy and destroy to NativeMethods, so managed code never reads m_data.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16), global::System.Runtime.CompilerServices.NativeCppClass]
    internal struct exception_ptr
    {
        [global::System.Runtime.CompilerServices.SpecialName]
        public unsafe static void CopyPointer(exception_ptr* target, exception_ptr* source)
        {
            NativeMethods.__ExceptionPtrCopy(target, source);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public unsafe static void DestroyPointer(exception_ptr* target)
        {
            NativeMethods.__ExceptionPtrDestroy(target);
        }

        private long m_data;
    }
}

namespace MC_StreamNetLib
{
    public partial class CMC_LayoutNet : IDisposable
    {
        public unsafe uint GetCount()
        {
            return NativeMethods.CMCLayout_GetCount(this.m_layout);
        }

        public unsafe void InitLayoutIfNeeded(MeaSourceTypeNet iLayoutType, uint iTotal, uint iElec, uint iAnlg, uint iDigi)
        {
            // The public source type is cast to the native MeaSourceType by number, which holds
            // only while both enums keep FINALMEA=0, PLAYINPUT=1 and PRESETS=2; the last native
            // argument is always false here.
            NativeMethods.CMCLayout_InitLayoutIfNeeded(this.m_layout, (MeaSourceType)iLayoutType, iTotal, iElec, iAnlg, iDigi, false);
        }

        public unsafe int GetNumberOfConfigAmps()
        {
            return NativeMethods.CMCLayout_GetNumberOfConfigAmps(this.m_layout);
        }

        public unsafe int GetNumberOfConfigMEAs()
        {
            return NativeMethods.CMCLayout_GetNumberOfConfigMEAs(this.m_layout);
        }

        public unsafe int GetRelativeChannelPosX(int MeaIndex, uint HWID)
        {
            // Because this file defines DEBUG, the assert runs in every build; a HWID of 265 or
            // more fails it, and any value that passes fits the ushort cast below without
            // truncation.
            Debug.Assert(HWID <= 264u);
            return NativeMethods.CMCLayout_GetRelativeChannelPosX(this.m_layout, MeaIndex, (ushort)HWID);
        }

        public unsafe int GetRelativeChannelPosY(int MeaIndex, uint HWID)
        {
            // Same bound as the X lookup, so the X and Y lookups accept the same HWID range.
            Debug.Assert(HWID <= 264u);
            return NativeMethods.CMCLayout_GetRelativeChannelPosY(this.m_layout, MeaIndex, (ushort)HWID);
        }

        public unsafe CMC_LayoutNet.CConfigurationNet GetMeaConfig()
        {
            // Each call wraps the pointer returned by native code in a new CConfigurationNet; two
            // calls give two wrappers, and neither one frees the pointer.
            return new CMC_LayoutNet.CConfigurationNet(NativeMethods.CMCLayout_GetMeaConfig(this.m_layout));
        }

        public unsafe CMC_LayoutNet.CConfigurationNet GetAmplConfig()
        {
            return new CMC_LayoutNet.CConfigurationNet(NativeMethods.CMCLayout_GetAmplConfig(this.m_layout));
        }

        public unsafe CMC_LayoutNet.CConfigurationNet GetHwConfig()
        {
            return new CMC_LayoutNet.CConfigurationNet(NativeMethods.CMCLayout_GetHwConfig(this.m_layout));
        }

        public unsafe int GetMeaNumber(ushort HWID)
        {
            return NativeMethods.CMCLayout_GetMeaNumber(this.m_layout, HWID);
        }

        public unsafe MeaSubTypeNet GetMeaSubType(ushort HWID)
        {
            // The native code is cast by number, so a value outside 0 to 8 still converts and
            // yields an unnamed MeaSubTypeNet.
            return (MeaSubTypeNet)NativeMethods.CMCLayout_GetMeaSubType(this.m_layout, HWID);
        }

        /// <summary>
        /// Adopts an existing native layout without allocating; Dispose on this instance still
        /// calls DestroyLayout.
        /// </summary>
        public unsafe CMC_LayoutNet(CMCLayout* layout)
        {
            this.m_layout = layout;
        }

        /// <summary>
        /// Allocates 248 bytes, matching CMCLayout's declared Size, then constructs in place with
        /// CMCLayout_ctor. If it throws, succeeded stays false and finally frees the raw block. On success m_layout
        /// owns the result.
        /// </summary>
        public unsafe CMC_LayoutNet()
        {
            CMCLayout* ptr = (CMCLayout*)NativeMethods.@new(248);
            bool succeeded = false;
            CMCLayout* result;
            try
            {
                // A null from @new skips the native constructor and leaves m_layout null, so later
                // calls pass null to native code.
                if (ptr != null)
                {
                    result = NativeMethods.CMCLayout_ctor(ptr);
                    succeeded = true;
                }
                else
                {
                    result = null;
                    succeeded = true;
                }
            }
            finally
            {
                if (!succeeded)
                {
                    NativeMethods.delete(ptr, 248u);
                }
            }
            // Assigned after finally, so m_layout is set only when construction did not throw.
            this.m_layout = result;
        }

        /// <summary>
        /// Native cleanup runs only through an explicit Dispose. There is no finalizer, so an
        /// undisposed wrapper never reaches DestroyLayout.
        /// </summary>
        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyLayout();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Native layout every method forwards to; null when allocation returned null.
        /// </summary>
        private unsafe CMCLayout* m_layout;

        /// <summary>
        /// Holds a CAvailTypes pointer filled by GetAvail; it owns nothing and has no Dispose.
        /// </summary>
        public class CAvailTypesNet
        {
            public unsafe int GetAvailTypeIndex(string type)
            {
                // Makes a NUL-terminated ANSI copy of type on the unmanaged heap for the native
                // lookup and frees it once the index comes back; characters outside the ANSI code
                // page may not survive the conversion.
                sbyte* ptr = (sbyte*)Marshal.StringToHGlobalAnsi(type).ToPointer();
                int availTypeIndex = NativeMethods.CAvailTypes_GetAvailTypeIndex(this.m_avail, ptr);
                Marshal.FreeHGlobal(new IntPtr(ptr));
                return availTypeIndex;
            }

            public unsafe int GetAvailOffsetAsInt(int typeindex, int offsetindex)
            {
                return NativeMethods.CAvailTypes_GetAvailOffsetAsInt(this.m_avail, typeindex, offsetindex);
            }

            public unsafe int GetAvailOffsetIndex(int typeindex, int offset)
            {
                return NativeMethods.CAvailTypes_GetAvailOffsetIndex(this.m_avail, typeindex, offset);
            }

            public unsafe CMCLayout.CAvailTypes* m_avail;

            public CMC_LayoutNet.CTypeNet[] m_types;
        }

        /// <summary>
        /// Forwards edits and queries on one native configuration; indexes and directions pass
        /// through as given, so their valid ranges are set by the native side.
        /// </summary>
        public class CConfigurationNet
        {
            public unsafe CConfigurationNet(CMCLayout.CConfiguration* conf)
            {
                this.m_conf = conf;
            }

            public unsafe CMC_LayoutNet.CAvailTypesNet GetAvail()
            {
                // Builds a fresh CAvailTypesNet on every call through an object initializer;
                // m_types stays null on wrappers made here.
                return new CMC_LayoutNet.CAvailTypesNet { m_avail = NativeMethods.CConfiguration_GetAvail(this.m_conf) };
            }

            public unsafe int GetNumberOfLayouts()
            {
                return NativeMethods.CConfiguration_GetNumberOfLayouts(this.m_conf);
            }

            public unsafe void AddNewType(int meaindex, int offsetindex)
            {
                NativeMethods.CConfiguration_AddNewType(this.m_conf, meaindex, offsetindex);
            }

            public unsafe void ChangeType(int index, int meaindex)
            {
                NativeMethods.CConfiguration_ChangeType(this.m_conf, index, meaindex);
            }

            public unsafe void ChangeTypeOffset(int index, int offsetindex)
            {
                NativeMethods.CConfiguration_ChangeTypeOffset(this.m_conf, index, offsetindex);
            }

            public unsafe void RemoveType(int index)
            {
                NativeMethods.CConfiguration_RemoveType(this.m_conf, index);
            }

            public unsafe void RemoveAll()
            {
                NativeMethods.CConfiguration_RemoveAll(this.m_conf);
            }

            public unsafe void MoveType(int index, int direction)
            {
                NativeMethods.CConfiguration_MoveType(this.m_conf, index, direction);
            }

            public unsafe int GetSelectedTypeIndex(int index)
            {
                return NativeMethods.CConfiguration_GetSelectedTypeIndex(this.m_conf, index);
            }

            public unsafe int GetSelectedOffsetIndex(int index)
            {
                return NativeMethods.CConfiguration_GetSelectedOffsetIndex(this.m_conf, index);
            }

            public unsafe int GetSelectedOffsetAsInt(int index)
            {
                return NativeMethods.CConfiguration_GetSelectedOffsetAsInt(this.m_conf, index);
            }

            public unsafe CMCLayout.CConfiguration* m_conf;
        }

        /// <summary>
        /// Per-channel field record with no behaviour; CTypeNet holds an array of these for each
        /// type.
        /// </summary>
        public class CChannelLayoutNet
        {
            public int hwid;

            public MeaSubTypeNet subtype;

            public int gain;

            public int lowF;

            public int highF;

            public string name;

            public string decoratedname;

            public int meanumber;

            public string meaname;

            public int electype;

            public int x;

            public int y;

            public int z;

            public int xextend;

            public int yextend;

            public int diameter;

            public int dx;

            public int dy;

            public int dxextend;

            public int dyextend;

            public string pinname;

            public string amplifiername;

            public int map_hwid;

            public int max_channels;
        }

        /// <summary>
        /// One type as a name, its offset list and its channel records.
        /// </summary>
        public class CTypeNet
        {
            public string m_name;

            public int[] m_offsets;

            public CMC_LayoutNet.CChannelLayoutNet[] m_channels;
        }
    }
}

namespace MC_StreamNetLib
{
    public partial class CMC_StreamFileNet : IDisposable
    {
        /// <summary>
        /// Same allocate-then-construct pattern as CMC_LayoutNet: 960 bytes, matching
        /// CMCSAStreamFile's declared Size, freed in finally only if CMCSAStreamFile_ctor throws,
        /// and a null allocation leaves m_streamfile null.
        /// </summary>
        public unsafe CMC_StreamFileNet()
        {
            CMCSAStreamFile* ptr = (CMCSAStreamFile*)NativeMethods.@new(960);
            bool succeeded = false;
            CMCSAStreamFile* result;
            try
            {
                if (ptr != null)
                {
                    result = NativeMethods.CMCSAStreamFile_ctor(ptr);
                    succeeded = true;
                }
                else
                {
                    result = null;
                    succeeded = true;
                }
            }
            finally
            {
                if (!succeeded)
                {
                    NativeMethods.delete(ptr, 960u);
                }
            }
            this.m_streamfile = result;
        }

        public unsafe FileOpenResultNet OpenFile(string szFileName)
        {
            // Declared before try so that finally disposes only a transition that was actually
            // created, which frees the ANSI buffer even when the native open throws.
            CStringTransition cStringTransition = null;
            FileOpenResultNet result;
            try
            {
                cStringTransition = new CStringTransition(szFileName);
                // The native code is cast straight to FileOpenResultNet; a value other than 0 or 2
                // still converts and yields an unnamed enum value.
                result = (FileOpenResultNet)NativeMethods.CMCSAStreamFile_OpenFile(this.m_streamfile, cStringTransition.GetLPCTSTR());
            }
            finally
            {
                if (cStringTransition != null)
                {
                    cStringTransition.Dispose();
                }
            }
            return result;
        }

        public unsafe short CloseFile()
        {
            return NativeMethods.CMCSAStreamFile_CloseFile(this.m_streamfile);
        }

        public unsafe string GetDataSourceName()
        {
            // Copies the native NUL-terminated name into a new managed string on each call.
            return new string(NativeMethods.CMCSAStreamFile_GetDataSourceName(this.m_streamfile));
        }

        public unsafe int GetVoltageRange()
        {
            return NativeMethods.CMCSAStreamFile_GetVoltageRange(this.m_streamfile);
        }

        public unsafe short GetElectrodeChannels()
        {
            return NativeMethods.CMCSAStreamFile_GetElectrodeChannels(this.m_streamfile);
        }

        public unsafe short GetAnalogChannels()
        {
            return NativeMethods.CMCSAStreamFile_GetAnalogChannels(this.m_streamfile);
        }

        public unsafe short GetDigitalChannels()
        {
            return NativeMethods.CMCSAStreamFile_GetDigitalChannels(this.m_streamfile);
        }

        public unsafe short GetTotalChannels()
        {
            return NativeMethods.CMCSAStreamFile_GetTotalChannels(this.m_streamfile);
        }

        public unsafe CMC_TimeStampNet GetStartTime()
        {
            // Each call wraps the native start time in a new CMC_TimeStampNet.
            return new CMC_TimeStampNet(NativeMethods.CMCSAStreamFile_GetStartTime(this.m_streamfile));
        }

        public unsafe int GetStreamCount()
        {
            return NativeMethods.CMCSAStreamFile_GetStreamCount(this.m_streamfile);
        }

        public unsafe CMC_StreamNet GetStream(int index)
        {
            // CMC_StreamNet only stores the returned pointer and has no Dispose, so nothing is
            // released through it.
            return new CMC_StreamNet(NativeMethods.CMCSAStreamFile_GetStream(this.m_streamfile, index));
        }

        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // The public Dispose always passes true, so that path reaches DestroyStreamFile.
            if (disposing)
            {
                DestroyStreamFile();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe CMCSAStreamFile* m_streamfile;
    }
}

/// <summary>
/// Converts a managed string to an unmanaged ANSI buffer on demand and holds it until Dispose;
/// OpenFile uses it for the file name.
/// </summary>
internal class CStringTransition : IDisposable
{
    public unsafe CStringTransition(string str)
    {
        this.m_str = str;
        this.m_ptr = null;
    }

    private unsafe void FreeString()
    {
        // Frees only a buffer that GetLPCTSTR actually allocated; if it was never called there is
        // nothing to free.
        if (this.m_ptr != null)
        {
            Marshal.FreeHGlobal(new IntPtr(this.m_ptr));
        }
    }

    public unsafe sbyte* GetLPCTSTR()
    {
        // The first call allocates and caches the buffer, and later calls return the same pointer.
        // A null m_str makes StringToHGlobalAnsi return zero, so m_ptr stays null and every call
        // retries and returns null.
        if (this.m_ptr == null)
        {
            this.m_ptr = (sbyte*)Marshal.StringToHGlobalAnsi(this.m_str).ToPointer();
        }
        return this.m_ptr;
    }

    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.FreeString();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    private string m_str;

    private unsafe sbyte* m_ptr;
}

namespace MC_StreamNetLib
{
    /// <summary>
    /// Read-only view over one native stream: number getters forward directly, text getters copy
    /// into managed strings, and GetChannel and GetChunk wrap indexed native items in new objects.
    /// </summary>
    public class CMC_StreamNet
    {
        /// <summary>
        /// Stores the pointer without copying the native stream, so every getter queries native
        /// code afresh.
        /// </summary>
        public unsafe CMC_StreamNet(CMCSAStream* stream)
        {
            this.m_stream = stream;
        }

        public unsafe string GetBufferID()
        {
            return new string(NativeMethods.CMCSAStream_GetBufferID(this.m_stream));
        }

        public unsafe string GetName()
        {
            return new string(NativeMethods.CMCSAStream_GetName(this.m_stream));
        }

        public unsafe int GetSampleRate()
        {
            return NativeMethods.CMCSAStream_GetSampleRate(this.m_stream);
        }

        public unsafe int GetADZero()
        {
            return NativeMethods.CMCSAStream_GetADZero(this.m_stream);
        }

        /// <summary>
        /// GetADZero and GetUnitsPerAD are returned raw; this class does no scaling with them.
        /// </summary>
        public unsafe double GetUnitsPerAD()
        {
            return NativeMethods.CMCSAStream_GetUnitsPerAD(this.m_stream);
        }

        public unsafe string GetUnitSign()
        {
            return new string(NativeMethods.CMCSAStream_GetUnitSign(this.m_stream));
        }

        public unsafe int GetChannelCount()
        {
            return NativeMethods.CMCSAStream_GetChannelCount(this.m_stream);
        }

        public unsafe CMC_ChannelNet GetChannel(int index)
        {
            return new CMC_ChannelNet(NativeMethods.CMCSAStream_GetChannel(this.m_stream, index));
        }

        public unsafe int GetChunkCount()
        {
            return NativeMethods.CMCSAStream_GetChunkCount(this.m_stream);
        }

        public unsafe CMC_ChunkNet GetChunk(int index)
        {
            return new CMC_ChunkNet(NativeMethods.CMCSAStream_GetChunk(this.m_stream, index));
        }

        /// <summary>
        /// The spike window of a spike stream, or null for any other stream.
        /// </summary>
        public unsafe CMC_InfoSpikeNet GetInfoSpike()
        {
            CMCSAInfoSpike* info = NativeMethods.CMCSAStream_GetInfoSpike(this.m_stream);
            // The null check lets callers test the returned reference instead of receiving a
            // wrapper around a null pointer.
            return info == null ? null : new CMC_InfoSpikeNet(info);
        }

        private unsafe CMCSAStream* m_stream;
    }
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// Handler stack for the whole domain: the static constructor creates the lock and the single
    /// instance, and that instance hooks SingletonDomainUnload to DomainUnload and ProcessExit.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        [SecurityCritical]
        static ModuleUninitializer()
        {
            ModuleUninitializer.@lock = new object();
            // The static constructor runs once per domain, so there is one shared instance, held
            // in _ModuleUninitializer.
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            // One handler serves both events, so the stored handlers run on whichever of them is
            // raised.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            // Called before try, this marks the try/finally as a constrained region, so the
            // finally that releases the lock is prepared in advance.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The ref argument records whether the lock was really taken, so finally releases only
                // a lock that is held.
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Prepares the handler now so that it can later run inside the constrained region
                // during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                // Pushed onto the base Stack, so SingletonDomainUnload runs the most recently
                // added handler first.
                base.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Stack enumeration goes from top to bottom: handlers added as A then B run as B
                // then A, under the same lock AddHandler takes.
                foreach (EventHandler handler in this)
                {
                    // A handler that throws ends the loop, and finally still releases the lock.
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;
    }

    /// <summary>
    /// Serializable exception; the protected SerializationInfo constructor lets the runtime rebuild
    /// it on deserialization.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
