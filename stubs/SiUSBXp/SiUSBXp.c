/*
 * Stand-in for SiUSBXp.dll, the controller's USB driver library, so that RGBMatrix's
 * SiUSBXpDevice runs without the hardware. It exports the SI_* functions that SiUSBXpDevice
 * calls, with the same signatures, and emulates one LED matrix controller (VID 18EF, PID E01C)
 * whose state lives as long as the process. A write queues the controller's answer; SI_Read
 * hands out at most what it is asked for of what is queued.
 *
 * Build: gcc -shared -fPIC -o SiUSBXp.dll.so SiUSBXp.c
 */
#include <stdint.h>
#include <string.h>

#define SI_SUCCESS 0x00
#define SI_DEVICE_NOT_FOUND 0xFF
#define SI_INVALID_HANDLE 0x01
#define SI_INVALID_PARAMETER 0x12

#define PAGE_COUNT 4096
#define PAGE_LENGTH 528
#define RECORD_COUNT 100
#define RECORD_LENGTH 5

/* Commands, as the program sends them. */
#define CMD_STOP_DISPLAY '0'
#define CMD_START_DISPLAY '1'
#define CMD_DISPLAY_TEST 'A'
#define CMD_PLAY 'R'
#define CMD_STOP_PLAY 'Q'
#define CMD_PREVIEW 'P'
#define CMD_WHITE_READ 119
#define CMD_WHITE_WRITE 87
#define CMD_RECEIVED 0x46
#define CMD_FLASH_READ 'L'
#define CMD_FLASH_WRITE 'S'
#define CMD_FLASH_ERASE 'E'
#define CMD_FLASH_SET 'C'

#define ACK 0x06
#define NO 0x15

static int initialised = 0;
static uint8_t flash[PAGE_COUNT][PAGE_LENGTH];
static int display_test = 0;
static uint8_t white[256][3];
static uint8_t received[RECORD_COUNT * RECORD_LENGTH];
static uint32_t sequence_count = 0;

static uint8_t answer[1 + PAGE_LENGTH + RECORD_COUNT * RECORD_LENGTH];
static uint32_t answer_length = 0;
static uint32_t answer_position = 0;
static int is_open = 0;
static int handle_token;

/* Erased flash, full white balance, and no received commands yet. */
static void initialise(void)
{
    if (!initialised)
    {
        memset(flash, 0xFF, sizeof(flash));
        memset(white, 63, sizeof(white));
        memset(received, 0xFF, sizeof(received));
        initialised = 1;
    }
}

static void queue2(uint8_t first, uint8_t second)
{
    answer[0] = first;
    answer[1] = second;
    answer_length = 2;
}

/* Works out the controller's answer to one written frame. */
static void handle_frame(const uint8_t *data, uint32_t length)
{
    uint8_t command = data[0];
    answer_position = 0;
    switch (command)
    {
    case CMD_STOP_DISPLAY:
    case CMD_START_DISPLAY:
    case CMD_STOP_PLAY:
        queue2(command, ACK);
        break;
    case CMD_PLAY:
        queue2(command, length >= 5 ? ACK : NO);
        break;
    case CMD_PREVIEW:
        queue2(command, length >= 1 + 192 ? ACK : NO);
        break;
    case CMD_DISPLAY_TEST:
        if (length >= 2 && data[1] == '?')
        {
            queue2(command, display_test ? '1' : '0');
        }
        else if (length >= 2 && (data[1] == '0' || data[1] == '1'))
        {
            display_test = data[1] == '1';
            queue2(command, ACK);
        }
        else
        {
            queue2(command, NO);
        }
        break;
    case CMD_WHITE_READ:
        if (length < 2)
        {
            queue2(command, NO);
            break;
        }
        answer[0] = command;
        memcpy(answer + 1, white[data[1]], 3);
        answer_length = 4;
        break;
    case CMD_WHITE_WRITE:
        if (length < 5)
        {
            queue2(command, NO);
            break;
        }
        white[data[1]][0] = data[2] % 64;
        white[data[1]][1] = data[3] % 64;
        white[data[1]][2] = data[4] % 64;
        queue2(command, ACK);
        break;
    case CMD_RECEIVED:
        answer[0] = command;
        memcpy(answer + 1, received, sizeof(received));
        answer_length = 1 + sizeof(received);
        break;
    case CMD_FLASH_READ:
    {
        uint32_t page = length >= 5 ? (uint32_t)data[1] | (uint32_t)data[2] << 8 | (uint32_t)data[3] << 16 | (uint32_t)data[4] << 24 : PAGE_COUNT;
        if (page >= PAGE_COUNT)
        {
            queue2(NO, NO);
            break;
        }
        answer[0] = command;
        memcpy(answer + 1, flash[page], PAGE_LENGTH);
        answer_length = 1 + PAGE_LENGTH;
        break;
    }
    case CMD_FLASH_WRITE:
    {
        uint32_t page = length >= 3 ? (uint32_t)data[1] | (uint32_t)data[2] << 8 : PAGE_COUNT;
        if (length < 3 + PAGE_LENGTH || page >= PAGE_COUNT)
        {
            queue2(command, NO);
            break;
        }
        memcpy(flash[page], data + 3, PAGE_LENGTH);
        queue2(command, ACK);
        break;
    }
    case CMD_FLASH_ERASE:
        memset(flash, 0xFF, sizeof(flash));
        queue2(command, 100);
        break;
    case CMD_FLASH_SET:
        if (length < 3)
        {
            queue2(command, NO);
            break;
        }
        sequence_count = (uint32_t)data[1] | (uint32_t)data[2] << 8;
        queue2(command, ACK);
        break;
    default:
        queue2(command, NO);
        break;
    }
}

int SI_GetNumDevices(uint32_t *numDevices)
{
    if (numDevices == NULL)
    {
        return SI_INVALID_PARAMETER;
    }
    *numDevices = 1;
    return SI_SUCCESS;
}

int SI_GetProductString(uint32_t deviceNum, char *deviceString, uint32_t options)
{
    static const char *const strings[] = { "EMU00001", "RGB LED Matrix Controller (Emulation)", "emulated", "18EF", "E01C" };
    if (deviceNum != 0)
    {
        return SI_DEVICE_NOT_FOUND;
    }
    if (deviceString == NULL || options > 4)
    {
        return SI_INVALID_PARAMETER;
    }
    strcpy(deviceString, strings[options]);
    return SI_SUCCESS;
}

int SI_Open(uint32_t deviceNum, void **handle)
{
    if (deviceNum != 0)
    {
        return SI_DEVICE_NOT_FOUND;
    }
    if (handle == NULL)
    {
        return SI_INVALID_PARAMETER;
    }
    initialise();
    is_open = 1;
    answer_length = 0;
    answer_position = 0;
    *handle = &handle_token;
    return SI_SUCCESS;
}

int SI_Close(void *handle)
{
    if (handle != &handle_token || !is_open)
    {
        return SI_INVALID_HANDLE;
    }
    is_open = 0;
    return SI_SUCCESS;
}

int SI_Write(void *handle, const uint8_t *buffer, uint32_t bytesToWrite, uint32_t *bytesWritten, void *overlapped)
{
    (void)overlapped;
    if (handle != &handle_token || !is_open)
    {
        return SI_INVALID_HANDLE;
    }
    if (buffer == NULL || bytesWritten == NULL || bytesToWrite == 0)
    {
        return SI_INVALID_PARAMETER;
    }
    handle_frame(buffer, bytesToWrite);
    *bytesWritten = bytesToWrite;
    return SI_SUCCESS;
}

int SI_Read(void *handle, uint8_t *buffer, uint32_t bytesToRead, uint32_t *bytesReturned, void *overlapped)
{
    uint32_t available;
    (void)overlapped;
    if (handle != &handle_token || !is_open)
    {
        return SI_INVALID_HANDLE;
    }
    if (buffer == NULL || bytesReturned == NULL)
    {
        return SI_INVALID_PARAMETER;
    }
    available = answer_length - answer_position;
    if (available > bytesToRead)
    {
        available = bytesToRead;
    }
    memcpy(buffer, answer + answer_position, available);
    answer_position += available;
    *bytesReturned = available;
    return SI_SUCCESS;
}

int SI_SetTimeouts(uint32_t readTimeout, uint32_t writeTimeout)
{
    (void)readTimeout;
    (void)writeTimeout;
    return SI_SUCCESS;
}
