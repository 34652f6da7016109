/*
 * Stand-in for the Windows libraries opengl32.dll (its wgl* calls), gdi32.dll (pixel formats,
 * SwapBuffers) and user32.dll (GetDC/ReleaseDC/IsWindow) on Linux: the same calls done with GLX
 * on the X server that Mono's Windows Forms uses. Mono has no Win32 message queue, so there is no
 * PeekMessage here: Program pumps Windows Forms with Application.DoEvents() instead. The program
 * reaches it through <dllmap> lines in valvilio.exe.config (App.config); the gl* calls themselves go to
 * Mesa's libGL.so.1.
 *
 * Handles: HWND == HDC == the X11 window id (Mono's Control.Handle); HGLRC == GLXContext.
 * A pixel format is a 1-based index into the GLX framebuffer configs that match the window's
 * visual (RGBA, window drawable).
 *
 * Build: see build.sh (gcc -shared -fPIC -O2 -o libwgl2glx.so wgl2glx.c -lGL -lX11).
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <GL/glx.h>
#include <GL/glxext.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL;

/* The 40-byte PIXELFORMATDESCRIPTOR, laid out as gl.PIXELFORMATDESCRIPTOR. */
typedef struct {
	uint16_t nSize, nVersion;
	uint32_t dwFlags;
	uint8_t iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift,
		cBlueBits, cBlueShift, cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits,
		cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits, cDepthBits, cStencilBits,
		cAuxBuffers, iLayerType, bReserved;
	uint32_t dwLayerMask, dwVisibleMask, dwDamageMask;
} PIXELFORMATDESCRIPTOR;

#define PFD_DOUBLEBUFFER 0x00000001u
#define PFD_DRAW_TO_WINDOW 0x00000004u
#define PFD_SUPPORT_OPENGL 0x00000020u
#define PFD_DEPTH_DONTCARE 0x20000000u

/* ---- display and X error trap ---- */

static Display *dpy = NULL;

static Display *display(void)
{
	if (!dpy)
		dpy = XOpenDisplay(NULL);
	return dpy;
}

static int trapped_error = 0;
static XErrorHandler previous_handler = NULL;

static int trap_handler(Display *d, XErrorEvent *e)
{
	(void)d;
	(void)e;
	trapped_error = 1;
	return 0;
}

/* Catches X errors between trap_begin and trap_end; the previous handler is restored after. */
static void trap_begin(void)
{
	XSync(dpy, False);
	trapped_error = 0;
	previous_handler = XSetErrorHandler(trap_handler);
}

static int trap_end(void)
{
	XSync(dpy, False);
	XSetErrorHandler(previous_handler);
	return trapped_error;
}

/* ---- per-window table ---- */

#define MAX_WINDOWS 64

typedef struct {
	Window win;
	GLXFBConfig *all;    /* list from glXGetFBConfigs, freed with XFree */
	GLXFBConfig *configs; /* the ones matching the window */
	int count;
	int chosen;          /* 1-based, 0 = none set */
} WindowEntry;

static WindowEntry windows[MAX_WINDOWS];

static int fbattr(GLXFBConfig c, int attr)
{
	int v = 0;
	glXGetFBConfigAttrib(dpy, c, attr, &v);
	return v;
}

static int window_attributes(Window win, XWindowAttributes *a)
{
	int ok;
	if (!display() || !win)
		return 0;
	trap_begin();
	ok = XGetWindowAttributes(dpy, win, a);
	if (trap_end())
		ok = 0;
	return ok;
}

static WindowEntry *find_window(Window win)
{
	int i;
	for (i = 0; i < MAX_WINDOWS; i++)
		if (windows[i].win == win && win)
			return &windows[i];
	return NULL;
}

static void forget_window(WindowEntry *e)
{
	if (e->all)
		XFree(e->all);
	free(e->configs);
	memset(e, 0, sizeof(*e));
}

/* Finds or adds the table entry of a window, with the framebuffer configs matching its visual. */
static WindowEntry *register_window(Window win)
{
	XWindowAttributes a;
	WindowEntry *e = find_window(win);
	VisualID vis;
	int i, n = 0;
	if (e)
		return e;
	if (!window_attributes(win, &a))
		return NULL;
	for (i = 0; i < MAX_WINDOWS && windows[i].win; i++)
		;
	if (i == MAX_WINDOWS)
		return NULL;
	e = &windows[i];
	vis = XVisualIDFromVisual(a.visual);
	e->all = glXGetFBConfigs(dpy, XScreenNumberOfScreen(a.screen), &n);
	e->configs = calloc(n > 0 ? n : 1, sizeof(GLXFBConfig));
	e->count = 0;
	for (i = 0; i < n; i++) {
		GLXFBConfig c = e->all[i];
		if ((VisualID)fbattr(c, GLX_VISUAL_ID) != vis)
			continue;
		if (!(fbattr(c, GLX_RENDER_TYPE) & GLX_RGBA_BIT))
			continue;
		if (!(fbattr(c, GLX_DRAWABLE_TYPE) & GLX_WINDOW_BIT))
			continue;
		e->configs[e->count++] = c;
	}
	e->win = win;
	e->chosen = 0;
	return e;
}

static GLXFBConfig chosen_config(Window win)
{
	WindowEntry *e = register_window(win);
	if (!e || e->chosen < 1 || e->chosen > e->count)
		return NULL;
	return e->configs[e->chosen - 1];
}

/* ---- user32 ---- */

EXPORT void *GetDC(void *hwnd)
{
	return register_window((Window)(uintptr_t)hwnd) ? hwnd : NULL;
}

EXPORT int32_t ReleaseDC(void *hwnd, void *hdc)
{
	WindowEntry *e = find_window((Window)(uintptr_t)(hdc ? hdc : hwnd));
	if (e)
		forget_window(e);
	return 1;
}

EXPORT uint32_t IsWindow(void *hwnd)
{
	XWindowAttributes a;
	return window_attributes((Window)(uintptr_t)hwnd, &a) ? 1 : 0;
}

/* ---- gdi32 ---- */

static void describe(GLXFBConfig c, PIXELFORMATDESCRIPTOR *p)
{
	memset(p, 0, sizeof(*p));
	p->nSize = sizeof(*p);
	p->nVersion = 1;
	p->dwFlags = PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL;
	if (fbattr(c, GLX_DOUBLEBUFFER))
		p->dwFlags |= PFD_DOUBLEBUFFER;
	p->iPixelType = 0; /* RGBA */
	p->cRedBits = fbattr(c, GLX_RED_SIZE);
	p->cGreenBits = fbattr(c, GLX_GREEN_SIZE);
	p->cBlueBits = fbattr(c, GLX_BLUE_SIZE);
	p->cAlphaBits = fbattr(c, GLX_ALPHA_SIZE);
	p->cColorBits = p->cRedBits + p->cGreenBits + p->cBlueBits;
	p->cAccumRedBits = fbattr(c, GLX_ACCUM_RED_SIZE);
	p->cAccumGreenBits = fbattr(c, GLX_ACCUM_GREEN_SIZE);
	p->cAccumBlueBits = fbattr(c, GLX_ACCUM_BLUE_SIZE);
	p->cAccumAlphaBits = fbattr(c, GLX_ACCUM_ALPHA_SIZE);
	p->cAccumBits = p->cAccumRedBits + p->cAccumGreenBits + p->cAccumBlueBits + p->cAccumAlphaBits;
	p->cDepthBits = fbattr(c, GLX_DEPTH_SIZE);
	p->cStencilBits = fbattr(c, GLX_STENCIL_SIZE);
	p->cAuxBuffers = fbattr(c, GLX_AUX_BUFFERS);
}

EXPORT int32_t DescribePixelFormat(void *hdc, int32_t index, uint32_t bytes, PIXELFORMATDESCRIPTOR *pfd)
{
	WindowEntry *e = register_window((Window)(uintptr_t)hdc);
	if (!e)
		return 0;
	if (pfd && bytes >= sizeof(PIXELFORMATDESCRIPTOR) && index >= 1 && index <= e->count)
		describe(e->configs[index - 1], pfd);
	return e->count;
}

EXPORT int32_t ChoosePixelFormat(void *hdc, const PIXELFORMATDESCRIPTOR *pfd)
{
	WindowEntry *e = register_window((Window)(uintptr_t)hdc);
	int i, best = 0, best_score = -1000000;
	int want_double, want_color, want_depth, want_stencil, want_accum, depth_dont_care;
	if (!e || !pfd)
		return 0;
	want_double = (pfd->dwFlags & PFD_DOUBLEBUFFER) != 0;
	depth_dont_care = (pfd->dwFlags & PFD_DEPTH_DONTCARE) != 0;
	want_color = pfd->cColorBits ? pfd->cColorBits : 32;
	want_depth = pfd->cDepthBits;
	want_stencil = pfd->cStencilBits;
	want_accum = pfd->cAccumBits;
	for (i = 0; i < e->count; i++) {
		GLXFBConfig c = e->configs[i];
		int color = fbattr(c, GLX_RED_SIZE) + fbattr(c, GLX_GREEN_SIZE) + fbattr(c, GLX_BLUE_SIZE) + fbattr(c, GLX_ALPHA_SIZE);
		int depth = fbattr(c, GLX_DEPTH_SIZE);
		int stencil = fbattr(c, GLX_STENCIL_SIZE);
		int accum = fbattr(c, GLX_ACCUM_RED_SIZE) + fbattr(c, GLX_ACCUM_GREEN_SIZE) + fbattr(c, GLX_ACCUM_BLUE_SIZE) + fbattr(c, GLX_ACCUM_ALPHA_SIZE);
		int score;
		if ((fbattr(c, GLX_DOUBLEBUFFER) != 0) != want_double)
			continue;
		if (!depth_dont_care && want_depth && depth < want_depth)
			continue;
		if (want_stencil && stencil < want_stencil)
			continue;
		if (want_accum && accum < want_accum)
			continue;
		score = 1000 - 4 * abs(color - want_color) - abs(stencil - want_stencil) - abs(accum - want_accum);
		if (!depth_dont_care)
			score -= abs(depth - want_depth);
		if (fbattr(c, GLX_SAMPLES) > 0)
			score -= 50;
		if (fbattr(c, GLX_CONFIG_CAVEAT) == GLX_SLOW_CONFIG)
			score -= 100;
		if (score > best_score) {
			best_score = score;
			best = i + 1;
		}
	}
	return best;
}

EXPORT uint32_t SetPixelFormat(void *hdc, int32_t index, const PIXELFORMATDESCRIPTOR *pfd)
{
	WindowEntry *e = register_window((Window)(uintptr_t)hdc);
	(void)pfd;
	if (!e || index < 1 || index > e->count)
		return 0;
	e->chosen = index;
	return 1;
}

EXPORT int32_t GetPixelFormat(void *hdc)
{
	WindowEntry *e = find_window((Window)(uintptr_t)hdc);
	return e ? e->chosen : 0;
}

EXPORT uint32_t SwapBuffers(void *hdc)
{
	if (!hdc || !display())
		return 0;
	glXSwapBuffers(dpy, (GLXDrawable)(uintptr_t)hdc);
	return 1;
}

/* ---- opengl32 wgl* ---- */

EXPORT void *wglCreateContext(void *hdc)
{
	GLXFBConfig c;
	GLXContext ctx;
	if (!display())
		return NULL;
	c = chosen_config((Window)(uintptr_t)hdc);
	if (!c)
		return NULL;
	trap_begin();
	ctx = glXCreateNewContext(dpy, c, GLX_RGBA_TYPE, NULL, True);
	if (trap_end() && ctx) {
		glXDestroyContext(dpy, ctx);
		ctx = NULL;
	}
	return ctx;
}

EXPORT uint32_t wglDeleteContext(void *hglrc)
{
	if (!hglrc || !display())
		return 0;
	if (glXGetCurrentContext() == (GLXContext)hglrc)
		glXMakeCurrent(dpy, None, NULL);
	glXDestroyContext(dpy, (GLXContext)hglrc);
	return 1;
}

EXPORT uint32_t wglMakeCurrent(void *hdc, void *hglrc)
{
	if (!display())
		return 0;
	if (!hglrc)
		return glXMakeCurrent(dpy, None, NULL) ? 1 : 0;
	return glXMakeCurrent(dpy, (GLXDrawable)(uintptr_t)hdc, (GLXContext)hglrc) ? 1 : 0;
}

/*
 * Reached only through wglGetProcAddress. The WGL attribute names for version and flags have
 * the same values as the GLX ones; a compatibility profile is asked for so that fixed-function
 * drawing and shaders work in one context.
 */
static void *shim_wglCreateContextAttribsARB(void *hdc, void *share, const int32_t *attribs)
{
	PFNGLXCREATECONTEXTATTRIBSARBPROC create;
	GLXFBConfig c;
	GLXContext ctx;
	int list[16];
	int n = 0, i, has_profile = 0;
	if (!display())
		return NULL;
	c = chosen_config((Window)(uintptr_t)hdc);
	if (!c)
		return NULL;
	create = (PFNGLXCREATECONTEXTATTRIBSARBPROC)glXGetProcAddressARB((const GLubyte *)"glXCreateContextAttribsARB");
	if (!create)
		return NULL;
	for (i = 0; attribs && i < 12 && attribs[i]; i += 2) {
		list[n++] = attribs[i];
		list[n++] = attribs[i + 1];
		if (attribs[i] == GLX_CONTEXT_PROFILE_MASK_ARB)
			has_profile = 1;
	}
	if (!has_profile) {
		list[n++] = GLX_CONTEXT_PROFILE_MASK_ARB;
		list[n++] = GLX_CONTEXT_COMPATIBILITY_PROFILE_BIT_ARB;
	}
	list[n] = 0;
	trap_begin();
	ctx = create(dpy, c, (GLXContext)share, True, list);
	if (trap_end() && ctx) {
		glXDestroyContext(dpy, ctx);
		ctx = NULL;
	}
	return ctx;
}

static uint32_t shim_wglSwapIntervalEXT(int32_t interval)
{
	typedef int (*swap_interval_mesa)(unsigned int);
	const char *ext;
	swap_interval_mesa fn;
	if (!display() || interval < 0)
		return 0;
	ext = glXQueryExtensionsString(dpy, DefaultScreen(dpy));
	if (!ext || !strstr(ext, "GLX_MESA_swap_control"))
		return 0;
	fn = (swap_interval_mesa)glXGetProcAddressARB((const GLubyte *)"glXSwapIntervalMESA");
	return fn && fn((unsigned int)interval) == 0 ? 1 : 0;
}

EXPORT void *wglGetProcAddress(const char *name)
{
	if (!name)
		return NULL;
	if (!strcmp(name, "wglCreateContextAttribsARB"))
		return (void *)shim_wglCreateContextAttribsARB;
	if (!strcmp(name, "wglSwapIntervalEXT"))
		return (void *)shim_wglSwapIntervalEXT;
	if (!strncmp(name, "wgl", 3))
		return NULL;
	return (void *)glXGetProcAddressARB((const GLubyte *)name);
}

/* ---- other user32 calls the code declares; no Windows window exists to act on ---- */

EXPORT void *FindWindow(const char *class_name, const char *window_name)
{
	(void)class_name;
	(void)window_name;
	return NULL;
}

EXPORT uint32_t SetWindowPos(void *hwnd, void *after, int32_t x, int32_t y, int32_t cx, int32_t cy, uint32_t flags)
{
	(void)hwnd; (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
	return 0;
}

EXPORT BOOL InvalidateRect(void *hwnd, const void *rect, BOOL erase)
{
	(void)hwnd; (void)rect; (void)erase;
	return 0;
}

EXPORT uint32_t PostMessage(void *hwnd, uint32_t message, uint32_t wparam, uint32_t lparam)
{
	(void)hwnd; (void)message; (void)wparam; (void)lparam;
	return 0;
}
