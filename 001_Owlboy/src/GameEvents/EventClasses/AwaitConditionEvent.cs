/*
 * Holds an event queue until a condition becomes true, checking it on every update. The condition
 * is a Lua snippet run through the queue's converted Lua events, a bool field or property read by
 * reflection, or a bool-returning method invoked by reflection on one movement of a named sprite.
 * createEvent finds that movement by case-insensitive name, update evaluates the condition, and
 * CheckFinished raises onFinish and destroys the event once it is true; subclasses override
 * CheckFinished to react differently.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class AwaitConditionEvent : GameEvent
	{
		private enum CodeType
		{
			FieldVar,
			ClrFunction,
			LuaFunction
		}

		private readonly string luaCode;

		private readonly string spriteName;

		private readonly string movementName;

		private readonly string functionName;

		private readonly object[] parameterList;

		/// <summary>
		/// Copy of parameterList that is passed to Invoke; its PositionExpression slots are
		/// overwritten with evaluated ints on each call, while parameterList keeps the expressions.
		/// </summary>
		private readonly object[] arguments;

		/// <summary>
		/// Indexes of parameterList entries that are PositionExpressions; null when no parameter
		/// list was given.
		/// </summary>
		private readonly int[] positionExpressions;

		private readonly CodeType codeType;

		private SpriteAnimator spriteAnimator;

		private MethodInfo method;

		private FieldInfo field;

		private int currentLine;

		private int oldIncorrectLine;

		public override event EventFinishedHandler onFinish;

		public AwaitConditionEvent(EventQueue thisQueue, EventStringReader re, string luaCode, int currentLine, int oldIncorrectLine)
			: base(thisQueue)
		{
			this.luaCode = luaCode;
			this.currentLine = currentLine;
			this.oldIncorrectLine = oldIncorrectLine;
			codeType = CodeType.LuaFunction;
		}

		/// <summary>
		/// Chains to the method constructor with no parameters, which sets codeType to ClrFunction;
		/// the body then switches it to FieldVar, and functionName holds the variable name.
		/// </summary>
		public AwaitConditionEvent(EventQueue thisQueue, string spriteName, string movementName, string variableName)
			: this(thisQueue, spriteName, movementName, variableName, null)
		{
			codeType = CodeType.FieldVar;
		}

		public AwaitConditionEvent(EventQueue thisQueue, string spriteName, string movementName, string functionName, object[] parameterList)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			this.movementName = movementName;
			this.functionName = functionName;
			this.parameterList = parameterList;
			List<int> list = new List<int>();
			if (parameterList != null)
			{
				for (int i = 0; i < parameterList.Length; i++)
				{
					object parameter = parameterList[i];
					if (parameter is PositionExpression)
					{
						list.Add(i);
					}
				}
				positionExpressions = list.ToArray();
				arguments = new object[parameterList.Length];
				for (int j = 0; j < parameterList.Length; j++)
				{
					arguments[j] = parameterList[j];
				}
			}
			codeType = CodeType.ClrFunction;
		}

		public override void createEvent()
		{
			base.createEvent();
			// Lua conditions need no sprite, so spriteAnimator stays null for them.
			if (codeType == CodeType.LuaFunction)
			{
				return;
			}
			Sprite sprite = thisQueue.GetSprite(spriteName);
			// Takes the first animator whose movement name matches, ignoring case; if none
			// matches, spriteAnimator stays null.
			foreach (SpriteAnimator spriteAnimator in sprite.SpriteAnimators)
			{
				string movementName = spriteAnimator.GetMovementName().ToLowerInvariant();
				string text = this.movementName.ToLowerInvariant();
				if (movementName == text)
				{
					this.spriteAnimator = spriteAnimator;
					break;
				}
			}
		}

		public override void update(GameTime gameTime)
		{
			base.update(gameTime);
			bool ok = ExpressionEvaluatesToTrue();
			CheckFinished(ok);
		}

		protected bool ExpressionEvaluatesToTrue()
		{
			bool result = false;
			switch (codeType)
			{
			case CodeType.ClrFunction:
				result = CallBooleanFunction(spriteAnimator);
				break;
			case CodeType.FieldVar:
				result = CheckBooleanVariable(spriteAnimator);
				break;
			case CodeType.LuaFunction:
				result = thisQueue.EventHandler.convertedLuaEvents.RunCondition(luaCode, thisQueue.EventFileName, oldIncorrectLine);
				break;
			}
			return result;
		}

		private bool CallBooleanFunction(SpriteAnimator sa)
		{
			// The MethodInfo is looked up by name on the first call and reused afterwards.
			if (method == null)
			{
				Type type = sa.GetType();
				method = type.GetMethod(functionName);
			}
			if (positionExpressions != null)
			{
				foreach (int paramIndex in positionExpressions)
				{
					PositionExpression expression = (PositionExpression)parameterList[paramIndex];
					int evaluatedPosition = EvaluatePosition(expression);
					arguments[paramIndex] = evaluatedPosition;
				}
			}
			// With no parameter list, arguments is null, which Invoke accepts for a method that
			// takes no parameters.
			object result = method.Invoke(sa, arguments);
			return (bool)result;
		}

		private bool CheckBooleanVariable(SpriteAnimator sa)
		{
			Type type = sa.GetType();
			if (field == null)
			{
				field = type.GetField(functionName);
			}
			// A field is tried first and cached; when no field has that name, the property is
			// looked up again on every call.
			if (field == null)
			{
				PropertyInfo property = type.GetProperty(functionName);
				object propertyValue = property.GetValue(sa, null);
				return (bool)propertyValue;
			}
			object fieldValue = field.GetValue(sa);
			return (bool)fieldValue;
		}

		/// <summary>
		/// Raises onFinish without destroying the event.
		/// </summary>
		protected void Finish()
		{
			this.onFinish(this, new EventFinishedArgs());
		}

		protected virtual void CheckFinished(bool ok)
		{
			if (ok)
			{
				this.onFinish(this, new EventFinishedArgs());
				destroy();
			}
		}
	}
}
