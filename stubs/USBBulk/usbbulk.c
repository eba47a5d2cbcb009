/*
 * Stand-in for the USB bulk driver (USBBulk.dll) that Renrozo.NativeMethods imports.
 *
 * It has one device, attached behind the serial line that the environment variable USBBULK_PORT
 * names (a pseudo-terminal in tests and starts). With no line named, no device is attached. The
 * device has vendor 0x2AA3 and product 0x0001; allowing that pair attaches it as index 0, and the
 * bytes written to and read from the device are the bytes of the line.
 * Built as libUSBBulk.so beside Renrozo.dll, where Mono finds it.
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define DEVICE_VENDOR 0x2AA3
#define DEVICE_PRODUCT 0x0001
#define DRIVER_VERSION 10206
#define DEFAULT_TIMEOUT 1000
#define MAX_HANDLES 256
#define EVENT_ADDED 0
#define EVENT_REMOVED 1

typedef void (*notification_func)(void *context, uint32_t deviceIndex, int eventOccurred);

typedef struct
{
    int fd;
    uint32_t mode;
    int readTimeout;
    int writeTimeout;
    uint32_t readMaxTransferSizeDown;
    uint32_t writeMaxTransferSizeDown;
} handle_state;

static notification_func s_notification;
static void *s_context;
static int s_attached;
static uint32_t s_enumTick;
static handle_state s_handles[MAX_HANDLES];

static const unsigned char s_configDescriptor[] = {
    /* configuration: one interface, bus powered, 100 mA */
    9, 2, 32, 0, 1, 1, 0, 0x80, 50,
    /* interface 0: vendor class, two endpoints */
    9, 4, 0, 0, 2, 0xFF, 0, 0, 0,
    /* bulk IN endpoint 1, 64 bytes */
    7, 5, 0x81, 2, 64, 0, 0,
    /* bulk OUT endpoint 2, 64 bytes */
    7, 5, 0x02, 2, 64, 0, 0
};

static uint32_t tick_count(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

static const char *port_name(void)
{
    const char *port = getenv("USBBULK_PORT");
    return (port != NULL && port[0] != '\0') ? port : NULL;
}

static void notify(int eventOccurred)
{
    if (s_notification != NULL)
    {
        s_notification(s_context, 0, eventOccurred);
    }
}

static void attach(void)
{
    s_attached = 1;
    s_enumTick = tick_count();
    notify(EVENT_ADDED);
}

static void detach(void)
{
    s_attached = 0;
    notify(EVENT_REMOVED);
}

static handle_state *lookup(int hDevice)
{
    if (hDevice <= 0 || hDevice > MAX_HANDLES || s_handles[hDevice - 1].fd <= 0)
    {
        return NULL;
    }
    return &s_handles[hDevice - 1];
}

static int fill_text(char *buffer, uint32_t size, const char *text)
{
    size_t length = strlen(text);
    if (buffer == NULL || size == 0)
    {
        return 0;
    }
    if (length >= size)
    {
        length = size - 1;
    }
    memcpy(buffer, text, length);
    buffer[length] = '\0';
    return (int)length;
}

/* Reads until count bytes have arrived or timeout ms have passed; returns the bytes read. */
static int read_line(handle_state *h, unsigned char *buffer, int count, int timeout)
{
    int got = 0;
    uint32_t deadline = tick_count() + (uint32_t)timeout;
    while (got < count)
    {
        int left = (int)(deadline - tick_count());
        struct pollfd pfd = { h->fd, POLLIN, 0 };
        int ready = left > 0 ? poll(&pfd, 1, left) : 0;
        if (ready < 0 && errno == EINTR)
        {
            continue;
        }
        if (ready <= 0)
        {
            break;
        }
        ssize_t n = read(h->fd, buffer + got, (size_t)(count - got));
        if (n <= 0)
        {
            if (n < 0 && errno == EINTR)
            {
                continue;
            }
            break;
        }
        got += (int)n;
    }
    return got;
}

static int write_line(handle_state *h, const unsigned char *buffer, int count)
{
    int done = 0;
    while (done < count)
    {
        ssize_t n = write(h->fd, buffer + done, (size_t)(count - done));
        if (n < 0)
        {
            if (errno == EINTR)
            {
                continue;
            }
            return done > 0 ? done : -errno;
        }
        done += (int)n;
    }
    return done;
}

void USBBULK_Init(notification_func pfNotification, void *pContext)
{
    s_notification = pfNotification;
    s_context = pContext;
}

void USBBULK_AddAllowedDeviceItem(uint16_t VendorId, uint16_t ProductId)
{
    if (VendorId == DEVICE_VENDOR && ProductId == DEVICE_PRODUCT && !s_attached && port_name() != NULL)
    {
        attach();
    }
}

void USBBULK_RemoveAllowedDeviceItem(uint16_t VendorId, uint16_t ProductId)
{
    if (VendorId == DEVICE_VENDOR && ProductId == DEVICE_PRODUCT && s_attached)
    {
        detach();
    }
}

int USBBULK_Open(uint32_t DevIndex)
{
    const char *port = port_name();
    if (DevIndex != 0 || !s_attached || port == NULL)
    {
        return 0;
    }
    int fd = open(port, O_RDWR | O_NOCTTY);
    if (fd <= 0 || fd > MAX_HANDLES)
    {
        if (fd > 0)
        {
            close(fd);
        }
        return 0;
    }
    struct termios tio;
    if (tcgetattr(fd, &tio) == 0)
    {
        cfmakeraw(&tio);
        tcsetattr(fd, TCSANOW, &tio);
    }
    handle_state *h = &s_handles[fd - 1];
    memset(h, 0, sizeof(*h));
    h->fd = fd;
    h->readMaxTransferSizeDown = 4096;
    h->writeMaxTransferSizeDown = 4096;
    return fd;
}

void USBBULK_Close(int hDevice)
{
    handle_state *h = lookup(hDevice);
    if (h != NULL)
    {
        close(h->fd);
        h->fd = 0;
    }
}

int USBBULK_Write(int hDevice, const void *pBuffer, int BytesToWrite)
{
    handle_state *h = lookup(hDevice);
    return h == NULL ? -EBADF : write_line(h, pBuffer, BytesToWrite);
}

int USBBULK_ReadTimed(int hDevice, void *pBuffer, int BytesToRead, uint32_t ms)
{
    handle_state *h = lookup(hDevice);
    return h == NULL ? -EBADF : read_line(h, pBuffer, BytesToRead, (int)ms);
}

int USBBULK_Read(int hDevice, void *pBuffer, int BytesToRead)
{
    handle_state *h = lookup(hDevice);
    if (h == NULL)
    {
        return -EBADF;
    }
    return read_line(h, pBuffer, BytesToRead, h->readTimeout > 0 ? h->readTimeout : DEFAULT_TIMEOUT);
}

int USBBULK_WriteRead(int hDevice, const void *pWrBuffer, int BytesToWrite, void *pRdBuffer, int BytesToRead)
{
    int written = USBBULK_Write(hDevice, pWrBuffer, BytesToWrite);
    if (written != BytesToWrite)
    {
        return 0;
    }
    return USBBULK_Read(hDevice, pRdBuffer, BytesToRead) == BytesToRead ? written : 0;
}

int USBBULK_FlushRx(int hDevice)
{
    handle_state *h = lookup(hDevice);
    return h != NULL && tcflush(h->fd, TCIFLUSH) == 0;
}

int USBBULK_ResetPipe(int hDevice)
{
    return USBBULK_FlushRx(hDevice);
}

int USBBULK_ResetDevice(int hDevice)
{
    if (lookup(hDevice) == NULL || !s_attached)
    {
        return 0;
    }
    detach();
    attach();
    return 1;
}

void USBBULK_CancelRead(int hDevice)
{
    (void)hDevice;
}

uint32_t USBBULK_GetSN(int hDevice, char *pBuffer, uint32_t BufferSize)
{
    return lookup(hDevice) == NULL ? 0 : (uint32_t)fill_text(pBuffer, BufferSize, "RZ0000001");
}

uint32_t USBBULK_GetVendorName(int hDevice, char *s, uint32_t Size)
{
    return lookup(hDevice) == NULL ? 0 : (uint32_t)fill_text(s, Size, "RENROZO");
}

uint32_t USBBULK_GetProductName(int hDevice, char *s, uint32_t Size)
{
    return lookup(hDevice) == NULL ? 0 : (uint32_t)fill_text(s, Size, "USB Bulk Device");
}

int USBBULK_GetConfigDescriptor(int hDevice, void *pBuffer, int BufferSize)
{
    int length = (int)sizeof(s_configDescriptor);
    if (lookup(hDevice) == NULL || pBuffer == NULL || BufferSize <= 0)
    {
        return 0;
    }
    if (length > BufferSize)
    {
        length = BufferSize;
    }
    memcpy(pBuffer, s_configDescriptor, (size_t)length);
    return length;
}

uint32_t USBBULK_GetDriverCompileDate(char *s, uint32_t Size)
{
    return (uint32_t)fill_text(s, Size, __DATE__ " " __TIME__);
}

uint32_t USBBULK_GetVersion(void)
{
    return DRIVER_VERSION;
}

uint32_t USBBULK_GetDriverVersion(void)
{
    return DRIVER_VERSION;
}

uint32_t USBBULK_GetEnumTickCount(int hDevice)
{
    return lookup(hDevice) == NULL ? 0 : s_enumTick;
}

uint32_t USBBULK_SetMode(int hDevice, uint32_t Mode)
{
    handle_state *h = lookup(hDevice);
    if (h == NULL)
    {
        return 0;
    }
    h->mode = Mode;
    return 1;
}

uint32_t USBBULK_GetMode(int hDevice)
{
    handle_state *h = lookup(hDevice);
    return h == NULL ? 0 : h->mode;
}

void USBBULK_SetReadTimeout(int hDevice, int Timeout)
{
    handle_state *h = lookup(hDevice);
    if (h != NULL)
    {
        h->readTimeout = Timeout;
    }
}

void USBBULK_SetWriteTimeout(int hDevice, int Timeout)
{
    handle_state *h = lookup(hDevice);
    if (h != NULL)
    {
        h->writeTimeout = Timeout;
    }
}

uint32_t USBBULK_GetReadMaxTransferSize(int hDevice)
{
    return lookup(hDevice) == NULL ? 0 : 65536;
}

uint32_t USBBULK_GetWriteMaxTransferSize(int hDevice)
{
    return lookup(hDevice) == NULL ? 0 : 65536;
}

uint32_t USBBULK_GetReadMaxTransferSizeDown(int hDevice)
{
    handle_state *h = lookup(hDevice);
    return h == NULL ? 0 : h->readMaxTransferSizeDown;
}

uint32_t USBBULK_GetWriteMaxTransferSizeDown(int hDevice)
{
    handle_state *h = lookup(hDevice);
    return h == NULL ? 0 : h->writeMaxTransferSizeDown;
}

uint32_t USBBULK_SetReadMaxTransferSizeDown(int hDevice, uint32_t TransferSize)
{
    handle_state *h = lookup(hDevice);
    if (h == NULL || TransferSize == 0)
    {
        return 0;
    }
    h->readMaxTransferSizeDown = TransferSize;
    return TransferSize;
}

uint32_t USBBULK_SetWriteMaxTransferSizeDown(int hDevice, uint32_t TransferSize)
{
    handle_state *h = lookup(hDevice);
    if (h == NULL || TransferSize == 0)
    {
        return 0;
    }
    h->writeMaxTransferSizeDown = TransferSize;
    return TransferSize;
}
