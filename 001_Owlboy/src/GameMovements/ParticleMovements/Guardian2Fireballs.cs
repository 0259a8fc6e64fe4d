/*
 * Moves a fireball in an arc. X eases from its start to targetX along an ease-out sine curve,
 * while Y follows its own velocity under gravity. While active, each update may spawn a yellow
 * pixel particle, and it hurts the hero on overlap unless a cutscene is playing. The fireball is
 * destroyed and leaves a flame sprite once it is both below a fixed Y and touching level
 * collision. A Geddy bullet destroys it with flair, steam and a sound, and HurtEnemy ignores all
 * damage.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class Guardian2Fireballs : SpriteAnimator, IShootable
	{
		int origX;
		int targetX;
		float horizontalRatio;
		float grav, moveY;
		/// <summary>
		/// The gravity animator is added inactive, and here it serves only as the movement argument
		/// for the collision checks.
		/// </summary>
		Gravity gravity;

		public bool IgnoreAim { get { return false; } }

		public Guardian2Fireballs(Level level, TextureSprite self, int targetX)
			: base(level, self)
		{
			this.targetX = targetX;
			this.origX = self.X;
			// Starts rising at -6 minus a random amount. Each update adds grav 0.18 and clamps the
			// result to -10..7, so from -6 it takes about 34 updates to stop rising.
			this.moveY = -6 - Utility.Randomize(2);
			this.grav = 0.18f;
			self.setOriginMiddle();
			self.SetCollisionDefinition(-8, -8, 16, 16);

			this.gravity = MovementCreator.CreateGravityMovement(self, this.level);
			this.gravity.active = false;
			self.AddAnimator(gravity);
			// The fade and off-screen deleters attached here can end the fireball on their own.
			self.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.001f, self));
			self.AddAnimator(new DeleteOffScreen(level, self));
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				moveY += grav;
				moveY = Utility.Clamp(moveY, -10, 7);
				
				// Change X
				self.X = (int)Tween.ByFunction(origX, targetX, horizontalRatio, Tween.EaseOutSine);
				
				// Change Y
				self.Y += Utility.Floor(moveY);
				
				// Only a draw of 1 spawns the spark particle.
				int r = (int)Utility.Random(5);
				if (r == 1)
					level.effects.CreatePixelParticleEffect(self.X, self.Y, 1, 0, 0, 0, new List<Color>
						{
							new Color(255, 255, 128)
						}, 0f, 0f, 0f);
				
				// Damage
				if (!level.CutsceneIsPlaying 
				    && self.collisionRect.Intersects(level.hero.collisionRect))
				{
					level.heroMove.HurtPlayer(
						15,
						true, false, true, 30,
						self,
						30, 0, 0, 0,
						false, "sndHit", false);
				}

				// These are fixed world coordinates. The wall flags only choose the flame's
				// rotation, not whether the fireball is destroyed.
				bool hasReachedBottomOfScreen = self.Y > 837;
				bool isOnLeftwall = self.X <= 42977;
				bool isOnRightWall = self.X >= 43638;
				// The non-short-circuit | makes all three collision checks run on every update.
				bool hasReachedWall =
					level.col.CheckLeft(self, this.gravity) |
					level.col.CheckBottom(self, this.gravity) |
					level.col.CheckRight(self, this.gravity);
				
				// Destroy on collision
				if (hasReachedBottomOfScreen && hasReachedWall)
				{
					self.destroy();
					// The flame is rotated 90 degrees one way or the other when the fireball is
					// past either X bound.
					var f = TextureSprite.CreateSprite(@"levels\dungeon2\flame_37x29_strip12", 37, 29, self.X, self.Y, "aboveLayer", level);
					f.setOriginMiddle();
					f.AddAnimator(new LightweightAnimator(level, f, 12, 0.06f, true, true));
					if (isOnLeftwall)
						f.angle = Geometry.Rad(90);
					if (isOnRightWall)
						f.angle = -Geometry.Rad(90);
				}

				// The ratio rises 0.01 per update, so X reaches targetX after about 100 updates
				// and then stays there.
				horizontalRatio += 0.01f;
				horizontalRatio = Utility.Clamp(horizontalRatio, 0f, 1f);
			}
		}

		/// <summary>
		/// Spawns a spinning particle at the parent's spot that fades out. Its vertical speed is
		/// the given one lowered by up to 3, and its horizontal speed is shifted within ±0.25.
		/// </summary>
		static void CreateSubParticle(Level level, TextureSprite parent, float parentVSpeed, float parentHSpeed, float parentGrav)
		{
			var s = new TextureSprite(level.sprites, @"levels\dungeon2\sprGuardianHeadShotParticle_4x4", 8, 8);
			s.SpriteRenderer.loadTexture();
			s.X = parent.X;
			s.Y = parent.Y;
			level.spriteLayer.AddSprite(s);
			var an = new ParticleMovement(level.sprites, s)
			{
				vspeed = parentVSpeed - (float)GameInfo.random.NextDouble() * 3,
				gravity = parentGrav,
				hspeed = parentHSpeed + (float)GameInfo.random.NextDouble() / 2 - 0.25f,
				rotateSpeed = 0.1f
			};
			s.AddAnimator(an);
			s.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.03f, s));
		}

		public BulletCollisionType bulletCollision
		{
			get { return BulletCollisionType.Destroy; }
		}

		/// <summary>
		/// Only Geddy bullets have an effect; every other bullet type leaves the fireball
		/// untouched.
		/// </summary>
		public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			var t = bullet.bulletType;
			switch (t)
			{
				case BulletType.GeddyBullet:
					level.effects.CreateFlairEffect(self.CenterX, self.CenterY, self.Layer);
					Owlboy.ScreenManagement.AudioManager.PlaySound("FireballHit", "sndHit");
					level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 360, 3, 8, self.Layer);
					self.destroy();
					break;
			}
		}

		public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
		{
			return false;
		}
	}
}
