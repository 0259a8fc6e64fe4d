/*
 * Drives a rotating turret enemy that aims at a target sprite (the hero when Target is null),
 * draws a red aiming laser and fires fast beam projectiles. The private State setter does the
 * entry work for each mode, such as animation, delay, turn speed and sounds, and Update then runs
 * the per-frame logic for whichever mode is current. Scripts steer it through public calls such as
 * AimForHero, TurnOn, TurnOff, Fire and PlayAlarm. Each fired HyperBeam takes the turret's rock
 * pool, island destroyer list, cantCollideRect and, in cutscenes, its collision rect. The beam
 * then moves and tests collisions on its own until it hits something and destroys itself.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using Color = Microsoft.Xna.Framework.Color;
using Math = System.Math;
using Option = GamedevUtility.Option;
using Rad = GamedevUtility.Rad;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.EnemyMovements {
  public class SuperTurret : SpriteAnimator {
    /// <summary>
    /// Turret modes. The State setter does entry work for every value except TurnedOff; TurnOff
    /// does that mode's setup itself.
    /// </summary>
    enum Action {
      ManualControl,
      Automatic,
      Firing,
      HeroOutOfRange,
      Stirring,
      Alarm,
      TurnedOff
    }

    /// <summary>
    /// Projectile animator attached to the sprite that CreateBeam builds. Each Update moves it by
    /// moveVector, sampling collisions along the way, and on any hit it spawns impact effects and
    /// destroys its own sprite.
    /// </summary>
    public class HyperBeam : SpriteAnimator {
      readonly List<IslandDestroyerWhole> islandDestroyers;
      readonly SuperTurret superTurret;
      readonly ItemMovements.HitlinesCreator hitlineCreator;
      Vector2 moveVector, checkVector;
      /// <summary>
      /// Only filled when the turret's CutsceneCollision is true at construction. When present, the
      /// beam checks samples outside the camera view and counts only tile hits inside this
      /// rectangle.
      /// </summary>
      Option<Rectangle> cutsceneCollisionRect;
      /// <summary>
      /// Float position kept apart from the sprite's integer position so sub-pixel steps
      /// accumulate; the sprite gets the floored value each frame. totalDistanceMoved spans all
      /// frames: the first 16-unit step gives 16 and the second gives 32, so the non-tile Collision
      /// check starts from the second step.
      /// </summary>
      float x, y, totalDistanceMoved;
      bool playedSwooshSound;

      Pool<ReuseSprite> rockPool;
      public List<DestructibleDreadnoughtPart> DreadnoughtParts;

      /// <summary>
      /// angle is the barrel direction in radians (CreateBeam passes self.angle plus 90 degrees),
      /// and speed is units per frame. With speed 100, moveVector has length 100 and checkVector
      /// has length 16.
      /// </summary>
      public HyperBeam( Level level, TextureSprite self, int speed, float angle, SuperTurret turret )
          : base( level, self ) {
        superTurret = turret;
        islandDestroyers = turret.islandDestroyers;
        rockPool = turret.rockPool;
        if ( turret.CutsceneCollision ) {
          cutsceneCollisionRect = turret.cutsceneCollisionRect;
        }

        moveVector = Geometry.ToVector( speed, angle );
        checkVector = Geometry.ToVector( 16, angle );
        hitlineCreator = ItemMovements.HitlinesCreator.GetOrNew( level );
        x = self.X;
        y = self.Y;
        // Keeps Update running while the beam is outside the camera, which the skip-ahead loop
        // below relies on.
        self.UpdateOffscreen = true;
      }

      public override void Update( Sprite parent ) {
        base.Update( parent );
        if ( !active ) {
          return;
        }

        var hitSomething = false;
        var hitTile = false;
        var hitEnemy = false;
        var hitHero = false;

        var phasedThroughViewRect = false;

        // Step the beam forward in 16-unit checks until it reaches the camera view, so a shot
        // fired from off screen does not spend frames crossing empty space. The view bounds on the
        // far side in the travel direction stop the loop once the beam has passed the view.
        while ( !level.cam.IsInCurrentView( ( int )x, ( int )y ) &&
                ( checkVector.X >= 0 ? x < level.cam.ViewRect.Right : x > level.cam.ViewRect.Left ) &&
                ( checkVector.Y >= 0 ? y < level.cam.ViewRect.Bottom : y > level.cam.ViewRect.Top ) ) {
          x += checkVector.X;
          y += checkVector.Y;
          phasedThroughViewRect = true;
        }

        // Back up by the sprite width (19 for the sprite CreateBeam uses) against the travel
        // direction, so this frame's first in-view samples begin just before the view edge rather
        // than past it.
        if ( phasedThroughViewRect ) {
          var initVector = -Vector2.Normalize(checkVector) * this.self.Width;
          x += initVector.X;
          y += initVector.Y;
        }

        // Candidate enemies are fetched once per frame, from a box spanning one frame of travel
        // starting at the collision rect's corner, instead of once per sample.
        Rectangle beamRect = new Vector2(self.collisionRect.X, self.collisionRect.Y).WithBounds( ( int )moveVector.X, ( int )moveVector.Y );
        var closeEnemies = level.enemySearcher.GetCloseSprites( beamRect );

        // Counts only this frame's travel. Because of the 0.1 tolerance, a beam moving straight
        // along one axis does not loop forever on the zero axis.
        var distanceTraveled = new Vector2( 0, 0 );
        // A frame moves the beam by moveVector, sampled in 16-unit checkVector steps. With speed
        // 100 that gives about six checks per frame. Checks continue while either axis is still
        // short of the target, so a beam moving along one axis is still checked.
        while ( Math.Abs( distanceTraveled.X ) < Math.Abs( moveVector.X ) - 0.1f ||
                Math.Abs( distanceTraveled.Y ) < Math.Abs( moveVector.Y ) - 0.1f ) {
          // The hero is tested before each step, and in cutscene mode too. A hit stops the loop
          // before the beam moves any further.
          var heroCollision = CheckHeroCollision();
          if ( heroCollision.HasValue ) {
            hitHero = true;
            hitSomething = true;
            break;
          }

          x += checkVector.X;
          y += checkVector.Y;

          distanceTraveled.X += checkVector.X;
          distanceTraveled.Y += checkVector.Y;
          totalDistanceMoved += checkVector.Length();

          // Off-screen samples still advance the beam but cannot hit anything, unless a cutscene
          // rect is in use.
          if ( !level.cam.IsInCurrentView( ( int )x, ( int )y ) && !cutsceneCollisionRect.HasValue ) {
            continue;
          }

          if ( cutsceneCollisionRect.HasValue == false ) {
            // hitSomething is assigned here, not ORed, which is sound because the loop breaks as
            // soon as it turns true. hitEnemy comes from Collision, the broader IsObstacle test,
            // and later selects the dreadnought part checks.
            hitSomething = hitTile = TileCollision( x, y );

            if ( !hitTile && totalDistanceMoved > 20 ) {
              hitSomething = hitEnemy = Collision( x, y );
            }

            // Every candidate whose rect holds the sample is hurt for 20, so one step can damage
            // several enemies. The beam stops only if some HurtEnemy call returns true.
            foreach ( var enemy in closeEnemies ) {
              if ( enemy.collisionRect.Contains( ( int )x, ( int )y ) ) {
                var enemyMovement = enemy.MustGetAnimator<BaseEnemyMovement>();
                hitSomething |= enemyMovement.HurtEnemy( 20, "HyperBeam", this );
              }
            }
          }
          else {
            // In cutscene mode, enemies and the broader obstacle test are ignored. Only obstacle
            // tiles inside the cutscene rect stop the beam.
            if ( cutsceneCollisionRect.Value.Contains( ( int )x, ( int )y ) ) {
              hitSomething = hitTile = TileCollision( x, y );
            }
          }

          if ( hitSomething ) {
            break;
          }

        }

        // The sprite is moved even on a hit, so the effects below, which read self.X and self.Y,
        // appear at the impact point.
        self.SetPosition( Utility.Floor( x ), Utility.Floor( y ) );
        if ( !hitSomething ) {
          return;
        }

        // A tile hit blows up every island destroyer whose first defined rectangle overlaps the
        // beam sprite. If any did, the rock burst is skipped.
        var hitIslandDestroyer = false;
        if ( hitTile ) {
          foreach ( var islandDestroyer in islandDestroyers ) {
            if ( !self.Intersects( islandDestroyer.self.definedRectangles[0] ) ) {
              continue;
            }

            hitIslandDestroyer = true;
            islandDestroyer.BlowUp();
          }
        } else if ( hitEnemy ) {
          // Each dreadnought part gets the impact position and does its own hit test.
          if ( DreadnoughtParts != null ) {
            foreach ( var part in DreadnoughtParts ) {
              part.CheckCollision( self.Position );
            }
          }
        } else if ( hitHero ) {
          level.heroMove.HurtPlayer( 10000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false );
        }

        // Up to 15 rocks come from the shared pool of 75. A placement that returns no value, as
        // when the pool is exhausted, is simply skipped.
        if ( !hitIslandDestroyer ) {
          for ( var i = 0; i < 15; i++ ) {
            var rockOption = rockPool.PlaceParticle( self.Pos, self.Layer );
            if ( !rockOption.HasValue ) {
              continue;
            }

            var rock = rockOption.Value.MustGetAnimator<IslandRockParticle>();
            rock.SetVelocity( 20 + Utility.Randomize( 10f ), Geometry.Rad( self.angle + 180 + 30 - Utility.Randomize( 60f ) ) );
          }
        }

        // Impact feedback: a 20-frame camera shake, a white screen flash, and two explosion
        // sprites. Each explosion is removed by a LightweightAnimatorDestroyer once its frame
        // count (8 and 18) has played.
        var zoomSpeed = 0.02f;
        var shakeDuration = 20;
        level.cam.SetWildShake( shakeDuration, 1.5f, 3, null );
        level.MainGameFrame.SetScreenFlashEffect( Color.White, 1f, zoomSpeed );
        var explosion = TextureSprite.CreateSprite( level, "Effects\\fireSpread_56x114_strip8", 56, 114, self.X, self.Y, level.spriteLayer );
        explosion.origin = new Vector2( 56, 57 );
        var newPos = Utility.AsVector2( explosion.Position );
        explosion.SetPosition( newPos );
        explosion.angle = self.angle + Geometry.Rad( 90 );
        var eAnimator = new LightweightAnimator( level, explosion, 8, 0.06f, false, true );
        explosion.AddAnimator( eAnimator );
        explosion.AddAnimator( new LightweightAnimatorDestroyer( level, explosion, eAnimator, 8 ) );
        explosion.zOrder = 10000000;

        var sloobSplosion = TextureSprite.CreateSprite( level, "Effects\\explosionCloud_104x128_strip18", 104, 128, self.X, self.Y, level.spriteLayer );
        sloobSplosion.setOriginBottom();
        sloobSplosion.angle = self.angle;
        var sloobAnimator = new LightweightAnimator( level, sloobSplosion, 18, 0.06f, false, true );
        sloobSplosion.AddAnimator( sloobAnimator );
        sloobSplosion.AddAnimator( new LightweightAnimatorDestroyer( level, sloobSplosion, sloobAnimator, 18 ) );
        sloobSplosion.zOrder = 10000000;
        hitlineCreator.PutSpriteOnLayer( this.self.X, this.self.Y, this.level.spriteLayer, 4 );
        // Destroyed only after the effects above have read the sprite's position and angle.
        this.self.destroy();
        AudioManager.PlaySound( "HyperBeamImpact", "Dreadnoughtsplosion" );
        // Stops the "incoming" sound started during charging or by PlayIncomingSound.
        AudioManager.stopSound( "incoming" );
      }

      /// <summary>
      /// Builds a box from the current point with checkVector's floored components as its width and
      /// height. The returned Point carries no position and only signals that a hit happened.
      /// </summary>
      Point? CheckHeroCollision() {
        Rectangle beamBox = new Rectangle(
            Utility.Floor( x ),
            Utility.Floor( y ),
            Utility.Floor( checkVector.X ),
            Utility.Floor( checkVector.Y ) );

        Rectangle rect = level.hero.collisionRect;
        // Inflating by 5 on each side makes the hero rect 10 units wider and 10 taller.
        rect.Inflate( 5, 5 ); // Widen the hit area a bit, make the beam feel deadlier.
        return rect.Intersects( beamBox ) ?
            new Point( 0, 0 )
            : null;
      }

      /// <summary>
      /// True only for an obstacle point outside the turret's cantCollideRect. The float
      /// coordinates are truncated to ints first.
      /// </summary>
      bool Collision( Vector2 pos ) {
        int x = ( int )pos.X;
        int y = ( int )pos.Y;

        if ( !level.col.IsObstacle( x, y ) ) {
          return false;
        }

        return !superTurret.cantCollideRect.Contains( x, y );
      }

      bool Collision( float x, float y ) {
        return Collision( new Vector2( x, y ) );
      }

      /// <summary>
      /// Same as Collision, but uses the tile-only obstacle test.
      /// </summary>
      bool TileCollision( Vector2 pos ) {
        int x = ( int )pos.X;
        int y = ( int )pos.Y;

        if ( !level.col.IsObstacleTile( x, y ) ) {
          return false;
        }

        return !superTurret.cantCollideRect.Contains( x, y );
      }

      bool TileCollision( float x, float y ) {
        return TileCollision( new Vector2( x, y ) );
      }
    }

    /// <summary>
    /// Handed to beams only when CutsceneCollision is set.
    /// </summary>
    readonly Rectangle cutsceneCollisionRect;
    /// <summary>
    /// Points inside this rectangle never count as collisions for the laser or the beam.
    /// </summary>
    readonly Rectangle cantCollideRect;
    readonly TextureSprite chargeEffect;
    readonly TextureSprite laserDot;
    readonly TextureSprite laser;
    /// <summary>
    /// Shared pool of 75 rock particle sprites, passed by reference to every beam.
    /// </summary>
    readonly Pool<ReuseSprite> rockPool;
    readonly ShakerMovement shakeMove;

    /// <summary>
    /// Frame countdown reused by every mode with a different meaning; each State assignment resets
    /// it.
    /// </summary>
    int delay;
    /// <summary>
    /// Counts consecutive frames in which PositionLaser drew the laser. It is reset to 0 whenever a
    /// frame passes without it.
    /// </summary>
    int laserTimer;
    int stirTimer;
    /// <summary>
    /// laserFlashFrequency is the length of the current flash cycle in frames, and laserFlashDelay
    /// counts down within that cycle.
    /// </summary>
    int laserFlashDelay;
    int laserFlashFrequency;
    float stirRange;
    float baseAngle;
    int aimDelay;
    /// <summary>
    /// angleFactor runs from 0 to 1 at 0.01 per frame, so a swing takes about 100 frames; a value
    /// of 1 or more means no swing is in progress. The swing advances only in ManualControl and
    /// TurnedOff.
    /// </summary>
    float origAngle, targetAngle, angleFactor = 1;  // Used for the Tween.
    bool isFirstShot = true;
    /// <summary>
    /// Angular velocity of the idle sweep in HeroOutOfRange.
    /// </summary>
    Rad velocity;
    List<IslandDestroyerWhole> islandDestroyers;
    /// <summary>
    /// Most recent beam sprite, used by FocusCameraOnBullet.
    /// </summary>
    TextureSprite lastBullet;

    /// <summary>
    /// The hero's collision rect must overlap this for CanShoot, unless IgnoreRange is set.
    /// </summary>
    Rectangle attackRect;
    /// <summary>
    /// Set by PositionLaser and cleared at the start of each Update. If it is still false at the
    /// end of Update, the laser is hidden.
    /// </summary>
    bool laseredThisTick;
    /// <summary>
    /// Frames left with the sprite's shader effect on.
    /// </summary>
    int flashDelay;
    Action currentState;

    public Sprite Target { get; set; }
    public bool UpsideDown { get; set; }
    public float TargetAngle { get; set; }
    public float TurnSpeed { get; set; }
    public int DelayTime { get; set; }

    public List<DestructibleDreadnoughtPart> DreadnoughtParts { get; set; }

    /// <summary>
    /// Assigning a state re-runs its entry work even when the value is unchanged, so setting the
    /// same state again resets delay, restarts animations and replays sounds.
    /// </summary>
    Action State {
      get {
        return currentState;
      }

      set {
        currentState = value;

        switch ( currentState ) {
          case Action.Automatic:
            self.Animator.PlayAnimation( 0 );
            delay = 60;
            TurnSpeed = 0.2f;
            break;

          case Action.ManualControl:
            self.Animator.PlayAnimation( 0 );
            TurnSpeed = 0.01f;
            break;

          case Action.Firing:
            self.Animator.PlayAnimation( "charge" );
            AudioManager.PlaySound( "SuperTurretCharge", "sndGunCharge02" );
            delay = 90;
            break;

          case Action.HeroOutOfRange:
            self.Animator.PlayAnimation( 0 );
            laser.Alpha = 0;
            delay = 15 + Utility.Randomize( 10 );
            break;

          case Action.Stirring:
            AudioManager.PlaySound( "SuperTurretStirring", "crush", volume: 6 );
            AudioManager.PlaySound( "SuperTurretStirring2", "sndSteamShort", volume: 6 );
            flashDelay = 12;
            // The current angle is saved so it can be restored when stirring ends.
            baseAngle = self.angle;
            shakeMove.SetShake( 3, 3 );
            delay = 40;
            break;

          case Action.Alarm:
            AudioManager.PlaySound( "SuperTurretAlarm", "sndAlarm", volume: 6 );
            AudioManager.PlaySound( "SuperTurretAlarm2", "sndChargeShot" );
            self.Animator.PlayAnimation( "alarm" );
            delay = 60;
            TurnSpeed = 0.2f;
            break;
        }
      }
    }

    /// <summary>
    /// Setting false enters Automatic, which also resets delay to 60 and TurnSpeed to 0.2.
    /// </summary>
    public bool ManualControl {
      get {
        return State == Action.ManualControl;
      }

      set {
        if ( value ) {
          State = Action.ManualControl;
        } else {
          State = Action.Automatic;
        }
      }
    }

    public bool IgnoreCollisions { get; set; }
    public bool CutsceneCollision { get; set; }
    public bool IgnoreRange { get; set; }
    /// <summary>
    /// Compares the public TargetAngle, not the private swing target, within 0.01 radians.
    /// </summary>
    public bool ReachedTargetAngle => Utility.Abs( TargetAngle - self.angle ) < 0.01f;

    public void PlayAlarm() {
      State = Action.Alarm;
    }

    /// <summary>
    /// The sprite's angle convention is the barrel direction minus 90 degrees. CreateBeam,
    /// PositionLaser and MaintainChargeEffect add the 90 back.
    /// </summary>
    public SuperTurret( Level level, TextureSprite self, Rectangle attackRect, Rectangle cantCollideRect,
        Rectangle cutsceneCollisionRect )
        : base( level, self ) {
      this.attackRect = attackRect;
      this.cantCollideRect = cantCollideRect;
      this.cutsceneCollisionRect = cutsceneCollisionRect;

      self.setOriginMiddle();
      self.SetOriginY( 37 );
      self.SetOriginX( ( int )self.origin.X - 4 );
      self.CreateAnimations( level, 6 );
      // Animation 0 is the unnamed idle loop. "charge" has 16 frames, so the frame-12 sound in
      // Firing plays shortly before the shot.
      self.DefineAnimation( 1, -1, 0, 0.12f, -1, "" );
      self.DefineAnimation( 8, 0, 0, 0.09f, -1, "reload" );
      self.DefineAnimation( 16, 0, 0, 0.06f, -1, "charge" );
      self.DefineAnimation( 7, 0, 0, 0.09f, -1, "shoot" );
      self.DefineAnimation( 8, 3, 2, 0.09f, -1, "alarm" );
      self.DefineAnimation( 2, 0, 0, 0.09f, -1, "alarmEnd" );

      laser = TextureSprite.CreateSprite( "white", 3, 3, self.X, self.Y, "laserLayer", level );
      // With origin (0,16) the laser extends from its position along its angle. Its width is set
      // every frame to the laser length.
      laser.origin = new Vector2( 0, 16 );
      laser.TexRenderer.SourceRect = new Rectangle( 0, 0, 32, 32 );
      laser.Alpha = 0.8f;
      laser.Tint = new Color( 255, 0, 0 );

      laserDot = TextureSprite.CreateSprite( "whiteDot", 8, 8, self.X, self.Y, "laserLayer", level );
      laserDot.setOriginMiddle();
      laserDot.spriteID = "LaserDot";
      laserDot.Alpha = 0.8f;
      laserDot.Tint = new Color( 255, 0, 0 );

      chargeEffect = TextureSprite.CreateSprite( level, "Effects\\sprConvergeBeamLoop_70x72_strip13", 70, 72, self.X, self.Y, self.Layer, true );
      chargeEffect.setOriginMiddle();
      chargeEffect.SetOriginX( 0 );
      chargeEffect.AddOriginY( 8 );
      chargeEffect.Alpha = 0;
      chargeEffect.CreateAnimations( level, 1 );
      chargeEffect.DefineAnimation( 13, -1, 7, 0.06f, -1, "" );
      chargeEffect.Animator.PlayAnimation( 0 );

      shakeMove = new ShakerMovement( level, self );
      shakeMove.AddTo( self );

      TurnSpeed = 0.2f;
      DelayTime = 150;
      // The setter plays animation 0 through self.Animator, so this has to come after
      // CreateAnimations.
      State = Action.Automatic;
      rockPool = Pool.SharedSprites<IslandRockParticle>(
        "islandRockParticle", this.level, 75, "Levels\\Strato\\fallingRockSmall_28x22_strip6",
        28, 22 );
      self.Shader = new FullColorShader(this._spriteHandler);
      self.Shader.LoadEffect();
    }

    public override void LoadAdditionalContent()
    {
      base.LoadAdditionalContent();
      // Collected here, after level content is loaded. Beams copy this list reference when they
      // are created.
      islandDestroyers = level.interactiveObjectList.OfType<IslandDestroyerWhole>().ToList();
    }

    /// <summary>
    /// Update does nothing until this has been called.
    /// </summary>
    public void Activate() {
      active = true;
    }

    /// <summary>
    /// Aims at the hero's position and starts a swing from the current angle. The swing only moves
    /// the turret while the mode is ManualControl or TurnedOff.
    /// </summary>
    public void AimForHero() {
      TargetAngle = Geometry.PointDirection( self.Position, level.hero.Position ) - Geometry.Rad( 90 );
      targetAngle = TargetAngle;
      origAngle = self.angle;
      aimDelay = 120;
      angleFactor = 0;
    }

    public void Fire() {
      State = Action.Firing;
    }

    /// <summary>
    /// True from Shoot until the "shoot" animation gives way to "reload".
    /// </summary>
    public bool HasBullet() {
      return self.Animator.AnimationPlaying == "shoot";
    }

    public void FocusCameraOnBullet() {
      level.cam.setTarget( lastBullet );
      level.cam.lockX = true;
      level.cam.lockY = true;
    }

    /// <summary>
    /// The literal string "null" clears Target, so aiming and the laser fall back to the hero.
    /// </summary>
    public void SetTarget( string spriteName ) {
      if ( spriteName != "null" ) {
        var target = level.npcList[spriteName];
        Target = target;
      } else {
        Target = null;
      }
    }

    /// <summary>
    /// Stirring shakes the turret for 40 frames, then restores the saved angle and switches to
    /// ManualControl.
    /// </summary>
    public void TurnOn() {
      State = Action.Stirring;
      self.UpdateOffscreen = true;
    }

    /// <summary>
    /// The swing target becomes the previous swing's start angle. For example, after AimForHero
    /// swung from angle A to B, TurnOff swings back from the current angle toward A.
    /// </summary>
    public void TurnOff() {
      State = Action.TurnedOff;
      AudioManager.PlaySound( "SuperTurretTurnOff", "crush", volume: 6 );
      AudioManager.PlaySound( "SuperTurretTurnOff2", "sndSteamShort", volume: 6 );
      flashDelay = 12;
      shakeMove.SetShake( 3, 3 );
      self.Animator.setAnimation( 0 );
      targetAngle = origAngle;
      origAngle = self.angle;
      angleFactor = 0;
    }

    /// <summary>
    /// True when the hero is in attackRect, or always when IgnoreRange is set.
    /// </summary>
    bool CanShoot {
      get {
        return IgnoreRange || attackRect.Intersects( level.hero.collisionRect );
      }
    }

    public override void Update( Sprite parent ) {
      base.Update( parent );
      if (!active)
        return;

      laseredThisTick = false;
      // Starting from 12, the effect stays on for 11 frames and turns off on the frame the count
      // reaches 0.
      if ( flashDelay > 0 ) {
        flashDelay--;
        self.UseEffect = flashDelay > 0;
      }

      switch ( State ) {
        case Action.Automatic:
          // LockOnTarget may switch the mode to HeroOutOfRange. It never does so while IgnoreRange
          // is set, so the check below passes in both cases and the laser is still drawn on the
          // frame the turret leaves range.
          LockOnTarget();

          if ( !IgnoreRange || State != Action.HeroOutOfRange ) {
            PositionLaser();
            MaintainChargeEffect();

            // While the hero is in range, delay counts down to a shot: 60 frames after entering
            // Automatic. Any frame out of attackRect resets it to DelayTime (150 by default).
            if ( CanShoot ) {
              if ( delay > 0 ) {
                delay--;
                if ( delay == 0 ) {
                  State = Action.Firing;
                }
              }
            } else {
              delay = DelayTime;
            }
          }
          break;

        // The swing eases from origAngle toward targetAngle with a random one-unit jitter offset.
        // Every seventh tick it plays a move sound pitched by progress, and on completion it
        // shakes and plays a sound.
        case Action.ManualControl:
          if (angleFactor < 1) {
            angleFactor += 0.01f;
            self.angle = Tween.ByFunction( origAngle, targetAngle, angleFactor, Tween.EaseOutSine );
            self.Offset = 1 * Geometry.ToVector( 1, Geometry.Rad( Utility.Randomize( 360 ) ) );
            if (level.ticks % 7 == 0) {
              AudioManager.PlaySoundPitched( "SuperTurretMove", "crushSmall", angleFactor, 3 );
            }
            if (angleFactor >= 1) {
              shakeMove.SetShake( 3, 3 );
              AudioManager.PlaySound( "SuperTurretReachedTarget", "crushSmall", volume: 6 );
            }
          }
          break;

        // Same swing as ManualControl, but it also flashes the shader for 7 frames on arrival.
        case Action.TurnedOff:
          if (angleFactor < 1) {
            angleFactor += 0.01f;
            self.angle = Tween.ByFunction( origAngle, targetAngle, angleFactor, Tween.EaseOutSine );
            self.Offset = 1 * Geometry.ToVector( 1, Geometry.Rad( Utility.Randomize( 360 ) ) );
            if (level.ticks % 7 == 0) {
              AudioManager.PlaySoundPitched( "SuperTurretMove", "crushSmall", angleFactor, 3 );
            }
            if (angleFactor >= 1) {
              shakeMove.SetShake( 3, 3 );
              AudioManager.PlaySound( "SuperTurretReachedTarget", "crushSmall", volume: 6 );
              flashDelay = 7;
            }
          }
          break;

        // Sequence: "charge", then Shoot plays "shoot", then "reload", then back to Automatic.
        // animPlaying is read once per frame, so on the frame Shoot runs the laser is still
        // positioned and the shoot branch waits for the next frame.
        case Action.Firing: {
          string animPlaying = self.Animator.AnimationPlaying;

          if ( animPlaying == "charge" ) {
            LockOnTarget();

            if ( self.Animator.ChangedFrameTo(12) )
            {
              AudioManager.PlaySound("SuperTurretIncoming", "incoming", volume: 2 );
            }

            if ( self.Animator.AnimationFinished ) {
              Shoot();
            }
          }

          // The aiming laser shows only while charging. Once shooting starts it is hidden by the
          // end-of-Update reset.
          if ( animPlaying != "reload" && animPlaying != "shoot" ) {
            PositionLaser();
          }

          if ( animPlaying == "shoot" ) {
            LockOnTarget();
            if ( self.Animator.AnimationFinished ) {
              self.Animator.PlayAnimation( "reload" );
            }
          }

          // Reload ends either when its animation finishes or when the 90-frame delay from
          // entering Firing runs out. That delay only counts down during reload frames.
          if ( animPlaying == "reload" ) {
            if ( self.Animator.AnimationFinished ) {
              State = Action.Automatic;
            }

            if ( delay > 0 ) {
              delay--;
              if ( delay == 0 ) {
                State = Action.Automatic;
              }
            }
          }
          break;
        }

        // Idle sweep: the barrel direction (laserRad) swings between 0 and 180 degrees, leaning
        // toward the hero's side. The turret returns to Automatic as soon as the hero's direction
        // is strictly inside that span. The laser stays hidden because PositionLaser is not called
        // in this mode.
        case Action.HeroOutOfRange: {
          Rad range1 = Rad.FromDeg( 0 );
          Rad range2 = Rad.FromDeg( 180 );

          var heroRad = Rad.Direction( self.Position, level.hero.collisionRect.Center );
          var laserRad = new Rad( self.angle ) + Rad.FromDeg( 90 );

          var heroWithinRange = range1 < heroRad && heroRad < range2;
          if ( heroWithinRange ) {
            State = Action.Automatic;
            break;
          }

          // Whenever the countdown expires, a new random speed toward the hero's side is picked,
          // and the next pick is scheduled in random frames.
          delay--;
          if ( delay <= 0 ) {
            delay = 15 + Utility.Randomize( 20 );
            var randomMovement = 0.02f + Utility.Randomize( 0.04f );
            velocity = new Rad( heroRad > laserRad ? randomMovement : -randomMovement );
          }

          bool moveRight = heroRad > laserRad;
          // A constant 0.006 push toward the hero is added each frame on top of the random speed.
          velocity += new Rad( moveRight ? 0.006f : -0.006f );
          laserRad += velocity;

          // At either edge the angle is clamped and the velocity is made to point back inward,
          // scaled by 0.95, with a click. At the 180-degree edge a steam puff also appears up to
          // 20 units out along the sprite angle.
          if ( laserRad < range1 ) {
            laserRad = range1;

            if ( velocity < 0 ) {
              velocity *= -0.95f;
            } else {
              velocity *= 0.95f;
            }
            AudioManager.PlaySound( "SuperTurretReachedEdge", "click" );
          }
          if ( laserRad > range2 ) {
            laserRad = range2;

            if ( velocity > 0 ) {
              velocity *= -0.95f;
            } else {
              velocity *= 0.95f;
            }

            AudioManager.PlaySound( "SuperTurretReachedEdge", "click" );
            var dir = laserRad - Rad.FromDeg( 90 );
            var randomOffset = Geometry.ToVector( Utility.Randomize( 20f ), dir );
            Point particlePos = Utility.AsPoint( self.Pos + randomOffset );
            level.effects.CreateHitSteamEffect( particlePos.X, particlePos.Y, dir, 10, 1, 0, level.layerDictionary["aboveAboveLayer"], 99999 );
          }

          // Convert back from barrel direction to the sprite's angle convention.
          self.angle = laserRad - Rad.FromDeg( 90 );

          break;
        }

        // stirTimer is only decremented here, so the 40-frame delay governs how long stirring
        // lasts.
        case Action.Stirring:
          if ( stirTimer > 0 ) {
            stirTimer--;
          }
          if ( stirTimer == 0 && delay > 0 ) {
            delay--;
            if (delay == 0) {
              self.angle = baseAngle;
              State = Action.ManualControl;
            }
          }
          break;

        // Alarm plays "alarm", then "alarmEnd". On the first "alarmEnd" frame it shoots and
        // follows the beam with the camera. Shoot switches the animation to "shoot", so this
        // happens once, and the mode then stays Alarm while it keeps tracking.
        case Action.Alarm: {
          if ( delay > 0 ) {
            delay--;
          }

          TextureSpriteAnimator anim = self.Animator;
          string animPlaying = anim.AnimationPlaying;
          if ( animPlaying == "alarm" ) {
            if ( anim.AnimationFinished ) {
              anim.PlayAnimation( "alarmEnd" );
            }
          } else if ( animPlaying == "alarmEnd" ) {
            Shoot();
            FocusCameraOnBullet();
            AudioManager.stopSound( "sndAlarm" );
            AudioManager.stopSound( "sndChargeShot" );
            AudioManager.PlaySound( "SuperTurretShootAlarm", "chargedShotShort" );
            // Schedules PlayIncomingSound 10 units later through the base Delay.
            Delay( 10, PlayIncomingSound );
          }

          LockOnTarget();
          break;
        }
      }

      // When the laser is hidden, resetting laserTimer makes the next appearance start solid at
      // 0.8 before flashing again.
      if ( !laseredThisTick ) {
        laserTimer = 0;
        laser.Alpha = 0;
        laserFlashFrequency = 0;
      }

      // The dot's size follows the laser's alpha: 0.8 gives scale 1.6, and a hidden laser gives 0.
      laserDot.SetScale( 2 * laser.Alpha );
      laserDot.Alpha = 0.8f;

      // Fades the glow by 0.05 each frame. MaintainChargeEffect adds 0.1 up to 0.8 first, so in
      // Automatic the glow settles at 0.75.
      chargeEffect.Alpha = Utility.StepTowards( chargeEffect.Alpha, 0.05f );
    }

    /// <summary>
    /// The setter puts delay at 60, which is then overridden so the first shot comes after 90
    /// frames.
    /// </summary>
    public void StartAutomatic() {
      State = Action.Automatic;
      delay = 90;
    }

    public void ActivateAfterSkip() {
      self.UpdateOffscreen = true;
      StartAutomatic();
      TurnSpeed = 0.2f;

      // Requires an NPC named "LevelManager" carrying a LevelManagerPirateAttack animator.
      var levelManagerAnimation = level.npcList["LevelManager"].MustGetAnimator<LevelManagerPirateAttack>();
      levelManagerAnimation.PauseMusic();
    }

    public void PlayIncomingSound() {
      AudioManager.PlaySound( "SuperTurretPlayIncomingSound", "incoming", volume: 4 );
    }

    void MaintainChargeEffect() {
      // The glow sits 65 units out along the barrel.
      Vector2 barrelOffset = Geometry.ToVector( 65, self.angle + Geometry.Rad( 90 ) );
      Vector2 glowPos = Utility.AsVector2( self.Position ) + barrelOffset;
      chargeEffect.SetPosition( glowPos );
      chargeEffect.angle = self.angle + Geometry.Rad( 90 );

      chargeEffect.Alpha = Utility.StepTowards( chargeEffect.Alpha, 0.1f, 0.8f );
    }

    public void Shoot() {
      self.Animator.PlayAnimation( "shoot" );
      CreateBeam();
    }

    /// <summary>
    /// The beam sprite starts 60 units out along the barrel and is driven at 100 units per frame by
    /// its HyperBeam. DreadnoughtParts is shared by reference, not copied.
    /// </summary>
    public void CreateBeam() {
      string spriteName = "Levels\\DungeonPirate\\sprHyperBeam_19x112";
      var tSprite = TextureSprite.CreateSprite( spriteName, 19, 112, self.X, self.Y, "backLayer", level );
      tSprite.setOriginBottom();
      tSprite.angle = self.angle;

      float facingAngle = self.angle + Geometry.Rad( 90 );
      Vector2 createPos = Geometry.ToVector( 60, facingAngle );
      tSprite.SetPosition( Utility.AsVector2( self.Position ) + createPos );

      var beam = new HyperBeam( level, tSprite, 100, facingAngle, this );

      if ( DreadnoughtParts != null ) {
        beam.DreadnoughtParts = DreadnoughtParts;
      }

      tSprite.AddAnimator( beam );
      lastBullet = tSprite;
    }

    /// <summary>
    /// Turns toward the target by at most TurnSpeed radians per frame: 0.2 in Automatic and Alarm,
    /// 0.01 in ManualControl. A target outside the allowed arc switches the mode to HeroOutOfRange
    /// instead, unless IgnoreRange is set.
    /// </summary>
    void LockOnTarget() {
      Sprite target = Target ?? level.hero;
      float dirHero = Geometry.PointDirection( self.Position, target.collisionRect.Center ) -
                      Geometry.Rad( 90 );
      // Allowed arc in the sprite-angle convention: -120 to 90 degrees upright, or 60 to 355
      // degrees upside down. The range test is also run on dirHero plus 360 to cover the
      // wraparound.
      float start = UpsideDown ? Geometry.Rad( 90 ) - Geometry.Rad( 30 ) :
                                 -Geometry.Rad( 90 ) - Geometry.Rad( 30 );
      float end = UpsideDown ? Geometry.Rad( 270 ) + Geometry.Rad( 85 ) :
                               Geometry.Rad( 90 );

      if ( !IgnoreRange ) {
        bool inRange = Utility.IsWithinRange( dirHero, start, end ) ||
                       Utility.IsWithinRange( dirHero + Geometry.Rad( 360 ), start, end );
        if ( !inRange ) {
          State = Action.HeroOutOfRange;
          return;
        }
      }

      float distanceToAngle = dirHero - self.angle;
      float actualTurnSpeed = TurnSpeed;
      // Wraps the difference into (-180, 180] degrees to take the shorter way. For example, a
      // target at 350 degrees with the turret at 10 gives 340, which wraps to -20, so the turret
      // turns by -TurnSpeed.
      if ( distanceToAngle < 0 ) {
        distanceToAngle += Geometry.Rad( 360 );
      }
      if ( distanceToAngle > Geometry.Rad( 180 ) ) {
        distanceToAngle -= Geometry.Rad( 360 );
      }

      // Small remaining differences are closed exactly, so the turret lands on the target angle
      // instead of overshooting.
      if ( Utility.Abs( distanceToAngle ) > actualTurnSpeed ) {
        float adjust = actualTurnSpeed;
        if ( distanceToAngle < 0 ) {
          adjust = -actualTurnSpeed;
        }
        self.angle += adjust;
      } else {
        self.angle += distanceToAngle;
      }
    }

    /// <summary>
    /// Draws the laser from 56 units out along the barrel to the target's center, cut short at the
    /// first obstacle or enemy. It also handles the accelerating flash before a shot.
    /// </summary>
    void PositionLaser() {
      Sprite target = Target ?? level.hero;

      if ( !CanShoot ) {
        return;
      }

      // Flash timing: the first frame is solid at 0.8, and the second starts a 20-frame cycle.
      // Within a cycle, alpha fades by 1/(cycle - 1) per frame. When the cycle ends, a faded laser
      // pops back to 0.8 and the next cycle is 2 frames shorter: 20, 18, 16 and so on, down to 2.
      if ( laserTimer > 0 ) {
        if ( laserFlashFrequency > 0 ) {
          laserFlashDelay--;
          if ( laserFlashDelay == 0 ) {

            if ( !Utility.IsCloseTo( laser.Alpha, 0 ) ) {
              laser.Alpha = Utility.StepTowards( laser.Alpha, 1f / ( laserFlashFrequency - 1 ) ); // StepTowards approaches 0 here but never goes past it.
            } else if ( laser.Alpha < 0.8f ) {
              laser.Alpha = 0.8f;
            }

            int flashIncrement = 2;
            // The floor of 2 keeps the divisor laserFlashFrequency - 1 at 1 or more.
            laserFlashFrequency = Math.Max( laserFlashFrequency - flashIncrement, 2 );
            laserFlashDelay = laserFlashFrequency;

          } else {
            if ( !Utility.IsCloseTo( laser.Alpha, 0 ) ) {
              laser.Alpha = Utility.StepTowards( laser.Alpha, 1f / ( laserFlashFrequency - 1 ) ); // StepTowards approaches 0 here but never goes past it.
            }
          }
        } else {
          laserFlashFrequency = 20;
          laserFlashDelay = laserFlashFrequency;
        }

      } else {
        laser.Alpha = 0.8f;
      }

      float angleInRadians = self.angle + Geometry.Rad( 90 );
      float laserStartOffset = 56;
      Vector2 startPos = Geometry.ToVector( laserStartOffset, angleInRadians );
      laser.SetPosition( Utility.AsVector2( self.Position ) + startPos );
      laser.angle = Geometry.PointDirection( laser.Position, target.collisionRect.Center );

      float laserDistance = Geometry.PointDistance( laser.Position, target.collisionRect.Center );

      float laserLength = 0;

      int yDiff = target.collisionRect.Center.Y - laser.Y;
      int xDiff = target.collisionRect.Center.X - laser.X;

      Rectangle boundingRect = laser.Pos.WithBounds( xDiff, yDiff );
      var closeEnemies = level.enemySearcher.GetCloseSprites( boundingRect );

      bool collideLaser = false;

      // Marches in 16-unit steps, clamped to the target distance. For example, a distance of 50
      // gives lengths 16, 32, 48, 50. Samples outside the camera view are skipped.
      while ( laserLength < laserDistance ) {
        laserLength = Utility.StepTowards( laserLength, 16, laserDistance );

        Point searchPos = Utility.AsPoint( Geometry.ToVector( laserLength, laser.angle ) );
        searchPos.X += laser.Position.X;
        searchPos.Y += laser.Position.Y;
        if ( !level.cam.IsInCurrentView( searchPos.X, searchPos.Y ) ) {
          continue;
        }

        collideLaser = Collision( searchPos ) || HasEnemy( closeEnemies, searchPos );
        // On a hit, the march backs up 16 units and then steps 1 unit at a time until the hit
        // recurs, so the laser ends to within one unit of the obstacle.
        if ( collideLaser && !IgnoreCollisions ) {
          laserLength -= 16;

          Vector2 newSearch = Utility.AsVector2(laser.Position) + Geometry.ToVector( laserLength, laser.angle );
          var stepVector = Geometry.ToVector( 1, laser.angle );

          collideLaser = Collision( newSearch ) || HasEnemy( closeEnemies, newSearch );
          while ( !collideLaser || IgnoreCollisions ) {
            newSearch += stepVector;
            laserLength += 1;

            collideLaser = Collision( newSearch ) || HasEnemy( closeEnemies, newSearch );
          }

          break;
        }
      }
      // A laser that reaches the target without a hit has its length equal to the distance, and
      // the dot sits on the target's center.
      laser.Width = Utility.Floor( laserLength );
      laser.SetDestinationRectWidth( Utility.Floor( laserLength ) );

      Vector2 laserDotVec = Utility.AsVector2( laser.Position ) + Geometry.ToVector( laserLength, laser.angle );

      laserDot.SetPosition( laserDotVec );

      laseredThisTick = true;
      laserTimer++;
    }

    /// <summary>
    /// True only for an obstacle point outside cantCollideRect.
    /// </summary>
    bool Collision( Point pos ) {
      if ( !level.col.IsObstacle( pos.X, pos.Y ) ) {
        return false;
      }

      return !cantCollideRect.Contains( pos );
    }

    bool Collision( Vector2 pos ) {
      if ( !level.col.IsObstacle( ( int )pos.X, ( int )pos.Y ) ) {
        return false;
      }

      return !cantCollideRect.Contains( Utility.AsPoint( pos ) );
    }

    /// <summary>
    /// Scans only the nearby candidates from enemySearcher; the first sprite that reports the point
    /// colliding ends the scan.
    /// </summary>
    bool HasEnemy( FastClearList<Sprite> enemies, Point pt ) {
      foreach ( Sprite enemy in enemies ) {
        if ( enemy.CollidesWith( pt ) ) {
          return true;
        }
      }

      return false;
    }

    bool HasEnemy( FastClearList<Sprite> enemies, Vector2 pt ) {
      foreach ( Sprite enemy in enemies ) {
        if ( enemy.CollidesWith( pt ) ) {
          return true;
        }
      }

      return false;
    }
  }
}
