/* Stand-in for the native iOS sensor library (XsBleApi + SensorControlObjC) behind DllImport("__Internal"). */
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*CallbackFunction)(const char *message, const char *payload);
typedef struct { char *value; } StringStruct;
typedef struct { int redefDisabled, inclinationWarning, magneticDistortion, verticalMagneticField,
                 headingUnreliable, mfmActive, clipping, xkf3Warning; } Flags;
typedef struct { float w, x, y, z; uint32_t timestamp; Flags flags; } OrientationStruct;
typedef struct { float x, y, z; uint32_t timestamp; Flags flags; } VelocityStruct;

/* simulated sensors; output mode 0 orientation, 1 velocity, 2 both; LED 0 on, 1 off, 2 blink */
typedef struct {
    char uuid[64];
    int rssi, battery, connected, asleep, outputMode, redefMode, ledState;
    float q[4], v[3];
    OrientationStruct lastOrientation;
    VelocityStruct lastVelocity;
} Sensor;

typedef struct Message { char *type, *payload; struct Message *next; } Message;

#define MAX_SENSORS 16
#define BATTERY_LOW 10
#define RSSI_LOW -90
#define MSG(t) "SensorAPI.iOS.MessageType." t

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t queued = PTHREAD_COND_INITIALIZER;
static Sensor sensors[MAX_SENSORS];
static int sensorCount;
static CallbackFunction callback;
static Message *head, *tail;
static int workerStarted;

static uint32_t nowMs(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

static Sensor *find(const char *uuid)
{
    for (int i = 0; i < sensorCount; i++)
        if (uuid && strcmp(sensors[i].uuid, uuid) == 0)
            return &sensors[i];
    return NULL;
}

/* messages reach the managed side in order, from the library's own thread, as the BLE stack would answer */
static void *deliver(void *arg)
{
    for (;;)
    {
        pthread_mutex_lock(&lock);
        while (!head)
            pthread_cond_wait(&queued, &lock);
        Message *m = head;
        head = m->next;
        if (!head)
            tail = NULL;
        CallbackFunction cb = callback;
        pthread_mutex_unlock(&lock);
        if (cb)
            cb(m->type, m->payload);
        free(m->type);
        free(m->payload);
        free(m);
    }
    return arg;
}

/* caller holds the lock */
static void post(const char *type, const char *payload)
{
    Message *m = calloc(1, sizeof(Message));
    m->type = strdup(type);
    m->payload = strdup(payload);
    if (tail)
        tail->next = m;
    else
        head = m;
    tail = m;
    pthread_cond_signal(&queued);
}

static void postSensor(const char *type, Sensor *s, const char *field, const char *value)
{
    char payload[256];
    snprintf(payload, sizeof payload, "{\"SensorId\":\"%s\",\"%s\":\"%s\"}", s->uuid, field, value);
    post(type, payload);
}

static StringStruct copyString(const char *text)
{
    StringStruct result = { strdup(text) };   /* the marshaller frees it */
    return result;
}

void setMessageCallbackFunction(CallbackFunction cb)
{
    pthread_mutex_lock(&lock);
    callback = cb;
    pthread_mutex_unlock(&lock);
}

void init(void)
{
    pthread_mutex_lock(&lock);
    if (!workerStarted)
    {
        pthread_t thread;
        pthread_create(&thread, NULL, deliver, NULL);
        pthread_detach(thread);
        workerStarted = 1;
    }
    post(MSG("RadioReady"), "{\"RadioReady\":\"1\"}");
    pthread_mutex_unlock(&lock);
}

void scanForSensors(void)
{
    char payload[MAX_SENSORS * 128] = "[";
    pthread_mutex_lock(&lock);
    for (int i = 0; i < sensorCount; i++)
    {
        if (sensors[i].connected || sensors[i].asleep)
            continue;
        size_t n = strlen(payload);
        snprintf(payload + n, sizeof payload - n, "%s{\"SensorId\":\"%s\",\"Rssi\":%d}",
                 n > 1 ? "," : "", sensors[i].uuid, sensors[i].rssi);
    }
    strcat(payload, "]");
    post(MSG("SensorsDiscovered"), payload);
    pthread_mutex_unlock(&lock);
}

void connectSensor(const char *uuid)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (!s || s->asleep)
    {
        char payload[256];
        snprintf(payload, sizeof payload, "{\"SensorId\":\"%s\",\"ErrorMsg\":\"Sensor not found\"}", uuid ? uuid : "");
        post(MSG("SensorFailedToConnect"), payload);
    }
    else if (!s->connected)
    {
        s->connected = 1;
        postSensor(MSG("SensorConnected"), s, "ErrorMsg", "");
    }
    pthread_mutex_unlock(&lock);
}

void disconnectSensor(const char *uuid)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s && s->connected)
    {
        s->connected = 0;
        postSensor(MSG("SensorDisconnected"), s, "ErrorMsg", "");
    }
    pthread_mutex_unlock(&lock);
}

/* a connected sensor streams a new sample at each read while its output mode includes the data */
OrientationStruct getOrientation(const char *uuid)
{
    OrientationStruct o = { 0 };
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s)
    {
        if (s->connected && s->outputMode != 1)
        {
            OrientationStruct sample = { s->q[0], s->q[1], s->q[2], s->q[3], nowMs() };
            s->lastOrientation = sample;
        }
        o = s->lastOrientation;
    }
    pthread_mutex_unlock(&lock);
    return o;
}

VelocityStruct getVelocity(const char *uuid)
{
    VelocityStruct v = { 0 };
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s)
    {
        if (s->connected && s->outputMode != 0)
        {
            VelocityStruct sample = { s->v[0], s->v[1], s->v[2], nowMs() };
            s->lastVelocity = sample;
        }
        v = s->lastVelocity;
    }
    pthread_mutex_unlock(&lock);
    return v;
}

static int readInt(const char *uuid, size_t offset, int missing)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    int value = s ? *(int *)((char *)s + offset) : missing;
    pthread_mutex_unlock(&lock);
    return value;
}

static void writeInt(const char *uuid, size_t offset, int value)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s && s->connected)
        *(int *)((char *)s + offset) = value;
    pthread_mutex_unlock(&lock);
}

int getBatteryLevel(const char *uuid) { return readInt(uuid, offsetof(Sensor, battery), 0); }
int getRssiLevel(const char *uuid) { return readInt(uuid, offsetof(Sensor, rssi), -127); }
void setSensorOutputMode(const char *uuid, int mode) { writeInt(uuid, offsetof(Sensor, outputMode), mode); }
void setSensorRedefMode(const char *uuid, int mode) { writeInt(uuid, offsetof(Sensor, redefMode), mode); }
void setLedState(const char *uuid, int state) { writeInt(uuid, offsetof(Sensor, ledState), state); }

StringStruct getSerialNumber(const char *uuid)
{
    char serial[32] = "";
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s)
        snprintf(serial, sizeof serial, "SN-%.8s", s->uuid);
    pthread_mutex_unlock(&lock);
    return copyString(serial);
}

/* the sensor drops the link and stops advertising until it is woken (sim_addSensor again) */
void enterDeepSleep(const char *uuid)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s && s->connected)
    {
        s->connected = 0;
        s->asleep = 1;
        postSensor(MSG("SensorDisconnected"), s, "ErrorMsg", "Sensor entered deep sleep");
    }
    pthread_mutex_unlock(&lock);
}

StringStruct getXsBleApiVerionNumber(void) { return copyString("1.0.0-standin"); }
StringStruct getSensorControlObjCVersionNumber(void) { return copyString("1.0.0-standin"); }

/* ---- simulator API for the host and the tests ---- */

void sim_reset(void)
{
    pthread_mutex_lock(&lock);
    memset(sensors, 0, sizeof sensors);
    sensorCount = 0;
    pthread_mutex_unlock(&lock);
}

/* adds a sensor in range (or wakes a sleeping one); it rests upright with identity orientation */
void sim_addSensor(const char *uuid, int rssi, int battery)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (!s && sensorCount < MAX_SENSORS)
    {
        s = &sensors[sensorCount++];
        memset(s, 0, sizeof *s);
        snprintf(s->uuid, sizeof s->uuid, "%s", uuid);
        s->q[0] = 1;
        s->redefMode = -1;
        s->ledState = 1;
    }
    if (s)
    {
        s->rssi = rssi;
        s->battery = battery;
        s->asleep = 0;
    }
    pthread_mutex_unlock(&lock);
}

void sim_setOrientation(const char *uuid, float w, float x, float y, float z)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s)
    {
        s->q[0] = w; s->q[1] = x; s->q[2] = y; s->q[3] = z;
    }
    pthread_mutex_unlock(&lock);
}

void sim_setVelocity(const char *uuid, float x, float y, float z)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s)
    {
        s->v[0] = x; s->v[1] = y; s->v[2] = z;
    }
    pthread_mutex_unlock(&lock);
}

/* a connected sensor warns once when its battery falls below 10 % */
void sim_setBattery(const char *uuid, int battery)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s)
    {
        if (s->connected && battery < BATTERY_LOW && s->battery >= BATTERY_LOW)
        {
            char value[16];
            snprintf(value, sizeof value, "%d", battery);
            postSensor(MSG("SensorBatteryLow"), s, "BatteryLevel", value);
        }
        s->battery = battery;
    }
    pthread_mutex_unlock(&lock);
}

/* a connected sensor warns once when its signal falls to -90 dBm or below */
void sim_setRssi(const char *uuid, int rssi)
{
    pthread_mutex_lock(&lock);
    Sensor *s = find(uuid);
    if (s)
    {
        if (s->connected && rssi <= RSSI_LOW && s->rssi > RSSI_LOW)
        {
            char value[16];
            snprintf(value, sizeof value, "%d", rssi);
            postSensor(MSG("SensorRssiLow"), s, "Rssi", value);
        }
        s->rssi = rssi;
    }
    pthread_mutex_unlock(&lock);
}

int sim_getLedState(const char *uuid) { return readInt(uuid, offsetof(Sensor, ledState), -1); }
int sim_getRedefMode(const char *uuid) { return readInt(uuid, offsetof(Sensor, redefMode), -1); }
int sim_getOutputMode(const char *uuid) { return readInt(uuid, offsetof(Sensor, outputMode), -1); }
int sim_isAsleep(const char *uuid) { return readInt(uuid, offsetof(Sensor, asleep), 0); }
