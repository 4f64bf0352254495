/* Stand-in for the Windows sound device behind winmm.dll, built as libwinmm.so (Mono maps
 * DllImport("winmm.dll") to it). Only the entry points BraviRa's PLAYWAVE1 (NAudio's
 * WaveOutEvent) and PLAYWAVE2 (PlaySoundW) call. "Playing" appends the sound bytes received to the
 * file named by the environment variable WINMM_STANDIN_OUT; without it there is no device.
 * Each buffer is played at once: waveOutWrite marks its header done (WHDR_DONE). The CALLBACK_EVENT
 * handle is not signalled: under Mono it is a pointer into Mono's own handle table, and Mono exports
 * no call that sets it; WaveOutEvent waits on it only up to DesiredLatency and then checks the headers anyway. */
#include <iconv.h>
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NODRIVER 6
#define WHDR_DONE 0x01
#define WHDR_PREPARED 0x02
#define WHDR_INQUEUE 0x10

typedef struct {
	char *lpData;
	uint32_t dwBufferLength, dwBytesRecorded;
	uintptr_t dwUser;
	uint32_t dwFlags, dwLoops;
	void *lpNext;
	uintptr_t reserved;
} WAVEHDR;

/* the wave-out handle is the output file */
int waveOutOpen(FILE **phwo, intptr_t uDeviceID, const void *pwfx, uintptr_t dwCallback, uintptr_t dwInstance, uint32_t fdwOpen)
{
	const char *out = getenv("WINMM_STANDIN_OUT");
	*phwo = out ? fopen(out, "ab") : NULL;
	return *phwo ? MMSYSERR_NOERROR : MMSYSERR_NODRIVER;
}

int waveOutPrepareHeader(FILE *hwo, WAVEHDR *pwh, uint32_t cbwh)
{
	pwh->dwFlags |= WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

int waveOutUnprepareHeader(FILE *hwo, WAVEHDR *pwh, uint32_t cbwh)
{
	pwh->dwFlags &= ~WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

int waveOutWrite(FILE *hwo, WAVEHDR *pwh, uint32_t cbwh)
{
	fwrite(pwh->lpData, 1, pwh->dwBufferLength, hwo);
	fflush(hwo);
	pwh->dwFlags = (pwh->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
	return MMSYSERR_NOERROR;
}

/* nothing is ever left queued to reset, pause or restart */
int waveOutReset(FILE *hwo) { return MMSYSERR_NOERROR; }
int waveOutPause(FILE *hwo) { return MMSYSERR_NOERROR; }
int waveOutRestart(FILE *hwo) { return MMSYSERR_NOERROR; }

int waveOutClose(FILE *hwo)
{
	if (!hwo)
		return MMSYSERR_INVALHANDLE;
	fclose(hwo);
	return MMSYSERR_NOERROR;
}

/* PlaySoundW, as the program's CharSet.Unicode declaration binds it (as on Windows): pszSound is a
 * wave file name (SND_FILENAME) in UTF-16; its data chunk is played before returning, also with
 * SND_ASYNC. FALSE if the file or its data chunk cannot be read, or there is no device. */
int PlaySoundW(const uint16_t *pszSound, intptr_t hmod, uint32_t fdwSound)
{
	const char *out = getenv("WINMM_STANDIN_OUT");
	char name[4096] = "", *pin = (char *)pszSound, *pname = name, id[4], *data;
	size_t nin = 0, nname = sizeof(name) - 1;
	iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
	FILE *in, *o;
	uint32_t size;
	int ok = 0;
	while (pszSound[nin / 2])
		nin += 2;
	iconv(cd, &pin, &nin, &pname, &nname);
	iconv_close(cd);
	if (!(in = fopen(name, "rb")))
		return 0;
	fseek(in, 12, SEEK_SET); /* past "RIFF" <size> "WAVE" */
	while (fread(id, 1, 4, in) == 4 && fread(&size, 4, 1, in) == 1) {
		if (memcmp(id, "data", 4)) {
			fseek(in, size + (size & 1), SEEK_CUR);
			continue;
		}
		data = malloc(size);
		if (fread(data, 1, size, in) == size && out && (o = fopen(out, "ab"))) {
			ok = fwrite(data, 1, size, o) == size;
			fclose(o);
		}
		free(data);
		break;
	}
	fclose(in);
	return ok;
}
