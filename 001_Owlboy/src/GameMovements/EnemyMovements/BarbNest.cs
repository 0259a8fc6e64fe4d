/*
 * Runs a one-hit nest: two overlay sprites, a front layer and an egg layer, follow the nest
 * sprite, and a hit plays the front layer's second animation before the front sprite and nest are
 * destroyed. While the nest still has eggs, the hero touching it, a sprite the hero carries
 * touching it, or the nest's death breaks them. Breaking them makes every Barb enemy near the nest
 * fire a manual shot. The constructor adds both overlays to the given layer, and Update keeps
 * their position, depth and animation in step with the parent each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BarbNest : BaseEnemyMovement
    {
        /// <summary>
        /// Enemy sprites searched when the eggs break; every sprite near the nest is checked for
        /// BarbMovement animators.
        /// </summary>
        private SortedList<string, Sprite> enemList;
        private Sprite hero;
        /// <summary>
        /// The hero's first PlatformMovement animator, found in the constructor; it shows whether
        /// the hero's carried sprite can break the eggs.
        /// </summary>
        private PlatformMovement platform;
        /// <summary>
        /// Starts as passed in and goes false once the egg break animation has finished or the nest
        /// is dead; after that the egg sprite stays hidden.
        /// </summary>
        private bool hasEggs;
        private TextureSprite aboveSprite;
        private TextureSprite eggSprite;
        private TextureSpriteAnimator aboveAnims;
        private TextureSpriteAnimator eggAnims;

        public BarbNest(SpriteHandler sprites, SortedList<string, Sprite> enemList, Sprite hero, bool hasEggs, SpriteList currentLayer, Sprite parent) : base(sprites)
        {
            this.enemList = enemList;
            this.hero = hero;
            this.hasEggs = hasEggs;

            // Both overlays use bottom origins at the nest's X/Y, so they line up with the parent
            // each update.
            aboveSprite = new TextureSprite(sprites, "Levels\\Level2\\nest-above", 89, 65);
            aboveSprite.setOriginBottom();
            aboveAnims = new TextureSpriteAnimator(sprites, 2);
            aboveAnims.active = true;
            aboveAnims.setAnimationDetails(0, 1, -1, 0, 0.15f);
            aboveAnims.setAnimationDetails(1, 8, 0, 0, 0.1f);
            aboveSprite.SpriteAnimators.Add(aboveAnims);
            currentLayer.AddSprite(aboveSprite);

            eggSprite = new TextureSprite(sprites, "Levels\\Level2\\nest-eggs", 89, 65);
            eggSprite.setOriginBottom();
            eggAnims = new TextureSpriteAnimator(sprites, 2);
            eggAnims.active = true;
            eggAnims.setAnimationDetails(0, 1, -1, 0, 0.15f);
            eggAnims.setAnimationDetails(1, 8, 0, 0, 0f);
            eggSprite.SpriteAnimators.Add(eggAnims);
            currentLayer.AddSprite(eggSprite);

            
            this.active = true;
            foreach (SpriteAnimator anim in hero.SpriteAnimators)
            {
                PlatformMovement platform = anim as PlatformMovement;
                if (platform != null)
                {
                    this.platform = platform;
                    break;
                }
            }

            // Linking the egg sprite to the parent ties it to the nest sprite as well as to the
            // layer it was added to.
            parent.addLinkedSprite(eggSprite);
            // A health of 1 means any hit with damage of at least 1 kills the nest.
            health = 1;
            IgnoreCollision = true;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectille, BulletMovements.LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectille);
            // Damage is subtracted here after the base handling; Update only checks health <= 0,
            // so overkill changes nothing.
            health -= damage;
        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                if (health <= 0)
                {
                    // Once the front layer's non-looping second animation has run out, the front
                    // sprite and the nest are removed together.
                    if (aboveAnims.CurrentAnimation == 1 && aboveAnims.AnimationFinished)
                    {
                        aboveSprite.destroy();
                        parent.destroy();
                    }

                    // After frame 4 of that animation the front sprite fades by 0.05 alpha per
                    // update, so it reaches zero 20 updates later.
                    if (aboveAnims.CurrentAnimation == 1 && aboveAnims.CurrentFrame > 4)
                    {
                       aboveSprite.Alpha -= 0.05f;
                    }

                    aboveSprite.SendToFront = true;
                    aboveAnims.setAnimation(1, false);
                    
                    // The parent stays in place but is made invisible, leaving only the front
                    // layer's animation on screen.
                    parent.Alpha = 0f;
                    eggSprite.Visible = false;
                }
                else
                {
                    // Depth order while alive: the nest is at the very back, the eggs sit just
                    // under the front, and the front layer is at the very front.
                    parent.zOrder = Int32.MinValue;
                    eggSprite.X = parent.X;
                    eggSprite.Y = parent.Y;
                    eggSprite.zOrder = Int32.MaxValue - 10;
                    aboveSprite.X = parent.X;
                    aboveSprite.Y = parent.Y;
                    aboveSprite.zOrder = Int32.MaxValue;
                }


                if (hasEggs)
                {
                    // Eggs break only while they are still on their first animation, so the break
                    // and the enemy shots happen once.
                    if ((eggAnims.CurrentAnimation == 0 &&
                        (hero.collisionRect.Intersects(parent.collisionRect) ||
                        (platform.isCarrying && platform.CarryingSprite.collisionRect.Intersects(parent.collisionRect)))) ||
                        (health <= 0 && eggAnims.CurrentAnimation == 0)
                        )
                    {
                        AudioManager.PlaySound("BarbNest", "eggbreak");
                        eggAnims.setAnimation(1, false);

                        // The area spans 400 px left and right of the nest, 300 px above it and
                        // 100 px below; with the nest at (1000, 500) it covers x 600–1400 and y
                        // 200–600.
                        Rectangle radius = new Rectangle(parent.X - 400, parent.Y - 300, 800, 400);
                        for (int i = 0; i < enemList.Values.Count; i++)
                        {
                            Sprite currentSprite = enemList.Values[i];


                            if (currentSprite.collisionRect.Intersects(radius))
                            {
                                foreach (SpriteAnimator anim in currentSprite.SpriteAnimators)
                                {
                                    BarbMovement currentEnemy = anim as BarbMovement;
                                    if (currentEnemy != null)
                                    {
                                        currentEnemy.DoManualShot(5);
                                    }
                                }
                            }

                        }
                    }
                    else if ((eggAnims.CurrentAnimation == 1 && eggAnims.AnimationFinished) || health <= 0)
                    {
                        hasEggs = false;
                    }
                }
                else
                {
                    eggSprite.Visible = false;
                }



            }

        }
    }
}
