/*
 * Stand-in for the maker's native audio device/DSP library "AudioEngine".
 * It is a null device, not a real one: capture sends a test tone, playback pulls every
 * source and discards the frames. Echo cancellation is a copy; the resampler is linear.
 * Only the entry points the managed side imports (ZaltaraAudio/src/Embedded) are here.
 *
 * Build: see build.sh (gcc -shared -fPIC -O2 -pthread ... -o libAudioEngine.so).
 */
#include <math.h>
#include <pthread.h>
#include <stdatomic.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { int32_t id; const char* name; bool isDefault; bool isSelected; } CAudioDevice;
typedef struct { int32_t sampleRate; int32_t numChannels; bool enableNoiseSuppression; int32_t noiseSuppressionLevel;
                 int32_t streamDelayMs; bool enableAEC; bool enableAutoGain; } APConfig;
typedef void     (*CaptureCallback)(void* device, void* pOutput, const void* pInput, uint32_t frameCount);
typedef uint64_t (*PlaybackCallback)(void* pFramesOut, uint64_t framesToRead, void* pUserData);
typedef void     (*NotificationCallback)(int32_t type);

/* A periodic worker: one thread, ticking every period until 'run' is cleared. */
typedef struct { pthread_t thread; atomic_int run; int32_t rate, ch; uint32_t period; } Worker;

static void next_tick(struct timespec* t, const Worker* w)
{
    t->tv_nsec += (long) ((int64_t) w->period * 1000000000LL / w->rate);
    while (t->tv_nsec >= 1000000000L) { t->tv_nsec -= 1000000000L; t->tv_sec++; }
    clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, t, NULL);
}

static bool worker_start(Worker* w, void* (*fn)(void*), int32_t rate, int32_t ch, uint32_t period)
{
    if (rate <= 0 || ch <= 0 || period == 0) return false;
    w->rate = rate; w->ch = ch; w->period = period;
    atomic_store(&w->run, 1);
    if (pthread_create(&w->thread, NULL, fn, w) != 0) { atomic_store(&w->run, 0); return false; }
    return true;
}

/* Joins the thread, so no callback runs after this returns. */
static void worker_stop(Worker* w)
{
    if (atomic_exchange(&w->run, 0)) pthread_join(w->thread, NULL);
}

static int debug;

/* ---- Devices: one null device in each list, in static storage ---- */

static CAudioDevice capDevices[1]  = { { 0, "Null Capture",  true, true } };
static CAudioDevice playDevices[1] = { { 0, "Null Playback", true, true } };

static void select_device(CAudioDevice* list, int32_t count, int32_t id)
{
    for (int32_t i = 0; i < count; i++)
        if (list[i].id == id)
            for (int32_t j = 0; j < count; j++) list[j].isSelected = (j == i);
}

static int32_t selected_device(const CAudioDevice* list, int32_t count)
{
    for (int32_t i = 0; i < count; i++) if (list[i].isSelected) return i;
    for (int32_t i = 0; i < count; i++) if (list[i].isDefault) return i;
    return -1;
}

EXPORT int32_t AudioDevicesList(CAudioDevice** cap, int32_t* capCount, CAudioDevice** play, int32_t* playCount, int32_t forceUpdate)
{
    (void) forceUpdate;
    *cap = capDevices;   *capCount = 1;
    *play = playDevices; *playCount = 1;
    return 0;
}

EXPORT int32_t GetSelectedCaptureDevice(void)       { return selected_device(capDevices, 1); }
EXPORT int32_t GetSelectedPlaybackDevice(void)      { return selected_device(playDevices, 1); }
EXPORT void    SetSelectedCaptureDevice(int32_t id)  { select_device(capDevices, 1, id); }
EXPORT void    SetSelectedPlaybackDevice(int32_t id) { select_device(playDevices, 1, id); }

/* ---- Capture: a 440 Hz tone, exactly one period per callback ---- */

static Worker capture;
static CaptureCallback captureCb;

static void* capture_loop(void* arg)
{
    Worker* w = arg;
    int16_t* buf = malloc((size_t) w->period * w->ch * sizeof(int16_t));
    double phase = 0, step = 2 * M_PI * 440.0 / w->rate;
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    while (buf && atomic_load(&w->run))
    {
        for (uint32_t i = 0; i < w->period; i++, phase += step)
            for (int32_t c = 0; c < w->ch; c++) buf[i * w->ch + c] = (int16_t) (3000 * sin(phase));
        phase = fmod(phase, 2 * M_PI);
        captureCb(NULL, NULL, buf, w->period);
        next_tick(&t, w);
    }
    free(buf);
    return NULL;
}

EXPORT bool AudioCaptureStart(int32_t rate, int32_t ch, uint32_t periodFrames, CaptureCallback cb, NotificationCallback nf)
{
    (void) nf;
    worker_stop(&capture);
    captureCb = cb;
    return cb != NULL && worker_start(&capture, capture_loop, rate, ch, periodFrames);
}

EXPORT void AudioCaptureStop(void) { worker_stop(&capture); }
EXPORT bool IsCapturing(void)      { return atomic_load(&capture.run) != 0; }

/* ---- Playback: sources pulled by the device thread, frames discarded ---- */

typedef struct Source
{
    struct Source* next;
    int32_t rate, ch;
    PlaybackCallback cb;
    void* userData;
    atomic_int speed;
    uint64_t pulled, underruns;
} Source;

static pthread_mutex_t sourcesLock = PTHREAD_MUTEX_INITIALIZER; /* held while a source callback runs */
static Source* sources;
static Worker playback;
static uint64_t playedFrames;

static void* playback_loop(void* arg)
{
    Worker* w = arg;
    int16_t* buf = NULL;
    size_t cap = 0;
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    while (atomic_load(&w->run))
    {
        pthread_mutex_lock(&sourcesLock);
        for (Source* s = sources; s; s = s->next)
        {
            int64_t pct = 100 + atomic_load(&s->speed);
            uint64_t frames = (uint64_t) w->period * s->rate * (pct > 0 ? pct : 0) / ((uint64_t) w->rate * 100);
            size_t samples = frames * s->ch;
            if (samples > cap)
            {
                int16_t* nb = realloc(buf, samples * sizeof(int16_t));
                if (!nb) continue;
                buf = nb; cap = samples;
            }
            uint64_t got = s->cb(buf, frames, s->userData);
            if (got < frames)
            {
                memset(buf + got * s->ch, 0, (frames - got) * s->ch * sizeof(int16_t));
                s->underruns++;
            }
            s->pulled += got;
        }
        pthread_mutex_unlock(&sourcesLock);
        playedFrames += w->period;
        next_tick(&t, w);
    }
    free(buf);
    return NULL;
}

EXPORT bool InitPlaybackDevice(int32_t rate, int32_t ch, uint32_t periodFrames, NotificationCallback nf)
{
    (void) nf;
    worker_stop(&playback);
    return worker_start(&playback, playback_loop, rate, ch, periodFrames);
}

EXPORT void DestroyPlaybackDevice(void) { worker_stop(&playback); }
EXPORT bool IsPlaying(void)             { return atomic_load(&playback.run) != 0; }

EXPORT void* AudioPlaybackStart(int32_t streamRate, int32_t streamCh, int32_t fmt, PlaybackCallback cb, void* userData)
{
    if (fmt != 2 || streamRate <= 0 || streamCh <= 0 || !cb) return NULL; /* s16 only */
    Source* s = calloc(1, sizeof(Source));
    if (!s) return NULL;
    s->rate = streamRate; s->ch = streamCh; s->cb = cb; s->userData = userData;
    pthread_mutex_lock(&sourcesLock);
    s->next = sources;
    sources = s;
    pthread_mutex_unlock(&sourcesLock);
    return s;
}

/* Taking sourcesLock waits for an in-flight callback, so none runs after this returns. */
EXPORT void AudioPlaybackStop(void* src)
{
    pthread_mutex_lock(&sourcesLock);
    for (Source** p = &sources; *p; p = &(*p)->next)
        if (*p == src) { *p = ((Source*) src)->next; break; }
    pthread_mutex_unlock(&sourcesLock);
    Source* s = src;
    if (debug) fprintf(stderr, "AudioEngine: source stopped, %llu frames pulled, %llu underruns\n",
                       (unsigned long long) s->pulled, (unsigned long long) s->underruns);
    free(s);
}

/* Called from inside the source's callback: no lock. */
EXPORT void SetPlaybackSpeed(void* src, int32_t speed) { atomic_store(&((Source*) src)->speed, speed); }

/* ---- Engine ---- */

static void* aecHandle;

EXPORT int32_t AudioInit(void* aec, int32_t enableDebug)
{
    aecHandle = aec; /* kept, never used: the null device has no echo to feed */
    debug = enableDebug;
    return 0;
}

/* Runs after AecDestroy: does not touch aecHandle. Sources stay owned by their players. */
EXPORT void AudioDestroy(void)
{
    worker_stop(&capture);
    worker_stop(&playback);
    if (debug) fprintf(stderr, "AudioEngine: destroyed, %llu device frames played\n", (unsigned long long) playedFrames);
    aecHandle = NULL;
}

/* ---- DSP: echo cancellation copies its input ---- */

static int32_t aecFrameCount;

EXPORT void* AecInit(APConfig cfg)
{
    APConfig* a = malloc(sizeof(APConfig));
    if (a) *a = cfg;
    aecFrameCount = cfg.sampleRate / 100;
    return a;
}

EXPORT void AecDestroy(void* aec) { free(aec); }

EXPORT void aec_process_capture_i16(void* aec, const int16_t* src, int16_t* dst, int32_t numFrames)
{
    int32_t ch = aec ? ((APConfig*) aec)->numChannels : 1;
    memmove(dst, src, (size_t) numFrames * ch * sizeof(int16_t));
}

EXPORT void aec_process_render_i16(void* aec, int16_t* src, int16_t* dst, int32_t numFrames) { (void) aec; (void) src; (void) dst; (void) numFrames; }
EXPORT void aec_reset(void* aec) { (void) aec; }
EXPORT int32_t captureAEC_FrameCount(void) { return aecFrameCount; }

/* ---- Linear s16 resampler ---- */

typedef struct { int32_t ch, rateIn, rateOut; } Resampler;

EXPORT void* NewResampler(int32_t sampleFormat, int32_t ch, int32_t rateIn, int32_t rateOut)
{
    if (sampleFormat != 2 || ch <= 0 || rateIn <= 0 || rateOut <= 0) return NULL;
    Resampler* r = malloc(sizeof(Resampler));
    if (r) { r->ch = ch; r->rateIn = rateIn; r->rateOut = rateOut; }
    return r;
}

EXPORT void* ResamplerDestroy(void* r) { free(r); return NULL; }

EXPORT int32_t ResamplerSetRates(void* p, int32_t rateIn, int32_t rateOut)
{
    Resampler* r = p;
    if (rateIn <= 0 || rateOut <= 0) return -1;
    r->rateIn = rateIn; r->rateOut = rateOut;
    return 0;
}

EXPORT uint64_t ResamplerInputFramesNeeded(void* p, uint64_t framesOut)
{
    Resampler* r = p;
    return (framesOut * r->rateIn + r->rateOut - 1) / r->rateOut;
}

/* Writes exactly framesOut frames, interpolating between neighbouring input frames. */
EXPORT void ResamplerProcessFrames(void* p, const void* in, uint64_t framesIn, void* out, uint64_t framesOut)
{
    const Resampler* r = p;
    const int16_t* src = in;
    int16_t* dst = out;
    for (uint64_t i = 0; i < framesOut; i++)
    {
        double pos = (double) i * r->rateIn / r->rateOut;
        uint64_t a = (uint64_t) pos;
        double f = pos - a;
        if (framesIn == 0) { memset(dst + i * r->ch, 0, r->ch * sizeof(int16_t)); continue; }
        if (a >= framesIn) { a = framesIn - 1; f = 0; }
        uint64_t b = a + 1 < framesIn ? a + 1 : a;
        for (int32_t c = 0; c < r->ch; c++)
            dst[i * r->ch + c] = (int16_t) lrint(src[a * r->ch + c] * (1 - f) + src[b * r->ch + c] * f);
    }
}
