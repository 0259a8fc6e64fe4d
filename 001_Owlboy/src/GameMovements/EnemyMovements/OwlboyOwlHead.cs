/*
 * Runs a boss fight's head enemy as a per-frame state machine, together with two eye animators and
 * their fire particles. ThrowUp launches it from the owlboy sprite. PickUp or FireLasers(false)
 * makes it follow that sprite, and FireLasers(true) picks a laser or fire attack. ThrowAway flings
 * it until it hits a tile, where DestroyAndReset bursts it into debris. The head's Update drives
 * states and sound, while each Eye reads the head's attackMode in its own Update and reports back
 * through its ReadyToFire and active flags, which is how the head sees an attack end.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements {
  public class OwlboyOwlHead : SpriteAnimator {

    private readonly TextureSpriteAnimator anims;
    private readonly TextureSprite owlboy;
    /// <summary>
    /// When true, the floor dust under the head fades in at 0.02 alpha per frame, about 50 frames
    /// to full; ThrowAway and DestroyAndReset clear it.
    /// </summary>
    public bool FadeInDust;

    private readonly LightweightAnimator floorDust;
    private readonly BlendColorShader blend;
    private readonly FullColorShader flash;
    /// <summary>
    /// The left eye gates the head's attack loops: only its ReadyToFire and active flags are
    /// checked, and the right eye is driven in step with it.
    /// </summary>
    private readonly Eye left;
    private readonly Eye right;
    private readonly GameCue flameLoop;
    /// <summary>
    /// Picks the beam pattern: true gives 8 beams 45° apart, false gives 10 beams 36° apart. It
    /// flips after each laser volley and each fire spew, so indicators and the shots they preview
    /// share one setting.
    /// </summary>
    private bool otherShootConfig;

    private State CurrentState;
    private AttackMode attackMode;

    private Vector2 vel;
    private Vector2 pos;
    private Vector2 accel;
    private float flameVolumeRatio;

    private float shimmerAmount;
    private float blendAlpha;
    /// <summary>
    /// Frames the head hangs in place after ThrowAway before it falls; while this is above zero,
    /// UpdateFlashAndBlend shows the white flash shader.
    /// </summary>
    private int throwAwayDelay;
    /// <summary>
    /// Set when a laser volley or fire spew finishes; ThrowUp clears it.
    /// </summary>
    public bool IsAttackOver;
    /// <summary>
    /// Counts windup passes in a laser attack: even values place indicators and odd values fire.
    /// After the eye disarms, it decides whether to replay the shoot animation or end.
    /// </summary>
    private int laserShotCount;
    /// <summary>
    /// Frames spent in Charging before the fire attack starts; only the false branch of FireLasers
    /// reloads it, to 40.
    /// </summary>
    private int chargeDelay;

    public OwlboyOwlHead(Level level, TextureSprite self, TextureSprite owlboy) : base(level, self) {
      this.owlboy = owlboy;
      // Three animation slots, played by name below: idle, shoot and shootEnd. Frame 7 of shoot is
      // the windup frame both attacks key on.
      anims = new TextureSpriteAnimator(level, self, 3) {active = true};
      anims.setAnimationDetails(0, 1, 0, 0, 0.12f, "idle");
      anims.setAnimationDetails(1, 9, 0, 6, 0.12f, 2, "shoot");
      anims.setAnimationDetails(2, 1, 0, 0, 0.12f, 0, "shootEnd");
      self.AddAnimator(anims);

      var leftEye = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.Layer);
      var rightEye = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.Layer);
      // The eyes follow the head's sprite at 25 px to each side and 75 px up, which the bottom
      // origin set below places on the upper part of the head.
      left = new Eye(level, leftEye, this, -25, -75);
      right = new Eye(level, rightEye, this, 25, -75);
      leftEye.AddAnimator(left);
      rightEye.AddAnimator(right);

      var dustSprite = TextureSprite.CreateSprite(level, "Effects\\OwlboyFight\\OwlOrbFloorDust_102x36_strip4", 102, 36, self.Layer);
      dustSprite.setOriginBottom();
      floorDust = new LightweightAnimator(level, dustSprite, 4, 0.06f, false, true);
      dustSprite.AddAnimator(floorDust);

      blend = new BlendColorShader(_spriteHandler, Color.Red, 0);
      flash = new FullColorShader(_spriteHandler, Color.White);
      // Starts on the flash shader; from then on UpdateFlashAndBlend picks the shader every frame.
      self.Shader = flash;
      self.UpdateOffscreen = true;
      self.setOriginBottom();
      // With the bottom origin, this 80 by 80 box spans from 107 px to 27 px above the sprite's Y,
      // and it doubles as the obstacle rectangle.
      self.SetCollisionDefinition(-40, -107, 80, 80);
      self.SetObstacleRect(self.collisionDefinition);
      self.spriteID = "OwlboyHead";
      flameLoop = new GameCue("flameLoop2");
    }

    public bool FireLasers {
      // Setting true starts an attack, and setting false drops any attack and returns the head to
      // being carried; both first reset to idle and reroll the beam pattern.
      set {
        anims.PlayAnimation("idle");

        otherShootConfig = Utility.Randomize(1) > 0.5f;
        if (value) {
          // Lasers start at once, with the eyes armed but inactive, so the first windup frame
          // places indicators. Fire goes through Charging first, which arms the eyes when
          // chargeDelay runs out.
          attackMode = Utility.Randomize(1) > 0.5f ? AttackMode.Lazor : AttackMode.Fire;
          if (attackMode == AttackMode.Lazor) {
            CurrentState = State.Attacking;
            laserShotCount = 0;
            anims.PlayAnimation("shoot");
            anims.setCustomSpeed(0.05f);
            left.ReadyToFire = right.ReadyToFire = true;
            left.active = right.active = false;
          } else {
            CurrentState = State.Charging;
          }
        } else {
          // Reloads the charge wait that the next fire attack counts down.
          chargeDelay = 40;
          anims.setCustomSpeed(0.06f);
          CurrentState = State.Carried;
          attackMode = AttackMode.Idle;
        }
      }
    }

    public void PickUp() {
      CurrentState = State.Carried;
    }

    public void ThrowUp() {
      active = true;
      // Places the head 10 px to the side owlboy faces.
      int xOffset = owlboy.IsFlipped ? -10 : 10;

      self.X = owlboy.X + xOffset;
      self.Y = owlboy.Y + self.Height - 38;
      pos = self.Pos;
      // The launch is 11 px per frame straight up against 0.3 gravity; Update stops the motion
      // once the head starts to fall, leaving it hanging at the apex.
      vel = Geometry.ToVector(11, -Geometry.Rad(90));
      accel = new Vector2(0, 0.3f);
      self.Alpha = 1;
      self.UseEffect = false;
      IsAttackOver = false;

      CurrentState = State.ThrownUp;
    }

    public void ThrowAway(float force, Rad angle) {
      // Guard so that repeated hits during the flight don't restart the 20-frame hold or replace
      // the velocity.
      if (CurrentState != State.ThrownAway) {
        CurrentState = State.ThrownAway;
        attackMode = AttackMode.Idle;

        vel = Geometry.ToVector(force, angle);
        pos = self.Pos;
        throwAwayDelay = 20;
        // With attackMode Idle and both eyes disarmed, a running attack gets no new shots; the
        // obstacle rect is off while the head flies.
        self.ObstacleEnabled = false;
        left.ReadyToFire = right.ReadyToFire = false;
        FadeInDust = false;
      }
    }

    public override void Update(Sprite parent) {
      // Cleared only on frames of an active fire spew, so the 0.01 fade further down doesn't fight
      // the 0.08 rise toward full flame volume.
      bool setLaserVolume = true;
      if (active) {
        switch (CurrentState) {
          case State.ThrownUp:
            // Trace: vel.Y starts at -11 and gains 0.3 per frame. On frame 37 it reaches 0.1 and
            // is zeroed together with accel, so the head stops about 196 px above the launch
            // point.
            vel += accel;

            if (vel.Y > 0) {
              vel = accel = Vector2.Zero;
            }

            pos += vel;
            self.SetPosition(pos);
            break;
          case State.Carried:
            self.X = owlboy.X;
            // Hangs below the owlboy sprite's Y by half its own height plus 17.
            self.Y = owlboy.Y + (self.Height / 2) + 17;
            break;
          case State.Charging:
            // Red tint ramp: it rises 0.01 per frame toward 0.3, less the 0.002 fade after the
            // switch, so about 0.008 net per frame.
            blendAlpha = Utility.StepTowards(blendAlpha, 0.01f, 0.3f);
            chargeDelay--;
            // Arms the eyes the same way the laser branch of FireLasers does, but attackMode stays
            // Fire, so Attacking runs the fire branch.
            if (chargeDelay <= 0) {
              left.ReadyToFire = right.ReadyToFire = true;
              left.active = right.active = false;
              laserShotCount = 0;
              anims.PlayAnimation("shoot");
              anims.setCustomSpeed(0.03f);
              CurrentState = State.Attacking;
            }
            break;
          case State.Attacking:
            switch (attackMode) {
              case AttackMode.Lazor:
                // While the left eye is armed, each pass through windup frame 7 does one step. The
                // eye disarms itself when its delay, 180 frames from the first indicator, runs
                // out.
                if (left.ReadyToFire) {
                  anims.PlayAnimation("shoot");
                  anims.setCustomSpeed(0.10f);
                  // The LastFrame check makes this fire once per pass, not on every frame the
                  // animation stays on 7.
                  bool animIsAtWindupFrame = anims.CurrentFrame == 7 && anims.LastFrame != 7;
                  if (animIsAtWindupFrame) {
                    // Example: counts 0 and 2 place indicators, 1 and 3 fire beams along them, and
                    // the pattern flips after each firing.
                    if (laserShotCount % 2 == 0) {
                      AudioManager.PlaySound("OwlboyOwlHeadLaserStart", "solusOwlballAttack");
                      left.PlaceIndicator(otherShootConfig, false);
                      right.PlaceIndicator(otherShootConfig, true);
                    } else {
                      left.ShootLazor(otherShootConfig, false);
                      right.ShootLazor(otherShootConfig, true);
                      otherShootConfig = !otherShootConfig;
                    }

                    anims.restoreAnimationSpeed();
                    laserShotCount++;
                  }
                } else {
                  // Once the eye has disarmed, a count under 2 replays shoot, and otherwise the
                  // attack ends. The count still rises on each frame here, so this branch reaches
                  // the end within a few frames.
                  if (laserShotCount < 2) {
                    anims.PlayAnimation("shoot", true);
                  } else {
                    anims.PlayAnimation("shootEnd");
                    attackMode = AttackMode.Idle;
                    IsAttackOver = true;
                  }

                  laserShotCount++;
                }

                break;
              case AttackMode.Fire:
                shimmerAmount = Utility.StepTowards(shimmerAmount, 0.05f, 0.6f);
                // Holds the animation on windup frame 7 once it is reached; the spew waits for
                // that freeze.
                if (anims.CurrentFrame == 7) {
                  anims.FreezeFrame = 7;
                }

                bool animIsFrozenAtWindupFrame = anims.FreezeFrame == 7;
                bool canShoot = animIsFrozenAtWindupFrame;
                if (canShoot) {
                  // Fades the flame loop up 0.08 per frame, about 13 frames from silence to full.
                  flameVolumeRatio = Utility.StepTowards(flameVolumeRatio, 0.08f, 1);
                  setLaserVolume = false;
                  // Runs once per attack: SpewFire disarms the left eye, and the else branch then
                  // waits for that eye to go inactive.
                  if (left.ReadyToFire) {
                    AudioManager.PlaySound("OwlHeadSpewFireStart", "solusOwlballFire");
                    otherShootConfig = !otherShootConfig;
                    var startAngle = Rad.Pi;
                    // Each eye turns π/120 per frame and stops after sweeping π, about 120 frames.
                    // The left starts pointing down and the right up, so together they cover a
                    // full circle.
                    var speed = new Rad((float) (startAngle / 120));
                    left.SpewFire(Rad.Down, startAngle, speed);
                    right.SpewFire(Rad.Up, startAngle, speed);
                  } else {
                    // The left eye clears active when its sweep passes the target distance; that
                    // ends the attack.
                    if (!left.active) {
                      anims.PlayAnimation("shootEnd");
                      attackMode = AttackMode.Idle;
                      IsAttackOver = true;
                    }
                  }
                }

                break;
              case AttackMode.Idle:
                // Fades the flame 0.02 per frame, plus the 0.01 fade below, since setLaserVolume
                // stays true here.
                flameVolumeRatio = Utility.StepTowards(flameVolumeRatio, 0.02f, 0);
                break;
            }

            break;
          case State.ThrownAway:
            // Holds still for 20 frames while the flash shows, then falls with 0.02 gravity on top
            // of the throw velocity until the collision box's bottom touches an obstacle tile.
            throwAwayDelay--;
            if (throwAwayDelay <= 0) {
              vel.Y += 0.02f;
              pos += vel;
              self.SetPosition(pos);
              if (level.col.IsObstacleTile(self.X, self.collisionRect.Bottom)) {
                DestroyAndReset();
                self.ObstacleEnabled = false;
                // After the burst, the sprite is pushed 200 px down.
                self.Y += 200;
              }
            }

            break;
        }
      }

      // Runs even while inactive, so tint, dust, flame sound and shader keep settling after the
      // head is destroyed.
      blendAlpha = Utility.StepTowards(blendAlpha, 0.002f, 0);
      {
        float alpha = FadeInDust ? 1 : 0;

        floorDust.self.Alpha = Utility.StepTowards(floorDust.self.Alpha, 0.02f, alpha);
        // The dust follows the head's X and sits 32 px above the bottom of the current camera
        // room, so it stays on the floor at any head height.
        floorDust.self.SetPosition(self.X, level.cam.currentRoom.maxY - 32);

        if (setLaserVolume) {
          flameVolumeRatio = Utility.StepTowards(flameVolumeRatio, 0.01f, 0);
        }

        shimmerAmount = Utility.StepTowards(shimmerAmount, 0.01f, 0);
        SetFlameVolume(flameVolumeRatio);

        UpdateFlashAndBlend();
      }
    }

    /// <summary>
    /// Priority: the white flash during the post-throw hold, then the red blend while it has any
    /// alpha, otherwise no shader effect.
    /// </summary>
    private void UpdateFlashAndBlend() {
      if (throwAwayDelay > 0) {
        self.Shader = flash;
        self.UseEffect = true;
      } else if (blendAlpha > 0) {
        blend.Active = true;
        self.Shader = blend;
        blend.Alpha = blendAlpha;
        self.UseEffect = true;
      } else {
        self.UseEffect = false;
      }
    }

    private void SetFlameVolume(float ratio) {
      // Only a running loop is adjusted; a loop started below gets its volume on the next call.
      if (flameLoop.IsPlaying()) {
        float start = -96f;
        float max = AudioManager.MaxVolume;
        // Linear map: ratio 0 gives -96 and ratio 1 gives MaxVolume; if MaxVolume were 0, a ratio
        // of 0.25 would give -72.
        float vol = start + ((max - start) * ratio);
        flameLoop.SetVolume(vol);
      }

      if (Utility.IsCloseTo(ratio, 0)) {
        flameLoop.Stop();
      } else {
        if (!flameLoop.IsPlaying()) {
          flameLoop.Play();
        }
      }
    }

    /// <summary>
    /// Also called by the ThrownAway landing. Idle has no case in Update, so the head stays inert
    /// until ThrowUp sets active again.
    /// </summary>
    public void DestroyAndReset() {
      CurrentState = State.Idle;
      active = false;
      throwAwayDelay = 0;
      FadeInDust = false;
      floorDust.self.Alpha = 0;
      self.Alpha = 0;
      self.ObstacleEnabled = false;
      CreateParticles();
    }

    private void CreateParticles() {
      // With the bottom origin, Y minus Height is the top of the head, where the dust appears.
      level.effects.CreateDustEffect(self.X, self.Y - self.Height, 10, 3, level.spriteLayer);
      level.cam.SetWildShake(6, 0.2f, 3);

      /* Create explosion overlay */
      {
        var anim = new TextureSprite(_spriteHandler, "steambomb-explode", 130, 114);
        anim.setOriginMiddle();
        anim.SpriteRenderer.loadTexture();
        TextureSpriteAnimator explosionAnimator = new TextureSpriteAnimator(_spriteHandler, 2);
        explosionAnimator.active = true;
        explosionAnimator.setAnimationDetails(0, 9, 0, 0, 0.06f, -1, "");
        explosionAnimator.setAnimationDetails(1, 9, 0, 0, 0.06f, -1, "");
        anim.AddAnimator(explosionAnimator);
        // int.MaxValue draws the explosion above everything; the debris uses one less, so it sits
        // just beneath it.
        anim.zOrder = int.MaxValue;
        anim.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.025f, anim));

        level.spriteLayer.AddSprite(anim);
        anim.X = self.X;
        anim.Y = self.Y;
      }

      /* Debris particles */
      string partsPath = "Levels\\Dungeon3\\owlHeadParticle";

      TextureSprite debris1 = TextureSprite.CreateSprite(level, partsPath + "1", 52, 57, self.X - 40, self.Y, self.Layer);
      debris1.setOriginMiddle();
      debris1.zOrder = int.MaxValue - 1;
      debris1.AddAnimator(new FadeOutAndDestroy(level, debris1, 0.025f, 0));
      ParticleMovement ptMove1 = new ParticleMovement(level, debris1);
      // The first debris piece flies left and up and spins backward, with speeds offset by
      // Utility.Randomize(1).
      ptMove1.hspeed = -1 - Utility.Randomize(1);
      ptMove1.vspeed = -1;
      ptMove1.rotateSpeed = -1 - Utility.Randomize(1);
      debris1.AddAnimator(ptMove1);
      ParticleMovement pt2 = new ParticleMovement(_spriteHandler, debris1);
      debris1.AddAnimator(pt2);

      TextureSprite debris2 = new TextureSprite(_spriteHandler, "Levels\\Dungeon3\\owlheadParticle2", 67, 70);
      debris2.SpriteRenderer.loadTexture();
      debris2.setOriginMiddle();
      debris2.zOrder = int.MaxValue - 1;
      debris2.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.025f, debris2));
      level.spriteLayer.AddSprite(debris2);
      debris2.X = self.X + 10;
      debris2.Y = self.Y - 20;
      ParticleMovement ptMove2 = new ParticleMovement(_spriteHandler, debris2);
      // NextDouble is in [0, 1), so this piece drifts right at 1 to under 2 px per frame.
      ptMove2.hspeed = (float) (1 + 1 * GameInfo.random.NextDouble());
      ptMove2.vspeed = -1.5f;
      ptMove2.rotateSpeed = (float) (1 + 1 * GameInfo.random.NextDouble());
      debris2.AddAnimator(ptMove2);

      TextureSprite debris3 = new TextureSprite(_spriteHandler, "Levels\\Dungeon3\\owlheadParticle1", 52, 57);
      debris3.SpriteRenderer.loadTexture();
      debris3.setOriginMiddle();
      debris3.zOrder = int.MaxValue - 1;
      debris3.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.025f, debris3));
      level.spriteLayer.AddSprite(debris3);
      debris3.X = self.X + 10;
      debris3.Y = self.Y + 20;
      ParticleMovement ptMove3 = new ParticleMovement(_spriteHandler, debris3);
      ptMove3.hspeed = (float) (1 + 1 * GameInfo.random.NextDouble());
      ptMove3.vspeed = -1;
      // This piece spins at 1 to under 3 per frame, faster at most than the piece above it.
      ptMove3.rotateSpeed = (float) (1 + 2 * GameInfo.random.NextDouble());
      debris3.AddAnimator(ptMove3);

      AudioManager.PlaySound("OwlboyOwlHeadDestroy", "sndBoulderLand");
    }

    #region Eye

    /// <summary>
    /// Each eye follows the head's sprite and owns its own pools of 150 fires and 12 energy orbs;
    /// when a pool has nothing free, the spawn is skipped.
    /// </summary>
    private class Eye : FollowTarget {
      private readonly OwlboyOwlHead headMove;
      private readonly SpriteList aboveLayer;
      private readonly Pool<Fire> fires;
      private readonly Pool<OBEnergyOrb> energyOrbs;

      private Rad windAngle;
      private Rad projectileAngle;

      private Rad targetDistance;
      private Rad distance;
      private Rad speed;
      private int delay;

      public bool ReadyToFire;

      public Eye(Level level, TextureSprite self, OwlboyOwlHead headMove, int xOffset, int yOffset) :
        base(level, self, headMove.self, xOffset, yOffset) {
        this.headMove = headMove;

        fires = Pool.CreateAnims<Fire>(level, 150, Fire.Textures);
        energyOrbs = Pool.CreateAnims<OBEnergyOrb>(level, 12, "Effects\\OwlboyFight\\largeOrb_90x73_strip6", 90, 73);
        self.UpdateOffscreen = true;
        self.setOriginMiddle();
        self.Visible = false;
        aboveLayer = level.layerDictionary["particleLayer2"];
      }

      public override void Update(Sprite parent) {
        base.Update(parent);

        var eyeSpot = self.Pos.WithOffset(50, 0);
        Rad desiredAngle = Rad.Direction(eyeSpot, level.hero.CenterPos);
        // The wind angle eases toward the hero every frame, even while the eye is inactive.
        windAngle = windAngle.EaseTowards(0.2f, desiredAngle);
        if (!active) {
          return;
        }

        switch (headMove.attackMode) {
          case AttackMode.Lazor:
          case AttackMode.Idle:
            // In Lazor and Idle modes the delay counts down; at zero the eye goes inactive and
            // disarms, which is what the head's laser loop waits for.
            delay--;
            if (delay <= 0) {
              active = false;
              ReadyToFire = false;
            }

            break;
          case AttackMode.Fire:
            // The angle advances by speed, and distance adds the absolute turn, so a negative
            // speed would also end the sweep.
            projectileAngle += speed;
            distance += speed.Abs();
            if (distance > targetDistance) {
              active = false;
            }

            // The vapour sound plays when no fire from this eye's pool is alive, as at the start
            // of a stream.
            if (fires.ActiveParticles.Count == 0) {
              AudioManager.PlayRandomSound("vapour1", "vapour2");
            }

            // One fire per frame, sent at 6 px per frame along the current sweep angle.
            var maybeFire = fires.PlaceParticle(self.Pos, aboveLayer);
            if (maybeFire.HasValue) {
              var p = maybeFire.Value;
              p.SetDirection(6, projectileAngle);
            }

            break;
        }
      }

      public void SpewFire(Rad startAngle, Rad targetDistance, Rad speed) {
        this.speed = speed;
        this.targetDistance = targetDistance;
        distance = Rad.Zero;
        projectileAngle = startAngle;
        active = true;
        ReadyToFire = false;
      }

      public void ShootLazor(bool other, bool reverse) {
        // Example: amount 10 gives 36° steps and 6 beams at -90, -126 and on to -270, a half
        // circle starting straight up; reverse flips the sign, so the right eye fans the other
        // way.
        int amount = other ? 8 : 10;
        Deg rad = new Deg(360 / amount);
        float angleDiff = rad.AngleAsDeg;
        float dirValue = reverse ? angleDiff : -angleDiff;

        float angle = -90;
        for (int i = 0; i < amount / 2 + 1; i++) {
          TextureSprite shootAnim = null;
          // Beams matching one of the five listed diagonals within 0.1° get the diagonal burst
          // sprite turned 135°. The ten-beam steps never land on one, so that pattern uses only
          // the straight sprite.
          for (int i2 = -45; i2 < 360; i2 += 90) {
            Deg deg = Parse.AsDeg(angle);
            if (deg.CloseTo(new Deg(i2), 0.1f)) {
              shootAnim = TextureSprite.CreateSprite(level, "Effects\\OwlboyFight\\OwlOrbBurstDiagonal_70x79_strip9", 70, 79, self.X,
                self.Y, aboveLayer);
              shootAnim.origin = new Vector2(65, 69);
              Deg deg2 = Parse.AsDeg(angle);
              shootAnim.angle = (float) (deg2.Rad + Geometry.Rad(135));
              break;
            }
          }

          if (shootAnim == null) {
            shootAnim = TextureSprite.CreateSprite(level, "Effects\\OwlboyFight\\OwlOrbBurstStraight_66x111_strip9", 66, 111, self.X, self.Y, aboveLayer);
            shootAnim.origin = new Vector2(33, 103);
            Deg deg2 = Parse.AsDeg(angle);
            shootAnim.angle = (float) (deg2.Rad + Geometry.Rad(90));
          }

          LightweightAnimator anim = new LightweightAnimator(level, shootAnim, 9, 0.08f, true, false);
          shootAnim.AddAnimator(anim);

          InternalShoot(new Deg(angle));
          angle += dirValue;
        }

        // Starts the 240-frame disarm timer only if the eye isn't already active and counting, so
        // later volleys don't extend it.
        if (!active) {
          if (delay <= 0) {
            delay = 240;
          }

          active = true;
        }
      }

      /// <summary>
      /// Draws the same fan as ShootLazor with the same count and direction, so each indicator lies
      /// on a later beam; on the first call it sets the 180-frame timer.
      /// </summary>
      public void PlaceIndicator(bool other, bool reverse) {
        int amount = other ? 8 : 10;
        Deg rad = new Deg(360 / amount);
        float angleDiff = rad.AngleAsDeg;
        float dirValue = reverse ? angleDiff : -angleDiff;

        float angle = -90;
        for (int i = 0; i < amount / 2 + 1; i++) {
          TextureSprite indicator = TextureSprite.CreateSprite(level, "Effects\\OwlboyFight\\OwlOrbLaser_67x374_strip11", 67, 374, self.X,
            self.Y, aboveLayer);
          // Indicators are turned 90° less than the beam angle and pivot at 34,20, near their
          // narrow end.
          indicator.angle = (float) (Parse.AsDeg(angle).Rad - Geometry.Rad(90));
          indicator.origin = new Vector2(34, 20);
          LightweightAnimator anim = new LightweightAnimator(level, indicator, 11, 0.04f, true, false);
          indicator.AddAnimator(anim);
          angle += dirValue;
        }

        if (!active) {
          if (delay <= 0) {
            delay = 180;
          }

          active = true;
        }
      }

      private void InternalShoot(Deg angle) {
        var maybeOrb = energyOrbs.PlaceParticle(self.Pos, aboveLayer);
        if (maybeOrb.HasValue) {
          var orb = maybeOrb.Value;
          // Orbs travel 7 px per frame along the beam, with the sprite turned π from that angle.
          orb.SetVelocity(7, angle.Rad);
          orb.self.angle = (float) (angle.Rad + Rad.Pi);
        }
      }

      private class Fire : BaseParticle, IRecycler {
        private static readonly SpriteCreateInfo FireBreath1 =
          new SpriteCreateInfo("levels\\Dungeon2\\sprFireBreath_39x53_strip8", 39, 53);

        private static readonly SpriteCreateInfo FireBreath2 =
          new SpriteCreateInfo("levels\\Dungeon2\\sprFireBreath_30x31_strip9", 30, 31);

        public static readonly SpriteCreateInfo[] Textures = {FireBreath1, FireBreath2};

        private readonly SpriteList betweenLayer;
        private readonly LightweightAnimator anim;
        private readonly Pool<ReuseSprite> flares;
        private readonly Pool<Fire> owner;
        private int fireParticleDelay;

        public Fire(Level level, TextureSprite self, Pool<Fire> owner) : base(level, self) {
          this.owner = owner;
          // Frame count depends on which of the two textures the pool gave this sprite: 8 for the
          // first, 9 otherwise.
          int frames = self.Texture == FireBreath1.texture[0] ? 8 : 9;
          anim = new LightweightAnimator(level, self, frames, 0.04f + Utility.Randomize(0.03f), false, true);
          self.AddAnimator(anim);
          // Flares come from a 150-sprite pool keyed "flares".
          flares = Pool.SharedSprites<Flare>("flares", level, 150, "Effects\\flair_35x37_strip13", 35, 37);
          self.SetCollisionDefinition(-16, -16, 32, 32);
          betweenLayer = level.layerDictionary["particleLayer1"];
        }

        public override void Update(Sprite parent) {
          base.Update(parent);
          UpdatePos();
          // Touching the hero hurts unless the hero is grappling; the fire is not removed by the
          // hit.
          if (self.CollidesWith(level.hero) && !level.heroMove.IsGrappling) {
            level.heroMove.HurtPlayer(0, true, false, true, 30);
          }

          // Hitting an obstacle tile ends the particle with a dust puff, and OnDestroy then
          // returns it to the pool.
          if (level.col.IsObstacleTile(self.X, self.Y)) {
            level.effects.CreateDustEffect(self.X, self.Y, 1, 1, self.Layer);
            self.destroy();
          }

          fireParticleDelay--;
          // At random intervals of up to 60 frames, it drops a flare 20 px from the fire in a
          // random direction, carrying the fire's velocity.
          if (fireParticleDelay == 0) {
            var maybeFlare = flares.PlaceParticle(self.Pos + Geometry.ToVector(20, Rad.WrappedRandom), betweenLayer);
            if (maybeFlare.HasValue) {
              var flare = maybeFlare.Value;
              flare.MustGetAnimator<Flare>().SetVel(velocity);
            }

            fireParticleDelay = Utility.Randomize(60);
          }
        }

        public void SetDirection(float force, Rad angle) {
          self.UnsafeSetAngle((float) angle);
          // The velocity is jittered up to 0.1 rad either way, while the sprite keeps the exact
          // angle.
          velocity = Geometry.ToVector(force, angle + Rad.Between(-0.1f, 0.1f));
        }

        public override void OnDestroy(Sprite parent) {
          base.OnDestroy(parent);
          Requeue();
        }

        #region IRecycler

        public void Requeue() {
          owner.Requeue(this);
        }

        /// <summary>
        /// Runs when the pool hands the particle out again: it restarts the animation and the flare
        /// timer.
        /// </summary>
        public void Place() {
          Reset();
          anim.CurrentFrame = 0;
          fireParticleDelay = Utility.Randomize(60);
        }

        #endregion

        #region Flare

        private class Flare : SpriteAnimator, IResettable {
          private Vector2 vel;
          private Vector2 pos;

          public Flare(Level level, TextureSprite self) : base(level, self) {
            self.setOriginMiddle();
            self.angle = (float) Rad.Random;
            var anim = new LightweightAnimator(level, self, 13, 0.09f, true, false);
            self.AddAnimator(anim);
          }

          public override void Update(Sprite parent) {
            base.Update(parent);

            // Drag keeps 95% of the speed each frame, so 6 px per frame drops to about 3.6 after
            // 10 frames.
            vel *= 0.95f;
            pos += vel;

            self.SetPosition(pos);
          }

          public void SetVel(Vector2 vel) {
            this.vel = vel;
            // Adds up to 3 px per frame in a random direction; the sprite angle follows only the
            // inherited velocity.
            this.vel += Geometry.ToVector(Utility.Randomize(3), Rad.Random);
            self.angle = Geometry.GetAngle(vel);
          }

          public void Reset() {
            // pos is integrated apart from the sprite, so it is re-read from the sprite each time
            // the flare is placed.
            pos = self.Pos;
          }
        }

        #endregion
      }
    }

    #endregion

    /// <summary>
    /// Idle has no case in the head's Update, so in that state only the shared fades run.
    /// </summary>
    private enum State {
      Idle,
      ThrownUp,
      Carried,
      Charging,
      Attacking,
      ThrownAway
    }

    /// <summary>
    /// Read by the head's Update and by each Eye's Update, so changing it steers both.
    /// </summary>
    private enum AttackMode {
      Idle,
      Lazor,
      Fire
    }
  }
}
