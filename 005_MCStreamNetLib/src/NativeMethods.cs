using System.Runtime.InteropServices;

/// <summary>
/// Declarations of the native MC_Stream entry points (libmcstream.so beside the assemblies). The
/// first argument of a member call is the native object it acts on.
/// </summary>
internal class NativeMethods
{
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_new")]
    internal static extern unsafe void* @new(ulong size);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_delete")]
    internal static extern unsafe void delete(void* p, ulong size);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_exception_ptr_copy")]
    internal static extern unsafe void __ExceptionPtrCopy(void* target, void* source);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "mcs_exception_ptr_destroy")]
    internal static extern unsafe void __ExceptionPtrDestroy(void* target);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_ctor")]
    internal static extern unsafe CMCSAStreamFile* abt(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCSAStreamFile_dtor(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_OpenFile")]
    internal static extern unsafe int abs(CMCSAStreamFile* p0, sbyte* p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_CloseFile")]
    internal static extern unsafe short abr(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_GetDataSourceName")]
    internal static extern unsafe sbyte* abq(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_GetVoltageRange")]
    internal static extern unsafe int abp(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_GetElectrodeChannels")]
    internal static extern unsafe short abo(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_GetAnalogChannels")]
    internal static extern unsafe short abn(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_GetDigitalChannels")]
    internal static extern unsafe short abm(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStreamFile_GetTotalChannels")]
    internal static extern unsafe short abl(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSATimeStamp* CMCSAStreamFile_GetStartTime(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStreamFile_GetStreamCount(CMCSAStreamFile* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAStream* CMCSAStreamFile_GetStream(CMCSAStreamFile* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAStream_GetBufferID")]
    internal static extern unsafe sbyte* abu(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe sbyte* CMCSAStream_GetName(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int CMCSAStream_GetSampleRate(CMCSAStream* p0);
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
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAInfoSpike* CMCSAStream_GetInfoSpike(CMCSAStream* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAChannel_SetChID")]
    internal static extern unsafe void yi(CMCSAChannel* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAChannel_GetHWID(CMCSAChannel* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe sbyte* CMCSAChannel_GetName(CMCSAChannel* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAChunk_GetTimeStampFrom")]
    internal static extern unsafe CMCSATimeStamp* yk(CMCSAChunk* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAChunk_GetTimeStampTo")]
    internal static extern unsafe CMCSATimeStamp* yj(CMCSAChunk* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAChunk_GetSize")]
    internal static extern unsafe int yo(CMCSAChunk* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe short CMCSAChunk_GetADData(CMCSAChunk* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe CMCSAEvent* CMCSAChunk_GetFirstEvent(CMCSAChunk* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_Copy")]
    internal static extern unsafe CMCSATimeStamp* acf(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCSATimeStamp_dtor(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetYear")]
    internal static extern unsafe short aby(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetMonth")]
    internal static extern unsafe short abz(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetDay")]
    internal static extern unsafe short aca(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetHour")]
    internal static extern unsafe short acb(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetMinute")]
    internal static extern unsafe short acc(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetSecond")]
    internal static extern unsafe short acd(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetMillisecond")]
    internal static extern unsafe short ace(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetMicrosecond")]
    internal static extern unsafe short abw(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSATimeStamp_GetNanosecond")]
    internal static extern unsafe short abv(CMCSATimeStamp* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetYear")]
    internal static extern unsafe short zc(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetMonth")]
    internal static extern unsafe short zb(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetDay")]
    internal static extern unsafe short za(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetHour")]
    internal static extern unsafe short yz(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetMinute")]
    internal static extern unsafe short yy(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetSecond")]
    internal static extern unsafe short yx(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetMillisecond")]
    internal static extern unsafe short yw(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetMicrosecond")]
    internal static extern unsafe short yv(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetNanosecond")]
    internal static extern unsafe short yu(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetSecondFromStart")]
    internal static extern unsafe int yt(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetMillisecondFromStart")]
    internal static extern unsafe short ys(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetMicrosecondFromStart")]
    internal static extern unsafe short yr(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetNanosecondFromStart")]
    internal static extern unsafe short yq(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_Next")]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yp(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvent_GetTimeStamp")]
    internal static extern unsafe CMCSATimeStamp* zd(CMCSAEvent* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtSpike_GetCount")]
    internal static extern unsafe int zk(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtSpike_GetPreEvent")]
    internal static extern unsafe int zj(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtSpike_GetChannel")]
    internal static extern unsafe short zi(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtSpike_GetUnitID")]
    internal static extern unsafe short zh(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtSpike_GetHWID")]
    internal static extern unsafe short zg(CMCSAEvtSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtSpike_GetADData")]
    internal static extern unsafe short ze(CMCSAEvtSpike* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtTrigger_GetTrialNumber")]
    internal static extern unsafe int zo(CMCSAEvtTrigger* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtTrigger_GetStimulusNumber")]
    internal static extern unsafe int zn(CMCSAEvtTrigger* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtTrigger_GetManualTriggerCount")]
    internal static extern unsafe int zm(CMCSAEvtTrigger* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAEvtTrigger_GetADData")]
    internal static extern unsafe short zl(CMCSAEvtTrigger* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAInfoSpike_GetPreTrigger_us")]
    internal static extern unsafe int zq(CMCSAInfoSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCSAInfoSpike_GetPostTrigger_us")]
    internal static extern unsafe int zp(CMCSAInfoSpike* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_ctor")]
    internal static extern unsafe CMCLayout* zs(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void CMCLayout_dtor(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetCount")]
    internal static extern unsafe uint aaz(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_InitLayoutIfNeeded")]
    internal static extern unsafe void aal(CMCLayout* p0, MeaSourceType p1, uint p2, uint p3, uint p4, uint p5, [MarshalAs(UnmanagedType.U1)] bool p6);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetNumberOfConfigAmps")]
    internal static extern unsafe int aai(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetNumberOfConfigMEAs")]
    internal static extern unsafe int aag(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetRelativeChannelPosX")]
    internal static extern unsafe int aad(CMCLayout* p0, int p1, ushort p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetRelativeChannelPosY")]
    internal static extern unsafe int aac(CMCLayout* p0, int p1, ushort p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetMeaConfig")]
    internal static extern unsafe CMCLayout.CConfiguration* aaa(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetAmplConfig")]
    internal static extern unsafe CMCLayout.CConfiguration* zz(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetHwConfig")]
    internal static extern unsafe CMCLayout.CConfiguration* zy(CMCLayout* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetMeaNumber")]
    internal static extern unsafe int zx(CMCLayout* p0, ushort p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CMCLayout_GetMeaSubType")]
    internal static extern unsafe int zw(CMCLayout* p0, ushort p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CAvailTypes_GetAvailTypeIndex")]
    internal static extern unsafe int aax(CMCLayout.CAvailTypes* p0, sbyte* p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CAvailTypes_GetAvailOffsetAsInt")]
    internal static extern unsafe int aau(CMCLayout.CAvailTypes* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CAvailTypes_GetAvailOffsetIndex")]
    internal static extern unsafe int aat(CMCLayout.CAvailTypes* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_GetAvail")]
    internal static extern unsafe CMCLayout.CAvailTypes* abk(CMCLayout.CConfiguration* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_GetNumberOfLayouts")]
    internal static extern unsafe int abj(CMCLayout.CConfiguration* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_AddNewType")]
    internal static extern unsafe void abi(CMCLayout.CConfiguration* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_ChangeType")]
    internal static extern unsafe void abh(CMCLayout.CConfiguration* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_ChangeTypeOffset")]
    internal static extern unsafe void abg(CMCLayout.CConfiguration* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_RemoveType")]
    internal static extern unsafe void abf(CMCLayout.CConfiguration* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_RemoveAll")]
    internal static extern unsafe void abe(CMCLayout.CConfiguration* p0);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_MoveType")]
    internal static extern unsafe void abd(CMCLayout.CConfiguration* p0, int p1, int p2);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_GetSelectedTypeIndex")]
    internal static extern unsafe int abc(CMCLayout.CConfiguration* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_GetSelectedOffsetIndex")]
    internal static extern unsafe int abb(CMCLayout.CConfiguration* p0, int p1);
    [DllImport("mcstream", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CConfiguration_GetSelectedOffsetAsInt")]
    internal static extern unsafe int aba(CMCLayout.CConfiguration* p0, int p1);
}
