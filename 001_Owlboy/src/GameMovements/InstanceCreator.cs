/*
 * Builds sprite animators from a movement ID string by trying that name in a fixed list of
 * namespaces and then creating the type through reflection. Which arguments are passed depends on
 * whether movement arguments were given and whether the type has a constructor whose third
 * parameter is Arguments. Level animators reuse the last resolved ID and type between calls, while
 * menu animators search their single namespace on every call. Any failure is logged together with
 * its chain of inner exceptions and then rethrown.
 */
using Owlboy.ScreenManagement.Animators;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Owlboy.GameMovements
{
	public static class InstanceCreator
	{
		private const BindingFlags BindFlag = BindingFlags.CreateInstance;
		private const Binder Binder = null;
		static readonly CultureInfo CultInfo = CultureInfo.CreateSpecificCulture("en-US");
		/// <summary>
		/// One-entry cache shared by all GetAnimator calls, so a run of sprites with the same
		/// movement skips the namespace search.
		/// </summary>
		static string lastMovementIDString;
		static Type lastType;

		public static SpriteAnimator GetAnimator(Level level, TextureSprite ts, string movementIDString, string[] movementArgs = null)
		{
			var t = default(Type);
			if (movementIDString == lastMovementIDString)
				t = lastType;
			else
			{
				lastMovementIDString = movementIDString;
				foreach (var ns in new[]{
					"Owlboy.GameMovements",
					"Owlboy.GameMovements.Movements",
					"Owlboy.GameMovements.NPCMovements",
					"Owlboy.GameMovements.EnemyMovements",
					"Owlboy.GameMovements.ItemMovements",
					"Owlboy.GameMovements.EnvironmentMovements",
					"Owlboy.GameMovements.LightMovements",
					"Owlboy.LightMovements"}) {
					t = Type.GetType(ns + "." + movementIDString);
					// This is written on every attempt, so it ends as the match or null; a
					// repeated unknown ID reuses the null and throws again without searching.
					lastType = t;
					if (t != default(Type)) break;
				}
			}
			try
			{
				if (t != default(Type))
				{
					// A single empty string counts as no arguments, for example the array {""}
					// produced by splitting an empty field.
					if (movementArgs == null || (movementArgs.Length == 1 && string.IsNullOrEmpty(movementArgs[0])))
					{
						var constructors = t.GetConstructors();
						// A two-parameter constructor receives (level, ts); otherwise an empty
						// Arguments is passed as a third value.
						var constructorWithTwoParameters = constructors.FirstOrDefault(HasTwoParameters);
						if (constructorWithTwoParameters != null)
							return CreateSpriteAnimator(t, level, ts);
						else
							return CreateSpriteAnimator(t, level, ts, new Arguments());
					}
					else
					{
						var constructors = t.GetConstructors();
						var acceptsArguments = constructors.FirstOrDefault(AcceptsArguments);
						// Without an Arguments constructor, the raw string array itself becomes
						// the third constructor argument.
						if (acceptsArguments != null)
							return CreateSpriteAnimator(t, level, ts, new Arguments(movementArgs));
						else
							return CreateSpriteAnimator(t, level, ts, movementArgs);
					}
				}
				// Reached only when no namespace held the type; the handler below logs and
				// rethrows it.
				throw new Exception("Movement not found:" + movementIDString);
			}
			catch (Exception ex)
			{
				// ToString already includes the stack trace, and the loop adds each inner message
				// as its own log entry.
				GameInfo.AddLog(ex.ToString());
				var i = ex.InnerException;
				while(i != null) {
					GameInfo.AddLog(i.Message);
					i = i.InnerException;
				}
				// A bare rethrow keeps the original stack trace for the caller.
				throw;
			}
		}

		public static void CreateSpriteWithMovement(Level level, TextureSprite ts, string movementIDString, string[] movementArgs)
		{
			ts.AddAnimator(GetAnimator(level, ts, movementIDString, movementArgs));
		}

		public static SpriteAnimator GetMenuAnimator(Screens.MenuScreen menuScreen, TextureSprite ts, string movementIDString, string[] movementArgs = null)
		{
			var t = default(Type);
			// t is always null here, so the lookup runs on every call.
			if (t == default(Type))
			{
				foreach (var ns in new[]{
						"Owlboy.GameMovements.MenuMovements"}) {
					t = Type.GetType(ns + "." + movementIDString);
					if (t != default(Type)) break;
				}
			}
			try
			{
				if (t != default(Type))
				{
					if (movementArgs == null || (movementArgs.Length == 1 && string.IsNullOrEmpty(movementArgs[0])))
					{
						var constructors = t.GetConstructors();
						var constructorWithTwoParameters = constructors.FirstOrDefault(HasTwoParameters);
						if (constructorWithTwoParameters != null)
							return CreateSpriteAnimator(t, menuScreen, ts);
						else
							return CreateSpriteAnimator(t, menuScreen, ts, new Arguments());
					}
					else
					{
						var constructors = t.GetConstructors();
						var acceptsArguments = constructors.FirstOrDefault(AcceptsArguments);
						if (acceptsArguments != null)
							return CreateSpriteAnimator(t, menuScreen, ts, new Arguments(movementArgs));
						else
							return CreateSpriteAnimator(t, menuScreen, ts, movementArgs);
					}
				}
				throw new Exception("Movement not found:" + movementIDString);
			}
			catch (Exception ex)
			{
				GameInfo.AddLog(ex.ToString());
				var i = ex.InnerException;
				while (i != null)
				{
					GameInfo.AddLog(i.Message);
					i = i.InnerException;
				}
				throw;
			}
		}

		private static SpriteAnimator CreateSpriteAnimator(Type constructorType, params object[] arguments)
		{
			// Activator matches a constructor by the runtime types of the values passed, and "as"
			// yields null if the created object is not a SpriteAnimator.
			return Activator.CreateInstance(constructorType, BindFlag, Binder, arguments, CultInfo) as SpriteAnimator;
		}

		static bool HasTwoParameters(ConstructorInfo val)
		{
			var parameters = val.GetParameters();
			return parameters.Length == 2;
		}

		static bool AcceptsArguments(ConstructorInfo val)
		{
			var parameters = val.GetParameters();
			// Only the type of the third parameter decides the result; constructors with two or
			// fewer parameters return false.
			if (parameters.Length > 2)
			{
				var parameterType = parameters[2].ParameterType.UnderlyingSystemType;
				return parameters.Length > 1 && parameterType == typeof(Arguments);
			}
			else
				return false;
		}
	}
}
