/*
 * Keeps a fixed pool of explosion sprites that are built once, added to a layer and parked
 * inactive in a free queue. CreateNewParticle takes the next free sprite, places it and starts one
 * of its two animations. Update runs every tick: it returns sprites whose animation has finished
 * to the queue, and it lets a big explosion spawn a smaller follow-up at its own spot. When the
 * queue is empty a request is dropped, so maxParticles caps how many explosions show at once.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class NormalExplosionCreator : SpriteAnimator
    {
        /// <summary>
        /// Parallel to allParticles: entry i is the animator attached to sprite i, so Update can
        /// test AnimationFinished without searching the sprite's animator list.
        /// </summary>
        private readonly TextureSpriteAnimator[] anims;
        private readonly TextureSprite[] allParticles;
        private readonly Queue<TextureSprite> freeParticles;
        private readonly int maxObjects;

        public NormalExplosionCreator(SpriteHandler sprites, SpriteList currentLayer, int maxParticles)
            : base(sprites)
        {
            this.maxObjects = maxParticles;
            this.allParticles = new TextureSprite[maxParticles];
            this.freeParticles = new Queue<TextureSprite>(maxParticles);
            this.anims = new TextureSpriteAnimator[maxParticles];

            for (int i = 0; i < maxParticles; i++)
            {
                var particle = new TextureSprite(sprites, "explosion_big");

                // The per-sprite "timer" counts updates since the explosion started and drives the
                // follow-up spawn in Update.
                particle.AlterableValues["timer"] = 0;
                particle.Height = 85;
                var rend = particle.SpriteRenderer as TextureSpriteRenderer;
                rend.SetSourceRectPos(0, 0);
                rend.Width = 85;
                rend.Height = 85;
                particle.SetDestinationRectWidth(85);
                particle.SetDestinationRectHeight(85);
                particle.collisionDefinition = new Rectangle(-3, -3, 6, 7);
                rend.loadTexture();
                particle.setOriginMiddle();

                //explosion animation
                var particleAnim = new TextureSpriteAnimator(this._spriteHandler, 2);
                particleAnim.Loop = false;
                particleAnim.active = true;
                // Animation 0 is the 19-frame big explosion and animation 1 the 7-frame small one.
                // Both are one-shot because Loop is false, which is what lets AnimationFinished
                // end a particle.
                particleAnim.setAnimationDetails(0, 19, 0, 0, 0.03f, -1, "");
                particleAnim.setAnimationDetails(1, 7, 0, 0, 0.03f, -1, "");
                particleAnim.restoreAnimationSpeed();
                particle.AddAnimator(particleAnim);

                this.allParticles[i] = particle;
                this.anims[i] = particleAnim;
                this.anims[i].active = true;
                // Sprites stay in the layer for their whole life; activity and visibility, not
                // list membership, decide whether one is in use.
                particle.Active = false;

                this.freeParticles.Enqueue(this.allParticles[i]);
                currentLayer.AddSprite(this.allParticles[i]);
            }

            this.active = true;
        }

        public void CreateNewParticle(int x, int y, int explosionNum = 0)
        {
            // With no free sprite the call does nothing; no sprite in use is taken back early.
            if (this.freeParticles.Count > 0)
            {
                var p = this.freeParticles.Dequeue();
                p.Active = true;
                p.X = x;
                p.Y = y;
                p.Visible = true;

                foreach (SpriteAnimator animator in p.SpriteAnimators)
                {
                    var anim = animator as TextureSpriteAnimator;
                    if (anim != null)
                        anim.setAnimation(explosionNum, true, 0);
                    // A type 1 explosion starts its timer at 20, already past the spawn value of
                    // 10, so follow-ups never spawn follow-ups of their own.
                    if (explosionNum == 1)
                        p.AlterableValues["timer"] = 20;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active)
            {
                for (int i = 0; i < this.allParticles.Length; i++)
                {
                    if (this.allParticles[i].Active)
                    {
                        // Finished sprites are reset and queued again, and the timer is zeroed so
                        // a reused sprite started as type 0 counts from the beginning.
                        if (this.anims[i].AnimationFinished)
                        {
                            this.allParticles[i].Active = false;
                            this.allParticles[i].AlterableValues["timer"] = 0;
                            this.allParticles[i].Visible = false;
                            this.freeParticles.Enqueue(this.allParticles[i]);
                        }
                        else
                        {
                            // Example: a type 0 explosion starts at timer 0, reaches 10 on its
                            // eleventh update and spawns a type 1 at the same point; that type 1
                            // counts 20, 21 and on and never matches 10.
                            if (this.allParticles[i].AlterableValues["timer"] == 10)
                            {
                                CreateNewParticle(this.allParticles[i].X, this.allParticles[i].Y, 1);
                            }
                            this.allParticles[i].AlterableValues["timer"]++;
                        }
                    }
                }
            }
        }
    }
}
