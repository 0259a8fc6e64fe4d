/*
 * Supports the Torque enemy and the wind-corridor hazard. TorqueBase sets up the body, the
 * animations and a hidden hand overlay, and TorqueCluster makes a group of Torques share a
 * sighting. TorqueRock is a thrown projectile that spins, hits other enemies, gunners and walls,
 * and can be turned back at its thrower once by a hero spin or roll. WindCorridor holds an ordered
 * chain of rectangles and reports whether the hero is in the first one. Spores and streak
 * particles, spawned from shared pools by WindSporePlant and WindCorridorParticleManager, steer
 * through those rectangles in order. The corridor sprite must already be in level.npcList when the
 * spawners run LoadAdditionalContent.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class TorqueBase : BaseEnemyMovement
	{
		protected TextureSpriteAnimator anims;
		protected TextureSprite sprHandOverlay;

		public TorqueBase(Level level, TextureSprite self) : base(level, self)
		{
			self.SetCollisionDefinition(-25, -50, 50, 47);
			// Reserves ten animation slots, one for each DefineAnimation call below.
			self.CreateAnimations(level, 10);
			self.DefineAnimation(6, -1, 0, 0.15f, -1, "idle");
			self.DefineAnimation(6, -1, 0, 0.15f, -1, "move");
			self.DefineAnimation(3, -1, 1, 0.3f, -1, "readyThrow");
			self.DefineAnimation(6, 0, 0, 0.15f, -1, "throw");
			self.DefineAnimation(2, 0, 0, 0.15f, -1, "hurt");
			self.DefineAnimation(6, -1, 0, 0.15f, -1, "armorIdle");
			self.DefineAnimation(6, -1, 0, 0.15f, -1, "armorMove");
			self.DefineAnimation(3, 0, 0, 0.15f, -1, "armorReadyThrow");
			self.DefineAnimation(3, 0, 0, 0.15f, -1, "armorThrow");
			self.DefineAnimation(1, 0, 0, 0f, -1, "webbed");
			// Cached so derived Torque classes can switch animations without going through self.
			anims = self.Animator;
			health = 6;
			enemyDamage = 25;
			KnockOutHero = true;
			string spr = "Enemies\\Torque\\handOverlay_100x70_strip3";
			// The overlay is placed on the same layer and given the body's origin, so its frames
			// line up with the body when it is shown.
			sprHandOverlay = TextureSprite.CreateSprite(level,spr, 100, 70, self.Layer);
			sprHandOverlay.Visible = false;
			sprHandOverlay.origin = self.origin;
			flashEffect = new FullColorShader(_spriteHandler, Color.White);
		}
	}

	public class TorqueCluster : SpriteAnimator
	{
		/// <summary>
		/// Each argument is the id of an enemy in level.enemyList.
		/// </summary>
		private Arguments args;
		
		private List<Torque> torqueList;

		public TorqueCluster(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.args = args;
		}

		public override void LoadAdditionalContent()
		{
			// The list is filled here and not in the constructor, so every listed Torque has to be
			// loaded by the time this runs.
			torqueList = new List<Torque>();

			foreach (string enemyId in args)
			{
				Torque torque = level.enemyList[enemyId].MustGetAnimator<Torque>();
				torqueList.Add(torque);
			}

			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			// If any member spots the hero, Spot() is called on every member, the spotter
			// included. This repeats on each frame the sighting lasts.
			bool spotted = false;
			foreach (var torque in torqueList)
			{
				if (torque.IsSpotting())
				{
					spotted = true;
				}
			}

			if (spotted)
			{
				foreach (var torqeu in torqueList)
				{
					torqeu.Spot();
				}
			}

			base.Update(parent);
		}
	}

	public class TorqueRock : BaseEnemyMovement
	{
		public bool IsReflected {get; private set;}

		/// <summary>
		/// The thrower. The rock never hurts this sprite, and a reflected rock is aimed at it.
		/// </summary>
		private Torque torque;
		/// <summary>
		/// Position is kept as a float vector and written back to the sprite each frame, so speeds
		/// below one pixel still add up.
		/// </summary>
		private Vector2 pos;
		private float speed;
		private float angle;
		private bool isThrown;
		/// <summary>
		/// Picks the reflect sound. It climbs with each reflect and stops at 5, so the sounds go
		/// sndReflect01 to sndReflect05 and then repeat the last one.
		/// </summary>
		private int currentReflectSound;
		/// <summary>
		/// Frame countdown. Once it reaches zero, the rock is removed as soon as it is off screen.
		/// </summary>
		private int life;

		public TorqueRock(Level level, TextureSprite self, Torque torque) : base(level, self)
		{
			this.torque = torque;
			self.setOriginMiddle();

			IsReflected = false;
			knockBackAmount = 0;
			KnockOutHero = true;
			enemyDamage = 25;
			life = 120;
			health = 3;
			
			// A rock with no id gets a unique one before it is added to the enemy list.
			if (self.spriteID.IsNull())
			{
				self.spriteID = "TorqueRock" + GameInfo.UniqueSpriteId;
			}
			self.SetCollisionDefinition(-12, -12, 24, 24);
			self.AddToEnemyList(level);
			flashEffect = new FullColorShader(_spriteHandler, Color.White);
		}

		public override void Update(Sprite parent)
		{
			// An unthrown rock does not move or collide. It only runs the flash effect and the
			// base update.
			if (isThrown)
			{
				var velocity = Geometry.ToVector(speed, angle);
				pos += velocity;
				self.SetPosition(pos);

				if (velocity.X > 0)
				{
					// Spins 15 degrees per frame, clockwise or counter-clockwise depending on
					// whether it travels right or left.
					self.angle += Geometry.Rad(15);
				}
				else 
				{
					self.angle -= Geometry.Rad(15);
				}

				// Only sprites near the rock's collision box are tested. The rock breaks only when
				// the hit enemy reports that it was hurt.
				FastClearList<Sprite> closeEnemies = level.enemySearcher.GetCloseSprites(self.collisionRect);
				foreach (Sprite closeEnemy in closeEnemies)
				{
					if (closeEnemy != torque.self)
					{
						if (self.CollidesWith(closeEnemy))
						{
							var hurtable = closeEnemy.TryGetAnimator<IShootable>();
							if(hurtable.HasValue)
							{
								var shootable = hurtable.Value;
								bool wasHurt = shootable.HurtEnemy(15, "breakablerock", this);
								if (wasHurt)
								{
									Destroy();
								}
							}
						}
					}
				}

				// The Mechanic NPC is looked up by name and tested on its own, apart from
				// gunnerList.
				if (level.npcList.ContainsKey("Mechanic")) 
				{
					var closeSprite = level.npcList["Mechanic"];
					var gunner = closeSprite.MustGetAnimator<IGunner>();
					if(self.CollidesWith(closeSprite))
					{
						bool wasHitting = gunner.EnemyCollisionAction("torqueRock", self);
						if (wasHitting) {
							Destroy();
						}
					}
				}

				foreach(Sprite l_closeSprite in level.gunnerList) 
				{
					if (l_closeSprite.collisionRect.Intersects(self.collisionRect)) 
					{
						var gunner = l_closeSprite.TryGetAnimator<IGunner>();
						if(gunner.HasValue)
						{
							bool wasHitting = gunner.Value.EnemyCollisionAction("torqueRock", self);
							if (wasHitting) {
								Destroy();
							}
						}
					}
				}

				// Any solid tile under the collision box breaks the rock.
				bool hitWall = level.col.AreaHasTile(self.collisionRect, true);
				if (hitWall)
				{
					Destroy();
				}

				life--;
				if (life <= 0)
				{
					if (!self.IsInsideView(level))
					{
						// Expiry removes the sprite quietly, without the crack sound or explosion
						// that Destroy plays.
						self.destroy();
					}
				}
			}

			UpdateFlashEffect();
			base.Update(parent);
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement) 
		{
			if (isThrown)
			{
				// The first spin or roll on a thrown rock reflects it. The new angle runs from the
				// hero's centre to the thrower's centre, and returning true skips the base damage
				// handling. Once reflected, further spins fall through to the base.
				if (action == "heroSpin" || action == "heroRoll") 
				{
					if (!IsReflected) 
					{
						PerformReflect();
						level.heroMove.SetShake(3f, 3f);
						IsReflected = true;
						angle = Geometry.PointDirection(level.hero.CenterPos, torque.self.CenterPos);
						return true;
					}
				}
				else if (action == "twigWeb") 
				{
					// Each web hit costs one health, so a fresh rock with 3 breaks on the third
					// hit and flashes and shakes on the first two.
					health--;
					if (health <= 0)
					{
						Destroy();
					}
					else 
					{
						AudioManager.PlaySound("RockDamage", "sndHit");
						SetShakeAmount(3, 3, true);
						flashDelay = 7;
					}
				}
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}

		public override void CollisionWithPlayer(TextureSprite sprHero) 
		{
			// Touching the player breaks the rock before the base applies contact damage.
			Destroy();
			base.CollisionWithPlayer(sprHero);
		}

		public void Destroy()
		{
			AudioManager.PlaySound("TorqueRockDestroy", "sndCrack");
			// The explosion is only made when the sprite has a layer.
			self.Layer.DoIfNonNull(layer => level.effects.CreateSmallExplosion(self.Pos, layer));
			self.destroy();
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, 
			LightweightBullet newBullet = null) 
		{
			if (isThrown) 
			{
				var bulletType = bullet.bulletType;	
				// Geddy bullets wear the rock down one health at a time, the same way as twigWeb.
				// A shotgun blast breaks it outright. Neither has any effect before the throw.
				if (bulletType == BulletType.GeddyBullet) 
				{
					health--;
					if (health <= 0) 
					{
						Destroy();
					}
					else
					{
						AudioManager.PlaySound("RockDamage", "sndHit");
						SetShakeAmount(3, 3, true);
						flashDelay = 7;
					}
				}
				if (bulletType == BulletType.AlphonseShotgunBlast ) 
				{
					Destroy();
				}
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public void Throw(float throwSpeed, float throwAngle)
		{
			// The start position is read from the sprite at the moment of the throw. IsReflected
			// is cleared so a reused rock can be reflected again.
			isThrown = true;
			speed = throwSpeed;
			angle = throwAngle;
			pos = self.Pos;
			IsReflected = false;

			// Keeps the rock updating off screen, so the life countdown and the off-screen removal
			// can run.
			self.UpdateOffscreen = true; 
		}

		public void PerformReflect() 
		{
			flashDelay = 7;
			SetShakeAmount(3, 3, true);
			if (currentReflectSound < 5)
			{
				currentReflectSound++;
			}	
			AudioManager.PlaySoundPitched("TorqueRockReflect", "sndReflect0"+currentReflectSound);
			level.effects.CreateHitSteamEffect(self.X, self.Y, 0, 180, 3, 8, self.Layer);
			// Each reflect restarts the 120-frame life.
			life = 120;
		}
	}

	public class WindCorridor : SpriteAnimator
	{
		/// <summary>
		/// This is the same list object as the sprite's definedRectangles. Its order is the path
		/// that spores and particles follow.
		/// </summary>
		public List<Rectangle> WindRects {get; private set;}

		/// <summary>
		/// One turn-speed multiplier per rectangle. The default is 1.
		/// </summary>
		public List<float> TurnSpeedFactorList {get; private set;}

		public bool IsInside {get; private set;}
		
		public WindCorridor(Level level, TextureSprite self) : base(level, self)
		{
			WindRects = self.definedRectangles;
			self.UpdateOffscreen = true;

			TurnSpeedFactorList = new List<float>();
			for (int i = 0; i < WindRects.Count; i++)
			{
				TurnSpeedFactorList.Add(1);
			}
		}

		public WindCorridor(Level level, TextureSprite self, Arguments args) : this(level, self) 
		{
			foreach(string arg in args) 
			{
				// Each argument has the form "index:factor". For example, "2:0.5" halves the turn
				// speed while a particle heads for the third rectangle.
				var splitText = arg.Split(':');
				int index = splitText[0].AsInt();
				float speedFactory = splitText[1].AsFloat();
				TurnSpeedFactorList[index] = speedFactory;
			}
		}

		public override void Update(Sprite parent)
		{
			// Only the first rectangle counts toward IsInside.
			if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
			{
				IsInside = true;
			}
			else 
			{
				IsInside = false;
			}
		}
	}

	public class WindSpore : SporeBase
	{
		private int randomPosDelay;
		private int windIndex;
		private WindCorridor windCorridor;
		private Rectangle currentWindRect;

		public WindSpore(Level level, TextureSprite self) : base(level, self)
		{}

		public void SetWindCorridor(WindCorridor n_windCorridor, int n_windIndex)
		{
			windCorridor = n_windCorridor;
			windIndex = n_windIndex;
			currentWindRect = windCorridor.WindRects[windIndex];
			CalcTargetPos(currentWindRect);
			// The random point is replaced by the rectangle's centre, so the first target is
			// always the centre. Random points are only used after the delay runs out or the
			// rectangle changes.
			targetPos = currentWindRect.Center.AsVector2();
			randomPosDelay = 60 + Utility.Randomize(60);
		}

		public void CalcTargetPos(Rectangle windRect)
		{
			int randomX = windRect.Left + windRect.Width.Randomize();
			int randomY = windRect.Top + windRect.Height.Randomize();
			targetPos = new Vector2(randomX, randomY);
		}

		public override void Update(Sprite parent)
		{
			if (!isPunched && health > 0)
			{
				float move = .025f + Utility.Randomize(.025f);

				// Each axis steps its velocity toward +1 or -1 by a small random amount each
				// frame. The spore drifts toward the target and goes no faster than 1 per axis.
				if (pos.X < targetPos.X)
				{
					velocity.X = velocity.X.StepTowards(move, 1);
				}
				else 
				{
					velocity.X = velocity.X.StepTowards(move, -1);
				}

				if (pos.Y < targetPos.Y)
				{
					velocity.Y = velocity.Y.StepTowards(move, 1);
				}
				else 
				{
					velocity.Y = velocity.Y.StepTowards(move, -1);
				}

				// Touching the current rectangle moves the spore on to the next one. At the last
				// rectangle it stays and keeps wandering inside it.
				if (self.collisionRect.Intersects(currentWindRect) && windIndex < windCorridor.WindRects.Count - 1)
				{
					windIndex++;
					currentWindRect = windCorridor.WindRects[windIndex];
					CalcTargetPos(currentWindRect);
				}

				// After the first delay, the target is moved to a new random point in the current
				// rectangle every 30 to 60 frames.
				if (randomPosDelay > 0)
				{
					randomPosDelay--;
					if (randomPosDelay <= 0)
					{
						randomPosDelay = 30 + Utility.Randomize(30);
						CalcTargetPos(currentWindRect);
					}
				}

				if (self.collisionRect.Intersects(level.hero.collisionRect))
				{
					level.heroMove.HurtPlayer(5, true, true, true, 30, null, 30, 0, 0, 0, false, "sndHit");
					level.heroMove.SetPoison(10, 5);
					// Zero health sends the spore to the else branch on the next frame, and
					// animation 1 starts its fade.
					health = 0;
					speed = 0;
					self.Animator.setAnimation(1, false);
					self.Animator.active = true;
				}
			}
			else 
			{
				// A punched or dead spore drifts at speed and angle, slowing by 0.15 per frame. On
				// reaching zero it is marked dead and starts animation 1.
				if (speed > 0) 
				{
					speed -= .15f;
					if (speed <= 0) 
					{
						speed =0;
						health = 0;
						self.Animator.setAnimation(1, false);
						self.Animator.active = true;
					}
				}
				velocity = Geometry.ToVector(speed, angle);
			}

			pos += velocity;
			self.SetPosition(pos);
			
			if (self.Animator.CurrentAnimation == 1)
			{
				velocity = Vector2.Zero;
				// In animation 1 the spore stands still and loses 0.025 alpha per frame, about 40
				// frames from full. The end of the animation also destroys it, whichever comes
				// first.
				self.Alpha -= .025f;
				if (self.Alpha <= 0)
				{
					self.destroy();
				}
			}

			if (self.Animator.AnimationFinished)
			{
				self.destroy();
			}

			UpdateFlashEffect();
			base.Update(parent);
		}
		
		public override void Reset()
		{
			base.Reset();
			if (windCorridor != null)
			{
				// The target is rebuilt from the stored windIndex. SetWindCorridor, called after a
				// spore is placed, sets the start index again.
				currentWindRect = windCorridor.WindRects[windIndex];
				CalcTargetPos(currentWindRect);
				targetPos = currentWindRect.Center.AsVector2();
			}
			randomPosDelay = 60 + Utility.Randomize(60);
		}
	}

	public class WindSporePlant : Movements.SporePlantBase 
	{
		private int spawnTimer;
		private int startWindRect;
		private string windCorridorId;
		private WindCorridor windCorridor;
		private Pool<ReuseSprite> sporePool;

		public WindSporePlant(Level level, TextureSprite self, Arguments args) : base(level, self) 
		{
			self.CreateAnimations(level, 3);
			self.DefineAnimation(6, -1, 0, 0.15f, -1, "");
			self.DefineAnimation(1, -1, 0, 0.3f, -1, "");
			self.DefineAnimation(6, 0, 0, 0.15f, -1, "");	
			anims = self.Animator;
			
			// args[0] is the id of the WindCorridor sprite in npcList, and args[1] is the
			// rectangle where new spores start.
			windCorridorId = args[0];
			startWindRect = Parse.AsInt(args[1]);
			spawnTimer = 60 + Utility.Randomize(60);
			// A pool of 50 spore sprites, shared under the key "windSpores".
			sporePool = Pool.SharedSprites<WindSpore>
				("windSpores", level, 50, "levels\\dungeon2\\sprSpore_29x28", 29, 28);
		}
		
		public override void LoadAdditionalContent() 
		{
			windCorridor = level.npcList[windCorridorId].MustGetAnimator<WindCorridor>();
			base.LoadAdditionalContent();
		}
		
		public override void Update(Sprite parent)
		{
			if (hp > 0)
			{
				// With no defined rectangles the plant always counts as near. Otherwise the hero
				// must touch its first rectangle.
				bool near = true;
				if (self.definedRectangles != null)
				{
					near = self.definedRectangles[0].Intersects(level.hero.collisionRect);
				}

				// The timer keeps counting while the hero is away, so an overdue spore appears as
				// soon as the hero comes near.
				spawnTimer--;
				if (near && spawnTimer <= 0)
				{
					spawnTimer = 120 + Utility.Randomize(60);
					SpawnSpore();
				}
			}
			base.Update(parent);
		}

		protected override void SpawnSpore()
		{
			// The spawn point is 32 units out at the plant's angle plus 270 degrees. It is then
			// pushed up to 12 more units at an angle 240 to 300 degrees from the plant's angle,
			// and that same angle is the spore's launch direction.
			Vector2 sporePos = self.Pos + Geometry.ToVector(32, self.angle + Geometry.Rad(270));

			float randomDistance = 12.Randomize();
			float randomAngle = self.angle + Geometry.Rad(240 + 60.Randomize());
			sporePos += Geometry.ToVector(randomDistance, randomAngle);

			// When the pool is exhausted no spore appears, but the plant still shakes.
			Option<ReuseSprite> spore = sporePool.PlaceParticle(sporePos, self.Layer);
			if (spore.HasValue)
			{
				var windSpore = spore.Value.MustGetAnimator<WindSpore>();
				float speed = 1f + 1.5f.Randomize();
				windSpore.SetVelocity(randomAngle, speed);
				windSpore.SetWindCorridor(windCorridor, startWindRect);
			}
			shakeMove.SetShake(3,0);
		}
	}

	public class WindCorridorParticle : SpriteAnimator, IResettable
	{
		private Rad angle;
		private Rad targetAngle;
		private Rad turnSpeed;
		private float turnSpeedFactor = 1;
		private float speed;
		private Vector2 pos;
		private Vector2 targetPos;
		private Vector2 velocity;
		private Rectangle currentWindRect;
		private WindCorridor windCorridor;
		private bool fade;
		private int windIndex;
		private int randomPosDelay;
		private int fadeTimer;
		
		public WindCorridorParticle(Level level, TextureSprite self) : base (level,self)
		{
			fadeTimer = 15.Randomize();
			turnSpeed = new Rad(3);
		}

		public override void Update(Sprite parent)
		{
			// Turns toward targetAngle at most turnSpeed times the current rectangle's factor per
			// frame.
			angle = angle.StepTowards(turnSpeed * turnSpeedFactor, targetAngle);
			
			// The sprite's position point is tested, not its collision box as with spores.
			if (currentWindRect.Contains(self.X, self.Y) && windIndex < windCorridor.WindRects.Count - 1)
			{
				windIndex++;
				currentWindRect = windCorridor.WindRects[windIndex];
				CalcTargetPos(currentWindRect);
			}

			if (randomPosDelay > 0)
			{
				randomPosDelay--;
				if (randomPosDelay <= 0)
				{
					randomPosDelay = 15 + 15.Randomize();
					CalcTargetPos(currentWindRect);
				}
			}

			// The particle fades in at 0.025 per frame until alpha passes 1. After fadeTimer
			// frames it fades out at 0.01 per frame, about 100 frames, and is then destroyed with
			// off-screen updating turned off.
			if (fade)
			{
				fadeTimer--;
				if (fadeTimer <= 0)
				{
					self.Alpha -= .01f;
					if (self.Alpha <= 0)
					{
						self.UpdateOffscreen = false;
						self.destroy();
					}
				}
			}
			else 
			{
				self.Alpha += .025f;
				if (self.Alpha > 1)
				{
					fade = true;
				}
			}

			velocity = Geometry.ToVector(speed, angle);
			pos += velocity;
			self.SetPosition(pos);
			self.angle = (float)angle;
			base.Update(parent);
		}
		
		public void Reset()
		{
			self.UpdateOffscreen = true;
			pos = self.Pos;
			self.Alpha = 0;
			fadeTimer = 30 + 30.Randomize();

			// One random value sets size, speed and turn rate together. For example, 1.6 gives
			// speed 4.6, a turn of 0.018, and width 5 + 1 * 3 = 8, because the cast to int comes
			// before the multiply.
			float random = 2.Randomize();
			speed = 3 + random;
			turnSpeed = new Rad(.01f + random / 200);
			self.SetDestinationRectWidth(5 + (int)random * 3);
			randomPosDelay = 15 + 15.Randomize();
			fade = false;
		}

		public void SetStartSpeed(float startSpeed)
		{
			// This replaces the speed chosen in Reset, so the manager's configured speed wins.
			float random = 2.Randomize();
			speed = startSpeed + random;
		}

		public void SetWindCorridor(WindCorridor manager, int startIndex)
		{
			windCorridor = manager;
			windIndex = startIndex;
			currentWindRect = windCorridor.WindRects[windIndex];
			CalcTargetPos(currentWindRect);

			// The starting heading points straight at the first target, so the particle starts out
			// without turning.
			angle = Geometry.PointDirection(self.Pos, targetPos).AsRad();
			targetAngle = angle;
		}

		public void CalcTargetPos(Rectangle windRect)
		{
			int randomX = windRect.Left + windRect.Width.Randomize();
			int randomY = windRect.Top + windRect.Height.Randomize();
			// The factor is read for the current windIndex, so callers update windIndex before
			// calling this.
			turnSpeedFactor = windCorridor.TurnSpeedFactorList[windIndex];
			targetPos = new Vector2(randomX, randomY);
			targetAngle = Geometry.PointDirection(self.Pos, targetPos).AsRad();
		}
	}

	public class WindCorridorParticleManager : SpriteAnimator
	{
		private string windCorridorId;
		private WindCorridor windCorridor;
		private Pool<ReuseSprite> windPool;
		private int startWindIndex;
		private float particleSpeed = 3;

		public WindCorridorParticleManager(Level level, TextureSprite self, Arguments args) : base(level, self) 
		{
			// A pool of 100 reusable one-pixel white sprites. Reset stretches each one's width
			// into a streak.
			windPool = Pool.SharedSprites<WindCorridorParticle>("corridorWind", level, 100, "white", 1, 1);
			windCorridorId = args[0];
			startWindIndex = args[1].AsInt();
			// The optional third argument sets particle speed. It defaults to 3.
			if (args.Count > 2)
			{
				particleSpeed = args[2].AsFloat();
			}
		}
		
		public override void LoadAdditionalContent() 
		{
			windCorridor = level.npcList[windCorridorId].MustGetAnimator<WindCorridor>();
			base.LoadAdditionalContent();
		}
		
		public override void Update(Sprite parent)
		{
			// Every eighth tick, while the manager is active and the hero is in the corridor's
			// first rectangle, a particle is placed at a random point in the manager's own first
			// rectangle.
			if (active && level.ticks % 8 == 0 && windCorridor.IsInside)
			{
				Point pos = self.definedRectangles[0].RandomPosition();
				Option<ReuseSprite> wind = windPool.PlaceParticle(pos, self.Layer);
				if (wind.HasValue)
				{
					var windAnim = wind.Value.MustGetAnimator<WindCorridorParticle>();
					windAnim.SetWindCorridor(windCorridor, startWindIndex);
					windAnim.SetStartSpeed(particleSpeed);
				}
			}
			base.Update(parent);
		}
	}
}
