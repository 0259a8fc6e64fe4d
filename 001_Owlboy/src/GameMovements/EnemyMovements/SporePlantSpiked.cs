/*
 * Runs a spiked spore plant and the spores it releases. While the plant plays animation 0, it
 * counts down a random delay and shoots a SpikedSpore. Disable switches it to animation 1, which
 * Update does when the hero is close and playing hero animation 25 or 26. Regrow plays animation
 * 2, hands the camera to the plant and returns to animation 0 when finished. Each SpikedSpore
 * drifts under its own velocity and can be knocked away by a bullet or an attacking hero. It pops
 * on hitting terrain or a hero who is not attacking, and is destroyed when the pop ends or it
 * leaves the view.
 */
using System;
using System.Runtime.CompilerServices;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class SporePlantSpiked : SpriteAnimator {
        public SporePlantSpiked(Level level, TextureSprite self) : base(level, self) {
            /* Animation indexes:
             * 0: Hurting Player
             * 1: Disable
             * 2: Regrowing
             */
            self.CreateAnimations(level);
            self.DefineAnimation(6, -1, 0, 0.15f, -1);
            self.DefineAnimation(2, -1, 0, 0.3f, -1);
            self.DefineAnimation(6, 0, 0, 0.15f, -1);
            anims = self.Animator;

            // The delay is counted in Update calls, and it only counts down while animation 0
            // plays.
            sporeSpawnDelay = 120 + Utility.Randomize(120);

            // The collision box is 32 wide and 48 tall, standing above the origin.
            self.SetCollisionDefinition(new Rectangle(-16, -48, 32, 48));
            // Stored as whole degrees so that SpawnSpore can compare it exactly against 90, 180
            // and 270.
            angle = Utility.Round(Geometry.ToDegrees(self.angle));
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            //Hurt player animation
            if (anims.CurrentAnimation == 0) {
                //Check for collisions with melee attack
                if (Vector2.Distance(new Vector2(parent.X, parent.Y), new Vector2(level.hero.X, level.hero.Y)) < 32) {
                    // Reached only when the parent sprite is within 32 pixels of the hero; hero
                    // animation 25 or 26 then disables the plant.
                    if (level.heroMove.animator.CurrentAnimation == 25 ||
                        level.heroMove.animator.CurrentAnimation == 26) {
                        if (anims.CurrentAnimation != 1) {
                            Disable();
                        }
                    }
                }

                // Spawning stops for good if the public delay is set to 0 or below, because the
                // reset only happens inside this check.
                if (sporeSpawnDelay > 0) {
                    sporeSpawnDelay--;
                    if (sporeSpawnDelay <= 0) {
                        sporeSpawnDelay = 120 + Utility.Randomize(120);
                        SpawnSpore();
                    }
                }
            }

            //Regrowing vine
            if (anims.CurrentAnimation == 2) {
                // The isSoundPlaying check keeps the grow sound from restarting on every frame
                // spent on frame 2.
                if (anims.CurrentFrame == 2 && !AudioManager.isSoundPlaying("sndVineGrow")) {
                    AudioManager.PlaySound("SporePlantSpikedGrown","sndVineGrow");
                }
                // Going back to animation 0 resumes the spore countdown.
                if (anims.AnimationFinished) {
                    anims.setAnimation(0);
                    return;
                }
            }
        }

        public void SpawnSpore() {
            // The spore appears 32 pixels from the plant, along the plant's angle minus 90
            // degrees.
            var shootPos = self.Pos + Geometry.ToVector(32, self.angle - Geometry.Rad(90));
            TextureSprite spr = TextureSprite.CreateSprite(_spriteHandler, "levels\\dungeon2\\sprSpore_29x28", 29, 28, shootPos, level.spriteLayer);
            // IDs are the plant's ID plus "Spore" and a running count, so spores from one plant
            // get distinct IDs.
            spr.spriteID = self.spriteID + "Spore" + currentSporeId;
            currentSporeId++;
            float speed = 2 + Utility.Randomize(1);
            float speedX = 0.001f;
            
            // Plants at 90 or 270 degrees shoot slower spores with a stronger horizontal
            // slow-down; at 180 the spore starts still and moves only by SpikedSpore's own
            // velocity change.
            if (angle == 90 || angle == 270) {
                speed = 0.5f + Utility.Randomize(0.5f);
                speedX = 0.005f;
            }else if (angle == 180) {
                speed = 0;
            }
            // The direction is the plant's angle minus 80 degrees and minus a random part from
            // Utility.Randomize(20).
            float dir = self.angle - Geometry.Rad(80 + Utility.Randomize(20));
            var vel = Geometry.ToVector(speed, dir);
            spr.AddAnimator(new SpikedSpore(level,spr, vel, speedX));
            level.AddToEnemyList(spr);
        }

        public void Disable() {
            AudioManager.PlaySound("SporePlantSpikedDisable", "punch");
            anims.setAnimation(1);
        }

        /// <summary>
        /// Does nothing while already regrowing; otherwise it also stops hero movement, requests
        /// cutscene bars under the "cutscene" key and points the camera at the plant.
        /// </summary>
        public void Regrow() {
            if (anims.CurrentAnimation == 2) return;
            
            anims.setAnimation(2);
            level.heroMove.DisableMovement("cutscene");
            level.CutsceneManager.RequestCutsceneBars("cutscene");
            level.cam.setTarget(self);
        }

        private TextureSpriteAnimator anims;
        private int currentSporeId = 0;
        public int sporeSpawnDelay = 0;
        private int angle;
    }

    public class SpikedSpore : BaseEnemyMovement {
        public SpikedSpore(Level level, TextureSprite self, Vector2 velocity, float deaccelX = 0.001f) : base(level, self) {
            // An 8x8 box centred on the origin.
            self.SetCollisionDefinition(-4, -4, 8, 8);
            self.setOriginMiddle();
            anims = AnimationCreator.CreateSporeAnims(_spriteHandler, self);
            // This gravity supplies the collision array that CheckAllSides fills in Update.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            InvulnerableToPunch = true;
            enemyDamage = 0;
            pos = new Vector2(self.X, self.Y);
            this.velocity = velocity;
            this.deaccelX = deaccelX;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            // Only the first hit counts; the thrown flag blocks further hits until the throw runs
            // out.
            if (bullet != null && !thrown) {
                thrown = true;
                punched = true;
                // The spore leaves along the bullet's angle, offset by 60 degrees minus
                // Utility.Randomize(120) degrees, and jumps 6 pixels at once.
                throwAngle = bullet.Angle + Geometry.Rad(60 - Utility.Randomize(120));
                throwSpeed = 6;
                pos.X += (float) (throwSpeed * Math.Cos(throwAngle));
                pos.Y += (float) (throwSpeed * Math.Sin(throwAngle));
                // Gives 12 frames of flashing, counted down at the end of Update.
                flashingDelay = 12;
                anims.active = false;
                AudioManager.PlaySound("SpikedSporeHit", "punch");
            }
        }

        public override void CollisionWithPlayer(TextureSprite sprHero) {
            // A hero who is not attacking is hurt and poisoned and the spore pops; an attacking
            // hero knocks the spore straight away from the hero.
            if (!level.heroMove.attackAnimationActive) {
                level.heroMove.HurtPlayer(1, true, false, true, 30, null);
                level.heroMove.SetPoison(3, 5);
                anims.setAnimation(1);
                anims.active = true;
                PlaySoundPop();
            }
            else {
                thrown = true;
                punched = true;
                throwAngle = Geometry.PointDirection(sprHero.Pos, self.Pos);
                throwSpeed = 6;
                pos.X += (float)(throwSpeed * Math.Cos(throwAngle));
                pos.Y += (float)(throwSpeed * Math.Sin(throwAngle));
                flashingDelay = 12;
                anims.active = false;
                AudioManager.PlaySound("SpikedSporeCollidedWithPlayer", "punch");
            }
            base.CollisionWithPlayer(sprHero);

        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            
            // Animation 1 is the pop; while it plays the spore stops moving and is destroyed once
            // it finishes.
            if (anims.CurrentAnimation != 1) {
                if (thrown) {
                    if (throwSpeed > 0) {
                        // Throw speed drops by 0.15 per frame from 6, so a throw lasts about 40
                        // frames and then ends in a pop, since punched is set with every throw.
                        throwSpeed -= 0.15f;
                        pos.X += (float) (throwSpeed * Math.Cos(throwAngle));
                        pos.Y += (float) (throwSpeed * Math.Sin(throwAngle));
                        if (throwSpeed <= 0) {
                            throwSpeed = 0;
                            thrown = false;
                            velocity.X = (float) (1 * Math.Cos(throwAngle));
                            velocity.Y = (float) (1 * Math.Sin(throwAngle));
                            if (punched) {
                                anims.setAnimation(1);
                                anims.active = true;
                                PlaySoundPop();
                            }
                        }
                    }
                }
                else {
                    // In free drift, X speed eases toward 0 by deaccelX per frame and Y speed
                    // eases toward 1 by 0.03; from -2, Y takes 100 frames to reach 1.
                    velocity.X = velocity.X.StepTowards(deaccelX, 0);
                    velocity.Y = velocity.Y.StepTowards(0.03f, 1);
                }

                // Velocity is added in both branches, so during a throw it adds to the throw
                // motion.
                pos.X += velocity.X;
                pos.Y += velocity.Y;
                self.SetPosition(pos);
                if (anims.CurrentAnimation != 1) {
                    level.col.CheckAllSides(self, grav);
                    // A hit on any of the four sides pops the spore.
                    if (grav.collision[3] || grav.collision[1] || grav.collision[2] || grav.collision[0]) {
                        anims.setAnimation(1);
                        anims.active = true;
                        PlaySoundPop();
                    }
                }

                // Leaving the view destroys the spore even in mid-flight.
                if(!self.IsInsideView(level)) self.destroy();
            }
            else {
                if (anims.AnimationFinished) {
                    self.destroy();
                }
            }

            if (flashingDelay > 0) {
                flashingDelay--;
                // The render effect stays on until the counter reaches 0.
                parent.SpriteRenderer.SetUseEffect(flashingDelay > 0);
            }
        }

        public void PlaySoundPop() {
            // The pop sound plays only when the spore is on camera, with a pitch from
            // Utility.Randomize(0.2f).
            if (level.cam.IsInCurrentView(self.X, self.Y)) {
                AudioManager.PlaySoundPitched("SpikedSporePlaySoundPop", "sndPop01", Utility.Randomize(0.2f), -14f,
                    true);
            }
        }

        private TextureSpriteAnimator anims;
        private int flashingDelay = 0;
        private Vector2 velocity;
        private Vector2 pos;
        private bool thrown = false;
        private bool punched = false;
        private Movements.Gravity grav;
        private float throwSpeed;
        private float throwAngle;
        float deaccelX;
    }
}
