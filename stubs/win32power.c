/* Stand-in for the Windows power calls of CommonWin32.SleepControl: SetSuspendState (powrprof.dll)
   and ExitWindowsEx (user32.dll). Built as libpowrprof.so and libuser32.so. Instead of acting, each
   call appends one line to the file named by PROGDVB_POWER_LOG (stderr when unset). */
#include <stdio.h>
#include <stdlib.h>

static void WriteLine(const char *format, unsigned int value)
{
    const char *name = getenv("PROGDVB_POWER_LOG");
    FILE *f = name ? fopen(name, "a") : stderr;
    if (f == NULL)
        return;
    fprintf(f, format, value);
    if (f != stderr)
        fclose(f);
}

int SetSuspendState(int hibernate, int forceCritical, int disableWakeEvent)
{
    WriteLine("SetSuspendState hibernate=%u\n", hibernate ? 1 : 0);
    return 1;
}

int ExitWindowsEx(unsigned int flags, unsigned int reason)
{
    WriteLine("ExitWindowsEx flags=0x%x\n", flags);
    return 1;
}
