/*
 * Keeps a fixed pool of damaging particle sprites that are built once, registered in the given
 * enemy list and handed out on request. The constructor gives each sprite a bullet movement, an
 * enemy movement, a molt movement that wraps both, and a frame animator, then queues it as free.
 * CreateNewParticle takes a free sprite, puts it on the layer and resets its molt movement. Update
 * returns any active sprite whose molt movement reports Destroyed to the queue and takes it off
 * the layer. LoadAdditionalContent loads the textures for the whole pool at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MoltParticleController : SpriteAnimator
    {

        private int maxObjects;
        /// <summary>
        /// Holds the particles not in use. As long as nothing else toggles Active, a particle is in
        /// this queue exactly when its Active flag is false, because CreateNewParticle and Update
        /// change the two together.
        /// </summary>
        private Queue<TextureSprite> freeParticles;
        private TextureSprite[] allParticles;
        /// <summary>
        /// Parallel to allParticles: movement[i] is the molt movement attached to allParticles[i],
        /// and Update reads it to decide when to recycle that sprite.
        /// </summary>
        private MoltParticleMovement[] movement;
        private SpriteList currentLayer;
        private int animNum;

        public MoltParticleController(SpriteHandler sprites, SpriteList currentLayer,int maxParticles, string texName, int width, int height, int animNum, int numFrames, int loops, int repeatFrame, float speed, float alpha, bool sendToFront, Vector2 origin, SortedList<String,Sprite> enemList)
            : base(sprites)
        {
            this.currentLayer = currentLayer;
            maxObjects = maxParticles;
            allParticles = new TextureSprite[maxParticles];
            freeParticles = new Queue<TextureSprite>(maxParticles);
            movement = new MoltParticleMovement[maxParticles];
            this.animNum = animNum;
            for (var index = 0; index < maxParticles; index++)
            {
                allParticles[index] = new TextureSprite(texName, width, height);
                allParticles[index].spriteID = "MoltParticle"+index;
                // A 32-by-32 hit box centred on the sprite position.
                allParticles[index].collisionDefinition = new Rectangle(-16, -16, 32, 32);
                allParticles[index].setOriginMiddle();
                // A zero origin means the middle origin set above is kept, so an origin of exactly
                // (0,0) cannot be requested.
                if (origin != Vector2.Zero)
                    allParticles[index].origin = origin;
                allParticles[index].Alpha =alpha;
                allParticles[index].Active = false;
                allParticles[index].UpdateOffscreen = true;
                allParticles[index].SendToFront = sendToFront;
                TextureSpriteAnimator animator = new TextureSpriteAnimator(sprites, animNum+1);
                animator.setAnimationDetails(animNum, numFrames, loops, repeatFrame, speed);
                animator.active = true;
                // A life span of -1 turns off expiry, and with no enemy list and no collision map
                // this movement only moves the sprite. It starts inactive and is handed to the
                // molt movement below.
                BulletMovements.BulletMovement bulletMovement = new BulletMovements.BulletMovement(_spriteHandler,null, -1, 0, 1.0f, 0, allParticles[index], null);
                bulletMovement.active = false;
                allParticles[index].SpriteAnimators.Add(bulletMovement);
                BaseEnemyMovement be = new BaseEnemyMovement(sprites);
                be.bulletCollision = BulletCollisionType.Nothing;
                be.active = false;
                be.AlwaysPush = true;
                be.EnemyDamage = 20;
                be.InvulnerableToPunch = true;
                be.heroCollisionSoundEffect = "Flame";
                allParticles[index].SpriteAnimators.Add(be);
                movement[index] = new MoltParticleMovement(sprites,animator,bulletMovement, be);
                allParticles[index].SpriteAnimators.Add(movement[index]);
                allParticles[index].SpriteAnimators.Add(animator);
                // SortedList.Add throws on a duplicate key, so the ids MoltParticle0,
                // MoltParticle1 and so on must not already be in enemList, for example from a
                // second controller that shares the list.
                enemList.Add(allParticles[index].spriteID, allParticles[index]);
                allParticles[index].addListSubscription(enemList);
                freeParticles.Enqueue(allParticles[index]);
            }
            active = true;
       }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach (TextureSprite bullet in allParticles)
            {
                bullet.SpriteRenderer.loadTexture();
            }
        }

        public TextureSprite CreateNewParticle(int x, int y, float angle, float speed, int zOrder)
        {
            if (freeParticles.Count > 0)
            {

                TextureSprite bullet = freeParticles.Dequeue();
                bullet.Active = true;
                bullet.X =x;
                bullet.Y = y;
                // This overwrites the alpha given to the constructor each time a particle is
                // handed out.
                bullet.Alpha = 1.0f;
                currentLayer.AddSprite(bullet);
                    // Only MoltParticleMovement animators are reset here. The bullet and enemy
                    // movements attached in the constructor are left unchanged.
                    foreach (SpriteAnimator animator in bullet.SpriteAnimators)
                    {
                        MoltParticleMovement myMov = animator as MoltParticleMovement;
                        if (myMov != null)
                        {
                            myMov.Reset(angle, speed, zOrder);
                        }
                    }
                    return bullet;
                
            }
            else
            {
                // The pool is exhausted and no new sprite is made, so callers must handle null.
                return null;
            }

        }

        

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Skips the scan when every particle is already free.
                if (freeParticles.Count < allParticles.Length)
                {
                    for (var index = 0; index < allParticles.Length; index++)
                    {
                        // A particle whose movement reports Destroyed stays on the layer until
                        // this check runs, so recycling can lag by up to one controller update.
                        if (allParticles[index].Active && movement[index].Destroyed)
                        {

                            allParticles[index].Active = false;
                            freeParticles.Enqueue(allParticles[index]);
                            currentLayer.RemoveSprite(allParticles[index]);
                        }
                    }
                }
            }
        }
    }
}
