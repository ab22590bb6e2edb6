/*
 * Stand-in for libusb-1.0 and the USB device behind it, for running OkraDfu where no device is
 * attached. It exports the libusb functions that UsbService calls, with libusb's signatures, and
 * answers control transfers as an STM32 DfuSe bootloader does to the requests of DfuService.
 *
 * The device lives in files in one folder: $OKRADFU_DEVICE_DIR, else okradfu-device under
 * $TMPDIR or /tmp.
 *   usb               "VVVV PPPP BBBB" (hex VID, PID, bcdDevice); attached while it exists.
 *   flash.bin         512 KiB of internal flash from 0x08000000, 0xFF where erased.
 *   protected         read protection is on while it exists.
 *   option-bytes.bin  what was last written at 0x1FFFF800.
 * Leaving DFU, and a write into the option bytes, reset the device: it attaches again as the
 * normal-mode device 0483:5741, and the old handle fails as on an unplugged device.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define LIBUSB_ERROR_NO_DEVICE (-4)
#define LIBUSB_ERROR_PIPE (-9)

#define DFU_VID 0x0483
#define DFU_PID 0xDF11
#define NORMAL_PID 0x5741

#define FLASH_START 0x08000000u
#define FLASH_SIZE (512u * 1024u)
#define PAGE_SIZE 2048u
#define OPTION_START 0x1FFFF800u
#define OPTION_SIZE 16u

enum { DFU_DNLOAD = 1, DFU_UPLOAD = 2, DFU_GETSTATUS = 3, DFU_CLRSTATUS = 4, DFU_ABORT = 6 };
enum { STATE_IDLE = 2, STATE_DNLOAD_SYNC = 3, STATE_DNBUSY = 4, STATE_DNLOAD_IDLE = 5,
       STATE_UPLOAD_IDLE = 9, STATE_ERROR = 10 };
enum { STATUS_OK = 0x00, STATUS_ERR_ADDRESS = 0x08, STATUS_ERR_STALLEDPKT = 0x0F };
#define RESET (-1)

struct libusb_device_descriptor {
    uint8_t bLength, bDescriptorType;
    uint16_t bcdUSB;
    uint8_t bDeviceClass, bDeviceSubClass, bDeviceProtocol, bMaxPacketSize0;
    uint16_t idVendor, idProduct, bcdDevice;
    uint8_t iManufacturer, iProduct, iSerialNumber, bNumConfigurations;
};

typedef struct libusb_context { int unused; } libusb_context;
typedef struct libusb_device { unsigned vid, pid, bcd; } libusb_device;
typedef struct libusb_device_handle {
    unsigned vid, pid, bcd;
    int gone;                   /* the device reset since this handle was opened */
    uint8_t state, status, outcome;
    uint32_t pointer;
    uint16_t block;             /* wValue of the pending DNLOAD */
    uint16_t length;
    uint8_t data[4096];
} libusb_device_handle;

static uint8_t flash[FLASH_SIZE];

static const char *device_file(const char *name)
{
    static char path[4096];
    const char *dir = getenv("OKRADFU_DEVICE_DIR");
    const char *tmp = getenv("TMPDIR");
    if (dir && *dir)
        snprintf(path, sizeof path, "%s/%s", dir, name);
    else
        snprintf(path, sizeof path, "%s/okradfu-device/%s", tmp && *tmp ? tmp : "/tmp", name);
    return path;
}

static int read_usb(unsigned *vid, unsigned *pid, unsigned *bcd)
{
    FILE *f = fopen(device_file("usb"), "r");
    if (!f) return 0;
    int n = fscanf(f, "%x %x %x", vid, pid, bcd);
    fclose(f);
    return n == 3;
}

static void write_file(const char *name, const void *data, size_t length)
{
    FILE *f = fopen(device_file(name), "wb");
    if (!f) return;
    fwrite(data, 1, length, f);
    fclose(f);
}

static void load_flash(void)
{
    memset(flash, 0xFF, sizeof flash);
    FILE *f = fopen(device_file("flash.bin"), "rb");
    if (!f) return;
    fread(flash, 1, sizeof flash, f);
    fclose(f);
}

static void save_flash(void) { write_file("flash.bin", flash, sizeof flash); }

static int is_protected(void) { return access(device_file("protected"), F_OK) == 0; }

static int in_flash(uint64_t address, uint64_t length)
{
    return address >= FLASH_START && address + length <= (uint64_t)FLASH_START + FLASH_SIZE;
}

static int in_option_bytes(uint64_t address, uint64_t length)
{
    return address >= OPTION_START && address + length <= (uint64_t)OPTION_START + OPTION_SIZE;
}

static int is_present(const libusb_device_handle *h)
{
    unsigned vid, pid, bcd;
    return !h->gone && read_usb(&vid, &pid, &bcd) && vid == h->vid && pid == h->pid;
}

/* The device resets and attaches again in normal mode. */
static void reset_device(libusb_device_handle *h)
{
    FILE *f = fopen(device_file("usb"), "w");
    if (f) {
        fprintf(f, "%04X %04X %04X\n", DFU_VID, NORMAL_PID, h->bcd);
        fclose(f);
    }
    h->gone = 1;
}

static uint32_t le32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* Carries out the pending DNLOAD: a status code, or RESET. */
static int execute(libusb_device_handle *h)
{
    if (h->block == 0) {
        if (h->length == 0) return RESET;
        uint8_t command = h->data[0];
        if (command == 0x92) {
            memset(flash, 0xFF, sizeof flash);
            save_flash();
            unlink(device_file("protected"));
            return STATUS_OK;
        }
        if ((command != 0x21 && command != 0x41) || h->length != 5) return STATUS_ERR_STALLEDPKT;
        uint32_t address = le32(h->data + 1);
        if (command == 0x21) {
            if (in_flash(address, 1) ? is_protected() : !in_option_bytes(address, 1)) return STATUS_ERR_ADDRESS;
            h->pointer = address;
            return STATUS_OK;
        }
        if (!in_flash(address, 1) || is_protected()) return STATUS_ERR_ADDRESS;
        load_flash();
        memset(flash + (address - FLASH_START) / PAGE_SIZE * PAGE_SIZE, 0xFF, PAGE_SIZE);
        save_flash();
        return STATUS_OK;
    }
    if (h->block == 1) return STATUS_ERR_STALLEDPKT;

    uint64_t address = h->pointer + (uint64_t)(h->block - 2) * h->length;
    if (in_option_bytes(address, h->length)) {
        write_file("option-bytes.bin", h->data, h->length);
        return RESET;
    }
    if (!in_flash(address, h->length) || is_protected()) return STATUS_ERR_ADDRESS;
    load_flash();
    for (unsigned i = 0; i < h->length; i++)
        flash[address - FLASH_START + i] &= h->data[i];   /* flash can only clear bits */
    save_flash();
    return STATUS_OK;
}

static int fail(libusb_device_handle *h, uint8_t status)
{
    h->state = STATE_ERROR;
    h->status = status;
    return LIBUSB_ERROR_PIPE;
}

static int dnload(libusb_device_handle *h, uint16_t block, const uint8_t *data, uint16_t length)
{
    if ((h->state != STATE_IDLE && h->state != STATE_DNLOAD_IDLE) || length > sizeof h->data)
        return fail(h, STATUS_ERR_STALLEDPKT);
    h->block = block;
    h->length = length;
    if (length) memcpy(h->data, data, length);
    h->state = STATE_DNLOAD_SYNC;
    return length;
}

static int upload(libusb_device_handle *h, uint16_t block, uint8_t *data, uint16_t length)
{
    if ((h->state != STATE_IDLE && h->state != STATE_UPLOAD_IDLE) || block < 2)
        return fail(h, STATUS_ERR_STALLEDPKT);
    uint64_t address = h->pointer + (uint64_t)(block - 2) * length;
    if (!in_flash(address, length) || is_protected()) return fail(h, STATUS_ERR_ADDRESS);
    load_flash();
    memcpy(data, flash + (address - FLASH_START), length);
    h->state = STATE_UPLOAD_IDLE;
    return length;
}

/* dnload-sync carries the command out and reports dnbusy; dnbusy then reports its outcome. */
static int get_status(libusb_device_handle *h, uint8_t *data, uint16_t length)
{
    unsigned poll = 0;
    if (length < 6) return LIBUSB_ERROR_PIPE;
    if (h->state == STATE_DNLOAD_SYNC) {
        int outcome = execute(h);
        if (outcome == RESET) {
            reset_device(h);
            return LIBUSB_ERROR_NO_DEVICE;
        }
        h->outcome = (uint8_t)outcome;
        h->state = STATE_DNBUSY;
        poll = 2;
    } else if (h->state == STATE_DNBUSY) {
        if (h->outcome != STATUS_OK) {
            h->state = STATE_ERROR;
            h->status = h->outcome;
        } else {
            h->state = STATE_DNLOAD_IDLE;
        }
    }
    data[0] = h->status;
    data[1] = poll & 0xFF;
    data[2] = (poll >> 8) & 0xFF;
    data[3] = (poll >> 16) & 0xFF;
    data[4] = h->state;
    data[5] = 0;
    return 6;
}

int libusb_init(libusb_context **ctx)
{
    *ctx = calloc(1, sizeof **ctx);
    return *ctx ? 0 : -11;
}

void libusb_exit(libusb_context *ctx) { free(ctx); }

ssize_t libusb_get_device_list(libusb_context *ctx, libusb_device ***list)
{
    unsigned vid, pid, bcd;
    (void)ctx;
    *list = calloc(2, sizeof **list);
    if (!*list) return -11;
    if (!read_usb(&vid, &pid, &bcd)) return 0;
    libusb_device *device = malloc(sizeof *device);
    if (!device) return 0;
    device->vid = vid;
    device->pid = pid;
    device->bcd = bcd;
    (*list)[0] = device;
    return 1;
}

void libusb_free_device_list(libusb_device **list, int unref_devices)
{
    if (!list) return;
    for (libusb_device **d = list; unref_devices && *d; d++) free(*d);
    free(list);
}

int libusb_get_device_descriptor(libusb_device *dev, struct libusb_device_descriptor *desc)
{
    memset(desc, 0, sizeof *desc);
    desc->bLength = 18;
    desc->bDescriptorType = 1;
    desc->bcdUSB = 0x0200;
    desc->bMaxPacketSize0 = 64;
    desc->idVendor = dev->vid;
    desc->idProduct = dev->pid;
    desc->bcdDevice = dev->bcd;
    desc->bNumConfigurations = 1;
    return 0;
}

int libusb_open(libusb_device *dev, libusb_device_handle **handle)
{
    libusb_device_handle *h = calloc(1, sizeof *h);
    if (!h) return -11;
    h->vid = dev->vid;
    h->pid = dev->pid;
    h->bcd = dev->bcd;
    h->state = STATE_IDLE;
    *handle = h;
    return 0;
}

void libusb_close(libusb_device_handle *handle) { free(handle); }

int libusb_claim_interface(libusb_device_handle *handle, int interface_number)
{
    (void)interface_number;
    return is_present(handle) ? 0 : LIBUSB_ERROR_NO_DEVICE;
}

int libusb_release_interface(libusb_device_handle *handle, int interface_number)
{
    (void)interface_number;
    return is_present(handle) ? 0 : LIBUSB_ERROR_NO_DEVICE;
}

int libusb_control_transfer(libusb_device_handle *h, uint8_t request_type, uint8_t request,
                            uint16_t value, uint16_t index, unsigned char *data, uint16_t length,
                            unsigned int timeout)
{
    (void)index;
    (void)timeout;
    if (!is_present(h)) return LIBUSB_ERROR_NO_DEVICE;
    /* Only the bootloader answers DFU class requests. */
    if (h->vid != DFU_VID || h->pid != DFU_PID) return LIBUSB_ERROR_PIPE;

    if (request_type == 0x21 && request == DFU_DNLOAD) return dnload(h, value, data, length);
    if (request_type == 0xA1 && request == DFU_UPLOAD) return upload(h, value, data, length);
    if (request_type == 0xA1 && request == DFU_GETSTATUS) return get_status(h, data, length);
    if (request_type == 0x21 && (request == DFU_CLRSTATUS || request == DFU_ABORT)) {
        h->state = STATE_IDLE;
        h->status = STATUS_OK;
        return 0;
    }
    return LIBUSB_ERROR_PIPE;
}
