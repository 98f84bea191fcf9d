/* Stand-in for Windows SetupAPI (newdev.dll and setupapi.dll), built as libnewdev.so and libsetupapi.so.
 * Drivers bind to devices attached on the USB bus stand-in (folder USB_STANDIN_BUS, default
 * usb-standin-bus in the temp folder); INF files are copied into $WINDIR/INF. Win32 error codes
 * are left in errno, which Mono hands back as Marshal.GetLastWin32Error(). */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NO_SUCH_DEVINST 0xE000020B

/* reads a whole file, NULL when it does not exist; a path with '\' is read as one with '/' */
static char *read_file(const char *path, long *size)
{
    char *unix_path = strdup(path), *p, *data = NULL;
    for (p = unix_path; *p; p++)
        if (*p == '\\')
            *p = '/';
    FILE *file = fopen(unix_path, "rb");
    free(unix_path);
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    *size = ftell(file);
    rewind(file);
    data = calloc(*size + 1, 1);
    if (fread(data, 1, *size, file) != (size_t)*size)
        *size = 0;
    fclose(file);
    return data;
}

static int contains_ignore_case(const char *text, const char *word)
{
    size_t n = strlen(word);
    for (; *text; text++)
        if (strncasecmp(text, word, n) == 0)
            return 1;
    return 0;
}

int UpdateDriverForPlugAndPlayDevices(void *hwnd, const char *hardware_id, const char *full_inf_path, unsigned flags, int *reboot)
{
    long size;
    char *inf = read_file(full_inf_path, &size), bus_file[4096];
    const char *bus = getenv("USB_STANDIN_BUS"), *tmp = getenv("TMPDIR"), *vid, *pid;
    int names_device = inf != NULL && contains_ignore_case(inf, hardware_id);
    free(inf);
    if (reboot != NULL)
        *reboot = 0;
    if (!names_device)
    {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    vid = strstr(hardware_id, "VID_");
    pid = strstr(hardware_id, "PID_");
    if (bus != NULL)
        snprintf(bus_file, sizeof bus_file, "%s/%.4s_%.4s", bus, vid ? vid + 4 : "", pid ? pid + 4 : "");
    else
        snprintf(bus_file, sizeof bus_file, "%s/usb-standin-bus/%.4s_%.4s", tmp ? tmp : "/tmp", vid ? vid + 4 : "", pid ? pid + 4 : "");
    for (char *p = strrchr(bus_file, '/'); *p; p++)
        *p = toupper((unsigned char)*p);
    if (vid == NULL || pid == NULL || access(bus_file, F_OK) != 0)
    {
        errno = ERROR_NO_SUCH_DEVINST;
        return 0;
    }
    errno = 0;
    return 1;
}

int SetupCopyOEMInf(const char *source, const char *media_location, unsigned media_type, unsigned copy_style,
                    char *destination, int destination_size, unsigned *required_size, char **destination_component)
{
    long size, other_size;
    char *inf = read_file(source, &size), *other, store[4096], target[4200];
    const char *windir = getenv("WINDIR");
    FILE *file;
    int n;
    if (inf == NULL)
    {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    snprintf(store, sizeof store, "%s", windir ? windir : "/tmp");
    mkdir(store, 0755);
    strcat(store, "/INF");
    mkdir(store, 0755);
    /* the first free oemN.inf, or the one that already holds the same INF */
    for (n = 0;; n++)
    {
        snprintf(target, sizeof target, "%s/oem%d.inf", store, n);
        other = read_file(target, &other_size);
        if (other == NULL)
            break;
        int same = other_size == size && memcmp(other, inf, size) == 0;
        free(other);
        if (same)
            break;
    }
    file = fopen(target, "wb");
    if (file == NULL || fwrite(inf, 1, size, file) != (size_t)size)
    {
        int error = errno;
        if (file != NULL)
            fclose(file);
        free(inf);
        errno = error;
        return 0;
    }
    fclose(file);
    free(inf);
    if (required_size != NULL)
        *required_size = strlen(target) + 1;
    if (destination != NULL && destination_size > (int)strlen(target))
        strcpy(destination, target);
    errno = 0;
    return 1;
}
