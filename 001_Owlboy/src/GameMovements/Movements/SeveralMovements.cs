/*
 * Runs a list of child movements one at a time, built from argument strings such as Name(a,b).
 * Each child is created, attached to the sprite and kept inactive. Update turns on only the
 * current child for its own update. When a child that reports IDone is done, the index moves to
 * the next child and wraps at the end. Content loading and destruction are passed on to every
 * child, and children can be fetched by name or stepped manually.
 */
using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SeveralMovements : SpriteAnimator
	{
		private readonly Dictionary<string, int> animatorNames;
		private readonly List<SpriteAnimator> animators;
		private int currentAnim;

		public SeveralMovements(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			animators = new List<SpriteAnimator>();
			animatorNames = new Dictionary<string, int>();
			for (int i = 0; i < args.Count; i++)
			{
				var movementStr = args[i];
				var content = GetMovementNameAndArguments(movementStr);
				var movementName = content.Item1;
				var movementArguments = content.Item2;

				var anim = InstanceCreator.GetAnimator(level, self, movementName, movementArguments);
				animators.Add(anim);
				// With two children of the same name, the first one is kept for lookup.
				if (!animatorNames.ContainsKey(movementName))
					animatorNames.Add(movementName, i);
				self.AddAnimator(anim);
				anim.active = false;
			}
			currentAnim = 0;
		}

		public override void LoadAdditionalContent()
		{
			foreach (var anim in animators)
			{
				anim.LoadAdditionalContent();
			}
		}

		/// <summary>
		/// The part before '(' is the name. The rest has ')' trimmed and is split on commas, with
		/// empty entries dropped. Example: Wave(3,,5) gives Wave and [3,5]. With no '(' the
		/// arguments are null.
		/// </summary>
		private Tuple<string, string[]> GetMovementNameAndArguments(string arg)
		{
			string[] split = arg.Split('(');
			string movementName = split[0];
			if (split.Length > 1)
			{
				string argumentPack = split[1].TrimEnd(')');
				string[] args = argumentPack.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				return new Tuple<string, string[]>(movementName, args);
			}
			else
			{
				return new Tuple<string, string[]>(movementName, null);
			}
		}

		public int CurrentAnim
		{
			get { return currentAnim; }
			set { currentAnim = value; }
		}

		public SpriteAnimator GetAnimator(string anim)
		{
			// Looking up a name that was never added throws.
			int index = animatorNames[anim];
			return animators[index];
		}

		public void NextAnim()
		{
			currentAnim++;
			if (currentAnim >= animators.Count)
				currentAnim = 0;
		}

		public void PreviousAnim()
		{
			currentAnim--;
			if (currentAnim < 0)
				currentAnim = animators.Count - 1;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;

			// Children are switched on only around their own Update, so only the current one acts
			// each step.
			var anim = animators[currentAnim];
			anim.active = true;
			anim.Update(parent);
			anim.active = false;

			var d = anim as IDone;
			if(d != null && d.Done)
			{
				NextAnim();
			}
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);
			foreach (var anim in animators)
			{
				anim.OnDestroy(parent);
			}
		}
	}
}
