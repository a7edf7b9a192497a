/* Stand-in for CED's native SON64 library (ceds64int): the S64* functions that 007_SelsaVel's CED64LibNet
 * calls, over a file layout of its own (not CED's SON format). A file is held in memory while open and written
 * whole on S64Create and S64Close; S64Open reads it back.
 *
 * File layout (numbers in the machine's little-endian byte order; string = int32 length, then the bytes):
 *   char magic[4] "S64S"; int32 version (1: small .smr file, 2: big .smrx file); double seconds per tick;
 *   int32 nChans; 5 file comments (string);
 *   then nChans channel records, channels numbered 1..nChans (as the callers number them):
 *     int32 kind (0 off, 1 Adc, 2 EventFall, 3 EventRise, 4 EventBoth/level, 5 Marker, 6 AdcMark, 7 RealMark,
 *     8 TextMark); int32 deleted; int32 rows; int32 cols; int32 initial level;
 *     int64 divide (ticks per sample); double ideal rate; double scale; double offset; double yLow; double yHigh;
 *     string title; string units; string comment; int64 item count; int64 byte count; the items:
 *       Adc: blocks of contiguous samples: int64 first sample time, int32 n, int16 samples[n] (count = blocks)
 *       events (2..4): int64 time
 *       Marker: int64 time, uint8 codes[4], 4 zero bytes
 *       AdcMark/RealMark/TextMark: the Marker item, then rows*cols values of int16 / float / char
 * Times are in ticks; items of a channel are written in time order. Error returns are negative.
 * Masks (S64*Mask*) are process-wide: a mode and a column each; no call sets mask codes, so every mask takes
 * every code and the reading calls need not filter by it. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <math.h>

enum { NO_FILE = -1, NO_MEMORY = -8, NO_CHANNEL = -9, CHANNEL_USED = -10, CHANNEL_TYPE = -11,
       BAD_READ = -17, BAD_WRITE = -18, READ_ONLY = -21, BAD_PARAM = -22, OVER_WRITE = -23 };
#define MAXFILES 64
#define NCOMMENTS 5
#define NMASKS 8

typedef struct { long long t; unsigned char code[4]; } S64Marker;
typedef struct {
    int kind, deleted, rows, cols, level;
    long long div; double rate, scale, offset, ylo, yhi;
    char *title, *units, *comment;
    long long n, len, cap, last; /* items, bytes used, bytes allocated, offset of the last Adc block */
    unsigned char *data;
} Chan;
typedef struct { int used, ro, version, nChans; double tb; char *path; char *comment[NCOMMENTS]; Chan *ch; } File;

static File files[MAXFILES];
static int maskMode[NMASKS], maskCol[NMASKS];

static File *F(int fid) { return fid >= 0 && fid < MAXFILES && files[fid].used ? &files[fid] : NULL; }
static Chan *C(int fid, int chan) { File *f = F(fid); return f && chan >= 1 && chan <= f->nChans ? &f->ch[chan - 1] : NULL; }
/* a channel in use for setting its details; *err gets the reason when there is none */
static Chan *CU(int fid, int chan, int *err)
{
    File *f = F(fid); Chan *c = C(fid, chan);
    *err = !f ? NO_FILE : f->ro ? READ_ONLY : !c || !c->kind || c->deleted ? NO_CHANNEL : 0;
    return *err ? NULL : c;
}
static int setstr(char **d, const char *s) { free(*d); *d = strdup(s ? s : ""); return *d ? 0 : NO_MEMORY; }
static int getstr(const char *s, char *buf, int size)
{
    if (!buf || size < 1) return BAD_PARAM;
    snprintf(buf, size, "%s", s ? s : "");
    return (int)strlen(buf);
}
static int itemsize(const Chan *c)
{
    int v = c->rows * c->cols;
    switch (c->kind) {
    case 1: return 2;
    case 2: case 3: case 4: return 8;
    case 5: return 16;
    case 6: return 16 + 2 * v;
    case 7: return 16 + 4 * v;
    case 8: return 16 + v;
    }
    return 0;
}
static int put(Chan *c, const void *p, long long size)
{
    if (c->len + size > c->cap) {
        long long cap = c->cap ? c->cap : 1024;
        while (cap < c->len + size) cap *= 2;
        unsigned char *d = realloc(c->data, cap);
        if (!d) return NO_MEMORY;
        c->data = d; c->cap = cap;
    }
    if (p) memcpy(c->data + c->len, p, size); else memset(c->data + c->len, 0, size);
    c->len += size;
    return 0;
}
static long long blockT(const Chan *c, long long off) { long long t; memcpy(&t, c->data + off, 8); return t; }
static int blockN(const Chan *c, long long off) { int n; memcpy(&n, c->data + off + 8, 4); return n; }
/* time of the last item (Adc: of the last sample), -1 when empty */
static long long lastTime(const Chan *c)
{
    if (!c->n) return -1;
    if (c->kind == 1) return blockT(c, c->last) + (blockN(c, c->last) - 1) * c->div;
    return blockT(c, c->len - itemsize(c));
}
static void clearData(Chan *c) { free(c->data); c->data = NULL; c->n = c->len = c->cap = c->last = 0; }
static void freeFile(File *f)
{
    for (int i = 0; i < f->nChans && f->ch; i++) {
        clearData(&f->ch[i]); free(f->ch[i].title); free(f->ch[i].units); free(f->ch[i].comment);
    }
    for (int i = 0; i < NCOMMENTS; i++) free(f->comment[i]);
    free(f->ch); free(f->path);
    memset(f, 0, sizeof(File));
}
static File *newFile(int *fid)
{
    for (int i = 0; i < MAXFILES; i++)
        if (__sync_bool_compare_and_swap(&files[i].used, 0, 1)) { *fid = i; return &files[i]; }
    return NULL;
}

/* writing and reading the layout; with f NULL, wr only counts bytes */
static long long counted;
static int wr(FILE *f, const void *p, long long n) { counted += n; return !f || fwrite(p, 1, n, f) == (size_t)n; }
static int wrs(FILE *f, const char *s) { int n = s ? (int)strlen(s) : 0; return wr(f, &n, 4) && wr(f, s ? s : "", n); }
#define W(x) wr(f, &(x), sizeof(x))
static int save(File *fp, FILE *f)
{
    counted = 0;
    int ok = wr(f, "S64S", 4) && W(fp->version) && W(fp->tb) && W(fp->nChans);
    for (int i = 0; i < NCOMMENTS; i++) ok = ok && wrs(f, fp->comment[i]);
    for (int i = 0; i < fp->nChans; i++) {
        Chan *c = &fp->ch[i];
        ok = ok && W(c->kind) && W(c->deleted) && W(c->rows) && W(c->cols) && W(c->level) && W(c->div) && W(c->rate)
            && W(c->scale) && W(c->offset) && W(c->ylo) && W(c->yhi) && wrs(f, c->title) && wrs(f, c->units)
            && wrs(f, c->comment) && W(c->n) && W(c->len) && wr(f, c->data, c->len);
    }
    return ok ? 0 : BAD_WRITE;
}
static int saveFile(File *fp)
{
    FILE *f = fopen(fp->path, "wb");
    if (!f) return BAD_WRITE;
    int r = save(fp, f);
    return fclose(f) || r ? BAD_WRITE : 0;
}
static int rd(FILE *f, void *p, long long n) { return n >= 0 && fread(p, 1, n, f) == (size_t)n; }
static int rds(FILE *f, char **s)
{
    int n;
    if (!rd(f, &n, 4) || n < 0 || !(*s = calloc(n + 1, 1))) return 0;
    return rd(f, *s, n);
}
#define R(x) rd(f, &(x), sizeof(x))
static int load(File *fp, FILE *f)
{
    char magic[4];
    if (!rd(f, magic, 4) || memcmp(magic, "S64S", 4) || !R(fp->version) || !R(fp->tb) || !R(fp->nChans)
        || fp->nChans < 1 || !(fp->ch = calloc(fp->nChans, sizeof(Chan)))) return 0;
    for (int i = 0; i < NCOMMENTS; i++) if (!rds(f, &fp->comment[i])) return 0;
    for (int i = 0; i < fp->nChans; i++) {
        Chan *c = &fp->ch[i];
        long long len;
        if (!(R(c->kind) && R(c->deleted) && R(c->rows) && R(c->cols) && R(c->level) && R(c->div) && R(c->rate)
              && R(c->scale) && R(c->offset) && R(c->ylo) && R(c->yhi) && rds(f, &c->title) && rds(f, &c->units)
              && rds(f, &c->comment) && R(c->n) && R(len)) || len < 0 || put(c, NULL, len) || !rd(f, c->data, len))
            return 0;
        if (c->kind == 1)   /* find the last block */
            for (long long off = 0, k = 0; k < c->n; k++, off += 12 + 2LL * blockN(c, off)) c->last = off;
    }
    return 1;
}

/* ---- files ---- */
int S64Create(const char *name, int nChans, int nBig)
{
    int fid;
    if (!name || nChans < 1) return BAD_PARAM;
    File *fp = newFile(&fid);
    if (!fp) return NO_MEMORY;
    if (nBig < 0) { const char *dot = strrchr(name, '.'); nBig = dot && !strcasecmp(dot, ".smrx"); }
    fp->version = nBig ? 2 : 1; fp->tb = 1e-6; fp->nChans = nChans;
    fp->path = strdup(name); fp->ch = calloc(nChans, sizeof(Chan));
    int r = fp->path && fp->ch ? saveFile(fp) : NO_MEMORY;
    if (r < 0) { freeFile(fp); return r; }
    return fid;
}
/* nFlag 0: read and write; otherwise read only */
int S64Open(const char *name, int nFlag)
{
    int fid;
    if (!name) return BAD_PARAM;
    FILE *f = fopen(name, "rb");
    if (!f) return NO_FILE;
    File *fp = newFile(&fid);
    if (!fp) { fclose(f); return NO_MEMORY; }
    int ok = load(fp, f);
    fclose(f);
    fp->path = strdup(name); fp->ro = nFlag != 0;
    if (!ok || !fp->path) { freeFile(fp); return BAD_READ; }
    return fid;
}
int S64Close(int fid)
{
    File *f = F(fid);
    if (!f) return NO_FILE;
    int r = f->ro ? 0 : saveFile(f);
    freeFile(f);
    return r;
}
int S64FileCount(void) { int n = 0; for (int i = 0; i < MAXFILES; i++) n += files[i].used; return n; }
int S64CloseAll(void)
{
    int r = 0;
    for (int i = 0; i < MAXFILES; i++) if (files[i].used) { int e = S64Close(i); if (e < 0) r = e; }
    return r;
}
/* 0: open for writing, 1: open read only */
int S64IsOpen(int fid) { File *f = F(fid); return f ? f->ro : NO_FILE; }
/* removes every data item, keeping the channels and their details */
int S64Empty(int fid)
{
    File *f = F(fid);
    if (!f) return NO_FILE;
    if (f->ro) return READ_ONLY;
    for (int i = 0; i < f->nChans; i++) clearData(&f->ch[i]);
    return 0;
}
int S64GetFileComment(int fid, int ind, char *buf, int size)
{
    File *f = F(fid);
    if (!f) return NO_FILE;
    if (ind < 0 || ind >= NCOMMENTS) return BAD_PARAM;
    return getstr(f->comment[ind], buf, size);
}
int S64SetFileComment(int fid, int ind, const char *s)
{
    File *f = F(fid);
    if (!f) return NO_FILE;
    if (f->ro) return READ_ONLY;
    if (ind < 0 || ind >= NCOMMENTS) return BAD_PARAM;
    return setstr(&f->comment[ind], s);
}
int S64GetFreeChan(int fid)
{
    File *f = F(fid);
    if (!f) return NO_FILE;
    for (int i = 0; i < f->nChans; i++) if (!f->ch[i].kind || f->ch[i].deleted) return i + 1;
    return NO_CHANNEL;
}
int S64MaxChans(int fid) { File *f = F(fid); return f ? f->nChans : NO_FILE; }
double S64GetTimeBase(int fid) { File *f = F(fid); return f ? f->tb : NO_FILE; }
int S64SetTimeBase(int fid, double secPerTick)
{
    File *f = F(fid);
    if (!f) return NO_FILE;
    if (f->ro) return READ_ONLY;
    if (!(secPerTick > 0)) return BAD_PARAM;
    f->tb = secPerTick;
    return 0;
}
long long S64SecsToTicks(int fid, double secs) { File *f = F(fid); return f ? llround(secs / f->tb) : NO_FILE; }
double S64TicksToSecs(int fid, long long ticks) { File *f = F(fid); return f ? ticks * f->tb : NO_FILE; }
int S64GetVersion(int fid) { File *f = F(fid); return f ? f->version : NO_FILE; }
/* the size of the file as it is (or will be) written */
long long S64FileSize(int fid) { File *f = F(fid); return !f ? NO_FILE : save(f, NULL) ? BAD_WRITE : counted; }
long long S64MaxTime(int fid)
{
    File *f = F(fid);
    if (!f) return NO_FILE;
    long long t = -1;
    for (int i = 0; i < f->nChans; i++) if (f->ch[i].kind && lastTime(&f->ch[i]) > t) t = lastTime(&f->ch[i]);
    return t;
}

/* ---- channel details ---- */
int S64ChanType(int fid, int chan) { Chan *c = C(fid, chan); return !c ? NO_CHANNEL : c->deleted ? 0 : c->kind; }
long long S64ChanDivide(int fid, int chan) { Chan *c = C(fid, chan); return c ? c->div : NO_CHANNEL; }
double S64GetIdealRate(int fid, int chan) { Chan *c = C(fid, chan); return c ? c->rate : NO_CHANNEL; }
/* returns the rate it replaces */
double S64SetIdealRate(int fid, int chan, double rate)
{
    int e; Chan *c = CU(fid, chan, &e);
    if (!c) return e;
    if (!(rate > 0)) return BAD_PARAM;
    double old = c->rate;
    c->rate = rate;
    return old;
}
int S64GetChanComment(int fid, int chan, char *buf, int size) { Chan *c = C(fid, chan); return c ? getstr(c->comment, buf, size) : NO_CHANNEL; }
int S64GetChanTitle(int fid, int chan, char *buf, int size) { Chan *c = C(fid, chan); return c ? getstr(c->title, buf, size) : NO_CHANNEL; }
int S64GetChanUnits(int fid, int chan, char *buf, int size) { Chan *c = C(fid, chan); return c ? getstr(c->units, buf, size) : NO_CHANNEL; }
int S64SetChanComment(int fid, int chan, const char *s) { int e; Chan *c = CU(fid, chan, &e); return c ? setstr(&c->comment, s) : e; }
int S64SetChanTitle(int fid, int chan, const char *s) { int e; Chan *c = CU(fid, chan, &e); return c ? setstr(&c->title, s) : e; }
int S64SetChanUnits(int fid, int chan, const char *s) { int e; Chan *c = CU(fid, chan, &e); return c ? setstr(&c->units, s) : e; }
int S64SetChanScale(int fid, int chan, double scale) { int e; Chan *c = CU(fid, chan, &e); if (c) c->scale = scale; return e; }
int S64SetChanOffset(int fid, int chan, double offset) { int e; Chan *c = CU(fid, chan, &e); if (c) c->offset = offset; return e; }
int S64SetChanYRange(int fid, int chan, double lo, double hi) { int e; Chan *c = CU(fid, chan, &e); if (c) { c->ylo = lo; c->yhi = hi; } return e; }
long long S64ChanMaxTime(int fid, int chan) { Chan *c = C(fid, chan); return c && c->kind ? lastTime(c) : NO_CHANNEL; }
int S64ItemSize(int fid, int chan) { Chan *c = C(fid, chan); return c && c->kind ? itemsize(c) : NO_CHANNEL; }
int S64ChanDelete(int fid, int chan)
{
    int e; Chan *c = CU(fid, chan, &e);
    if (c) c->deleted = 1;
    return e;
}
int S64ChanUndelete(int fid, int chan)
{
    File *f = F(fid); Chan *c = C(fid, chan);
    if (!f) return NO_FILE;
    if (f->ro) return READ_ONLY;
    if (!c || !c->kind || !c->deleted) return NO_CHANNEL;
    c->deleted = 0;
    return 0;
}

/* ---- channel set-up: a free (or deleted) channel gets its kind and a fresh state ---- */
static int setChan(int fid, int chan, int kind, double rate, long long div, int rows, int cols)
{
    File *f = F(fid); Chan *c = C(fid, chan);
    if (!f) return NO_FILE;
    if (f->ro) return READ_ONLY;
    if (!c) return NO_CHANNEL;
    if (c->kind && !c->deleted) return CHANNEL_USED;
    if (!(rate > 0) || div < 0 || rows < 1 || cols < 1) return BAD_PARAM;
    clearData(c);
    c->kind = kind; c->deleted = 0; c->rate = rate; c->div = div; c->rows = rows; c->cols = cols; c->level = 0;
    c->scale = 1; c->offset = 0; c->ylo = c->yhi = 0;
    return setstr(&c->title, "") | setstr(&c->units, "") | setstr(&c->comment, "");
}
int S64SetWaveChan(int fid, int chan, long long tDiv, int kind, double rate)
{
    if (kind != 1) return CHANNEL_TYPE;
    return tDiv < 1 ? BAD_PARAM : setChan(fid, chan, kind, rate, tDiv, 1, 1);
}
int S64SetEventChan(int fid, int chan, double rate, int kind)
{
    return kind < 2 || kind > 4 ? CHANNEL_TYPE : setChan(fid, chan, kind, rate, 0, 1, 1);
}
int S64SetLevelChan(int fid, int chan, double rate) { return setChan(fid, chan, 4, rate, 0, 1, 1); }
int S64SetInitLevel(int fid, int chan, int level)
{
    int e; Chan *c = CU(fid, chan, &e);
    if (!c) return e;
    if (c->kind != 4) return CHANNEL_TYPE;
    c->level = level;
    return 0;
}
int S64SetMarkerChan(int fid, int chan, double rate, int kind)
{
    return kind != 5 ? CHANNEL_TYPE : setChan(fid, chan, kind, rate, 0, 1, 1);
}
int S64SetTextMarkChan(int fid, int chan, double rate, int max) { return setChan(fid, chan, 8, rate, 0, max, 1); }
int S64SetExtMarkChan(int fid, int chan, double rate, int kind, int rows, int cols, long long tDiv)
{
    if (kind < 6 || kind > 8) return CHANNEL_TYPE;
    return tDiv < 0 ? BAD_PARAM : setChan(fid, chan, kind, rate, tDiv, rows, cols);
}

/* ---- masks ---- */
int S64GetMaskMode(int m) { return m >= 0 && m < NMASKS ? maskMode[m] : BAD_PARAM; }
int S64SetMaskMode(int m, int mode)
{
    if (m < 0 || m >= NMASKS || mode < 0 || mode > 1) return BAD_PARAM;
    maskMode[m] = mode;
    return 0;
}
int S64GetMaskCol(int m) { return m >= 0 && m < NMASKS ? maskCol[m] : BAD_PARAM; }
int S64SetMaskCol(int m, int col)
{
    if (m < 0 || m >= NMASKS || col < 0 || col > 3) return BAD_PARAM;
    maskCol[m] = col;
    return 0;
}
int S64ResetMask(int m)
{
    if (m < 0 || m >= NMASKS) return BAD_PARAM;
    maskMode[m] = maskCol[m] = 0;
    return 0;
}
int S64ResetAllMasks(void) { for (int m = 0; m < NMASKS; m++) S64ResetMask(m); return 0; }

/* ---- writing data ---- */
static Chan *forWrite(int fid, int chan, int kind, int *err)
{
    Chan *c = CU(fid, chan, err);
    if (c && (kind ? c->kind != kind : c->kind < 2 || c->kind > 4)) { *err = CHANNEL_TYPE; return NULL; }
    return c;
}
/* returns the time after the last sample written */
long long S64WriteWaveS(int fid, int chan, const short *data, int count, long long tFrom)
{
    int e; Chan *c = forWrite(fid, chan, 1, &e);
    if (!c) return e;
    if (count < 0 || tFrom < 0 || (count && !data)) return BAD_PARAM;
    if (!count) return tFrom;
    if (c->n && tFrom <= lastTime(c)) return OVER_WRITE;
    if (c->n && tFrom == lastTime(c) + c->div) {   /* continues the last block */
        int n = blockN(c, c->last) + count;
        if ((e = put(c, data, 2LL * count))) return e;
        memcpy(c->data + c->last + 8, &n, 4);
    } else {
        long long off = c->len;
        if ((e = put(c, &tFrom, 8)) || (e = put(c, &count, 4)) || (e = put(c, data, 2LL * count))) return e;
        c->last = off; c->n++;
    }
    return tFrom + count * c->div;
}
int S64WriteEvents(int fid, int chan, const long long *ticks, int count)
{
    int e; Chan *c = forWrite(fid, chan, 0, &e);
    if (!c) return e;
    if (count < 0 || (count && !ticks)) return BAD_PARAM;
    for (int i = 0; i < count; i++) {
        if (ticks[i] < 0) return BAD_PARAM;
        if (ticks[i] < lastTime(c)) return OVER_WRITE;
        if ((e = put(c, &ticks[i], 8))) return e;
        c->n++;
    }
    return 0;
}
static int putMark(Chan *c, const S64Marker *m)
{
    unsigned char head[16] = {0};
    if (m->t < 0) return BAD_PARAM;
    if (m->t < lastTime(c)) return OVER_WRITE;
    memcpy(head, &m->t, 8); memcpy(head + 8, m->code, 4);
    return put(c, head, 16);
}
int S64WriteMarkers(int fid, int chan, const S64Marker *m, int count)
{
    int e; Chan *c = forWrite(fid, chan, 5, &e);
    if (!c) return e;
    if (count < 0 || (count && !m)) return BAD_PARAM;
    for (int i = 0; i < count; i++) {
        if ((e = putMark(c, &m[i]))) return e;
        c->n++;
    }
    return 0;
}
/* one AdcMark item: the marker and count wave points (up to rows*cols; the rest are 0) */
int S64Write1WaveMark(int fid, int chan, const S64Marker *m, const short *data, int count)
{
    int e; Chan *c = forWrite(fid, chan, 6, &e);
    if (!c) return e;
    int points = c->rows * c->cols;
    if (!m || count < 0 || count > points || (count && !data)) return BAD_PARAM;
    if ((e = putMark(c, m)) || (e = put(c, data, 2LL * count)) || (e = put(c, NULL, 2LL * (points - count)))) return e;
    c->n++;
    return 0;
}

/* ---- reading data ---- */
/* the time of the n-th item (n >= 1) before tFrom and at or after tTo, going back; -1 if there are fewer */
long long S64PrevNTime(int fid, int chan, long long tFrom, long long tTo, int n, int mask, int asWave)
{
    Chan *c = C(fid, chan);
    if (!c || !c->kind) return NO_CHANNEL;
    if (n < 1) return BAD_PARAM;
    if (c->kind == 1) {   /* samples, from the last block back */
        long long offs[c->n ? c->n : 1], off = 0;
        for (long long k = 0; k < c->n; k++, off += 12 + 2LL * blockN(c, off)) offs[k] = off;
        for (long long k = c->n - 1; k >= 0; k--) {
            long long t0 = blockT(c, offs[k]);
            long long i = tFrom - 1 < t0 ? -1 : (tFrom - 1 - t0) / c->div;
            if (i >= blockN(c, offs[k])) i = blockN(c, offs[k]) - 1;
            for (; i >= 0 && t0 + i * c->div >= tTo; i--) if (--n == 0) return t0 + i * c->div;
        }
        return -1;
    }
    int size = itemsize(c);
    for (long long k = c->n - 1; k >= 0; k--) {
        long long t = blockT(c, k * size);
        if (t < tTo) break;
        if (t < tFrom && --n == 0) return t;
    }
    return -1;
}
/* contiguous samples of one block from the first sample at or after tFrom, before tUpto; the count read */
int S64ReadWaveS(int fid, int chan, short *data, int max, long long tFrom, long long tUpto, long long *tFirst, int mask)
{
    Chan *c = C(fid, chan);
    if (!c || !c->kind) return NO_CHANNEL;
    if (c->kind != 1) return CHANNEL_TYPE;
    if (max < 0 || !data || !tFirst) return BAD_PARAM;
    *tFirst = -1;
    for (long long k = 0, off = 0; k < c->n; k++, off += 12 + 2LL * blockN(c, off)) {
        long long t0 = blockT(c, off), n = blockN(c, off);
        long long i = tFrom <= t0 ? 0 : (tFrom - t0 + c->div - 1) / c->div, got = 0;
        if (i >= n) continue;
        if (t0 + i * c->div >= tUpto) return 0;
        *tFirst = t0 + i * c->div;
        for (; i < n && got < max && t0 + i * c->div < tUpto; i++, got++)
            memcpy(data + got, c->data + off + 12 + 2 * i, 2);
        return (int)got;
    }
    return 0;
}
/* up to max whole items (ItemSize bytes each) of a marker-type channel with times in [tFrom, tUpto) */
int S64ReadExtMarks(int fid, int chan, void *buf, int max, long long tFrom, long long tUpto, int mask)
{
    Chan *c = C(fid, chan);
    if (!c || !c->kind) return NO_CHANNEL;
    if (c->kind < 5) return CHANNEL_TYPE;
    if (max < 0 || !buf) return BAD_PARAM;
    int size = itemsize(c), got = 0;
    for (long long k = 0; k < c->n && got < max; k++) {
        long long t = blockT(c, k * size);
        if (t >= tUpto) break;
        if (t >= tFrom) memcpy((char *)buf + (long long)size * got++, c->data + k * size, size);
    }
    return got;
}
