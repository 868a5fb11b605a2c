/* Stand-in for the Windows user32 functions MapVirtualKey, GetKeyboardState and ToAscii (US layout), built as libuser32.so for Mono. */
#include <string.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

#define VK_TAB     0x09
#define VK_RETURN  0x0D
#define VK_SHIFT   0x10
#define VK_CONTROL 0x11
#define VK_SPACE   0x20

unsigned int MapVirtualKey(unsigned int code, unsigned int type)
{
	return code;
}

/* Fills the 256-byte state; Shift and Control get their high bit when Control.ModifierKeys, which Mono
   keeps as of the key message being dispatched, holds them. Mono's own exports are called. */
int GetKeyboardState(unsigned char *state)
{
	static MonoMethod *modifier_keys;
	MonoImage *forms;
	int keys;

	memset(state, 0, 256);
	if (modifier_keys == NULL) {
		forms = mono_image_loaded("System.Windows.Forms");
		if (forms == NULL)
			return 1;
		modifier_keys = mono_class_get_method_from_name(
			mono_class_from_name(forms, "System.Windows.Forms", "Control"), "get_ModifierKeys", 0);
	}
	keys = *(int *) mono_object_unbox(mono_runtime_invoke(modifier_keys, NULL, NULL, NULL));
	if (keys & 0x10000)
		state[VK_SHIFT] = 0x80;
	if (keys & 0x20000)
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
