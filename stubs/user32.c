/* Stand-in for user32.dll: says what it was asked and succeeds. */
#include <stdio.h>

int ShowWindow(void *hWnd, int nCmdShow)
{
    return fprintf(stderr, "ShowWindow(%p, %d)\n", hWnd, nCmdShow) > 0;
}

int SetForegroundWindow(void *hWnd)
{
    return fprintf(stderr, "SetForegroundWindow(%p)\n", hWnd) > 0;
}
