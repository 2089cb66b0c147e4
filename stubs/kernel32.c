/*
 * Stand-in for Windows' kernel32.dll, which cannot be had on Linux: it exports only
 * GetSystemDefaultLangID, the one call that Jalvonex.Utilities.Manager makes.
 * It answers the LANGID of the process's POSIX locale (LC_ALL, LC_MESSAGES, LANG) as ICU
 * computes it. The C/POSIX locale names no language (ICU calls it en_US_POSIX, LCID 0x7f,
 * or "" for an empty LANG): there it answers for en_US, as a Windows system installed in
 * US English does.
 * Built with: gcc -shared -fPIC kernel32.c `pkg-config --cflags --libs icu-uc`
 */
#include <unicode/uloc.h>

unsigned short GetSystemDefaultLangID(void)
{
    const char *locale  = uloc_getDefault();
    uint32_t lcid       = uloc_getLCID(locale);

    if (lcid == 0x7f || locale[0] == '\0')
    {
        lcid            = uloc_getLCID("en_US");
    }
    return (unsigned short)lcid;
}
