/*
 * Stand-in for kernel32.dll's serial functions that GsmModem.CommPort calls, over POSIX termios,
 * for running under Mono on Linux. Not Windows' library: only the calls the program makes.
 * Mono maps kernel32.dll to "__Internal", so load this library with LD_PRELOAD:
 *   gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c
 *   LD_PRELOAD=$PWD/stubs/libkernel32.so mono Quasalia.Services.exe
 * DCB and COMMTIMEOUTS are laid out as in Windows.
 */
#include <fcntl.h>
#include <poll.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

typedef struct {
    unsigned int DCBlength, BaudRate;
    unsigned int flags; /* the bit fields fBinary, fParity, ... */
    unsigned short wReserved, XonLim, XoffLim;
    unsigned char ByteSize, Parity, StopBits;
    char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
    unsigned short wReserved1;
} DCB;

typedef struct {
    unsigned int ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
        WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

#define MAX_PORTS 1024
/* the driver's timeouts of a newly opened port: 100 ms between bytes, no total timeout */
static const COMMTIMEOUTS default_timeouts = { 100, 0, 0, 0, 0 };
static COMMTIMEOUTS timeouts[MAX_PORTS];

static const struct { int rate; speed_t speed; } speeds[] = {
    { 1200, B1200 }, { 2400, B2400 }, { 4800, B4800 }, { 9600, B9600 }, { 19200, B19200 },
    { 38400, B38400 }, { 57600, B57600 }, { 115200, B115200 },
};

static long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

int CreateFile(const char *name, unsigned int access, int share, int security, int disposition,
               int flags, int template_file)
{
    struct termios tio;
    int fd = open(name, O_RDWR | O_NOCTTY);
    if (fd < 0)
        return -1;
    if (fd >= MAX_PORTS || tcgetattr(fd, &tio) != 0) {
        close(fd);
        return -1;
    }
    cfmakeraw(&tio);
    tio.c_cflag |= CLOCAL | CREAD;
    tcsetattr(fd, TCSANOW, &tio);
    /* a port is opened with empty buffers */
    tcflush(fd, TCIOFLUSH);
    timeouts[fd] = default_timeouts;
    return fd;
}

int GetCommTimeouts(int fd, COMMTIMEOUTS *t)
{
    if (fd < 0 || fd >= MAX_PORTS)
        return 0;
    *t = timeouts[fd];
    return 1;
}

int SetCommTimeouts(int fd, const COMMTIMEOUTS *t)
{
    if (fd < 0 || fd >= MAX_PORTS)
        return 0;
    timeouts[fd] = *t;
    return 1;
}

int GetCommState(int fd, DCB *dcb)
{
    struct termios tio;
    speed_t speed;
    unsigned i;
    if (tcgetattr(fd, &tio) != 0)
        return 0;
    speed = cfgetospeed(&tio);
    dcb->DCBlength = sizeof(DCB);
    dcb->BaudRate = 0;
    for (i = 0; i < sizeof speeds / sizeof speeds[0]; i++)
        if (speeds[i].speed == speed)
            dcb->BaudRate = speeds[i].rate;
    switch (tio.c_cflag & CSIZE) {
    case CS5: dcb->ByteSize = 5; break;
    case CS6: dcb->ByteSize = 6; break;
    case CS7: dcb->ByteSize = 7; break;
    default: dcb->ByteSize = 8; break;
    }
    dcb->Parity = !(tio.c_cflag & PARENB) ? 0 : (tio.c_cflag & PARODD) ? 1 : 2;
    dcb->StopBits = !(tio.c_cflag & CSTOPB) ? 0 : dcb->ByteSize == 5 ? 1 : 2;
    return 1;
}

int SetCommState(int fd, const DCB *dcb)
{
    struct termios tio;
    unsigned i;
    int found = 0;
    if (tcgetattr(fd, &tio) != 0)
        return 0;
    for (i = 0; i < sizeof speeds / sizeof speeds[0]; i++)
        if (speeds[i].rate == dcb->BaudRate) {
            cfsetspeed(&tio, speeds[i].speed);
            found = 1;
        }
    if (!found || dcb->ByteSize < 5 || dcb->ByteSize > 8 || dcb->Parity > 2 || dcb->StopBits > 2)
        return 0;
    /* as Windows: 1.5 stop bits (StopBits 1) go only with 5 data bits, 2 stop bits not with 5 */
    if ((dcb->StopBits == 1 && dcb->ByteSize != 5) || (dcb->StopBits == 2 && dcb->ByteSize == 5))
        return 0;
    tio.c_cflag &= ~(CSIZE | PARENB | PARODD | CSTOPB);
    tio.c_cflag |= dcb->ByteSize == 5 ? CS5 : dcb->ByteSize == 6 ? CS6 : dcb->ByteSize == 7 ? CS7 : CS8;
    if (dcb->Parity)
        tio.c_cflag |= PARENB | (dcb->Parity == 1 ? PARODD : 0);
    /* a UART sends 1.5 stop bits for CSTOPB with 5 data bits */
    if (dcb->StopBits)
        tio.c_cflag |= CSTOPB;
    return tcsetattr(fd, TCSANOW, &tio) == 0;
}

/* Reads by the COMMTIMEOUTS rules: the total timeout (multiplier * count + constant, none when
 * both are 0) bounds the whole read, and once a byte has come the read ends when the next one
 * does not come within the interval timeout (none when 0). */
int ReadFile(int fd, unsigned char *buffer, int count, int *read_count, void *overlapped)
{
    COMMTIMEOUTS t;
    long total, deadline, wait;
    int got = 0;
    struct pollfd p = { fd, POLLIN, 0 };
    if (fd < 0 || fd >= MAX_PORTS)
        return 0;
    t = timeouts[fd];
    total = (long)t.ReadTotalTimeoutMultiplier * count + t.ReadTotalTimeoutConstant;
    deadline = now_ms() + total;
    while (got < count) {
        wait = -1;
        if (total > 0)
            wait = deadline - now_ms() > 0 ? deadline - now_ms() : 0;
        if (got > 0 && t.ReadIntervalTimeout > 0 && (wait < 0 || (long)t.ReadIntervalTimeout < wait))
            wait = t.ReadIntervalTimeout;
        if (poll(&p, 1, (int)wait) <= 0)
            break;
        ssize_t n = read(fd, buffer + got, count - got);
        if (n <= 0)
            break;
        got += n;
    }
    *read_count = got;
    return 1;
}

int WriteFile(int fd, const unsigned char *buffer, int count, int *written, void *overlapped)
{
    int done = 0;
    while (done < count) {
        ssize_t n = write(fd, buffer + done, count - done);
        if (n < 0)
            break;
        done += n;
    }
    *written = done;
    return done == count;
}

int CloseHandle(int fd)
{
    return close(fd) == 0;
}
