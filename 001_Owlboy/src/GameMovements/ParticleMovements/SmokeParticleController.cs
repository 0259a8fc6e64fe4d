/*
 * Pools a fixed number of smoke sprites, each set up once with a frame animator and a
 * SmokeParticleMovement. CreateNewParticle takes a free sprite from the queue, puts it on the
 * layer and resets its movement, or returns null when every sprite is in use. Each Update looks
 * for active sprites whose movement has finished, takes them off the layer and returns them to the
 * queue. allParticles and anims share indices, which is how Update pairs each sprite with its own
 * movement.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class SmokeParticleController : SpriteAnimator
    {
        private int maxObjects;
        /// <summary>
        /// Sprites that are not in use, in the order they were freed. It starts holding all of
        /// them.
        /// </summary>
        private Queue<TextureSprite> freeParticles;
        private TextureSprite[] allParticles;
        /// <summary>
        /// The movement for allParticles at the same index, kept so Update can read IsFinished
        /// without searching the animator list.
        /// </summary>
        private SmokeParticleMovement[] anims;
        private int animNum;
        private SpriteList currentLayer;

        public SmokeParticleController(SpriteHandler sprites, SpriteList currentLayer, int maxParticles, string texName, int width, int height,
            int animNum, int numFrames, int loops, int repeatFrame, float speed, float alpha, bool sendToFront, Vector2 origin) : base(sprites)
        {
            this.currentLayer = currentLayer;
            maxObjects = maxParticles;
            allParticles = new TextureSprite[maxParticles];
            freeParticles = new Queue<TextureSprite>(maxParticles);
            anims = new SmokeParticleMovement[maxParticles];
            this.animNum = animNum;
            for (int i = 0; i < maxParticles; i++)
            {
                allParticles[i] = new TextureSprite(_spriteHandler, texName, width, height);
                allParticles[i].setOriginMiddle();
                // A zero origin means the centered origin set just above is kept, so Vector2.Zero
                // cannot be requested as an origin.
                if (origin != Vector2.Zero)
                    allParticles[i].origin = origin;
                allParticles[i].Alpha = alpha;
                allParticles[i].UpdateOffscreen = true;
                // Pooled sprites start inactive and off the layer. They join the layer only when
                // handed out.
                allParticles[i].Active = false;
                allParticles[i].SendToFront = sendToFront;

                TextureSpriteAnimator p1Anim = new TextureSpriteAnimator(sprites, animNum + 1);
                p1Anim.setAnimationDetails(animNum, numFrames, loops, repeatFrame, speed, -1, "", 0, null);
                p1Anim.active = true;
                allParticles[i].AddAnimator(p1Anim);

                // The values given here are overwritten by Reset when the particle is handed out,
                // and only the width and height stay in use.
                SmokeParticleMovement smokeAnim = new SmokeParticleMovement(level, 0, 0, 0, 0.3f, 100, 0, allParticles[i].Width, allParticles[i].Height);
                anims[i] = smokeAnim;
                // Inserted at the front of the animator list, ahead of the frame animator added
                // above.
                allParticles[i].SpriteAnimators.Insert(0, smokeAnim);
                
                freeParticles.Enqueue(allParticles[i]);
            }
            active = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Loads textures for every pooled sprite, in use or not, so handing one out later
            // needs no loading.
            foreach (TextureSprite tex in allParticles)
            {
                tex.SpriteRenderer.loadTexture();
            }
        }

        public TextureSprite CreateNewParticle(float angle, float x, float y, float speed, float lifetime, int zOrder)
        {
            if (freeParticles.Count > 0)
            {
                TextureSprite spr = freeParticles.Dequeue();
                spr.Active = true;
                spr.X = (int) x;
                spr.Y = (int) y;
                currentLayer.AddSprite(spr);
                foreach (SpriteAnimator anim in spr.SpriteAnimators)
                {
                    SmokeParticleMovement smokeAnim = anim as SmokeParticleMovement;
                    // Reset is only applied to animators that are SmokeParticleMovement. The cast
                    // yields null for the frame animator, so it is skipped.
                    smokeAnim?.Reset(angle, x, y, speed, lifetime, zOrder);
                }
                return spr;
            }
            // A null return means the pool is exhausted. The request is dropped, not queued.
            return null;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                for (int i = 0; i < allParticles.Length; i++)
                {
                    if (allParticles[i].Active)
                    {
                        // A finished movement has already hidden its sprite, and here the sprite
                        // returns to the pool for reuse.
                        if (anims[i].IsFinished)
                        {
                            currentLayer.RemoveSprite(allParticles[i]);
                            allParticles[i].Active = false;
                            freeParticles.Enqueue(allParticles[i]);
                        }
                    }
                }
            }
        }
    }
}
