/*
 * Drives a caged enemy that waits until a linked swing door is open and the hero overlaps its
 * first defined rectangle, then charges and fires one large lightning ball. The constructor loads
 * nine sprite strips, fills fifteen animation slots and looks up the door by name from the first
 * argument. Update runs a small state machine keyed on the current animation index: 0 waits for
 * the trigger, 10 and 11 are the charge, 13 leads to 14 after the shot. The charge effect sprites
 * exist only while animation 11 plays. ShootLightningBall builds the projectile by stacking
 * animators, one of which is LightningBallMovement.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyAegisCaged : BaseEnemyMovement
    {
        /// <summary>
        /// Cached once so Update can read CurrentAnimation and AnimationFinished each frame without
        /// going back through the sprite.
        /// </summary>
        private readonly TextureSpriteAnimator anims;
        /// <summary>
        /// Shared palette, passed to the bullet movement and to both particle bursts so every
        /// effect of the shot uses the same four colors.
        /// </summary>
        private List<Color> effectColorList;
        /// <summary>
        /// Both charge effect sprites are created when animation 10 finishes and destroyed and set
        /// to null when animation 11 finishes, so they are non-null only during the charge loop.
        /// </summary>
        private TextureSprite sprCharge;
        private TextureSprite sprConvergeBeam;
        private TextureSprite sprLightningBall;
        /// <summary>
        /// Only IsOpen is read; while the door is closed the enemy never starts charging.
        /// </summary>
        private SwingDoor swingDoorToCheck;
        /// <summary>
        /// Counts down one per frame during the charge; each time it reaches zero chargeTimerMax
        /// drops by 0.02 (never below 1) and the timer reloads from its floor, e.g. 10 frames, then
        /// floor(9.98) = 9 frames, and so on.
        /// </summary>
        private int chargeTimer = 10;
        private float chargeTimerMax = 10f;
        
        public EnemyAegisCaged(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.SetNewTexture("Enemies\\Aegis\\", 97, 195, new[]
            {
                "spr_EnemyAegis_97x195",
                "sprShootTop_97x195_strip7",
                "sprShootMiddle_strip7",
                "sprShootBottom_97x195_strip7",
                "sprChargeStart_strip11",
                "sprChargeLoop_strip6",
                "sprChargeShot_strip4",
                "sprChargeShotKnockback_strip5",
                "sprKnockbackRecover_strip2"
            });
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();
            // Collision box is 48 wide and 164 tall, starting 180 px above and 20 px left of the
            // sprite position.
            self.collisionDefinition = new Rectangle(-20, -180, 48, 164);
            // The fifteen DefineAnimation calls that follow fill the slots created here, each with
            // its own frame count and speed.
            self.CreateAnimations(level, 15, true);
            self.DefineAnimation(1, -1, 0, 0.12f, -1);
            self.DefineAnimation(6, -1, 0, 0.12f, -1);
            self.DefineAnimation(4, 0, 0, 0.12f, 3);
            self.DefineAnimation(2, -1, 0, 0.12f, -1);
            self.DefineAnimation(7, 0, 0, 0.12f, -1);
            self.DefineAnimation(11, 0, 0, 0.12f, 6);
            self.DefineAnimation(11, 0, 0, 0.12f, -1);
            self.DefineAnimation(7, 0, 0, 0.12f, -1);
            self.DefineAnimation(7, 0, 0, 0.12f, -1);
            self.DefineAnimation(7, 0, 0, 0.12f, -1);
            self.DefineAnimation(11, 0, 0, 0.12f, -1);
            self.DefineAnimation(6, 3, 0, 0.12f, -1);
            self.DefineAnimation(4, 0, 0, 0.12f, -1);
            self.DefineAnimation(5, 0, 0, 0.12f, -1);
            self.DefineAnimation(2, 0, 0, 0.12f, 0);
            anims = self.Animator;
            movementType = "EnemyAegis";
            health = 9;
            enemyDamage = 20;
            itemName = "BLUE_ISH";
            dropChance = 50;
            // args[0] must name an entry in level.npcList that carries a SwingDoor animator; the
            // lookup happens once at construction, so that NPC has to exist before this enemy is
            // built.
            swingDoorToCheck = level.npcList[args[0]].GetAnimator<SwingDoor>();
            // Player bullets bounce off this enemy instead of being consumed.
            bulletCollision = BulletCollisionType.Reflect;
            effectColorList = new List<Color>
            {
                new Color(103, 140, 150),
                new Color(81, 80, 102),
                new Color(255, 252, 230),
                new Color(24, 22, 20)
            };
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                AdjustTint();
                // All three conditions must hold, and the charge can start only from animation 0,
                // so it cannot restart mid-charge.
                if (anims.CurrentAnimation == 0 && swingDoorToCheck.IsOpen && level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    anims.setAnimation(10);
                }
                if (anims.CurrentAnimation == 10 || anims.CurrentAnimation == 11)
                {
                    // Re-issuing the sound whenever it stops keeps it looping across both charge
                    // animations; it is stopped explicitly when the charge loop ends.
                    if (!AudioManager.isSoundPlaying("sndChargeShot"))
                    {
                        AudioManager.PlaySound("EnemyAegisCagedChargeMegabeam", "sndChargeShot");
                    }
                    if (chargeTimer > 0)
                    {
                        chargeTimer--;
                        if (chargeTimer <= 0)
                        {
                            chargeTimerMax -= 0.02f;
                            // Clamp keeps the reload period at 1 frame or more, so the countdown
                            // never reloads with zero.
                            if (chargeTimerMax <= 1f)
                            {
                                chargeTimerMax = 1f;
                            }
                            chargeTimer = Utility.Floor(chargeTimerMax);
                        }
                    }
                }
                if (anims.AnimationFinished)
                {
                    switch (anims.CurrentAnimation)
                    {
                        // Charge start finished: switch to the charge loop and spawn the glow and
                        // converge-beam effects in front of the enemy.
                        case 10:
                            anims.setAnimation(11);
                            sprCharge = new TextureSprite(_spriteHandler, 46, 57, new[]
                            {
                                "Effects\\sprLightningCharge_46x57_strip17"
                            });
                            // The glow starts at alpha 0 (set just below) so the FadeIn animator
                            // brings it up gradually.
                            sprCharge.AddAnimator(new FadeIn(level, sprCharge, 0.01f, 0.75f));
                            sprCharge.LoadTexture();
                            sprCharge.Alpha = 0f;
                            sprCharge.CreateAnimations(level, 1, true);
                            sprCharge.DefineAnimation(17, -1, 12, 0.06f, -1);
                            sprCharge.setOriginMiddle();
                            sprCharge.SetPosition(self.X - 24, self.Y - 96);
                            sprCharge.AddToLayer(level.spriteLayer);
                            // zOrder values place the glow above the beam and both above the
                            // lightning ball, which uses 9999.
                            sprCharge.zOrder = 10000;
                            sprConvergeBeam = new TextureSprite(_spriteHandler, 70, 72, new[]
                            {
                                "Effects\\sprConvergeBeamLoop_70x72_strip13"
                            });
                            sprConvergeBeam.LoadTexture();
                            sprConvergeBeam.SetPosition(self.X - 24, self.Y - 104);
                            sprConvergeBeam.CreateAnimations(level, 1, true);
                            sprConvergeBeam.DefineAnimation(13, -1, 6, 0.1f, -1);
                            sprConvergeBeam.origin = new Vector2(0f, 36f);
                            sprConvergeBeam.AddToLayer(level.spriteLayer);
                            sprConvergeBeam.zOrder = 5000;
                            // Flipped, both effects move to 24 px right of the enemy and keep
                            // their unmirrored art; unflipped, they stay at 24 px left and are
                            // mirrored horizontally.
                            if (self.IsFlipped)
                            {
                                sprCharge.X = self.X + 24;
                                sprConvergeBeam.X = self.X + 24;
                                break;
                            }
                            sprConvergeBeam.flipped = SpriteEffects.FlipHorizontally;
                            sprCharge.flipped = SpriteEffects.FlipHorizontally;
                            break;
                        // Charge loop finished: stop the charge sound, remove both effects, fire,
                        // and reload the charge countdown from 6 instead of the initial 10.
                        case 11:
                            AudioManager.stopSound("sndChargeShot");
                            sprCharge.destroy();
                            sprCharge = null;
                            sprConvergeBeam.destroy();
                            sprConvergeBeam = null;
                            ShootLightningBall();
                            anims.setAnimation(13);
                            chargeTimerMax = 6f;
                            chargeTimer = 6;
                            break;
                        case 13:
                            anims.setAnimation(14);
                            break;
                    }
                }
            }
            // Base update runs every frame, even while this movement is inactive.
            base.Update(parent);
        }

        /// <summary>
        /// Raises each color channel by 10 per frame while it is below 245, fading any tint back
        /// toward white; e.g. R at 200 takes five frames (210, 220, 230, 240, 250).
        /// </summary>
        private void AdjustTint()
        {
            if (self.Tint.R < 245)
            {
                self.AddTintR(10);
                if (self.Tint.R > 255)
                {
                    self.SetTintR(255);
                }
            }
            if (self.Tint.G < 245)
            {
                self.AddTintG(10);
                if (self.Tint.G > 255)
                {
                    self.SetTintG(255);
                }
            }
            if (self.Tint.B < 245)
            {
                self.AddTintB(10);
                if (self.Tint.B > 255)
                {
                    self.SetTintB(255);
                }
            }
        }

        /// <summary>
        /// Builds the lightning ball sprite, places it 48 px in front of the enemy at its facing,
        /// attaches the movement, rumble, lightning and tint animators, and plays the firing sound
        /// and particle burst.
        /// </summary>
        private void ShootLightningBall()
        {
            sprLightningBall = new TextureSprite(_spriteHandler, 150, 157, new[]
            {
                "Enemies\\Aegis\\sprLightningBall_150x157_strip8"
            });
            sprLightningBall.LoadTexture();
            sprLightningBall.setOriginMiddle();
            // Collision box of 100 by 128 centered on the ball, matching its middle origin.
            sprLightningBall.collisionDefinition = new Rectangle(-50, -64, 100, 128);
            sprLightningBall.spriteID = "LightningBullet" + GameInfo.UniqueSpriteId;
            sprLightningBall.CreateAnimations(level, 1, true);
            sprLightningBall.DefineAnimation(8, -1, 0, 0.08f, -1);
            sprLightningBall.X = self.X - 48;
            // 180 degrees is used when the enemy is not flipped; flipped, the spawn point and
            // angle are mirrored to the right side and 0 degrees.
            float shotAngleDeg = 180f;
            if (self.IsFlipped)
            {
                sprLightningBall.X = self.X + 48;
                shotAngleDeg = 0f;
                sprLightningBall.flipped = SpriteEffects.FlipHorizontally;
            }
            sprLightningBall.Y = self.Y - 96;
            // The same shot angle goes to this bullet movement and to the AcceleratedMovement
            // below so both act along one direction.
            sprLightningBall.AddAnimator(new EnemyBulletMovement(level, sprLightningBall, 0f, Geometry.Rad(shotAngleDeg), 999, effectColorList)
            {
                IgnoreWallCollisions = true,
                InvulnerableToPunch = true
            });
            sprLightningBall.AddAnimator(new AcceleratedMovement(level, sprLightningBall, 0f, Geometry.Rad(shotAngleDeg), 0.02f, 6f));
            sprLightningBall.AddAnimator(new RumbleMovement(level, sprLightningBall, 512f));
            // The enemy's first defined rectangle becomes the ball's border; the ball bursts once
            // its X leaves that rectangle's horizontal span.
            sprLightningBall.AddAnimator(new LightningBallMovement(level, sprLightningBall, self.definedRectangles[0]));
            sprLightningBall.AddToLayer(level.spriteLayer);
            string[] layersToCheck =
            {
                "elevatorLayer",
                "backLayer",
                "bombshellLayer",
                "wallLayer",
                "spriteLayer",
                "frontLayer"
            };
            // The tint source covers a 1024 by 1024 square centered on the ball's spawn point
            // across the listed layers.
            TintSourceMovement tintSourceMovement = new TintSourceMovement(level, sprLightningBall, 128f, 128f, 255f, "energyball", 0f, layersToCheck,
                new Rectangle(sprLightningBall.X - 512, sprLightningBall.Y - 512, 1024, 1024), 10f);
            sprLightningBall.AddAnimator(tintSourceMovement);
            // The second defined rectangle, when present, is copied to the ball;
            // LightningBallMovement skips its border check while the ball overlaps it.
            if (self.definedRectangles.Count > 1)
            {
                sprLightningBall.definedRectangles.Add(self.definedRectangles[1]);
            }
            sprLightningBall.zOrder = 9999;
            AudioManager.PlaySound("EnemyAegisCagedShootCharged", "sndChargedShotFire");
            // The burst direction follows the facing: 180 radians when not flipped, 0 otherwise.
            if (self.flipped == SpriteEffects.None)
            {
                level.effects.CreatePixelParticleEffect(sprLightningBall.X, sprLightningBall.Y, 25, Utility.ToRadians(180), 35f, 16, effectColorList, 1f, 4f, 0.1f, 0.02f, 0f, 0, 2f, 0f);
                return;
            }
            level.effects.CreatePixelParticleEffect(sprLightningBall.X, sprLightningBall.Y, 25, 0f, 35f, 16, effectColorList, 1f, 4f, 0.15f, 0.02f, 0f, 0, 2f, 0f);
        }
    }
}
