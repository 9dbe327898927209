/* Stand-in for Windows' cabinet.dll (the FDI calls of the WiX DTF assemblies: FDICreate, FDICopy,
   FDIDestroy, FDIIsCabinet) and for kernel32's DosDateTimeToFileTime, with the types that DTF uses.
   Debian's libmspack reads the cabinet and decompresses it; all reading and writing goes through
   DTF's callbacks. Built as libcabinet.so beside CertBoat.exe. */
#define _DEFAULT_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <mspack.h>

typedef int (*PFNOPEN)(const char *path, int oflag, int pmode);
typedef int (*PFNREAD)(int hf, void *pv, int cb);
typedef int (*PFNCLOSE)(int hf);
typedef int (*PFNSEEK)(int hf, int dist, int seektype);

typedef struct
{
    int erfOper, erfType, fError;
} ERF;

typedef struct
{
    int cbCabinet;
    short cFolders, cFiles, setID, iCabinet;
    int fReserve, hasprev, hasnext;
} FDICABINETINFO;

typedef struct
{
    int cb;
    char *psz1, *psz2, *psz3;
    void *pv;
    intptr_t hf;
    short date, time, attribs, setID, iCabinet, iFolder;
    int fdie;
} FDINOTIFICATION;

enum { fdintCABINET_INFO, fdintPARTIAL_FILE, fdintCOPY_FILE, fdintCLOSE_FILE_INFO };
typedef int (*PFNFDINOTIFY)(int fdint, FDINOTIFICATION *pfdin);

/* FDI's error for each of libmspack's, by number. */
static const int errors[] = { 0, 4, 1, 4, 8, 4, 5, 2, 4, 4, 4, 7 };

typedef struct
{
    struct mspack_system sys;
    PFNOPEN open;
    PFNREAD read, write;
    PFNCLOSE close;
    PFNSEEK seek;
    ERF *erf;
    int out;
} FDI;

/* A file of libmspack's: a DTF handle. The output handle is DTF's, which closes it itself. */
typedef struct
{
    FDI *fdi;
    int hf, owned;
} FILEHANDLE;

static struct mspack_file *Open(struct mspack_system *self, const char *filename, int mode)
{
    FDI *fdi = (FDI *)self;
    FILEHANDLE *file = malloc(sizeof *file);

    file->fdi = fdi;
    file->owned = mode != MSPACK_SYS_OPEN_WRITE;
    file->hf = file->owned ? fdi->open(filename, 0x8000, 0) : fdi->out;
    if (file->hf == -1)
    {
        free(file);
        return NULL;
    }
    return (struct mspack_file *)file;
}

static void Close(struct mspack_file *f)
{
    FILEHANDLE *file = (FILEHANDLE *)f;

    if (file->owned)
        file->fdi->close(file->hf);
    free(file);
}

static int Read(struct mspack_file *f, void *buffer, int bytes)
{
    FILEHANDLE *file = (FILEHANDLE *)f;
    return file->fdi->read(file->hf, buffer, bytes);
}

static int Write(struct mspack_file *f, void *buffer, int bytes)
{
    FILEHANDLE *file = (FILEHANDLE *)f;
    return file->fdi->write(file->hf, buffer, bytes);
}

static int Seek(struct mspack_file *f, off_t offset, int mode)
{
    FILEHANDLE *file = (FILEHANDLE *)f;
    return file->fdi->seek(file->hf, (int)offset, mode) < 0;
}

static off_t Tell(struct mspack_file *f)
{
    FILEHANDLE *file = (FILEHANDLE *)f;
    return file->fdi->seek(file->hf, 0, MSPACK_SYS_SEEK_CUR);
}

static void Message(struct mspack_file *file, const char *format, ...)
{
}

static void *Alloc(struct mspack_system *self, size_t bytes)
{
    return malloc(bytes);
}

static void Copy(void *src, void *dest, size_t bytes)
{
    memcpy(dest, src, bytes);
}

FDI *FDICreate(void *pfnalloc, void *pfnfree, PFNOPEN pfnopen, PFNREAD pfnread, PFNREAD pfnwrite, PFNCLOSE pfnclose, PFNSEEK pfnseek, int cpuType, ERF *perf)
{
    FDI *fdi = calloc(1, sizeof *fdi);
    struct mspack_system sys = { Open, Close, Read, Write, Seek, Tell, Message, Alloc, free, Copy, NULL };

    fdi->sys = sys;
    fdi->open = pfnopen;
    fdi->read = pfnread;
    fdi->write = pfnwrite;
    fdi->close = pfnclose;
    fdi->seek = pfnseek;
    fdi->erf = perf;
    return fdi;
}

int FDIDestroy(FDI *fdi)
{
    free(fdi);
    return 1;
}

/* Reads the cabinet header at the handle's position; a non-cabinet gives 0 and no error. */
int FDIIsCabinet(FDI *fdi, int hf, FDICABINETINFO *info)
{
    unsigned char h[36];

    if (fdi->read(hf, h, sizeof h) != sizeof h || memcmp(h, "MSCF", 4) != 0)
        return 0;
    info->cbCabinet = h[8] | h[9] << 8 | h[10] << 16 | h[11] << 24;
    info->cFolders = h[26] | h[27] << 8;
    info->cFiles = h[28] | h[29] << 8;
    info->setID = h[32] | h[33] << 8;
    info->iCabinet = h[34] | h[35] << 8;
    info->hasprev = h[30] & MSCAB_HDR_PREVCAB;
    info->hasnext = h[30] & MSCAB_HDR_NEXTCAB;
    info->fReserve = h[30] & MSCAB_HDR_RESV;
    return 1;
}

/* Tells DTF of the cabinet, then of each file; extracts to the handle that DTF gives back for it. */
int FDICopy(FDI *fdi, const char *cabinet, const char *cabPath, int flags, PFNFDINOTIFY notify, void *decrypt, void *user)
{
    char path[1024];
    struct mscab_decompressor *cabd = mspack_create_cab_decompressor(&fdi->sys);
    struct mscabd_cabinet *cab;
    struct mscabd_folder *folder;
    struct mscabd_file *file;
    FDINOTIFICATION n;
    int error = 0;

    snprintf(path, sizeof path, "%s%s", cabPath, cabinet);
    if (!(cab = cabd->open(cabd, path)))
        error = errors[cabd->last_error(cabd)];
    else
    {
        memset(&n, 0, sizeof n);
        n.psz1 = cab->nextname ? cab->nextname : "";
        n.psz2 = cab->nextinfo ? cab->nextinfo : "";
        n.psz3 = (char *)cabPath;
        n.setID = cab->set_id;
        n.iCabinet = cab->set_index;
        if (notify(fdintCABINET_INFO, &n) == -1)
            error = 11;
        for (file = cab->files; file && !error; file = file->next)
        {
            n.cb = file->length;
            n.psz1 = file->filename;
            n.date = (file->date_y - 1980) << 9 | file->date_m << 5 | file->date_d;
            n.time = file->time_h << 11 | file->time_m << 5 | file->time_s / 2;
            n.attribs = file->attribs;
            for (n.iFolder = 0, folder = cab->folders; folder != file->folder; folder = folder->next)
                n.iFolder++;
            n.hf = fdi->out = notify(fdintCOPY_FILE, &n);
            if (fdi->out == -1)
                error = 11;
            else if (fdi->out != 0)
            {
                if (cabd->extract(cabd, file, file->filename) != MSPACK_ERR_OK)
                    error = errors[cabd->last_error(cabd)];
                else if (!notify(fdintCLOSE_FILE_INFO, &n))
                    error = 11;
            }
        }
        cabd->close(cabd, cab);
    }
    mspack_destroy_cab_decompressor(cabd);

    fdi->erf->erfOper = error;
    fdi->erf->erfType = 0;
    fdi->erf->fError = error != 0;
    return error == 0;
}

int DosDateTimeToFileTime(unsigned short date, unsigned short time, int64_t *fileTime)
{
    struct tm tm = { 0 };

    tm.tm_year = (date >> 9) + 80;
    tm.tm_mon = ((date >> 5) & 15) - 1;
    tm.tm_mday = date & 31;
    tm.tm_hour = time >> 11;
    tm.tm_min = (time >> 5) & 63;
    tm.tm_sec = (time & 31) * 2;
    *fileTime = (timegm(&tm) + 11644473600LL) * 10000000LL;
    return 1;
}
