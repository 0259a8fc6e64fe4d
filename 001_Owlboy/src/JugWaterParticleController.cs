/*
 * Pools a fixed number of water-drop sprites for jugs, so each pour reuses sprites that already
 * exist. The constructor builds every sprite up front with gravity, a frame animator and a
 * JugWaterParticleMovement, and queues them all as free. CreateNewParticle takes a free sprite,
 * places it, adds it to the layer and resets its movement. Update returns sprites whose movement
 * reports Destroyed to the queue and removes them from the layer. LoadAdditionalContent loads the
 * textures and gathers the level's molt, jug and fuse animators into lists the controller exposes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace ItemMovements
        {
            public class JugWaterParticleController : SpriteAnimator
            {
                /// <summary>
                /// Pool size: allParticles and movement are indexed together, so movement[i] always
                /// drives allParticles[i].
                /// </summary>
                private int maxObjects;
                /// <summary>
                /// A sprite is in this queue exactly when it is inactive and not in currentLayer.
                /// </summary>
                private Queue<TextureSprite> freeParticles;
                private TextureSprite[] allParticles;
                private JugWaterParticleMovement[] movement;
                private SpriteList currentLayer;

                List<MoltWaterCheker> moltList;
				List<EnemyFuseMovement> fuseList;
                List<JugMovement> jugList;

                public List<MoltWaterCheker> MoltList
                {
                    get { return moltList; }
                    private set { moltList = value; }
                }

                public List<EnemyFuseMovement> FuseList
                {
                    get { return fuseList; }
                    private set { fuseList = value; }
                }

                public List<JugMovement> JugList
                {
                    get { return jugList; }
                    private set { jugList = value; }
                }

                /// <summary>
                /// Each drop gets an 8x8 collision box centred on a middle origin, and keeps
                /// updating off-screen. Its gravity animator has MaxPull and PullDelay both set to
                /// 0.16. The movement receives the NPC list and this controller so it can reach the
                /// shared lists.
                /// </summary>
                public JugWaterParticleController(SpriteHandler sprites, SpriteList currentLayer, int maxParticles, string texName, int width, int height, SortedList<string, Sprite> npcList, Tile[,] collisionMap) : base (sprites)
                {
                    this.currentLayer = currentLayer;
                    this.maxObjects = maxParticles;
                    allParticles = new TextureSprite[maxParticles];
                    freeParticles = new Queue<TextureSprite>(maxParticles);
                    movement = new JugWaterParticleMovement[maxParticles];
                    for (int i = 0; i < maxParticles; i++)
                    {
                        allParticles[i] = new TextureSprite(sprites, texName, width, height);
                        allParticles[i].spriteID = "JugWaterParticle" + i;
                        allParticles[i].collisionDefinition = new Rectangle(-4, -4, 8, 8);
                        allParticles[i].setOriginMiddle();
                        allParticles[i].Active = false;
                        allParticles[i].UpdateOffscreen = true;
                        allParticles[i].SendToFront = true;

                        TextureSpriteAnimator anim = new TextureSpriteAnimator(sprites, 2);
                        anim.setAnimationDetails(0, 3, 0, 0, 0.15f);
                        anim.active = false;

                        Gravity grav = MovementCreator.CreateGravityMovement(sprites, allParticles[i], collisionMap, null);
                        grav.active = true;
                        grav.MaxPull = grav.PullDelay = 0.16f;
                        grav.ActiveOffScreen = true;
                        allParticles[i].AddAnimator(grav);

                        movement[i] = new JugWaterParticleMovement(sprites, allParticles[i], anim, grav, npcList, this);
                        
                        allParticles[i].AddAnimator(movement[i]);
                        allParticles[i].AddAnimator(anim);
                        
                        freeParticles.Enqueue(allParticles[i]);
                    }
                    active = true;
                }

                public override void LoadAdditionalContent()
                {
                    base.LoadAdditionalContent();
                    foreach (TextureSprite spr in allParticles)
                    {
                        spr.SpriteRenderer.loadTexture();
                    }

                    // These lists are filled only here, so they stay empty until content has been
                    // loaded.
                    MoltList = level.GetInteractiveAnimators<MoltWaterCheker>();
                    JugList = level.GetInteractiveAnimators<JugMovement>();
                    FuseList = level.GetInteractiveAnimators<EnemyFuseMovement>();
                }

                /// <summary>
                /// The velocity is applied after Reset, so the reset cannot wipe it. Returns null
                /// when every sprite is in use, so callers that discard the result drop the extra
                /// particles without error.
                /// </summary>
                public TextureSprite CreateNewParticle(Vector2 pos, bool isFlipped, Vector2 velocity)
                {
                    if (freeParticles.Count > 0)
                    {
                        TextureSprite p = freeParticles.Dequeue();
                        if (isFlipped)
                        {
                            p.flipped = SpriteEffects.FlipHorizontally;
                        }
                        else
                        {
                            p.flipped = SpriteEffects.None;
                        }
                        p.Active = true;
                        p.SetPosition(pos);
                        currentLayer.AddSprite(p);

                        Option<JugWaterParticleMovement> waterParticle = p.TryGetAnimator<JugWaterParticleMovement>();
                        if (waterParticle.HasValue)
                        {
                            JugWaterParticleMovement water = waterParticle.Value;
                            water.Reset();
                            water.SetVelocity(velocity);
                        }
                        return p;
                    }
                    return null;
                }

                /// <summary>
                /// The scan is skipped while every sprite is free. Recycling undoes
                /// CreateNewParticle: the sprite is deactivated, queued and taken off the layer, so
                /// it can be added again on its next use.
                /// </summary>
                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    if (active)
                    {
                        if (freeParticles.Count < allParticles.Length)
                        {
                            for (int i = 0; i < allParticles.Length; i++)
                            {
                                if (allParticles[i].Active && movement[i].Destroyed)
                                {
                                    allParticles[i].Active = false;
                                    freeParticles.Enqueue(allParticles[i]);
                                    currentLayer.RemoveSprite(allParticles[i]);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
