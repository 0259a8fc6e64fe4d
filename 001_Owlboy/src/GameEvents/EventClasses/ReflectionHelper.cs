/*
 * Assigns a public member by name from a string. The conversion is chosen by the runtime type of
 * the member's current value: int uses int.Parse, bool uses a comparison with "true", float uses
 * Parse.AsFloat. Anything else receives the raw string. The two methods differ only in using a
 * field or a property.
 */
using System;
using System.Reflection;
using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
	internal class ReflectionHelper
	{
		internal static void SetVariable (string variableName, string value, object sa)
		{
			Type type = sa.GetType ();
			FieldInfo field = type.GetField (variableName);
			// The type test looks at the current value, so a member holding null falls to the last
			// branch and receives the string.
			object inType = field.GetValue (sa);
			if (inType is int) {
				int setVal = int.Parse (value);
				field.SetValue (sa, setVal);
			} else if (inType is bool) {
				// Only exactly "true" gives true. "True" or "1" gives false.
				bool setVal = value == "true";
				field.SetValue (sa, setVal);
			} else if (inType is float) {
				float setVal = Parse.AsFloat (value);
				field.SetValue (sa, setVal);
			} else {
				field.SetValue (sa, value);
			}
		}

		internal static void SetProperty (string variableName, string value, object sa)
		{
			Type type = sa.GetType ();
			PropertyInfo property = type.GetProperty (variableName);
			// The property is read before it is written, so it needs both a getter and a setter.
			object inType = property.GetValue (sa, null);
			if (inType is int) {
				int setVal = int.Parse (value);
				property.SetValue (sa, setVal, null);
			} else if (inType is bool) {
				bool setVal = value == "true";
				property.SetValue (sa, setVal, null);
			} else if (inType is float) {
				float setVal = Parse.AsFloat (value);
				property.SetValue (sa, setVal, null);
			} else {
				property.SetValue (sa, value, null);
			}
		}
	}
}
