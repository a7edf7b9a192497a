/*
 * Binds the C# side to the native library named "mcstream" through P/Invoke, every entry using the
 * cdecl convention. The wrappers hold raw pointers to native objects and pass them back into these
 * functions. The ctor entries take a pointer and return one, and the wrappers shown tear objects
 * down with the matching _dtor followed by delete. Strings cross as sbyte* pointers, and bools
 * need explicit U1 marshalling. An added or changed entry must match the native signature exactly,
 * because the runtime checks no types and a wrong width or argument order corrupts the call.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Declarations of the native MC_Stream entry points (libmcstream.so beside the assemblies). The
/// first argument of a member call is the native object it acts on.
/// </summary>
internal class NativeMethods
{
    /// <summary>
    /// The "@" prefix lets the C# keyword new serve as a method name. EntryPoint maps it, and the
    /// three entries below, to exported names that differ from the C# ones; every other entry is
    /// looked up by its own method name.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_new")]
    internal static extern unsafe void* @new(ulong size);
    /// <summary>
    /// delete takes the size as well as the pointer; the three Destroy methods each pass their own
    /// fixed constant, so each call site must keep the size that belongs to the type it frees.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_delete")]
    internal static extern unsafe void delete(void* p, ulong size);
    /// <summary>
    /// Both pointers are untyped void*, so the marshaller cannot catch swapped or wrong arguments;
    /// target comes first.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_exception_ptr_copy")]
    internal static extern unsafe void __ExceptionPtrCopy(void* target, void* source);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_exception_ptr_destroy")]
    internal static extern unsafe void __ExceptionPtrDestroy(void* target);
    /// <summary>
    /// DestroyStreamFile later runs CMCSAStreamFile_dtor and then delete on the wrapper's pointer,
    /// so the memory handed to this ctor must be memory that delete can free.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAStreamFile* CMCSAStreamFile_ctor(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCSAStreamFile_dtor(CMCSAStreamFile* p0);
    /// <summary>
    /// The path goes in as sbyte* with no length, so the native side has to find its end by itself.
    /// The caller must pass a buffer that stays fixed or unmanaged for the whole call, since a
    /// moved managed array would leave the pointer dangling.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStreamFile_OpenFile(CMCSAStreamFile* p0, sbyte* p1);
    /// <summary>
    /// Opening returns int while closing returns short; the marshaller reads each result at exactly
    /// the width declared here.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAStreamFile_CloseFile(CMCSAStreamFile* p0);
    /// <summary>
    /// A raw sbyte* return is not converted by the marshaller: making a managed string of it, for
    /// instance with new string(sbyte*), is the caller's job, and the declaration says nothing of
    /// who owns the bytes.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe sbyte* CMCSAStreamFile_GetDataSourceName(CMCSAStreamFile* p0);
    /// <summary>
    /// Voltage range comes back as int, while the four channel counts below come back as short, so
    /// on this side a count cannot exceed 32767.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStreamFile_GetVoltageRange(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAStreamFile_GetElectrodeChannels(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAStreamFile_GetAnalogChannels(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAStreamFile_GetDigitalChannels(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAStreamFile_GetTotalChannels(CMCSAStreamFile* p0);
    /// <summary>
    /// The start time arrives as a pointer to a native timestamp, read field by field through the
    /// CMCSATimeStamp getters; nothing in the declaration marks whether the caller must free it.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSATimeStamp* CMCSAStreamFile_GetStartTime(CMCSAStreamFile* p0);
    /// <summary>
    /// Streams, and in the same way the channels and chunks of a stream, are reached by a count
    /// plus an index; nothing on this side checks the index against the count, so bounds are the
    /// caller's business.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStreamFile_GetStreamCount(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAStream* CMCSAStreamFile_GetStream(CMCSAStreamFile* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe sbyte* CMCSAStream_GetBufferID(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe sbyte* CMCSAStream_GetName(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStream_GetSampleRate(CMCSAStream* p0);
    /// <summary>
    /// GetADZero returns int and GetUnitsPerAD returns double, each read in its own call; none of
    /// these entries applies them to the raw short samples.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStream_GetADZero(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double CMCSAStream_GetUnitsPerAD(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe sbyte* CMCSAStream_GetUnitSign(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStream_GetChannelCount(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAChannel* CMCSAStream_GetChannel(CMCSAStream* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStream_GetChunkCount(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAChunk* CMCSAStream_GetChunk(CMCSAStream* p0, int p1);
    /// <summary>
    /// Spike info is a separate native object reached from the stream; its pre- and post-trigger
    /// values are read by the CMCSAInfoSpike entries further down.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAInfoSpike* CMCSAStream_GetInfoSpike(CMCSAStream* p0);
    /// <summary>
    /// SetChID is the only setter among the stream, channel and chunk entries; it writes into the
    /// native channel object.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCSAChannel_SetChID(CMCSAChannel* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAChannel_GetHWID(CMCSAChannel* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe sbyte* CMCSAChannel_GetName(CMCSAChannel* p0);
    /// <summary>
    /// A chunk's time span is given by two timestamps, from and to, each a native pointer read with
    /// the CMCSATimeStamp getters.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSATimeStamp* CMCSAChunk_GetTimeStampFrom(CMCSAChunk* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSATimeStamp* CMCSAChunk_GetTimeStampTo(CMCSAChunk* p0);
    /// <summary>
    /// Samples come one per call: GetADData takes an index and returns a single short, so reading n
    /// samples costs n crossings into native code.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAChunk_GetSize(CMCSAChunk* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAChunk_GetADData(CMCSAChunk* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAEvent* CMCSAChunk_GetFirstEvent(CMCSAChunk* p0);
    /// <summary>
    /// Copy returns a second timestamp pointer made from an existing one. DestroyTimeStamp frees a
    /// wrapper's timestamp with CMCSATimeStamp_dtor and then delete, so a pointer kept by a wrapper
    /// has to be one that delete accepts.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSATimeStamp* CMCSATimeStamp_Copy(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCSATimeStamp_dtor(CMCSATimeStamp* p0);
    /// <summary>
    /// A timestamp is read one field per call, from year down to nanosecond, each as short, so
    /// building one full date and time takes nine native calls.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetYear(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetMonth(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetDay(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetHour(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetMinute(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetSecond(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetMillisecond(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetMicrosecond(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSATimeStamp_GetNanosecond(CMCSATimeStamp* p0);
    /// <summary>
    /// Events have the same nine calendar and sub-second getters as timestamps, and separately a
    /// timestamp pointer through CMCSAEvent_GetTimeStamp.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetYear(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetMonth(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetDay(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetHour(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetMinute(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetSecond(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetMillisecond(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetMicrosecond(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetNanosecond(CMCSAEvent* p0);
    /// <summary>
    /// The time from start splits into seconds as int and milli-, micro- and nanoseconds as short
    /// each; seconds need the wider type because a short stops at 32767 s, about 9.1 hours.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAEvent_GetSecondFromStart(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetMillisecondFromStart(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetMicrosecondFromStart(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvent_GetNanosecondFromStart(CMCSAEvent* p0);
    /// <summary>
    /// The return is marshalled as a single byte. Without U1 the default bool return is the
    /// four-byte Win32 BOOL, and the three upper bytes would be read as well, which can turn a
    /// native false into true.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool CMCSAEvent_Next(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSATimeStamp* CMCSAEvent_GetTimeStamp(CMCSAEvent* p0);
    /// <summary>
    /// Spike event entries return a count, a pre-event value, channel, unit and hardware IDs, and
    /// samples by index, again one short per call.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAEvtSpike_GetCount(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAEvtSpike_GetPreEvent(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvtSpike_GetChannel(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvtSpike_GetUnitID(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvtSpike_GetHWID(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvtSpike_GetADData(CMCSAEvtSpike* p0, int p1);
    /// <summary>
    /// Trigger entries return trial, stimulus and manual trigger counts as int; the trigger's A/D
    /// value takes no index, unlike the spike and chunk versions, so it yields one short per call.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAEvtTrigger_GetTrialNumber(CMCSAEvtTrigger* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAEvtTrigger_GetStimulusNumber(CMCSAEvtTrigger* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAEvtTrigger_GetManualTriggerCount(CMCSAEvtTrigger* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAEvtTrigger_GetADData(CMCSAEvtTrigger* p0);
    /// <summary>
    /// Pre- and post-trigger values are ints read from the spike info object, not from each spike
    /// event.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAInfoSpike_GetPreTrigger_us(CMCSAInfoSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAInfoSpike_GetPostTrigger_us(CMCSAInfoSpike* p0);
    /// <summary>
    /// Layout objects follow the same lifecycle as the stream file: the ctor takes and returns a
    /// pointer, and DestroyLayout pairs CMCLayout_dtor with delete.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCLayout* CMCLayout_ctor(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCLayout_dtor(CMCLayout* p0);
    /// <summary>
    /// The only entry named as a count that returns an unsigned value; the other counts here are
    /// int or short.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe uint CMCLayout_GetCount(CMCLayout* p0);
    /// <summary>
    /// MeaSourceType crosses by value as the enum's underlying type, followed by four uints and a
    /// bool that U1 forces to one byte. The four uints share a type, so swapping two of them raises
    /// no error; their order must match the native function.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCLayout_InitLayoutIfNeeded(CMCLayout* p0, MeaSourceType p1, uint p2, uint p3, uint p4, uint p5, [MarshalAs(UnmanagedType.U1)] bool p6);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCLayout_GetNumberOfConfigAmps(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCLayout_GetNumberOfConfigMEAs(CMCLayout* p0);
    /// <summary>
    /// X and Y come from separate calls with the same two arguments, so one position pair costs two
    /// native calls.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCLayout_GetRelativeChannelPosX(CMCLayout* p0, int p1, ushort p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCLayout_GetRelativeChannelPosY(CMCLayout* p0, int p1, ushort p2);
    /// <summary>
    /// MeaConfig, AmplConfig and HwConfig are nested native types reached only by pointer and
    /// worked on by the CConfiguration entries below.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCLayout.CConfiguration* CMCLayout_GetMeaConfig(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCLayout.CConfiguration* CMCLayout_GetAmplConfig(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCLayout.CConfiguration* CMCLayout_GetHwConfig(CMCLayout* p0);
    /// <summary>
    /// MEA number and subtype are looked up by a ushort, the same width as the second argument of
    /// the position calls.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCLayout_GetMeaNumber(CMCLayout* p0, ushort p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCLayout_GetMeaSubType(CMCLayout* p0, ushort p1);
    /// <summary>
    /// Available types hang off a configuration through CConfiguration_GetAvail. The type lookup
    /// takes a name as sbyte* and returns an int, and the two offset entries each take two ints.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CAvailTypes_GetAvailTypeIndex(CMCLayout.CAvailTypes* p0, sbyte* p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CAvailTypes_GetAvailOffsetAsInt(CMCLayout.CAvailTypes* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CAvailTypes_GetAvailOffsetIndex(CMCLayout.CAvailTypes* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCLayout.CAvailTypes* CConfiguration_GetAvail(CMCLayout.CConfiguration* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CConfiguration_GetNumberOfLayouts(CMCLayout.CConfiguration* p0);
    /// <summary>
    /// The editing calls return void, so none of them reports success or failure; reading back
    /// through GetNumberOfLayouts or the selected-index entries is the only check this side has.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CConfiguration_AddNewType(CMCLayout.CConfiguration* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CConfiguration_ChangeType(CMCLayout.CConfiguration* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CConfiguration_ChangeTypeOffset(CMCLayout.CConfiguration* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CConfiguration_RemoveType(CMCLayout.CConfiguration* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CConfiguration_RemoveAll(CMCLayout.CConfiguration* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CConfiguration_MoveType(CMCLayout.CConfiguration* p0, int p1, int p2);
    /// <summary>
    /// The selected type index, offset index and offset as int are each queried with one int
    /// argument.
    /// </summary>
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CConfiguration_GetSelectedTypeIndex(CMCLayout.CConfiguration* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CConfiguration_GetSelectedOffsetIndex(CMCLayout.CConfiguration* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CConfiguration_GetSelectedOffsetAsInt(CMCLayout.CConfiguration* p0, int p1);
}
