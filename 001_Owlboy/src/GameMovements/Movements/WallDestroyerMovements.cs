/*
 * Gives behaviour to level objects. Breakable walls blow up when hit by explosive bullets or by
 * certain named hurt actions; they then hide their backdrop tiles, clear their area from the
 * collision map and throw pooled debris that spins, falls and fades. The file also covers
 * throwable weights, torches and a bonfire that follow the nightTime flag of the level's
 * "DayNightCycleManager" npc, a character that plays timed idle and talk animations, and dropped
 * seeds that are picked up on contact. Each class is an animator attached to a sprite.
 * Constructors set up the sprite, LoadAdditionalContent creates companion sprites and looks up
 * shared level objects, and Update runs each frame. Classes whose Update reads fields that are
 * only set in LoadAdditionalContent need that method to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// Debris particle drawn from a pool: Reset sets the state that Update then uses. Update
	/// applies drag and gravity, spins the piece, waits fadeDelay frames, then fades it and
	/// destroys it once alpha reaches zero.
	/// </summary>
	public class WallDestroyDebris : SpriteAnimator, IResettable
	{
		int fadeDelay;
		float fadePerStep;
		float rotateSpeed;

		Vector2 pos;
		Vector2 velocity;

		public WallDestroyDebris(Level level, TextureSprite self)
			: base(level, self)
		{
			// With a centred origin, the per-frame angle change spins the piece around its middle.
			self.setOriginMiddle();
		}

		public override void Update(Sprite parent)
		{
			// With Reset's values, the piece stays opaque for 60 frames and then loses 0.01 alpha
			// per frame, so it lasts roughly 160 frames in all.
			if(fadeDelay > 0)
			{
				fadeDelay--;
			}
			else
			{
				self.Alpha -= fadePerStep;
				if(self.Alpha <= 0f)
				{
					// Reset turned UpdateOffscreen on; it is switched back off as the piece is
					// destroyed.
					self.UpdateOffscreen = false;
					self.destroy();
				}
			}
			// Horizontal speed steps 0.1 per frame toward 0. Vertical speed steps 0.2 toward 12,
			// so an upward kick of -2 to -4 turns into a fall after 10 to 20 frames.
			velocity.X = GamedevUtility.Utility.StepTowards(velocity.X, 0.1f, 0f);
			velocity.Y = GamedevUtility.Utility.StepTowards(velocity.Y, 0.2f, 12f);
			pos += velocity;
			self.SetPosition(pos);
			self.angle += rotateSpeed;
			base.Update(parent);
		}

		public void SetMove(Vector2 vector)
		{
			velocity = vector;
		}

		/// <summary>
		/// Starts from wherever the sprite currently sits. If Randomize(12f) returns 3, X velocity
		/// is 6 - 3 = 3.
		/// </summary>
		public void Reset()
		{
			pos = self.Pos;
			self.Alpha = 1f;
			fadeDelay = 60;
			fadePerStep = 0.01f;
			velocity.X = 6f - Utility.Randomize(12f);
			velocity.Y = -(2f + Utility.Randomize(2f));
			rotateSpeed = Geometry.Rad(3f - Utility.Randomize(6f));
			// Frame count is strip width divided by frame width. A 44-pixel strip of 11-pixel
			// frames gives 4 frames, and the chosen index times the width becomes the source X.
			int index = Utility.Randomize(self.TexRenderer._texture[0].Width / self.Width);
			self.SetSourceRectX(index * self.Width);
			self.UpdateOffscreen = true;
		}
	}

    /// <summary>
    /// Breakable wall handled as a permanently dying enemy. Once exploded it starts a level event,
    /// hides backdrop tiles and opens its collision area.
    /// </summary>
    public class WallDestroyerBase : BaseEnemyMovement
    {
        protected Rectangle explodeRect;
        protected string eventName;
        protected string layer;
        protected string[] backdrops;
        protected bool exploded;
        protected Pool<ReuseSprite> debris;
        protected bool preloadedDebris;

        public WallDestroyerBase(Level level, TextureSprite self) : base(level, self)
        {
            Init();
        }

        /// <summary>
        /// args[0] is the event name, args[1] the layer name, and every later entry is a backdrop
        /// name. The event is registered here so that StartEvent can fire it in Explode.
        /// </summary>
        public WallDestroyerBase(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            bulletCollision = BulletCollisionType.DestroyWithEffect;
            eventName = args[0];
            layer = args[1];
            backdrops = args.Skip(2).ToArray();

            LevelCreator.AddEvent(level, eventName);
            Init();
        }

        /// <summary>
        /// The explosion area is the first defined rectangle. The hit box is that rectangle grown
        /// by 10 on each side, given as an offset from the sprite position. For a 32x64 rectangle
        /// at the sprite's own position, the result is offset (-10,-10) with size 52x84.
        /// </summary>
        protected void Init()
        {
            PermanentDeath = true;
            InvulnerableToPunch = true;
            knockBackAmount = 0f;
            explodeRect = self.definedRectangles[0];
            Rectangle hitRect = explodeRect;
            hitRect.Inflate(10, 10);
            self.SetCollisionDefinition(hitRect.X - self.X, hitRect.Y - self.Y,
                                        hitRect.Width, hitRect.Height);

            // The sprite stays visible but fully transparent, so nothing of it is drawn, while it
            // still takes part in hits.
            self.Visible = true;
            self.Alpha = 0f;
        }

        [Obsolete]
        public void SetParticleType(string type)
        {
            
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage,
                                          bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            // Only bullets carrying explosiveDamage break the wall. The exploded flag keeps later
            // hits from running Explode again.
            if(bullet.explosiveDamage > 0 && !exploded)
            {
                Explode(bullet.self.Center);
            }
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Each of the three named actions explodes the wall at the other mover's centre. Only
            // "missle" returns false. Any other action leaves the wall untouched.
            switch(action)
            {
            case "TurretPellet":
                Explode(otherMovement.self.Center);
                return true;

            case "explode":
                Explode(otherMovement.self.Center);
                return true;

            case "missle":
                Explode(otherMovement.self.Center);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same cleanup as Explode, but without the event, explosions or debris.
        /// </summary>
        protected override void OnPermanentDeath()
        {
            exploded = true;
            self.destroy();
            RemoveBackdrops();
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
            base.OnPermanentDeath();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        /// <summary>
        /// Order of steps: flag, destroy, fire the event, hide backdrops, then remove the collision
        /// rectangle from the level map so the passage opens. After that come ten small explosions
        /// at random points in the wall's rectangle and ten debris calls. The hit point goes to
        /// CreateDebris, which subclasses may override.
        /// </summary>
        protected void Explode(Point bulletCentre)
        {
            exploded = true;
            self.destroy();

            StartEvent(eventName);

            RemoveBackdrops();

            level.col.RemoveCollisionArea(self.definedRectangles[0]);

            for (int i = 0; i < 10; i++)
            {
                level.effects.CreateSmallExplosion(Utility.RandomPos(self.DestinationRect), level.spriteLayer);
            }
            for (int i = 0; i < 10; i++)
            {
                CreateDebris(bulletCentre);
            }
        }

        public virtual void RemoveBackdrops()
        {
            // Keys are the layer and backdrop name joined by "-", so layer "fg" with backdrop "12"
            // gives "fg-12". storedBackdrops maps each key to a tile index in that layer. Names
            // with no stored key are skipped.
            for (int i = 0; i < backdrops.Length; i++)
            {
                string key = layer + "-" + backdrops[i];
                if (level.storedBackdrops.ContainsKey(key))
                {
                    int index = level.storedBackdrops[key];
                    level.layerDictionary[layer].tiles[index].visible = false;
                }
            }
        }

        /// <summary>
        /// Does nothing until a subclass assigns a pool. Each call places one particle within
        /// explodeRect on the sprite layer, whatever centre is passed.
        /// </summary>
        protected virtual void CreateDebris(Point centre)
        {
            if(debris != null)
            {
                Rectangle rect = explodeRect;
                debris.PlaceParticle(rect, level.spriteLayer);
            }
        }
    }

    public class WallDestroyerWood : WallDestroyerBase
    {
        public WallDestroyerWood(Level level, TextureSprite self, string[] args) : base(level, self, args)
        {
            // Explode draws ten WallDestroyDebris pieces with 11x14 wood frames from this shared
            // "woodDebris" pool of 40.
            debris = Pool.SharedSprites<WallDestroyDebris>("woodDebris", level, 40,
                                   @"destructables\debris\wood_11x14", 11, 14);
        }
    }

    public class WallDestroyerBrownRock : WallDestroyerBase
    {
        public WallDestroyerBrownRock(Level level, TextureSprite self, string[] args) : base(level, self, args)
        {
            // Same as the wood wall, but with 13x10 rock frames from the "brownRocks" pool.
            debris = Pool.SharedSprites<WallDestroyDebris>("brownRocks", level, 40,
                                   @"levels\dungeon2\sprStalagmiteParticle_13x10_strip4", 13, 10);
        }
    }

	/// <summary>
	/// Small throwable pickup with heavy landing effects that deals 10 damage to enemies.
	/// </summary>
	public class WeightMovement : PickUpItem
	{
		public WeightMovement(Level level, TextureSprite self, Gravity grav)
			: base(level, self, grav, 0, 0, 4, false, 0)
		{
			level.AddToPickupList(self);
			IsThrowable = true;
			SpeedMax = 7f;
			collisionEffect = CollisionEffectType.Heavy;
			collisionSound = "sndBoulderLand";
			EnemyDamage = 10;
			IgnoreEnemyBounce = true;
			ResizeCollisions = true;
		}
	}

	/// <summary>
	/// Large throwable weight whose animation follows its carry and throw state.
	/// </summary>
	public class WeightBigMovement : PickUpItem
	{
		public WeightBigMovement(Level level, TextureSprite self, Gravity grav)
			: base(level, self, grav, 1, -30, 12, false, 0)
		{
			self.setOriginMiddle();
			self.SetOriginY(8);
			// The three DefineAnimation calls fix indices 0 idle (1 frame), 1 carry (9 frames) and
			// 2 throw (1 frame). Update compares against index 1 and sets index 0, so this order
			// must stay.
			self.AddTextures(level, @"Pickups\Weight\", new string[]
			{
				"lift_strip9",
				"throw"
			});
			self.CreateAnimations(level, 3, true);
			self.DefineAnimation(1, "idle");
			self.DefineAnimation(9, "carry");
			self.DefineAnimation(1, "throw");
			// The 24x46 box starts 12 left of the origin, centring it horizontally. Detectors are
			// recalculated after the box changes.
			self.SetCollisionDefinition(-12, 0, 24, 46);
			grav.RecalculateDetectors(self, 0);
			level.AddToPickupList(self);
			IsThrowable = true;
			IsHeavy = true;
			SpeedMax = 7f;
			collisionEffect = CollisionEffectType.Heavy;
			collisionSound = "sndBoulderLand";
			EnemyDamage = 10;
			IgnoreEnemyBounce = true;
			ResizeCollisions = true;
			CanHitMultipleEnemies = true;
		}

		public override void Update(Sprite parent)
		{
			if(isPickedUp)
			{
				// While held level, the carry loop starts only if it is not already running, so it
				// is not restarted every frame. While tilted, the idle frame is shown instead.
				if(self.angle == 0f)
				{
					if(self.Animator.CurrentAnimation != 1)
					{
						self.Animator.setAnimation("carry");
					}
				}
				else
				{
					self.Animator.setAnimation(0);
				}
				if(Input.mouseControl)
				{
					// Mouse players see one throw hint. Pad players also see aim and drop hints.
					level.guiUpdater.SetTooltipRight("throw", "mouseRight", "");
				}
				else
				{
					level.guiUpdater.SetTooltipRightTop("aim", "Rthumbstick", "");
					level.guiUpdater.SetTooltipRight("throw", "RT", "");
					level.guiUpdater.SetTooltipLeft("drop", "LT", "");
				}
			}
			else if(!EnemyThrown && !PlayerThrown)
			{
				self.Animator.setAnimation("idle");
			}
			else
			{
				// Once thrown by the player or an enemy, the single throw frame is shown and any
				// tilt from carrying is cleared.
				self.Animator.setAnimation("throw");
				self.angle = 0f;
			}
			base.Update(parent);
		}

		protected override void CollisionEffect(int direction)
		{
			// The dust positions give the direction codes: 0 hits the right side, 1 the top, 2 the
			// left side, 3 the bottom. A landing (3) shakes the camera harder (3 for 0.5 against 1
			// for 0.25) and plays louder (0 against -3).
			switch(direction)
			{
			case 0:
				CreateLandingDust(self.collisionRect.Right, self.CenterY, Utility.ToRadians(270f));
				level.cam.SetShakeAmount(1f, 0.25f);
				AudioManager.PlaySound("WeightBigCollided", collisionSound, -3f);
				break;
			case 1:
				CreateLandingDust(self.CenterX, self.collisionRect.Top, Utility.ToRadians(180f));
				level.cam.SetShakeAmount(1f, 0.25f);
				AudioManager.PlaySound("WeightBigCollided", collisionSound, -3f);
				break;
			case 2:
				CreateLandingDust(self.collisionRect.Left, self.CenterY, Utility.ToRadians(90f));
				level.cam.SetShakeAmount(1f, 0.25f);
				AudioManager.PlaySound("WeightBigCollided", collisionSound, -3f);
				break;
			case 3:
				CreateLandingDust(self.CenterX, self.collisionRect.Bottom, 0f);
				level.cam.SetShakeAmount(3f, 0.5f);
				AudioManager.PlaySound("WeightBigCollided", collisionSound, 0f);
				break;
			}
			base.CollisionEffect(direction);
		}
	}

	/// <summary>
	/// Torch with its own four-slot animator, shared with a flame sprite so the two stay on the
	/// same frame, plus a light ring that fades in at night and pulses.
	/// </summary>
	public class WoodenTorchMovement : SpriteAnimator
	{
		TextureSpriteAnimator anims;
		DayNightCycleManager dayManager;
		TextureSprite sprLight;
		TextureSprite sprFlame;
		float lightScale = 1f;
		float lightScalePerStep = 0.02f;

		public WoodenTorchMovement(Level level, TextureSprite self) : base(level, self)
		{
			self.SetNewTexture("Misc\\TorchWooden\\", 33, 79, new string[]{"spr_torchWooden_33x79",
																			   "sprTorchWoodenLightUp_strip8",
																			   "sprTorchLitLoop_strip10",
																			   "sprTorchExtinguish_strip3"});
			self.LoadTexture();

			anims = new TextureSpriteAnimator(_spriteHandler, 4);
			anims.active = true;
			// Slots are 0 unlit, 1 lighting (8 frames), 2 lit loop (10 frames), 3 extinguish (3
			// frames). Update only ever starts 1 and 3, so reaching 2 and returning to 0 rely on
			// the chaining values in these details.
			anims.setAnimationDetails(0, 1, 0, 0, 0, -1);
			anims.setAnimationDetails(1, 8, 0, 0, 0.1f, 2);
			anims.setAnimationDetails(2, 10, -1, 0, 0.1f, -1);
			anims.setAnimationDetails(3, 3, 0, 0, 0.1f, 0);
			self.AddAnimator(anims);
		}

		/// <summary>
		/// Needs the level to hold a "DayNightCycleManager" npc and the "torchFlameLayer" and
		/// "lightsLayer" layers. The ring sits 50 above the torch, and the three sprites get
		/// consecutive zOrders.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			sprFlame = new TextureSprite(_spriteHandler);
			sprFlame.SetNewTexture("Misc\\TorchWooden\\", 33, 79, new string[]{"sprTorchFlameUnlit", "sprTorchFlameLightUp_strip8",
																				   "sprTorchFlameLoop_strip10",
																				   "sprTorchFlameExtinguish_strip3"});
			sprFlame.LoadTexture();
			sprFlame.AddAnimator(anims);
			sprFlame.setOriginBottom();
			sprFlame.X = self.X;
			sprFlame.Y = self.Y;
			sprFlame.AddToLayer(level.layerDictionary["torchFlameLayer"]);

			Sprite manager = level.npcList["DayNightCycleManager"];
			dayManager = manager.GetAnimator<DayNightCycleManager>();
			sprLight = new TextureSprite(_spriteHandler, 49, 48, new string[]{"Misc\\TorchWooden\\sprTorchRing_49x48"});
			sprLight.LoadTexture();
			sprLight.Alpha = 0f;
			sprLight.setOriginMiddle();
			sprLight.X = self.X;
			sprLight.Y = self.Y - 50;
			SpriteList lightLayer = level.layerDictionary["lightsLayer"];
			lightLayer.Add(sprLight);

			self.zOrder = -1000;
			sprFlame.zOrder = -999;
			sprLight.zOrder = -998;
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if(active)
			{
				// The ring fades in at 0.005 per frame (200 frames) and out at 0.05 per frame (20
				// frames), clamped at zero.
				if(dayManager.nightTime)
				{
					if(anims.CurrentAnimation == 0)
					{
						anims.setAnimation(1, false, 0);
						if (self.IsInsideView(level))
						{
							AudioManager.PlaySound("WoodenTorchLightUp", "Flame");
						}
					}
					if(sprLight.Alpha < 1f)
					{
						sprLight.Alpha += 0.005f;
					}
				}
				else
				{
					if(anims.CurrentAnimation == 2)
					{
						anims.setAnimation(3);
					}
					if(sprLight.Alpha > 0f)
					{
						sprLight.Alpha -= 0.05f;
						if(sprLight.Alpha <= 0f)
						{
							sprLight.Alpha = 0f;
						}
					}
				}
				// The step is nudged by 0.001 each frame back toward scale 1, which makes a
				// spring-like pulse. Starting at 1 with step 0.02, the scale peaks near 1.23 and
				// then swings back below 1.
				if(lightScale > 1f)
				{
					lightScalePerStep -= 0.001f;
				}
				else
				{
					lightScalePerStep += 0.001f;
				}
				lightScale += lightScalePerStep;
				sprLight.SetScale(lightScale);
			}
			base.Update(parent);
		}
	}

	/// <summary>
	/// Torch whose flame is a separate TorchFlame sprite. lit records which transition was last
	/// sent, and a loop sound gets louder as the hero comes near.
	/// </summary>
	public class TorchBase : SpriteAnimator
	{
		protected DayNightCycleManager dayManager;
		protected TorchFlame torchFlame;
		protected bool lit;
		string flameLayer;
		Owlboy.ScreenManagement.Sound cue; 

		public TorchBase(Level level, TextureSprite self) : base(level, self)
		{
			flameLayer = "torchFlameLayer";
		}

		public TorchBase(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// args[0] names the flame layer; the other constructor uses "torchFlameLayer".
			flameLayer = args[0];
		}

		public override void LoadAdditionalContent()
		{
			CreateFlame(self.X + 14, self.Y + 20);
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if(active)
			{
				if (dayManager.nightTime)
				{
					// The first night frame only lights the flame. Later night frames adjust the
					// loop volume.
					if (!lit)
					{
						lit = true;
						torchFlame.LightUp();
					}
					else
					{
						var rect = self.RealDestRect;
						var dist = Geometry.PointDistance(rect.Center.AsVector2(), level.hero.CenterPos);
						// Within 150 units, volume rises linearly from -96 to 0 with closeness: at
						// 75 units the percent is 0.5 and the volume is -48. An already playing
						// "torch" cue is reused rather than started again. Beyond 150 the cue
						// keeps its last volume.
						if (dist <= 150)
						{
							var percent = 1 - (dist / 150);
							var volume = Tween.ByFunction(-96, 0, percent, Tween.LinearTween);

							if(AudioManager.isSoundPlaying("torch"))
							{
								cue = AudioManager.getPlayingCue("torch");
							}
							else
							{
								cue = AudioManager.PlaySound("TorchLoop", "torch");
							}
							cue.SetVariable("Volume", volume);
						}
						    
					}
				}
				else if (lit)
				{
					// The cue stopped is the one this torch last fetched or started.
					lit = false;
					torchFlame.Extinguish();
					if (cue != null && cue.IsPlaying) { cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored); }
				}
			}
			base.Update(parent);
		}
		/// <summary>
		/// Also resolves dayManager, so Update depends on this having run. If it is already night,
		/// the flame starts straight in loop 2 while lit is still false. The next Update then calls
		/// LightUp, which does nothing outside animation 0, so no lighting sequence replays.
		/// </summary>
		protected virtual void CreateFlame(int x, int y)
		{
			SpriteList layer = level.layerDictionary[flameLayer];
			TextureSprite spr = TextureSprite.CreateSprite(level, @"Misc\TorchWooden\torchFlame_28x32", 28, 32, x, y, layer);
			torchFlame = new TorchFlame(level, spr);
			spr.AddAnimator(torchFlame);
			Sprite manager = level.npcList["DayNightCycleManager"];
			dayManager = manager.MustGetAnimator<DayNightCycleManager>();
			if (dayManager.nightTime)
			{
				torchFlame.self.Animator.setAnimation(2);
			}
		}
	}

	/// <summary>
	/// Bonfire with a looping 4-frame animation. An embers sprite copies its frame each Update, and
	/// TurnToNight and TurnToDay show or hide every BonfireAsset in the level.
	/// </summary>
	public class Bonfire : SpriteAnimator
	{
		TextureSprite sprEmbers;

		List<BonfireAsset> bonfireAssets;

		public Bonfire(Level level, TextureSprite self)
			: base(level, self)
		{
			self.CreateAnimations(level, 1);
			self.DefineAnimation(4, -1, 0, 0.12f, -1, "");
		}

		public override void LoadAdditionalContent()
		{
			SpriteList layer = level.layerDictionary["torchFlameLayer"];
			sprEmbers = TextureSprite.CreateSprite(level, @"Misc\bonfireEmbers_69x15_strip4", 69, 15, self.X, self.Y, layer);
			sprEmbers.SetOrigin(self.origin);
			// Assets register themselves through AddToInteractors in their constructors, which is
			// how this lookup finds them.
			bonfireAssets = level.GetInteractiveAnimators<BonfireAsset>();
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			sprEmbers.SetSourceRectX(self.TexRenderer.SourceRect.X);
		}

		public void TurnToNight()
		{
			foreach (BonfireAsset asset in bonfireAssets)
			{
				asset.self.Visible = true;
			}
		}

		public void TurnToDay()
		{
			foreach (BonfireAsset asset in bonfireAssets)
			{
				asset.self.Visible = false;
			}
		}
	}

	/// <summary>
	/// Extra bonfire graphic, hidden until a Bonfire shows it at night.
	/// </summary>
	public class BonfireAsset : SpriteAnimator
	{
		public BonfireAsset(Level level, TextureSprite self)
			: base(level, self)
		{
			self.Visible = false;
			level.AddToInteractors(this);
		}

		public BonfireAsset(Level level, TextureSprite self, Arguments args)
			: this(level, self)
		{
			// With a flag name in args[0], the asset stays transparent even when made visible,
			// unless that level flag equals 1.
			self.Alpha = 0f;
			if (level.Flags[args[0]] == 1)
			{
				self.Alpha = 1f;
			}
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}
	}

	public class TorchHanging : TorchBase
	{
		public TorchHanging(Level level, TextureSprite self) : base (level, self)
		{
		}
	}

	/// <summary>
	/// Flame with idle, light, loop and extinguish animations and its own light ring 8 below it on
	/// the lights layer.
	/// </summary>
	public class TorchFlame : SpriteAnimator
	{
		TextureSprite sprLight;
		float lightScale = 1f;
		float lightScalePerStep = 0.02f;

		public TorchFlame(Level level, TextureSprite self)
			: base(level, self)
		{
			self.CreateAnimations(level, 4);
			self.DefineAnimation(1, "idle", -1, 0, 0.12f, -1);
			self.DefineAnimation(8, "light", 0, 0, 0.12f, 2);
			// The random extra on the loop speed gives each flame a slightly different rate, so
			// flames do not flicker in step.
			self.DefineAnimation(10, "lightLoop", -1, 0, 0.1f + Utility.Randomize(0.02f), -1);
			self.DefineAnimation(3, "extinguish", 0, 0, 0.12f, 0);
			self.setOriginMiddle();

			SpriteList lightLayer = level.layerDictionary["lightsLayer"];
			sprLight = TextureSprite.CreateSprite(level, @"Misc\TorchWooden\sprTorchRing_49x48", 49, 48, self.X, self.Y + 8, lightLayer);
			sprLight.setOriginMiddle();
			sprLight.Alpha = 0f;
		}

		public void LightUp()
		{
            // Acts only from idle, so calls while lighting or already lit do not restart the
            // sequence. The sound plays only when the flame is in view.
            if (self.Animator.CurrentAnimation == 0)
            {
	            if (self.IsInsideView(level))
	            {
		            AudioManager.PlaySound("TorchFlameLightUp", "Flame");
	            }
	            self.Animator.setAnimation("light", false, 0);
            }
		}

		public void Extinguish()
		{
			self.Animator.setAnimation("extinguish", false, 0);
		}

		public override void Update(Sprite parent)
		{
			if(active)
			{
				// The ring grows toward full alpha at 0.005 per frame only during the lit loop.
				// Otherwise it falls toward 0 at 0.05, then pulses like the wooden torch.
				if(self.Animator.CurrentAnimation == 2)
				{
					sprLight.Alpha = Utility.StepTowards(sprLight.Alpha, 0.005f, 1f);
				}
				else
				{
					sprLight.Alpha = Utility.StepTowards(sprLight.Alpha, 0.05f, 0f);
				}
				if (lightScale > 1f)
				{
					lightScalePerStep -= 0.001f;
				}
				else
				{
					lightScalePerStep += 0.001f;
				}
				lightScale += lightScalePerStep;
				sprLight.SetScale(lightScale);
			}
		}
	}

	/// <summary>
	/// Character that idles, starts talking once its talk timer runs out, then ends the talk once
	/// its idle timer runs out, each a single time.
	/// </summary>
	public class XmasChar : SpriteAnimator
	{
		TextureSpriteAnimator anims;
		int repeatFrame;
		int getAnimTimer = 1;
		int talkTimer = 1180;
		int idleTimer = 1375;

		public XmasChar(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			// The constructor sets the timers to 2260 and 2500 frames. "geddy" and "alphonse" get
			// a third slot and an extra 2-frame end strip. The talk texture from args[0] is
			// measured at texture index 1, and the optional args[1] is the frame the talk loop
			// repeats from.
			anims = new TextureSpriteAnimator(level, self, 2);
			self.AddTextures(level, @"Levels\XmasSpecial\", new string[]{args[0]});
			self.LoadTexture();
			if(self.spriteID == "geddy")
			{
				anims = new TextureSpriteAnimator(level, self, 3);
				self.AddTextures(level, @"Levels\XmasSpecial\", new string[]{"geddyFlailEnd_strip2"});
			}
			if(self.spriteID == "alphonse")
			{
				anims = new TextureSpriteAnimator(level, self, 3);
				self.AddTextures(level, @"Levels\XmasSpecial\", new string[]{"alphonseEnd_strip2"});
			}
			self.AddToNPCList(level);
			if(args.Length > 1)
			{
				repeatFrame = int.Parse(args[1]);
			}
			talkTimer = 2260;
			idleTimer = 2500;
		}

		public override void LoadAdditionalContent()
		{
			// An existing LightweightAnimator lends its frame count to idle and is then removed,
			// so only anims drives the sprite. The talk frame count is texture width over frame
			// width; a 240-wide strip of 48-wide frames gives 5.
			var existingAnim = self.TryGetAnimator<LightweightAnimator>();
			if(existingAnim.HasValue)
			{
				var last = existingAnim.Value;
				anims.setAnimationDetails(0, last.MaxFrame, -1, 0, 0.12f, -1, "idle");
				self.SpriteAnimators.Remove(existingAnim.Value);
			}
			else
			{
				anims.setAnimationDetails(0, 1, 0, 0, 0.12f, -1, "idle");
			}
			int textWidth = self.TexRenderer._texture[1].Width;
			int numFrames = textWidth / self.TexRenderer.SourceRect.Width;
			anims.setAnimationDetails(1, numFrames, -1, repeatFrame, 0.12f, -1, "talk");
			if(self.spriteID == "geddy" || self.spriteID == "alphonse")
			{
				anims.setAnimationDetails(2, 2, 0, 0, 0.12f, 0, "backToIdle");
			}
			self.AddAnimator(anims);
			anims.active = true;
			anims.setAnimation(0);
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if(talkTimer > 0)
			{
				talkTimer--;
				if(talkTimer <= 0)
				{
					anims.setAnimation(1);
				}
			}
			// When idleTimer reaches 0, "geddy" and "alphonse" play their end strip, "otus" keeps
			// talking, and everyone else returns to idle.
			if(idleTimer > 0)
			{
				idleTimer--;
				if(idleTimer <= 0)
				{
					if(self.spriteID == "geddy" || self.spriteID == "alphonse")
					{
						anims.setAnimation(2);
					}
					else if(self.spriteID != "otus")
					{
						anims.setAnimation(0);
					}
				}
			}
			base.Update(parent);
		}
	}

	/// <summary>
	/// Collectible seed with a colour texture and a pulsing white glow. The hero or the gunner
	/// picks it up on overlap.
	/// </summary>
	public class DroppedSeed : SpriteAnimator
	{
		int glowTimer;
		bool fade;
		SeedType seedType;
		Shaders.BlendColorShader blendShader;
		Gravity grav;

		public DroppedSeed(Level level, TextureSprite self, SeedType seedType) : base(level, self)
		{
			glowTimer = 60;
			this.seedType = seedType;
			switch(seedType)
			{
			case SeedType.Red:
				self.SetNewTexture(16, 16, new string[]{@"Items\Seeds\red"});
				break;
			case SeedType.Blue:
				self.SetNewTexture(16, 16, new string[]{@"Items\Seeds\blue"});
				break;
			case SeedType.Yellow:
				self.SetNewTexture(16, 16, new string[]{@"Items\Seeds\yellow"});
				break;
			}
			self.SetCollisionDefinition(-4, -8, 8, 8);
			self.setOriginBottom();
			// The white blend starts at alpha 0; Update raises and lowers its alpha to make the
			// glow.
			blendShader = new Shaders.BlendColorShader(_spriteHandler, Color.White, 0f);
			self.Shader = blendShader;
			self.TexRenderer.SetUseEffect(true);
			grav = MovementCreator.CreateGravityMovement(self, level);
		}

		/// <summary>
		/// Turns speed and angle into a vector and attaches a bouncing particle with gravity,
		/// friction and a landing sound. Without this call, the seed has no motion of its own.
		/// </summary>
		public void SetVelocity(float speed, float angle)
		{
			Vector2 vect = Geometry.ToVector(speed, angle);
			ParticleMovement particle = new ParticleMovement(level, self, true, vect.X, vect.Y);
			particle.bounceFromGround = true;
			particle.grav.active = true;
			particle.grav.PullDelay = particle.grav.MaxPull = 0.3f;
			particle.grav.force = particle.vspeed;
			particle.grav.FloatingPointPrecision = true;
			particle.grav.Bounce = true;
			particle.grav.RecalculateDetectors(self);
			particle.IgnoreObstacles = true;
			particle.frictionX = 0.02f;
			particle.PlaySound = true;
			particle.rotateOnBounce = false;
			particle.soundOnCollision = "seedDrop";
			self.angle = 0f;
			self.setOriginBottom();
			self.AddAnimator(particle);
		}

		public override void Update(Sprite parent)
		{
			if(!active)
			{
				return;
			}
			bool pickup = parent.collisionRect.Intersects(level.hero.collisionRect);
			if(!pickup)
			{
				// The gunner is checked only when one exists.
				pickup = (level.sprGunner != null && level.sprGunner.collisionRect.Intersects(parent.collisionRect));
			}
			if(pickup)
			{
				AudioManager.PlaySound("DroppedSeedPickUp", "sndPickupItem");
				// Three glow sparks at random offsets, each destroyed when its 7-frame animation
				// ends.
				for(int i = 0; i < 3; i++)
				{
					TextureSprite sprNew = TextureSprite.CreateSprite(level, @"Effects\sprPickupGlow_9x13_strip7", 9, 13, (self.X + 4) - Utility.Randomize(8), self.Y - Utility.Randomize(8), self.Layer);
					sprNew.setOriginMiddle();
					TextureSpriteAnimator anim = new TextureSpriteAnimator(_spriteHandler, 1);
					anim.setAnimationDetails(0, 7, 0, 0, 0.08f + Utility.Randomize(0.04f), -1);
					anim.active = true;
					sprNew.AddAnimator(anim);
					sprNew.AddAnimator(new DestroyAfterAnimation(_spriteHandler, anim));
				}
				self.destroy();
			}
			// The glow rises for 60 frames and falls for 120. At 0.01 per frame it peaks at 0.6
			// before fading back to 0, then repeats.
			glowTimer--;
			if(glowTimer <= 0)
			{
				fade = !fade;
				glowTimer = fade ? 120 : 60;
			}
			blendShader.Alpha = Utility.StepTowards(blendShader.Alpha, 0.01f, fade ? 0f : 1f);
		}
	}
}
