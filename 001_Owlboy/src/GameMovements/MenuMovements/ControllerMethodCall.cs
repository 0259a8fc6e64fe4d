/*
 * Calls a public method on the screen's current MenuController, found by name, and passes the
 * sender animator as its only argument.
 */
using System;
using System.Reflection;

using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
	public class ControllerMethodCall
	{
		private readonly MenuScreen screen;
		private readonly MenuSpriteAnimator sender;
		private readonly string methodName;
 
		private MethodInfo onClick;

		public ControllerMethodCall(MenuScreen screen, string methodName, MenuSpriteAnimator sender)
		{
			this.screen = screen;
			this.methodName = methodName;
			this.sender = sender;
		}

		public void Call()
		{
			// The lookup runs only on the first Call, and the MethodInfo is cached after that. A
			// name with overloads makes GetMethod throw AmbiguousMatchException.
			if (onClick == null)
			{
				MenuController controller = screen.Controller;

				Type cType = controller.GetType ();
				MethodInfo method = cType.GetMethod (methodName);
				onClick = method;
			}

			onClick.Invoke (screen.Controller, new object[] { sender });
		}
	}
}
