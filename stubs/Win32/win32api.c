/*
 * Stand-in for the Windows API calls Obdalor makes (Kernel32.dll QueryPerformanceFrequency and
 * QueryPerformanceCounter, User32.dll PeekMessage), for Mono on Linux. Mono finds it through the
 * dllmap lines in Obdalor.exe.config.
 */
#include <stdint.h>
#include <time.h>

typedef int (*message_waiting_check)(void);

static message_waiting_check message_waiting;

/* The counter is the monotonic clock in nanoseconds. */
int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
	return 1;
}

/* Called once by the managed side with its check for a message waiting in Windows Forms. */
void SetMessageWaitingCheck(message_waiting_check check)
{
	message_waiting = check;
}

/* Only tells whether a message is waiting; the message is left for Windows Forms. */
int PeekMessage(void *message, void *window, unsigned int filter_min, unsigned int filter_max, unsigned int flags)
{
	return message_waiting != 0 && message_waiting();
}
