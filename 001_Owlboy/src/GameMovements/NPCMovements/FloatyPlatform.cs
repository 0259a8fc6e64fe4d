/*
 * Per-frame animators for objects in one dungeon area: floating platforms that bob and sag under
 * the hero, backdrops kept at a fixed offset from a platform, breakable pieces and windows that
 * burst into dust from a shared particle pool, and a scripted run-and-crash sequence. Abyss zones
 * hand off to the one AbyssDeathManager, which the other animators look up under the
 * "AbyssDeathManager" key in level.npcList. That manager sweeps a black shroud across the view; at
 * its midpoint it respawns, moves or hurts the hero and restarts registered objects. Constructors
 * set up sprites, LoadAdditionalContent resolves other sprites by id once they are all created,
 * and Update runs once per frame.
 */
using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements;

namespace Owlboy.GameMovements.NPCMovements
{
	/// <summary>
	/// Keeps a backdrop sprite at a fixed offset from the platform named by args[0], repositioning
	/// it from the watcher callback each time that platform reports movement.
	/// </summary>
	public class FloatyPlatformBack : SpriteAnimator, Owlboy.ScreenManagement.SpriteClasses.ISpriteWatcher
	{
		string platformId;
		string platfromVisibleId;
		Sprite sprPlatform;
		Vector2 relativePos;

		public FloatyPlatformBack(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			platformId = args[0];

			// args[1] set to "true" shows the backdrop and any other value hides it; a third
			// argument always leaves it hidden, whatever args[1] says.
			if (args.Count > 1)
				self.Visible = args[1] == "true";

			if (args.Count > 2)
			{
				platfromVisibleId = args[2];
				self.Visible = false;
			}
		}

		public override void LoadAdditionalContent()
		{
			// Lookups by id run here rather than in the constructor, so the named platforms are
			// expected to be in level.npcList by now.
			sprPlatform = level.npcList[platformId];
			var floaty = sprPlatform.TryGetAnimator<NPCMovements.FloatyPlatformAttached>();
			if (floaty.HasValue)
				floaty.Value.AddBackdrop(self);

			if (Utility.IsNotNull(platfromVisibleId))
			{
				var npc = level.npcList[platfromVisibleId].TryGetAnimator<NPCMovements.FloatyPlatformAttached>();
				if (npc.HasValue)
					npc.Value.AddBackdrop(self);
			}

			// The offset is captured once at load; e.g. backdrop at (100,200) and platform at
			// (90,180) gives (10,20), and every later platform move puts the backdrop at platform
			// + (10,20).
			relativePos = self.Pos - sprPlatform.Pos;

			sprPlatform.AddWatcher(this);

			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}

		#region ISpriteWatcher Members

		/// <summary>
		/// The argument is not used; the position always comes from sprPlatform.
		/// </summary>
		public void RegisterMovement(Sprite spr)
		{
			self.SetPosition(sprPlatform.Pos + relativePos);
		}

		public void DeleteSprite(Sprite spr)
		{
			
		}


		#endregion
	}

	/// <summary>
	/// A hazard zone: while active and no cutscene plays, each of its defined rectangles touching
	/// the hero calls HurtPlayer with the same arguments AbyssDeathManager uses on its kill path,
	/// on every frame of contact.
	/// </summary>
	public class CheckpointAbyss : SpriteAnimator
	{
		AbyssDeathManager abyssManager;
		bool fading;


		public CheckpointAbyss(Level level, TextureSprite self)
			: base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			abyssManager = level.npcList["AbyssDeathManager"].MustGetAnimator<NPCMovements.AbyssDeathManager>();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// base.Update runs before this check, so the base animator keeps updating even when
			// the hazard test is skipped.
			if (!active || level.CutsceneIsPlaying)
				return;

			foreach (Rectangle rect in self.definedRectangles)
			{
				if (level.hero.Intersects(rect))
				{
					level.heroMove.HurtPlayer(20000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
				}
			}
		}
	}

	/// <summary>
	/// Trigger zone that asks the manager to start a shroud with a fixed spawn point; it fires
	/// every frame of contact, and the manager ignores calls while a shroud is already running.
	/// </summary>
	public class AbyssChecker : SpriteAnimator
	{
		bool inside;
		AbyssDeathManager abyssManager;
		int spawnX, spawnY;

		public AbyssChecker(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			// Set so the contact test still runs while this sprite is off screen.
			self.UpdateOffscreen = true;
			// Spawn coordinates for the hero; StartShroud stores the Y 40 pixels higher.
			spawnX = Parse.AsInt(args[0]);
			spawnY = Parse.AsInt(args[1]);
		}

		public override void LoadAdditionalContent()
		{
			abyssManager = level.npcList["AbyssDeathManager"].MustGetAnimator<NPCMovements.AbyssDeathManager>();
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			foreach (Rectangle rect in self.definedRectangles)
			{
				if (level.hero.Intersects(rect))
				{
					abyssManager.StartShroud(spawnX, spawnY);
				}
			}
			base.Update(parent);
		}
	}

	/// <summary>
	/// Runs the shroud transition. shroudFactor goes from 0 to 1 in steps of 0.005, so a sweep
	/// lasts 200 frames, and the respawn or checkpoint action fires once, at frame 100, when the
	/// factor passes 0.5.
	/// </summary>
	public class AbyssDeathManager : SpriteAnimator
	{
		/// <summary>
		/// 1 means idle; anything below 1 means a sweep is in progress and new StartShroud calls
		/// are refused.
		/// </summary>
		float shroudFactor;
		TextureSprite sprShroudLeft, sprShroudRight, sprShroudMid, sprShade;
		int spawnX, spawnY;
		/// <summary>
		/// Only used when a checkpoint was passed: true hurts the hero, false moves the hero to
		/// that checkpoint's map.
		/// </summary>
		public bool killOtus = true;
		/// <summary>
		/// Registered objects have Restart called at the midpoint of spawn-point shrouds; the
		/// checkpoint path does not call them.
		/// </summary>
		public void AddToRestartList(IRestartable restartable)
		{
			restartList.Add(restartable);
		}

		bool fadeSound;
		float vol, pitch;
		GameCue sndDeath;
		List<IRestartable> restartList;
		Owlboy.SavedGames.SaveGameStructure checkpointToLoad;
		


		public AbyssDeathManager(Level level, TextureSprite self)
			: base(level, self)
		{
			// Starts at 1 so the manager is idle and the first StartShroud is accepted.
			shroudFactor = 1f;
			fadeSound = true;
			self.UpdateOffscreen = true;


			// The shroud is two textured edges, the left one flipped, around a 640x400 black
			// middle, plus a 650x370 black shade over the whole view.
			string shroudSprite = "levels\\Dungeon3\\deathShroud_268x400";

			sprShroudRight = TextureSprite.CreateSprite(level, shroudSprite, 268, 400, 0, 0, level.topmostLayer, true);
			sprShroudRight.Visible = false;

			sprShroudLeft = TextureSprite.CreateSprite(level, shroudSprite, 268, 400, 0, 0, level.topmostLayer, true);
			sprShroudLeft.IsFlipped = true;
			sprShroudLeft.Visible = false;

			sprShroudMid = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, level.topmostLayer, true);
			sprShroudMid.SetDestinationRectWidth(640);
			sprShroudMid.SetDestinationRectHeight(400);
			// Origin is centred and then Y is set to 0, so X positions the middle's horizontal
			// centre and Y its top edge.
			sprShroudMid.setOriginMiddle();
			sprShroudMid.SetOriginY(0);
			sprShroudMid.Tint = Color.Black;
			sprShroudMid.Visible = false;

			sprShade = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, level.topmostLayer, true);
			sprShade.SetDestinationRectBounds(650, 370);
			sprShade.Tint = Color.Black;
			sprShade.Visible = false;


			sndDeath = new GameCue("breathGhost");


			restartList = new List<IRestartable>();
		}

		public override void Update(Sprite parent)
		{
			if (!active)
				return;

			// Sound envelope: after ShowShroud, pitch climbs 0.01 per frame toward 0.4 and vol
			// grows by 10 per frame until it reaches 4. From vol 0 that takes one frame, and from
			// -96 it takes ten. After that, pitch falls 0.025 and vol falls 0.25 per frame down to
			// -96.
			if (!fadeSound)
			{
				if (pitch < 0.4f)
					pitch += 0.01f;

				vol += 10;
				if (vol >= 4f)
					fadeSound = true;
			}
			else
			{
				if (pitch > 0f)
					pitch -= 0.025f;

				if (vol > -96f)
					vol -= 0.25f;
			}

			// The volume is only pushed to the cue while it is playing.
			if (sndDeath.IsPlaying())
				sndDeath.SetVolume(vol);

			if (shroudFactor < 1.0f)
			{
				float oldShroudFactor = shroudFactor;
				shroudFactor += 0.005f;

				// Comparing with the value from before the step makes the midpoint action run on
				// exactly one frame.
				if (shroudFactor > 0.5f && oldShroudFactor <= 0.5f)//removes dude in the middle
				{
					if (checkpointToLoad != null)
					{
						if (killOtus)
						{
							level.heroMove.HurtPlayer(20000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
						}
						else
						{
							level.heroMove.MoveToMap(checkpointToLoad);
						}
					}
					else
					{
						// Spawn path: the hero is moved to the stored spawn point, the camera is
						// placed beside it and fixed, and then restartable objects are reset.
						Vector2 oldPos = level.hero.Pos;
						level.hero.SetPosition(spawnX, spawnY);
						// The camera target is 200 px toward the side the hero came from; e.g. old
						// X 500 and spawn X 300 gives a target X of 500.
						if (oldPos.X > spawnX)
							level.cam.setTarget(level.hero.X + 200, spawnY);
						else
							level.cam.setTarget(level.hero.X - 200, spawnY);

						level.cam.fixTarget();
						level.FocusHero();

						foreach (IRestartable restartable in restartList)
							restartable.Restart();
					}
				}

				// The middle sweeps from 900 px left of the view centre to 900 px right of it,
				// eased, so it sits centred at factor 0.5, the frame the midpoint action runs.
				float screenPosX = Tween.ByFunction(-900, 900, shroudFactor, Tween.EaseInOutSine);
				sprShroudMid.X = (int)(level.cam.GetCenterOfView().X + screenPosX);
				// The edges sit half the middle's width (320 px) to either side of its centre.
				sprShroudLeft.X = sprShroudMid.X - sprShroudMid.DestinationRect.Width / 2;
				sprShroudRight.X = sprShroudMid.X + sprShroudMid.DestinationRect.Width / 2;

				sprShroudMid.Y = level.cam.Top() - 8;
				sprShroudLeft.Y = sprShroudMid.Y;
				sprShroudRight.Y = sprShroudLeft.Y;

				sprShade.SetPosition(level.cam.Left() - 5, level.cam.Top() - 5);


				// Alpha rises and falls: factor 0.25 gives 0.5, 0.5 gives 1, 0.75 gives 0.5 again.
				// The shroud pieces use twice the shade's value, e.g. 1.0 at factor 0.25.
				float a = shroudFactor * 2;
				if (shroudFactor > 0.5)
					a = 2 - shroudFactor * 2;

				sprShade.Alpha = a;
				sprShroudMid.Alpha = sprShade.Alpha * 2;
				sprShroudLeft.Alpha = sprShroudMid.Alpha;
				sprShroudRight.Alpha = sprShroudMid.Alpha;


				if (shroudFactor >= 1.0f)
				{
					// Releases the "shroud" request added in StartShroud; the key must match for
					// input to come back.
					level.heroMove.InputDisabled.CancelRequest("shroud");
					sprShade.Visible = false;
					sprShroudMid.Visible = false;
					sprShroudLeft.Visible = false;
					sprShroudRight.Visible = false;
				}
			}

			base.Update(parent);
		}

		/// <summary>
		/// Ignored unless idle. It blocks hero input, stops the hero and remembers the checkpoint
		/// for the midpoint step.
		/// </summary>
		public void StartShroud(SavedGames.SaveGameStructure checkpoint)
		{
			if (shroudFactor >= 1.0f)
			{
				level.heroMove.InputDisabled.AddRequest("shroud");
				level.heroMove.Stop();
				this.checkpointToLoad = checkpoint;
				ShowShroud();
			}
		}

		/// <summary>
		/// Same start as the checkpoint overload, but the midpoint step uses the spawn point
		/// instead; Y is stored 40 px higher than given.
		/// </summary>
		public void StartShroud(int heroSpawnX, int heroSpawnY)
		{
			

			if (shroudFactor >= 1.0f)
			{
				level.heroMove.InputDisabled.AddRequest("shroud");
				level.heroMove.Stop();
				spawnX = heroSpawnX;
				spawnY = heroSpawnY - 40;
				ShowShroud();
			}
			
		}

		/// <summary>
		/// Resets the factor to 0, which makes Update advance the sweep, restarts the sound
		/// envelope and shows all shroud sprites.
		/// </summary>
		void ShowShroud()
		{
			level.cam.setTarget(level.hero.X, level.hero.Y);
			shroudFactor = 0f;
			fadeSound = false;

			sndDeath.Play();
			sndDeath.SetVolume(-16f);
			sndDeath.SetPitch(0);

			sprShade.Visible = true;
			sprShroudMid.Visible = true;
			sprShroudLeft.Visible = true;
			sprShroudRight.Visible = true;
		}
	}

	/// <summary>
	/// A platform obstacle that bobs up and down by a sine of ±16 px and sags up to 16 px more
	/// while the hero stands on it.
	/// </summary>
	public class FloatyPlatform : SpriteAnimator
	{
		Vector2 origPos, relativeBackPos;
		float step;

		float yPos;

		public FloatyPlatform(Level level, TextureSprite self)
			: base(level, self)
		{
			origPos = self.Pos;

			// The collision rectangle is relative to the sprite. The small bridge texture gets a
			// narrower default, and a first defined rectangle replaces both, converted to
			// sprite-relative coordinates; e.g. defined at (1012,532) with the sprite at
			// (1000,500) gives (12,32).
			Rectangle userRect = new Rectangle(12, 32, 228, 80);
			string smallBridgeSprite = "levels\\dungeon3\\_bridge\\broken_smallabove";
			if (self.Texture == smallBridgeSprite)
				userRect = new Rectangle(12, 32, 128, 80);

			if (self.definedRectangles != null)
			{
				Rectangle defined = self.definedRectangles[0];
				userRect = new Rectangle(defined.X - self.X, defined.Y - self.Y, defined.Width, defined.Height);
			}

			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = userRect;
			self.SetCollisionDefinition(self.ObstacleCollisionList[0]);
			self.ObstacleEnabled = true;

			// Random starting phase, so separate platforms bob out of step.
			step = Utility.Randomize(5f);
			level.AddToObstacleList(self);
			level.AddToNpcList(self);

			yPos = self.Y;
		}

		float buckleDownFactor;
		bool playerOnTop;

		public override void Update(Sprite parent)
		{
			// The test box is raised 8 px so a hero standing on the top edge still counts as
			// touching.
			Rectangle moveToFitHero = self.collisionRect;
			moveToFitHero.Y -= 8;
			if (level.hero.collisionRect.Intersects(moveToFitHero))
			{
				if (level.heroMove.gravity.BottomCollision)
				{
					// When the hero first lands, the sag jumps to at least 0.1 for an immediate
					// dip.
					if (!playerOnTop)
					{
						if (buckleDownFactor < 0.1f)
							buckleDownFactor = 0.1f;
					}

					playerOnTop = true;
				}
			}
			else
			{
				playerOnTop = false;
			}

			// The sag moves 0.015 per frame toward 1 or 0, so it goes from 0.1 to full in 60
			// frames.
			if (playerOnTop)
				buckleDownFactor = Utility.StepTowards(buckleDownFactor, .015f, 1f);
			else
				buckleDownFactor = Utility.StepTowards(buckleDownFactor, .015f, 0f);

			step += .01f + Utility.Randomize(.005f);
			// E.g. sine 0.5 and full sag put the platform 8 + 16 = 24 px below its original Y.
			yPos = origPos.Y + Geometry.Sin(step) * 16 + Tween.ByFunction(0, 16, buckleDownFactor, Tween.EaseInOutSine);
			

			self.Y = (int)yPos;

			base.Update(parent);
		}
	}

	/// <summary>
	/// A piece that breaks when the hero touches its first defined rectangle. It then flashes,
	/// spawns dust, hides the listed backdrops, and drifts away while rotating.
	/// </summary>
	public class BreakPartFloaty : SpriteAnimator
	{
		bool isBroke;

		int flashDelay;

		float rotateSpeed;
		Vector2 pos;

		Arguments hideBackdropIdList;
		List<Sprite> hideBackdropList;
		Vector2 velocity;

		Pool<ReuseSprite> pool;
		EnemyMovements.ShakerMovement shakeMove;

		public BreakPartFloaty(Level level, TextureSprite self)
			: base(level, self)
		{
			// Rotates 0.1 degree per frame, in a randomly chosen direction.
			rotateSpeed = Geometry.Rad(.1f);
			if (Utility.Randomize(100) < 50)
				rotateSpeed = -rotateSpeed;

			pos = self.Pos;

			pool = Pool.SharedSprites<Movements.FloatingDustParticle>("floatDust", level, 50, "Effects\\sprParticle1_2x2_strip13");
			shakeMove = new EnemyMovements.ShakerMovement(level, self);
			shakeMove.AddTo(self);

			self.Shader = new Shaders.FullColorShader(_spriteHandler, Color.White);
			((Shaders.FullColorShader)self.Shader).LoadEffect();

			// Update indexes definedRectangles[0], so construction fails without one.
			if (self.definedRectangles == null)
				throw new System.ArgumentException("Add defined rect");
		}

		/// <summary>
		/// Every argument is an npc id whose sprite is hidden when the piece breaks.
		/// </summary>
		public BreakPartFloaty(Level level, TextureSprite self, Arguments args)
			: this(level, self)
		{
			this.hideBackdropIdList = args;
		}

		public override void LoadAdditionalContent()
		{
			if (hideBackdropIdList != null)
			{
				hideBackdropList = new List<Sprite>();
				foreach (string hideBackdropId in hideBackdropIdList)
				{
					Sprite spr = level.npcList[hideBackdropId];
					hideBackdropList.Add(spr);
				}
			}
			base.LoadAdditionalContent();
		}

	

		public override void Update(Sprite parent)
		{
			
			if (flashDelay > 0)
			{
				flashDelay--;
				// flashDelay starts at 7, so the effect is on for six frames and turns off when
				// the counter reaches 0.
				self.UseEffect = flashDelay > 0;
			}

			if (!isBroke && level.hero.Intersects(self.definedRectangles[0]))
			{
				isBroke = true;
				AudioManager.PlaySound("BreakApart", "sndCrack");

				// Horizontal speed is 0.2 minus a random amount, and vertical speed is always
				// negative, so the piece starts moving up.
				float horMove = 0.2f - Utility.Randomize(0.4f);
				float verMove = -(0.1f + Utility.Randomize(0.1f));

				velocity = new Vector2(horMove, verMove);
				flashDelay = 7;
				

				for (int i = 0; i < 10; i++)
                    pool.PlaceParticle(self.RealDestRect, self.Layer);

				if (hideBackdropList != null)
				{
					foreach (Sprite spr in hideBackdropList)
						spr.Visible = false;
				}
			}

			if (isBroke)
			{
				// X speed decays to 0 while Y speed eases toward -0.25 by 0.001 per frame, so the
				// piece ends up rising at a steady rate.
				velocity.X = Utility.StepTowards(velocity.X, 0.001f, 0);
				velocity.Y = Utility.StepTowards(velocity.Y, 0.001f, -0.25f);
				pos = pos + velocity;

				self.angle += rotateSpeed;
				self.SetPosition(pos);


			}
		}
	}

	public class BreakFront : SpriteAnimator
	{
		public BreakFront(Level level, TextureSprite self)
			: base(level, self)
		{
			// Only registers the sprite so others can find it by id; Update does nothing.
			level.AddToNpcList(self);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{

		}
	}

	/// <summary>
	/// A window drawn from a horizontal strip of frames. On hero contact it advances one frame,
	/// plays a glass sound and spawns 15 dust particles near its middle.
	/// </summary>
	public class BreakWindow : SpriteAnimator 
	{
		bool isBroke;
		Pool<ReuseSprite> pool;

		public BreakWindow(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			pool = Pool.SharedSprites<Movements.FloatingDustParticle>("floatDust", level, 50, "Effects\\sprParticle1_2x2_strip13");

			// Picks the starting frame column; e.g. args[0] 2 with width 170 gives source X 340,
			// and breaking shifts it to 510.
			self.SetSourceRectX(Parse.AsInt(args[0]) * self.Width);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if (!isBroke && level.hero.collisionRect.Intersects(self.definedRectangles[0]))
			{
				isBroke = true;
				Vector2 middlePos = self.Pos + new Vector2(85, 50);

				AudioManager.PlaySound("breakWindowBreak" , "sndGlassBreaking");
				int oldSourceRectX = self.TexRenderer.SourceRect.X;
				self.SetSourceRectX(oldSourceRectX + self.Width);

				for (int i = 0; i < 15; i++)
				{
					// Each particle steps up to 12 px in a random direction from the previous one,
					// so the dust trails out from 85,50 inside the sprite.
					middlePos += Geometry.ToVector(Utility.Randomize(12), Geometry.Rad(Utility.Randomize(360)));
					pool.PlaceParticle(middlePos, self.Layer);
				}
			}
		}
	}

	/// <summary>
	/// Takes over the sprite after the escape run. It throws it up and left while spinning, then on
	/// touching ground plays the landing, shakes, flashes and spawns explosions; a hidden focus
	/// sprite steers the camera.
	/// </summary>
	public class AlphonseDreadnaughtCrash : SpriteAnimator
	{
		GunnerAlphonseMovement alphonseMove;
		TextureSpriteAnimator anims;
		Gravity grav;

		float rotateSpeed;

		float xPos, xSpeed;
		TextureSprite focusPoint;
		
		public AlphonseDreadnaughtCrash(Level level, TextureSprite self, GunnerAlphonseMovement alphonseMove)
			: base(level, self)
		{
			this.alphonseMove = alphonseMove;
			this.anims = alphonseMove.Animator;
			this.grav = alphonseMove.Gravity;

			// offsetY records how far the origin moved when it was centred; it is cleared again on
			// landing.
			float oldOriginY = self.origin.Y;
			self.setOriginMiddle();
			self.offsetY = (int)self.origin.Y - (int)oldOriginY;
			xPos = self.X;
			xSpeed = -6.5f;
			// Launched with upward force -5 and X speed -6.5, which decays by 0.075 per frame to 0
			// in about 87 frames.
			grav.force = -5f;
			grav.MaxPull = grav.PullDelay = 0.3f;
			grav.MaxFallSpeed = 24f;
			
			rotateSpeed = 5f;
			anims.setAnimation("fall", false, 0);

			focusPoint = TextureSprite.CreateSprite(level, "white", 32, 32, self.Pos, self.Layer);
			focusPoint.Visible = false;
			level.cam.setTarget(focusPoint);

			
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if (!active)
				return;

			if (anims.AnimationPlaying == "fall")
			{
				level.heroMove.gravity.MaxFallSpeed = 40f;
				level.heroMove.gravity.MaxPull = level.heroMove.gravity.PullDelay = 0.25f;
				xSpeed = Utility.StepTowards(xSpeed, 0.075f, 0f);
				xPos = xPos + xSpeed;

				self.angle = self.angle - Geometry.Rad(rotateSpeed);
				// Spin speed climbs from 5 toward 10 degrees per frame.
				rotateSpeed = Utility.StepTowards(rotateSpeed, 0.1f, 10);

				self.X = (int)xPos;
			}

			// Runs once, because the animation then switches from "fall" to "land".
			if (grav.BottomCollision && anims.AnimationPlaying == "fall")
			{
				self.SetOrigin(57, 110);
				self.offsetY = 0;
				self.angle = 0f;
				level.cam.SetWildShake(32, 0.5f, 3);
				AudioManager.PlaySound("alphonseLandInDreadnought", "sndExplodeBig", 6);
				anims.setAnimation("land");
				level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.05f);

				for (int i = 0; i < 10; i++)
				{
					Vector2 v = self.Pos + Geometry.ToVector(8, Geometry.Rad(Utility.Randomize(360)));
					level.effects.CreateSmallExplosion(v, self.Layer);
				}
			}

			focusPoint.X = self.X;
			// The focus point is led by the vertical force; e.g. force -5 puts it 125 px above
			// centre.
			focusPoint.Y = self.CenterY + (int)(grav.force * 25);

			// The room is inset 32 px per side. With the sprite inside that inset room, both
			// bounds collapse to the sprite's own coordinate; e.g. minX 0, maxX 2000 and X 900
			// give min 900 and max 900.
			Room r = level.cam.resizingRoom;
			int minCamX = r.minX + 8 * 4;
			int maxCamX = r.maxX - 8 * 4;
			int minCamY = r.minY + 8 * 4;
			int maxCamY = r.maxY - 8 * 4;

			minCamX = Utility.Max(minCamX, self.X);
			maxCamX = Utility.Min(maxCamX, self.X);
			minCamY = Utility.Max(minCamY, self.Y);
			maxCamY = Utility.Min(maxCamY, self.Y);

			focusPoint.X = Utility.Clamp(focusPoint.X, minCamX, maxCamX);
			focusPoint.Y = Utility.Clamp(focusPoint.Y, minCamY, maxCamY);
		}
	}

	/// <summary>
	/// A player-steered run to the left. Explosions chase it, jumps come from input, and at X 1850
	/// or less it hands the sprite to AlphonseDreadnaughtCrash, places the hero and the mechanic,
	/// starts an event and removes itself. StartRunning must be called first.
	/// </summary>
	public class AlphonseDreadnaughtEscape : SpriteAnimator
	{
		GunnerAlphonseMovement alphonseMove;
		TextureSpriteAnimator anims;
		Gravity grav;
		bool isRunning;

		float xPos, xSpeed;

		TextureSprite focusPoint;

		float duckFactor;
		bool isExploding;
		float explosionFactor;

		Shaders.FullColorShader shader;
		SpriteShader oldShader;
		int flashDelay;

		public AlphonseDreadnaughtEscape(Level level, TextureSprite self, GunnerAlphonseMovement alphonseMove)
			: base(level, self)
		{
			this.alphonseMove = alphonseMove;
			// Alphonse's own movement is switched off so this animator alone drives the sprite.
			this.alphonseMove.active = false;
			this.anims = alphonseMove.Animator;
			this.grav = alphonseMove.Gravity;

			xPos = self.X;
			

			focusPoint = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, self.Pos, self.Layer);
			focusPoint.Visible = false;
			focusPoint.X = self.X - 64;

			oldShader = self.Shader;
			shader = new Shaders.FullColorShader(_spriteHandler);
			shader.LoadEffect();
			
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public void Damage()
		{
			alphonseMove.shakeMove.SetShake(3, 3f);
			level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180, 3, 16, self.Layer);
			AudioManager.PlaySound("AlphonseFlame" , "sndHit");
			level.cam.SetWildShake(6, 0.5f, 3);

			// Starts a 12-frame flash handled in Update.
			flashDelay = 12;
		}

		public void StartExplode()
		{
			isExploding = true;
		}

		public override void Update(Sprite parent)
		{
			if (!active)
				return;

			if (flashDelay > 0)
			{
				flashDelay--;
				// The flash shader is swapped in while counting down, and the previous shader is
				// restored at 0.
				self.Shader = shader;
				self.UseEffect = flashDelay > 0;

				if (flashDelay <= 0)
					self.Shader = oldShader;
			}

			if (isExploding && explosionFactor < 1f)
			{
				explosionFactor = Utility.StepTowards(explosionFactor, 0.015f, 1f);

				// The explosion X is 2624 minus a random amount, shifted up to 1000 px left as the
				// factor rises 0.015 per frame (about 67 frames). Y is 1714 minus a random amount.
				float randomXPos = Tween.ByFunction(0, -1000, explosionFactor, Tween.EaseInSine);
				float vec1XPos = randomXPos + 2624 - Utility.Randomize(128);
				int vec2XPos = 1372 + 342 - Utility.Randomize(128);

				Vector2 randomVector = new Vector2(vec1XPos, vec2XPos);

				level.effects.CreateSmallExplosion(randomVector, self.Layer);
			}

			if (isRunning)
			{
				Input inputState = Input.State;
				float maxSpeed = 4.75f;
				float acceleration = 0.2f;

				// Speed zones: past X 5648 the limit is 5 with acceleration 0.15, at X 2070 or
				// less it is 12 with 0.25, and otherwise 4.75 with 0.2.
				if (self.X > 5648)
				{
					maxSpeed = 5f;
					acceleration = 0.15f;
				}

				if (self.X <= 2070)
				{
					maxSpeed = 12f;
					acceleration = 0.25f;
				}

				if (grav.BottomCollision)
				{
					if (self.X > 2070 && self.X < 5648)
						xSpeed = Utility.StepTowards(xSpeed, acceleration, -maxSpeed);
					else
						xSpeed = Utility.StepTowards(xSpeed, acceleration, -maxSpeed);

					// Animation 23 is the jump set below, so touching ground while it plays counts
					// as a landing and switches back to the run.
					if (anims.CurrentAnimation == 23)
					{
						anims.setAnimation(22);
						AudioManager.PlaySound("alphonseEscapeLand" , "crush2");
						level.cam.SetWildShake(8, 0.3f, 3);
						level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
					}


					// Jumping needs ground contact and X above 2200.
					if ((inputState.UpPressed || inputState.APressed) && self.X > 2200)
					{
						grav.force = -6;
						anims.setAnimation(23);
						AudioManager.PlaySound("alphonseEscapeJump", "jumpHard");
						level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
						level.cam.SetWildShake(6, 0.25f, 3);
					}
				}
				else
				{
					if (inputState.Up)
					{
						grav.MaxPull = grav.PullDelay = 0.3f;
					}
					else
					{
						grav.MaxPull = grav.PullDelay = 0.3f;
					}
				}

				// The run animation speeds up with the run: at rest the value is 0.16, and at full
				// speed it is 0.16 - 0.12 = 0.04.
				float animSpeed = 0.16f - Utility.Abs(xSpeed) / maxSpeed * 0.12f;

				anims.setAnimationSpeed(22, animSpeed);

				xPos = xPos + xSpeed;

				self.X = (int)xPos;


				focusPoint.X = self.X - 260;

				Room r = level.cam.resizingRoom;
				int minCamX = r.minX + 8 * 4;
				int maxCamX = r.maxX - 8 * 4;
				int minCamY = r.minY + 8 * 4;
				int maxCamY = r.maxY - 8 * 4;

				minCamX = Utility.Max(minCamX, self.X);
				maxCamX = Utility.Min(maxCamX, self.X);
				minCamY = Utility.Max(minCamY, self.Y);
				maxCamY = Utility.Min(maxCamY, self.Y);

				focusPoint.X = Utility.Clamp(focusPoint.X, minCamX, maxCamX);
				focusPoint.Y = Utility.Clamp(focusPoint.Y, minCamY, maxCamY);

				// Explosions also start on their own here if StartExplode was not called.
				if (!isExploding && self.X <= 2232)
				{
					isExploding = true;
				}

				if (self.X <= 1850)
				{
					//start crash!
					AlphonseDreadnaughtCrash crashAnim = new AlphonseDreadnaughtCrash(level, self, alphonseMove);
					self.AddAnimator(crashAnim);

					level.hero.SetPosition(self.X, self.Y - 48);
					level.hero.Visible = true;
					level.heroMove.active = false;

					MechanicMovement mechAnim = level.npcList["Mechanic"].MustGetAnimator<MechanicMovement>();
					mechAnim.self.SetPosition(self.X, self.Y - 48);
					mechAnim.self.Visible = true;

					GeddyDreadnaughtCrash geddyGeddyAnim = new GeddyDreadnaughtCrash(level, mechAnim.self, mechAnim);
					geddyGeddyAnim.AddTo(mechAnim.self);

					level.cam.SetWildShake(16, 0.2f, 3);

					AudioManager.PlaySound("dreadnoughtCrashStart", "crush");
					StartEvent("Dreadnaught\\alphonseCrash");

					level.heroMove.gravity.MaxFallSpeed = 40f;
					level.heroMove.gravity.MaxPull = level.heroMove.gravity.PullDelay = 0.25f;

					// Removed from the animator list and deactivated so this handoff runs only
					// once.
					self.SpriteAnimators.Remove(this);
					active = false;
				}
			}
		}

		/// <summary>
		/// Begins the run, points the camera at the focus sprite and stops the hero from
		/// teleporting.
		/// </summary>
		public void StartRunning()
		{
			isRunning = true;
			anims.setAnimation(22);
			self.IsFlipped = true;
			level.cam.setTarget(focusPoint);
			level.heroMove.canTeleport = false;
		}
	}

	public class AlphonsePickup : PickUpNPC
	{
		GunnerAlphonseMovement alphonseMove;

		public AlphonsePickup(Level level, TextureSprite self, GunnerAlphonseMovement alphonseMove,
			 Gravity grav, Owlboy.ScreenManagement.Animators.TextureSpriteAnimator animations, string teleportEvent, int yOffsetOnPickup, int carryOffsetY, int carryOffsetX = 0)
			: base(level, self, grav, animations, teleportEvent, yOffsetOnPickup, carryOffsetY, carryOffsetX)
		{

			this.alphonseMove = alphonseMove;
		}

		/// <summary>
		/// Before the base drop logic, the lighter is turned off and "fall" is played.
		/// </summary>
		public override void DropGunner(Sprite parent, bool thrownByHero = true)
		{
			alphonseMove.DeactivateLighter();
			self.Animator.PlayAnimation("fall");

			base.DropGunner(parent, thrownByHero);
		}
	}

	/// <summary>
	/// A dust puff. Reset shows it at full alpha with one of two animations; after 15 frames it
	/// fades 0.05 per frame and is destroyed once alpha reaches 0, about 20 frames later.
	/// </summary>
	public class DirectDustEffect : SpriteAnimator, EnemyMovements.IResettable 
	{
		int fadeDelay;

		public DirectDustEffect(Level level, TextureSprite self) : base(level, self) 
		{
			// Room is made for two animations, and both are defined with the same values.
			self.CreateAnimations(level, 2);
			self.DefineAnimation(6, 0, 0, 0.08f);
			self.DefineAnimation(6, 0, 0, 0.08f);
		}

		public void SetAngle(float angle, bool flip)
		{
			self.angle = angle;
			self.IsFlipped = flip;
		}

		public override void Update(Sprite parent)
		{
			if (fadeDelay > 0)
				fadeDelay--;
			else
			{
				if (self.Alpha > 0)
				{
					self.Alpha -= 0.05f;
					if (self.Alpha <= 0)
						self.destroy();
				}
			}
		}

		#region EnemyMovements.IResettable Members

		public void Reset()
		{
			fadeDelay = 15;
            self.Alpha = 1;
			int rand = Utility.Randomize(2);
			self.Animator.setAnimation(rand);
		}

		#endregion
	}
}
