/*
 * Carries the keys held in a keyboard state snapshot to widget key handlers, with a Handled flag
 * that the first handling widget sets.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.ScreenManagement.SpriteClasses
{
	public delegate void KeyboardEventHandler(object sender, KeyboardEventArgs e);

	public class KeyboardEventArgs : EventArgs
	{
		public Keys[] Keys;

		public KeyboardEventArgs(KeyboardState keyState)
		{
			this.Keys = keyState.GetPressedKeys();
		}

		public bool Handled
		{
			get;
			set;
		}

		internal static bool HasKey(KeyboardState m)
		{
			return m.GetPressedKeys().Length != 0;
		}
	}
}
