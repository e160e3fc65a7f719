/* Stand-in for the desktop client's programs (StartCalreza.exe, PopupWindow.exe, CalrezaClient):
   the build makes one native program under each name, so that Mono's Process.GetProcessesByName
   finds it. Started, it appends its name to client.log in its own folder, then runs until it is
   killed, or ten minutes at most. */
#include <libgen.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int main(void)
{
    char self[PATH_MAX], dir[PATH_MAX], log[PATH_MAX + 16];
    ssize_t n = readlink("/proc/self/exe", self, sizeof self - 1);
    if (n < 0)
        return 1;
    self[n] = '\0';
    strcpy(dir, self);
    snprintf(log, sizeof log, "%s/client.log", dirname(dir));
    FILE *f = fopen(log, "a");
    if (f) {
        fprintf(f, "%s started\n", basename(self));
        fclose(f);
    }
    sleep(600);
    return 0;
}
