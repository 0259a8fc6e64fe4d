/*
 * Produces wind vectors for the level in two ways and plays the wind sound. NewWindManager keeps a
 * vector that wanders at random and decays each tick. WindSoundManager starts the wind cue once
 * story progress is high enough and looks up the level's NewWindManager. WindManager adds up a
 * short list of timed gusts that ease in and out into a clamped WindVector.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class NewWindManager : SpriteAnimator
    {
        public Vector2 WindVector;

        public NewWindManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Each tick adds a push of 0.005 in a random direction and keeps 99% of the total, so
            // the vector wanders while older pushes fade away.
            WindVector += Geometry.ToVectorFastWrapped(0.005f, Rad.WrappedRandom);
            WindVector *= 0.99f;
        }
    }
    public class WindSoundManager : SpriteAnimator
    {
        private NewWindManager windManager;

        private GameCue wind;

        private GameCue windAgitated;

        private bool isPlaying;

        public WindSoundManager(Level level, TextureSprite self) : base(level, self)
        {
            wind = new GameCue("wind1");
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            // Below a progress of 15, no cue plays and windManager stays null.
            if (level.Flags["VellieProgress"] >= 15)
            {
                windManager = level.npcList["WindManager"].MustGetAnimator<NewWindManager>();
                wind.Play();
                wind.SetVolume(2f);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }
	public class WindManager : SpriteAnimator
	{
		private class WindComponent
		{
			public Vector2 vector;

			public int duration;

			public int startDuration;
		}

		private const int delayRandComp = 60;

		private const int delayConstComp = 20;

		private const float windRandComp = 0.005f;

		private const float windConstComp = 0.01f;

		private const int durConstComp = 60;

		private const int durRandComp = 120;

		private readonly List<WindComponent> components;

		private int delay;

		private Vector2 mWindVector;

		/// <summary>
		/// Scales both the strength of a gust and the number of ticks it lasts. A value of 0 gives
		/// gusts with no strength and no duration.
		/// </summary>
		public float windStrengthMultiplier;

		public Vector2 WindVector
		{
			get
			{
				return mWindVector;
			}
			private set
			{
				mWindVector = value;
			}
		}

		public WindManager(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
			components = new List<WindComponent>();
			delay = GetDelay();
			// Runs 200 ticks up front, so the countdown and the gust list are already moving
			// before the first real update.
			for (int i = 0; i < 200; i++)
			{
				Update(self);
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (delay > 0)
			{
				delay--;
				if (delay == 0)
				{
					delay = GetDelay();
					// A new gust is added only while at most three are active, so up to four can
					// overlap.
					if (!TooManyGusts())
					{
						AddWindGust(GetGustStrength(), GetGustDuration());
					}
				}
			}
			Vector2 a = Vector2.Zero;
			List<WindComponent> list = new List<WindComponent>();
			foreach (WindComponent component in components)
			{
				int elapsed = component.startDuration - component.duration;
				int remaining = component.duration;
				float easeFactor;
				// The ease-in term is the elapsed ticks divided by 60, which is below 1; at
				// 30 ticks it halves the gust.
				if (elapsed < 60)
				{
					easeFactor = elapsed / 60f;
				}
				else if (remaining < 60 && remaining != 0)
				{
					// Example: a 100-tick gust with 20 ticks left has passed 60 elapsed ticks, so
					// it is scaled by 20/60 ≈ 0.33.
					easeFactor = remaining / 60f;
				}
				else
				{
					easeFactor = 1f;
				}
				Vector2 gustVector = component.vector * easeFactor;
				a += gustVector;
				if (remaining <= 0)
				{
					list.Add(component);
				}
				if (component.duration > 0)
				{
					component.duration--;
				}
			}
			// Finished gusts are removed after the loop, because removing them from components
			// inside its foreach would throw.
			foreach (WindComponent item in list)
			{
				components.Remove(item);
			}
			// Only X is clamped, to ±0.1. Y, already cut to a fifth in each gust, is left as
			// summed.
			a.X = Utility.Clamp(a.X, -0.1f, 0.1f);
			WindVector = a;
		}

		private bool TooManyGusts()
		{
			return components.Count > 3;
		}

		private int GetGustDuration()
		{
			return 60 + Utility.Randomize(120);
		}

		private float GetGustStrength()
		{
			return windRandComp + Utility.Randomize(windConstComp);
		}

		private int GetDelay()
		{
			return 20 + Utility.Randomize(60);
		}

		private void AddWindGust(float force, int duration)
		{
			Vector2 vector = Geometry.ToVector(force * windStrengthMultiplier, Utility.Randomize(Geometry.Rad(360)));
			// Horizontal force is capped at ±0.007 per gust, and vertical force is cut to a fifth.
			vector.Y /= 5f;
			vector.X = Utility.Clamp(vector.X, -0.007f, 0.007f);
			WindComponent item = new WindComponent
			{
				vector = vector,
				duration = (int)(duration * windStrengthMultiplier),
				startDuration = duration
			};
			components.Add(item);
		}
	}
}
