/*
 * Stand-in for the pen microphone, a device this host lacks. It opens a pty, links COMn in the
 * working directory to it (the path Mono's SerialPort opens for PortName COMn) and answers the
 * 64-byte frames the form sends, keeping the device's state in memory:
 *   [0] source, [1] destination (host 0, device 1), [2] command (0 read, 1 write),
 *   [3..14] chip ID, [15..34] owner (GB2312, zero-padded), [35] colour, [37] power switch,
 *   [63] CRC-8 of bytes 0..62 (polynomial 0x07, initial 0, MSB first).
 * Usage: penmic [COMn] [-n owner] [-o]   (-n: owner name in UTF-8; -o: power switch off)
 */
#include <iconv.h>
#include <pty.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define FRAME 64

static const unsigned char chip_id[12] = {0x32, 0x4D, 0x15, 0x0A, 0x47, 0x38, 0x31, 0x33, 0x06, 0x5F, 0xFF, 0x2E};
static unsigned char owner[20];
static const unsigned char colour = 2;
static unsigned char power = 1;
static const char *link_name = "COM3";

static unsigned char crc8(const unsigned char *data, int count)
{
    unsigned char crc = 0;
    for (int i = 0; i < count; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 0x80) ? (unsigned char)((crc << 1) ^ 0x07) : (unsigned char)(crc << 1);
    }
    return crc;
}

static void print_frame(const char *direction, const unsigned char *frame)
{
    printf("%s", direction);
    for (int i = 0; i < FRAME; i++)
        printf(" %02X", frame[i]);
    printf("\n");
}

static void set_owner(char *utf8)
{
    char *out = (char *)owner;
    size_t in_left = strlen(utf8), out_left = sizeof owner;
    iconv_t cd = iconv_open("GB2312", "UTF-8");
    if (cd == (iconv_t)-1 || iconv(cd, &utf8, &in_left, &out, &out_left) == (size_t)-1) {
        fprintf(stderr, "penmic: the owner must be at most 20 bytes of GB2312\n");
        exit(1);
    }
    iconv_close(cd);
}

static void unlink_and_exit(int signal_number)
{
    unlink(link_name);
    _exit(128 + signal_number);
}

int main(int argc, char **argv)
{
    int master, slave, option;
    struct termios raw;
    unsigned char frame[FRAME], reply[FRAME];

    setvbuf(stdout, NULL, _IOLBF, 0);
    while ((option = getopt(argc, argv, "n:o")) != -1) {
        if (option == 'n')
            set_owner(optarg);
        else if (option == 'o')
            power = 0;
        else
            return 2;
    }
    if (optind < argc)
        link_name = argv[optind];

    /* The slave side stays open here too, so the master reads no end when the form closes it. */
    if (openpty(&master, &slave, NULL, NULL, NULL) < 0 || tcgetattr(slave, &raw) < 0) {
        perror("penmic: openpty");
        return 1;
    }
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);
    unlink(link_name);
    if (symlink(ttyname(slave), link_name) < 0) {
        perror("penmic: symlink");
        return 1;
    }
    signal(SIGINT, unlink_and_exit);
    signal(SIGTERM, unlink_and_exit);
    signal(SIGHUP, unlink_and_exit);
    printf("%s -> %s\n", link_name, ttyname(slave));

    for (;;) {
        for (int got = 0; got < FRAME;) {
            ssize_t n = read(master, frame + got, FRAME - got);
            if (n <= 0)
                unlink_and_exit(0);
            got += n;
        }
        print_frame("<-", frame);
        /* Wrong CRC, addresses or command: no reply, as from a device that did not hear it. */
        if (crc8(frame, FRAME - 1) != frame[63] || frame[0] != 0 || frame[1] != 1 || frame[2] > 1)
            continue;
        if (frame[2] == 1) {
            /* A write is for this chip only, and the owner changes only with the power on. */
            if (memcmp(frame + 3, chip_id, sizeof chip_id) != 0)
                continue;
            if (power)
                memcpy(owner, frame + 15, sizeof owner);
        }
        /* From the device (1) to the host (0), command byte 0, for a read and a write alike. */
        memset(reply, 0, FRAME);
        reply[0] = 1;
        memcpy(reply + 3, chip_id, sizeof chip_id);
        memcpy(reply + 15, owner, sizeof owner);
        reply[35] = colour;
        reply[37] = power;
        reply[63] = crc8(reply, FRAME - 1);
        print_frame("->", reply);
        if (write(master, reply, FRAME) != FRAME)
            perror("penmic: write");
    }
}
