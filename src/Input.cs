/*
 * Tracks keyboard state by DirectInput scan code. The message filter turns window key messages
 * into calls to KeyEvent, which updates held and records the edges in wentDown and wentUp. Process
 * copies these into the down, pressed and released snapshot and clears the edges, and the query
 * methods read only that snapshot, so every query within a frame gives the same answer. Virtual
 * keys become scan codes through vkToJK. Part of that table is listed in its initializer and part
 * is filled by the static constructor. Init must run before key messages are recorded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Valvilio
{
	/// <summary>
	/// Keyboard state for the game, kept from the key messages of every window of the program
	/// (a message filter installed by Init; under Mono it runs in Application.DoEvents too).
	/// Process, once a frame, takes a snapshot: IsKeyDown is true for keys held at that moment or
	/// pressed since the previous frame, WasKeyPressed/WasKeyReleased for keys that went down/up
	/// since the previous frame.
	/// </summary>
	public static class Input
	{
		/// <summary>
		/// DirectInput keyboard scan codes, as bound in the player files.
		/// </summary>
		public enum JKKey
		{
			/// <summary>
			/// Scan codes follow the physical key rows, so keys in a row have consecutive values;
			/// for example, DIK_Q through DIK_P are 0x10 through 0x19. The static constructor
			/// relies on this when it adds offsets. Every value is below KeyCount.
			/// </summary>
			DIK_ESCAPE = 0x01, DIK_1 = 0x02, DIK_2 = 0x03, DIK_3 = 0x04, DIK_4 = 0x05, DIK_5 = 0x06, DIK_6 = 0x07, DIK_7 = 0x08, DIK_8 = 0x09, DIK_9 = 0x0A, DIK_0 = 0x0B, DIK_MINUS = 0x0C, DIK_EQUALS = 0x0D, DIK_BACK = 0x0E, DIK_TAB = 0x0F,
			DIK_Q = 0x10, DIK_W = 0x11, DIK_E = 0x12, DIK_R = 0x13, DIK_T = 0x14, DIK_Y = 0x15, DIK_U = 0x16, DIK_I = 0x17, DIK_O = 0x18, DIK_P = 0x19, DIK_LBRACKET = 0x1A, DIK_RBRACKET = 0x1B, DIK_RETURN = 0x1C, DIK_LCONTROL = 0x1D,
			DIK_A = 0x1E, DIK_S = 0x1F, DIK_D = 0x20, DIK_F = 0x21, DIK_G = 0x22, DIK_H = 0x23, DIK_J = 0x24, DIK_K = 0x25, DIK_L = 0x26, DIK_SEMICOLON = 0x27, DIK_APOSTROPHE = 0x28, DIK_GRAVE = 0x29, DIK_LSHIFT = 0x2A, DIK_BACKSLASH = 0x2B,
			DIK_Z = 0x2C, DIK_X = 0x2D, DIK_C = 0x2E, DIK_V = 0x2F, DIK_B = 0x30, DIK_N = 0x31, DIK_M = 0x32, DIK_COMMA = 0x33, DIK_PERIOD = 0x34, DIK_SLASH = 0x35, DIK_RSHIFT = 0x36, DIK_MULTIPLY = 0x37, DIK_LMENU = 0x38, DIK_SPACE = 0x39, DIK_CAPITAL = 0x3A,
			DIK_F1 = 0x3B, DIK_F2 = 0x3C, DIK_F3 = 0x3D, DIK_F4 = 0x3E, DIK_F5 = 0x3F, DIK_F6 = 0x40, DIK_F7 = 0x41, DIK_F8 = 0x42, DIK_F9 = 0x43, DIK_F10 = 0x44, DIK_NUMLOCK = 0x45, DIK_SCROLL = 0x46,
			DIK_NUMPAD7 = 0x47, DIK_NUMPAD8 = 0x48, DIK_NUMPAD9 = 0x49, DIK_SUBTRACT = 0x4A, DIK_NUMPAD4 = 0x4B, DIK_NUMPAD5 = 0x4C, DIK_NUMPAD6 = 0x4D, DIK_ADD = 0x4E, DIK_NUMPAD1 = 0x4F, DIK_NUMPAD2 = 0x50, DIK_NUMPAD3 = 0x51, DIK_NUMPAD0 = 0x52, DIK_DECIMAL = 0x53,
			DIK_OEM_102 = 0x56, DIK_F11 = 0x57, DIK_F12 = 0x58, DIK_F13 = 0x64, DIK_F14 = 0x65, DIK_F15 = 0x66, DIK_KANA = 0x70, DIK_ABNT_C1 = 0x73, DIK_CONVERT = 0x79, DIK_NOCONVERT = 0x7B, DIK_YEN = 0x7D, DIK_ABNT_C2 = 0x7E,
			DIK_NUMPADEQUALS = 0x8D, DIK_PREVTRACK = 0x90, DIK_AT = 0x91, DIK_COLON = 0x92, DIK_UNDERLINE = 0x93, DIK_KANJI = 0x94, DIK_STOP = 0x95, DIK_AX = 0x96, DIK_UNLABELED = 0x97, DIK_NEXTTRACK = 0x99,
			DIK_NUMPADENTER = 0x9C, DIK_RCONTROL = 0x9D, DIK_MUTE = 0xA0, DIK_CALCULATOR = 0xA1, DIK_PLAYPAUSE = 0xA2, DIK_MEDIASTOP = 0xA4, DIK_VOLUMEDOWN = 0xAE, DIK_VOLUMEUP = 0xB0, DIK_WEBHOME = 0xB2,
			DIK_NUMPADCOMMA = 0xB3, DIK_DIVIDE = 0xB5, DIK_SYSRQ = 0xB7, DIK_RMENU = 0xB8, DIK_PAUSE = 0xC5, DIK_HOME = 0xC7, DIK_UP = 0xC8, DIK_PRIOR = 0xC9, DIK_LEFT = 0xCB, DIK_RIGHT = 0xCD, DIK_END = 0xCF,
			DIK_DOWN = 0xD0, DIK_NEXT = 0xD1, DIK_INSERT = 0xD2, DIK_DELETE = 0xD3, DIK_LWIN = 0xDB, DIK_RWIN = 0xDC, DIK_APPS = 0xDD, DIK_POWER = 0xDE, DIK_SLEEP = 0xDF, DIK_WAKE = 0xE3,
			DIK_WEBSEARCH = 0xE5, DIK_WEBFAVORITES = 0xE6, DIK_WEBREFRESH = 0xE7, DIK_WEBSTOP = 0xE8, DIK_WEBFORWARD = 0xE9, DIK_WEBBACK = 0xEA, DIK_MYCOMPUTER = 0xEB, DIK_MAIL = 0xEC, DIK_MEDIASELECT = 0xED,
		}

		/// <summary>
		/// Win32 virtual-key codes (the values of System.Windows.Forms.Keys).
		/// </summary>
		public enum VirtualKey
		{
			/// <summary>
			/// Letter and digit values equal their ASCII characters, for example VK_A = 'A' = 0x41,
			/// which lets the static constructor cast characters straight to VirtualKey.
			/// </summary>
			VK_LBUTTON = 0x01, VK_RBUTTON = 0x02, VK_CANCEL = 0x03, VK_MBUTTON = 0x04, VK_XBUTTON1 = 0x05, VK_XBUTTON2 = 0x06, VK_BACK = 0x08, VK_TAB = 0x09, VK_CLEAR = 0x0C, VK_RETURN = 0x0D,
			VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_PAUSE = 0x13, VK_CAPITAL = 0x14, VK_KANA = 0x15, VK_KANJI = 0x19, VK_ESCAPE = 0x1B, VK_CONVERT = 0x1C, VK_NONCONVERT = 0x1D, VK_SPACE = 0x20,
			VK_PRIOR = 0x21, VK_NEXT = 0x22, VK_END = 0x23, VK_HOME = 0x24, VK_LEFT = 0x25, VK_UP = 0x26, VK_RIGHT = 0x27, VK_DOWN = 0x28, VK_SELECT = 0x29, VK_PRINT = 0x2A, VK_EXECUTE = 0x2B, VK_SNAPSHOT = 0x2C, VK_INSERT = 0x2D, VK_DELETE = 0x2E, VK_HELP = 0x2F,
			VK_0 = 0x30, VK_1 = 0x31, VK_2 = 0x32, VK_3 = 0x33, VK_4 = 0x34, VK_5 = 0x35, VK_6 = 0x36, VK_7 = 0x37, VK_8 = 0x38, VK_9 = 0x39,
			VK_A = 0x41, VK_B = 0x42, VK_C = 0x43, VK_D = 0x44, VK_E = 0x45, VK_F = 0x46, VK_G = 0x47, VK_H = 0x48, VK_I = 0x49, VK_J = 0x4A, VK_K = 0x4B, VK_L = 0x4C, VK_M = 0x4D,
			VK_N = 0x4E, VK_O = 0x4F, VK_P = 0x50, VK_Q = 0x51, VK_R = 0x52, VK_S = 0x53, VK_T = 0x54, VK_U = 0x55, VK_V = 0x56, VK_W = 0x57, VK_X = 0x58, VK_Y = 0x59, VK_Z = 0x5A,
			VK_LWIN = 0x5B, VK_RWIN = 0x5C, VK_APPS = 0x5D, VK_SLEEP = 0x5F, VK_NUMPAD0 = 0x60, VK_NUMPAD1 = 0x61, VK_NUMPAD2 = 0x62, VK_NUMPAD3 = 0x63, VK_NUMPAD4 = 0x64, VK_NUMPAD5 = 0x65, VK_NUMPAD6 = 0x66, VK_NUMPAD7 = 0x67, VK_NUMPAD8 = 0x68, VK_NUMPAD9 = 0x69,
			VK_MULTIPLY = 0x6A, VK_ADD = 0x6B, VK_SEPARATOR = 0x6C, VK_SUBTRACT = 0x6D, VK_DECIMAL = 0x6E, VK_DIVIDE = 0x6F,
			VK_F1 = 0x70, VK_F2 = 0x71, VK_F3 = 0x72, VK_F4 = 0x73, VK_F5 = 0x74, VK_F6 = 0x75, VK_F7 = 0x76, VK_F8 = 0x77, VK_F9 = 0x78, VK_F10 = 0x79, VK_F11 = 0x7A, VK_F12 = 0x7B, VK_F13 = 0x7C, VK_F14 = 0x7D, VK_F15 = 0x7E, VK_F16 = 0x7F,
			VK_F17 = 0x80, VK_F18 = 0x81, VK_F19 = 0x82, VK_F20 = 0x83, VK_F21 = 0x84, VK_F22 = 0x85, VK_F23 = 0x86, VK_F24 = 0x87, VK_NUMLOCK = 0x90, VK_SCROLL = 0x91,
			VK_LSHIFT = 0xA0, VK_RSHIFT = 0xA1, VK_LCONTROL = 0xA2, VK_RCONTROL = 0xA3, VK_LMENU = 0xA4, VK_RMENU = 0xA5, VK_BROWSER_BACK = 0xA6, VK_BROWSER_FORWARD = 0xA7, VK_BROWSER_REFRESH = 0xA8, VK_BROWSER_STOP = 0xA9,
			VK_BROWSER_SEARCH = 0xAA, VK_BROWSER_FAVORITES = 0xAB, VK_BROWSER_HOME = 0xAC, VK_VOLUME_MUTE = 0xAD, VK_VOLUME_DOWN = 0xAE, VK_VOLUME_UP = 0xAF, VK_MEDIA_NEXT_TRACK = 0xB0, VK_MEDIA_PREV_TRACK = 0xB1,
			VK_MEDIA_STOP = 0xB2, VK_MEDIA_PLAY_PAUSE = 0xB3, VK_LAUNCH_MAIL = 0xB4, VK_LAUNCH_MEDIA_SELECT = 0xB5,
			VK_OEM_1 = 0xBA, VK_OEM_PLUS = 0xBB, VK_OEM_COMMA = 0xBC, VK_OEM_MINUS = 0xBD, VK_OEM_PERIOD = 0xBE, VK_OEM_2 = 0xBF, VK_OEM_3 = 0xC0, VK_OEM_4 = 0xDB, VK_OEM_5 = 0xDC, VK_OEM_6 = 0xDD, VK_OEM_7 = 0xDE, VK_OEM_102 = 0xE2,
		}

		/// <summary>
		/// Pairs whose codes follow no simple offset. The generic VK_SHIFT, VK_CONTROL and VK_MENU
		/// map to the left keys here; FromMessage tells left from right before it falls back to
		/// this table.
		/// </summary>
		static readonly Dictionary<VirtualKey, JKKey> vkToJK = new Dictionary<VirtualKey, JKKey>
		{
			{ VirtualKey.VK_BACK, JKKey.DIK_BACK }, { VirtualKey.VK_TAB, JKKey.DIK_TAB }, { VirtualKey.VK_RETURN, JKKey.DIK_RETURN },
			{ VirtualKey.VK_SHIFT, JKKey.DIK_LSHIFT }, { VirtualKey.VK_CONTROL, JKKey.DIK_LCONTROL },
			{ VirtualKey.VK_MENU, JKKey.DIK_LMENU }, { VirtualKey.VK_PAUSE, JKKey.DIK_PAUSE }, { VirtualKey.VK_CAPITAL, JKKey.DIK_CAPITAL },
			{ VirtualKey.VK_KANA, JKKey.DIK_KANA }, { VirtualKey.VK_KANJI, JKKey.DIK_KANJI }, { VirtualKey.VK_ESCAPE, JKKey.DIK_ESCAPE },
			{ VirtualKey.VK_CONVERT, JKKey.DIK_CONVERT }, { VirtualKey.VK_NONCONVERT, JKKey.DIK_NOCONVERT },
			{ VirtualKey.VK_SPACE, JKKey.DIK_SPACE }, { VirtualKey.VK_PRIOR, JKKey.DIK_PRIOR }, { VirtualKey.VK_NEXT, JKKey.DIK_NEXT },
			{ VirtualKey.VK_END, JKKey.DIK_END }, { VirtualKey.VK_HOME, JKKey.DIK_HOME }, { VirtualKey.VK_LEFT, JKKey.DIK_LEFT },
			{ VirtualKey.VK_UP, JKKey.DIK_UP }, { VirtualKey.VK_RIGHT, JKKey.DIK_RIGHT }, { VirtualKey.VK_DOWN, JKKey.DIK_DOWN },
			{ VirtualKey.VK_SNAPSHOT, JKKey.DIK_SYSRQ }, { VirtualKey.VK_INSERT, JKKey.DIK_INSERT },
			{ VirtualKey.VK_DELETE, JKKey.DIK_DELETE }, { VirtualKey.VK_LWIN, JKKey.DIK_LWIN }, { VirtualKey.VK_RWIN, JKKey.DIK_RWIN },
			{ VirtualKey.VK_APPS, JKKey.DIK_APPS }, { VirtualKey.VK_SLEEP, JKKey.DIK_SLEEP }, { VirtualKey.VK_MULTIPLY, JKKey.DIK_MULTIPLY },
			{ VirtualKey.VK_ADD, JKKey.DIK_ADD }, { VirtualKey.VK_SUBTRACT, JKKey.DIK_SUBTRACT },
			{ VirtualKey.VK_DECIMAL, JKKey.DIK_DECIMAL }, { VirtualKey.VK_DIVIDE, JKKey.DIK_DIVIDE },
			{ VirtualKey.VK_NUMLOCK, JKKey.DIK_NUMLOCK }, { VirtualKey.VK_SCROLL, JKKey.DIK_SCROLL },
			{ VirtualKey.VK_LSHIFT, JKKey.DIK_LSHIFT }, { VirtualKey.VK_RSHIFT, JKKey.DIK_RSHIFT },
			{ VirtualKey.VK_LCONTROL, JKKey.DIK_LCONTROL }, { VirtualKey.VK_RCONTROL, JKKey.DIK_RCONTROL },
			{ VirtualKey.VK_LMENU, JKKey.DIK_LMENU }, { VirtualKey.VK_RMENU, JKKey.DIK_RMENU },
			{ VirtualKey.VK_BROWSER_BACK, JKKey.DIK_WEBBACK }, { VirtualKey.VK_BROWSER_FORWARD, JKKey.DIK_WEBFORWARD },
			{ VirtualKey.VK_BROWSER_REFRESH, JKKey.DIK_WEBREFRESH }, { VirtualKey.VK_BROWSER_STOP, JKKey.DIK_WEBSTOP },
			{ VirtualKey.VK_BROWSER_SEARCH, JKKey.DIK_WEBSEARCH }, { VirtualKey.VK_BROWSER_FAVORITES, JKKey.DIK_WEBFAVORITES },
			{ VirtualKey.VK_BROWSER_HOME, JKKey.DIK_WEBHOME }, { VirtualKey.VK_VOLUME_MUTE, JKKey.DIK_MUTE },
			{ VirtualKey.VK_VOLUME_DOWN, JKKey.DIK_VOLUMEDOWN }, { VirtualKey.VK_VOLUME_UP, JKKey.DIK_VOLUMEUP },
			{ VirtualKey.VK_MEDIA_NEXT_TRACK, JKKey.DIK_NEXTTRACK }, { VirtualKey.VK_MEDIA_PREV_TRACK, JKKey.DIK_PREVTRACK },
			{ VirtualKey.VK_MEDIA_STOP, JKKey.DIK_MEDIASTOP }, { VirtualKey.VK_MEDIA_PLAY_PAUSE, JKKey.DIK_PLAYPAUSE },
			{ VirtualKey.VK_LAUNCH_MAIL, JKKey.DIK_MAIL }, { VirtualKey.VK_LAUNCH_MEDIA_SELECT, JKKey.DIK_MEDIASELECT },
			{ VirtualKey.VK_OEM_1, JKKey.DIK_SEMICOLON }, { VirtualKey.VK_OEM_PLUS, JKKey.DIK_EQUALS },
			{ VirtualKey.VK_OEM_COMMA, JKKey.DIK_COMMA }, { VirtualKey.VK_OEM_MINUS, JKKey.DIK_MINUS },
			{ VirtualKey.VK_OEM_PERIOD, JKKey.DIK_PERIOD }, { VirtualKey.VK_OEM_2, JKKey.DIK_SLASH },
			{ VirtualKey.VK_OEM_3, JKKey.DIK_GRAVE }, { VirtualKey.VK_OEM_4, JKKey.DIK_LBRACKET },
			{ VirtualKey.VK_OEM_5, JKKey.DIK_BACKSLASH }, { VirtualKey.VK_OEM_6, JKKey.DIK_RBRACKET },
			{ VirtualKey.VK_OEM_7, JKKey.DIK_APOSTROPHE }, { VirtualKey.VK_OEM_102, JKKey.DIK_OEM_102 },
		};

		/// <summary>
		/// Static field initializers run before this body, so it adds to the already-listed pairs.
		/// The indexer assignment overwrites any existing key instead of throwing on a duplicate.
		/// </summary>
		static Input()
		{
			const string row1 = "QWERTYUIOP", row2 = "ASDFGHJKL", row3 = "ZXCVBNM";
			// Casting a character gives its virtual key. For example, 'W' is VK_W (0x57), and at i
			// = 1 it maps to DIK_Q + 1 = 0x11 = DIK_W.
			for (int i = 0; i < row1.Length; i++) vkToJK[(VirtualKey)row1[i]] = JKKey.DIK_Q + i;
			for (int i = 0; i < row2.Length; i++) vkToJK[(VirtualKey)row2[i]] = JKKey.DIK_A + i;
			for (int i = 0; i < row3.Length; i++) vkToJK[(VirtualKey)row3[i]] = JKKey.DIK_Z + i;
			// VK_1 through VK_9 map to DIK_1 through DIK_9 (0x02 to 0x0A). VK_0 is mapped
			// separately, because its virtual key comes before VK_1 while DIK_0 (0x0B) comes after
			// DIK_9.
			for (int i = 1; i <= 9; i++) vkToJK[VirtualKey.VK_0 + i] = JKKey.DIK_1 + (i - 1);
			vkToJK[VirtualKey.VK_0] = JKKey.DIK_0;
			// F1 through F10 are consecutive in both sets (DIK 0x3B to 0x44). F11 and F12 jump to
			// 0x57 and 0x58, and F13 through F15 restart at 0x64, so each of these groups is
			// mapped on its own.
			for (int i = 0; i < 10; i++) vkToJK[VirtualKey.VK_F1 + i] = JKKey.DIK_F1 + i;
			vkToJK[VirtualKey.VK_F11] = JKKey.DIK_F11;
			vkToJK[VirtualKey.VK_F12] = JKKey.DIK_F12;
			for (int i = 0; i < 3; i++) vkToJK[VirtualKey.VK_F13 + i] = JKKey.DIK_F13 + i;
			// Keypad scan codes follow the keypad layout rather than the digit order, so a lookup
			// table is used. For example, VK_NUMPAD7 (0x67) maps to DIK_NUMPAD7 (0x47).
			JKKey[] pad = { JKKey.DIK_NUMPAD0, JKKey.DIK_NUMPAD1, JKKey.DIK_NUMPAD2, JKKey.DIK_NUMPAD3, JKKey.DIK_NUMPAD4, JKKey.DIK_NUMPAD5, JKKey.DIK_NUMPAD6, JKKey.DIK_NUMPAD7, JKKey.DIK_NUMPAD8, JKKey.DIK_NUMPAD9 };
			for (int i = 0; i < 10; i++) vkToJK[VirtualKey.VK_NUMPAD0 + i] = pad[i];
		}

		/// <summary>
		/// 256 slots hold every JKKey value, the largest being 0xED. Slot 0 is never set, because
		/// KeyEvent and Get reject index 0.
		/// </summary>
		const int KeyCount = 256;
		/// <summary>
		/// held is the live state from messages. wentDown and wentUp record edges since the last
		/// Process, so a tap that goes down and up between two frames is still seen.
		/// </summary>
		static readonly bool[] held = new bool[KeyCount], wentDown = new bool[KeyCount], wentUp = new bool[KeyCount];
		/// <summary>
		/// Snapshot read by the query methods; only Process rewrites it.
		/// </summary>
		static readonly bool[] down = new bool[KeyCount], pressed = new bool[KeyCount], released = new bool[KeyCount];
		static bool initialized;
		/// <summary>
		/// Mono is detected by the presence of its runtime type; this changes how FromMessage reads
		/// the scan code.
		/// </summary>
		static readonly bool mono = Type.GetType("Mono.Runtime") != null;

		class Filter : IMessageFilter
		{
			/// <summary>
			/// Returns false, so every message still reaches its window after it is recorded here.
			/// </summary>
			public bool PreFilterMessage(ref Message m)
			{
				const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105, WM_ACTIVATEAPP = 0x1C;
				// Key messages are recorded, with the system variants included, so Alt
				// combinations count too. When the application is deactivated (WM_ACTIVATEAPP with
				// wParam 0), every held key is released, because its key-up would go to another
				// application and the key would stay down.
				if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN || m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP)
					KeyEvent(FromMessage((int)m.WParam.ToInt64(), m.LParam.ToInt64()), m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN);
				else if (m.Msg == WM_ACTIVATEAPP && m.WParam == IntPtr.Zero)
					for (int i = 0; i < KeyCount; i++)
						if (held[i])
							KeyEvent((JKKey)i, false);
				return false;
			}
		}

		/// <summary>
		/// Maps a key message to a scan code. The generic Shift/Ctrl/Alt keys are told apart by the
		/// scan code in lParam bits 16-23 (under Mono the X keycode, 8 above the Linux key code) and
		/// the extended-key bit 24.
		/// </summary>
		static JKKey FromMessage(int vk, long lParam)
		{
			// Bits 16 to 23 of lParam hold the scan code. Under Mono the value is shifted down by
			// 8, as the method's comment describes.
			int code = (int)((lParam >> 16) & 0xFF);
			if (mono) code -= 8;
			switch ((VirtualKey)vk)
			{
				// Shift has no extended bit to go by, so only the scan code decides; any code
				// other than DIK_RSHIFT counts as the left key.
				case VirtualKey.VK_SHIFT: return code == (int)JKKey.DIK_RSHIFT ? JKKey.DIK_RSHIFT : JKKey.DIK_LSHIFT;
				// On Windows, the extended-key bit (0x1000000, bit 24) marks right Ctrl and right
				// Alt. Under Mono, the adjusted code is compared instead.
				case VirtualKey.VK_CONTROL: return (mono ? code == 97 : (lParam & 0x1000000) != 0) ? JKKey.DIK_RCONTROL : JKKey.DIK_LCONTROL;
				case VirtualKey.VK_MENU: return (mono ? code == 100 : (lParam & 0x1000000) != 0) ? JKKey.DIK_RMENU : JKKey.DIK_LMENU;
			}
			// Every other key goes through the table, and an unmapped key becomes 0.
			return VK_to_JK((VirtualKey)vk);
		}

		/// <summary>
		/// Records a key going down or up; repeats of a held key are ignored.
		/// </summary>
		public static void KeyEvent(JKKey key, bool isDown)
		{
			int i = (int)key;
			// Rejects 0 (unmapped keys) and out-of-range values. The held == isDown test drops
			// auto-repeat key-downs and a second key-up, such as the real key-up that arrives
			// after a deactivation release.
			if (i <= 0 || i >= KeyCount || held[i] == isDown)
				return;
			held[i] = isDown;
			// The edge flags stay set until the next Process, so a key that goes down and then up
			// within one frame sets both.
			if (isDown) wentDown[i] = true; else wentUp[i] = true;
		}

		public static void Init()
		{
			// The guard keeps a second call from adding another filter.
			if (initialized)
				return;
			initialized = true;
			Application.AddMessageFilter(new Filter());
		}

		public static void Process(double dt, double truedt)
		{
			// Example: a key goes down and up before this loop. held is false and wentDown and
			// wentUp are true, so down, pressed and released are all true for this frame. On the
			// next frame they are all false, unless the key is pressed again.
			for (int i = 0; i < KeyCount; i++)
			{
				down[i] = held[i] || wentDown[i];
				pressed[i] = wentDown[i];
				released[i] = wentUp[i];
				// Clearing the edges here makes pressed and released true for exactly one frame
				// for each change.
				wentDown[i] = wentUp[i] = false;
			}
		}

		/// <summary>
		/// Returns false for 0 or out-of-range keys instead of indexing outside the arrays.
		/// </summary>
		static bool Get(bool[] state, JKKey k) { return (int)k > 0 && (int)k < KeyCount && state[(int)k]; }
		public static bool IsKeyDown(JKKey k) { return Get(down, k); }
		public static bool WasKeyPressed(JKKey k) { return Get(pressed, k); }
		public static bool WasKeyReleased(JKKey k) { return Get(released, k); }

		/// <summary>
		/// The scan code of a virtual key; 0 (no key) for keys without one.
		/// </summary>
		public static JKKey VK_to_JK(VirtualKey vk)
		{
			JKKey k;
			// 0 is not a member of JKKey. KeyEvent and Get treat it as no key.
			return vkToJK.TryGetValue(vk, out k) ? k : 0;
		}
	}
}
