// Stand-in for the native half of 002 TalvaBex (BranelorNexLib's NEX file and variable classes).
// It writes .nex files in the published NEX v1 layout, little-endian, packed:
//   file header (544 bytes): "NEX1", version 104, comment[256], frequency (double), beg, end,
//     number of variables, next file header (0), padding[256];
//   one variable header (208 bytes) per variable: type (0 neuron, 1 event, 2 interval, 3 waveform,
//     5 continuous, 6 marker), version 102, name[64], data offset, count, wire, unit, gain, filter,
//     xPos, yPos, wFrequency, ADtoMV (doubles), nPointsWave, nMarkers, markerLength, MVOffset
//     (double), padding[60];
//   then each variable's data at its offset: neuron/event int32 timestamps; interval int32 starts
//   then int32 ends; waveform int32 timestamps then count*nPointsWave int16 values; continuous
//   int32 fragment timestamps, int32 index of each fragment's first sample, then nPointsWave
//   (all samples) int16 values; marker int32 timestamps then per field name[64] and count values
//   of markerLength chars.
// Timestamps are kept in the variable's own timestamp frequency and converted to the file's
// frequency when the variable is saved. The members are exported with extern "C" under the names
// 002's NativeMethods declares; "new" and "delete" get their symbol names through asm labels.
#include <cerrno>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <new>
#include <string>
#include <vector>

namespace BranelorNexLib
{
#pragma pack(push, 1)
struct NexFileHeader
{
    char magic[4];
    int version;
    char comment[256];
    double frequency;
    int beg, end, numVars, nextFileHeader;
    char padding[256];
};
struct NexVarHeader
{
    int type, version;
    char name[64];
    int dataOffset, count, wireNumber, unitNumber, gain, filter;
    double xPos, yPos, wFrequency, adToMv;
    int nPointsWave, nMarkers, markerLength;
    double mvOffset;
    char padding[60];
};
#pragma pack(pop)
static_assert(sizeof(NexFileHeader) == 544 && sizeof(NexVarHeader) == 208, "NEX v1 header sizes");

// What a variable holds; the variable object itself only points to it.
struct VariableData
{
    NexVarHeader header;
    double tsFrequency;
    std::vector<int> timestamps, ends, fragmentStarts;
    std::vector<short> values;
};

class INexFileVariable
{
public:
    INexFileVariable(int type, const char* name, double tsFrequency) : d(new VariableData())
    {
        std::memset(&d->header, 0, sizeof(NexVarHeader));
        d->header.type = type;
        d->header.version = 102;
        std::strncpy(d->header.name, name, sizeof(d->header.name));
        d->header.adToMv = 1;
        d->tsFrequency = tsFrequency;
    }
    ~INexFileVariable() { delete d; }
    double GetTimestampFrequency() const { return d->tsFrequency; }
    void AddTimestamp(int ts) { d->timestamps.push_back(ts); }
    void AddTimestampInSeconds(double s) { AddTimestamp((int)std::llround(s * d->tsFrequency)); }
    void AddTimestampRange(const int* ts, int n) { d->timestamps.insert(d->timestamps.end(), ts, ts + n); }
    VariableData* d;
};

struct Neuron : INexFileVariable { Neuron(const char* n, double f) : INexFileVariable(0, n, f) {} };
struct Event : INexFileVariable { Event(const char* n, double f) : INexFileVariable(1, n, f) {} };
struct Interval : INexFileVariable
{
    Interval(const char* n, double f) : INexFileVariable(2, n, f) {}
    void AddTimestampInterval(int start, int end)
    {
        d->timestamps.push_back(start);
        d->ends.push_back(end);
    }
    void AddTimestampIntervalRange(const int* starts, const int* ends, int n)
    {
        for (int i = 0; i < n; i++)
            AddTimestampInterval(starts[i], ends[i]);
    }
};
struct Waveform : INexFileVariable
{
    Waveform(const char* n, double f) : INexFileVariable(3, n, f) {}
    // Each waveform is stored with nPointsWave values: longer ones are cut, shorter ones end in zeros.
    void AddWaveform(int ts, const short* v, int n)
    {
        int points = d->header.nPointsWave;
        d->timestamps.push_back(ts);
        size_t at = d->values.size();
        d->values.resize(at + points);
        std::memcpy(d->values.data() + at, v, sizeof(short) * (n < points ? n : points));
    }
};
struct Continuous : INexFileVariable
{
    Continuous(const char* n, double f) : INexFileVariable(5, n, f) {}
    void AddSignalFragment(int ts, const short* v, int n)
    {
        d->timestamps.push_back(ts);
        d->fragmentStarts.push_back((int)d->values.size());
        d->values.insert(d->values.end(), v, v + n);
    }
    void ContinueCurrentSignalFragment(const short* v, int n) { d->values.insert(d->values.end(), v, v + n); }
    int GetSamplePoints() const { return (int)d->values.size(); }
};
struct Marker : INexFileVariable { Marker(const char* n, double f) : INexFileVariable(6, n, f) {} };

struct FileData
{
    std::string path;
    FILE* file;
    NexFileHeader header;
    std::vector<NexVarHeader> headers;
    std::vector<std::vector<char>> data;
};

class NexFile
{
public:
    NexFile(const char* path, double tsFrequency) : d(new FileData())
    {
        d->path = path;
        d->file = nullptr;
        std::memset(&d->header, 0, sizeof(NexFileHeader));
        std::memcpy(d->header.magic, "NEX1", 4);
        d->header.version = 104;
        d->header.frequency = tsFrequency;
    }
    ~NexFile()
    {
        if (d->file)
            std::fclose(d->file);
        delete d;
    }
    void SetTimestampStart(int ts) { d->header.beg = ts; }
    void SetTimestampEnd(int ts) { d->header.end = ts; }
    void SetVariableNumber(int n) { d->headers.reserve(n > 0 ? n : 0); }
    // 0 when the file is open for writing, 1 when access is denied, 2 for any other failure.
    int Open()
    {
        d->file = std::fopen(d->path.c_str(), "wb");
        if (d->file)
            return 0;
        return errno == EACCES || errno == EPERM || errno == EROFS ? 1 : 2;
    }
    // Copies the variable's header and data, its timestamps converted to the file's frequency.
    void SaveVariable(const INexFileVariable* variable)
    {
        const VariableData* v = variable->d;
        double scale = d->header.frequency / v->tsFrequency;
        auto toFile = [scale](int ts) { return (int)std::llround(ts * scale); };
        NexVarHeader h = v->header;
        h.count = (int)v->timestamps.size();
        if (h.type == 5)
            h.nPointsWave = (int)v->values.size();
        std::vector<char> blob;
        auto put = [&blob](const void* p, size_t n) { blob.insert(blob.end(), (const char*)p, (const char*)p + n); };
        for (int ts : v->timestamps)
        {
            int t = toFile(ts);
            put(&t, 4);
        }
        for (int ts : v->ends)
        {
            int t = toFile(ts);
            put(&t, 4);
        }
        if (h.type == 5)
            put(v->fragmentStarts.data(), 4 * v->fragmentStarts.size());
        put(v->values.data(), sizeof(short) * v->values.size());
        d->headers.push_back(h);
        d->data.push_back(blob);
    }
    // Writes the file header, the variable headers with their data offsets, then the data.
    void Close()
    {
        if (!d->file)
            return;
        d->header.numVars = (int)d->headers.size();
        int offset = (int)(sizeof(NexFileHeader) + sizeof(NexVarHeader) * d->headers.size());
        for (size_t i = 0; i < d->headers.size(); i++)
        {
            d->headers[i].dataOffset = offset;
            offset += (int)d->data[i].size();
        }
        std::fwrite(&d->header, sizeof(NexFileHeader), 1, d->file);
        std::fwrite(d->headers.data(), sizeof(NexVarHeader), d->headers.size(), d->file);
        for (auto& blob : d->data)
            std::fwrite(blob.data(), 1, blob.size(), d->file);
        std::fclose(d->file);
        d->file = nullptr;
    }
    FileData* d;
};
}

using namespace BranelorNexLib;
static_assert(sizeof(Continuous) <= 24 && sizeof(NexFile) <= 8, "the wrappers allocate 24 and 8 bytes");
#define EXPORT extern "C" __attribute__((visibility("default")))

EXPORT void* nex_new(size_t size) __asm__("new");
EXPORT void nex_delete(void* p, size_t size) __asm__("delete");
EXPORT void* nex_new(size_t size) { return ::operator new(size); }
EXPORT void nex_delete(void* p, size_t size) { ::operator delete(p, size); }

// Neuron
EXPORT Neuron* Neuron_ctor(Neuron* p, const char* name, double f) { return new (p) Neuron(name, f); }
EXPORT void Neuron_dtor(Neuron* p) { p->~Neuron(); }
EXPORT void Neuron_AddTimestamp(Neuron* p, int ts) { p->AddTimestamp(ts); }
EXPORT void Neuron_AddTimestampRange(Neuron* p, const int* ts, int n) { p->AddTimestampRange(ts, n); }
EXPORT void Neuron_AddTimestampInSeconds(Neuron* p, double s) { p->AddTimestampInSeconds(s); }
EXPORT int Neuron_GetWireNumber(Neuron* p) { return p->d->header.wireNumber; }
EXPORT void Neuron_SetWireNumber(Neuron* p, int v) { p->d->header.wireNumber = v; }
EXPORT int Neuron_GetUnitNumber(Neuron* p) { return p->d->header.unitNumber; }
EXPORT void Neuron_SetUnitNumber(Neuron* p, int v) { p->d->header.unitNumber = v; }
EXPORT int Neuron_GetGain(Neuron* p) { return p->d->header.gain; }
EXPORT void Neuron_SetGain(Neuron* p, int v) { p->d->header.gain = v; }
EXPORT int Neuron_GetFilter(Neuron* p) { return p->d->header.filter; }
EXPORT void Neuron_SetFilter(Neuron* p, int v) { p->d->header.filter = v; }
EXPORT double Neuron_GetXPos(Neuron* p) { return p->d->header.xPos; }
EXPORT void Neuron_SetXPos(Neuron* p, double v) { p->d->header.xPos = v; }
EXPORT double Neuron_GetYPos(Neuron* p) { return p->d->header.yPos; }
EXPORT void Neuron_SetYPos(Neuron* p, double v) { p->d->header.yPos = v; }
// Event
EXPORT Event* Event_ctor(Event* p, const char* name, double f) { return new (p) Event(name, f); }
EXPORT void Event_dtor(Event* p) { p->~Event(); }
EXPORT void Event_AddTimestamp(Event* p, int ts) { p->AddTimestamp(ts); }
EXPORT void Event_AddTimestampRange(Event* p, const int* ts, int n) { p->AddTimestampRange(ts, n); }
EXPORT void Event_AddTimestampInSeconds(Event* p, double s) { p->AddTimestampInSeconds(s); }
// Interval
EXPORT Interval* Interval_ctor(Interval* p, const char* name, double f) { return new (p) Interval(name, f); }
EXPORT void Interval_dtor(Interval* p) { p->~Interval(); }
EXPORT void Interval_AddTimestampInterval(Interval* p, int start, int end) { p->AddTimestampInterval(start, end); }
EXPORT void Interval_AddTimestampIntervalRange(Interval* p, const int* starts, const int* ends, int n) { p->AddTimestampIntervalRange(starts, ends, n); }
EXPORT void Interval_AddTimestampIntervalInSeconds(Interval* p, double start, double end)
{
    double f = p->GetTimestampFrequency();
    p->AddTimestampInterval((int)std::llround(start * f), (int)std::llround(end * f));
}
// Waveform
EXPORT Waveform* Waveform_ctor(Waveform* p, const char* name, double f) { return new (p) Waveform(name, f); }
EXPORT void Waveform_dtor(Waveform* p) { p->~Waveform(); }
EXPORT void Waveform_AddWaveform(Waveform* p, int ts, const short* v, int n) { p->AddWaveform(ts, v, n); }
EXPORT int Waveform_GetWireNumber(Waveform* p) { return p->d->header.wireNumber; }
EXPORT void Waveform_SetWireNumber(Waveform* p, int v) { p->d->header.wireNumber = v; }
EXPORT int Waveform_GetUnitNumber(Waveform* p) { return p->d->header.unitNumber; }
EXPORT void Waveform_SetUnitNumber(Waveform* p, int v) { p->d->header.unitNumber = v; }
EXPORT double Waveform_GetMilliVoltOffset(Waveform* p) { return p->d->header.mvOffset; }
EXPORT void Waveform_SetMilliVoltOffset(Waveform* p, double v) { p->d->header.mvOffset = v; }
EXPORT double Waveform_GetADtoMilliVolt(Waveform* p) { return p->d->header.adToMv; }
EXPORT void Waveform_SetADtoMilliVolt(Waveform* p, double v) { p->d->header.adToMv = v; }
EXPORT int Waveform_GetWaveformSamplePoints(Waveform* p) { return p->d->header.nPointsWave; }
EXPORT void Waveform_SetWaveformSamplePoints(Waveform* p, int v) { p->d->header.nPointsWave = v; }
EXPORT double Waveform_GetWaveformFrequency(Waveform* p) { return p->d->header.wFrequency; }
EXPORT void Waveform_SetWaveformFrequency(Waveform* p, double v) { p->d->header.wFrequency = v; }
// Continuous
EXPORT Continuous* Continuous_ctor(Continuous* p, const char* name, double f) { return new (p) Continuous(name, f); }
EXPORT void Continuous_dtor(Continuous* p) { p->~Continuous(); }
EXPORT void Continuous_AddSignalFragment(Continuous* p, int ts, const short* v, int n) { p->AddSignalFragment(ts, v, n); }
EXPORT void Continuous_ContinueCurrentSignalFragment(Continuous* p, const short* v, int n) { p->ContinueCurrentSignalFragment(v, n); }
EXPORT double Continuous_GetMilliVoltOffset(Continuous* p) { return p->d->header.mvOffset; }
EXPORT void Continuous_SetMilliVoltOffset(Continuous* p, double v) { p->d->header.mvOffset = v; }
EXPORT double Continuous_GetADtoMilliVolt(Continuous* p) { return p->d->header.adToMv; }
EXPORT void Continuous_SetADtoMilliVolt(Continuous* p, double v) { p->d->header.adToMv = v; }
EXPORT int Continuous_GetSamplePoints(Continuous* p) { return p->GetSamplePoints(); }
EXPORT double Continuous_GetSampleFrequency(Continuous* p) { return p->d->header.wFrequency; }
EXPORT void Continuous_SetSampleFrequency(Continuous* p, double v) { p->d->header.wFrequency = v; }
// Marker
EXPORT Marker* Marker_ctor(Marker* p, const char* name, double f) { return new (p) Marker(name, f); }
EXPORT void Marker_dtor(Marker* p) { p->~Marker(); }
EXPORT int Marker_GetValuesPerMarker(Marker* p) { return p->d->header.nMarkers; }
// Any variable
EXPORT double INexFileVariable_GetTimestampFrequency(INexFileVariable* p) { return p->GetTimestampFrequency(); }
// NexFile
EXPORT NexFile* NexFile_ctor(NexFile* p, const char* path, double f) { return new (p) NexFile(path, f); }
EXPORT void NexFile_SetTimestampStart(NexFile* p, int ts) { p->SetTimestampStart(ts); }
EXPORT void NexFile_SetTimestampEnd(NexFile* p, int ts) { p->SetTimestampEnd(ts); }
EXPORT void NexFile_SetVariableNumber(NexFile* p, int n) { p->SetVariableNumber(n); }
EXPORT int NexFile_Open(NexFile* p) { return p->Open(); }
EXPORT void NexFile_Close(NexFile* p) { p->Close(); }
EXPORT void NexFile_dtor(NexFile* p) { p->~NexFile(); }
EXPORT void NexFile_SaveFileVariable(NexFile* p, INexFileVariable* v) { p->SaveVariable(v); }
