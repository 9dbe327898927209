/* Stand-in for Windows' crypt32.dll system certificate stores, with the three calls of CertBoat's
   NativeMethods. A store is the folder <XDG_DATA_HOME, else ~/.local/share>/SystemCertificates/
   <name>/CTLs; each CTL is a file in it, named by a hash of its bytes. Failures return NULL or 0
   with errno set, as Windows sets its last error. Built as libcrypt32.so beside CertBoat.exe. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define CRYPT_E_ASN1_BADTAG ((int)0x8009310B)

void *CertOpenSystemStore(void *hprov, const char *name)
{
    char path[4096], *p;
    const char *data = getenv("XDG_DATA_HOME");

    if (data && *data)
        snprintf(path, sizeof path, "%s/SystemCertificates/%s/CTLs", data, name);
    else
        snprintf(path, sizeof path, "%s/.local/share/SystemCertificates/%s/CTLs", getenv("HOME"), name);
    for (p = strchr(path + 1, '/'); p; p = strchr(p + 1, '/'))
    {
        *p = '\0';
        mkdir(path, 0755);
        *p = '/';
    }
    if (mkdir(path, 0755) != 0 && errno != EEXIST)
        return NULL;
    return strdup(path);
}

int CertAddEncodedCTLToStore(char *store, unsigned int encoding, const unsigned char *ctl, unsigned int length, unsigned int disposition, void *context)
{
    char path[4200];
    unsigned long long hash = 14695981039346656037ULL;
    unsigned int i;
    FILE *file;

    if (length == 0 || ctl[0] != 0x30)
    {
        errno = CRYPT_E_ASN1_BADTAG;
        return 0;
    }
    for (i = 0; i < length; i++)
        hash = (hash ^ ctl[i]) * 1099511628211ULL;
    snprintf(path, sizeof path, "%s/%016llx.ctl", store, hash);
    if (!(file = fopen(path, "wb")))
        return 0;
    i = fwrite(ctl, 1, length, file);
    return fclose(file) == 0 && i == length;
}

int CertCloseStore(void *store, unsigned int flags)
{
    free(store);
    return 1;
}
