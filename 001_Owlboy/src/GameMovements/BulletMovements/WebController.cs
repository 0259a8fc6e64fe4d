/*
 * Swings a hidden sprite between two web strands anchored at fixed points, and hangs a target
 * sprite below it. Each frame a spring-like pull toward the anchors' midpoint, the player's input
 * and a drag against the velocity feed the velocity, and the two strands are then re-aimed and
 * resized to reach the sprite. Stretching the web more than 40 units from the midpoint costs one
 * web hp, and at zero the web breaks and the hero is put into flight. GeddyCaughtInWebMovement is
 * attached to the target once the Geddy flag is set, the hero is active and no event is queued;
 * spin-attack hits then shake the web through ShakeWeb, and its last hit tears down the controller
 * and strands.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.BulletMovements
{
    public class WebController : SpriteAnimator
    {
        private Vector2 pos;
        private Vector2 velocity;
        private Vector2 midPoint;
        public TextureSprite sprWeb1;
        public TextureSprite sprWeb2;
        public TextureSprite sprTarget;
        bool playerIsCaughtInWeb;
        public bool PlayerIsCaughtInWeb
        {
            get { return playerIsCaughtInWeb; }
            set
            {
                playerIsCaughtInWeb = true;
            }
        }
        int squiggleCooldown = 180;
        /// <summary>
        /// Set to 60 by DamageWeb and counted down to zero by UpdateCooldowns.
        /// </summary>
        int playerShakeCooldown;
        public bool geddyCaughtInWeb;
        int geddyCommentCooldown = 60;
        float shakeSpeedX = 0.5f;
        float shakeSpeedY = 0.5f;
        /// <summary>
        /// Each DamageWeb call takes one, so seven separate stretches past 40 units break the web.
        /// </summary>
        int hp = 7;
        Vector2 accel;
        /// <summary>
        /// Latch so one stretch costs only one hp; the sprite must come back within 40 units of the
        /// midpoint before another stretch counts.
        /// </summary>
        bool reachedBreakPoint;
        int flashDelay;
        GeddyCaughtInWebMovement geddyCaughtInWebMovement;
        /// <summary>
        /// Frames left before Back can open the quit screen again.
        /// </summary>
        int pauseMenuCooldown = 0;

        /// <summary>
        /// Update reads sprWeb1 and sprWeb2, so TrapTarget must run before the first Update when
        /// this constructor is used.
        /// </summary>
        public WebController(Level level, TextureSprite self)
            : base(level, self)
        {

        }

        public WebController(Level level, TextureSprite self, TextureSprite target, int x, int y, int x2, int y2)
            :base(level, self)
        {
            TrapTarget(target, x, y, x2, y2);
        }

        /// <summary>
        /// Both strands use a 128x8 texture; origin (0, 4) puts the pivot at the middle of the left
        /// edge, so each strand turns about its anchor, and Repeat tiles the texture as UpdateWeb
        /// changes the width.
        /// </summary>
        public void TrapTarget(TextureSprite target, int x, int y, int x2, int y2)
        {
            sprTarget = target;

            sprWeb1 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8,
                x, y, level.spriteLayer, true);
            sprWeb1.origin = new Vector2(0, 4);
            sprWeb1.zOrder = -10000;
            sprWeb1.TexRenderer.Repeat = true;

            sprWeb2 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8,
                x2, y2, level.spriteLayer, true);
            sprWeb2.origin = new Vector2(0, 4);
            sprWeb2.zOrder = -10000;
            sprWeb2.TexRenderer.Repeat = true;

            // Integer positions divide with truncation, e.g. anchors at X 10 and 15 give a
            // midpoint X of 12.
            midPoint.X = (sprWeb1.X + sprWeb2.X) / 2;
            midPoint.Y = (sprWeb1.Y + sprWeb2.Y) / 2;
            pos = new Vector2(self.X, self.Y);

            // Keeps the physics running offscreen while the controlling sprite itself stays
            // invisible and only the strands are drawn.
            self.UpdateOffscreen = true;

            self.Visible = false;
        }

        public Vector2 StartPoint
        {
            get { return sprWeb1.Pos; }
        }

        public Vector2 EndPoint
        {
            get { return sprWeb2.Pos; }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (flashDelay > 0)
            {
                flashDelay--;
                if (flashDelay <= 0) sprTarget.SpriteRenderer.SetUseEffect(false);
            }

            float accelRate = 0.1f;
            var dAccel = Vector2.Zero;
            
            // Recomputed each frame so the rest point follows the anchors' current positions.
            midPoint = new Vector2((sprWeb1.X + sprWeb2.X) / 2, (sprWeb1.Y + sprWeb2.Y) / 2);
            float dist = Geometry.PointDistance(pos, midPoint);
            float dir = Geometry.PointDirection(pos, midPoint);
            const float acclRatio = 75;
            // The pull grows with distance and replaces last frame's accel rather than adding to
            // it, e.g. 30 units away gives 0.4 per frame toward the midpoint.
            float restoringDist = dist / acclRatio;
            accel = Geometry.ToVector(restoringDist, dir);

            if (playerIsCaughtInWeb && !level.heroMove.InputDisabled)
            {
                var state = Input.State;

                // Face buttons also steer. With mouse control the pairs are swapped and the rate
                // stays 0.1; otherwise it is 0.15.
                bool left = state.B, right = state.X, up = state.Y, down = state.A;
                if(Input.mouseControl)
                {
                    right = state.B;
                    left = state.X;
                    up = state.A;
                    down = state.Y;
                }
                else
                {
                    accelRate = .15f;
                }

                // Only fresh presses play a creak, chosen from numbered variants, so holding a
                // direction stays silent.
                if (state.RightPressed || state.LeftPressed || state.UpPressed || state.DownPressed ||
                    state.XPressed || state.BPressed || state.YPressed || state.APressed )
                {
                    int randomInt = 1 + Utility.Randomize(5);
                    AudioManager.PlaySound("WebSqueak", "creak" + randomInt);
                }

                // The non-short-circuit OR merges the direction and the button. Holding opposite
                // directions cancels out.
                if (state.Right | right)
                {
                    accel.X += accelRate;
                }
                if (state.Left | left)
                {
                    accel.X -= accelRate;
                }
                if (state.Up | up)
                {
                    accel.Y -= accelRate;
                }
                if (state.Down | down)
                {
                    accel.Y += accelRate;
                }

                if (!reachedBreakPoint)
                {
                    float targetDist = Geometry.PointDistance(pos, midPoint);
                    if (targetDist > 40)
                    {
                        reachedBreakPoint = true;

                        DamageWeb();
                    }
                }
                else if (Geometry.PointDistance(pos, midPoint) < 40)
                {
                    reachedBreakPoint = false;
                }

                // The 30-frame cooldown stops one held or repeated press from reopening the quit
                // screen at once.
                if(pauseMenuCooldown == 0 && Input.State.BackPressed)
                {
                    level.heroMove.OpenQuitScreen();
                    pauseMenuCooldown = 30;
                }
            }

            

            // Drag adds a vector of 0.2 times the accel's length pointing against the velocity,
            // e.g. an accel of length 0.5 adds 0.1 opposing the motion.
            const float accelDecay = 0.2f;
            float angle = Geometry.ToAngle(velocity) + Geometry.Rad(180);
            dAccel = Geometry.ToVector(accel.Length() * accelDecay, angle);

            accel += dAccel;

            // Velocity is updated before position, so this frame's accel already moves the sprite
            // this frame.
            velocity.X += accel.X;
            velocity.Y += accel.Y;

            pos += velocity;

            self.SetPosition(pos);

            if (sprTarget != null)
            {
                sprTarget.X = self.X;
                // The target hangs below the web sprite, offset by its own collision height.
                sprTarget.Y = self.Y + sprTarget.collisionRect.Height;
            }
            
            CheckOtusBreakFree();

            UpdateCooldowns();

            // Runs after SetPosition so the strands end exactly at the sprite's new position.
            UpdateWeb(sprWeb1);
            UpdateWeb(sprWeb2);
            

            
        }

        /// <summary>
        /// Hands the trapped target to a GeddyCaughtInWebMovement once geddyCaughtInWeb is set, the
        /// hero is active, no event is pending and the otusBrokeFreeFromWeb flag is absent.
        /// </summary>
        private void CheckOtusBreakFree()
        {
            if (geddyCaughtInWeb)
            {
                if (level.heroMove.active && level.gameEvents.isEmpty() &&
                    !level.Flags.ContainsKey("otusBrokeFreeFromWeb"))
                {
                    sprTarget.AddAnimator(new GeddyCaughtInWebMovement(level, sprTarget, this));
                    level.AddToNpcList(sprTarget);
                    level.AddToEnemyList(sprTarget);

                    StartEvent("DungeonVellie\\otusBrokeFreeFromWeb");
                }
            }
               
        }
        
        /// <summary>
        /// Counts both cooldowns down by one per frame, stopping at zero.
        /// </summary>
        private void UpdateCooldowns()
        {
            playerShakeCooldown = Utility.StepTowards(playerShakeCooldown, 1, 0);
            pauseMenuCooldown = Utility.StepTowards(pauseMenuCooldown, 1, 0);
        }

        private void CheckSquiggle()
        {
            if (sprTarget != null)
            {
                sprTarget.X = self.X;
                sprTarget.Y = self.Y + sprTarget.collisionRect.Height;

                squiggleCooldown--;
                if (squiggleCooldown <= 0 && playerShakeCooldown <= 0)
                {
                    squiggleCooldown = 120 + GameInfo.random.Next(120);
                    float motionAngle = MathHelper.ToRadians(GameInfo.random.Next(360));
                    double totalDistance = 1 + GameInfo.random.NextDouble();
                    velocity.X += (float)(totalDistance * Math.Cos(motionAngle));
                    velocity.Y += (float)(totalDistance * Math.Sin(motionAngle));
                }
                else if (playerIsCaughtInWeb)
                {
                    if (geddyCommentCooldown <= 0)
                    {
                        geddyCommentCooldown = 180 + Utility.Randomize(120);
                        StartEvent("DungeonVellie\\geddyWebDoomed");
                    }
                    else geddyCommentCooldown--;
                }
            }
        }

        /// <summary>
        /// On the last hp the order matters: the dust effect reads the strand positions, so it must
        /// run before the strands are destroyed.
        /// </summary>
        void DamageWeb()
        {
            reachedBreakPoint = true;
            hp--;
            playerShakeCooldown = 60;
            AudioManager.PlaySound("WebControllerDamageWeb", "sndHit");
            level.effects.CreateHitSteamEffect(self.X, self.Y, 0, 360, 3, 8, null, 99999, -1.0f);

            if (hp <= 0)
            {
                CreateWebDestroyEffect();
                OnWebBreak();
                DestroyWebsAndAnchors();
                self.destroy();
            }
        }

        /// <summary>
        /// Leaves the hero flying with no gravity pull, input disabled and cutscene bars shown,
        /// both requested under the "cutscene" key.
        /// </summary>
        protected virtual void OnWebBreak()
        {
            var hero = level.heroMove;
            hero.active = true;
            hero.StartFlight();
            hero.gravity.force = 0;
            hero.IsFlying = true;

            hero.gravity.MaxPull = 0;
            hero.gravity.PullDelay = 0;

            hero.InputDisabled.AddRequest("cutscene");
            level.CutsceneManager.RequestCutsceneBars("cutscene");
        }

        /// <summary>
        /// Replaces the velocity rather than adding to it, e.g. 90 degrees at speed 5 gives (0, 5).
        /// eventName starts only when Utility.Randomize(2) returns 0.
        /// </summary>
        public void ShakeWeb(float degrees, float speed, string eventName )
        {
            float angle = Utility.ToRadians(degrees);

            velocity.X = (float)(speed * Math.Cos(angle));
            velocity.Y = (float)(speed * Math.Sin(angle));

            AudioManager.PlaySound("WebControllerShakeWeb", "sndWebWiggle");

            int random = Utility.Randomize(2);
            if(random == 0)
            {
                StartEvent(eventName);
            }
        }

        /// <summary>
        /// dX and dY point from the sprite to the anchor, so adding 180 degrees turns the strand to
        /// run from its anchor toward the sprite.
        /// </summary>
        private void UpdateWeb(TextureSprite sprWeb)
        {
            int dX = sprWeb.X - self.X;
            int dY = sprWeb.Y - self.Y;
            float angleToMid = (float)Math.Atan2(dY, dX);
            sprWeb.angle = angleToMid + Geometry.Rad(180);

            // Width equals the anchor-to-sprite distance, e.g. 50 for an offset of (30, 40).
            sprWeb.SetDestinationRectWidth((int)Math.Sqrt(Math.Pow(self.X - sprWeb.X, 2) + Math.Pow(self.Y - sprWeb.Y, 2)));

            var renderer = (sprWeb.SpriteRenderer as TextureSpriteRenderer);
            // Matching the source width to the drawn width makes the repeating texture tile
            // instead of stretching.
            renderer.SetSourceRectWidth(sprWeb.DestinationRect.Width);
        }

        /// <summary>
        /// Walks from each anchor toward the sprite in 16-unit steps, puffing dust at each step
        /// until within 32 units. From 100 units away that is 5 puffs; from within 32 there are
        /// none.
        /// </summary>
        public void CreateWebDestroyEffect()
        {
            Vector2 targetPos = new Vector2(self.X, self.Y);
            Vector2 w1Pos = new Vector2(sprWeb1.X, sprWeb1.Y);
            Vector2 w2Pos = new Vector2(sprWeb2.X, sprWeb2.Y);

            float w1Dir = Geometry.PointDirection(w1Pos, targetPos);
            float w2Dir = Geometry.PointDirection(w2Pos, targetPos);

            while(Geometry.PointDistance(w1Pos, targetPos) > 32)
            {
                Geometry.MoveInDirection(ref w1Pos, 16, w1Dir);

                level.effects.CreateDustEffect(w1Pos.X.Floor(), w1Pos.Y.Floor(), 0, level.spriteLayer, 0.005f,
                    -1, -3, -2, 2, 1f, 1f);
            }

            while (Geometry.PointDistance(w2Pos, targetPos) > 32)
            {
                Geometry.MoveInDirection(ref w2Pos, 16, w2Dir);

                level.effects.CreateDustEffect(w2Pos.X.Floor(), w2Pos.Y.Floor(), 0, level.spriteLayer, 0.005f,
                    -1, -3, -2, 2, 1f, 1f);
            }
        }

        /// <summary>
        /// Removes only the strands; callers destroy self separately.
        /// </summary>
        public void DestroyWebsAndAnchors()
        {
            sprWeb1.destroy();
            sprWeb2.destroy();
        }
    }
    

    public class GeddyCaughtInWebMovement : Owlboy.GameMovements.EnemyMovements.BaseEnemyMovement
    {
        WebController webController;
        int flashDelay;
        int hitCooldown;

        public GeddyCaughtInWebMovement(Level level, TextureSprite self, WebController webController) : base(level, self)
        {
            this.webController = webController;
            // Ordinary bullet collision is off, but bulletDamage still handles spin attacks.
            bulletCollision = EnemyMovements.BulletCollisionType.Nothing;

            // The white solid-color shader is the hit flash that Update switches on and off
            // through SetUseEffect.
            self.SpriteRenderer.shader = new Owlboy.Shaders.FullColorShader(this._spriteHandler, "solidColor", Color.White);
            (self.SpriteRenderer.shader as Owlboy.Shaders.FullColorShader).LoadEffect();

            // Five spin-attack hits, at least 15 frames apart, free the target.
            health = 5;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if(bullet.bulletType == BulletType.HeroSpinAttack && hitCooldown <= 0)
            {
                AudioManager.PlaySound("GeddyCaughtInWebSpun", "sndHit");
                level.effects.CreateHitSteamEffect(self.X, self.Y, 0, 360, 3, 8, null, 99999, -1.0f);
                flashDelay = 7;
                health--;
                hitCooldown = 15;

                // Tears down the web, clears the reference, gives the target an upward gravity
                // force, queues the breakout event, and detaches this movement from the sprite.
                if(health <= 0)
                {
                    webController.CreateWebDestroyEffect();
                    webController.DestroyWebsAndAnchors();
                    webController.self.destroy();
                    webController = null;

                    var gravity = self.GetAnimator<Gravity>();
                    gravity.force = -3;

                    LevelCreator.QueueEvent(level, "DungeonVellie\\GeddyBrokeFreeFromWebs");
                    active = false;
                    self.SpriteAnimators.Remove(this);
                }
                else
                {
                    // The angle runs from the bullet to the target, so the web is shoved away from
                    // the hit.
                    float degrees = Geometry.ToDegrees(Geometry.PointDirection(
                        bullet.self.X, bullet.self.Y, self.X, self.Y));
                    webController.ShakeWeb(degrees, 5 + Utility.Randomize(3), "DungeonVellie\\geddyWebComments");
                }
            }
            
            // Runs for every bullet, whether or not it was a spin attack.
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet: null);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            hitCooldown = Utility.StepTowards(hitCooldown, 1, 0);

            if(flashDelay > 0)
            {
                flashDelay--;
                // The flash stays on while flashDelay is positive and turns off on the frame it
                // reaches zero.
                self.SpriteRenderer.SetUseEffect(flashDelay > 0);
            }
        }
        
    }
}
