/* Stand-in for the handheld's coredll.dll: its wave output device and its local heap, with only the
 * functions that RWaveOut and RMemAlloc import. There is no sound card here: a buffer "plays" for
 * its length at the opened byte rate, and its bytes are appended to the file named by the
 * environment variable WAVEOUT_FILE when it is set. Built as libcoredll.so beside the program. */
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/mman.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define WHDR_DONE 1
#define WHDR_PREPARED 2
#define MM_WOM_DONE 0x3BD
#define LMEM_ZEROINIT 0x40

/* WAVEFORMATEX as RWaveOut declares it. */
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample;
} waveformat_t;

/* The 32-bit device's WAVEHDR, as RSoundPlayer writes it. */
typedef struct {
    uint32_t lpData, dwBufferLength, dwBytesRecorded, dwUser, dwFlags;
} wavehdr_t;

/* The "window" is MessageWindow.Hwnd: a function that hands the message to its WndProc. */
typedef void (*hwnd_t)(int msg, void *lparam);

typedef struct {
    uint32_t byteRate;
    hwnd_t window;
} waveout_t;

int waveOutOpen(waveout_t **phwo, uint32_t device, const waveformat_t *fmt, hwnd_t callback,
                uint32_t instance, uint32_t flags) {
    if (phwo == NULL || fmt == NULL)
        return MMSYSERR_INVALPARAM;
    if (fmt->wFormatTag != 1 || fmt->wBitsPerSample != 8 || fmt->nAvgBytesPerSec == 0)
        return WAVERR_BADFORMAT;
    waveout_t *hwo = calloc(1, sizeof(waveout_t));
    hwo->byteRate = fmt->nAvgBytesPerSec;
    hwo->window = callback;
    *phwo = hwo;
    return MMSYSERR_NOERROR;
}

int waveOutPrepareHeader(waveout_t *hwo, wavehdr_t *hdr, uint32_t size) {
    hdr->dwFlags |= WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

int waveOutUnprepareHeader(waveout_t *hwo, wavehdr_t *hdr, uint32_t size) {
    hdr->dwFlags &= ~WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

/* Plays one buffer to its end, then reports it done, as the device does once it has played it. */
int waveOutWrite(waveout_t *hwo, wavehdr_t *hdr, uint32_t size) {
    if (hwo == NULL || hdr == NULL)
        return MMSYSERR_INVALPARAM;
    const char *path = getenv("WAVEOUT_FILE");
    if (path != NULL && *path != '\0') {
        FILE *f = fopen(path, "ab");
        if (f != NULL) {
            fwrite((void *)(uintptr_t)hdr->lpData, 1, hdr->dwBufferLength, f);
            fclose(f);
        }
    }
    uint64_t ns = (uint64_t)hdr->dwBufferLength * 1000000000u / hwo->byteRate;
    struct timespec t = { (time_t)(ns / 1000000000u), (long)(ns % 1000000000u) };
    /* Mono's signals to its threads cut a sleep short: the rest is slept again. */
    while (nanosleep(&t, &t) == -1 && errno == EINTR)
        ;
    hdr->dwFlags |= WHDR_DONE;
    if (hwo->window != NULL)
        hwo->window(MM_WOM_DONE, hdr);
    return MMSYSERR_NOERROR;
}

/* Each buffer is played to its end within waveOutWrite, so none is ever left queued. */
int waveOutReset(waveout_t *hwo) {
    return MMSYSERR_NOERROR;
}

int waveOutClose(waveout_t *hwo) {
    free(hwo);
    return MMSYSERR_NOERROR;
}

/* The player keeps addresses in 32 bits, as on the device: the memory is mapped below 2 GiB, in
 * whole pages, with its length kept in the first 16 bytes. */
void *LocalAlloc(uint32_t flags, int32_t bytes) {
    static uintptr_t hint = 0x10000000;
    size_t page = (size_t)sysconf(_SC_PAGESIZE);
    size_t length = ((size_t)bytes + 16 + page - 1) / page * page;
    for (; hint + length < 0x80000000u; hint += length) {
        void *p = mmap((void *)hint, length, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (p == MAP_FAILED)
            continue;
        if ((uintptr_t)p != hint) {
            munmap(p, length);
            continue;
        }
        hint += length;
        *(size_t *)p = length;
        return (char *)p + 16;
    }
    return NULL;
}

void *LocalFree(void *mem) {
    if (mem != NULL) {
        char *p = (char *)mem - 16;
        munmap(p, *(size_t *)p);
    }
    return NULL;
}
