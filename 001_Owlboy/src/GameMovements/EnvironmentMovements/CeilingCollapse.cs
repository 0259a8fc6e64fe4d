/*
 * Stages a ceiling cave-in: a rumbling overhang sprite, falling debris and boulders, rising smoke,
 * and a hero stun-and-recover sequence, all driven from outside through the public methods.
 * SpawnDebrisFor and SpawnBouldersFor arm countdowns and start the overhang's rumble animation.
 * After a 60-frame warm-up, Update spawns pieces each frame until those countdowns run out. Debris
 * and boulders are kept in lists so Destroy can remove them along with the overhang, and
 * FirstBoulderOnFloor polls the oldest boulder for landing. StunHero and WakeHero toggle a flag
 * that Update reads to hold the hero's animation.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class CeilingCollapse : SpriteAnimator
    {
        /// <summary>
        /// Every boulder made by SpawnBoulder, oldest first. FirstBoulderOnFloor reads index 0, and
        /// Destroy empties the list.
        /// </summary>
        private readonly List<TextureSprite> boulders;
        /// <summary>
        /// Every debris piece from SpawnDebris, kept so Destroy can remove pieces that are still
        /// falling.
        /// </summary>
        private readonly List<TextureSprite> debrises;
        private readonly TextureSprite ceilingCollapse;

        /// <summary>
        /// Frames of debris left. While this is positive, one piece falls per frame.
        /// </summary>
        private int spawnDebrisTimer;
        /// <summary>
        /// Frames of boulder spawning left. A boulder falls whenever this is a multiple of 20.
        /// </summary>
        private int spawnBouldersTimer;
        /// <summary>
        /// Warm-up frames, set to 60 by the Spawn...For methods. Update spawns nothing until this
        /// reaches zero.
        /// </summary>
        private int activationTime;
        /// <summary>
        /// Counts active frames after the warm-up. It is used as zOrder, so later boulders sort
        /// above earlier ones and later debris sorts below earlier debris.
        /// </summary>
        private int seed;
        /// <summary>
        /// State of the private Random sequence. It starts at zero for each instance, so every new
        /// collapse repeats the same boulder positions.
        /// </summary>
        private float randomSeed;

        private Rectangle spawnRect;
        private Rectangle smokeRect;

        private bool heroStunned;

        public CeilingCollapse(Level level, TextureSprite self)
            : base(level, self)
        {
            // Rectangle 0 bounds where falling pieces spawn horizontally. Rectangle 1 bounds the
            // smoke and also serves as the floor line in FirstBoulderOnFloor.
            spawnRect = self.definedRectangles[0];
            smokeRect = self.definedRectangles[1];
            boulders = new List<TextureSprite>();
            debrises = new List<TextureSprite>();

            ceilingCollapse = TextureSprite.CreateSprite(level, @"Levels\DungeonVellie\sprCeilingQuake_196x64", 196, 64, self.X, self.Y, self.Layer);
            ceilingCollapse.setOriginBottom();
            // Two animations are defined; SpawnDebrisFor and SpawnBouldersFor play animation 0.
            ceilingCollapse.CreateAnimations(level, 2);
            ceilingCollapse.DefineAnimation(10, 0, 0, 0.07f, 1);
            ceilingCollapse.DefineAnimation(10, -1, 8, 0.07f, -1);
            ceilingCollapse.spriteID = "CeilingRumble";
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Both countdowns stay frozen during the warm-up, so SpawnBouldersFor(60) starts
                // dropping boulders only 60 frames after the call.
                if (activationTime > 0)
                {
                    activationTime--;
                    return;
                }

                if (spawnDebrisTimer > 0)
                {
                    if (spawnDebrisTimer % 1 == 0)
                    {
                        SpawnDebris();
                    }
                    spawnDebrisTimer--;
                }

                if (spawnBouldersTimer > 0)
                {
                    // With SpawnBouldersFor(60), boulders drop when the timer reads 60, 40 and 20,
                    // giving three boulders. The check comes before the decrement, so zero never
                    // spawns.
                    if (spawnBouldersTimer % 20 == 0)
                    {
                        SpawnBoulder();
                    }
                    spawnBouldersTimer--;
                }

                seed++;
            }
            else
            {
                // Outside an active collapse, the hero jumps once the recoverSlowly animation has
                // finished, which ends the wake-up started by WakeHero.
                var anim = level.heroMove.animator;
                if (anim.AnimationPlaying == "recoverSlowly" && anim.AnimationFinished)
                {
                    level.heroMove.Jump(3);
                }
            }

            // This is re-applied every frame, whether or not the collapse is active, so nothing
            // else can switch the hero's animation while the stun lasts.
            if (heroStunned)
            {
                var move = level.heroMove;
                var anim = move.Animator;
                anim.setAnimation("recoverSlowly", false, 0);
            }
        }

        public void CreateRisingSmoke()
        {
            for (var i = 0; i < 10; i++)
                CreateSmoke();
        }

        public void CreateSmoke()
        {
            var x = smokeRect.X + GamedevUtility.Utility.Randomize(smokeRect.Width);
            var y = smokeRect.Y + GamedevUtility.Utility.Randomize(smokeRect.Height);
            var s = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_99x22", 99, 22, x, y, level.layerDictionary["frontlayer"]);
            s.Alpha = 0.2f;
            // Bottom centre of the smoke rectangle. The direction from here to the puff's random
            // spawn point feeds the puff's horizontal speed.
            var origin = new Point(smokeRect.Center.X, smokeRect.Bottom);
            s.IsFlipped = GamedevUtility.Utility.Randomize(1f) > 0.5f;

            var dir = Geometry.PointDirection(origin.X, origin.Y, x, y);
            float angle = 0;
            var vector = Geometry.ToVector(angle, dir);

            // With no gravity and a fixed upward speed of 0.2, puffs rise slowly while random
            // friction bleeds off their speed.
            s.AddAnimator(new ParticleMovement(level, s)
            {
                frictionX = Utility.Randomize(0.002f),
                frictionY = Utility.Randomize(0.002f),
                gravity = 0,
                hspeed = vector.X,
                vspeed = -0.2f
            });

            // The puff holds for 90 steps, then fades by 0.002 per step. Starting from alpha 0.2,
            // that takes about 100 more steps before it is destroyed.
            s.AddAnimator(new FadeOutAndDestroy(level, s, 0.002f)
            {
                delaySteps = 90
            });
        }

        /// <summary>
        /// Sets the animator inactive so Update stops spawning, destroys every tracked debris piece
        /// and boulder, empties both lists, and removes the overhang sprite.
        /// </summary>
        public void Destroy()
        {
            active = false;
            foreach (var debris in debrises)
            {
                debris.destroy();
            }

            foreach (var boulder in boulders)
            {
                boulder.destroy();
            }

            debrises.Clear();
            boulders.Clear();

            ceilingCollapse.destroy();
        }

        /// <summary>
        /// Only the oldest boulder is checked, and its bottom is taken as 60 pixels below its Y.
        /// Landing dust is created on every call that returns true.
        /// </summary>
        public bool FirstBoulderOnFloor()
        {
            if (boulders.Count == 0)
            {
                return false;
            }
            var boulder = boulders[0];
            var boulderBottom = boulder.Y + 60;
            var jumpSmokeRect = self.definedRectangles[1];
            bool onFloor = boulderBottom > jumpSmokeRect.Bottom;
            if (onFloor)
            {
                level.effects.CreateLandingDust(boulder.X, boulder.Y);
            }
            return onFloor;
        }

        private void SpawnBoulder()
        {
            // Trims 10 pixels from the left. For example, spawnRect X=100 and width 200 gives x in
            // [110, 300), because Random(200, true) returns a value in [0, 200).
            var rect = new Rectangle(spawnRect.X + 10, spawnRect.Y, spawnRect.Width - 10, spawnRect.Height);
            int x = rect.Left + Utility.Floor(Random(rect.Width, true));
            // Boulders start 30 pixels above the collapse sprite's position.
            int y = self.Y - 30;

            var threatBoulder = TextureSprite.CreateSprite(
                level,
                @"Levels\DungeonVellie\greyBoulder_84x80",
                84, 80,
                x, y);
            threatBoulder.setOriginMiddle();
            threatBoulder.zOrder = seed;

            var threatMove = new ParticleMovement(level, threatBoulder, false, 0, 0, -0.02f + Utility.Rand(0.04f), 0.12f);
            threatBoulder.AddAnimator(threatMove);

            boulders.Add(threatBoulder);
        }

        private void SpawnDebris()
        {
            var x = spawnRect.X + GamedevUtility.Utility.Randomize(spawnRect.Width);
            var y = self.Y;

            // Built directly rather than through CreateSprite, so it is added to the sprite layer
            // by hand below.
            var s = new TextureSprite(_spriteHandler, @"levels\dungeon2\sprStalagmiteParticle_13x10_strip4", 13, 10);
            var renderer = s.TexRenderer;
            s.LoadTexture();
            // Picks one of the strip's four 13-pixel frames, at source x 0, 13, 26 or 39.
            renderer.SetSourceRectX(13 * GameInfo.random.Next(4));
            s.SpriteRenderer.loadTexture();
            s.setOriginMiddle();
            s.zOrder = int.MaxValue - 1;
            s.angle = GamedevUtility.Utility.ToRadians(GameInfo.random.Next(360));
            level.spriteLayer.AddSprite(s);

            s.ColorSwap = 0;
            var swap = level.ColorSwaps[0];
            s.Recolor(swap);
            s.LoadTexture();

            var fadeOut = new FadeOutAndDestroy(_spriteHandler, 0.05f, s)
            {
                delaySteps = 30
            };
            s.AddAnimator(fadeOut);

            s.X = x;
            s.Y = y;
            // This final zOrder replaces the int.MaxValue - 1 set above.
            s.zOrder = -seed;
            var a = new ParticleMovement(_spriteHandler, s);
            // Spin is random in [-2, 2), and initial fall speed is in [1, 3) with 0.1 gravity
            // added each step.
            a.rotateSpeed = (float)(-2f + 4 * GameInfo.random.NextDouble());
            a.vspeed = (float)(1 + 2 * GameInfo.random.NextDouble());
            a.gravity = 0.1f;
            s.AddAnimator(a);

            debrises.Add(s);
        }

        /// <summary>
        /// Disables the hero's animator, moves the hero to (x, y) and sets the flag Update uses to
        /// hold recoverSlowly. WakeHero undoes this.
        /// </summary>
        public void StunHero(int x, int y)
        {
            var heroSprite = level.hero;
            var heroMove = level.heroMove;

            var anim = heroMove.Animator;
            anim.active = false;
            anim.CurrentFrame = 0;
            heroSprite.SetPosition(x, y);
            heroStunned = true;
            anim.setAnimation("recoverSlowly", false, 0);
        }

        public void WakeHero()
        {
            var heroMove = level.heroMove;
            var heroAnim = heroMove.Animator;
            // The flag is cleared before the animation restarts, so Update's per-frame
            // setAnimation no longer overrides it. Movement is then reactivated and the stun
            // recovery timer is reset.
            heroStunned = false;
            heroAnim.PlayAnimation("recoverSlowly", false, 0);
            heroMove.active = true;
            level.heroMove.StunMove.ResetRecoverTimer();
        }

        /// <summary>
        /// Calling either spawner restarts the 60-frame warm-up, which also pauses the other
        /// spawner if it is already running.
        /// </summary>
        public void SpawnDebrisFor(int time)
        {
            spawnDebrisTimer = time;
            activationTime = 60;

            ceilingCollapse.Animator.PlayAnimation(0);
        }

        public void SpawnBouldersFor(int time)
        {
            spawnBouldersTimer = time;
            activationTime = 60;

            ceilingCollapse.Animator.PlayAnimation(0);
        }

        /// <summary>
        /// Deterministic sequence: adds a constant, adds the seed's remainder modulo a second
        /// constant, then scales the fractional part of the absolute seed by x. For positive x, the
        /// result lies in [0, x). The positive flag takes the absolute value, which only matters
        /// when x is negative.
        /// </summary>
        private float Random(float x, bool positive = false)
        {
            randomSeed = randomSeed + 1295.0212f;
            randomSeed = randomSeed + (randomSeed % 14.15124f);
            var newRandomSeed = Utility.Abs(randomSeed);
            var a = newRandomSeed % 1 * x;

            if (positive)
            {
                return Utility.Abs(a);
            }
            else
            {
                return a;
            }
        }
    }
}
