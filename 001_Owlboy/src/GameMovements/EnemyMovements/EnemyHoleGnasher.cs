/*
 * Drives an enemy that hides in a hole and lunges 64 units out along its facing angle. It lunges
 * either to bite the hero when the hero enters a trigger rectangle or to eat flies gathered at a
 * linked GnasherFeedPoint. Update runs each frame and counts down several frame timers that
 * together schedule the lunge, the eating, the retract and the death. bulletDamage, HurtEnemy,
 * Kill and TrapInWeb mostly set those timers and offsets, and Update turns them into motion by
 * recomputing the position from the retracted origin plus currentOffset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemyHoleGnasher : BaseEnemyMovement
	{
		/// <summary>
		/// Frames until a new lunge may start, counted down by one per active frame; protected so
		/// the obstructed variant can set it to 1 on release.
		/// </summary>
		protected int attackCooldown;

		private TextureSpriteAnimator anims;

		/// <summary>
		/// Hit points lowered only by bullets; health is set alongside it, so kills by rolling or
		/// by the web leave hp above zero and Update keeps running its movement branch.
		/// </summary>
		private int hp;

		/// <summary>
		/// Frames left of the solid-colour hit flash; while above zero it also blocks the
		/// rolledOver and fruit reactions.
		/// </summary>
		private int flashDelay;

		/// <summary>
		/// Trigger area taken from the sprite's first defined rectangle; the hero entering it
		/// starts a biting lunge.
		/// </summary>
		private Rectangle checkRect;

		/// <summary>
		/// Frames until the gnasher pulls back in: at 15 frames left the chomp animation starts,
		/// and at zero targetOffset becomes 0.
		/// </summary>
		private int retractCooldown;

		/// <summary>
		/// Frames before the next fly may be eaten once fully extended.
		/// </summary>
		private int eatCooldown;

		/// <summary>
		/// Distance out of the hole along the facing, from 0 (hidden) to 64 (fully out); Update
		/// moves it toward targetOffset.
		/// </summary>
		private float currentOffset;

		private float targetOffset;

		private Vector2 pos;

		/// <summary>
		/// Hidden position, 64 units behind where the sprite was placed, so full extension lands
		/// back on the placed point.
		/// </summary>
		private Vector2 origPos;

		/// <summary>
		/// Retract speed; grows by 0.1 per frame up to 8 and resets to 0 once home.
		/// </summary>
		private float velocity;

		/// <summary>
		/// Frames after Kill or TrapInWeb before the explosion or, when webbed, the final retract.
		/// </summary>
		private int deathTimer;

		/// <summary>
		/// Set once flies are present; from then on each full extension tries to eat a fly near the
		/// feed point.
		/// </summary>
		private bool eatFly;

		/// <summary>
		/// Last nonzero fly count read from the feed point; drops to zero only when the gnasher
		/// eats the last fly.
		/// </summary>
		private int numberOfFlies;

		private GnasherFeedPoint flyFeedPoint;

		private string flyFeedPointName;

		private TextureSprite sprLight;

		private DestructibleLight light;

		/// <summary>
		/// Overlays deadSprite on the gnasher; shown on a fruit hit or a death, hidden when a
		/// biting lunge starts.
		/// </summary>
		private OverlaySpriteMovement overlayMove;

		private TextureSprite deadSprite;

		public EnemyHoleGnasher(Level level, TextureSprite self) : base(level, self)
		{
			// Harmless while hidden; only a hero-triggered lunge sets damage.
			enemyDamage = 0;
			heroCollisionSoundEffect = "strike2";
			hp = (health = 3);
			bulletCollision = BulletCollisionType.Destroy;
			checkRect = self.definedRectangles[0];
			currentOffset = 0f;
			targetOffset = 0f;
			pos = new Vector2(self.X, self.Y);
			// Steps 64 units opposite the facing so origPos is the spot inside the hole.
			Geometry.MoveInDirection(ref pos, 64f, self.angle + Utility.ToRadians(180f));
			origPos = pos;
			self.SetPosition(pos);
			self.AddTextures(level, "Enemies\\HoleGnasher\\", "eat_strip13");
			anims = new TextureSpriteAnimator(base._spriteHandler, 2);
			// Animation 0 is the five-frame chomp played before retracting, animation 1 the
			// thirteen-frame eat played when a fly is caught.
			anims.setAnimationDetails(0, 5, 0, 0, 0.12f, -1, "chomp");
			anims.setAnimationDetails(1, 13, 0, 0, 0.06f, -1, "eat");
			anims.active = false;
			self.AddAnimator(anims);
			// The solid-colour shader is switched on only while flashDelay is above zero; Kill and
			// TrapInWeb turn its colour from white to red.
			self.SpriteRenderer.shader = new FullColorShader(base._spriteHandler, "solidColor", Color.White);
			self.SpriteRenderer.shader.LoadEffect();
			int angleDeg = Utility.Round(Geometry.ToDegrees(self.angle));
			// Vertical facings get a tall 32x84 hit box and all others a wide 84x32 one, matching
			// the lunge axis.
			if (angleDeg == 90 || angleDeg == 270)
			{
				self.SetCollisionDefinition(-16, -42, 32, 84);
			}
			else
			{
				self.SetCollisionDefinition(-42, -16, 84, 32);
			}
			KnockOutHero = true;
			sprLight = TextureSprite.CreateSprite(level, "Enemies\\HoleGnasher\\eyeLight_8x8", 8, 8, self.X, self.Y, self.Layer, true);
			sprLight.setOriginMiddle();
			sprLight.Visible = false;
			// Small eye glow that Update keeps at radius 4 while the mouth is out and open, and
			// lets fade otherwise.
			light = new DestructibleLight(level, sprLight, level.darknessControl);
			light.SetPulseSpeed(0f, 0f);
			light.SetRadius(4f);
			sprLight.AddAnimator(light);
			sprLight.angle = self.angle + Utility.ToRadians(180f);
			deadSprite = TextureSprite.CreateSprite(level, "Enemies\\HoleGnasher\\defeat_64x54_strip2", 64, 54, self.X, self.Y, self.Layer, true);
			deadSprite.AddTextures(level, "Enemies\\HoleGnasher", "defeatWeb_64x54_strip2");
			deadSprite.CreateAnimations(level, 2);
			// Animation index 1 marks a webbed gnasher: HurtEnemy, Update and TrapInWeb test it to
			// tell webbing from a plain kill.
			deadSprite.DefineAnimation(2, -1, 0, 0.1f, -1);
			deadSprite.DefineAnimation(2, -1, 0, 0.1f, -1);
			deadSprite.SetOrigin(35, 28);
			overlayMove = new OverlaySpriteMovement(level, self, deadSprite);
			overlayMove.Hide();
			self.AddAnimator(overlayMove);
		}

		public EnemyHoleGnasher(Level level, TextureSprite self, string[] args)
			: this(level, self)
		{
			// An optional first argument names the feed point sprite, which LoadAdditionalContent
			// looks up later.
			if (args.Length != 0 && !Utility.IsNull(args[0]))
			{
				flyFeedPointName = args[0];
			}
		}

		public override void LoadAdditionalContent()
		{
			if (!Utility.IsNull(flyFeedPointName))
			{
				// Links the feed point whose fly list Update reads and whose flies Kill and
				// TrapInWeb send away.
				flyFeedPoint = level.storedSprites[flyFeedPointName].GetAnimator<GnasherFeedPoint>();
			}
			base.LoadAdditionalContent();
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (otherMovement != null && action != null)
			{
				// Twig attacks web the gnasher once; a later twig hit while webbed falls through
				// and returns false.
				if (action == "twigWeb" || action == "twigSwish")
				{
					if (deadSprite.Animator.CurrentAnimation != 1)
					{
						TrapInWeb();
						return true;
					}
				}
				else if (action == "rolledOver" && flashDelay <= 0)
				{
					Kill();
					return true;
				}
				else if (action.Contains("fruit") && flashDelay <= 0)
				{
					// Fruit bounces away at speed 4 and stuns the gnasher: the overlay shows and
					// 600-frame attack and 360-frame retract timers hold off new lunges, though
					// this branch still returns false.
					float bounceAngle = GeometryExtensions.PointDirection(self, otherMovement.self);
					PickUpItem pickUp = otherMovement as PickUpItem;
					pickUp.SetVelocity(4f, bounceAngle);
					int angleDeg = Utility.Round(Geometry.ToDegrees(self.angle));
					// The shake axis depends on whether the facing rounds to 0 or 180 degrees; the
					// same split recurs in bulletDamage, Kill and TrapInWeb.
					if (angleDeg == 0 || angleDeg == 180)
					{
						SetShakeAmount(0f, 3f);
					}
					else
					{
						SetShakeAmount(3f, 0f);
					}
					AudioManager.PlaySound("EnemyHoleGnasherHit", "sndHit");
					CreateHitSteamEffect(self.X, self.CenterY, bounceAngle, 180f, 2, 8);
					flashDelay = 7;
					anims.CurrentFrame = 0;
					anims.active = false;
					overlayMove.Show();
					attackCooldown = 600;
					retractCooldown = 360;
				}
			}
			return false;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			// After 60 frames (Kill) a plain death explodes; after 180 frames (TrapInWeb) a webbed
			// gnasher is told to retract, and reaching home destroys it.
			if (deathTimer > 0)
			{
				deathTimer--;
				if (deathTimer <= 0)
				{
					if (deadSprite.Animator.CurrentAnimation == 1)
					{
						targetOffset = 0f;
					}
					else
					{
						level.effects.CreateExplosionCentered(Utility.AsVector2(self.Center), level.spriteLayer, new Color(234, 220, 189), self, true);
					}
				}
			}
			if (flashDelay > 0)
			{
				flashDelay--;
				// The flash stays on while flashDelay is positive and turns off on the frame it
				// hits zero.
				self.SpriteRenderer.SetUseEffect(flashDelay > 0);
			}
			if (hp > 0)
			{
				if (flyFeedPoint != null)
				{
					List<ShrubberyFlyMovement> flyList = flyFeedPoint.flyList;
					if (flyList.Count > 0)
					{
						// The attack timer drops to 90 frames only on the first frame flies appear
						// after a count of zero.
						int previousFlyCount = numberOfFlies;
						numberOfFlies = flyList.Count;
						if (previousFlyCount == 0 && numberOfFlies > 0)
						{
							attackCooldown = 90;
						}
					}
				}
				if (numberOfFlies > 0)
				{
					// With flies counted, the gnasher ignores the hero and lunges whenever the
					// attack timer is done and it is not already heading fully out; these lunges
					// leave enemyDamage as it was.
					if (attackCooldown <= 0 && targetOffset < 64f)
					{
						if (numberOfFlies > 0)
						{
							eatFly = true;
						}
						else
						{
							retractCooldown = 90;
						}
						eatCooldown = 60;
						attackCooldown = 240;
						targetOffset = 64f;
					}
				}
				else if (checkRect.Intersects(level.hero.collisionRect) && attackCooldown <= 0 && targetOffset <= 0f)
				{
					eatCooldown = 60;
					attackCooldown = 240;
					targetOffset = 64f;
					retractCooldown = 90;
					enemyDamage = 20;
					overlayMove.Hide();
				}
				attackCooldown = Utility.StepTowards(attackCooldown, 1, 0);
				if (eatCooldown > 0)
				{
					eatCooldown--;
				}
				// Eating waits for full extension and the eat timer; per attempt only the first
				// fly within 8 units of the feed point is taken, and the loop breaks right after
				// removing it.
				if (eatFly && eatCooldown <= 0 && targetOffset >= 64f)
				{
					List<ShrubberyFlyMovement> flyList = flyFeedPoint.flyList;
					if (flyList.Count > 0)
					{
						foreach (ShrubberyFlyMovement item in flyList)
						{
							if (Geometry.PointDistance(flyFeedPoint.self.X, flyFeedPoint.self.Y, item.self.X, item.self.Y) < 8f)
							{
								anims.active = true;
								anims.setAnimation("eat");
								anims.CurrentFrame = 0;
								item.Kill();
								flyList.Remove(item);
								numberOfFlies = flyList.Count;
								// Last fly gone: retract in 60 frames; otherwise wait 120 frames
								// before the next bite.
								if (flyList.Count <= 0)
								{
									retractCooldown = 60;
									eatCooldown = 30;
									attackCooldown = 240;
									break;
								}
								eatCooldown = 120;
								break;
							}
						}
					}
				}
				if (retractCooldown > 0)
				{
					retractCooldown--;
					// Chomp starts 15 frames before the retract unless the eat animation is still
					// playing.
					if (retractCooldown <= 15 && !anims.active)
					{
						anims.active = true;
						anims.setAnimation(0);
						anims.CurrentFrame = 0;
					}
					if (retractCooldown <= 0)
					{
						targetOffset = 0f;
					}
				}
				if (currentOffset != targetOffset)
				{
					// Once dead the offset only moves when webbed, so a killed gnasher stays out
					// while a webbed one can retract.
					if (health > 0 || deadSprite.Animator.CurrentAnimation == 1)
					{
						if (currentOffset < targetOffset)
						{
							// Extends 8 per frame, so 0 to 64 takes 8 frames; dust, camera shake
							// and the dash sound fire once, on the 6th frame when the offset first
							// reaches 48.
							bool wasShallow = currentOffset < 48f;
							currentOffset += 8f;
							if (wasShallow && currentOffset >= 48f)
							{
								TextureSprite textureSprite = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprCenterDust01BrightFade_52x36_strip9", self.X, self.Y, 0.1f, level.spriteLayer);
								textureSprite.angle = self.angle + Utility.ToRadians(90f);
								textureSprite.setOriginMiddle();
								level.cam.SetShakeAmount(3f, 0.5f);
								AudioManager.PlaySound("EnemyHoleGnasherDash", "sndDashAttack");
							}
							if (currentOffset >= targetOffset)
							{
								currentOffset = targetOffset;
							}
						}
						if (currentOffset > targetOffset)
						{
							// Retract accelerates by 0.1 per frame up to 8, so pulling back from
							// 64 takes about 36 frames (0.1+0.2+…+3.6 = 66.6).
							if (velocity < 8f)
							{
								velocity += 0.1f;
							}
							currentOffset -= velocity;
							if (currentOffset <= targetOffset)
							{
								// On arrival the mouth closes, damage is cleared and speed reset;
								// a webbed gnasher is removed here.
								anims.active = false;
								anims.CurrentFrame = 0;
								currentOffset = targetOffset;
								velocity = 0f;
								enemyDamage = 0;
								if (deadSprite.Animator.CurrentAnimation == 1)
								{
									self.destroy();
								}
							}
						}
					}
				}
				// The eye glows at radius 4 while more than 16 out and on the first three frames;
				// otherwise it shrinks 0.5 per frame, from 4 to 0 in 8 frames.
				if (currentOffset > 16f && anims.CurrentFrame < 3)
				{
					light.SetRadius(4f);
				}
				else
				{
					float radius = light.GetRadius();
					if (radius > 0f)
					{
						radius -= 0.5f;
						light.SetRadius(radius);
					}
				}
			}
			else
			{
				// With hp used up by bullets no timers run and the gnasher is held fully out.
				currentOffset = 64f;
			}
			pos = origPos + Geometry.ToVector(currentOffset, parent.angle);
			self.SetPosition(pos);
			// The eye light sits 24 units along the facing and 2 units to one side, the side
			// following the sprite's flip, then adds the sprite's offset.
			sprLight.SetPosition(self.Pos + Geometry.ToVector(24f, self.angle));
			if (self.flipped == SpriteEffects.FlipHorizontally)
			{
				sprLight.SetPosition(sprLight.Pos + Geometry.ToVector(2f, self.angle - Utility.ToRadians(90f)));
			}
			else
			{
				sprLight.SetPosition(sprLight.Pos + Geometry.ToVector(2f, self.angle + Utility.ToRadians(90f)));
			}
			sprLight.SetPosition(sprLight.Pos + self.Offset);
			CheckGunnerCollision();
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (!active)
			{
				return;
			}
			// Each damaging bullet comes off hp; the last one calls Kill, others pop a hidden
			// gnasher out for 90 frames, shake and flash it.
			if (hp > 0 && damage > 0)
			{
				hp -= damage;
				if (hp <= 0)
				{
					Kill();
				}
				else
				{
					if (targetOffset <= 0f)
					{
						eatCooldown = 60;
						attackCooldown = 240;
						targetOffset = 64f;
						retractCooldown = 90;
					}
					int angleDeg = Utility.Round(Geometry.ToDegrees(self.angle));
					if (angleDeg == 0 || angleDeg == 180)
					{
						SetShakeAmount(0f, 3f);
					}
					else
					{
						SetShakeAmount(3f, 0f);
					}
					flashDelay = 7;
					AudioManager.PlaySound("EnemyHoleGnasherHit", "sndHit");
					CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180f, 3, 8);
				}
			}
			base.bulletDamage(bullet, parent, damage, isProjectile);
		}

		/// <summary>
		/// Ends the gnasher without a web: red flash, eye light removed, no damage or bullet hits,
		/// feed point flies sent off after 120 frames, body snapped fully out; a gnasher that was
		/// hidden also gets 1000-frame timers.
		/// </summary>
		private void Kill()
		{
			health = 0;
			flashDelay = 7;
			deathTimer = 60;
			sprLight.destroy();
			overlayMove.Show();
			int angleDeg = Utility.Round(Geometry.ToDegrees(self.angle));
			if (angleDeg == 0 || angleDeg == 180)
			{
				SetShakeAmount(0f, 6f);
			}
			else
			{
				SetShakeAmount(6f, 0f);
			}
			// Death sounds play only when the gnasher is on screen.
			if (self.IsInsideView(level))
			{
				AudioManager.PlaySound("EnemyHoleGnasherDeath", "sndEnemyDeath", 0f);
				AudioManager.PlaySound("EnemyHoleGnasherDeath2", "squawk3", 1f);
			}
			Vector2 vector = origPos + Geometry.ToVector(64f, self.angle);
			CreateWhiteCircleEffect((int)vector.X, (int)vector.Y, 1f);
			CreateHitSteamEffect((int)vector.X, (int)vector.Y, 0f, 180f, 5, 8);
			FullColorShader fullColorShader = self.SpriteRenderer.shader as FullColorShader;
			fullColorShader.SetColor(Color.Red);
			enemyDamage = 0;
			anims.CurrentFrame = 0;
			anims.active = false;
			bulletCollision = BulletCollisionType.Nothing;
			if (flyFeedPoint != null)
			{
				flyFeedPoint.MoveFlies();
			}
			currentOffset = 64f;
			if (targetOffset <= 0f)
			{
				targetOffset = 64f;
				retractCooldown = 1000;
				eatCooldown = 1000;
				attackCooldown = 1000;
			}
		}

		/// <summary>
		/// Like Kill, but freezes deadSprite on web frame 1, waits 180 frames and sets a 30-frame
		/// retract, so Update pulls the webbed gnasher back and destroys it once home; its sounds
		/// play even off screen.
		/// </summary>
		private void TrapInWeb()
		{
			health = 0;
			flashDelay = 7;
			deathTimer = 180;
			sprLight.destroy();
			overlayMove.Show();
			deadSprite.Animator.setAnimation(1);
			deadSprite.Animator.CurrentFrame = 1;
			deadSprite.Animator.active = false;
			int angleDeg = Utility.Round(Geometry.ToDegrees(self.angle));
			if (angleDeg == 0 || angleDeg == 180)
			{
				SetShakeAmount(0f, 6f);
			}
			else
			{
				SetShakeAmount(6f, 0f);
			}
			AudioManager.PlaySound("EnemyHoleGnasherDeath", "sndEnemyDeath");
			AudioManager.PlaySound("EnemyHoleGnasherDeath", "squawk3");
			Vector2 vector = origPos + Geometry.ToVector(64f, self.angle);
			CreateWhiteCircleEffect((int)vector.X, (int)vector.Y, 1f);
			CreateHitSteamEffect((int)vector.X, (int)vector.Y, 0f, 180f, 5, 8);
			FullColorShader fullColorShader = self.SpriteRenderer.shader as FullColorShader;
			fullColorShader.SetColor(Color.Red);
			enemyDamage = 0;
			anims.CurrentFrame = 0;
			anims.active = false;
			bulletCollision = BulletCollisionType.Nothing;
			if (flyFeedPoint != null)
			{
				flyFeedPoint.MoveFlies();
			}
			currentOffset = 64f;
			retractCooldown = 30;
			if (targetOffset <= 0f)
			{
				targetOffset = 64f;
				retractCooldown = 30;
				eatCooldown = 1000;
				attackCooldown = 1000;
			}
		}
	}
}
