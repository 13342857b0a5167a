/* Native stand-in for the shadow-copy DLLs Gartelix.Shadow.XP.dll and Gartelix.Shadow.Vista.dll
 * (Windows Volume Shadow Copy), called by CyviZo's ShadowCopyUtil and mapped there by CyviZo.exe.config.
 * Linux has no shadow volumes: the "snapshot" of a volume is the volume itself, so preparing and
 * releasing have nothing to do, and adding a volume checks that its root is a readable folder.
 * The file itself is opened by ShadowCopyUtil (Mono's FileStream takes only handles Mono made).
 * Each function returns an HRESULT, as the callers' PreserveSig=false expects. */
#include <stdint.h>
#include <sys/stat.h>
#include <unistd.h>

#define S_OK 0
#define HRESULT_ERROR_INVALID_NAME ((int)0x8007007B)

int VSSPrepareShadowPlus(void) { return S_OK; }
int VSSPrepareForBackupPlus(void) { return S_OK; }
int VSSReleaseShadowPlus(void) { return S_OK; }

/* The volume root comes as UTF-16 (LPWStr); it is written out as UTF-8 for stat. */
int VSSAddVolumeToShadowPlus(const uint16_t *volume)
{
    char path[4096];
    size_t n = 0;
    struct stat st;
    for (; *volume && n < sizeof(path) - 4; volume++) {
        uint32_t c = *volume;
        if (c >= 0xD800 && c < 0xDC00 && volume[1] >= 0xDC00 && volume[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++volume - 0xDC00);
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = 0xC0 | c >> 6; path[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { path[n++] = 0xE0 | c >> 12; path[n++] = 0x80 | (c >> 6 & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
        else { path[n++] = 0xF0 | c >> 18; path[n++] = 0x80 | (c >> 12 & 0x3F); path[n++] = 0x80 | (c >> 6 & 0x3F); path[n++] = 0x80 | (c & 0x3F); }
    }
    path[n] = 0;
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode) || access(path, R_OK) != 0)
        return HRESULT_ERROR_INVALID_NAME;
    return S_OK;
}

/* The older (XP) DLL's names for the same calls. */
int VSSPrepareShadow(void) __attribute__((alias("VSSPrepareShadowPlus")));
int VSSPrepareForBackup(void) __attribute__((alias("VSSPrepareForBackupPlus")));
int VSSReleaseShadow(void) __attribute__((alias("VSSReleaseShadowPlus")));
int VSSAddVolumeToShadow(const uint16_t *volume) __attribute__((alias("VSSAddVolumeToShadowPlus")));
