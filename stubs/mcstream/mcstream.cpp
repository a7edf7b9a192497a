// Stand-in for the native MC_Stream library behind 005 MC_StreamNetLib: stream file, streams, chunks,
// channels, timestamps, events and layout classes, reached through the extern "C" entry points below.
//
// The .mcd layout this reads (little-endian; str = uint8 length + that many bytes):
//   "MCD1"                          magic
//   int32   voltage range (mV)
//   int16   electrode, analog, digital channel counts (total = their sum)
//   int16   start time: year, month, day, hour, minute, second, millisecond, microsecond, nanosecond (GMT)
//   str     data source name
//   int16   stream count, then per stream:
//     char[8] buffer ID: "elec0001", "anlg0001", "digi0001" (raw data), "trig0001" (triggers), "spks0001" (spikes)
//     str     stream name
//     int32   sample rate (Hz), AD zero
//     float64 units per AD step, then str unit sign
//     int16   channel count, then per channel: int16 HWID, str name
//     int32   pre- and post-trigger time in µs (spks streams only)
//     int32   chunk count, then per chunk:
//       int64 from, to: ns after the start time
//       int32 n, then
//         raw data: n samples per channel, n x channel count int16 AD values, interleaved by channel
//         trig:     n events of int64 time (ns after start), int32 trial, stimulus, manual trigger count, int16 AD value
//         spks:     n events of int64 time, int16 channel index, unit ID, HWID, int32 pre-event samples,
//                   int32 sample count, then that many int16 AD values
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <exception>
#include <new>
#include <stdexcept>
#include <string>
#include <utility>
#include <vector>

typedef int16_t i16;
typedef int32_t i32;
typedef int64_t i64;

// ---- time: ns since 1970-01-01 00:00 GMT --------------------------------------------------------
static i64 DaysFromCivil(i64 y, i64 m, i64 d) {
    y -= m <= 2;
    i64 era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
    i64 doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}

struct CMCSATimeStamp {
    i64 ns;
    i64 FloorDiv(i64 a, i64 b) const { return a / b - (a % b < 0); }
    i64 Days() const { return FloorDiv(ns, 86400000000000LL); }
    i64 DayNs() const { return ns - Days() * 86400000000000LL; }
    void Civil(i64& y, i64& m, i64& d) const {
        i64 z = Days() + 719468, era = (z >= 0 ? z : z - 146096) / 146097, doe = z - era * 146097;
        i64 yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365, doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
        i64 mp = (5 * doy + 2) / 153;
        d = doy - (153 * mp + 2) / 5 + 1;
        m = mp + (mp < 10 ? 3 : -9);
        y = yoe + era * 400 + (m <= 2);
    }
    i16 Year() const { i64 y, m, d; Civil(y, m, d); return (i16)y; }
    i16 Month() const { i64 y, m, d; Civil(y, m, d); return (i16)m; }
    i16 Day() const { i64 y, m, d; Civil(y, m, d); return (i16)d; }
    i16 Hour() const { return (i16)(DayNs() / 3600000000000LL); }
    i16 Minute() const { return (i16)(DayNs() / 60000000000LL % 60); }
    i16 Second() const { return (i16)(DayNs() / 1000000000LL % 60); }
    i16 Millisecond() const { return (i16)(DayNs() / 1000000 % 1000); }
    i16 Microsecond() const { return (i16)(DayNs() / 1000 % 1000); }
    i16 Nanosecond() const { return (i16)(DayNs() % 1000); }
};

// ---- file contents --------------------------------------------------------------------------------
struct CMCSAChannel {
    i32 id;
    i16 hwid;
    std::string name;
};

struct EventRec {
    i64 t;
    i32 trial, stimulus, manual, pre;
    i16 ad, channel, unit, hwid;
    std::vector<i16> data;
};

// An event is a cursor over the events of one chunk; Next moves it on.
struct CMCSAEvent {
    const std::vector<EventRec>* events;
    size_t index;
    i64 start;
    CMCSATimeStamp ts;
    const EventRec& Cur() const { return (*events)[index]; }
    CMCSATimeStamp* Time() { ts.ns = start + Cur().t; return &ts; }
};
struct CMCSAEvtTrigger : CMCSAEvent {};
struct CMCSAEvtSpike : CMCSAEvent {};

struct CMCSAInfoSpike {
    i32 pre_us, post_us;
};

struct CMCSAChunk {
    CMCSATimeStamp from, to;
    i64 start;
    bool spikes;
    std::vector<i16> data;
    std::vector<EventRec> events;
    CMCSAEvtTrigger trigger;
    CMCSAEvtSpike spike;
};

struct CMCSAStream {
    char id[9];
    std::string name, unit;
    i32 rate, adzero;
    double unitsPerAD;
    bool hasInfo;
    CMCSAInfoSpike info;
    std::vector<CMCSAChannel> channels;
    std::vector<CMCSAChunk> chunks;
    bool Raw() const { return strncmp(id, "trig", 4) != 0 && strncmp(id, "spks", 4) != 0; }
};

struct Input {
    FILE* f;
    void Bytes(void* p, size_t n) { if (fread(p, 1, n, f) != n) throw std::runtime_error("truncated"); }
    template <class T> T Get() { T v; Bytes(&v, sizeof v); return v; }
    std::string Str() { std::string s(Get<uint8_t>(), '\0'); if (!s.empty()) Bytes(&s[0], s.size()); return s; }
};

struct CMCSAStreamFile {
    bool open;
    i32 voltage;
    i16 elec, anlg, digi;
    std::string source;
    CMCSATimeStamp start;
    std::vector<CMCSAStream> streams;

    void Read(Input& in) {
        char magic[4];
        in.Bytes(magic, 4);
        if (memcmp(magic, "MCD1", 4) != 0) throw std::runtime_error("not an .mcd file");
        voltage = in.Get<i32>();
        elec = in.Get<i16>(); anlg = in.Get<i16>(); digi = in.Get<i16>();
        i16 t[9];
        for (i16& v : t) v = in.Get<i16>();
        start.ns = ((DaysFromCivil(t[0], t[1], t[2]) * 24 + t[3]) * 60 + t[4]) * 60 + t[5];
        start.ns = start.ns * 1000000000LL + t[6] * 1000000LL + t[7] * 1000LL + t[8];
        source = in.Str();
        streams.resize(in.Get<i16>());
        for (CMCSAStream& s : streams) {
            in.Bytes(s.id, 8);
            s.id[8] = 0;
            s.name = in.Str();
            s.rate = in.Get<i32>();
            s.adzero = in.Get<i32>();
            s.unitsPerAD = in.Get<double>();
            s.unit = in.Str();
            s.channels.resize(in.Get<i16>());
            for (size_t i = 0; i < s.channels.size(); i++) {
                s.channels[i].id = (i32)i;
                s.channels[i].hwid = in.Get<i16>();
                s.channels[i].name = in.Str();
            }
            s.hasInfo = strncmp(s.id, "spks", 4) == 0;
            s.info.pre_us = s.hasInfo ? in.Get<i32>() : 0;
            s.info.post_us = s.hasInfo ? in.Get<i32>() : 0;
            s.chunks.resize(in.Get<i32>());
            for (CMCSAChunk& c : s.chunks) {
                c.from.ns = start.ns + in.Get<i64>();
                c.to.ns = start.ns + in.Get<i64>();
                c.start = start.ns;
                c.spikes = s.hasInfo;
                i32 n = in.Get<i32>();
                if (s.Raw()) {
                    c.data.resize((size_t)n * s.channels.size());
                    if (!c.data.empty()) in.Bytes(c.data.data(), c.data.size() * sizeof(i16));
                    continue;
                }
                c.events.resize(n);
                for (EventRec& e : c.events) {
                    e = EventRec();
                    e.t = in.Get<i64>();
                    if (!s.hasInfo) {
                        e.trial = in.Get<i32>(); e.stimulus = in.Get<i32>(); e.manual = in.Get<i32>();
                        e.ad = in.Get<i16>();
                        continue;
                    }
                    e.channel = in.Get<i16>(); e.unit = in.Get<i16>(); e.hwid = in.Get<i16>();
                    e.pre = in.Get<i32>();
                    e.data.resize(in.Get<i32>());
                    if (!e.data.empty()) in.Bytes(e.data.data(), e.data.size() * sizeof(i16));
                }
            }
        }
    }
};

// ---- layout: answers from the channel counts; configurations are lists of (type, offset) ---------
enum MeaSourceType { FINALMEA, PLAYINPUT, PRESETS };
enum MeaSubType { OTHER, DIGITAL, ANALOG, VOLTAGE, CURRENT, IONO, MIXEDSIGNALS, NOCONN, DIFF };
static const int MeaElectrodes = 60;

struct CMCLayout {
    struct CAvailTypes {
        std::vector<std::string> names;
        std::vector<std::vector<int>> offsets;
        int Offset(int t, int o) const {
            return t >= 0 && t < (int)offsets.size() && o >= 0 && o < (int)offsets[t].size() ? offsets[t][o] : -1;
        }
    };
    struct CConfiguration {
        std::vector<std::pair<int, int>> entries;
        CAvailTypes avail;
        bool In(int i) const { return i >= 0 && i < (int)entries.size(); }
        void Set(std::vector<std::string> n, std::vector<std::vector<int>> o) { avail.names = n; avail.offsets = o; entries.clear(); }
    };
    CConfiguration mea, ampl, hw;
    int source;
    unsigned total, elec, anlg, digi;
    bool init;

    void Init(int type, unsigned t, unsigned e, unsigned a, unsigned d, bool force) {
        if (init && !force && type == source && t == total && e == elec && a == anlg && d == digi) return;
        source = type; total = t; elec = e; anlg = a; digi = d; init = true;
        std::vector<int> meas, amps;
        for (int o = 0; o < (int)e; o += MeaElectrodes) meas.push_back(o);
        for (int o = 0; o < (int)t; o += 64) amps.push_back(o);
        mea.Set({"8x8", "6x10"}, {meas, meas});
        for (size_t i = 0; i < meas.size(); i++) mea.entries.push_back({0, (int)i});
        ampl.Set({"64 channels"}, {amps});
        for (size_t i = 0; i < amps.size(); i++) ampl.entries.push_back({0, (int)i});
        hw.Set({"Electrode", "Analog", "Digital"}, {{0}, {(int)e}, {(int)(e + a)}});
        unsigned n[] = {e, a, d};
        for (int k = 0; k < 3; k++)
            if (n[k]) hw.entries.push_back({k, 0});
    }
    int SubType(unsigned h) const {
        return h < elec ? VOLTAGE : h < elec + anlg ? ANALOG : h < total ? DIGITAL : NOCONN;
    }
    int MeaNumber(unsigned h) const {
        if (h >= elec) return -1;
        for (size_t i = 0; i < mea.entries.size(); i++) {
            int o = mea.avail.Offset(mea.entries[i].first, mea.entries[i].second);
            if (o >= 0 && (int)h >= o && (int)h < o + MeaElectrodes) return (int)i;
        }
        return -1;
    }
    // Position (1-based column, row) of the electrode within MEA entry m: 8x8 without its corners,
    // counted column by column, or 6 columns by 10 rows, counted row by row.
    bool Pos(int m, unsigned h, int& x, int& y) const {
        if (m < 0 || m >= (int)mea.entries.size() || MeaNumber(h) != m) return false;
        int idx = (int)h - mea.avail.Offset(mea.entries[m].first, mea.entries[m].second);
        if (mea.entries[m].first == 1) { x = idx % 6 + 1; y = idx / 6 + 1; return true; }
        for (x = 1; x <= 8; x++)
            for (y = 1; y <= 8; y++)
                if (!((x == 1 || x == 8) && (y == 1 || y == 8)) && idx-- == 0) return true;
        return false;
    }
};

static_assert(sizeof(CMCSAStreamFile) <= 960, "CMC_StreamFileNet allocates 960 bytes");
static_assert(sizeof(CMCLayout) <= 248, "CMC_LayoutNet allocates 248 bytes");
static_assert(sizeof(CMCSATimeStamp) <= 48, "CMC_TimeStampNet frees 48 bytes");

// ---- entry points ---------------------------------------------------------------------------------
#define API extern "C" __attribute__((visibility("default")))

API void* mcs_new(uint64_t size) { return ::operator new(size); }
API void mcs_delete(void* p, uint64_t size) { ::operator delete(p, size); }
API void mcs_exception_ptr_copy(void* dst, void* src) { new (dst) std::exception_ptr(*(std::exception_ptr*)src); }
API void mcs_exception_ptr_destroy(void* p) { ((std::exception_ptr*)p)->~exception_ptr(); }

API CMCSAStreamFile* CMCSAStreamFile_ctor(CMCSAStreamFile* f) { return new (f) CMCSAStreamFile{}; }
API void CMCSAStreamFile_dtor(CMCSAStreamFile* f) { f->~CMCSAStreamFile(); }
// 0: opened; 1: the file cannot be read; 2: not in the layout above.
API i32 CMCSAStreamFile_OpenFile(CMCSAStreamFile* f, const char* path) {
    *f = CMCSAStreamFile{};
    Input in{fopen(path, "rb")};
    if (!in.f) return 1;
    try { f->Read(in); } catch (const std::exception&) { fclose(in.f); *f = CMCSAStreamFile{}; return 2; }
    fclose(in.f);
    f->open = true;
    return 0;
}
API i16 CMCSAStreamFile_CloseFile(CMCSAStreamFile* f) { i16 was = f->open; *f = CMCSAStreamFile{}; return was ? 0 : 1; }
API const char* CMCSAStreamFile_GetDataSourceName(CMCSAStreamFile* f) { return f->source.c_str(); }
API i32 CMCSAStreamFile_GetVoltageRange(CMCSAStreamFile* f) { return f->voltage; }
API i16 CMCSAStreamFile_GetElectrodeChannels(CMCSAStreamFile* f) { return f->elec; }
API i16 CMCSAStreamFile_GetAnalogChannels(CMCSAStreamFile* f) { return f->anlg; }
API i16 CMCSAStreamFile_GetDigitalChannels(CMCSAStreamFile* f) { return f->digi; }
API i16 CMCSAStreamFile_GetTotalChannels(CMCSAStreamFile* f) { return f->elec + f->anlg + f->digi; }
API CMCSATimeStamp* CMCSAStreamFile_GetStartTime(CMCSAStreamFile* f) { return &f->start; }
API i32 CMCSAStreamFile_GetStreamCount(CMCSAStreamFile* f) { return (i32)f->streams.size(); }
API CMCSAStream* CMCSAStreamFile_GetStream(CMCSAStreamFile* f, i32 i) { return &f->streams[i]; }

API const char* CMCSAStream_GetBufferID(CMCSAStream* s) { return s->id; }
API const char* CMCSAStream_GetName(CMCSAStream* s) { return s->name.c_str(); }
API i32 CMCSAStream_GetSampleRate(CMCSAStream* s) { return s->rate; }
API i32 CMCSAStream_GetADZero(CMCSAStream* s) { return s->adzero; }
API double CMCSAStream_GetUnitsPerAD(CMCSAStream* s) { return s->unitsPerAD; }
API const char* CMCSAStream_GetUnitSign(CMCSAStream* s) { return s->unit.c_str(); }
API i32 CMCSAStream_GetChannelCount(CMCSAStream* s) { return (i32)s->channels.size(); }
API CMCSAChannel* CMCSAStream_GetChannel(CMCSAStream* s, i32 i) { return &s->channels[i]; }
API i32 CMCSAStream_GetChunkCount(CMCSAStream* s) { return (i32)s->chunks.size(); }
API CMCSAChunk* CMCSAStream_GetChunk(CMCSAStream* s, i32 i) { return &s->chunks[i]; }
API CMCSAInfoSpike* CMCSAStream_GetInfoSpike(CMCSAStream* s) { return s->hasInfo ? &s->info : nullptr; }

API void CMCSAChannel_SetChID(CMCSAChannel* c, i32 id) { c->id = id; }
API i16 CMCSAChannel_GetHWID(CMCSAChannel* c) { return c->hwid; }
API const char* CMCSAChannel_GetName(CMCSAChannel* c) { return c->name.c_str(); }

API CMCSATimeStamp* CMCSAChunk_GetTimeStampFrom(CMCSAChunk* c) { return &c->from; }
API CMCSATimeStamp* CMCSAChunk_GetTimeStampTo(CMCSAChunk* c) { return &c->to; }
API i32 CMCSAChunk_GetSize(CMCSAChunk* c) { return (i32)(c->events.empty() ? c->data.size() : c->events.size()); }
API i16 CMCSAChunk_GetADData(CMCSAChunk* c, i32 i) { return c->data[i]; }
// The chunk's own event cursor, set to its first event; null when the chunk holds no events.
API CMCSAEvent* CMCSAChunk_GetFirstEvent(CMCSAChunk* c) {
    if (c->events.empty()) return nullptr;
    CMCSAEvent* e = c->spikes ? (CMCSAEvent*)&c->spike : (CMCSAEvent*)&c->trigger;
    e->events = &c->events;
    e->index = 0;
    e->start = c->start;
    return e;
}

API CMCSATimeStamp* CMCSATimeStamp_Copy(CMCSATimeStamp* t) { return new (::operator new(48)) CMCSATimeStamp(*t); }
API void CMCSATimeStamp_dtor(CMCSATimeStamp* t) { t->~CMCSATimeStamp(); }
API i16 CMCSATimeStamp_GetYear(CMCSATimeStamp* t) { return t->Year(); }
API i16 CMCSATimeStamp_GetMonth(CMCSATimeStamp* t) { return t->Month(); }
API i16 CMCSATimeStamp_GetDay(CMCSATimeStamp* t) { return t->Day(); }
API i16 CMCSATimeStamp_GetHour(CMCSATimeStamp* t) { return t->Hour(); }
API i16 CMCSATimeStamp_GetMinute(CMCSATimeStamp* t) { return t->Minute(); }
API i16 CMCSATimeStamp_GetSecond(CMCSATimeStamp* t) { return t->Second(); }
API i16 CMCSATimeStamp_GetMillisecond(CMCSATimeStamp* t) { return t->Millisecond(); }
API i16 CMCSATimeStamp_GetMicrosecond(CMCSATimeStamp* t) { return t->Microsecond(); }
API i16 CMCSATimeStamp_GetNanosecond(CMCSATimeStamp* t) { return t->Nanosecond(); }

API i16 CMCSAEvent_GetYear(CMCSAEvent* e) { return e->Time()->Year(); }
API i16 CMCSAEvent_GetMonth(CMCSAEvent* e) { return e->Time()->Month(); }
API i16 CMCSAEvent_GetDay(CMCSAEvent* e) { return e->Time()->Day(); }
API i16 CMCSAEvent_GetHour(CMCSAEvent* e) { return e->Time()->Hour(); }
API i16 CMCSAEvent_GetMinute(CMCSAEvent* e) { return e->Time()->Minute(); }
API i16 CMCSAEvent_GetSecond(CMCSAEvent* e) { return e->Time()->Second(); }
API i16 CMCSAEvent_GetMillisecond(CMCSAEvent* e) { return e->Time()->Millisecond(); }
API i16 CMCSAEvent_GetMicrosecond(CMCSAEvent* e) { return e->Time()->Microsecond(); }
API i16 CMCSAEvent_GetNanosecond(CMCSAEvent* e) { return e->Time()->Nanosecond(); }
API i32 CMCSAEvent_GetSecondFromStart(CMCSAEvent* e) { return (i32)(e->Cur().t / 1000000000LL); }
API i16 CMCSAEvent_GetMillisecondFromStart(CMCSAEvent* e) { return (i16)(e->Cur().t / 1000000 % 1000); }
API i16 CMCSAEvent_GetMicrosecondFromStart(CMCSAEvent* e) { return (i16)(e->Cur().t / 1000 % 1000); }
API i16 CMCSAEvent_GetNanosecondFromStart(CMCSAEvent* e) { return (i16)(e->Cur().t % 1000); }
API bool CMCSAEvent_Next(CMCSAEvent* e) {
    if (e->index + 1 >= e->events->size()) return false;
    e->index++;
    return true;
}
API CMCSATimeStamp* CMCSAEvent_GetTimeStamp(CMCSAEvent* e) { return e->Time(); }

API i32 CMCSAEvtSpike_GetCount(CMCSAEvtSpike* e) { return (i32)e->Cur().data.size(); }
API i32 CMCSAEvtSpike_GetPreEvent(CMCSAEvtSpike* e) { return e->Cur().pre; }
API i16 CMCSAEvtSpike_GetChannel(CMCSAEvtSpike* e) { return e->Cur().channel; }
API i16 CMCSAEvtSpike_GetUnitID(CMCSAEvtSpike* e) { return e->Cur().unit; }
API i16 CMCSAEvtSpike_GetHWID(CMCSAEvtSpike* e) { return e->Cur().hwid; }
API i16 CMCSAEvtSpike_GetADData(CMCSAEvtSpike* e, i32 i) { return e->Cur().data[i]; }

API i32 CMCSAEvtTrigger_GetTrialNumber(CMCSAEvtTrigger* e) { return e->Cur().trial; }
API i32 CMCSAEvtTrigger_GetStimulusNumber(CMCSAEvtTrigger* e) { return e->Cur().stimulus; }
API i32 CMCSAEvtTrigger_GetManualTriggerCount(CMCSAEvtTrigger* e) { return e->Cur().manual; }
API i16 CMCSAEvtTrigger_GetADData(CMCSAEvtTrigger* e) { return e->Cur().ad; }

API i32 CMCSAInfoSpike_GetPreTrigger_us(CMCSAInfoSpike* i) { return i->pre_us; }
API i32 CMCSAInfoSpike_GetPostTrigger_us(CMCSAInfoSpike* i) { return i->post_us; }

API CMCLayout* CMCLayout_ctor(CMCLayout* l) { return new (l) CMCLayout{}; }
API void CMCLayout_dtor(CMCLayout* l) { l->~CMCLayout(); }
API unsigned CMCLayout_GetCount(CMCLayout* l) { return l->total; }
API void CMCLayout_InitLayoutIfNeeded(CMCLayout* l, MeaSourceType type, unsigned total, unsigned elec, unsigned anlg, unsigned digi, bool force) {
    l->Init(type, total, elec, anlg, digi, force);
}
API i32 CMCLayout_GetNumberOfConfigAmps(CMCLayout* l) { return (i32)l->ampl.entries.size(); }
API i32 CMCLayout_GetNumberOfConfigMEAs(CMCLayout* l) { return (i32)l->mea.entries.size(); }
API i32 CMCLayout_GetRelativeChannelPosX(CMCLayout* l, i32 mea, uint16_t hwid) { int x, y; return l->Pos(mea, hwid, x, y) ? x : -1; }
API i32 CMCLayout_GetRelativeChannelPosY(CMCLayout* l, i32 mea, uint16_t hwid) { int x, y; return l->Pos(mea, hwid, x, y) ? y : -1; }
API CMCLayout::CConfiguration* CMCLayout_GetMeaConfig(CMCLayout* l) { return &l->mea; }
API CMCLayout::CConfiguration* CMCLayout_GetAmplConfig(CMCLayout* l) { return &l->ampl; }
API CMCLayout::CConfiguration* CMCLayout_GetHwConfig(CMCLayout* l) { return &l->hw; }
API i32 CMCLayout_GetMeaNumber(CMCLayout* l, uint16_t hwid) { return l->MeaNumber(hwid); }
API i32 CMCLayout_GetMeaSubType(CMCLayout* l, uint16_t hwid) { return l->SubType(hwid); }

API i32 CAvailTypes_GetAvailTypeIndex(CMCLayout::CAvailTypes* a, const char* name) {
    for (size_t i = 0; i < a->names.size(); i++)
        if (a->names[i] == name) return (i32)i;
    return -1;
}
API i32 CAvailTypes_GetAvailOffsetAsInt(CMCLayout::CAvailTypes* a, i32 t, i32 o) { return a->Offset(t, o); }
API i32 CAvailTypes_GetAvailOffsetIndex(CMCLayout::CAvailTypes* a, i32 t, i32 offset) {
    for (i32 o = 0; a->Offset(t, o) >= 0; o++)
        if (a->Offset(t, o) == offset) return o;
    return -1;
}

API CMCLayout::CAvailTypes* CConfiguration_GetAvail(CMCLayout::CConfiguration* c) { return &c->avail; }
API i32 CConfiguration_GetNumberOfLayouts(CMCLayout::CConfiguration* c) { return (i32)c->entries.size(); }
API void CConfiguration_AddNewType(CMCLayout::CConfiguration* c, i32 type, i32 offset) { c->entries.push_back({type, offset}); }
API void CConfiguration_ChangeType(CMCLayout::CConfiguration* c, i32 i, i32 type) { if (c->In(i)) c->entries[i].first = type; }
API void CConfiguration_ChangeTypeOffset(CMCLayout::CConfiguration* c, i32 i, i32 offset) { if (c->In(i)) c->entries[i].second = offset; }
API void CConfiguration_RemoveType(CMCLayout::CConfiguration* c, i32 i) { if (c->In(i)) c->entries.erase(c->entries.begin() + i); }
API void CConfiguration_RemoveAll(CMCLayout::CConfiguration* c) { c->entries.clear(); }
// Moves entry i by direction places (-1 up, 1 down) when both places exist.
API void CConfiguration_MoveType(CMCLayout::CConfiguration* c, i32 i, i32 direction) {
    if (c->In(i) && c->In(i + direction)) std::swap(c->entries[i], c->entries[i + direction]);
}
API i32 CConfiguration_GetSelectedTypeIndex(CMCLayout::CConfiguration* c, i32 i) { return c->In(i) ? c->entries[i].first : -1; }
API i32 CConfiguration_GetSelectedOffsetIndex(CMCLayout::CConfiguration* c, i32 i) { return c->In(i) ? c->entries[i].second : -1; }
API i32 CConfiguration_GetSelectedOffsetAsInt(CMCLayout::CConfiguration* c, i32 i) {
    return c->In(i) ? c->avail.Offset(c->entries[i].first, c->entries[i].second) : -1;
}
