/*
 * Player-side helpers for the platform hero: spawning dust, smoke, snow and splash effects,
 * playing step and flap sounds from the animator's current frame, reading debug keys, and moving
 * between maps, checkpoints and restarts. Step sounds and footprint effects both depend on the
 * stepSounds array set by SetStepSounds, and its first entry selects the surface effect. Throw,
 * Drop and UseItemSpecial handle carried objects by checking the carried sprite's animators and
 * acting on the first one of a known kind. Map changes first exit the current screen and only open
 * the loading screen from that screen's OnClose event.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.PlayerMovements
{
  public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, NPCMovements.IGravityCrushable, ISpriteWatcher
  {
    /// <summary>
    /// Spawns an 8-frame landing puff, anchored at its bottom edge, on the level's sprite layer.
    /// Nothing is spawned underwater or when landing dust is turned off. A frame animator at 0.12
    /// runs alongside a FadeOutAndDestroy animator given 0.015 per step.
    /// </summary>
    public void CreateLandingDust(int x, int y)
    {
      if (Underwater || !enableLandDust)
        return;
      TextureSprite textureSprite = new TextureSprite(this._spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
      textureSprite.SpriteRenderer.loadTexture();
      textureSprite.setOriginBottom();
      this.level.spriteLayer.AddSprite( textureSprite);
      textureSprite.X = x;
      textureSprite.Y = y;
      TextureSpriteAnimator animator = new TextureSpriteAnimator(this._spriteHandler, 1);
      animator.setAnimationDetails(0, 8, 0, 0, 0.12f, -1, string.Empty, 0,  null);
      animator.active = true;
      animator.setAnimation(0, true, 0);
      textureSprite.AddAnimator(animator);
      float alphaPerStep = 0.015f;
      FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(this._spriteHandler, alphaPerStep,  textureSprite);
      textureSprite.AddAnimator( fadeOutAndDestroy);
    }

    /// <summary>
    /// The default run dust sits 30 pixels above the hero's position at full alpha.
    /// </summary>
    public void CreateRunDust() => this.CreateRunDust(this.self.X, this.self.Y - 30, 1f);

    /// <summary>
    /// Skipped underwater or when feet dust is off. The effect takes the hero's flip state, its
    /// origin X is set to 16 of the 21-pixel frame width, and the kickoff sound chosen in
    /// SetStepSounds plays with it.
    /// </summary>
    public void CreateRunDust(int x, int y, float alpha)
    {
      if (this.Underwater || !this.enableFeetDust)
        return;
      TextureSprite textureSprite = EffectCreator.CreateSpriteAnimationEffect(this.level, "Effects\\feetDust_21x12_strip9", x, y, 0.12f, (NonNull<SpriteList>) this.level.spriteLayer, 0.0f, this.self.IsFlipped, 0.0f, true);
      textureSprite.SetOriginX(16);
      textureSprite.Alpha = alpha;
      AudioManager.PlaySound("HeroCreateRunDust", this.soundKickoff);
    }

    /// <summary>
    /// Hands the puff to the shared dustParticles emitter, 6 pixels above the given point. Unlike
    /// the sprite-based dust, only being underwater suppresses it.
    /// </summary>
    public void CreateFeetDust(int x, int y, float angle)
    {
      if (this.Underwater)
        return;
      this.dustParticles.CreateNewParticle(x, y - 6, angle);
    }

    /// <summary>
    /// Rotated variant of landing dust. Rotation is given in degrees and converted to radians, and
    /// the sprite goes on the hero's own layer. There is no underwater or enableLandDust check
    /// here, so callers decide whether dust belongs.
    /// </summary>
    public void CreateLandingDust(int x, int y, float rotation)
    {
      TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "sprLandingDust_79x50_strip8", 79, 50, x, y, this.self.Layer);
      textureSprite.setOriginBottom();
      textureSprite.angle = MathHelper.ToRadians(rotation);
      textureSprite.CreateAnimations(this.level, 1, true, this._spriteHandler);
      textureSprite.DefineAnimation(8, 0, 0, 0.12f, -1, string.Empty);
      textureSprite.AddAnimator( new FadeOutAndDestroy(this._spriteHandler, 0.015f,  textureSprite));
    }

    /// <summary>
    /// Spawns amount smoke puffs, and none when amount is zero or less. Each puff lands in a square
    /// around (x, y): Next(radius * 2) gives 0 to 2r-1, so with radius 10 the offset runs from -9
    /// to +10. Radius 0 puts every puff exactly on the point, and a negative radius makes
    /// Random.Next throw.
    /// </summary>
    public void CreateDust(int x, int y, int amount, int radius)
    {
      for (int index = 0; index < amount; ++index)
      {
        TextureSprite textureSprite = new TextureSprite(this._spriteHandler, "sprSmoke_37x25", 37, 25);
        textureSprite.SpriteRenderer.loadTexture();
        textureSprite.setOriginBottom();
        this.level.spriteLayer.AddSprite( textureSprite);
        textureSprite.X = x + radius - GameInfo.random.Next(radius * 2);
        textureSprite.Y = y + radius - GameInfo.random.Next(radius * 2);
        // Scale runs from 0.5 up to just under 1. At 0.75 the puff is drawn 27 by 18, because
        // 37*0.75=27.75 and 25*0.75=18.75 are truncated.
        float puffScale = 0.5f + (float) GameInfo.random.NextDouble() * 0.5f;
        float puffWidth = 37f * puffScale;
        float puffHeight = 25f * puffScale;
        textureSprite.SetDestinationRectWidth((int) puffWidth);
        textureSprite.SetDestinationRectHeight((int) puffHeight);
        TextureSpriteAnimator animator = new TextureSpriteAnimator(this._spriteHandler, 1);
        animator.setAnimationDetails(0, 7, -1, 0, 0.12f, -1, string.Empty, 0,  null);
        animator.active = true;
        animator.setAnimation(0, true, 0);
        // Each puff starts on a random frame among the first seven, so puffs spawned together
        // don't show the same frame.
        animator.CurrentFrame = GameInfo.random.Next(7);
        textureSprite.AddAnimator(animator);
        float scale = 0.02f;
        // Puffs start half transparent and fade by 0.02 per step.
        textureSprite.Alpha = 0.5f;
        FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(this._spriteHandler, scale,  textureSprite);
        textureSprite.AddAnimator( fadeOutAndDestroy);
        ParticleMovement particleMovement = new ParticleMovement(this._spriteHandler, textureSprite);
        // Negative gravity makes the puff drift upward. Its horizontal speed, from just over -4 to
        // 4, is damped by friction.
        particleMovement.gravity = -0.02f;
        particleMovement.frictionX = 0.1f;
        particleMovement.hspeed = (float) (4.0 - GameInfo.random.NextDouble() * 8.0);
        textureSprite.AddAnimator( particleMovement);
      }
    }

    public void Break()
    {
      // At most one debug screen is added, with a cache of its own, which it unloads on closing.
      // The cooldowns keep the same key press from also triggering an attack, a jump or the pause
      // menu.
      if (!this.screenManager.GetFirstScreen<DebugScreen>().HasValue)
        this.screenManager.AddScreen( DebugScreen.Reflection(this.level, this.level.cam, TextureHandler.CreateAssetCache("debugScreen")));
      this.attackCooldown = 5;
      this.jumpCooldown = 10;
      this.pauseMenuCooldown = 30;
    }

    /// <summary>
    /// Reads the input once and stores it in the input field, which Throw later reads for the right
    /// stick. The order of checks matters. The debug screen, achievement reset, crash-dump switch
    /// and health key work without cheats. Everything after the cheats check needs cheats enabled,
    /// and camera roaming also needs debugging.
    /// </summary>
    public void CheckCheat(TextureSprite p)
    {
      Input state = Input.State;
      this.input = state;
      Input input = state;
      if (GameInfo.Options.EnableDebugging && this.input.KeyPressed(Keys.OemQuotes))
        this.Break();
      // Ctrl+NumPad5 only clears achievements on the tenth press, and earlier presses count down
      // in a message; the third press, for example, reports 7 more. The counter is not reset in
      // this method, so each press after the tenth clears them again.
      if (this.input.KeyPressed(Keys.NumPad5) && this.input.KeyHeld(Keys.LeftControl) && GameInfo.CloudService != null)
      {
        ++this.timesClearedAchievements;
        if (this.timesClearedAchievements >= 10)
        {
          GameInfo.ScreenManager.AddMessage("Cleared achievements.");
          GameInfo.CloudService.ClearAchievements();
        }
        else
          GameInfo.ScreenManager.AddMessage("Clear achievements? Press Ctrl + Numpad5 " + (10 - this.timesClearedAchievements).ToString() + " more times.");
      }
      if (this.input.KeyPressed(Keys.NumPad6))
      {
        GameInfo.ScreenManager.AddMessage("Disabled crash dumps");
        GameInfo.Options.EnableCrashDumps = false;
      }
      // F4 adds 9999 to current health whenever input is not disabled.
      if (!(bool) this.inputDisabled && this.input.KeyPressed(Keys.F4))
        this.level.CurrentPlayerInfo.currentHealth += 9999;
      if (!this.cheats && !GameInfo.CheatsEnabled)
        return;
      if (input.KeyPressed(Keys.Delete))
        this.level.heroMove.HurtPlayer(1000, true, false, true, 30,  null, 30, 0, 0, 0, false, "sndHit");
      if (!GameInfo.Options.EnableDebugging)
        return;
      // Holding left Control turns camera roaming on. On release, the camera retargets if it was
      // roaming, and roaming switches off.
      if (input.KeyHeld(Keys.LeftControl))
        this.level.sprites.CameraRoaming = true;
      if (!input.KeyReleased(Keys.LeftControl))
        return;
      if (this.level.sprites.CameraRoaming)
        this.level.cam.fixTarget();
      this.level.sprites.CameraRoaming = false;
    }

    /// <summary>
    /// Sound and music stop first. Input is then blocked under the "restarting" request before the
    /// checkpoint save is loaded.
    /// </summary>
    public void RestartFromCheckpoint()
    {
      AudioManager.StopAllSounds();
      AudioManager.StopMusic();
      this.inputDisabled.AddRequest("restarting");
      this.level.LoadGame(GameInfo.LastCheckPointSave);
    }

    /// <summary>
    /// Plays one footstep per qualifying frame: frames 2 and 6 of animations 1 and 72, and frame 4
    /// of animations 66 and 67. _stepSoundPlayed latches after the first play and is cleared on any
    /// other frame, so a frame lasting several updates sounds only once. For example, frame 2 of
    /// animation 1 plays, stays silent while frame 2 holds, and re-arms on frame 3.
    /// </summary>
    protected void PlaySounds()
    {
      int currentFrame = this.animator.CurrentFrame;
      bool isTurnStep = this.animator.CurrentAnimation == 66 && currentFrame == 4;
      bool isTirebagJump = this.animator.CurrentAnimation == 67 && currentFrame == 4;
      if (this.animator.CurrentAnimation == 1 || this.animator.CurrentAnimation == 72 || (isTurnStep || isTirebagJump))
      {
        if (this.animator.CurrentFrame == 2 || this.animator.CurrentFrame == 6 || (isTurnStep || isTirebagJump))
        {
          // An empty stepSounds array disables both the sounds and the surface effects.
          if (!this._stepSoundPlayed && this.stepSounds.Length > 0)
          {
            // Muting footsteps leaves the latch and the surface effects below running.
            if (this.enableFootstepSounds)
            {
              string name = this.stepSounds[this.random.Next(this.stepSounds.Length)];
              // A null stepSoundVolume means SetStepSoundVolume got -99 or lower, and the
              // default-volume overload is used.
              if (this.stepSoundVolume.HasValue)
                AudioManager.PlaySound("HeroStepSound", name, this.stepSoundVolume.Value);
              else
                AudioManager.PlaySound("HeroStepSound", name);
            }
            this._stepSoundPlayed = true;
            // The first entry of stepSounds names the surface: snow leaves a track, grass throws
            // green pixel particles, and water splashes.
            if (this.stepSounds[0] == "sndStepSnow01")
              this.CreateSnowTrace();
            if (this.stepSounds[0] == "sndStepGrass01")
            {
              List<Color> colors = new List<Color>();
              colors.Add(new Color( 124,  211,  71));
              colors.Add(new Color( 93,  180,  88));
              colors.Add(new Color( 62,  149,  105));
              this.level.effects.CreatePixelParticleEffect( this.self.X,  (this.self.Y - 18), 5, 180f, 25f, 0, colors, 1f, 2f, 0.075f, 0.03f, 0.0f, 0, 2f, 0.0f);
            }
            if (this.stepSounds[0] == "waterStep")
            {
              // The splash sits 8 pixels to the right, or 8 to the left when the hero is flipped.
              // It is drawn with the opposite flip and a high zOrder.
              int splashOffsetX = 8;
              if (this.self.IsFlipped)
                splashOffsetX = -8;
              TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\waterSplash_34x20_strip4", 34, 20, this.self.X + splashOffsetX, this.self.Y - 38, (NonNull<SpriteList>) this.level.spriteLayer);
              textureSprite.AddAnimator( new LightweightAnimator(this.level, textureSprite, 4, 0.12f, true));
              textureSprite.zOrder = 100000;
              textureSprite.IsFlipped = !this.self.IsFlipped;
              AudioManager.PlaySound("HeroWaterSplash", "splashShort");
            }
          }
        }
        else
          this._stepSoundPlayed = false;
      }
      else
        this._stepSoundPlayed = false;
      // Flap sounds play only while the hero is on screen. ChangedFrameTo limits them to the
      // update where the frame changes, either to frame 1 of animations 2 and 6 or to frame 3 of
      // "flyTired".
      if (!this.self.IsInsideView(this.level))
        return;
      if ((this.animator.CurrentAnimation == 2 || this.animator.CurrentAnimation == 6) && this.animator.ChangedFrameTo(1))
      {
        this.PlayFlapSound();
      }
      else
      {
        if (!(this.animator.AnimationPlaying == "flyTired") || !this.animator.ChangedFrameTo(3))
          return;
        this.PlayFlapSound();
      }
    }

    /// <summary>
    /// Leaves a still snow track at the hero's feet and places up to three snowflakes. The track's
    /// frame speed is 0, so it shows frame 0, or frame 1 one pixel higher when the step fell on the
    /// hero's frame 6.
    /// </summary>
    private void CreateSnowTrace()
    {
      TextureSprite textureSprite = new TextureSprite(this._spriteHandler, "sprSnowTrack_8x2", 8, 2);
      textureSprite.SpriteRenderer.loadTexture();
      textureSprite.X = this.self.X;
      textureSprite.Y = this.self.Y - 18;
      textureSprite.setOriginBottom();
      TextureSpriteAnimator trackAnimator = new TextureSpriteAnimator(this._spriteHandler, 1);
      trackAnimator.setAnimationDetails(0, 2, 0, 0, 0.0f, -1, string.Empty, 0,  null);
      trackAnimator.setAnimation(0, false, 0);
      trackAnimator.CurrentFrame = 0;
      if (this.animator.CurrentFrame == 6)
      {
        --textureSprite.Y;
        trackAnimator.CurrentFrame = 1;
      }
      textureSprite.AddAnimator( new SnowTraceMovement(this.level, textureSprite));
      this.level.spriteLayer.AddSprite( textureSprite);
      // The pool is fetched from the level's shared pools under "snowflake", with size 50 and a
      // factory for new flakes. Any flake the pool doesn't supply is skipped.
      this.snowflakePool = this.level.sharedPools.Get<ReuseSprite>("snowflake", 50, new Func<Pool<ReuseSprite>, ReuseSprite>(this.level.effects.PremakeSnowFlake));
      for (int index = 0; index < 3; ++index)
      {
        Option<ReuseSprite> optionSprite = this.snowflakePool.PlaceParticle(this.self.X, this.self.Y - 19, (NonNull<SpriteList>) this.level.spriteLayer);
        if (optionSprite.HasValue)
        {
          SnowFlakeResettable snowFlake = optionSprite.Value.MustGetAnimator<SnowFlakeResettable>();
          // X is 0.5 plus a random amount, negated unless the hero is flipped. Y is a negated
          // random amount.
          Vector2 velocity = new Vector2(0.5f + Utility.Randomize(1f), -Utility.Randomize(1f));
          if (!this.self.IsFlipped)
            velocity.X = -velocity.X;
          snowFlake.SetVelocity(velocity);
        }
      }
    }

    public void SetFlapSounds(string[] newFlapSounds) => this.flapSounds = newFlapSounds;

    /// <summary>
    /// Replaces the step sound set together with the landing, kickoff, jump and spin-attack sounds.
    /// Omitted arguments reset those to their defaults rather than keeping the current ones.
    /// </summary>
    public void SetStepSounds(
      string[] newStepSounds,
      string landSound = "sndOtusLand",
      string kickoffSound = "kickoff",
      string jumpSound = "sndOtusJump",
      string spinSound = "sndSpinAttack")
    {
      this.stepSounds = newStepSounds;
      this.soundLand = landSound;
      this.soundKickoff = kickoffSound;
      this.soundJump = jumpSound;
      this.soundSpinAttack = spinSound;
    }

    public string[] GetStepSounds() => this.stepSounds;

    /// <summary>
    /// Nothing plays when no flap sounds are set. Otherwise a random flap sound at flapSoundVolume
    /// is layered with a feathers sound whose number is picked at random.
    /// </summary>
    public void PlayFlapSound()
    {
      if (this.flapSounds == null)
        return;
      string randomItem = this.flapSounds.GetRandomItem<string>();
      AudioManager.PlaySound("HeroFlapSound", randomItem, this.flapSoundVolume);
      string name = "sfx_fugl_feathers0" + (1 + Utility.Randomize(8)).ToString();
      AudioManager.PlaySound("HeroFlapUnder", name);
    }

    public void SetFlapSoundVolume(float flapVolume = -12f) => this.flapSoundVolume = flapVolume;

    /// <summary>
    /// Values of -99 or below clear the override, so footsteps fall back to the default-volume call
    /// in PlaySounds.
    /// </summary>
    public void SetStepSoundVolume(float stepVolume = -12f)
    {
      if ((double) stepVolume <= -99.0)
        this.stepSoundVolume = new float?();
      else
        this.stepSoundVolume = new float?(stepVolume);
    }

    /// <summary>
    /// Door transition handler. It reads the target map file and the newX/newY spawn point from the
    /// door's alterable values, then passes the door's sprite ID, the flying state and the carried
    /// sprite's ID (null when nothing is carried) to LevelCreator.MoveToMap. Missing keys throw
    /// from the dictionary lookups.
    /// </summary>
    protected void LoadGameplayScreen(object sender, EventArgs e)
    {
      Dictionary<string, int> alterableValues = this.currentDoor.AlterableValues;
      string alterableString = this.currentDoor.AlterableStrings["mapFileName"];
      string doorName = this.CarryingSprite != null ? this.CarryingSprite.spriteID :  null;
      LevelCreator.MoveToMap(alterableString, this.level.CurrentPlayerInfo, new int?(), new int?(alterableValues["newX"]), new int?(alterableValues["newY"]), this.currentDoor.spriteID, this.IsFlying, transitionType: Transitions.ColorFade, carryingSprite: doorName);
    }

    /// <summary>
    /// Marks the hero as exiting and closes the current screen. The loading screen that runs
    /// LevelCreator.MoveToMap is only opened from the screen's OnClose event, so the map change
    /// waits for the old screen to close. x and y become the spawn position, and hideOtus is passed
    /// on as hideMusic.
    /// </summary>
    public void MoveToMap(string mapName, int x, int y, bool hideOtus = false, float transitionSeconds = 1f)
    {
      System.Action showDelayedLoadingScreen =  (() =>
      {
        EventHandler<EventArgs> loaderTask =  ((o, e) => LevelCreator.MoveToMap(mapName, this.level.CurrentPlayerInfo, new int?(), new int?(x), new int?(y), transitionType: Transitions.ColorFade, transitionSeconds: transitionSeconds));
        LoadingScreen.Load(GameInfo.ScreenManager, loaderTask, true, hideMusic: hideOtus, suppressSound: (!this.ContinueMusicOnDeath));
      });
      this.isExiting = true;
      this.currentScreen.ExitScreen();
      this.currentScreen.OnClose += showDelayedLoadingScreen;
    }

    /// <summary>
    /// Same deferred pattern, but it loads a save with a circle fade.
    /// </summary>
    public void MoveToMap(SaveGameStructure saveGame)
    {
      System.Action showDelayedLoadingScreen =  (() =>
      {
        EventHandler<EventArgs> loaderTask =  ((o, e) => LevelCreator.MoveToMap(saveGame, transitionType: Transitions.CircleFade));
        LoadingScreen.Load(GameInfo.ScreenManager, loaderTask, true, suppressSound: (!this.ContinueMusicOnDeath));
      });
      this.isExiting = true;
      this.currentScreen.ExitScreen();
      this.currentScreen.OnClose += showDelayedLoadingScreen;
    }

    /// <summary>
    /// Hides every line in speedLineList without touching _speedLinesVisible; CheckSpeedlines sets
    /// that flag itself.
    /// </summary>
    public void HideSpeedlines()
    {
      foreach (SpeedlineMovement speedline in this.speedLineList)
        speedline.Hide();
    }

    /// <summary>
    /// Shows speed lines while breakSpeed is nonzero. The first nonzero call only resets the lines.
    /// Later calls set alpha to |breakSpeed|/24, capped at 0.5, and vertical speed to breakSpeed,
    /// capped at ±16. For breakSpeed 6 that gives alpha 0.25 and speed 6; for -24 it gives alpha
    /// 0.5 and speed -16. A zero speed hides the lines once.
    /// </summary>
    public void CheckSpeedlines(float breakSpeed)
    {
      if (Utility.Abs(breakSpeed) > 0.0)
      {
        float speedFactor = breakSpeed / 12f;
        float absSpeedFactor = Utility.Abs(speedFactor);
        if (!this._speedLinesVisible)
        {
          this._speedLinesVisible = true;
          foreach (SpeedlineMovement speedline in this.speedLineList)
            speedline.Reset();
        }
        else
        {
          float unclampedAlpha = absSpeedFactor * 0.5f;
          float alpha = Utility.Clamp(unclampedAlpha, 0.0f, 0.5f);
          float velocity = speedFactor * 12f;
          float clampedVelocity = Utility.Clamp(velocity, -16f, 16f);
          foreach (SpeedlineMovement t in this.speedLineList)
          {
            t.SetVelocityY(clampedVelocity);
            t.self.Alpha = alpha;
            t.self.Active = true;
          }
        }
      }
      else
      {
        if (!this._speedLinesVisible)
          return;
        this._speedLinesVisible = false;
        this.HideSpeedlines();
      }
    }

    /// <summary>
    /// Teleports out a carried sprite that has a PickUpNPC animator. Whenever something is carried,
    /// gravity's MaxHeight is also set to the hero's current Y.
    /// </summary>
    public void TeleportGunnerOut()
    {
      if (this.carryingSprite == null)
        return;
      PickUpNPC animator = this.carryingSprite.GetAnimator<PickUpNPC>();
      if (animator != null)
        animator.TeleportOutGunner(this.carryingSprite);
      this.gravity.MaxHeight = this.self.Y;
    }

    /// <summary>
    /// The carried item's SpecialAction decides whether it is then thrown with direction. Nothing
    /// happens without a carried PickUpItem.
    /// </summary>
    private void UseItemSpecial()
    {
      bool shouldThrow = true;
      if (this.carryingSprite == null)
        return;
      Option<PickUpItem> optionAnimator = this.carryingSprite.TryGetAnimator<PickUpItem>();
      if (!optionAnimator.HasValue)
        return;
      shouldThrow = optionAnimator.Value.SpecialAction();
      if (!shouldThrow)
        return;
      this.Throw(true);
    }

    /// <summary>
    /// With mouse control, hasShot is cleared first. The loop acts on the first animator of a
    /// handled kind and stops. A PickUpNPC is dropped, but only while hasShot is false. A
    /// PickUpItem is thrown unless it has DontDrop. An ICarryItem is thrown and removed.
    /// </summary>
    public void Throw(bool dropWithDirection)
    {
      if (Input.mouseControl)
        this.hasShot = false;
      if (this.carryingSprite == null)
        return;
      this.level.TooltipCheck("throw");
      foreach (SpriteAnimator spriteAnimator in this.carryingSprite.SpriteAnimators)
      {
        if (!this.hasShot && spriteAnimator is PickUpNPC pickUpNpc)
        {
          pickUpNpc.DropNow();
          this.PlayThrowAnimation();
          pickUpNpc.dropWithDirection = dropWithDirection;
          // With the mouse, the caller's dropWithDirection stands. Otherwise the right stick
          // decides, and pushing it past length 0.5 makes the drop directional.
          if (Input.mouseControl)
            break;
          if ((double) this.input.RightThumbstick.Length() > 0.5)
          {
            pickUpNpc.dropWithDirection = true;
            break;
          }
          pickUpNpc.dropWithDirection = false;
          break;
        }
        if (spriteAnimator is PickUpItem pickUpItem)
        {
          if (!pickUpItem.DontDrop)
          {
            Rad throwAngle = this.GetThrowAngle();
            pickUpItem.Throw( throwAngle);
            // Items with a positive SpeedMax get the throw animation; others get the flying
            // animation.
            if ((double) pickUpItem.SpeedMax > 0.0)
            {
              this.PlayThrowAnimation();
              break;
            }
            this.PlayFlyingAnimation();
            break;
          }
          break;
        }
        if (spriteAnimator is ICarryItem icarryItem)
        {
          Rad throwAngle = this.GetThrowAngle();
          icarryItem.Throw( throwAngle);
          this.RemoveCarriedItem();
          this.PlayThrowAnimation();
          break;
        }
      }
    }

    /// <summary>
    /// Returns the angle from the centre of the hero's collision box to the adjusted mouse
    /// position, which item throws use whatever the control mode.
    /// </summary>
    public Rad GetThrowAngle()
    {
      Vector2 adjustedMousePos = Input.adjustedMousePos;
      Vector2 heroCenter = Utility.AsVector2(this.self.collisionRect.Center);
      return new Rad(Geometry.PointDirection(heroCenter, adjustedMousePos));
    }

    /// <summary>
    /// Returns the carried sprite as a TextureSprite when a PickUpNPC or PickUpItem was dropped. It
    /// returns null when nothing was carried, when only an ICarryItem was thrown, or when the
    /// sprite isn't a TextureSprite. The NPC pass runs only while hasShot is false, but the item
    /// pass always runs, so animators of both kinds can act.
    /// </summary>
    public TextureSprite Drop()
    {
      if (Input.mouseControl)
        this.hasShot = false;
      Sprite sprite =  null;
      if (this.carryingSprite != null)
      {
        if (!this.hasShot)
        {
          foreach (SpriteAnimator spriteAnimator in this.carryingSprite.SpriteAnimators)
          {
            if (spriteAnimator is PickUpNPC pickUpNpc)
            {
              pickUpNpc.DropNow();
              pickUpNpc.dropWithDirection = false;
              sprite = this.carryingSprite;
              break;
            }
          }
        }
        foreach (SpriteAnimator spriteAnimator in this.carryingSprite.SpriteAnimators)
        {
          if (spriteAnimator is PickUpItem pickUpItem)
          {
            pickUpItem.DropNow(true);
            sprite = this.carryingSprite;
            break;
          }
          if (spriteAnimator is ICarryItem icarryItem)
          {
            Rad throwAngle = this.GetThrowAngle();
            icarryItem.Throw( throwAngle);
            this.carryingSprite =  null;
            this.RemoveCarriedItem();
            break;
          }
        }
      }
      return sprite as TextureSprite;
    }

    /// <summary>
    /// Runs as the loading task started by RestartLevel. Without a checkpoint save, a new game is
    /// created in the current save slot. Otherwise the checkpoint's death count goes up by one and
    /// it is reloaded with a circle fade, keeping the music when ContinueMusicOnDeath is set.
    /// </summary>
    public void LoadGameOverScreen(object sender, EventArgs e)
    {
      if (!this.ContinueMusicOnDeath)
        AudioManager.StopAllSounds();
      if (GameInfo.LastCheckPointSave == null)
      {
        int saveSlot = this.level.CurrentPlayerInfo.saveSlot;
        LevelCreator.CreateNewGame(saveSlot);
      }
      else
      {
        ++GameInfo.LastCheckPointSave.numberOfDeaths;
        SaveGameStructure lastCheckPointSave = GameInfo.LastCheckPointSave;
        bool suppressSound = this.ContinueMusicOnDeath;
        LevelCreator.MoveToMap(lastCheckPointSave, transitionType: Transitions.CircleFade, continueMusic: suppressSound);
      }
    }

    /// <summary>
    /// Does nothing while flight is unavailable or delayed. PullDelay takes MaxPull's old value
    /// before MaxPull is zeroed below, and each call adds 0.5 to jumpDelay.
    /// </summary>
    public void StartFlight()
    {
      if (!this.CanFly || this.flightDelay > 0)
        return;
      this.gravity.PullDelay = this.gravity.MaxPull;
      // Wing dust is only placed when owlTemple is set and force exceeds 1. Ground at the feet
      // gets dust at once. Otherwise the start row depends on which probe below hit, and the loop
      // steps 2 pixels at a time for up to 16 pixels. With ground 16 below, for example, the scan
      // starts at Y and checks Y+2 through Y+16.
      if (this.enableWingDust && this.owlTemple && (double) this.gravity.force > 1.0)
      {
        int y = -1;
        bool foundGround = false;
        if (this.level.col.IsObstacleTile(this.self.X, this.self.Y))
        {
          y = this.self.Y;
          this.CreateFlappingDust(this.self.X, y);
          foundGround = true;
        }
        else if (this.level.col.IsObstacleTile(this.self.X, this.self.Y + 16))
          y = this.self.Y;
        else if (this.level.col.IsObstacleTile(this.self.X, this.self.Y + 32))
          y = this.self.Y - 16;
        int probedDistance = 0;
        while (!foundGround && probedDistance < 16)
        {
          y += 2;
          probedDistance += 2;
          if (this.level.col.IsObstacleTile(this.self.X, y))
          {
            foundGround = true;
            this.CreateFlappingDust(this.self.X, y);
          }
        }
      }
      // The take-off sound, animation 31 and zeroed force only happen on the change into flight.
      // The animation is skipped during stun or dive moves.
      if (!this.IsFlying)
      {
        this.gravity.force = 0.0f;
        if (!this.IsFlying)
        {
          this.TakeOffSound();
          if (!this.StunMove.active && !this.DiveMove.active)
            this.SetAnim(31, true);
        }
        this.IsFlying = true;
        this.flappedWings = true;
      }
      this.jumpDelay += 0.5f;
      this.gravity.MaxPull = 0.0f;
      this.isHovering = false;
    }

    protected void CheckHeroDeath(Sprite parent)
    {
    }

    /// <summary>
    /// Copies the current attack, defence, run speed and fire rate from GameInfo into the hero.
    /// </summary>
    public void SetStats()
    {
      this.currentAttack = GameInfo.currentAtk;
      this.currentDefence = GameInfo.currentDef;
      this.maxRunningSpeed = GameInfo.maxRunSpeed;
      this.fireRate = GameInfo.currentFireRate;
    }

    /// <summary>
    /// restartedLevel makes this run once per hero, and it is skipped while the main frame is
    /// exiting. The screen exits with zero transition-off time and TextureHandler.Reloading set,
    /// then the loading screen runs LoadGameOverScreen.
    /// </summary>
    public void RestartLevel()
    {
      if (this.level.MainGameFrame.IsExiting || this.restartedLevel)
        return;
      this.inputDisabled.AddRequest("restarting");
      TextureHandler.Reloading = true;
      this.currentScreen.transitionType = Transitions.ColorFade;
      this.inputDisabled.AddRequest("restarting");
      this.currentScreen.TransitionOffTime = TimeSpan.Zero;
      this.currentScreen.ExitScreen();
      LoadingScreen.Load(this.screenManager, new EventHandler<EventArgs>(this.LoadGameOverScreen), true, suppressSound: (!this.ContinueMusicOnDeath));
      this.restartedLevel = true;
    }

    /// <summary>
    /// Uses the first item whose name matches and decrements its quantity only when it is above
    /// zero. Returns the quantity after that, or 0 when no item matches or none is left.
    /// </summary>
    public int TryUseItem(string itemName, int itemIndex)
    {
      int quantityLeft = 0;
      for (int index = 0; index < this.level.CurrentPlayerInfo.CurrentItems.Count; ++index)
      {
        if (this.level.CurrentPlayerInfo.CurrentItems[index].itemName == itemName)
        {
          CurrentItemData currentItem = this.level.CurrentPlayerInfo.CurrentItems[index];
          if (currentItem.quantity > 0)
          {
            this.UseItem(itemName);
            --currentItem.quantity;
          }
          quantityLeft = currentItem.quantity;
          break;
        }
      }
      return quantityLeft;
    }
  }
}
