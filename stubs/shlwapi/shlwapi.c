/* Stands in for Windows' shlwapi.dll on Linux: SHAutoComplete, which JAutoCompleteTextBox's
 * constructor calls through [DllImport("shlwapi.dll")]. It does nothing and returns S_OK.
 * Build: gcc -shared -fPIC -o libshlwapi.so shlwapi.c
 * and put libshlwapi.so beside CodecInstaller.exe, where Mono finds it. */
int SHAutoComplete(void *hwnd, unsigned int flags)
{
	(void)hwnd;
	(void)flags;
	return 0;
}
