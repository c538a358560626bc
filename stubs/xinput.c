/* Stand-in for XInput's xinput1_4.dll: the controller's state comes from the text file that the
   environment variable XINPUT_STATE names. Line N+1 is slot N, as "buttons lx ly" (buttons in
   hex such as 0x1000, sticks as signed numbers); a slot with a line is connected. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    unsigned int packet;
    unsigned short buttons;
    unsigned char lt, rt;
    short lx, ly, rx, ry;
} State;

#define NOT_CONNECTED 1167

int XInputGetState(int user, State *state)
{
    const char *path = getenv("XINPUT_STATE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[256];
    int n = -1, buttons = 0, lx = 0, ly = 0;
    if (!file) return NOT_CONNECTED;
    while (n < user && fgets(line, sizeof line, file)) n++;
    fclose(file);
    if (n != user || user < 0) return NOT_CONNECTED;
    sscanf(line, "%i %i %i", &buttons, &lx, &ly);
    memset(state, 0, sizeof *state);
    state->buttons = (unsigned short)buttons;
    state->lx = (short)lx;
    state->ly = (short)ly;
    return 0;
}
