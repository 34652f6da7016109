/*
 * Stand-in for cp.dll, the outside native visibility (cell-and-portal) library, which can't be
 * had here. It keeps nothing and finds nothing visible: the program then draws without its
 * visibility results. Mapped by <dllmap dll="cp.dll" target="libcpstub.so"/>.
 *
 * Build: see build.sh (gcc -shared -fPIC -O2 -o libcpstub.so cpstub.c).
 */
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT void Init(void) {}
EXPORT void Shutdown(void) {}
EXPORT void LoadLevel(void *buf, int32_t len) { (void)buf; (void)len; }
EXPORT void ShutdownLevel(void) {}
EXPORT void Update(void *flags) { (void)flags; }

/* No sector is reported visible; the 4-byte BOOL result is false. */
EXPORT int32_t Solve(void *cam, int32_t num_poly_verts, void *view_poly, int32_t sector_id, int32_t *visible, int32_t *num_visible)
{
	(void)cam; (void)num_poly_verts; (void)view_poly; (void)sector_id; (void)visible;
	if (num_visible)
		*num_visible = 0;
	return 0;
}
