/*
 * A background hatch that keeps up a supply of TNT barrels. It tracks the barrels it owns, and
 * once all of them are gone it waits, opens, spawns a new barrel when the opening animation ends,
 * and closes again a little later. The first barrels come either from the constructor, which makes
 * one when no pre-placed barrel IDs are given, or from LoadAdditionalContent, which looks up
 * pre-placed barrels by ID. Open and Close are inherited from BarrelHatchBase.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

/// <summary>
/// Background-only barrel opens and spawns a barrel
/// </summary>
namespace Owlboy.GameMovements.Movements
{
    public class BarrelTntDispenser : BarrelHatchBase
    {
        /// <summary>
        /// args[0] is the Y at which spawned barrels turn solid, the optional args[1] names the
        /// layer for spawned barrels, and any args from index 2 on are sprite IDs of pre-placed
        /// barrels.
        /// </summary>
        private Arguments args;
        private List<BarrelTNTPickup> barrelList;
        private bool spawning;
        private int closeTimer;
        private int spawnDelay;
        private int barrelLowestY;
        private SpriteList barrelLayer;

        public BarrelTntDispenser(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            this.args = args;

            // The hatch keeps updating offscreen so the respawn countdown goes on while the player
            // is away.
            self.UpdateOffscreen = true;
            barrelLowestY = args[0].AsInt();
            barrelList = new List<BarrelTNTPickup>();
            if (args.Count > 1)
            {
                barrelLayer = level.layerDictionary[args[1]];
            }
            else
            {
                barrelLayer = level.spriteLayer;
            }

            // With fewer than three arguments there are no pre-placed barrels, so the first barrel
            // is spawned at once. Otherwise barrelList is filled in LoadAdditionalContent.
            if (args.Count < 3)
            {
                CreateBarrel();
            }
        }

        public override void LoadAdditionalContent()
        {
            if (args.Count > 2)
            {
                for (int i = 2; i < args.Count; i++)
                {
                    Sprite s = level.pickUpObjectList[args[i]];
                    // Each listed ID must name a pick-up object that carries a BarrelTNTPickup,
                    // since MustGetAnimator is used.
                    BarrelTNTPickup b = s.MustGetAnimator<BarrelTNTPickup>();
                    barrelList.Add(b);
                }
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // Removing from a List inside foreach would invalidate the enumerator. So each pass
            // removes one deleted barrel and restarts the scan, until a pass finds none.
            bool removing = true;
            while (removing)
            {
                removing = false;
                foreach (BarrelTNTPickup missileBarrel in barrelList)
                {
                    if (missileBarrel.self.ShouldDelete())
                    {
                        removing = true;
                        barrelList.Remove(missileBarrel);
                        break;
                    }
                }
            }

            // Example: when the last barrel is deleted, a 120-update delay starts and Open is
            // called when it reaches 0. When animation 1 finishes, a barrel is created and
            // closeTimer counts 60 more updates before Close.
            if (barrelList.Count == 0 && !spawning)
            {
                spawning = true;
                spawnDelay = 120;
            }

            if (spawning)
            {
                if (spawnDelay > 0)
                {
                    spawnDelay--;
                    if (spawnDelay <= 0)
                    {
                        Open();
                    }
                }

                if (self.Animator.AnimationFinished && self.Animator.CurrentAnimation == 1)
                {
                    spawning = false;
                    CreateBarrel();
                    self.Animator.setAnimation(2);

                    closeTimer = 60;
                }
            }

            if (closeTimer > 0)
            {
                closeTimer--;

                if (closeTimer <= 0)
                {
                    Close();
                }
            }

            base.Update(parent);
        }

        /// <summary>
        /// Spawns a TNT barrel and adds it to barrelList
        /// </summary>
        private void CreateBarrel()
        {
            string texture = "Levels\\DungeonPirate\\TNTBarrel\\spr_TNTBarrel_90x85";
            // The barrel spawns 64 pixels above the hatch on barrelLayer. SetLowestY turns its
            // collisions off until its Y reaches barrelLowestY.
            var tex = TextureSprite.CreateSprite(level, texture, 90, 85,
               self.X, self.Y - 64, barrelLayer, true);
            tex.spriteID = self.spriteID + "Barrel" + GameInfo.UniqueSpriteId;

            BarrelTNTPickup missileBarrel = new BarrelTNTPickup(level, tex);
            missileBarrel.SetLowestY(barrelLowestY);
            missileBarrel.Launch(0, 0);
            tex.AddAnimator(missileBarrel);
            barrelList.Add(missileBarrel);
        }


    }
}
