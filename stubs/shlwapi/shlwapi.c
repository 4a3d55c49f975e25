/* Stand-in for Windows' shlwapi.dll: the two functions that src/Shell.cs imports. */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

/* The size as "N bytes", or in KB to EB cut down to three significant digits, written into
   pszBuf as UTF-16; pszBuf is returned. */
uint16_t *StrFormatByteSizeW(int64_t qdw, uint16_t *pszBuf, uint32_t cch)
{
    static const char *units[] = { "KB", "MB", "GB", "TB", "PB", "EB" };
    char text[64];
    size_t n;
    if (qdw < 1024) {
        snprintf(text, sizeof text, "%lld bytes", (long long)qdw);
    } else {
        double value = qdw / 1024.0;
        int unit = 0, decimals;
        while (value >= 1000 && unit < 5) { value /= 1024; unit++; }
        decimals = value < 10 ? 2 : value < 100 ? 1 : 0;
        value = floor(value * pow(10, decimals)) / pow(10, decimals);
        snprintf(text, sizeof text, "%.*f %s", decimals, value, units[unit]);
    }
    for (n = 0; text[n] && n + 1 < cch; n++) pszBuf[n] = (uint16_t)text[n];
    pszBuf[n] = 0;
    return pszBuf;
}

/* Whole seconds as " H hr M min S sec" from the first non-zero part, keeping at most `digits`
   significant digits; parts that the cut leaves 0 at the end are dropped. */
int StrFromTimeInterval(char *pszOut, uint32_t cchMax, uint32_t dwTimeMS, int digits)
{
    static const char *names[] = { "hr", "min", "sec" };
    uint32_t seconds = dwTimeMS / 1000, part[3] = { seconds / 3600, seconds / 60 % 60, seconds % 60 };
    int first = part[0] ? 0 : part[1] ? 1 : 2, last = 2, left = digits, cut = 0, n = 0;
    char text[64];
    for (int i = first; i <= 2; i++) {
        int width = i == first ? snprintf(NULL, 0, "%u", part[i]) : 2;
        uint32_t scale = 1;
        for (int k = width; k > left; k--) scale *= 10;
        if (scale > 1) { part[i] = part[i] / scale * scale; cut = 1; }
        left = left > width ? left - width : 0;
    }
    while (cut && last > first && part[last] == 0) last--;
    for (int i = first; i <= last; i++)
        n += snprintf(text + n, sizeof text - n, " %u %s", part[i], names[i]);
    snprintf(pszOut, cchMax, "%s", text);
    return (int)strlen(pszOut);
}
