/*
 * Drives a treasure chest through an opening sequence: the hero triggers it, a screw spins, the
 * lid opens, the hero steps aside, the item is shown and used, and an item screen follows. Update
 * works as a chain of stages keyed on the spinning, open, haveItem and allDone flags. None of
 * these flags is ever reset, and they are checked in order, so one update can pass straight into
 * the next stage. A chest whose treasureID is already in the player's game flags starts cleared
 * and only holds the opened look. At the end the flag is written, input and the cutscene bars are
 * released and the optional event starts.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.NPCMovements
{
    public class ChestMovement : SpriteAnimator
    {
        private Sprite hero;
        private TextureSprite screw;
        private TextureSpriteAnimator chestAnims;
        private TextureSpriteAnimator screwAnims;
        private TextureSpriteAnimator heroAnims;
        private bool open;
        private float screwY;
        /// <summary>
        /// Counts 200 updates, counted only once allDone is set, before the hero moves from
        /// Pickup_Item to Pause_Item.
        /// </summary>
        private int drinkCooldown = 200;
        private string treasureID;
        private string treasureType;
        private bool spinning;
        private TextureSprite sprItem;
        private GlowMovement motion;
        private int timer;
        private bool haveItem;
        private bool allDone;
        private bool cleared;
        private string eventName;
        private PulseLight light;

        public ChestMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, Sprite hero, TextureSprite screw, TextureSpriteAnimator screwAnims, TextureSpriteAnimator heroAnims, string treasureID, string treasureType, TextureSprite self, string eventName = "")
            : base(spriteHandler.level, self)
        {
            this.chestAnims = anims;
            this.hero = hero;
            this.screw = screw;
            this.screwAnims = screwAnims;
            this.heroAnims = heroAnims;

            this.treasureID = treasureID;
            this.treasureType = treasureType;

            // The item sprite exists from construction but only gets its source area and a layer
            // once the lid stage is over.
            this.sprItem = new TextureSprite(spriteHandler, "sprItemPickups", 28, 28);

            // A looted chest keeps cleared true for its lifetime, so Update only holds the screw
            // and lid in the opened state.
            if (this.level.CurrentPlayerInfo.gameFlags.ContainsKey(treasureID))
            {
                cleared = true;
            }

            // The event is registered here but started only when the whole item sequence has
            // finished.
            if (!string.IsNullOrEmpty(eventName))
            {
                LevelCreator.AddEvent(level, eventName);
                this.eventName = eventName;
            }
        }

        /// <summary>
        /// The light is attached to the chest sprite 32 units above it. Frame 16 of the lid
        /// animation later widens it.
        /// </summary>
        public void AddLight(PulseLight light)
        {
            this.light = light;
            this.light.distinguishable = false;
            this.light.SetOffset(0, -32);
            self.AddAnimator(this.light);
        }

        public override void Update(Sprite parent)
        {

            if (!cleared)
            {
                // Once active is cleared at the end of the sequence nothing here runs, including
                // base.Update.
                if (active)
                {
                    base.Update(parent);

                    if (!open)
                    {
                        //hero on chest
                        if (!spinning)
                        {
                            // The hero must be within 16 units either side of the chest, between
                            // 42 above and 64 below its Y, and playing Opening_Chest. The gravity
                            // collision flag at index 3 must also be set.
                            if (
                                (hero.X > parent.X - 16 && hero.X < parent.X + 16)
                                    && (hero.Y > parent.Y - 42 && hero.Y < parent.Y + 64)
                                    && heroAnims.CurrentAnimation == (int)HeroMovement.AnimState.Opening_Chest
                                    && level.heroMove.gravity.collision[3] == true)
                            {
                                // Snapping the hero onto the chest's X and zeroing speed fixes the
                                // start point for the later walk to 45 units right of the chest.
                                hero.X = parent.X;
                                level.heroMove.horizontalSpeed = 0;

                                //lock down hero movement
                                level.heroMove.InputDisabled.AddRequest("chest");

                                // The keys used here are the ones cancelled at the end of the
                                // sequence.
                                level.CutsceneManager.RequestCutsceneBars("chestmovement");

                                level.guiRender.moveHealthBarDown = true;

                                // spinning is never cleared, so the trigger can fire only once per
                                // chest.
                                spinning = true;

                                AudioManager.PlaySound("ChestMovementOpen", "sndChest");

                                //chest starts to spin
                                screwAnims.setAnimation((int)TextureSpriteAnimations.SpinCW, false, 0);
                                // The reward is applied at the trigger, before anything is shown,
                                // and unknown treasure types have no effect here. For example,
                                // OWL_CANTEEN raises maximum health by 25 and then refills health
                                // to the new maximum.
                                switch (treasureType)
                                {
                                    case "REFLECT_ISH":
                                        GameInfo.currentItemScreen = "imgItemReflectIsh_2";
                                        GameInfo.ishReflectEnabled = true;
                                        break;
                                    case "DASH_ISH":
                                        GameInfo.currentItemScreen = "imgItemDashIsh";
                                        GameInfo.ishDashEnabled = true;
                                        break;
                                    case "SPINDLESACK":
                                        GameInfo.currentItemScreen = "imgItemSpindleSack";
                                        GameInfo.maxTwigWebs = 2;
                                        break;
                                    case "OWL_CANTEEN":
                                        GameInfo.currentItemScreen = "imgItemOwlcanteen";
                                        level.CurrentPlayerInfo.MaxHealth += 25;

                                        level.CurrentPlayerInfo.currentHealth = level.CurrentPlayerInfo.MaxHealth;
                                        break;
                                }
                            }
                        }

                        // This stage is keyed on the screw's animation rather than on spinning, so
                        // it stops as soon as the screw is set back to Default.
                        if (screwAnims.CurrentAnimation == (int)TextureSpriteAnimations.SpinCW)
                        {
                            //screw rises
                            screwY += 0.2f;
                            // screwY gains 0.2 per update and moves the screw one unit each time
                            // it reaches 1, which happens about every five updates.
                            if (screwY >= 1)
                            {
                                screw.Y += 1;
                                screwY = 0;
                            }

                            // The lid opens once the screw's Y reaches 10 above the chest's, the
                            // same spot where a cleared chest parks the screw.
                            if (screw.Y >= parent.Y - 10)
                            {
                                open = true;
                                screwAnims.setAnimation((int)TextureSpriteAnimations.Default, false, 0);
                                screw.Visible = false;
                                chestAnims.setAnimation((int)TextureSpriteAnimations.OpenChest, false, 0);
                            }

                            // Restarting Opening_Chest each time it finishes keeps the hero in
                            // that pose until the screw stage ends.
                            if (heroAnims.AnimationFinished)
                            {
                                if (heroAnims.CurrentAnimation == (int)HeroMovement.AnimState.Opening_Chest)
                                {
                                    heroAnims.setAnimation((int)HeroMovement.AnimState.Opening_Chest, true, 0);
                                }
                            }
                        }
                    }

                    if (open)
                    {
                        // timer counts updates since opening. For the first 50 the hero's normal
                        // animation is restored, and after that the walk starts.
                        timer++;
                        if (!haveItem && timer > 50)
                        {
                            //hero moves to center
                            var heroSprite = level.hero;
                            // The hero walks right 3 units per update, facing right, until at
                            // least 45 units right of the chest. The hero is then turned to face
                            // left, toward it.
                            if (heroSprite.X < parent.X + 45)
                            {
                                if (heroSprite.flipped == SpriteEffects.FlipHorizontally)
                                {
                                    heroSprite.flipped = SpriteEffects.None;
                                }
                                heroSprite.X += 3;
                                level.heroMove.PlayWalkingAnimation();
                            }
                            else
                            {
                                heroSprite.flipped = SpriteEffects.FlipHorizontally;
                                if (level.heroMove.gravity.collision[3])
                                {
                                    level.heroMove.RestoreAnimation();
                                }

                                if (chestAnims.CurrentAnimation == (int)TextureSpriteAnimations.OpenChest)
                                {
                                    // Frame 16 of the lid animation widens the light by 999, but
                                    // only if a light was added.
                                    if (chestAnims.CurrentFrame == 16 && light != null)
                                    {
                                        light.AddRadius(999);
                                    }


                                    if (chestAnims.AnimationFinished)
                                    {
                                        // InvisibleLoop ends the lid stage, and setting haveItem
                                        // lets the item stage below begin in this same update.
                                        chestAnims.setAnimation((int)TextureSpriteAnimations.InvisibleLoop, false, 0);
                                        haveItem = true;
                                    }
                                }
                            }
                        }
                        else if (!haveItem)
                        {
                            level.heroMove.RestoreAnimation();
                        }

                    }

                    if (haveItem)
                    {
                        // motion acts as a once-only flag: the first haveItem update sets up the
                        // item, and later ones count toward showing it.
                        if (motion == null)
                        {
                            heroAnims.setAnimation((int)HeroMovement.AnimState.Pickup_Item, false, 0);

                            sprItem.setOriginMiddle();

                            AudioManager.PlaySound("CheckMovementShowItem", "sndItemGained");

                            // treasureType must be a key of ItemDefinitions. Its offsets pick the
                            // item's 32 by 32 area of the sprItemPickups texture.
                            int xOffset = (int)(level.ItemDefinitions[treasureType].xOffset);
                            int yOffset = (int)(level.ItemDefinitions[treasureType].yOffset);

                            sprItem.SetSourceRect(xOffset, yOffset, 32, 32);
                            sprItem.SpriteRenderer.loadTexture();
                            sprItem.X = (level.hero.X);
                            // The item hangs 74 units above the hero, and its GlowMovement is kept
                            // not visible until the count below passes 90.
                            sprItem.Y = (level.hero.Y - 74);
                            sprItem.Alpha = 1;

                            level.spriteLayer.AddSprite(sprItem);

                            motion = new GlowMovement(level.sprites, sprItem, treasureType);
                            sprItem.AddAnimator(motion);

                            motion.Visible = false;
                            timer = 0;
                        }
                        else
                        {
                            // The open block above also increments timer on every update, so timer
                            // rises by two per update here. It passes 90 after 46 updates.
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
                        var keyboard = Input.State;

                        // drinkCooldown hits 0 after 200 allDone updates. The item and its glow
                        // are destroyed only if the hero is still in Pickup_Item at that moment.
                        if (drinkCooldown > 0)
                        {
                            drinkCooldown--;
                            if (drinkCooldown <= 0)
                            {
                                if (heroAnims.CurrentAnimation == (int)HeroMovement.AnimState.Pickup_Item)
                                {
                                    heroAnims.setAnimation((int)HeroMovement.AnimState.Pause_Item, true, 0);
                                    AudioManager.PlaySound("ChestMovementDrink", "sndOtusPowerup");

                                    motion.destroy();
                                    sprItem.destroy();
                                }
                            }
                        }

                        // If the hero is in Drinking_Item when it finishes, the hero moves on to
                        // Pause_Item with the powerup sound.
                        if (heroAnims.CurrentAnimation == (int)HeroMovement.AnimState.Drinking_Item)
                        {
                            if (heroAnims.AnimationFinished)
                            {
                                heroAnims.setAnimation((int)HeroMovement.AnimState.Pause_Item, true, 0);
                                AudioManager.PlaySound("ChestMovementPowerup", "sndOtusPowerup");
                            }
                        }
                        if (heroAnims.CurrentAnimation == (int)HeroMovement.AnimState.Pause_Item)
                        {
                            if (heroAnims.AnimationFinished)
                            {
                                // GameInfo receives the chest's own position as the hero position,
                                // along with the camera position.
                                GameInfo.heroPos = new Vector2((float)self.X, (float)self.Y);
                                GameInfo.cameraPos = new Vector2(level.cam.x, level.cam.y);

                                level.heroMove.screenManager.AddScreen(new ItemGainedScreen(level), -1);

                                //make chest no longer active
                                active = false;

                                // The flag is written either way so a duplicate key never throws,
                                // and the next construction of this chest sees it as cleared.
                                if (!level.CurrentPlayerInfo.gameFlags.ContainsKey(treasureID))
                                {
                                    level.CurrentPlayerInfo.gameFlags.Add(treasureID, 1);
                                }
                                else
                                {
                                    level.CurrentPlayerInfo.gameFlags[treasureID] = 1;
                                }

                                // Input and the cutscene bars are released only here, after the
                                // hero is reset to Stand.
                                level.heroMove.animator.setAnimation((int)HeroMovement.AnimState.Stand, true, 0);
                                level.heroMove.RestoreAnimation();
                                level.heroMove.InputDisabled.CancelRequest("chest");
                                level.CutsceneManager.CancelCutsceneBarRequest("chestmovement");

                                if (!string.IsNullOrEmpty(eventName))
                                {
                                    StartEvent(eventName);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A cleared chest puts the screw 10 above the chest and sets the opened lid
                // animation again on every update.
                screw.Y = parent.Y - 10;
                chestAnims.setAnimation((int)TextureSpriteAnimations.OpenChest, false, 0);
            }

            // The screw is kept 999 below the chest in zOrder on every update, cleared or not.
            screw.zOrder = self.zOrder - 999;
        }
    }
}
