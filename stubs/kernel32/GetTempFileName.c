/*
 * Stand-in for Windows kernel32's GetTempFileName, which does not exist under mono on Linux.
 * SaveForm.IsFolderCanBeSet calls it as its write test: with unique 0 it creates a new empty file
 * named PREFIXhhhh.TMP (at most three prefix characters) in the folder and returns its name.
 * The build makes libkernel32.so from this file; WeldaVia.exe.config maps kernel32.dll to it.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define MAX_PATH 260

unsigned int GetTempFileName(const char *pathName, const char *prefix, unsigned int unique, char *tempFileName)
{
    const char *sep = (strlen(pathName) > 0 && pathName[strlen(pathName) - 1] == '/') ? "" : "/";
    unsigned int start = unique ? unique : (unsigned int)(getpid() ^ time(NULL));
    unsigned int n = start & 0xFFFF;
    do
    {
        if (n == 0) n = 1;
        snprintf(tempFileName, MAX_PATH, "%s%s%.3s%X.TMP", pathName, sep, prefix, n);
        if (unique) return unique;
        int fd = open(tempFileName, O_CREAT | O_EXCL | O_WRONLY, 0644);
        if (fd >= 0)
        {
            close(fd);
            return n;
        }
        if (errno != EEXIST) return 0;
        n = (n + 1) & 0xFFFF;
    } while (n != (start & 0xFFFF));
    return 0;
}
