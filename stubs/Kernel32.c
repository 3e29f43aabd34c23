/* Stand-in for the two calls SerializableTimer imports from Windows' Kernel32.dll, which Linux lacks:
   the performance counter and its frequency, from the monotonic clock in nanoseconds.
   Part 006's build compiles it with gcc into libKernel32.dll.so beside each program's output. */
#include <time.h>

int QueryPerformanceCounter(long long *ticks)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *ticks = now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}
