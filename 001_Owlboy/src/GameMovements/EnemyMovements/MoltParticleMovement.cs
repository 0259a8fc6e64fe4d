/*
 * Moves one flame particle in a straight line at a given angle while its animation plays, then
 * fades and shrinks it until it flags itself Destroyed for its owner to recycle. Reset restarts it
 * from the sprite's current position. SetSpeed and Evaporate let other code halt or remove it
 * early. Update moves it, hurts the hero while it is nearly opaque and sends a zero-damage
 * "moltFlame" hit to every enemy it touches.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MoltParticleMovement : SpriteAnimatorInteractive
    {
        private LightweightAnimator anims;

        /// <summary>
        /// Position is kept as a float vector and written to the sprite each tick, so speeds below
        /// a pixel per tick still accumulate.
        /// </summary>
        private Vector2 pos;
        private float speed;
        private float angle;

        public bool Destroyed
        {
            get;
            private set;
        }

        public MoltParticleMovement(Level level, TextureSprite self) : base(level, self)
        {
            // Frame counter for the flame's animation; Update reads its frame to decide when
            // fading begins.
            this.anims = new LightweightAnimator(level, self, 9, 100.ToSeconds(), false, false);
            self.AddAnimator(this.anims);
            this.active = true;
            this.pos = self.Pos;
        }

        public void Reset(float newAngle, float newSpeed, int zOrder)
        {
            this.Destroyed = false;
            this.anims.CurrentFrame = 0;
            this.speed = newSpeed;
            this.angle = newAngle;
            // Reset takes its start point from the sprite, so the caller must move the sprite
            // first.
            this.pos = self.Pos;
            this.self.angle = Geometry.Rad((360).Randomize());
            this.self.Alpha = 1f;
            this.self.Visible = true;
            this.self.zOrder = zOrder;
        }

        public void Evaporate()
        {
            this.self.Visible = false;
            this.self.Alpha = 0f;
            // The destination rectangle goes back to 55 by 55, so a reused particle starts at full
            // size after Update has shrunk it.
            this.self.SetDestinationRectWidth(55);
            this.self.SetDestinationRectHeight(55);
            this.Destroyed = true;
        }

        public void SetSpeed(float newSpeed)
        {
            // Only the change from moving to stopped jumps the animation to its last frame and
            // sets alpha to 0.9, which sends the next Update into the fading branch.
            if(this.speed > 0f && newSpeed <= 0f)
            {
                this.anims.CurrentFrame = this.anims.MaxFrame - 1;
                this.self.Alpha = 0.9f;
                this.self.Visible = true;
            }
            this.speed = newSpeed;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(this.active)
            {
                var movement = Geometry.ToVector(this.speed, angle);
                
                this.pos += movement;
                this.self.SetPosition(this.pos);

                // Full alpha is the growing phase. Fading starts once the frame reaches MaxFrame -
                // 3; alpha then drops below 1, and the else branch runs on every later tick.
                if(this.self.Alpha >= 1f)
                {
                    this.speed = Utility.StepTowards(this.speed, 0.1f, 0f);
                    this.self.Visible = true;
                    if(this.anims.CurrentFrame >= this.anims.MaxFrame - 3)
                    {
                        this.self.Alpha -= 0.1f;
                    }
                }
                else
                {
                    this.speed -= Utility.StepTowards(this.speed, 0.2f, 0f);
                    this.self.AddDestinationRectWidth(-4);
                    this.self.AddDestinationRectHeight(-4);
                    // From 0.9, alpha falls by 0.1 each tick, with width and height each cut by 4.
                    // After about nine ticks the particle is hidden, restored to 55 by 55 and
                    // flagged Destroyed.
                    this.self.Alpha -= 0.1f;
                    
                    if(this.self.Alpha <= 0f)
                    {
                        this.self.Visible = false;
                        this.self.SetDestinationRectWidth(55);
                        this.self.SetDestinationRectHeight(55);
                        this.Destroyed = true;
                    }
                }

                // Damaging the player
                if(this.self.Alpha >= 0.9f)
                {
                    // The hero is hurt only while alpha is at least 0.9, that is, before fading
                    // has gone more than one step.
                    if(this.self.CollidesWith(this.level.hero))
                    {
                        this.level.heroMove.HurtPlayer(5, true, false, true, 30, this.self, 30, 5, 0, 0, false, "sndHit", false);
                    }
                }


                var closeSprites = this.level.enemySearcher.GetCloseSprites(this.self.collisionRect);
                foreach(var s in closeSprites)
                {
                    if(s.CollidesWith(this.self))
                    {
                        // Sprites without a BaseEnemyMovement are passed over; others receive
                        // damage 0 with the "moltFlame" action and this movement as the source.
                        var enemyMovement = s.TryGetAnimator<BaseEnemyMovement>();
                        if(enemyMovement.HasValue)
                        {
                            enemyMovement.Value.HurtEnemy(0, "moltFlame", this);
                        }
                    }
                }
            }
        }
    }
}
