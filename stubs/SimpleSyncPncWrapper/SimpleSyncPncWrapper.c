/*
 * Stand-in for the Profinet IO controller card and its native wrapper (SimpleSyncPncWrapper.dll),
 * which cannot be had here. It exports the pnw_* functions that ProfinetIOCDataGenerator imports
 * and serves a process image from a file: pnw_read copies len bytes at addr from the file named by
 * the environment variable PNW_PROCESS_IMAGE (process_image.bin in the working folder when unset),
 * opened anew on each call so that the file may change while it is sampled. A missing or too
 * short file answers CANT_READ. The build compiles it with gcc into the path the imports name.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

enum { PNW_OK = 1, PNW_CANT_READ = -11 };

typedef void (*pnw_alarm_cbk)(void);

static pnw_alarm_cbk alarm_cbk;
static uint32_t alarm_to_stdout;
static uint32_t next_handle = 1;

int pnw_init(void)
{
    return PNW_OK;
}

int pnw_deinit(void)
{
    return PNW_OK;
}

/* The stand-in device has no hardware configuration, so the HW config path is not read. */
int pnw_open(uint32_t *handle, const uint8_t *mac, const void *hwconf_path)
{
    (void)mac;
    (void)hwconf_path;
    *handle = __atomic_fetch_add(&next_handle, 1, __ATOMIC_SEQ_CST);
    return PNW_OK;
}

void pnw_set_alarm_cbk(pnw_alarm_cbk cbk, uint32_t to_stdout)
{
    alarm_cbk = cbk;
    alarm_to_stdout = to_stdout;
}

int pnw_close(uint32_t handle)
{
    (void)handle;
    return PNW_OK;
}

/* The stand-in device takes the output data and has nothing to do with it. */
int pnw_write(uint32_t handle, uint32_t addr, const uint8_t *data, uint32_t len)
{
    (void)handle;
    (void)addr;
    (void)data;
    (void)len;
    return PNW_OK;
}

int pnw_read(uint32_t handle, uint32_t addr, uint8_t *data, uint32_t len, uint32_t *read_len)
{
    const char *path = getenv("PNW_PROCESS_IMAGE");
    FILE *image;
    size_t got = 0;

    (void)handle;
    image = fopen(path ? path : "process_image.bin", "rb");
    if (image == NULL)
        return PNW_CANT_READ;
    if (fseek(image, (long)addr, SEEK_SET) == 0)
        got = fread(data, 1, len, image);
    fclose(image);
    *read_len = (uint32_t)got;
    return got == len ? PNW_OK : PNW_CANT_READ;
}
