/*
 * Base for pipe sprites that emit flames. The constructor defines a single 9-frame animation and
 * takes the level's shared flame particle controller. LoadAdditionalContent fails when the sprite
 * has no defined rectangles, and subclasses call SpewFire to emit particles.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements
{
    public abstract class BaseFirePipe : SpriteAnimator
    {
        protected readonly FlameParticleController flameParticles;

        protected BaseFirePipe(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1);
            const int FIRE_PIPE_ANIM = 9;
            self.DefineAnimation(FIRE_PIPE_ANIM, -1, 5, 0.06f);
            flameParticles = level.GetFlameParticles();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            if (self.definedRectangles == null)
            {
                throw new ArgumentException("Please add at least one DefinedRect in the MapEditor. Please.");
            }
        }

        
        protected void SpewFire(bool extraSpeed)
        {
            const uint EVERY_NTH_TICK = 3;
            // Emits at most one particle every 3 ticks, and only while the pipe is inside the
            // view; the particle starts at the sprite's center with a small random jitter.
            if (self.IsInsideView(level) && level.ticks % EVERY_NTH_TICK == 0)
            {
                int xPos = self.RealDestRect.Center.X + (2 - Utility.Randomize(4));
                int yPos = self.RealDestRect.Center.Y + (2 - Utility.Randomize(4));
                float angle = self.angle + Geometry.Rad(90); // upwards
                float thrust = 3 + Utility.Randomize(1f);
                // With extraSpeed set and the pipe rotated close to 180 degrees, thrust drops from
                // 3 plus a random part to 1 plus a random part.
                if (extraSpeed)
                {
                    const float FLIPPED = (float)(Math.PI); // 180 degrees flipped..
                    if (Utility.IsCloseTo(self.angle, FLIPPED))
                    {
                        thrust = 1 + Utility.Randomize(1f);
                    }
                }
                const int MAX_DISTANCE_TRAVELLED = -500;
                flameParticles.CreateNewParticle(xPos, yPos, angle, thrust, MAX_DISTANCE_TRAVELLED, self.Layer);
            }
        }
    }
}
