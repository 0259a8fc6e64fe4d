/*
 * Runs a one-time chest sequence. It starts when the hero stands over the chest, plays animation
 * 25 and is on solid ground. It then locks hero input, shows cutscene bars, lowers the screw
 * sprite until the chest opens, walks the hero aside, shows and drinks the item, and finally
 * raises maximum health by 25. Progress is held in the flags spinning, open, haveItem and allDone.
 * Update checks them in order, so more than one stage can advance on the same frame, and a single
 * timer paces both the walk and the item reveal. At the end the treasure id is written to the
 * player's game flags, and a chest whose flag already exists only shows its finished pose.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class ChestMovement2 : SpriteAnimator
    {
        private readonly Sprite hero;
        private readonly TextureSprite screw;
        private readonly TextureSpriteAnimator chestAnims;
        private readonly TextureSpriteAnimator screwAnims;
        private readonly TextureSpriteAnimator heroAnims;
        /// <summary>
        /// Frames the item stays on show after allDone before the drink starts. It counts down only
        /// once.
        /// </summary>
        private int drinkCooldown = 140;
        private bool open;
        /// <summary>
        /// Fractional screw travel. Adding 0.2 a frame moves the screw down one whole pixel about
        /// every fifth frame.
        /// </summary>
        private float screwY;
        private string treasureID;
        private string treasureType;
        private bool spinning;
        private TextureSprite sprItem;
        private GlowMovement motion;
        private int timer;
        private bool haveItem;
        private bool allDone;
        private bool cleared;
        private PulseLight light;

        public ChestMovement2(SpriteHandler spriteHandler, TextureSpriteAnimator anims, Sprite hero,
            TextureSprite screw, TextureSpriteAnimator screwAnims, TextureSpriteAnimator heroAnims,
            string treasureID, string treasureType, TextureSprite self) : base(spriteHandler.level, self)
        {
            chestAnims = anims;
            this.hero = hero;
            this.screw = screw;
            this.screwAnims = screwAnims;
            this.heroAnims = heroAnims;
            this.treasureID = treasureID;
            this.treasureType = treasureType;
            sprItem = new TextureSprite(_spriteHandler, "sprItemPickups", 28, 28);
            // Any existing entry for the id counts as already opened, whatever its value.
            if (level.CurrentPlayerInfo.gameFlags.ContainsKey(treasureID))
            {
                cleared = true;
            }
        }

        public void AddLight(PulseLight light)
        {
            // The light is kept so the opening can enlarge it later, and it is attached to the
            // chest 32 pixels above its origin.
            this.light = light;
            light.distinguishable = false;
            light.SetOffset(0, -32);
            self.AddAnimator(light);
        }

        public override void Update(Sprite parent)
        {
            if(!cleared)
            {
                if (active)
                {
                    base.Update(parent);
                    if (!open)
                    {
                        // Triggers when the hero is strictly within 16 pixels on either side of
                        // the chest, between 42 pixels above and 64 below its origin, playing
                        // animation 25 and standing on ground. spinning stops it from firing
                        // twice.
                        if (spinning == false && hero.X > parent.X - 16 && hero.X < parent.X + 16 && hero.Y > (parent.Y) - 42
                            && hero.Y < parent.Y + 64 && heroAnims.CurrentAnimation == 25 &&
                            level.heroMove.gravity.collision[Movements.Gravity.DOWN])
                        {
                            // The later walk is measured from this snapped position.
                            hero.X = parent.X;
                            level.heroMove.horizontalSpeed = 0;
                            level.heroMove.InputDisabled.AddRequest("chest");
                            level.CutsceneManager.RequestCutsceneBars("chestmovement2");
                            level.guiUpdater.healthBar.Hide = false;
                            spinning = true;
                            AudioManager.PlaySound("ChestMovement2Open", "sndChest");
                            // Screw animation 1 starts the turning and also keeps the lowering
                            // block below running.
                            screwAnims.setAnimation(1);
                        }
                        if (screwAnims.CurrentAnimation == 1)
                        {
                            screwY += 0.2f;
                            if (screwY >= 1)
                            {
                                screw.Y += 1;
                                screwY = 0;
                            }
                            // Once the screw reaches 10 pixels above the chest's origin the chest
                            // opens. Setting the screw back to animation 0 ends the lowering
                            // block.
                            if (screw.Y >= (parent.Y) - 10)
                            {
                                open = true;
                                screwAnims.setAnimation(0);
                                screw.Visible = false;
                                chestAnims.setAnimation(1);
                            }
                            if (heroAnims.AnimationFinished && heroAnims.CurrentAnimation == 25)
                            {
                                // Restarting animation 25 each time it finishes keeps the hero
                                // looping it while the screw turns.
                                heroAnims.setAnimation(25, true);
                            }
                        }
                    }
                    if (open)
                    {
                        // timer counts frames since the chest opened. The hero waits 50 of them
                        // before walking.
                        timer++;
                        if (haveItem == false && timer > 50)
                        {
                            TextureSprite h = level.hero;
                            // The hero starts at the chest's X and moves 3 pixels a frame, so it
                            // takes 15 frames to reach 45 pixels to the right. It then turns back
                            // toward the chest.
                            if (h.X < parent.X + 45)
                            {
                                if (h.flipped == SpriteEffects.FlipHorizontally)
                                {
                                    h.flipped = SpriteEffects.None;
                                }
                                h.X += 3;
                                level.heroMove.PlayWalkingAnimation();
                            }
                            else
                            {
                                h.flipped = SpriteEffects.FlipHorizontally;
                                if (level.heroMove.gravity.collision[Movements.Gravity.DOWN])
                                {
                                    level.heroMove.RestoreAnimation();
                                }
                                // The opening animation is checked only once the hero is in place,
                                // so the item cannot appear earlier even if that animation has
                                // already ended.
                                if (chestAnims.CurrentAnimation == 1)
                                {
                                    // On frame 16 of the opening animation the light's radius
                                    // grows by 999.
                                    if (chestAnims.CurrentFrame == 16 && light != null)
                                    {
                                        light.AddRadius(999);
                                    }
                                    if (chestAnims.AnimationFinished)
                                    {
                                        chestAnims.setAnimation(3);
                                        haveItem = true;
                                    }
                                }
                            }
                        }
                        else if (haveItem == false)
                        {
                            // During the first 50 frames after opening, the hero is held in its
                            // restored pose.
                            level.heroMove.RestoreAnimation();
                        }
                    }
                    if (haveItem)
                    {
                        // On the first frame with the item, the item sprite is cut from the item
                        // definition for treasureType and placed 74 pixels above the hero. A glow
                        // movement is added to it but stays hidden for now.
                        if (motion == null)
                        {
                            heroAnims.setAnimation(39);
                            sprItem.setOriginMiddle();
                            AudioManager.PlaySound("ChestMovement2ShowItem", "sndItemGained");
                            int xOrigin = level.ItemDefinitions[treasureType].xOffset;
                            int yOrigin = level.ItemDefinitions[treasureType].yOffset;
                            sprItem.SetSourceRect(xOrigin, yOrigin, 32, 32);
                            sprItem.SpriteRenderer.loadTexture();
                            sprItem.X = level.hero.X;
                            sprItem.Y = level.hero.Y - 74;
                            sprItem.Alpha = 1;
                            level.spriteLayer.AddSprite(sprItem);
                            motion = new GlowMovement(level.sprites, sprItem, treasureType);
                            sprItem.AddAnimator(motion);
                            motion.Visible = false;
                            // timer is reused here. The open branch above still adds one to it
                            // each frame as well, so it rises by two per frame and the item
                            // becomes visible after about 45 frames.
                            timer = 0;
                        }
                        else
                        {
                            timer++;
                            if (timer > 90)
                            {
                                motion.Visible = true;
                                allDone = true;
                            }
                        }
                    }
                    if (allDone)
                    {
                        Input input = Input.State;
                        if (drinkCooldown > 0)
                        {
                            drinkCooldown--;
                            // The drink starts only if the hero is still in animation 39 when the
                            // countdown reaches zero. The item and its glow are destroyed at that
                            // moment.
                            if (drinkCooldown <= 0 && heroAnims.CurrentAnimation == 39)
                            {
                                heroAnims.setAnimation(41, true);
                                AudioManager.PlaySound("ChestMovement2Drink", "sndOtusDrink");
                                motion.destroy();
                                sprItem.destroy();
                            }
                        }
                        if (heroAnims.CurrentAnimation == 41 && heroAnims.AnimationFinished)
                        {
                            // Stores the chest's position, not the hero's, together with the
                            // current camera position.
                            GameInfo.heroPos = new Vector2(self.X, self.Y);
                            GameInfo.cameraPos = new Vector2(level.cam.x, level.cam.y);
                            heroAnims.setAnimation(42, true);
                            AudioManager.PlaySound("ChseMovement2PowerUз", "sndOtusPowerup");
                        }
                        else if (heroAnims.CurrentAnimation == 42 && heroAnims.AnimationFinished)
                        {
                            // addedMaxHealth is added on top of the new maximum. With MaxHealth
                            // 100 and addedMaxHealth 10, MaxHealth becomes 125 and currentHealth
                            // becomes 135.
                            int prevHiddenHealth = level.CurrentPlayerInfo.addedMaxHealth;
                            level.CurrentPlayerInfo.MaxHealth += 25;
                            level.CurrentPlayerInfo.currentHealth = level.CurrentPlayerInfo.MaxHealth + prevHiddenHealth;
                            // Turning active off ends the sequence. On later frames only the
                            // screw's zOrder is updated.
                            active = false;
                            // The flag ends up as 1 either way: a missing key is added, and an
                            // existing one is overwritten rather than added again.
                            if (!level.CurrentPlayerInfo.gameFlags.ContainsKey(treasureID))
                            {
                                level.CurrentPlayerInfo.gameFlags.Add(treasureID, 1);
                            }
                            else
                            {
                                level.CurrentPlayerInfo.gameFlags[treasureID] = 1;
                            }
                            level.heroMove.animator.setAnimation(8, true);
                            level.heroMove.RestoreAnimation();
                            // The request names released here match the ones used when the
                            // sequence started.
                            level.heroMove.InputDisabled.CancelRequest("chest");
                            level.CutsceneManager.CancelCutsceneBarRequest("chestmovement2");
                        }
                    }
                }
            }
            else
            {
                // A cleared chest is kept in its opened look on every frame: the screw at its end
                // height and the chest in animation 3.
                screw.Y = (parent.Y) - 10;
                chestAnims.setAnimation(3);
            }
            // This runs every frame in every state, so the screw's zOrder always stays 999 less
            // than the chest's.
            screw.zOrder = self.zOrder - 999;
        }
    }
}
