/* Stand-in for the hardware, not a real libusb: a libusb-1.0.so.0 of our own with only the libusb
 * functions that stubs/LibUsbDotNet and stubs/lib_gartavia call. Put first on LD_LIBRARY_PATH, it
 * emulates two devices (vendor 04d8):
 * - 0014, the nRF24LU1 radio dongle with the robot in range (bulk OUT 0x01, IN 0x81, 64 bytes):
 *   [AA ch dir] radio on, [BB] radio off, [FF addr payload...] a frame to the robot, answered by
 *   [FF 00] on IN. While the radio is on, the robot sends [01 d1..d7 id] for id B5, B6, B7 in turn,
 *   one frame per IN transfer, about every 100 ms.
 * - 003c, the robot's USB bootloader: QUERY_DEVICE 2, ERASE 4, PROGRAM_DEVICE 5, PROGRAM_COMPLETE 6,
 *   GET_DATA 7 and MOW_BATT 9, one pending reply per open handle.
 * The settings file named by USB_DEVICES_CONF, read again at every use, holds lines key=value:
 * dongle=1, robot=1 (plugged in), b5=, b6=, b7= (the seven sensor bytes of each frame), battery=
 * (the raw reading), firmware=, log= (a file that gets a line for each command the dongle takes:
 * "on CH DIR", "off", "frame" and the bytes after FF in hex) and memory= (a file that gets the
 * program memory at each PROGRAM_COMPLETE). */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define VENDOR 0x04d8
#define DONGLE 0x0014
#define ROBOT 0x003c
#define ERROR_NO_DEVICE (-4)
#define ERROR_NOT_FOUND (-5)
#define ERROR_TIMEOUT (-7)
#define PACKET 64
#define BYTES_PER_PACKET 56
#define PAYLOAD 58
#define FLASH_SIZE 0x8000

struct settings {
  int dongle, robot, battery, firmware;
  unsigned char sensors[3][7];
  char log[1024], memory[1024];
};

struct handle {
  int product;
  unsigned char reply[PACKET];
  int has_reply;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static int radio_on, pending_acks, next_frame;
static struct timespec frame_due;
static unsigned char flash[FLASH_SIZE];
static int flash_erased;
static int the_context;

static void read_settings(struct settings *s) {
  char line[1200];
  const char *path = getenv("USB_DEVICES_CONF");
  FILE *f = path ? fopen(path, "r") : NULL;
  memset(s, 0, sizeof *s);
  if (!f) return;
  while (fgets(line, sizeof line, f)) {
    char *value = strchr(line, '=');
    if (!value) continue;
    *value++ = 0;
    value[strcspn(value, "\r\n")] = 0;
    if (!strcmp(line, "dongle")) s->dongle = atoi(value);
    else if (!strcmp(line, "robot")) s->robot = atoi(value);
    else if (!strcmp(line, "battery")) s->battery = atoi(value);
    else if (!strcmp(line, "firmware")) s->firmware = atoi(value);
    else if (!strcmp(line, "log")) snprintf(s->log, sizeof s->log, "%s", value);
    else if (!strcmp(line, "memory")) snprintf(s->memory, sizeof s->memory, "%s", value);
    else if (line[0] == 'b' && line[1] >= '5' && line[1] <= '7' && !line[2]) {
      char *p = value;
      for (int i = 0; i < 7; i++) s->sensors[line[1] - '5'][i] = (unsigned char)strtol(p, &p, 0);
    }
  }
  fclose(f);
}

static int plugged(int product) {
  struct settings s;
  read_settings(&s);
  return product == DONGLE ? s.dongle : s.robot;
}

static void log_line(const char *format, ...) {
  struct settings s;
  va_list args;
  read_settings(&s);
  FILE *f = s.log[0] ? fopen(s.log, "a") : NULL;
  if (!f) return;
  va_start(args, format);
  vfprintf(f, format, args);
  va_end(args);
  fputc('\n', f);
  fclose(f);
}

static long ms_until(const struct timespec *t) {
  struct timespec now;
  clock_gettime(CLOCK_REALTIME, &now);
  return (t->tv_sec - now.tv_sec) * 1000 + (t->tv_nsec - now.tv_nsec) / 1000000;
}

static void add_ms(struct timespec *t, long ms) {
  t->tv_sec += ms / 1000;
  t->tv_nsec += (ms % 1000) * 1000000;
  if (t->tv_nsec >= 1000000000) {
    t->tv_sec++;
    t->tv_nsec -= 1000000000;
  }
}

int libusb_init(void **context) {
  if (context) *context = &the_context;
  return 0;
}

void libusb_exit(void *context) {}

void *libusb_open_device_with_vid_pid(void *context, unsigned short vendor, unsigned short product) {
  if (vendor != VENDOR || (product != DONGLE && product != ROBOT) || !plugged(product)) return NULL;
  struct handle *h = calloc(1, sizeof *h);
  h->product = product;
  return h;
}

void libusb_close(void *h) { free(h); }

int libusb_set_configuration(void *h, int configuration) { return 0; }

int libusb_claim_interface(void *h, int number) {
  return plugged(((struct handle *)h)->product) ? 0 : ERROR_NO_DEVICE;
}

int libusb_release_interface(void *h, int number) { return 0; }

int libusb_detach_kernel_driver(void *h, int number) { return ERROR_NOT_FOUND; }

static void dongle_out(const unsigned char *data, int length) {
  char text[3 * PACKET + 1] = "";
  pthread_mutex_lock(&lock);
  if (data[0] == 0xAA) {
    radio_on = 1;
    next_frame = 0;
    clock_gettime(CLOCK_REALTIME, &frame_due);
    add_ms(&frame_due, 100);
    log_line("on %d %d", data[1], data[2]);
  } else if (data[0] == 0xBB) {
    radio_on = 0;
    log_line("off");
  } else if (data[0] == 0xFF) {
    pending_acks++;
    for (int i = 1; i < length && i <= PACKET; i++) sprintf(text + 3 * (i - 1), " %02X", data[i]);
    log_line("frame%s", text);
  }
  pthread_cond_broadcast(&changed);
  pthread_mutex_unlock(&lock);
}

static int dongle_in(unsigned char *data, int length, int *transferred, unsigned int timeout) {
  struct timespec deadline, wake;
  unsigned char packet[PACKET] = {0};
  int result = ERROR_TIMEOUT;
  clock_gettime(CLOCK_REALTIME, &deadline);
  add_ms(&deadline, timeout);
  pthread_mutex_lock(&lock);
  for (;;) {
    if (!plugged(DONGLE)) {
      result = ERROR_NO_DEVICE;
      break;
    }
    if (pending_acks > 0) {
      pending_acks--;
      packet[0] = 0xFF;
      result = 0;
      break;
    }
    if (radio_on && ms_until(&frame_due) <= 0) {
      struct settings s;
      read_settings(&s);
      packet[0] = 0x01;
      memcpy(packet + 1, s.sensors[next_frame], 7);
      packet[8] = 0xB5 + next_frame;
      next_frame = (next_frame + 1) % 3;
      clock_gettime(CLOCK_REALTIME, &frame_due);
      add_ms(&frame_due, 100);
      result = 0;
      break;
    }
    if (ms_until(&deadline) <= 0) break;
    wake = radio_on && ms_until(&frame_due) < ms_until(&deadline) ? frame_due : deadline;
    pthread_cond_timedwait(&changed, &lock, &wake);
  }
  pthread_mutex_unlock(&lock);
  *transferred = 0;
  if (result == 0) {
    *transferred = length < PACKET ? length : PACKET;
    memcpy(data, packet, *transferred);
  }
  return result;
}

static unsigned int le32(const unsigned char *p) {
  return p[0] | p[1] << 8 | p[2] << 16 | (unsigned int)p[3] << 24;
}

static void robot_out(struct handle *h, const unsigned char *data) {
  struct settings s;
  unsigned int address = le32(data + 1), count = data[5];
  read_settings(&s);
  pthread_mutex_lock(&lock);
  if (!flash_erased) {
    memset(flash, 0xFF, sizeof flash);
    flash_erased = 1;
  }
  memset(h->reply, 0, PACKET);
  switch (data[0]) {
    case 2: /* QUERY_DEVICE: one program region at 0 of FLASH_SIZE bytes */
      h->reply[0] = 2;
      h->reply[1] = BYTES_PER_PACKET;
      h->reply[2] = 1;
      h->reply[3] = 1;
      h->reply[8] = FLASH_SIZE & 0xFF;
      h->reply[9] = FLASH_SIZE >> 8;
      h->reply[12] = 0xFF;
      h->has_reply = 1;
      break;
    case 4: /* ERASE */
      memset(flash, 0xFF, sizeof flash);
      break;
    case 5: /* PROGRAM_DEVICE: the count's bytes are right-aligned in the payload */
      for (unsigned int i = 0; i < count && i < PAYLOAD && address + i < FLASH_SIZE; i++)
        flash[address + i] = data[6 + PAYLOAD - count + i];
      break;
    case 6: /* PROGRAM_COMPLETE */
      if (s.memory[0]) {
        FILE *f = fopen(s.memory, "wb");
        if (f) {
          fwrite(flash, 1, sizeof flash, f);
          fclose(f);
        }
      }
      break;
    case 7: /* GET_DATA */
      memcpy(h->reply, data, 6);
      for (unsigned int i = 0; i < count && i < PAYLOAD && address + i < FLASH_SIZE; i++)
        h->reply[6 + i] = flash[address + i];
      h->has_reply = 1;
      break;
    case 9: /* MOW_BATT */
      h->reply[0] = 9;
      h->reply[6] = s.battery & 0xFF;
      h->reply[7] = (s.battery >> 8) & 0xFF;
      h->reply[8] = s.firmware;
      h->has_reply = 1;
      break;
  }
  pthread_mutex_unlock(&lock);
}

int libusb_bulk_transfer(void *device, unsigned char endpoint, unsigned char *data, int length,
                         int *transferred, unsigned int timeout) {
  struct handle *h = device;
  *transferred = 0;
  if (!plugged(h->product)) return ERROR_NO_DEVICE;
  if (h->product == DONGLE) {
    if (endpoint & 0x80) return dongle_in(data, length, transferred, timeout);
    dongle_out(data, length);
  } else if (endpoint & 0x80) {
    if (!h->has_reply) {
      struct timespec pause = {timeout / 1000, (timeout % 1000) * 1000000L};
      nanosleep(&pause, NULL);
      return ERROR_TIMEOUT;
    }
    h->has_reply = 0;
    *transferred = length < PACKET ? length : PACKET;
    memcpy(data, h->reply, *transferred);
    return 0;
  } else {
    robot_out(h, data);
  }
  *transferred = length;
  return 0;
}
