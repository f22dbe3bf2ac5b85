/* Stand-in for the two console calls of the Windows host's kernel32 that Level.DEBUG_MODE makes
   (AllocConsole, FreeConsole). Built as kernel32.dll.so beside the game on non-Windows systems,
   where a terminal already shows the console's output; each call reports success. */
int AllocConsole(void) { return 1; }
int FreeConsole(void) { return 1; }
