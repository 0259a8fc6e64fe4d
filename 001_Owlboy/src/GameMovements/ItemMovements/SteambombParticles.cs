/*
 * A fixed set of steambomb sprites is built up front and recycled through a queue.
 * CreateNewParticle takes one from freeBombs, resets its movement and puts it on the shared layer.
 * Update scans every bomb and returns each active one whose movement reports Destroyed. Inactive
 * bombs wait in freeBombs: a bomb becomes active only as it leaves the queue and inactive as it
 * goes back.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.ItemMovements
{
    /// <summary>
    /// Fixed pool of steambombs for the steambomb creators of a level. Every bomb is built once as a
    /// particle bomb, which on exploding marks itself Destroyed instead of being deleted; Update
    /// then takes it off its layer and hands it out again.
    /// </summary>
    public class SteambombParticles : SpriteAnimator
    {
        readonly SpriteList                 currentLayer;
        readonly Queue<TextureSprite>       freeBombs;
        readonly TextureSprite[]            allBombs;
        /// <summary>
        /// Parallel to allBombs: movements[i] is the movement created for allBombs[i], so Update
        /// checks Destroyed by index.
        /// </summary>
        readonly SteambombMovement[]        movements;

        public SteambombParticles(SpriteHandler              sprites,
                                  SpriteList                 currentLayer,
                                  int                        maxParticles,
                                  SortedList<string, Sprite> pickUpObjectList,
                                  Tile[,]                    collisionMap,
                                  CameraMovement             camera,
                                  Sprite                     hero,
                                  SortedList<string, Sprite> enemyList,
                                  SortedList<string, Sprite> obstacleList,
                                  AnimatedParticleController fumes,
                                  ShadowRenderer             shadowRender)
            : base(sprites)
        {
            this.currentLayer = currentLayer;
            freeBombs         = new Queue<TextureSprite>(maxParticles);
            allBombs          = new TextureSprite[maxParticles];
            movements         = new SteambombMovement[maxParticles];

            for (int i = 0; i < maxParticles; i++)
            {
                var bomb = new TextureSprite(sprites, "steambomb");
                // The index gives each pooled bomb its own id, such as SteambombParticle0.
                bomb.spriteID        = "SteambombParticle" + i;
                bomb.UpdateOffscreen = true;

                var anims = AnimationCreator.CreateSteambombAnims(sprites, bomb);
                movements[i] = MovementCreator.CreateSteambombMovement(bomb, collisionMap, camera, sprites, currentLayer, hero, anims,
                                                                       enemyList, false, obstacleList, fumes, true, shadowRender);
                // A fresh bomb stays inactive until handed out, so Update's Active check passes
                // over it.
                bomb.Active = false;
                allBombs[i] = bomb;
                freeBombs.Enqueue(bomb);
            }
            // Update only reclaims bombs while this animator is active.
            active = true;
        }

        /// <summary>
        /// Places a free bomb at (x, y) for the creator, which counts it as its child until it
        /// explodes. Does nothing when every bomb is in use.
        /// </summary>
        public void CreateNewParticle(float x, float y, SteambombCreatorMovement creator, Rectangle? noCollision, bool spawnNpcs)
        {
            if (freeBombs.Count == 0)
                return;

            TextureSprite bomb = freeBombs.Dequeue();
            SteambombMovement move = bomb.MustGetAnimator<SteambombMovement>();
            // Reset clears what the bomb's previous flight left behind. Destroyed is cleared as
            // well, or the next Update would reclaim the bomb at once.
            move.Reset();
            move.Destroyed          = false;
            move.Creator            = creator;
            move.ignoreCollisions   = noCollision;
            // Each bomb takes its shelling from the creator that launched it.
            move.PermanentlyShelled = creator.PermanentlyShelled;

            bomb.Active = true;
            bomb.SetPosition(new Vector2(x, y));
            bomb.AddToLayer(currentLayer);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // With every bomb in the queue there is nothing to reclaim, so a pool of 4 with 4 free
            // skips the scan.
            if (!active || freeBombs.Count == allBombs.Length)
                return;

            for (int i = 0; i < allBombs.Length; i++)
            {
                // The Active check stops a reclaimed bomb, whose Destroyed flag is still set, from
                // being queued a second time on the next frame.
                if (allBombs[i].Active && movements[i].Destroyed)
                {
                    allBombs[i].Active = false;
                    currentLayer.RemoveSprite(allBombs[i]);
                    freeBombs.Enqueue(allBombs[i]);
                }
            }
        }
    }
}
