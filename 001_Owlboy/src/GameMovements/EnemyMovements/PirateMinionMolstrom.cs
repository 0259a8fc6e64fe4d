/*
 * Runs a small enemy that leaps in moving right, runs until it passes X = 390 in the direction it
 * faces, jumps onto a wall, slides down it and kicks off back into the run, hurting the hero on
 * contact. Each Update calls the base update, ticks the hit flash and checks contact damage, then
 * advances a five-state machine. Every jump writes its vertical speed into grav.force and keeps
 * the horizontal part in velocity.X, which MoveHorizontal applies one pixel at a time. Bullet hits
 * and the anchor action lead to Destroy, which spawns explosions and pooled debris before removing
 * the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateMinionMolstrom : PirateWorkerBase, IShootable
    {
        private enum Status { Entering, Run, JumpToWall, Sliding, JumpOffWall }

        /// <summary>
        /// The constructor resets this to 2, so two GeddyBullet hits destroy the enemy.
        /// </summary>
        private int hp = 3;
        private Vector2 pos;
        private Vector2 velocity;
        private Status status;

        private float maxVelocity;
        private int actionTimer;
        /// <summary>
        /// Frames remaining of the hit flash shown through the full-colour shader.
        /// </summary>
        private int flashDelay;

        private bool jumpingToWall;
        /// <summary>
        /// Frames to cling to a wall before kicking off; re-rolled to 15 plus a random amount each
        /// time the enemy sticks.
        /// </summary>
        private int wallKickDelay;

        /// <summary>
        /// Every bulletDamage call sets this to Destroy, whatever the bullet type.
        /// </summary>
        public BulletCollisionType bulletCollision { get; private set; }

        public PirateMinionMolstrom(Level level, TextureSprite self)
            : base(level, self)
        {
            hp = 2;
            pos = self.Pos;
            self.IsFlipped = true;
            // Keeps updating while off screen, so the entry leap and wall slides continue out of
            // view.
            self.UpdateOffscreen = true;
            maxVelocity = 2 + Utility.Randomize(1.0f);
            velocity.X = maxVelocity;
            status = Status.Entering;
            anims.setAnimation("jumpUp");
            float vel = 6 + Utility.Randomize(4);
            // The leap uses speed 6 plus a random amount at 315 degrees. Only velocity.Y goes to
            // gravity; Entering moves X by a fixed 3 per frame rather than by velocity.X.
            velocity = Geometry.ToVector(vel, Geometry.Rad(315));
            grav.force = velocity.Y;
            grav.MaxPull = 0.3f;
            grav.PullDelay = 0.3f;

            wallKickDelay = 10 + Utility.Randomize(5);

            metalDebris = level.sharedPools.Get("metalDebrisLite", 100, level.effects.PremakeMetalDebrisLite);
            level.AddToEnemyList(self);
            // The shader is loaded here but only applied through UseEffect while a hit flash runs.
            self.Shader = new FullColorShader(_spriteHandler);
            self.Shader.LoadEffect();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // bulletDamage sets 7. Decrementing before the test keeps the effect on for six
            // updates (values 6 down to 1) and turns it off when the count reaches 0.
            if (flashDelay > 0)
            {
                flashDelay--;
                self.UseEffect = flashDelay > 0;
            }

            // Contact damage is checked every frame in every state, including mid-air and on the
            // wall.
            if (self.CollidesWith(level.hero))
            {
                level.heroMove.HurtPlayer(30, true, false, true, 30, self);
            }

            switch (status)
            {
                case Status.Entering:
                    {
                        self.X += 3;

                        // Switches to jumpDown once grav.force becomes positive.
                        if (grav.force > 0)
                        {
                            anims.setAnimation("jumpDown");
                        }

                        // Landing hands over to Run. The run animation speed is randomized per
                        // enemy so that several enemies don't animate in step.
                        if (grav.CheckBottom(self))
                        {
                            status = Status.Run;
                            float speed = 0.04f + Utility.Randomize(0.01f);
                            self.Animator.setAnimationSpeed("run", speed);
                            StartRun();
                        }
                        break;
                    }
                case Status.Run:
                    {
                        UpdateRun();

                        bool jumping = false;
                        // Flipped enemies head toward higher X (Entering adds to X while flipped),
                        // so each one jumps once it crosses 390 going its own way.
                        if(self.IsFlipped)
                        {
                            if(self.X > 390)
                            {
                                jumping = true;
                            }
                        }
                        else
                        {
                            if(self.X < 390)
                            {
                                jumping = true;
                            }
                        }

                        if(jumping)
                        {
                            status = Status.JumpToWall;
                            AudioManager.PlaySound("PirateMinionMolstromJump", "sndOtusJump");

                            float vel = 10 + Utility.Randomize(3);

                            // The jump angle is mirrored about 270 degrees: 270 minus (20 +
                            // random) when unflipped, 270 plus the same offset when flipped, at
                            // speed 10 plus a random amount.
                            float dir = (270 - (20 + Utility.Randomize(30)));
                            if(self.IsFlipped)
                            {
                                dir = (270 + (20 + Utility.Randomize(30)));
                            }

                            velocity = Geometry.ToVector(vel, Geometry.Rad(dir));
                            grav.force = velocity.Y;
                            anims.setAnimation("jumpUp");
                        }
                        break;
                    }
                case Status.JumpToWall:
                    {
                        if (grav.force > 0)
                        {
                            anims.setAnimation("jumpDown");
                        }

                        // Horizontal motion is stepped per pixel with wall checks; vertical motion
                        // is left to the gravity animator.
                        MoveHorizontal(velocity.X);
                        bool stuck = false;
                        // Which side-collision flag counts depends on facing: index 0 while
                        // flipped, index 2 otherwise.
                        if (self.IsFlipped)
                        {
                            if (grav.collision[0])
                            {
                                stuck = true;
                            }
                        }
                        else
                        {
                            if (grav.collision[2])
                            {
                                stuck = true;
                            }
                        }
                        if (stuck)
                        {
                            status = Status.Sliding;
                            wallKickDelay = 15 + Utility.Randomize(5);
                            // Flipping on contact turns the enemy away from the wall; the new
                            // facing then picks the dust angle and, later, the kick direction.
                            self.IsFlipped = !self.IsFlipped;

                            // CreateLandingDust can return null. The dust is turned 90 degrees one
                            // way or the other to match the new facing.
                            ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.Y);
                            if (dust != null)
                            {
                                if (self.IsFlipped)
                                {
                                    dust.angle = Utility.ToRadians(90);
                                }
                                else
                                {
                                    dust.angle = -Utility.ToRadians(90);
                                }
                            }

                            // Sliding moves Y from this float, starting from zero velocity, so the
                            // slide begins at rest.
                            pos = self.Pos;
                            velocity = Vector2.Zero;
                            anims.setAnimation("wallSlide");
                            pos = self.Position.AsVector2();
                        }
                        break;
                    }
                case Status.Sliding:
                    {
                        // Speed grows by 0.1 per frame until it reaches 4, which takes about 40
                        // frames. Y is truncated to int when written back.
                        if (velocity.Y < 4)
                        {
                            velocity.Y += 0.1f;
                        }
                        pos.Y += velocity.Y;
                        self.Y = (int)pos.Y;
                        // Past Y = 480 the enemy drops off with a short hop (speed 3 plus random)
                        // instead of waiting for the kick timer. 415 degrees is 55 plus a full
                        // turn, which mirrors 125 about 90.
                        if (pos.Y > 480)
                        {
                            status = Status.JumpOffWall;
                            AudioManager.PlaySound("PirateMinionMolstromJumpOffWall", "sndOtusJump");
                            anims.setAnimation("jumpUp");
                            float vel = 3 + Utility.Randomize(1);

                            float dir = Geometry.Rad(125);
                            if(self.IsFlipped)
                            {   
                                dir = Geometry.Rad(415);
                            }

                            velocity = Geometry.ToVector(vel, dir);
                            grav.force = velocity.Y;
                            grav.MaxPull = 0.3f;
                            grav.PullDelay = 0.3f;
                            // Gravity is switched back on by both exits from Sliding.
                            grav.active = true;
                        }
                        else
                        {
                            // Otherwise the kick fires when wallKickDelay reaches 0. It uses speed
                            // 7 plus random, at 270 minus (45 + random) unflipped or 315 plus
                            // random flipped, mirrored about 270 like the wall jump.
                            wallKickDelay--;
                            if(wallKickDelay <= 0)
                            {
                                status = Status.JumpOffWall;
                                AudioManager.PlaySound("PirateMinionMolstromJumpOffWall", "sndOtusJump");
                                anims.setAnimation("jumpUp");
                                float vel = 7 + Utility.Randomize(3);

                                float dir = (270 - (45 + Utility.Randomize(15)));
                                if (self.IsFlipped)
                                {
                                    dir = 315 + Utility.Randomize(15);
                                }

                                velocity = Geometry.ToVector(vel, Geometry.Rad(dir));
                                grav.force = velocity.Y;
                                grav.MaxPull = 0.3f;
                                grav.PullDelay = 0.3f;
                                grav.active = true;
                            }
                        }

                        break;
                    }
                case Status.JumpOffWall:
                    {
                        if (grav.force > 0)
                        {
                            anims.setAnimation("jumpDown");
                        }

                        MoveHorizontal(velocity.X);
                        // Landing from the kick resumes Run without re-rolling the animation
                        // speed.
                        if (grav.CheckBottom(self))
                        {
                            status = Status.Run;
                            StartRun();
                        }
                        break;
                    }
            }
        }

        private bool MoveHorizontal(float xSteps)
        {
            // The cast truncates toward zero: 7.9 moves 7 pixels right, -7.9 moves 7 left, and any
            // magnitude under 1 moves nothing.
            int steps = (int)xSteps;
            bool stuck = false;
            // Each pixel is taken only after CheckRight or CheckLeft reports clear, so a fast jump
            // cannot pass through a wall. The first blocked pixel ends the loop and returns true.
            while (Utility.Abs(steps) > 0)
            {
                if (steps > 0)
                {
                    if (!grav.CheckRight(self))
                    {
                        self.X++;
                        steps--;
                    }
                    else
                    {
                        stuck = true;
                        steps = 0;
                    }
                }
                else
                {
                    if (!grav.CheckLeft(self))
                    {
                        self.X--;
                        steps++;
                    }
                    else
                    {
                        stuck = true;
                        steps = 0;
                    }
                }
            }

            return stuck;
        }


        private void Destroy()
        {
            AudioManager.PlaySound("PirateMinionMolstromDestroy", "sndHit");
            level.cam.SetWildShake(6, 0.25f, 3);

            // Three explosions and ten debris pieces are offset from the sprite's centre by 16
            // minus a random amount on each axis.
            for (int i = 0; i < 3; i++)
            {
                int posX = self.CenterX + 16 - Utility.Randomize(32);
                int posY = self.CenterY + 16 - Utility.Randomize(32);
                Vector2 pos = new Vector2(posX, posY);
                level.effects.CreateSmallExplosion(pos, self.Layer);
            }
            for (int i = 0; i < 10; i++)
            {
                int posX = self.CenterX + 16 - Utility.Randomize(32);
                int posY = self.CenterY + 16 - Utility.Randomize(32);
                metalDebris.PlaceParticle(posX, posY, self.Layer);
            }
            self.destroy();
        }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // The bullet is told to break on every call, even for a null bullet or a type that
            // does no damage here.
            bulletCollision = BulletCollisionType.Destroy;
            if(bullet != null)
            {
                switch(bullet.GetBulletType)
                {
                    // Shotgun blast and hammer kill outright. Only GeddyBullet spends hp, and each
                    // such hit starts a seven-frame flash.
                    case BulletType.AlphonseShotgunBlast:
                        {
                            Destroy();
                            break;
                        }
                    case BulletType.GeddyHammer:
                        {
                            Destroy();
                            break;
                        }
                    case BulletType.GeddyBullet:
                        {
                            hp--;

                            flashDelay = 7;
                            if(hp <= 0)
                            {
                                Destroy();
                            }
                            break;
                        }

                }
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // Only the anchor action is handled; any other action returns false and leaves the
            // enemy untouched.
            if (action == "MolstromAnchor")
            {
                // The freeze screen is added only if none is active, so several enemies hit at
                // once don't stack freezes.
                if (!GameInfo.ScreenManager.ContainsScreen(typeof(StopTimeScreen)))
                {
                    level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
                    GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 3));
                }

                level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
                Destroy();
                return true;
            }

            return false;
        }


    }
}
