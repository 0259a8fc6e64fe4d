/*
 * Reads and writes a public field or property of the screen's MenuController by name and casts the
 * result to T. Failures while setting are logged instead of thrown.
 */
using System;
using System.Reflection;

using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
	public class ControllerVariable<T>
	{
		private readonly MenuScreen screen;
		private readonly PropertyInfo prop;
		private readonly FieldInfo field;
		private readonly bool isProp;

		public ControllerVariable(MenuScreen screen, string variableName)
		{
			this.screen = screen;

			Type cType = screen.Controller.GetType ();
			field = cType.GetField (variableName);
			prop = cType.GetProperty (variableName);

			// When both a field and a property have this name, the property is used.
			isProp = prop != null;
		}

		public T Value
		{
			get
			{
				return (T)(isProp ? prop.GetValue (screen.Controller, null) : this.field.GetValue (screen.Controller));
			}
			set
			{
				try
				{
					if (isProp)
					{
						prop.SetValue (screen.Controller, value, null);
					}
					else
					{
						this.field.SetValue (screen.Controller, value);
					}
				}
				catch (Exception e)
				{
					// Reflection wraps exceptions thrown by setters, so both the inner and the
					// outer message and stack trace are logged.
					GameInfo.AddLog (e.InnerException.Message + "\n\n" + e.InnerException.StackTrace + "\n\n" + e.Message + "\n\n" + e.StackTrace);
				}
			}
		}
	}
}
