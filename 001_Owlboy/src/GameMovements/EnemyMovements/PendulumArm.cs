/*
 * Builds a swinging vine arm of fifteen sprites anchored at this enemy and sways it between two
 * angles. Each Update lays the parts end to end along one shared angle, hurts the hero if the
 * arm's tip is within 20 px of the hero's center, then advances the sine-driven swing. A bullet
 * hit dislodges the arm: this animator stops, and every part becomes a bouncing particle under
 * gravity that fades out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Owlboy.Screens;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class PendulumArm  : BaseEnemyMovement
	{
		/// <summary>
		/// Swing limits in radians, taken from the optional min and max arguments and defaulting to
		/// 45° and 135°.
		/// </summary>
		private readonly float minAngle;
		private readonly float maxAngle;
		private readonly List<TextureSprite> parts;
		private readonly Rectangle baseRect;

		private float angle;
		private float lastAngle;
		/// <summary>
		/// Phase of the swing; it grows by 0.03 per Update, so one full back-and-forth takes about
		/// 209 Updates.
		/// </summary>
		private float sinStep;

		public PendulumArm(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			var min = args.GetMaybe<float>("min");
			minAngle = min.OrElse((float)new Deg(45).Rad);

			var max = args.GetMaybe<float>("max");
			maxAngle = max.OrElse((float)new Deg(135).Rad);

			// A 60 × 60 box centered on the anchor, also used as the enemy's collision area.
			baseRect = new Rectangle(self.X - 30, self.Y - 30, 60, 60);
			self.SetCollisionDefinition(-30, -30, baseRect.Width, baseRect.Height);
			parts = new List<TextureSprite>();
			CreateArmPart(15);

			self.Visible = true;
			// Kept visible but fully transparent, so only the arm parts are seen.
			self.Alpha = 0;
			level.AddToEnemyList(self);
		}

		private void CreateArmPart(int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				// What image should we use for this part?
				string path = @"Enemies\ArmMonster\ArmParts\";
				int width = 0, height = 0, centerY = 0;
				bool lastIsDefined = false;
				// The first part uses the start image and the last part the end image; parts
				// between them alternate two middle images by index parity.
				if (i == 0)
				{
					lastIsDefined = true;
					path += "vineArmStart_17x24";
					width = 17; height = 24; centerY = 11;
				}
				
				if (i == amount - 1)
				{
					lastIsDefined = true;
					path += "vineArmEnd_56x74";
					width = 56; height = 74; centerY = 37;
				}
				
				if (!lastIsDefined)
				{
					if ((i & 1) == 0)
					{
						path += "vineArmMiddle1_27x36";
						width = 27; height = 36; centerY = 13;
					}
					else
					{
						path += "vineArmMiddle2_25x33";
						width = 25; height = 33; centerY = 18;
					}
				}
				// Get the image and create the actual sprite
				var spr = TextureSprite.CreateSprite(level, path,
					width, height, self.X, self.Y, self.Layer, true);
				// Rotates each part about its horizontal middle at height centerY.
				spr.origin = new Vector2(spr.Width / 2f, centerY);

				parts.Add(spr);
			}
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, 
			int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
			Dislodge();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active) { return; }

			float targetAngle = angle;
			// Step of 15.5 px along the current angle; after the loop, posToSet lies 15 × 15.5 =
			// 232.5 px from the anchor, at the arm's tip.
			var parentEnd = Geometry.ToVector(15.5f, angle);
			Vector2 posToSet = self.Pos;
			foreach (TextureSprite part in parts)
			{
				part.SetPosition(posToSet);
				part.angle = targetAngle;
				posToSet += parentEnd;
			}
			bool closeEnough = Geometry.PointDistance(posToSet, hero.Center.AsVector2()) < 20;
			if (closeEnough)
			{
				heroMovement.HurtPlayer(20, true, false, true, 30,
					null, 30, 0, 0, 0, false, "sndHit", false);
			}
			AdjustAngle();

			lastAngle = angle;
		}

		private void Dislodge()
		{
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.05f);
			GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 7), -1);
			
			active = false;
			self.SpriteAnimators.Remove(this);

			// Each part starts as a bouncing particle with the displacement it had last frame,
			// plus a small random jitter, and fades out.
			foreach (TextureSprite part in parts)
			{
				part.SetCollisionDefinition(-10, -10, 20, 20);
				float x = part.X - part.EarlierX - 0.5f + 1.0f.Randomize();
				float y = part.Y - part.EarlierY - 0.5f + 1.0f.Randomize();
				var base_v2 = new Vector2(x, y);

				var ptMove = ParticleMovement.BouncerWithSpeed(level, part, base_v2);
				var fadeOut = new FadeOutAndDestroy(level, part, 0.02f, 120, false);

				var grav = ptMove.grav;
				grav.PullDelay = grav.MaxPull = 0.09f;

				ptMove.rotateSpeed = new Rad((angle - lastAngle)).Deg.AngleAsDeg - 1.0f +
					GamedevUtility.Utility.Randomize(2.0f);
				part.AddAnimators(ptMove, fadeOut);
			}
		}

		private void AdjustAngle()
		{
			// Maps sin from −1..1 to 0..1, so angle covers minAngle..maxAngle; at sinStep 0 the
			// defaults give 90°.
			float sinVal = (float)Math.Sin(sinStep);
			sinVal++;
			sinVal /= 2;
			angle = (float)new Rad(minAngle + ((maxAngle - minAngle) * sinVal));
			sinStep += 0.03f;
		}
	}
}
