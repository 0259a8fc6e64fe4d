/*
 * Moves a piercing fire-breath bullet that hurts the hero on contact, ignores NPCs and cannot be
 * destroyed by the hero. With FadeOutTime left at -1, it is destroyed on its first wall contact
 * and sometimes leaves dust. With any other FadeOutTime, it instead begins fading out after that
 * many updates. Each update also adds a vertical offset that grows by GravityForce per update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.BulletMovements
{
    public class Guardian2FireBreath : BulletMovement
    {
        /// <summary>
        /// Configured with a small pull but switched off; here it only serves as the collision
        /// argument to CheckAllSides.
        /// </summary>
        private readonly Gravity gravity;
        private float cumulativeY;
        private int timer;
        private SpriteList aboveLayer;

        public Guardian2FireBreath(Level level, int lifeSpan, int damage, float speed, float angle, Sprite bullet) : base(level, null, lifeSpan, damage, speed, angle, bullet, level.collisions)
        {
            gravity = MovementCreator.CreateGravityMovement(level.sprites, self, level.collisions, null);
            gravity.MaxPull = 0.02f;
            gravity.PullDelay = gravity.MaxPull;
            gravity.active = false;

            this.self = (TextureSprite)bullet;
            DoActualDestroy = true;
            willCreateEffect = false;
            pierce = true;
            HurtHero = true;
            DestroyedByHero = false;
            willCreateEffect = false;
            IgnoreNPCs = true;
            FadeOutTime = -1;
            self.UpdateOffscreen = true;
            aboveLayer = level.layerDictionary["aboveLayer"];
        }

        public int FadeOutTime { get; set; }
        public bool ApplyGravity { get; set; }
        public float GravityForce { get; set; }

        public override void Update(Sprite parent)
        {
            // An inactive bullet, or one pending destruction, skips base.Update and every check
            // below.
            if (!active)
            {
                return;
            }

            if (destroyNextUpdate)
            {
                return;
            }

            base.Update(parent);

            if (ApplyGravity) { active = true; }

            if (FadeOutTime == -1)
            {
                // Dust appears only when Utility.Randomize(100) is below 50; Reset runs before the
                // sprite is destroyed.
                if (level.col.CheckAllSides(self, gravity))
                {
                    if (Utility.Randomize(100) < 50)
                    {
                        level.effects.CreateDustEffect(self.X, self.Y, 1, 1, aboveLayer);
                    }
                    Reset(self);
                    self.destroy();
                }
            }
            else
            {
                // The timer counts updates. Once it reaches FadeOutTime, each further update
                // attaches a FadeOutAndDestroy animator stepping 0.08.
                if (timer < FadeOutTime) { timer += 1; } else { self.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.08f, self)); }
            }

            // cumulativeY grows by GravityForce each update and is added to y, so the drop
            // accelerates. With 0.1, the steps are 0.1, 0.2 and 0.3, giving 0.6 in total after
            // three updates.
            cumulativeY += GravityForce;
            y += cumulativeY;
            parent.Y = (int)y;

            if (HurtHero && self.collisionRect.Intersects(level.hero.collisionRect))
            {
                level.heroMove.HurtPlayer(5, true, false, true, 30, self, 30);
            }
        }
    }
}
