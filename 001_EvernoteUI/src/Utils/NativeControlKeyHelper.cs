/*
 * Turns integer key codes, or character codes when flagged as system characters, into WPF Key
 * values, and turns three modifier flags into a ModifierKeys value. GetKey first maps the code to
 * a Key member name, either from a fixed switch or from the character itself. It then lowercases
 * that name and looks it up in a table built once from the Key enum. A name with no match yields
 * Key.None. GetModifierKeys works on its own and does not use the table.
 */
using System.Windows.Input;
using System.Collections;
using System;


namespace Evernote.UI.Utils
{
	public class NativeControlKeyHelper
	{
        /// <summary>
        /// Maps lowercased Key member names to boxed Key values. It is filled only by the static
        /// constructor, which runs before any GetKey call can read it, and is only read afterwards.
        /// </summary>
        private static Hashtable stringKeyMap;

		/// <summary>
		/// Builds a lookup from each lowercased Key member name to its value, so lookups ignore
		/// case. Where several members share a value, each of their names is stored.
		/// </summary>
		static NativeControlKeyHelper()
		{
			Type enumType = typeof(Key);
            stringKeyMap = new Hashtable();
            Array keysArray = Enum.GetNames(enumType);
            foreach (string name in keysArray)
            {
                // The indexer assigns rather than adds, so a lowercased name that is already
                // stored is overwritten instead of throwing.
                stringKeyMap[name.ToLower()] = (Key)Enum.Parse(enumType, name);
            }
		}

        /// <summary>
        /// Treats the code as a non-system key code and takes the switch path in the full overload.
        /// </summary>
        public static Key GetKey(int key)
        {
            return GetKey(key, false);
        }

        /// <summary>
        /// Both paths only build a member name; the shared lowercase lookup at the end gives the
        /// result, so any name the table lacks becomes Key.None instead of an exception.
        /// </summary>
        public static Key GetKey(int key, bool isSysChar)
        {
            string keyStr;
            if (isSysChar)
            {
                // With isSysChar the code is read as a character. For example 97 is 'a', which is
                // lowercased to "a" and found as Key.A.
                char c = (char)key;
                if (Char.IsDigit(c))
                {
                    // Digit characters become keypad names, so 53 ('5') gives "NumPad5".
                    // Char.IsDigit also accepts non-ASCII digits, whose "NumPad" names are not in
                    // the table and so end as Key.None.
                    keyStr = "NumPad" + c;
                }
                else
                {
                    keyStr = c.ToString();
                }
            }
            else
            {
                // Codes with no printable character of their own are named directly. For example
                // 112 gives "F1" and 33 gives "PageUp"; every other code falls to the default
                // branch.
                switch (key)
	            {
                    // Codes 18, 17 and 16 always give the left-hand member, so these codes never
                    // produce RightAlt, RightCtrl or RightShift.
                    case 18: //Specific keys
		                keyStr = "LeftAlt";
                        break;
                    case 17:
                        keyStr = "LeftCtrl";
                        break;
                    case 16:
                        keyStr = "LeftShift";
                        break;
                    case 20:
                        keyStr = "CapsLock";
                        break;
                    case 40:
                        keyStr = "Down";
                        break;
                    case 35:
                        keyStr = "End";
                        break;
                    case 43:
                        keyStr = "Execute";
                        break;
                    case 112:
                        keyStr = "F1";
                        break;
                    case 113:
                        keyStr = "F2";
                        break;
                    case 114:
                        keyStr = "F3";
                        break;
                    case 115:
                        keyStr = "F4";
                        break;
                    case 116:
                        keyStr = "F5";
                        break;
                    case 117:
                        keyStr = "F6";
                        break;
                    case 118:
                        keyStr = "F7";
                        break;
                    case 119:
                        keyStr = "F8";
                        break;
                    case 120:
                        keyStr = "F9";
                        break;
                    case 121:
                        keyStr = "F10";
                        break;
                    case 122:
                        keyStr = "F11";
                        break;
                    case 123:
                        keyStr = "F12";
                        break;
                    case 47:
                        keyStr = "Help";
                        break;
                    case 36:
                        keyStr = "Home";
                        break;
                    case 45:
                        keyStr = "Insert";
                        break;
                    case 37:
                        keyStr = "Left";
                        break;
                    case 34:
                        keyStr = "PageDown";
                        break;
                    case 33:
                        keyStr = "PageUp";
                        break;
                    case 19:
                        keyStr = "Pause";
                        break;
                    case 44:
                        keyStr = "PrintScreen";
                        break;
                    case 39:
                        keyStr = "Right";
                        break;
                    case 145:
                        keyStr = "Scroll";
                        break;
                    case 41:
                        keyStr = "Select";
                        break;
                    case 38:
                        keyStr = "Up";
                        break;
                    case 13:
                        keyStr = "Enter";
                        break;
                    case 188:
                        keyStr = "OemComma";
                        break;
                    case 189:
                        keyStr = "OemMinus";
                        break;
                    case 187:
                        keyStr = "OemPlus";
                        break;
                    case 190:
                        keyStr = "OemPeriod";
                        break;
                    case 186:
                        keyStr = "Oem1";
                        break;
                    case 191:
                        keyStr = "Oem2";
                        break;
                    case 192:
                        keyStr = "Oem3";
                        break;
                    case 219:
                        keyStr = "Oem4";
                        break;
                    case 220:
                        keyStr = "Oem5";
                        break;
                    case 221:
                        keyStr = "Oem6";
                        break;
                    case 222:
                        keyStr = "Oem7";
                        break;
                    case 223:
                        keyStr = "Oem8";
                        break;
                    case 27:
                        keyStr = "Escape";
                        break;
                    case 9:
                        keyStr = "Tab";
                        break;
                    case 8:
                        keyStr = "Back";
                        break;
                    case 32:
                        keyStr = "Space";
                        break;
                    case 91:
                        keyStr = "LWin";
                        break;
                    case 92:
                        keyStr = "RWin";
                        break;
                    case 93:
                        keyStr = "Apps";
                        break;
                    case 46:
                        keyStr = "Delete";
                        break;
                    // Codes 96 to 111 are the keypad: "NumPad0" to "NumPad9", then Multiply, Add,
                    // Separator, Subtract, Decimal and Divide. Remaining codes are read as
                    // characters: 65 gives "A", and 48 to 57 give "NumPad0" to "NumPad9".
                    default: //All normal keys here
                        char c = (char)key;
                        if (key >= 96 && key <= 111)
                        {
                            // Adds the offset to Key.NumPad0 and takes the enum name of the
                            // result. This relies on NumPad0 through Divide being consecutive Key
                            // members, so 106 gives NumPad0 + 10, which is Multiply.
                            keyStr = (Key.NumPad0 + (key - 96)).ToString();
                        }
                        else if (Char.IsDigit(c))
                        {
                            // Top-row digit codes 48 to 57 also end here, so this branch never
                            // yields D0 to D9.
                            keyStr = "NumPad" + c;
                        }
                        else
                        {
                            // A code whose character is not a member name falls through to
                            // Key.None. For example 200 gives 'È', which has no entry in the
                            // table.
                            keyStr = c.ToString();
                        }
                        break;
	                }
            }

            // Lowercases the name because the table keys are stored lowercased, which makes the
            // lookup ignore case.
            keyStr = keyStr.ToLower();

            object keyObj = stringKeyMap[keyStr];

            // The Hashtable indexer returns null for a missing key, and that null is what turns an
            // unknown name into Key.None.
            return keyObj == null ? Key.None : (Key)keyObj;
        }

        /// <summary>
        /// With no flag set the result is ModifierKeys.None. With exactly one flag set it is that
        /// flag alone, for example shiftKey only gives Shift. Ctrl and Shift together give Control
        /// | Shift.
        /// </summary>
        public static ModifierKeys GetModifierKeys(bool ctrlKey, bool shiftKey, bool altKey)
        {
            ModifierKeys modifierKeys = ModifierKeys.Control;
            if (ctrlKey || shiftKey || altKey)
            {
                // These three checks each require exactly one flag, so at most one of them
                // replaces the starting value.
                if (ctrlKey && !shiftKey && !altKey)
                {
                    modifierKeys = ModifierKeys.Control;
                }
                if (shiftKey && !ctrlKey && !altKey)
                {
                    modifierKeys = ModifierKeys.Shift;
                }
                if (altKey && !ctrlKey && !shiftKey)
                {
                    modifierKeys = ModifierKeys.Alt;
                }


                // Each flag that is set is ORed in, so with a single flag the value it was already
                // assigned does not change.
                if (ctrlKey)
                {
                    modifierKeys |= ModifierKeys.Control;
                }
                if (shiftKey)
                {
                    modifierKeys |= ModifierKeys.Shift;
                }
                if (altKey)
                {
                    modifierKeys |= ModifierKeys.Alt;
                }

            }
            else
            {
                // No flag is set, so the starting Control value is replaced with None.
                modifierKeys = ModifierKeys.None;
            }


            return modifierKeys;
        }


	}
}
