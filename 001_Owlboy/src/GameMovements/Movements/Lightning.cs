/*
 * Draws a lightning bolt as a chain of repeating 256-pixel-wide sprites laid end to end from a
 * start point toward a target. StretchToTarget builds or reuses the segments and plays a sound set
 * chosen by KillsBoss. It then places each segment at the end of the previous one along a shared
 * angle and trims the last segment to the leftover length. Update treats the first segment as the
 * head and copies its animation frame and alpha to every other segment each tick. With FadeOut
 * set, the head loses 0.01 alpha per tick until the segments are destroyed.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements
{
	public class Lightning : SpriteAnimator
	{
		/// <summary>
		/// Segments in drawing order; index 0 is the head that drives the frame and alpha of all
		/// the others.
		/// </summary>
		protected readonly List<TextureSprite> selves;

		public bool FadeOut { get; set; }
		public bool KillsBoss;

		public Lightning(Level level, TextureSprite self) : base(level, self)
		{
			selves = new List<TextureSprite>();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// Until StretchToTarget has added at least one segment, there is no head and nothing
			// happens here.
			var maybeHead = Option.GetMaybe(selves, 0);
			if (maybeHead.HasValue)
			{
				var head = maybeHead.Value;
				var currentFrame = head.Animator.CurrentFrame;

				// At 0.01 per tick, a head that starts at alpha 1 takes about 100 ticks to drop
				// below zero.
				if(FadeOut) { head.Alpha -= 0.01f; }

				for(int i = 1; i < selves.Count; i++)
				{
					var self = selves[i];
					self.Animator.CurrentFrame = currentFrame;
					self.Alpha = head.Alpha;
				}

				if(head.Alpha < 0f)
				{
					foreach (var self in selves)
					{
						self.destroy();
						this.self.RemoveAnimator<PlugLightning>();
					}
				}
			}
		}

		public void StretchToTarget(Vector2 start, Vector2 target, bool clear = true)
		{
			if (clear)
			{
				foreach(var self in selves) { self.destroy(); }
				selves.Clear();
			}

			float distance = GamedevUtility.Geometry.PointDistance(start, target);
			float angle = GamedevUtility.Geometry.PointDirection(start, target);

			int amount = GamedevUtility.Utility.Min(GamedevUtility.Utility.Ceil(distance / 256), 1);
			// The last segment gets the distance minus the full 256-pixel widths of the segments
			// before it, so a 100-pixel bolt with one segment gets 100.
			int lastPer = (int)(distance - (256 * (amount - 1)));

			while (selves.Count < amount)
			{
				selves.Add(MakeLightning());
			}

			if(KillsBoss)
			{
				AudioManager.stopSound("electrocution");
				AudioManager.SetTimedSound("LightningStruck", "piston", 30);
				AudioManager.SetTimedSound("LightningStruck2", "explode", 70);
				AudioManager.PlaySound("LightningStruck3", "explocution");
				AudioManager.StopMusic();
			}
			else
			{
				AudioManager.PlaySound("LightningStruck", "electrocution");
				AudioManager.SetTimedSound("LightningStruck2", "piston", 30);
				AudioManager.SetTimedSound("LightningStruck3", "explode", 70);
				AudioManager.PlaySound("LightningOpenDoor", "openDoor");
			}

			var point = start;
			foreach(var self in selves)
			{
				self.SetPosition(point);
				self.angle = angle;
				// Each step advances by the segment's own width along the angle, so each segment
				// starts where the previous one ends.
				point += GamedevUtility.Geometry.ToVector(self.Width, angle);
			}

			while(selves.Count > amount) { selves.RemoveAt(selves.Count-1); }

			// Setting both the destination width and the source width crops the last texture
			// instead of squeezing all 256 pixels into the shorter length.
			selves[selves.Count-1].SetDestinationRectWidth(lastPer);
			selves[selves.Count-1].TexRenderer.SetSourceRectWidth(lastPer);
		}

		private TextureSprite MakeLightning()
		{
			var self = TextureSprite.CreateSprite(level, "Effects\\sprRepeatLightning_256x66", 256, 66, 0, 0, level.layerDictionary["walls"], true);
			// The origin is at the left edge, halfway down, so rotating by the angle pivots on the
			// bolt's axis at the start of the segment.
			self.origin = new Vector2(0, self.Height / 2f);
			self.CreateAnimations(level, 2, true);

			self.DefineAnimation(8, 0, 0, 0.06f, 1);
			self.DefineAnimation(1, 0, 0, 0.06f, 0);

			return self;
		}
	}
}
