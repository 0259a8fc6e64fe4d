/*
 * Counts separate hero attacks that overlap the sprite's first defined rectangle, starts a named
 * event once timesToSpin is reached, and then disables itself. isSpinning makes one continuous
 * attack count only once, acting on its rising edge. Arguments are the required count followed by
 * the event name. LoadAdditionalContent keeps the checker inactive if a flag with the event's name
 * already exists in level.Flags.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements
{
	public class SpinChecker : SpriteAnimator
	{
		private string eventName;
		private int timesToSpin;
		private int timesSpun;
		private int spinDelay;
		private bool isSpinning;

		public SpinChecker(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			timesToSpin = Parse.AsInt(args[0]);
			eventName = args[1];

			AddEvent(eventName);
		}

		public override void LoadAdditionalContent()
		{
			//deactivate if event was done before
			if(level.Flags.ContainsKey(eventName))
			{
				active = false;
			}

			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if(!active)
			{
				return;
			}

			if(spinDelay > 0)
			{
				spinDelay--;

				if(spinDelay <= 0)
				{
					timesSpun = 0;
				}
			}

			// Counts only when an attack begins inside the rectangle, not on every tick that it
			// lasts.
			if(!isSpinning)
			{
				if(level.hero.CollidesWith(self.definedRectangles[0]) && level.heroMove.attackAnimationActive)
				{
					isSpinning = true;
					timesSpun++;

					if(timesSpun >= timesToSpin)
					{
						StartEvent(eventName);
						active = false;
					}
				}
			}
			else
			{
				// The checker re-arms only once the attack animation has ended.
				if(!level.heroMove.attackAnimationActive)
				{
					isSpinning = false;
				}
			}
		}
	}
}
