/*
 * Turns a sprite's extra rectangles into danger zones. Rectangle 0 is a gate that must overlap the
 * hero before anything else is tested, and rectangles 1 onward are the zones themselves. In each
 * zone it hurts the hero, teleports out the gunner sprite, kills a stunned gawk enemy and explodes
 * a steambomb NPC. Because of the gate, the gunner, enemies and NPCs are only affected while the
 * hero is inside rectangle 0. The instance registers with the level's interactors when built.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class InstaDeathArea : SpriteAnimator
    {
        /// <summary>
        /// Clearing this stops the area from teleporting out the gunner.
        /// </summary>
        public bool CanHurtGeddy = true;

        /// <summary>
        /// Damage dealt to the hero outside the fall animation.
        /// </summary>
        private int _damage;
        private SpriteSearcher npcSearcher;

        public InstaDeathArea(Level level, TextureSprite self, int damage) : base(level, self)
        {
            _damage = damage;
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            npcSearcher = level.npcSearcher;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active == true)
            {
                // definedRectangles must hold at least one rectangle, and index 0 only gates the
                // checks.
                Rectangle actualRect = self.definedRectangles[0];
                TextureSprite hero = level.hero;
                PlatformMovement heroMove = level.heroMove;
                TextureSprite gunner = level.sprGunner;

                if (hero.collisionRect.Intersects(actualRect))
                {
                    IList<Sprite> enemies = level.enemyList.Values;
                    IList<Sprite> npcs = level.npcList.Values;

                    // Starting at 1 keeps the gate rectangle from dealing damage itself.
                    for (var i = 1; i < self.definedRectangles.Count; i++)
                    {
                        var rectangle = self.definedRectangles[i];
                        if (hero.collisionRect.Intersects(rectangle))
                        {
                            // A hero playing the "fall" animation takes 100000 damage through the
                            // long overload; any other animation takes the configured damage.
                            if (heroMove.animator.AnimationPlaying == "fall")
                            {
                                heroMove.HurtPlayer(100000, true, true, true, 30, null, 30, 0, 0, 0, false, "sndHit");           
                            }
                            else
                            {
                                heroMove.HurtPlayer(_damage, true, false, true);
                            }
                        }

                        // A gunner the hero is carrying is exempt.
                        if (gunner != null && gunner != heroMove.CarryingSprite && gunner.collisionRect.Intersects(rectangle))
                        {
                            var pickUp = gunner.GetAnimator<PickUpNPC>();

                            if (pickUp != null && CanHurtGeddy)
                            {
                                pickUp.TeleportOutGunner(gunner);
                            }
                        }

                        foreach (var enemy in enemies)
                        {
                            // Only a stunned gawk reacts. The break stops at the first stunned
                            // gawk in this zone, even one already at zero health, so at most one
                            // is killed per zone per frame.
                            if (enemy.collisionRect.Intersects(rectangle) && enemy.Active)
                            {
                                var gawk = enemy.GetAnimator<EnemyGawkMovement>();
                                if (gawk != null && gawk.IsStunned())
                                {
                                    if (gawk.health <= 0)
                                    {
                                        break;
                                    }

                                    gawk.Kill();
                                    gawk.grav.force = 0;
                                    gawk.grav.active = false;
                                    gawk.StopKnockback();
                                    break;
                                }
                            }
                        }

                        foreach (var npc in npcs)
                        {
                            if (npc.collisionRect.Intersects(rectangle) && npc.Active)
                            {
                                // Only NPCs with a SteambombMovement react, and at most one
                                // explodes per zone per frame.
                                var airShip = npc.GetAnimator<SteambombMovement>();
                                if (airShip != null)
                                {
                                    airShip.Explode();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
