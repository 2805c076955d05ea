/*
 * Holds one hotkey as a WPF Key plus a HotkeyModifiers flag set, and converts it to and from a
 * packed int and to display text. The packed form puts the modifier flags from bit 8 upward and
 * the virtual-key code in the low byte. The int constructor unpacks it the same way, so a value
 * round-trips when the virtual code fits in one byte. GetInputGestureText builds the label that
 * ToString returns, and equality compares key and modifiers.
 */
using System;
using System.Windows.Input;
using Evernote.Core.Managers;
using System.Text;

namespace Evernote.UI.UIControllers 
{
	public class KeyMapInfo
	{
		private Key _key;
		private HotkeyModifiers _modifiers;


		/// <summary>
		/// Maps each WPF modifier bit that is set onto the matching HotkeyModifiers flag, so
		/// Control plus Shift yields Ctrl and Shift, and no bits yields None.
		/// </summary>
		public static HotkeyModifiers GetModifiers(ModifierKeys keys)
		{
			HotkeyModifiers modifiers = HotkeyModifiers.None;
			
			if ( (keys & ModifierKeys.Alt) == ModifierKeys.Alt )
				modifiers |= HotkeyModifiers.Alt;
			if ( (keys & ModifierKeys.Control) == ModifierKeys.Control )
				modifiers |= HotkeyModifiers.Ctrl;
			if ( (keys & ModifierKeys.Shift) == ModifierKeys.Shift )
				modifiers |= HotkeyModifiers.Shift;
			if ( (keys & ModifierKeys.Windows) == ModifierKeys.Windows )
				modifiers |= HotkeyModifiers.Win;

			return modifiers;
		}

		public Key Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public HotkeyModifiers Modifiers
		{
			get { return _modifiers; }
			set { _modifiers = value; }
		}

		public bool Completed
		{
			// A mapping counts as complete once a key is set; modifiers alone are not enough.
			get { return ( _key != Key.None ); }
		}

		public int KeyCode
		{
			// Example: modifiers value m and a key with virtual code 0x41 pack to (m << 8) | 0x41.
			get { return ( (int)_modifiers << 8 ) | KeyInterop.VirtualKeyFromKey( _key ); }	
		}

		public int ModifiersCount
		{
			get
			{
				int count = 0;
				if ( ( _modifiers & HotkeyModifiers.Ctrl ) == HotkeyModifiers.Ctrl )
					++count;
				if ( ( _modifiers & HotkeyModifiers.Shift ) == HotkeyModifiers.Shift )
					++count;
				if ( ( _modifiers & HotkeyModifiers.Alt ) == HotkeyModifiers.Alt )
					++count;
				if ( ( _modifiers & HotkeyModifiers.Win ) == HotkeyModifiers.Win )
					++count;

				return count;
			}
		}

		/// <summary>
		/// Joins the set modifiers with '+' in the fixed order Ctrl, Alt, Shift, Win, then adds '+'
		/// before the key. Ctrl and Shift with key S give "Ctrl+Shift+S"; modifiers with no key
		/// leave a trailing '+', as in "Ctrl+".
		/// </summary>
		public string GetInputGestureText()
		{
			StringBuilder text = new StringBuilder();

			if ( Modifiers != HotkeyModifiers.None )
			{
				AppendModifier( text, HotkeyModifiers.Ctrl );
				AppendModifier( text, HotkeyModifiers.Alt );
				AppendModifier( text, HotkeyModifiers.Shift );
				AppendModifier( text, HotkeyModifiers.Win );
			}
				
			if( text.Length > 0 )
			    text.Append( "+" );

			if( Key != Key.None )
			{
				string keyText;
				switch( Key )
				{
				// Cancel and Snapshot take their text from Windows Forms key names instead of the
				// WPF enum names.
				case Key.Cancel:
					keyText = System.Windows.Forms.Keys.Pause.ToString();
					break;

				case Key.Snapshot:
					keyText = System.Windows.Forms.Keys.Snapshot.ToString();
					break;

				default:
					keyText = Key.ToString();
					break;
				}
				text.Append( keyText );
			}
			return text.ToString();
		}

		private void AppendModifier( StringBuilder sb, HotkeyModifiers mod )
		{
			if( ( Modifiers & mod ) == mod )
			{
				if( sb.Length > 0 )
					sb.Append( "+" );
				sb.Append( mod.ToString() );
			}
		}

		public KeyMapInfo()
		{
			Clear();
		}

		/// <summary>
		/// Reverses KeyCode: the bits from 8 upward become the modifiers, and the low byte is
		/// turned back into a WPF Key.
		/// </summary>
		public KeyMapInfo( int keyCode )
		{
			_modifiers = (HotkeyModifiers)( keyCode >> 8 );
			_key = KeyInterop.KeyFromVirtualKey( keyCode & 0xFF );
		}

		public void Clear()
		{
			_key = Key.None;
			_modifiers = HotkeyModifiers.None;
		}

		public override string ToString()
		{
			string text = GetInputGestureText();
			return ( string.IsNullOrEmpty( text ) ? "None" : text );
		}

		public override bool Equals( object obj )
		{
			if( obj is KeyMapInfo )
			{
				KeyMapInfo k = obj as KeyMapInfo;
				return ( Key == k.Key && Modifiers == k.Modifiers );
			}
			return base.Equals( obj );
		}

		/// <summary>
		/// A null left side equals only null; a non-null left side calls Equals, which gives false
		/// for a null right side.
		/// </summary>
		public static bool operator ==( KeyMapInfo keyInfo1, KeyMapInfo keyInfo2 ) { return ReferenceEquals( keyInfo1, null ) ? ReferenceEquals( keyInfo2, null ) : keyInfo1.Equals( keyInfo2 ); }
		public static bool operator !=( KeyMapInfo keyInfo1, KeyMapInfo keyInfo2 ) { return !( keyInfo1 == keyInfo2 ); }

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
   }
}
