/*
 * Runs a nest fight. It shows an egg sprite on the nest, starts the battle event when the hero or
 * whatever the hero carries touches the eggs, and fires the end event once every registered barb
 * has been removed. LoadAdditionalContent must run before Update, because it creates barbList from
 * four named enemies. It also hands each barb the shared boss health bar and a staggered emerge
 * timer, and leaves them hidden, harmless and inactive until ActivateBarbs switches them on.
 * Update then drops destroyed barbs from the list, one per frame.
 */
using System.Collections.Generic;
using System.Linq;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    using Owlboy.GameMovements.Movements;
    using Owlboy.GameMovements.NPCMovements;
    using Owlboy.GameMovements.PlayerMovements;

    public class BarbNestBattleManager : SpriteAnimator
    {
        private Sprite hero;
        private PlatformMovement heroMove;
        /// <summary>
        /// Latch so that the end step runs only once after the list empties.
        /// </summary>
        private bool battleIsWon;
        /// <summary>
        /// Cleared once the egg-breaking animation finishes; while it is false, the egg sprite is
        /// hidden on every active frame.
        /// </summary>
        private bool hasEggs;

        private TextureSprite aboveSprite;
        private TextureSprite eggSprite;
        private TextureSpriteAnimator aboveAnims;
        private TextureSpriteAnimator eggAnims;

        private List<BarbBoomerang> barbList;
        
        private HealthBarBoss hpBar;

        public BarbNestBattleManager(SpriteHandler sprites, Sprite hero, bool hasEggs, Sprite parent) : base(sprites, parent as TextureSprite)
        {
            this.hero = hero;
            this.hasEggs = hasEggs;

            // Top sprite
            aboveSprite = TextureSprite.CreateSprite(level, "Levels\\Level2\\nest-above", 89, 65, self.X, self.Y, self.Layer, true);
            aboveSprite.setOriginBottom();

            aboveAnims = new TextureSpriteAnimator(sprites, 2);
            aboveAnims.active = true;
            aboveAnims.setAnimationDetails(0, 1, -1, 0, 0.15f);
            aboveAnims.setAnimationDetails(1, 8, 0, 0, 0.10f);
            aboveSprite.AddAnimator(aboveAnims);

            // Egg sprite
            eggSprite = TextureSprite.CreateSprite(level, "Levels\\Level2\\nest-eggs", 89, 65, self.X, self.Y, self.Layer, true);
            eggSprite.setOriginBottom();

            eggAnims = new TextureSpriteAnimator(sprites, 2);
            eggAnims.active = true;
            eggAnims.setAnimationDetails(0, 1, -1, 0, 0.15f);
            eggAnims.setAnimationDetails(1, 8, 0, 0, 0);
            eggSprite.AddAnimator(eggAnims);

            this.active = true;

            heroMove = level.heroMove;

            parent.addLinkedSprite(eggSprite);

            LevelCreator.AddEvent(level, "Dungeon1//barbBattleStart");
            LevelCreator.AddEvent(level, "Dungeon1//barbBattleEnd");

            hpBar = level.guiUpdater.CreateHealthBarBoss(12);
        }

        public override void LoadAdditionalContent()
        {
            barbList = new List<BarbBoomerang>();

            // Adds all the Barbs that are in the room
            AddBarb("BarbBattle1"); 
            AddBarb("BarbBattle2");
            AddBarb("BarbBattle3");
            AddBarb("BarbBattle4");

            // Emerge timers come out as 0, 240, 480 and 540, with gaps of 240 for the first two
            // barbs and 60 after that.
            int timesUsed = 0;
            int spawnTimer = 0;

            foreach (var special in barbList)
            {
                special.SetEmergeTimer(spawnTimer);
                special.self.Visible = false;

                //     Re-disable
                special.EnemyDamage = 0;
                // The barbs take effect only after ActivateBarbs sets active, with damage zeroed
                // in the meantime.
                special.active = false;

                if (timesUsed < 2)
                {
                    spawnTimer += 240;
                }

                else
                {
                    spawnTimer += 60;
                }

                timesUsed++;
            }

            base.LoadAdditionalContent();
        }

        private void AddBarb(string name)
        {
            // Every barb gets the same hpBar, so the bar reflects the whole group.
            var b = level.enemyList[name].MustGetAnimator<BarbBoomerang>();
            b.SetBossHp(hpBar);
            barbList.Add(b);
        }
        
        public void ActivateBarbs()
        {
            foreach (var special in barbList)
            {
                special.active = true;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Check to see if nest is in
                if (hasEggs)
                {
                    bool touchingHero = hero.collisionRect.Intersects(parent.collisionRect);

                    bool touchingCarry = (heroMove.CarryingSprite != null && heroMove.CarryingSprite.collisionRect.Intersects(parent.collisionRect));

                    // The break triggers only from the intact animation 0, so later touches do
                    // nothing. The flag check skips the start event when the player's game flags
                    // already contain it.
                    if (eggAnims.CurrentAnimation == 0 && (touchingHero || touchingCarry))
                    {
                        AudioManager.PlaySound("barbNestDisturbed", "eggbreak");
                        eggAnims.setAnimation(1, false);
                        if (!level.CurrentPlayerInfo.gameFlags.ContainsKey("Dungeon1//barbBattleStart"))
                        {
                            StartEvent("Dungeon1//barbBattleStart");
                        }
                        
                    }

                    else if (eggAnims.CurrentAnimation == 1 && eggAnims.AnimationFinished)
                    {
                        // The egg sprite is then hidden through the else branch from the next
                        // frame on.
                        hasEggs = false;
                    }
                }
                
                // No Egg
                // It is then disabled
                else
                {
                    eggSprite.Visible = false;
                }

                if (barbList.Count > 0)
                {
                    foreach (var special in barbList)
                    {
                        //     If the barb is destroyed, remove from the list
                        if (special.self.ShouldDelete())
                        {
                            // Removing from a List during foreach would make the next enumeration
                            // step throw, so the method returns at once. This drops at most one
                            // barb per frame and also skips the win check for that frame.
                            barbList.Remove(special);
                            return;
                        }
                    }
                }
                else if (!battleIsWon)
                {
                    // Win Battle
                    battleIsWon = true;
                    // The end event runs only if the player's flags do not already record it;
                    // battleIsWon is set either way.
                    if (!level.CurrentPlayerInfo.gameFlags.ContainsKey("Dungeon1//barbBattleEnd"))
                    {
                        StartEvent("Dungeon1//barbBattleEnd");
                    }
                }
            }
        }
    }
}
