/*
 * Drives one bomb hanging on a rack: it slides horizontally from its spawn point to a target X,
 * waits, then falls under gravity while tilting toward vertical, and explodes when it touches the
 * hero or takes bullet damage. Update runs a three-stage sequence gated by factor (slide progress)
 * and dropTimer (the wait after the slide). Once dropTimer reaches zero, HurtEnemy lets the twig
 * actions knock the bomb into a webbed state, which Update handles in a separate branch that
 * returns early. Explode hurts nearby shootable sprites and then calls Destroy, which removes the
 * bomb from the level's interactive list and destroys its sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
    public class BombOnRackTweened : BaseEnemyMovement
    {
        Vector2 pos;
        Vector2 origPos;
        Vector2 targetPos;
        Vector2 velocity;

        public float VelocityY { get { return velocity.Y; } }

        /// <summary>
        /// Ticks to wait after the slide ends before falling. Values at or below zero also enable
        /// hero contact damage and twig catching.
        /// </summary>
        int dropTimer = 45;
        /// <summary>
        /// Countdown to a delayed explosion. It is only read in the webbed branch of Update.
        /// </summary>
        int explodeTimer;
        int flashTimer = 20;
        /// <summary>
        /// Tilt from the previous tick, used so that the falling tilt only ever grows toward
        /// vertical and never eases back.
        /// </summary>
        float oldAngle;
        /// <summary>
        /// Slide progress from 0 to 1. At 0.025 per tick the slide takes 40 ticks.
        /// </summary>
        float factor;
        ShakerMovement shakeMove;

        float rotateSpeed;
        bool isWebbed;

        /// <summary>
        /// Records the spawn position as the tween start. The sprite keeps updating offscreen so
        /// the sequence continues out of view.
        /// </summary>
        public BombOnRackTweened(Level level, TextureSprite self, Vector2 targetPos, BombOnRackGate bombGate = null) : base(level, self)
        {
            this.targetPos = targetPos;
            pos = self.Pos;
            origPos = pos;
            self.UpdateOffscreen = true;

            canBeTangled = true;
            wiggleWhenTrappedInWeb = false;

            //Drawing
            self.CreateAnimations(level, 1);
            self.DefineAnimation(2, -1, 0, .12f);
            self.SetCollisionDefinition(-32, -32, 64, 64);

            flashEffect = new Shaders.FullColorShader(_spriteHandler);
            flashEffect.LoadEffect();

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
        }

        /// <summary>
        /// Any positive bullet damage detonates the bomb at once, before the base handling runs.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (damage > 0)
                Explode();
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Each twig branch fires only once (isWebbed) and only after the fall has begun
            // (dropTimer <= 0); any other action falls through to the base handling.
            if (action == "twigSwish" && !isWebbed && dropTimer <= 0)
            {
                isWebbed = true;
                // enemyDamage is cleared when the bomb is caught.
                enemyDamage = 0;
                AudioManager.PlaySound("LeviagteChainedWebbed2", "hitWall1");
                SetShakeAmount(3, 3, true);
                CreateHitSteamEffect(self.CenterX, self.CenterY);
                level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
                // Knocks the bomb 1 to 4 units sideways plus the random amount, in a coin-flip
                // direction, and upward. It spins 9 degrees per tick either way.
                velocity.X = 1 + Utility.Randomize(3f);
                if (Utility.Randomize(100) < 50)
                {
                    velocity.X = -velocity.X;
                }
                velocity.Y = -3 - Utility.Randomize(3f);
                rotateSpeed = Geometry.Rad(9);
                if (Utility.Randomize(100) < 50)
                {
                    rotateSpeed = -Geometry.Rad(9);
                }
                // A swished bomb explodes after 15 webbed ticks, half the 30 used for a webbed
                // one.
                explodeTimer = 15;
                return true;
            }
            else if (action == "twigWeb" && !isWebbed && dropTimer <= 0)
            {
                isWebbed = true;
                // Shows the second animation frame while webbed.
                self.Animator.CurrentFrame = 1;
                enemyDamage = 0;
                AudioManager.PlaySound("LeviagteChainedWebbed2", "hitWall1");
                SetShakeAmount(3, 3, true);
                CreateHitSteamEffect(self.CenterX, self.CenterY);
                level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
                rotateSpeed = Geometry.Rad(9);
                if (Utility.Randomize(100) < 50)
                {
                    rotateSpeed = -Geometry.Rad(9);
                }
                velocity.Y = -(3 + Utility.Randomize(1f));
                explodeTimer = 30;
                return true;
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            UpdateFlashEffect();
            if (active)
            {
                if (isWebbed)
                {
                    // Webbed gravity steps fall speed up by 0.3 per tick to a cap of 12. The
                    // position advances by velocity twice per update.
                    velocity.Y = Utility.StepTowards(velocity.Y, 0.3f, 12);
                    pos += velocity;
                    self.angle += rotateSpeed;
                    self.SetPosition(pos);
                    pos += velocity;
                    self.SetPosition(pos);
                    // A bomb that drops 64 px below the camera view is removed without exploding.
                    if (pos.Y > level.cam.ViewRect.Bottom + 64)
                    {
                        Destroy();
                    }

                    if (explodeTimer > 0)
                    {
                        explodeTimer--;
                        // Flashes every 6 ticks. For example, starting at 15 it flashes at 12, 6
                        // and 0, and explodes on the tick it reaches 0.
                        if (explodeTimer % 6 == 0)
                        {
                            flashDelay = 3;
                        }
                        if (explodeTimer <= 0)
                        {
                            Explode();
                        }
                    }

                    // Skips the hero contact check and the slide/drop logic while webbed.
                    return;
                }

                // Touching the hero only counts once the bomb is falling, so it is harmless while
                // it slides and waits.
                if (dropTimer <= 0 && self.collisionRect.Intersects(level.hero.collisionRect))
                {
                    level.heroMove.HurtPlayer(50, true, false, true, 30, self);
                    Explode();
                }

                if (factor < 1f)
                {
                    factor = GamedevUtility.Utility.StepTowards(factor, 0.025f, 1f);
                    // Only X is tweened, with ease-out sine from origPos to targetPos; Y stays
                    // fixed until the drop.
                    pos.X = Tween.ByFunction(origPos.X, targetPos.X, factor, Tween.EaseOutSine);
                    // The slide-end shake and sound play once, on the tick factor reaches 1, and
                    // only if the bomb is on screen.
                    if(factor >= 1f && self.IsInsideView(level))
                    {
                        shakeMove.SetShakeAmount(0, 3, true);
                        AudioManager.PlaySound("bombOnRackSlide", "sndHit2");
                    }
                }
                else
                {
                    int oldTimer = dropTimer;
                    dropTimer--;
                    if (dropTimer <= 0)
                    {
                        // oldTimer > 0 limits the fall sound to the first drop tick.
                        if(oldTimer > 0 && !AudioManager.isSoundPlaying("bombFalling"))
                            AudioManager.PlaySound("bombRackSequenceDrop", "bombFalling");

                        // Gravity of 0.16 per tick, capped at 12.
                        velocity.Y += 0.16f;
                        if (velocity.Y > 12)
                            velocity.Y = 12;

                        if (self.IsFlipped)
                        {
                            // Tilt is 90 degrees times velocity.Y / 6. For example, velocity 3
                            // gives 45 degrees and velocity 6 or more gives the 90 degree clamp.
                            // Flipped bombs tilt positive, others negative.
                            float temp = Utility.ToRadians(90 * (velocity.Y / 6));
                            self.angle = Math.Max(temp, oldAngle);
                            self.angle = Utility.Clamp(self.angle, 0, Utility.ToRadians(90));
                        }
                        else
                        {
                            float temp = -Utility.ToRadians(90 * (velocity.Y / 6));
                            self.angle = Math.Min(temp, oldAngle);
                            self.angle = Utility.Clamp(self.angle, -Utility.ToRadians(90), 0);
                        }
                        oldAngle = self.angle;
                    }

                }
                pos += velocity;
                self.SetPosition(pos);
                // The bomb is removed once it is below the screen and no longer close to the view.
                if (!level.cam.IsCloseWithinView(self.X, self.Y) && self.Y > level.cam.getBottomScreenY())
                {
                    Destroy();
                }
            }
        }

        void Destroy()
        {
            level.interactiveObjectList.Remove(this);
            self.destroy();
        }

        /// <summary>
        /// Scatters 6 small explosions at a random angle, each 16 units plus a random amount from
        /// the center. It then shakes the camera and strikes every other nearby sprite within 128
        /// units that has an IShootable animator.
        /// </summary>
        public void Explode()
        {
            for(int i = 0; i < 6; i++)
            {
                Vector2 particlePos = self.Pos + Geometry.ToVector(16 + Utility.Randomize(16f), Geometry.Rad(Utility.Randomize(360)));
                level.effects.CreateSmallExplosion(particlePos, self.Layer);
            }

            AudioManager.PlaySound("bombOnRackExplode", "sndExplodeBig");
            level.cam.SetWildShake(12, .5f, 3);

            // Candidates come from the searcher's area around the collision rectangle; the
            // 128-unit distance check below filters them further.
            FastClearList<Sprite> spritesNearby = level.enemySearcher.GetCloseSprites(self.collisionRect); 

            foreach (Sprite s in spritesNearby)
            {
                if (s == self)
                    continue;

                if(s.DistanceTo(self) < 128)
                {
                    var shootable = s.TryGetAnimator<IShootable>();
                    if(shootable.HasValue)
                    {
                        // 1000 damage with action "explode", passing this movement as the source.
                        shootable.Value.HurtEnemy(1000, "explode", this);
                    }
                }
            }

            Destroy();
        }
    }
}
