/* Stand-in for the Windows user32 functions MapVirtualKey, GetKeyboardState and ToAscii (US layout), built as libuser32.so for Mono. */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define VK_TAB     0x09
#define VK_RETURN  0x0D
#define VK_SHIFT   0x10
#define VK_CONTROL 0x11
#define VK_SPACE   0x20

unsigned int MapVirtualKey(unsigned int code, unsigned int type)
{
	return code;
}

static Display *display;
static int display_tried;

/* Whether the X server's keymap shows one of the two keys of this keysym pair down. */
static int keys_down(const char *keys, KeySym left, KeySym right)
{
	KeyCode l = XKeysymToKeycode(display, left), r = XKeysymToKeycode(display, right);

	return (l && (keys[l / 8] & (1 << (l % 8)))) || (r && (keys[r / 8] & (1 << (r % 8))));
}

/* Fills the 256-byte state; Shift and Control get their high bit when the X server reports them held. */
int GetKeyboardState(unsigned char *state)
{
	Window root, child;
	int rx, ry, wx, wy;
	unsigned int mask = 0;
	char keys[32];

	memset(state, 0, 256);
	if (!display_tried) {
		display_tried = 1;
		display = XOpenDisplay(NULL);
	}
	if (display == NULL)
		return 1;
	XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rx, &ry, &wx, &wy, &mask);
	XQueryKeymap(display, keys);
	if ((mask & ShiftMask) || keys_down(keys, XK_Shift_L, XK_Shift_R))
		state[VK_SHIFT] = 0x80;
	if ((mask & ControlMask) || keys_down(keys, XK_Control_L, XK_Control_R))
		state[VK_CONTROL] = 0x80;
	return 1;
}

/* US punctuation keys: VK, plain char, shifted char. */
static const struct { unsigned int vk; char plain, shifted; } oem_keys[] = {
	{ 0xBA, ';', ':' }, { 0xBB, '=', '+' }, { 0xBC, ',', '<' }, { 0xBD, '-', '_' },
	{ 0xBE, '.', '>' }, { 0xBF, '/', '?' }, { 0xC0, '`', '~' }, { 0xDB, '[', '{' },
	{ 0xDC, '\\', '|' }, { 0xDD, ']', '}' }, { 0xDE, '\'', '"' },
};

static const char shifted_digits[] = ")!@#$%^&*(";

/* The char a key gives on a US keyboard, or 0 when it gives none. */
static int key_char(unsigned int vk, int shift)
{
	unsigned int i;

	if (vk >= '0' && vk <= '9')
		return shift ? shifted_digits[vk - '0'] : (int) vk;
	if (vk >= 'A' && vk <= 'Z')
		return shift ? (int) vk : (int) vk + ('a' - 'A');
	if (vk == VK_SPACE)
		return ' ';
	for (i = 0; i < sizeof oem_keys / sizeof oem_keys[0]; i++)
		if (oem_keys[i].vk == vk)
			return shift ? oem_keys[i].shifted : oem_keys[i].plain;
	return 0;
}

/* Mono marshals the caller's [Out] StringBuilder (no CharSet) as a single-byte char buffer, not zeroed. */
int ToAscii(unsigned int vk, unsigned int scan, const unsigned char *state, char *buf, unsigned int flags)
{
	int shift = state != NULL && (state[VK_SHIFT] & 0x80);
	int control = state != NULL && (state[VK_CONTROL] & 0x80);
	int c;

	if (vk == VK_RETURN)
		c = control ? '\n' : '\r';
	else if (vk == VK_TAB)
		c = '\t';
	else {
		c = key_char(vk, shift);
		if (c == 0)
			return 0;
		if (control) {
			if (c >= 'a' && c <= 'z')
				c -= 'a' - 'A';
			/* Control+@ would be NUL, which the marshalled string cannot carry: no char. */
			if (c <= '@' || c > '_')
				return 0;
			c &= 0x1F;
		}
	}
	buf[0] = (char) c;
	buf[1] = 0;
	return 1;
}
