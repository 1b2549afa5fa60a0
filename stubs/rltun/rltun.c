/*
 * Stands in for librltun, the app's native tunnel library (TunnelManager's NativeTunnelWrapper).
 *
 * startCTunnel(fd, caBundlePath, deviceApiKey) runs the tunnel on the calling thread: it keeps the
 * two strings, reads the packets that arrive on the VPN interface's descriptor (counting them and
 * dropping them: this stand-in forwards nothing) and blocks until stopCTunnel is called. A stop
 * that comes before its start has begun ends that start at once.
 *
 * The rltun* functions report the state, for the stand-in phone's tests.
 *
 * Built by stubs/Android/Android.csproj: cc -shared -fPIC -pthread -o librltun.so rltun.c
 */
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <string.h>
#include <unistd.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int running;
static int stops_pending;
static int wake_pipe[2] = { -1, -1 };
static int tunnel_fd = -1;
static int start_count;
static long packet_count;
static char ca_bundle_path[4096];
static char device_api_key[1024];

static void copy_text(char *dest, size_t size, const char *text)
{
    if (text == NULL)
    {
        dest[0] = '\0';
        return;
    }
    strncpy(dest, text, size - 1);
    dest[size - 1] = '\0';
}

void startCTunnel(int fd, const char *caBundlePath, const char *deviceApiKey)
{
    int wake_read;
    int watch_fd = fd;
    char packet[65536];

    pthread_mutex_lock(&lock);
    if (stops_pending > 0 || running || pipe(wake_pipe) != 0)
    {
        if (stops_pending > 0)
        {
            stops_pending--;
        }
        pthread_mutex_unlock(&lock);
        return;
    }
    running = 1;
    start_count++;
    tunnel_fd = fd;
    packet_count = 0;
    copy_text(ca_bundle_path, sizeof ca_bundle_path, caBundlePath);
    copy_text(device_api_key, sizeof device_api_key, deviceApiKey);
    wake_read = wake_pipe[0];
    pthread_mutex_unlock(&lock);

    for (;;)
    {
        struct pollfd fds[2];
        int count = 1;

        fds[0].fd = wake_read;
        fds[0].events = POLLIN;
        if (watch_fd >= 0)
        {
            fds[1].fd = watch_fd;
            fds[1].events = POLLIN;
            count = 2;
        }
        if (poll(fds, count, -1) < 0)
        {
            if (errno == EINTR)
            {
                continue;
            }
            break;
        }
        if (fds[0].revents != 0)
        {
            break;
        }
        if (count == 2 && fds[1].revents != 0)
        {
            ssize_t length;
            if ((fds[1].revents & POLLIN) == 0)
            {
                /* Hung up, failed or closed: wait for the stop alone. */
                watch_fd = -1;
                continue;
            }
            length = read(watch_fd, packet, sizeof packet);
            if (length > 0)
            {
                pthread_mutex_lock(&lock);
                packet_count++;
                pthread_mutex_unlock(&lock);
            }
            else if (length < 0 && errno == EINTR)
            {
                continue;
            }
            else
            {
                /* The interface went away: wait for the stop alone. */
                watch_fd = -1;
            }
        }
    }

    pthread_mutex_lock(&lock);
    close(wake_pipe[0]);
    close(wake_pipe[1]);
    wake_pipe[0] = wake_pipe[1] = -1;
    tunnel_fd = -1;
    running = 0;
    pthread_mutex_unlock(&lock);
}

void stopCTunnel(void)
{
    pthread_mutex_lock(&lock);
    if (running)
    {
        ssize_t written = write(wake_pipe[1], "x", 1);
        (void)written;
    }
    else
    {
        stops_pending++;
    }
    pthread_mutex_unlock(&lock);
}

int rltunIsRunning(void)
{
    int result;
    pthread_mutex_lock(&lock);
    result = running;
    pthread_mutex_unlock(&lock);
    return result;
}

int rltunTunnelFd(void)
{
    int result;
    pthread_mutex_lock(&lock);
    result = tunnel_fd;
    pthread_mutex_unlock(&lock);
    return result;
}

int rltunStartCount(void)
{
    int result;
    pthread_mutex_lock(&lock);
    result = start_count;
    pthread_mutex_unlock(&lock);
    return result;
}

long rltunPacketCount(void)
{
    long result;
    pthread_mutex_lock(&lock);
    result = packet_count;
    pthread_mutex_unlock(&lock);
    return result;
}

/* Copies the CA bundle path of the last start into buffer; returns its length. */
int rltunCopyCaBundlePath(char *buffer, int size)
{
    int length;
    pthread_mutex_lock(&lock);
    copy_text(buffer, (size_t)size, ca_bundle_path);
    length = (int)strlen(buffer);
    pthread_mutex_unlock(&lock);
    return length;
}

/* Copies the device API key of the last start into buffer; returns its length. */
int rltunCopyDeviceApiKey(char *buffer, int size)
{
    int length;
    pthread_mutex_lock(&lock);
    copy_text(buffer, (size_t)size, device_api_key);
    length = (int)strlen(buffer);
    pthread_mutex_unlock(&lock);
    return length;
}
