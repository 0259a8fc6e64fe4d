/*
 * Plays a named sound while the hero is inside any of the sprite's defined rectangles and stops it
 * at once when the hero is in none. Its Volume variable comes from the hero's position along a
 * direction given for each rectangle. The cue is fetched in LoadAdditionalContent, which must run
 * before Update, StopCue or FadeCue.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class SoundDirectionArea : SpriteAnimator
	{
		private enum Direction
		{
			Left,
			Right,
			Up,
			Down,
			Instant
		}

		private Sound cue;

		private string soundName;

		private List<Direction> directionList;

		public SoundDirectionArea(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			directionList = new List<Direction>();
			// The first argument is the sound name; each later argument is the direction name for
			// the rectangle of the same index.
			soundName = args[0];
			for (int i = 1; i < args.Length; i++)
			{
				string parserString = args[i];
				Direction direction = GetDirection<Direction>(parserString);
				directionList.Add(direction);
				self.UpdateOffscreen = true;
			}
		}

		public override void LoadAdditionalContent()
		{
			cue = AudioManager.GetCue(soundName);
			base.LoadAdditionalContent();
		}

		private T GetDirection<T>(string value)
		{
			return (T)Enum.Parse(typeof(T), value, ignoreCase: true);
		}

		public void StopCue()
		{
			if (cue.IsPlaying)
			{
				cue.Stop(AudioStopOptions.Immediate);
			}
		}

		public void FadeCue()
		{
			AudioManager.FadeASound(cue, 0.1f);
		}

		public override void Update(Sprite parent)
		{
			if (!active)
			{
				return;
			}
			float volumeFraction = 0f;
			for (int i = 0; i < self.definedRectangles.Count; i++)
			{
				Rectangle rectangle = self.definedRectangles[i];
				if (!level.hero.Intersects(rectangle))
				{
					continue;
				}
				switch (directionList[i])
				{
					case Direction.Left:
						// Left is loudest at the left edge. For a rectangle at X 100 with width
						// 200 and the hero at X 150, the fraction is 1 - 50/200 = 0.75. Right, Up
						// and Down are loudest at the right, top and bottom edges.
						volumeFraction = 1f - (float)(level.hero.X - rectangle.Left) / rectangle.Width;
						break;
					case Direction.Right:
						volumeFraction = 1f - (float)(rectangle.Right - level.hero.X) / rectangle.Width;
						break;
					case Direction.Up:
						volumeFraction = 1f - (float)(level.hero.Y - rectangle.Top) / rectangle.Height;
						break;
					case Direction.Down:
						volumeFraction = 1f - (float)(rectangle.Bottom - level.hero.Y) / rectangle.Height;
						break;
					case Direction.Instant:
						volumeFraction = 1f;
						break;
				}
			}
			// The highest-index rectangle the hero touches sets the fraction. A fraction of 0 or
			// below, as when the hero's X is at or past the quiet edge, stops the sound.
			if (volumeFraction > 0f)
			{
				if (!cue.IsPlaying)
				{
					// A new cue is fetched before each restart instead of playing the old one
					// again.
					cue = AudioManager.GetCue(soundName);
					cue.Play();
				}
				// The Volume variable goes from -10 to 6 as volumeFraction goes from 0 to 1.
				cue.SetVariable("Volume", -10f + 16f * volumeFraction);
			}
			else if (cue.IsPlaying)
			{
				cue.Stop(AudioStopOptions.Immediate);
			}
			base.Update(parent);
		}
	}
}
