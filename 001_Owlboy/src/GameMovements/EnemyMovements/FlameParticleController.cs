/*
 * Keeps a fixed pool of flame particle sprites that are built once, registered as hazards and then
 * handed out and taken back, so no sprite is created per burst. The constructor builds each sprite
 * with its own MoltParticleMovement at the same index of two parallel arrays and queues every
 * sprite as free. CreateNewParticle takes one from the queue and resets its movement, and Update
 * returns a particle to the queue once that movement reports Destroyed. LoadAdditionalContent
 * loads the textures for the whole pool, and DestroyParticles tears the pool down.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FlameParticleController : SpriteAnimator
    {
        /// <summary>
        /// Holds the particles available for reuse. Its count equals allParticles.Length only when
        /// no particle is in flight, which lets Update skip its scan.
        /// </summary>
        private Queue<TextureSprite> freeParticles;
        private TextureSprite[] allParticles;
        /// <summary>
        /// Parallel to allParticles: movement[i] drives allParticles[i], so Update can check
        /// Destroyed by index without looking up the animator.
        /// </summary>
        private MoltParticleMovement[] movement;
        private SpriteList currentLayer;

        public FlameParticleController(SpriteHandler sprites, SpriteList currentLayer, int maxParticles, string texName, int width, int height, float alpha, Vector2 origin) : base(sprites)
        {
            this.currentLayer = currentLayer;
            this.allParticles = new TextureSprite[maxParticles];
            this.freeParticles = new Queue<TextureSprite>(maxParticles);
            this.movement = new MoltParticleMovement[maxParticles];

            for(int i = 0; i < maxParticles; i++)
            {
                this.allParticles[i] = new TextureSprite(_spriteHandler, texName, width, height);
                this.allParticles[i].spriteID = "FlameParticle" + i;
                this.allParticles[i].collisionDefinition = new Rectangle(-8, -8, 16, 16);
                this.allParticles[i].setOriginMiddle();
                // A zero origin means no custom origin was given, so the centred origin from
                // setOriginMiddle is kept.
                if(origin != Vector2.Zero)
                {
                    this.allParticles[i].origin = origin;
                }
                this.allParticles[i].Alpha = alpha;
                this.allParticles[i].Active = false;
                this.allParticles[i].UpdateOffscreen = true;

                this.movement[i] = new MoltParticleMovement(level, this.allParticles[i]);
                this.allParticles[i].AddAnimator(this.movement[i]);

                // Each ID carries the pool index, giving every particle of this pool a distinct
                // key in the hazard list.
                this.level.hazardList.Add(this.allParticles[i].spriteID, this.allParticles[i]);
                this.allParticles[i].addListSubscription(level.hazardList);

                // Particles start inactive and queued, so all maxParticles are free right after
                // construction.
                this.freeParticles.Enqueue(this.allParticles[i]);
            }

            this.active = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            foreach(var a in this.allParticles)
            {
                a.SpriteRenderer.loadTexture();
            }
        }

        public TextureSprite CreateNewParticle(int x, int y, float angle, float speed, int zOrder, SpriteList layer = null)
        {
            // When every particle is in use the request is dropped and null is returned, so
            // callers must handle a missing particle.
            if(this.freeParticles.Count > 0)
            {
                TextureSprite p = this.freeParticles.Dequeue();
                p.Active = true;
                p.X = x;
                p.Y = y;
                p.Alpha = 1f;
                p.angle = Geometry.Rad((360f).Randomize());
                // A null layer argument falls back to the layer given to the constructor.
                p.Layer = layer ?? currentLayer;

                var particleMovement = p.GetAnimator<MoltParticleMovement>();
                // Reset restarts the movement from the sprite's current position, so X and Y must
                // be set before this call.
                particleMovement.Reset(angle, speed, zOrder);

                return p;
            }
            return null;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(this.active)
            {
                // With every particle free there is nothing to recycle, so the scan over the pool
                // is skipped.
                if(this.freeParticles.Count < this.allParticles.Length)
                {
                    for(int i = 0; i < this.allParticles.Length; i++)
                    {
                        TextureSprite p = this.allParticles[i];
                        if(p.Active)
                        {
                            if(this.movement[i].Destroyed)
                            {
                                // The particle is deactivated before it is queued again, so the
                                // next scan ignores it and a later CreateNewParticle receives it
                                // inactive until it is reset.
                                p.Active = false;
                                this.freeParticles.Enqueue(p);
                                p.Layer.RemoveSprite(p);
                            }
                        }
                    }
                }
            }
        }

        public void DestroyParticles()
        {
            foreach(var p in this.allParticles)
            {
                p.destroy();
            }
        }
    }
}
