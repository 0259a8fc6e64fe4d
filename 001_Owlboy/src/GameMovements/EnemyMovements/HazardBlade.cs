/*
 * Drives a spinning blade hazard that moves either by a scripted path or, for spin type 0, by
 * always-on gravity that makes it fall. Each frame it advances that motion and applies any
 * sideways speed and fade. It resets when a script ends or a fade completes. It then checks for
 * the hero, obstacles and blade-killable enemies inside its circle, and turns the sprite. Crash
 * either stops the blade or knocks it back, depending on whether it has a script and on
 * RecoilDownward, and Reset returns it to its spawn point. Other animators call CircleCollision to
 * test their own sprites against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HazardBlade : BaseEnemyMovement
    {
        /// <summary>
        /// Base turn per frame in radians; Left and Right blades turn 1.5 times this, which is
        /// 0.33.
        /// </summary>
        public const float SpinSpeed = 0.22f;

        private enum SpinDir
        {
            Auto,
            Left,
            Right
        }

        /// <summary>
        /// Auto blades turn only while they move sideways, following the direction of travel; Left
        /// and Right blades turn every frame.
        /// </summary>
        private readonly SpinDir spinDir;
        private readonly Gravity gravity;
        private readonly ScriptedMovement script;

        private bool falling;
        private bool lastDirLeft;
        private float xSpeed;
        private float fadeOut;
        private Vector2 origPos;
        /// <summary>
        /// Crash sets this to zero when there is no script, and KillHero only hurts while it is
        /// nonzero.
        /// </summary>
        private float currentSpinSpeed;
        private List<Sprite> obstacles;

        /// <summary>
        /// Number of frames Update skips before doing anything; set by SetDelay.
        /// </summary>
        private int delay;
        /// <summary>
        /// The scripted crash paths set this to 70.
        /// </summary>
        private int timer;
        public bool FadeAfterCrash { get; set; }

        public bool RecoilDownward { get; set; }

        public bool IgnoreObstacles { get; set; }

        public bool ShouldBeReset { get; set; }

        public bool Crashed { get; private set; }

        /// <summary>
        /// This code-built blade spins right with no gravity or script, ignores obstacles and has
        /// ShouldBeReset false, so Reset returns before touching the gravity this constructor
        /// leaves null.
        /// </summary>
        public HazardBlade(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginMiddle();
            self.SetCollisionDefinition(-60, -60, 120, 120);
            this.spinDir = SpinDir.Right;
            this.delay = 0;
            this.origPos = new Vector2(self.X, self.Y);
            this.currentSpinSpeed = SpinSpeed;
            IgnoreObstacles = true;
            ShouldBeReset = false;
        }

        public HazardBlade(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            bool ignore = false;
            // Arguments are the spin type (0 Auto, 1 Left, 2 Right), then an optional "true" or
            // "false" for IgnoreObstacles, then the script arguments; "1 true a b" gives a
            // left-turning blade that ignores obstacles and scripts from ["a", "b"]. Other spin
            // types keep the default Auto with gravity off.
            int spinType = int.Parse(args[0]);
            string[] spinArgs = args.Skip(1).ToArray();
            if (spinArgs.Length > 0)
            {
                if (spinArgs[0] == "true" || spinArgs[0] == "false")
                {
                    if (spinArgs[0] == "true")
                    {
                        ignore = true;
                    }
                    spinArgs = spinArgs.Skip(1).ToArray();
                }
            }

            self.setOriginMiddle();
            self.collisionDefinition = new Rectangle(-60, -60, 120, 120);

            self.X = self.X;
            // Gravity ignores collisions and platforms and is capped at 0.5; it stays off unless
            // spin type 0 turns it on or a crash does.
            this.gravity = MovementCreator.CreateGravityMovement(self, level);
            this.gravity.IgnoreCollisions = true;
            this.gravity.IgnorePlatforms = true;
            this.gravity.MaxPull = 0.5f;
            this.gravity.active = false;
            self.AddAnimator(this.gravity);
            switch (spinType)
            {
                case 0:
                    this.spinDir = SpinDir.Auto;
                    this.gravity.active = true;
                    break;
                case 1:
                    this.spinDir = SpinDir.Left;
                    break;
                case 2:
                    this.spinDir = SpinDir.Right;
                    break;
            }

            // An empty first script argument means no script, so movement is left to gravity, or
            // to nothing.
            if (spinArgs.Length > 0 && spinArgs[0] != "")
            {
                this.script = new ScriptedMovement(level,self,spinArgs);
            }

            this.delay = 0;
            this.origPos = new Vector2(self.X, self.Y);
            this.currentSpinSpeed = SpinSpeed;
            IgnoreObstacles = ignore;
            ShouldBeReset = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            obstacles = new List<Sprite>();
            foreach (Sprite s in level.obstacleList.Values)
            {
                if (!s.spriteID.Contains("Flipper") && !s.spriteID.Contains("BattleDoor") && s.spriteID != "")
                {
                    obstacles.Add(s);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                // While delay is above zero it counts down one per frame, and nothing moves,
                // collides or turns.
                if (this.delay == 0)
                {
                    int startX = self.X;
                    if (this.script == null)
                    {
                        // Unscripted Auto blades fall; falling holds the previous frame's
                        // not-grounded state, so landing after a falling frame crashes and resets
                        // the blade, but a blade that starts on the ground doesn't.
                        if (this.spinDir == SpinDir.Auto && gravity != null)
                        {
                            level.col.CheckBottom(parent, this.gravity, null);
                            if (gravity.collision[3] && falling)
                            {
                                // Reset doesn't restore the spin speed that Crash zeroes, so after
                                // its first landing the blade returns to its spawn point and falls
                                // again without turning or hurting the hero, and later landings
                                // skip the dust and shake.
                                Crash();
                                Reset();
                            }
                            falling = !gravity.collision[3];
                        }
                    }
                    else
                    {
                        // A crashed scripted blade stops advancing its script and moves only by
                        // the knockback that Crash set up.
                        if (!this.Crashed)
                        {
                            script.Tick();  
                        }
                    }


                    if (this.xSpeed != 0)
                    {
                        // The int cast drops the fraction: an xSpeed of 4.33 moves 4 pixels a
                        // frame, and -4.33 moves -4.
                        self.X += (int)this.xSpeed;
                    }

                    // After a fading crash, fadeOut is -0.02, which takes alpha from 1 to 0 in
                    // about 50 frames.
                    self.Alpha += this.fadeOut;
                    if (this.ShouldBeReset && this.Crashed && this.timer == 0)
                    {
                        Reset();
                        return;
                    }

                    // A finished script sends the blade back to its spawn point and restarts the
                    // script.
                    if (this.script != null && this.script.ScriptFinished)
                    {
                        Reset();
                    }

                    if (this.fadeOut != 0)
                    {
                        // A fully faded blade is reset and then sits out 100 frames.
                        if (self.Alpha <= 0)
                        {
                            Reset();
                            SetDelay(100);
                        }
                    }

                    // startX is read before any movement, so Spin and lastDirLeft both see this
                    // frame's horizontal travel.
                    CheckCollisions();
                    Spin(startX);
                    // lastDirLeft only changes when X changes, so a blade standing still keeps its
                    // last direction for the next knockback.
                    if (startX - self.X > 0)
                    {
                        lastDirLeft = true;
                    }
                    else if (startX - self.X < 0)
                    {
                        lastDirLeft = false;
                    }
                }
                else
                {
                    this.delay--;
                }
            }
        }

        /// <summary>
        /// The hero counts as hit within 60 pixels of the blade position, a little wider than the
        /// 50-pixel circle used for obstacles, enemies and rocks.
        /// </summary>
        private bool HeroInRange => Geometry.PointDistance(this.self.Position, level.hero.Center) < 60;

        public bool CircleCollision(Rectangle rect)
        {
            // Radius-50 circle centered on the sprite position, which setOriginMiddle puts at the
            // blade's middle.
            return Geometry.CircleCollision(this.self.X, this.self.Y, 50, rect);
        }

        public bool CircleCollision(Sprite other)
        {
            return CircleCollision(other.collisionRect);
        }

        private void Spin(int startX)
        {
            switch (this.spinDir)
            {
                case SpinDir.Auto:
                    if (self.X < startX)
                    {
                        self.angle -= currentSpinSpeed;
                    }
                    else if (self.X > startX)
                    {
                        self.angle += currentSpinSpeed;
                    }

                    break;
                case SpinDir.Left:
                    self.angle -= currentSpinSpeed * 1.5f;
                    break;
                case SpinDir.Right:
                    self.angle += currentSpinSpeed * 1.5f;
                    break;
            }
        }

        private void CheckCollisions()
        {
            if (!this.Crashed)
            {
                // The hero takes no damage while piloting a statue, and KillHero itself does
                // nothing once the blade has stopped spinning.
                if (HeroInRange && level.heroMove.PilotedStatue == null)
                {
                    KillHero();
                }

                // Obstacles are only checked for on-screen blades that don't ignore them; each
                // overlapping obstacle whose bounding rect touches the circle calls Crash, so
                // several overlaps call it several times in one frame.
                if (!IgnoreObstacles && this.self.IsInsideView(level))
                {
                    FastClearList<Sprite> collidedList = level.col.GetCollidableSprites(self);
                    foreach (Sprite collidedSprite in collidedList)
                    {

                        Rectangle bounds = Movements.Collisions.CreateBoundingObstacleRect(collidedSprite);
                        if (CircleCollision(bounds))
                        {

                            Crash();
                        }
                    }
                }

                EnemyManager enemySearcher = level.enemySearcher;
                FastClearList<Sprite> closebies = enemySearcher.GetCloseSprites(self.collisionRect);
                // For each nearby enemy inside the circle, the first animator that implements
                // IBladeKillable is killed; enemies without one are left alone.
                foreach (Sprite enemy in closebies)
                {
                    if (CircleCollision(enemy))
                    {
                        Option<IBladeKillable> killable = Option<IBladeKillable>.None;
                        foreach (SpriteAnimator spr in enemy.SpriteAnimators)
                        {
                            killable = Option.TryCast<IBladeKillable>(spr);
                            if (killable)
                            {
                                break;
                            }
                        }

                        killable.Try(k=>k.Kill());
                    }
                }
            }
        }

        public void Crash()
        {
            // Unscripted blades just stop: the first crash zeroes the spin and adds dust and a
            // shake, and later ones only mark the blade crashed.
            if (this.script == null)
            {
                if (this.currentSpinSpeed != 0)
                {
                    this.currentSpinSpeed = 0;
                    for (int i = 0; i < 10; i++)
                    {
                        level.effects.CreateDustEffect(self.X, self.Y, 60, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
                    }

                    level.cam.SetShakeAmount(6, 0.75f);
                }

                Crashed = true;
                return;
            }

            if (!RecoilDownward)
            {
                // The knockback angle is plus or minus 30 degrees, chosen by lastDirLeft; the
                // horizontal part uses length 5, the vertical part length 9, and the negated
                // vertical part becomes the gravity force.
                float verSpeed = lastDirLeft ? MathHelper.ToRadians(30) : MathHelper.ToRadians(-30);
                Vector2 speed = new Vector2(Geometry.LengthDirX(5, verSpeed), Geometry.LengthDirY(9, verSpeed));

                xSpeed = speed.X;
                gravity.force = -speed.Y;
                gravity.active = true;
                if (!FadeAfterCrash)
                {
                    fadeOut = -0.02f;
                }

                Crashed = true;
                timer = 70;
                for (int i = 0; i < 2; i++)
                {
                    level.effects.CreateDustEffect(self.X, self.Y, 60, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
                }

                level.cam.SetShakeAmount(6, 0.75f);
            }
            else
            {
                // With RecoilDownward, the current sideways speed becomes the gravity force and
                // sideways motion stops.
                this.gravity.force = xSpeed;
                this.gravity.active = true;
                this.xSpeed = 0;

                for (int i = 0; i < 2; i++)
                {
                    level.effects.CreateDustEffect(self.X, self.Y, 60, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
                }
                if (!FadeAfterCrash)
                {
                    fadeOut = -0.02f;
                }

                Crashed = true;
                timer = 70;
                level.cam.SetShakeAmount(6, 0.75f);
            }
        }

        public void SetDelay(int delay)
        {
            this.delay = delay;
        }

        public void Reset()
        {
            if (!ShouldBeReset)
            {
                return;
            }
            // Position, alpha, speeds and the crash state are restored, but not currentSpinSpeed;
            // gravity stays on for Auto blades, so they start falling again.
            this.self.X = (int)this.origPos.X;
            this.self.Y = (int)this.origPos.Y;
            this.xSpeed = 0;
            this.self.Alpha = 1;
            this.gravity.force = 0;
            if (this.spinDir != SpinDir.Auto)
            {
                this.gravity.active = false;
            }


            this.fadeOut = 0f;
            this.Crashed = false;

            if (this.script != null)
            {
                this.script.Reset();
            }
        }

        private void KillHero()
        {
            if (this.currentSpinSpeed != 0)
            {
                level.heroMove.HurtPlayer(30, true, false, true, 30);
            }
        }
    }
}
