/* Small replacement for the one Windows call the add-in makes in kernel32.dll:
 * GetDiskFreeSpaceEx, answered from statvfs. Mono finds it through the dllmap in the add-in's
 * Welrano.MCE.PlugIn.dll.config. */
#include <stdint.h>
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *path, int64_t *freeBytesAvailable,
                       int64_t *totalNumberOfBytes, int64_t *totalNumberOfFreeBytes)
{
    struct statvfs fs;
    if (statvfs(path, &fs) != 0)
        return 0;
    if (freeBytesAvailable)
        *freeBytesAvailable = (int64_t)fs.f_bavail * fs.f_frsize;
    if (totalNumberOfBytes)
        *totalNumberOfBytes = (int64_t)fs.f_blocks * fs.f_frsize;
    if (totalNumberOfFreeBytes)
        *totalNumberOfFreeBytes = (int64_t)fs.f_bfree * fs.f_frsize;
    return 1;
}
