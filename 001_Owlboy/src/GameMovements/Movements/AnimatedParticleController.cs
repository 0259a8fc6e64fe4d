/*
 * Fixed-size pool of animated particle sprites. The constructor builds every sprite up front and
 * queues them all as free. Each sprite has a TextureSpriteAnimator for one animation slot and,
 * when fadeOutSpeed is positive, a FadeOutAndDestroy. CreateNewParticle takes a free sprite, adds
 * it to the layer and restarts its animation and fade. Update returns a sprite to the queue when
 * its animation finishes, or when its fade reports Destroyed if fading is used.
 * LoadAdditionalContent loads the textures for the whole pool.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class AnimatedParticleController : SpriteAnimator
    {
        private int maxObjects;
        /// <summary>
        /// Every pooled sprite is either in this queue and inactive, or Active and on currentLayer.
        /// </summary>
        private Queue<TextureSprite> freeParticles;
        private TextureSprite[] allParticles;
        private TextureSpriteAnimator[] anims;
        private FadeOutAndDestroy[] fadeOut;
        private int animNum;
        private SpriteList currentLayer;

        public AnimatedParticleController(SpriteHandler sprites, SpriteList currentLayer,
                                            int maxParticles, string texName, int width, int height,
                                            int animNum, int numFrames, int loops, int repeatFrame, float speed,
                                                float alpha, float fadeOutSpeed, bool sendToFront, Vector2 origin) : base(sprites)
        {
            this.currentLayer = currentLayer;
            maxObjects = maxParticles;
            allParticles = new TextureSprite[maxParticles];
            freeParticles = new Queue<TextureSprite>(maxParticles);
            anims = new TextureSpriteAnimator[maxParticles];
            if (fadeOutSpeed > 0.0f)
                fadeOut = new FadeOutAndDestroy[maxParticles];
            this.animNum = animNum;
            for (int i = 0; i < maxParticles; i++)
            {
                allParticles[i] = new TextureSprite(sprites, texName, width, height);
                allParticles[i].setOriginMiddle();
                if (origin != Vector2.Zero)
                    allParticles[i].origin = origin;
                allParticles[i].Alpha = alpha;
                allParticles[i].UpdateOffscreen = true;
                allParticles[i].Active = false;
                allParticles[i].SendToFront = sendToFront;

                // The animator is sized animNum + 1 so that slot animNum exists; only that slot is
                // defined.
                anims[i] = new TextureSpriteAnimator(sprites, animNum + 1);
                anims[i].setAnimationDetails(animNum, numFrames, loops, repeatFrame, speed, -1, "", 0, null);
                anims[i].active = true;
                allParticles[i].AddAnimator(anims[i]);

                if (fadeOutSpeed > 0.0f)
                {
                    fadeOut[i] = new FadeOutAndDestroy(sprites, fadeOutSpeed, allParticles[i], true);
                    fadeOut[i].active = false;
                    allParticles[i].AddAnimator(fadeOut[i]);
                }

                freeParticles.Enqueue(allParticles[i]);
            }
            active = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach (TextureSprite t in allParticles)
                t.SpriteRenderer.loadTexture();
        }

        public TextureSprite CreateNewParticle(int x, int y, float angle)
        {
            if (freeParticles.Count > 0)
            {
                TextureSprite par = freeParticles.Dequeue();
                par.Active = true;
                par.X = x; par.Y = y;
                par.angle = angle;
                currentLayer.AddSprite(par);

                foreach (SpriteAnimator a in par.SpriteAnimators)
                {
                    TextureSpriteAnimator t = a as TextureSpriteAnimator;
                    if (t != null)
                        t.setAnimation(animNum, true, 0);
                    if (fadeOut != null)
                    {
                        FadeOutAndDestroy f = a as FadeOutAndDestroy;
                        if (f != null)
                        {
                            f.Reset();
                            f.active = true;
                        }
                    }
                }
                return par;
            }
            // Returns null when every particle is in use, so callers get no sprite rather than a
            // new one.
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
                        // With fading enabled, the fade decides a particle's lifetime instead of
                        // the animation, so particles with looping animations can still be
                        // recycled.
                        if ((fadeOut == null && anims[i].AnimationFinished) || (fadeOut != null && fadeOut[i].Destroyed))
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
