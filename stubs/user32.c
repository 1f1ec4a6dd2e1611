/* Stand-in for user32.dll: no window to show, so it only succeeds. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    return 1;
}

int SetForegroundWindow(void *hWnd)
{
    return 1;
}
