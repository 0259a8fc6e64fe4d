/*
 * Lights a lantern for a set number of frames when a bullet with one of two texture-name prefixes
 * hits it, and queues the named level event on each such hit. Hits from other bullets still go
 * through the base damage handling but leave the torch unchanged. Update counts the lit time down
 * once per active frame. When the count is zero it switches back to the unlit animation, and IsOn
 * reports the lit state to other code.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PuzzleTorch : BaseEnemyMovement
    {
        public PuzzleTorch(Level level, TextureSprite self, string eventName, int timeOn) : base(level, self)
        {
            this.eventName = eventName;
            this.timeOn = timeOn;

            // The sprite swaps to two textures of 64x64 frames. Animation slot 0 is configured as
            // a single frame and slot 1 as a three-frame loop.
            self.SetNewTexture(64, 64, new[] {
                "levels\\dungeon3\\sprLanternOff_64x64",
                "levels\\dungeon3\\sprLantern_64x64_strip3"
            });
            self.SetCollisionDefinition(-20, -55, 40, 20);

            // Registers the event name with the sprite handler so the event can be looked up and
            // fired on a qualifying hit.
            _spriteHandler.AddCustomEvent(eventName);

            bulletCollision = BulletCollisionType.Destroy;

            anims = new TextureSpriteAnimator(level, self, 2);
            anims.setAnimationDetails(0, 1, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(1, 3, -1, 0, 0.12f, -1, "", 0, null);
            anims.active = true;
            self.AddAnimator(anims);
        }

        public bool IsOn()
        {
            return currentTime > 0;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);

            var texture = bullet.self.SpriteRenderer as TextureSpriteRenderer;
            // Only bullets whose first texture name begins with "alphonse" or the level2 molt path
            // light the torch. Each such hit queues the event again and restarts the lit time in
            // full.
            if (texture.textureName[0].StartsWith("alphonse") || texture.textureName[0].StartsWith("levels\\level2\\molt"))
            {
                level.availableEvents[eventName].AddNextEvent(this, new Owlboy.GameEvents.EventFinishedArgs());
                // Example: with timeOn 120, the torch reports IsOn for the next 120 active
                // updates, unless another qualifying hit restarts the count.
                currentTime = timeOn;

                anims.setAnimation(1, false, 0);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if (currentTime > 0)
                {
                    currentTime--;
                }
                else
                {
                    // Runs on every active frame once the count reaches zero, so the unlit
                    // animation is kept set rather than switched only once.
                    anims.setAnimation(0, false, 0);
                }
            }
        }

        private readonly TextureSpriteAnimator anims;
        private readonly string eventName;
        private readonly int timeOn;
        /// <summary>
        /// Frames of lit time remaining. It is zero at construction, so a torch starts unlit.
        /// </summary>
        private int currentTime;
    }
}
