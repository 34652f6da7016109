/*
 * Stand-in for the kernel32.dll calls the program makes, on Linux: loading plug-in libraries
 * with dlopen/dlsym/dlclose, the tick count from the monotonic clock, and the process-memory
 * calls of MemHaxer, which report failure (no other process's memory is opened here). Mapped by
 * <dllmap dll="kernel32.dll" target="libkernel32stub.so"/>.
 *
 * Build: see build.sh (gcc -shared -fPIC -O2 -o libkernel32stub.so kernel32stub.c -ldl).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* A library that is not a loadable shared object for this system (e.g. a Windows DLL) gives NULL. */
EXPORT void *LoadLibrary(const char *filename)
{
	if (!filename || !*filename)
		return NULL;
	return dlopen(filename, RTLD_NOW | RTLD_LOCAL);
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
	if (!module || !name)
		return NULL;
	return dlsym(module, name);
}

/* Non-zero on success, as on Windows. */
EXPORT uint32_t FreeLibrary(void *module)
{
	if (!module)
		return 0;
	return dlclose(module) == 0 ? 1 : 0;
}

/* Milliseconds since an arbitrary start (boot), wrapping at 2^32 like the Windows call. */
EXPORT uint32_t GetTickCount(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}

EXPORT void *OpenProcess(int32_t access, int32_t inherit, int32_t process_id)
{
	(void)access; (void)inherit; (void)process_id;
	return NULL;
}

EXPORT uint32_t ReadProcessMemory(void *process, int32_t address, void *buffer, int32_t size, int32_t *read)
{
	(void)process; (void)address; (void)buffer; (void)size;
	if (read)
		*read = 0;
	return 0;
}

EXPORT uint32_t WriteProcessMemory(void *process, int32_t address, const void *buffer, int32_t size, int32_t *written)
{
	(void)process; (void)address; (void)buffer; (void)size;
	if (written)
		*written = 0;
	return 0;
}

EXPORT uint32_t VirtualProtectEx(void *process, uint32_t address, uint32_t size, uint32_t protect, void *old_protect)
{
	(void)process; (void)address; (void)size; (void)protect; (void)old_protect;
	return 0;
}

EXPORT uint32_t VirtualQueryEx(void *process, uint32_t address, void *buffer, uint32_t length)
{
	(void)process; (void)address; (void)buffer; (void)length;
	return 0;
}

EXPORT uint32_t GetProcessId(void *process)
{
	(void)process;
	return 0;
}
