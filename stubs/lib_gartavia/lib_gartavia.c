/* Replacement for the maker's native lib_gartavia.dll, which can't be had: only the functions that
 * tordeNex calls, doing the work over libusb-1.0 to the radio dongle (04d8:0014) as Bzirf2Manager
 * does. init_gartavia turns the radio on and starts a reader thread that keeps the robot's last
 * sensor frames (B5, B6, B7); command_gartavia sends a command with the parameters the set_*
 * functions keep. Mono loads it for "lib_gartavia.dll" as lib_gartavia.so. */
#include <pthread.h>
#include <string.h>
#include <time.h>

#define VENDOR 0x04d8
#define DONGLE 0x0014
#define PC_ADDRESS 0x01
#define GARTAVIA_ADDRESS 0x02
#define PACKET 64

int libusb_init(void **context);
void *libusb_open_device_with_vid_pid(void *context, unsigned short vendor, unsigned short product);
void libusb_close(void *handle);
int libusb_set_configuration(void *handle, int configuration);
int libusb_claim_interface(void *handle, int number);
int libusb_release_interface(void *handle, int number);
int libusb_bulk_transfer(void *handle, unsigned char endpoint, unsigned char *data, int length,
                         int *transferred, unsigned int timeout);

static void *dongle;
static pthread_t reader;
static volatile int reading;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static unsigned char frames[3][7];
static struct timespec last_frame;
static unsigned char speed, rotation, time_, distance, rotation_axis, radius, frequency;

static int send_packet(unsigned char *data, int length) {
  int sent = 0;
  return libusb_bulk_transfer(dongle, 0x01, data, length, &sent, 1000) == 0 ? 0 : -1;
}

static void *read_frames(void *unused) {
  unsigned char buffer[PACKET];
  int length;
  while (reading) {
    if (libusb_bulk_transfer(dongle, 0x81, buffer, PACKET, &length, 200) != 0 || length < 9) continue;
    if (buffer[0] == 0x01 && buffer[8] >= 0xB5 && buffer[8] <= 0xB7) {
      pthread_mutex_lock(&lock);
      memcpy(frames[buffer[8] - 0xB5], buffer + 1, 7);
      clock_gettime(CLOCK_MONOTONIC, &last_frame);
      pthread_mutex_unlock(&lock);
    }
  }
  return NULL;
}

static unsigned char sensor(int frame, int index) {
  pthread_mutex_lock(&lock);
  unsigned char value = frames[frame][index];
  pthread_mutex_unlock(&lock);
  return value;
}

void usbinit_gartavia(void) { libusb_init(NULL); }

void close_gartavia(void) {
  unsigned char off[PACKET] = {0xBB};
  if (!dongle) return;
  reading = 0;
  pthread_join(reader, NULL);
  send_packet(off, PACKET);
  libusb_release_interface(dongle, 1);
  libusb_close(dongle);
  dongle = NULL;
}

/* Opens the dongle and turns the radio on at the channel; -1 when that fails. */
int init_gartavia(unsigned char channel) {
  unsigned char on[PACKET] = {0xAA, channel, PC_ADDRESS};
  close_gartavia();
  dongle = libusb_open_device_with_vid_pid(NULL, VENDOR, DONGLE);
  if (!dongle) return -1;
  libusb_set_configuration(dongle, 1);
  if (libusb_claim_interface(dongle, 1) != 0 || send_packet(on, PACKET) != 0) {
    libusb_close(dongle);
    dongle = NULL;
    return -1;
  }
  memset(frames, 0, sizeof frames);
  last_frame.tv_sec = 0;
  reading = 1;
  pthread_create(&reader, NULL, read_frames, NULL);
  return 0;
}

/* Sends [FF, robot address, command, speed, rotation, time, distance, axis, radius, frequency]. */
int command_gartavia(unsigned char command, unsigned char waitcommand) {
  unsigned char frame[10] = {0xFF, GARTAVIA_ADDRESS, command, speed, rotation, time_, distance,
                             rotation_axis, radius, frequency};
  return dongle ? send_packet(frame, sizeof frame) : -1;
}

void set_speed(int value) { speed = (unsigned char)value; }

/* Degrees to the robot's unit, degrees / 3.6, capped at 100. */
void set_rotation(int degrees) {
  double value = degrees / 3.6;
  rotation = value > 100 || value < 0 ? 100 : (unsigned char)(value + 0.5);
}

void set_distance(unsigned char value) { distance = value; }
void set_time(unsigned char value) { time_ = value; }
void set_radius(unsigned char value) { radius = value; }
void set_rotation_axis(unsigned char value) { rotation_axis = value; }

/* A buzzer frequency in Hz to the robot's timer count, 4000000 / (64 f) - 1, within 0..255. */
void set_frequency(int hertz) {
  double value = hertz == 0 ? 255 : 4000000.0 / (64.0 * hertz) - 1;
  frequency = value > 255 ? 255 : value < 0 ? 0 : (unsigned char)(value + 0.5);
}

unsigned char get_obs_center_right(void) { return sensor(0, 0); }
unsigned char get_obs_center_left(void) { return sensor(0, 1); }
unsigned char get_line_right(void) { return sensor(0, 2); }
unsigned char get_line_left(void) { return sensor(0, 3); }
unsigned char get_light(void) { return sensor(0, 4); }
int get_distance(void) { return sensor(0, 5) * 256 + sensor(0, 6); }
unsigned char get_obs_side_right(void) { return sensor(1, 0); }
unsigned char get_obs_side_left(void) { return sensor(1, 1); }
unsigned char get_mic(void) { return sensor(1, 4); }
float get_accel_X(void) { return (sensor(2, 0) - 128) * 0.016f; }
float get_accel_Y(void) { return (sensor(2, 1) - 128) * 0.016f; }
float get_accel_Z(void) { return (sensor(2, 2) - 128) * 0.016f; }

/* 1 while the robot's frames came in the last second. */
int gartavia_active(void) {
  struct timespec now;
  clock_gettime(CLOCK_MONOTONIC, &now);
  pthread_mutex_lock(&lock);
  long ms = (now.tv_sec - last_frame.tv_sec) * 1000 + (now.tv_nsec - last_frame.tv_nsec) / 1000000;
  int active = last_frame.tv_sec != 0 && ms < 1000;
  pthread_mutex_unlock(&lock);
  return active;
}
