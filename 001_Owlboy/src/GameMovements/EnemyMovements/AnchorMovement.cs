/*
 * Runs an anchor projectile that a boss sprite throws across a room. The anchor flies in a
 * straight line, bounces off level collision a set number of times, then arcs back to the thrower
 * and hides. Throw arms it and picks a direction, and Update then drives a small state machine
 * once per frame. Between bounces a Charging pause freezes the animation, and Returning follows a
 * two-part jump curve. The gravity animator is attached only so its wall checks can be used. While
 * active, the anchor hurts the hero on contact and deals heavy damage to nearby shootable sprites.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AnchorMovement : BaseEnemyMovement
    {
        private int goingBackDelay = 60;
        /// <summary>
        /// Public flag, set true only when the final bounce starts the return arc and cleared by
        /// Throw.
        /// </summary>
        public bool goingBack;
        /// <summary>
        /// Sub-pixel position that movement works on; the sprite itself is moved in whole pixels.
        /// </summary>
        private Vector2 pos;
        private float spinAmount;
        private int flashDelay;
        /// <summary>
        /// Bounces counted since the last Throw, compared against timesToHitWall.
        /// </summary>
        private int hitWall;
        private int timesToHitWall = 3;
        private float speed;
        private float angle;
        private RoomMolstrom room;
        private int swooshSoundTimer;
        private int actionCooldown;
        private State state;
        private ShakerMovement shaker;
        private MolstromBattle molstrom;
        private Gravity grav;

        public AnchorMovement(Level level, TextureSprite self, RoomMolstrom room, MolstromBattle molstrom) : base(
            level, self)
        {
            // Starts hidden and inactive, so nothing happens until Throw is called.
            self.Visible = false;
            self.CreateAnimations(level, 1);
            self.DefineAnimation(8, -1, 0, 0.06f);
            self.collisionDefinition = new Rectangle(-24, -24, 48, 48);
            self.setOriginMiddle();
            self.UpdateOffscreen = true;
            self.zOrder = 999999999;
            active = false;
            shaker = new ShakerMovement(level, self);
            self.AddAnimator(shaker);
            // Solid white shader used as a hit flash; Update enables it only while flashDelay is
            // positive.
            self.TexRenderer.shader =
                new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            canBeTangled = false;
            this.room = room;
            this.molstrom = molstrom;
            // Gravity is kept inactive so it never pulls the anchor; only its
            // CheckLeft/Right/Top/Bottom tests are used for bouncing.
            grav = MovementCreator.CreateGravityMovement(_spriteHandler, self, level.collisions, level.obstacleList);
            grav.active = false;
            self.AddAnimator(grav);
        }

        /// <summary>
        /// Resets bounce, spin and state, and aims by the thrower's facing: 315 degrees when
        /// unflipped, 225 when flipped. The drawn angle is the travel angle plus 210 degrees.
        /// </summary>
        public void Throw(int timesToHitWall)
        {
            goingBack = false;
            goingBackDelay = 30;
            self.Visible = true;
            active = true;
            spinAmount = 0;
            pos = self.Position.AsVector2();
            speed = 16;
            state = State.Thrown;
            if (!molstrom.self.IsFlipped)
                angle = 315.ToRadians();
            else
                angle = 225.ToRadians();
            self.angle = angle + 210.ToRadians();
            this.timesToHitWall = timesToHitWall;
            hitWall = 0;
        }

        public float jumpFactor;
        private float jumpTopY;
        private Vector2 origJumpPos;
        private Vector2 targetJumpPos;

        /// <summary>
        /// Stores the start, target and apex height for the return arc and restarts its progress at
        /// zero.
        /// </summary>
        private void SetJumpPosition(int x, int y, int topY)
        {
            pos = self.Position.AsVector2();
            origJumpPos = pos;
            targetJumpPos = new Vector2(x, y);
            jumpFactor = 0;
            jumpTopY = topY;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                flashDelay = flashDelay.StepTowards(1, 0);
                // A bounce sets flashDelay to 5, so the white flash lasts a few frames.
                self.TexRenderer.SetUseEffect(flashDelay > 0);
                self.angle += spinAmount.ToRadians();
                switch (state)
                {
                    case State.Thrown:
                        var posBeforeMoving = new Vector2(self.X, self.Y);
                        float wallAngle = -1;
                        pos.MoveInDirection(speed, angle);
                        // Whole-pixel distance to travel this frame; the loops below step one
                        // pixel at a time so a wall check runs at every pixel crossed.
                        var collisionCheckXTimes = (int) pos.X - (int) posBeforeMoving.X;
                        var collisionCheckYTimes = (int) pos.Y - (int) posBeforeMoving.Y;
                        bool hasCollided = false;
                        bool hurtMolstrom = false;
                        // Horizontal steps run to the end even after a hit, but a hit here stops
                        // the vertical loop.
                        while (collisionCheckXTimes != 0)
                        {
                            if (collisionCheckXTimes > 0)
                            {
                                self.X++;
                                collisionCheckXTimes--;
                                if (grav.CheckRight(self))
                                {
                                    wallAngle = 90;
                                    hasCollided = true;
                                    hurtMolstrom = true;
                                }
                            }
                            else
                            {
                                self.X--;
                                collisionCheckXTimes++;
                                if (grav.CheckLeft(self))
                                {
                                    wallAngle = 90;
                                    hasCollided = true;
                                    hurtMolstrom = true;
                                }
                            }
                        }

                        while (collisionCheckYTimes != 0 && !hasCollided)
                        {
                            if (collisionCheckYTimes > 0)
                            {
                                self.Y++;
                                collisionCheckYTimes--;
                                if (grav.CheckBottom(self))
                                {
                                    wallAngle = 0;
                                    hasCollided = true;
                                    hurtMolstrom = true;
                                }
                            }
                            else
                            {
                                self.Y--;
                                collisionCheckYTimes++;
                                // A ceiling hit does not set hurtMolstrom, so it can bounce the
                                // anchor but never end the throw.
                                if (grav.CheckTop(self))
                                {
                                    wallAngle = 0;
                                    hasCollided = true;
                                }
                            }
                        }

                        if (hasCollided)
                            pos = new Vector2(self.X, self.Y);
                        var wrappedRad = angle % MathHelper.TwoPi;
                        if (wallAngle != -1)
                        {
                            hitWall++;
                            room.GrabEffect();
                            AudioManager.PlaySound("anchorImpact", "sndExplosionSmall2");
                            // Mirrors the travel angle across the wall: new angle = 2*wallAngle -
                            // old, in degrees. Example: moving at 315 into a side wall (90) gives
                            // 90 - 225 = -135, which is 225, so X reverses and Y is kept. A floor
                            // (0) turns 315 into -315, which is 45, so Y reverses instead.
                            var reflectAngle = wrappedRad - Geometry.Rad(wallAngle);
                            var deflectAngle = wallAngle - Geometry.Deg(reflectAngle);
                            angle = Geometry.Rad(deflectAngle);
                            self.angle = angle + 210.ToRadians();
                            // Rewinds to the pre-move position, so the anchor spends the bounce
                            // frame without moving.
                            pos = posBeforeMoving;
                            self.SetPosition(pos);
                            flashDelay = 5;
                            // The throw ends only on a bounce against a side wall or the floor
                            // once the count is reached. Otherwise the anchor pauses and then
                            // flies on.
                            if (hitWall >= timesToHitWall && hurtMolstrom)
                            {
                                hitWall = 0;
                                state = State.Returning;
                                goingBack = true;
                                jumpFactor = 0;
                                // The arc ends at the thrower's X and centre, with its apex 256
                                // pixels (16*16) above the thrower's top.
                                SetJumpPosition(molstrom.self.X, molstrom.self.CenterY, molstrom.self.Y - 16 * 16);
                                spinAmount = 15;
                            }
                            else
                            {
                                // Five-frame pause with the animation frozen on frame 0 before
                                // Charging switches back to Thrown.
                                actionCooldown = 5;
                                state = State.Charging;
                                self.Animator.active = false;
                                self.Animator.CurrentFrame = 0;
                            }
                        }

                        break;
                    case State.Charging:
                        if (actionCooldown > 0)
                        {
                            actionCooldown--;
                        }
                        else
                        {
                            state = State.Thrown;
                            self.Animator.active = true;
                            self.Animator.CurrentFrame = 0;
                        }

                        break;
                    case State.Charged:
                        // Counts down, then resumes flight at speed 18, or resumes the return if
                        // goingBack is already set.
                        actionCooldown--;
                        if (actionCooldown <= 0)
                        {
                            self.Animator.active = true;
                            state = State.Thrown;
                            speed = 18;
                            if (goingBack)
                                state = State.Returning;
                        }

                        break;
                    case State.Returning:
                        // The return only starts moving once the hit flash has run out.
                        if (flashDelay <= 0)
                        {
                            swooshSoundTimer++;
                            // The swoosh sound plays about every 16 frames while the anchor is
                            // returning.
                            if (swooshSoundTimer > 15)
                            {
                                swooshSoundTimer = 0;
                                AudioManager.PlaySound("anchorSwoosh", "swoosh");
                            }

                            if (jumpFactor < 1f)
                            {
                                // At 0.02 per frame, the arc takes about 50 frames.
                                jumpFactor += 0.02f;

                                // Apex point: halfway between start and target on X, at jumpTopY
                                // on Y.
                                var dirBetween = new Vector2(
                                    targetJumpPos.X + (origJumpPos.X - targetJumpPos.X) / 2,
                                    jumpTopY);
                                // In the first half, X moves linearly to the midpoint and Y eases
                                // out up to the apex. In the second half, the factor is remapped
                                // to 0..1 (e.g. 0.6 becomes 0.2) and Y eases in down to the
                                // target.
                                if (jumpFactor <= 0.5f)
                                {
                                    pos.X = Tween.ByFunction(origJumpPos.X, dirBetween.X, jumpFactor * 2,
                                        Tween.LinearTween);
                                    pos.Y = Tween.ByFunction(origJumpPos.Y, dirBetween.Y, jumpFactor * 2,
                                        Tween.EaseOutSine);
                                }
                                else
                                {
                                    pos.X = Tween.ByFunction(dirBetween.X, targetJumpPos.X, jumpFactor * 2 - 1,
                                        Tween.LinearTween);
                                    pos.Y = Tween.ByFunction(dirBetween.Y, targetJumpPos.Y, jumpFactor * 2 - 1,
                                        Tween.EaseInSine);
                                    // At the end of the arc the anchor deactivates and hides until
                                    // the next Throw.
                                    if (jumpFactor >= 1)
                                    {
                                        active = false;
                                        self.Visible = false;
                                    }
                                }
                            }

                            self.SetPosition(pos);
                        }

                        break;
                }

                // Contact damage to the hero applies in every state while active, including the
                // pause and the return.
                if (self.CollidesWith(level.hero.collisionRect))
                    level.heroMove.HurtPlayer(50, true, false, true, 30, self);

                // The close-sprite query uses the plain collision rectangle, but hits are tested
                // against this rectangle grown by 32.
                var rect = self.collisionRect.WithInflate(32, 32);
                var sprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
                foreach (var sprite in sprites)
                {
                    if (rect.Intersects(sprite.collisionRect))
                    {
                        var shootable = sprite.TryGetAnimator<IShootable>();
                        if (shootable.HasValue)
                        {
                            // Only sprites with an IShootable animator take damage, and each
                            // overlapping one is hit every frame.
                            shootable.Value.HurtEnemy(1000, "MolstromAnchor", this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Thrown and Charging alternate on bounces, and Returning ends the throw.
        /// </summary>
        private enum State
        {
            Thrown,
            Charging,
            Charged,
            Returning
        }
    }
}
