/* Stands in for the host app's native plugin "kira": in the host app, EventInit tells the app that
   the game listens for its messages. Here it prints one line and returns. */
#include <stdio.h>

void EventInit(void)
{
    printf("kira: EventInit\n");
    fflush(stdout);
}
