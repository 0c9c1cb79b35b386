/*
 * Stand-in for the two functions that the program imports from Windows' user32, which Mono
 * lacks. The build compiles it into libuser32.so beside SeldaTia.exe. No messages cross
 * processes here: PostMessage only reports success.
 */

/* The same id, in 0xC000 to 0xFFFF, for the same name in every process. */
int RegisterWindowMessage(const char *name)
{
    unsigned int hash = 2166136261u;
    for (; *name; name++)
    {
        hash = (hash ^ (unsigned char)*name) * 16777619u;
    }
    return 0xC000 + (int)(hash % 0x4000);
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    return 1;
}
