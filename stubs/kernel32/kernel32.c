/* Stand-in for the two kernel32.dll calls of SyvoLin's Util (AllocConsole, FreeConsole) on a
   machine without Windows, mapped by the dllmap in SyvoLin's App.config. A process here always
   has the console it was started from, so both succeed and change nothing. */
int AllocConsole(void) { return 1; }
int FreeConsole(void) { return 1; }
