/*
 * Simulates cloud water whose height can change. The constructor finds the horizontal extent,
 * tiles the water texture across it, and adds two animated surface strips per tile. Each active
 * update clamps the height. While the water is in camera view, it may queue a named event and
 * checks the hero, nearby NPCs, bullets, enemies and items against the water rectangle. Each
 * sprite inside has one puddle keyed by its spriteID. addSprite and removeSprite create splashes
 * and call Submerge and Emerge, while removeSpriteNoSplash drops a puddle silently. All tiles and
 * strips are then moved to the current surface.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.LightMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class CloudWaterMovement : SpriteAnimatorInteractive
    {
        /// <summary>
        /// Used only to count tiles. Inside the constructor, a local of the same name shadows it
        /// with the texture's source width, which positions and clips each tile.
        /// </summary>
        private const int imageWidth = 205;

        /// <summary>
        /// Rebuilt on each in-view update from the parent's position. It starts 4 pixels above the
        /// parent's Y, spans width, and is at least 1 pixel tall even when height is 0.
        /// </summary>
        public Rectangle collisionRect;

        /// <summary>
        /// Water depth in pixels. It is public and writable, and Update clamps it to maxHeight, the
        /// texture's source height.
        /// </summary>
        public int height;
        private readonly TextureSprite[] waterSprites;
        private readonly TextureSprite[] aboveWaterSprites;
        /// <summary>
        /// Holds the puddle sprite for each submerged sprite, keyed by spriteID. spritesInWater
        /// holds the submerged sprites themselves, and all three add/remove methods update both
        /// collections together.
        /// </summary>
        private readonly Dictionary<string, Sprite> puddlesInWater;
        private readonly SortedList<string, Sprite> itemList;
        private readonly SortedList<string, Sprite> bulletList;
        private readonly List<Sprite> spritesInWater;
        private readonly GameEventHandler gameEvents;
        private readonly SpriteList currentLayer;
        private readonly int originalY;
        private readonly int width;
        private readonly int maxHeight;
        private readonly string eventName;

        private float frameTimer;
        /// <summary>
        /// The hero's step sounds and volume, saved on entering the water and restored on leaving
        /// it.
        /// </summary>
        private string[] origStepSounds;
        private float? origStepVolume;

        public CloudWaterMovement(Level level, TextureSprite self, int height, SortedList<string, Sprite> itemList,
            SpriteList currentLayer, string events)
            : this(level.sprites, height, itemList, self, currentLayer, level.gameEvents, events, level.bulletList)
        { }

        /// <summary>
        /// A reused scratch list, so sprites can be removed from spritesInWater after enumeration
        /// rather than during it.
        /// </summary>
        private readonly FastClearList<Sprite> toDelete = new FastClearList<Sprite>();

        public CloudWaterMovement(SpriteHandler sprites, int height, SortedList<string, Sprite> itemList,
            TextureSprite thisWater, SpriteList currentLayer, GameEventHandler gameEvents, string eventName,
            SortedList<string, Sprite> bulletList)
            : base(sprites.level, thisWater)
        {
            this.gameEvents = gameEvents;
            this.eventName = eventName;
            _spriteHandler.AddCustomEvent(this.eventName);
            collisionRect = new Rectangle();
            this.bulletList = bulletList;

            this.itemList = itemList;
            this.height = height;
            _spriteHandler.AddCustomTexture("Levels\\Level2\\waterclouds-top");
            _spriteHandler.AddCustomTexture("Levels\\Level2\\waterclouds-puddle");
            _spriteHandler.AddCustomTexture("Levels\\Level2\\waterclouds-splash");
            frameTimer = 0;
            this.currentLayer = currentLayer;

            int waterLeftX = thisWater.X;
            int waterRightX = thisWater.X;
            // With a defined rectangle, the water spans that rectangle's left and right edges.
            // Otherwise it scans outward from the sprite's X along its Y until each side reaches
            // an obstacle tile.
            if (self.definedRectangles?.Count > 0)
            {
                waterLeftX = self.definedRectangles[0].Left;
                waterRightX = self.definedRectangles[0].Right;
            }
            else
            {
                while (!level.col.IsObstacleTile(waterLeftX, thisWater.Y))
                {
                    waterLeftX--;
                }

                while (!level.col.IsObstacleTile(waterRightX, thisWater.Y))
                {
                    waterRightX++;
                }
            }

            // The water sprite is moved to the left edge, so tile 0 starts where the water starts.
            width = waterRightX - waterLeftX;
            thisWater.X = waterLeftX;
            TextureSpriteRenderer rend = thisWater.TexRenderer;
            int imageWidth = rend.SourceRect.Width;
            int imageHeight = rend.SourceRect.Height;
            maxHeight = imageHeight;
            // The water's bottom: the sprite's Y plus the texture height. Tiles sit at originalY -
            // height, so the surface moves while the bottom stays fixed. For example, Y 100,
            // texture height 64 and height 20 give originalY 164 and tile Y 144.
            originalY = thisWater.Y + imageHeight;
            // For example, a width of 500 gives 500 / 205 + 1 = 3 tiles.
            int spriteCount = (width / CloudWaterMovement.imageWidth) + 1;
            int colorSwapIndex = self.ColorSwap;
            // A color swap index with no entry yields null, and recoloring is then skipped.
            ColorSwap cs = level.ColorSwaps.GetMaybe(colorSwapIndex).OrElse(null);

            waterSprites = new TextureSprite[spriteCount];
            // Two surface strips per tile: even indexes sit 4 pixels above the surface, odd
            // indexes 8 pixels above.
            aboveWaterSprites = new TextureSprite[spriteCount * 2];

            for (int i = 0; i < spriteCount; i++)
            {
                // Tile 0 reuses the water sprite itself. Later tiles are new sprites spaced one
                // texture width apart and linked to it.
                if (i > 0)
                {
                    waterSprites[i] = new TextureSprite(_spriteHandler, rend.textureName[0], imageWidth, imageHeight);
                    waterSprites[i].origin = Vector2.Zero;
                    waterSprites[i].X = thisWater.X + imageWidth * i;
                    waterSprites[i].ColorSwap = colorSwapIndex;
                    currentLayer.AddSprite(waterSprites[i]);
                    thisWater.addLinkedSprite(waterSprites[i]);
                }
                else
                {
                    waterSprites[i] = thisWater;
                }

                TextureSpriteRenderer water = waterSprites[i].TexRenderer;
                // Clips the last tile so the tiles cover exactly width. With a 205-wide texture
                // and width 500, tile 2 gets min(500 - 410, 205) = 90.
                int actualWidth = Math.Min(width - imageWidth * i, imageWidth);
                water.SetSourceRectWidth(actualWidth);
                waterSprites[i].SetDestinationRectWidth(actualWidth);

                waterSprites[i].Y = originalY - height;
                waterSprites[i].SendToFront = true;
                waterSprites[i].Alpha = 0.7f;
                waterSprites[i].LoadTexture();

                if (cs != null)
                {
                    waterSprites[i].Recolor(cs);
                }
            }

            for (int i = 0; i < aboveWaterSprites.Length; i++)
            {
                aboveWaterSprites[i] = new TextureSprite(_spriteHandler, "Levels\\Level2\\waterclouds-top", imageWidth, 4);
                aboveWaterSprites[i].origin = Vector2.Zero;
                aboveWaterSprites[i].X = thisWater.X + imageWidth * (i / 2);
                aboveWaterSprites[i].Y = originalY - height - ((i % 2 + 1) * 4);
                {
                    TextureSpriteRenderer cloud = aboveWaterSprites[i].TexRenderer;
                    int actualWidth = Math.Min(width - imageWidth * (i / 2), imageWidth);
                    cloud.SetSourceRectWidth(actualWidth);
                    aboveWaterSprites[i].SetDestinationRectWidth(actualWidth);
                    aboveWaterSprites[i].LoadTexture();
                    // Even strips read from source Y 16 and odd strips from 0. (int)frameTimer,
                    // from 0 to 3, adds 0, 4, 8 or 12 to animate the surface.
                    cloud.SetSourceRectY(((i + 1) % 2) * 16);
                    cloud.AddSourceRectY((int)frameTimer * 4);
                    if (i % 2 == 0)
                    {
                        aboveWaterSprites[i].SendToFront = true;
                    }
                    aboveWaterSprites[i].zOrder = int.MinValue;
                }
                aboveWaterSprites[i].ColorSwap = colorSwapIndex;
                if (cs != null) aboveWaterSprites[i].Recolor(cs);
                currentLayer.AddSprite(aboveWaterSprites[i]);
                thisWater.addLinkedSprite(aboveWaterSprites[i]);
                aboveWaterSprites[i].Alpha = 0.8f;
            }

            puddlesInWater = new Dictionary<string, Sprite>(5);
            spritesInWater = new List<Sprite>(5);
            active = true;

            // In this one level, the water keeps updating while offscreen.
            if (level.fileName == "DungeonVellie")
            {
                self.UpdateOffscreen = true;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // The clamp runs before any drawing or collision, so an oversized height never
                // reaches the tiles.
                if (height > maxHeight)
                    height = maxHeight;

                // Detection, events and puddles run only while the parent's collision rectangle
                // meets the camera's bounding box. The repositioning at the end runs regardless.
                if (_spriteHandler.Camera.GetOverallBoundingBox().Intersects(parent.collisionRect))
                {
                    // Queues the named event once the water is full, no event is pending, and the
                    // player has no game flag of that name. An empty eventName disables this.
                    if (eventName != "" && height == maxHeight && gameEvents.isEmpty() && !level.CurrentPlayerInfo.gameFlags.ContainsKey(eventName))
                    {
                        level.availableEvents[eventName].AddNextEvent(null, null);
                    }
                    // frameTimer advances again further down, so it moves 0.2 per update while in
                    // view and 0.1 otherwise.
                    frameTimer = (frameTimer + 0.1f) % 4f;
                    if (waterSprites[0].DestinationRect.Height != height)
                    {
                        foreach (TextureSprite sprite in waterSprites)
                        {
                            sprite.SetDestinationRectHeight(height);
                            sprite.Y = originalY - height;
                        }
                    }

                    // The rectangle is rebuilt before any checks, so every test this frame uses
                    // the current height.
                    collisionRect = new Rectangle(parent.X, parent.Y - 4, width, Math.Max(height, 1));
                    if (level.hero.collisionRect.Intersects(collisionRect))
                    {
                        // Only the first frame inside swaps the step sounds, sets the lower step
                        // volume, marks the hero underwater and extinguishes ignition. Originals
                        // are copied only if the first sound is not already waterStep, so the
                        // water sound is never saved as the original.
                        if (!puddlesInWater.ContainsKey("hero"))
                        {
                            PlatformMovement heroMove = level.heroMove;
                            string[] ss = heroMove.stepSounds;
                            if (ss != null && ss[0] != "waterStep")
                            {
                                origStepSounds = new string[ss.Length];
                                Array.Copy(ss, origStepSounds, ss.Length);
                            }
                            heroMove.SetStepSounds(new[] { "waterStep" }, "sndOtusLand", "kickoff", "sndOtusJump", "sndSpinAttack");
                            // The volume is recorded on every entry, before the water volume
                            // replaces it.
                            origStepVolume = heroMove.stepSoundVolume;
                            heroMove.SetStepSoundVolume(-10);
                            heroMove.Underwater = true;
                            Option<HeroIgniteMovement> ignite = level.hero.TryGetAnimator<HeroIgniteMovement>();
                            if (ignite.HasValue) ignite.Value.Extinguish();
                        }
                        // Called on every frame the hero is inside. Repeat calls only move the
                        // existing puddle.
                        addSprite(level.hero);
                    }
                    else if (puddlesInWater.ContainsKey("hero"))
                    {
                        // Reached only on the frame the hero leaves. These checks rely on the
                        // hero's spriteID being "hero", since puddles are keyed by spriteID.
                        PlatformMovement heroMove = level.heroMove;
                        removeSprite(level.hero);
                        if (origStepSounds != null) heroMove.SetStepSounds(origStepSounds, "sndOtusLand", "kickoff", "sndOtusJump", "sndSpinAttack");
                        if (origStepVolume != null) heroMove.SetStepSoundVolume((float)origStepVolume);
                        heroMove.Underwater = false;
                    }
                    {
                        // Visible nearby NPCs touching the rectangle are added, and other visible
                        // ones are removed. The water's own parent is never added, and invisible
                        // NPCs are left untouched here.
                        FastClearList<Sprite> closeSprites = level.npcSearcher.GetCloseSprites(collisionRect);
                        foreach (Sprite current in closeSprites)
                        {
                            if (current.Visible)
                            {
                                if (current.collisionRect.Intersects(collisionRect) && current != parent)
                                {
                                    addSprite(current);
                                }
                                else
                                {
                                    removeSprite(current);
                                }
                            }
                        }
                        // Visible bullets that leave the water lose their puddle without a splash.
                        foreach (Sprite bullet in bulletList.Values)
                        {
                            if (bullet.Visible)
                            {
                                if (bullet.collisionRect.Intersects(collisionRect) && bullet != parent)
                                {
                                    addSprite(bullet);
                                }
                                else
                                {
                                    removeSpriteNoSplash(bullet.spriteID, bullet);
                                }
                            }
                        }
                        // Enemies are checked whether visible or not.
                        closeSprites = level.enemySearcher.GetCloseSprites(collisionRect);
                        foreach (Sprite enemy in closeSprites)
                        {
                            if (enemy.collisionRect.Intersects(collisionRect))
                            {
                                addSprite(enemy);
                            }
                            else
                            {
                                removeSprite(enemy);
                            }
                        }
                        // Items touching the water refill jugs and put out oil lamps on every
                        // frame, even while held. A held item gets no new puddle.
                        foreach (Sprite item in itemList.Values)
                        {
                            if (item.collisionRect.Intersects(collisionRect))
                            {
                                bool isHeld = false;
                                foreach (SpriteAnimator spriteAnimator in item.SpriteAnimators)
                                {
                                    JugMovement jug = spriteAnimator as JugMovement;
                                    jug?.Fill();

                                    OilLampLightable lightable = spriteAnimator as OilLampLightable;
                                    lightable?.Distinguish();

                                    PickUpItem itemInHand = spriteAnimator as PickUpItem;
                                    if (itemInHand != null && itemInHand.isPickedUp)
                                    {
                                        isHeld = true;
                                    }
                                }
                                if (!isHeld)
                                {
                                    addSprite(item);
                                }
                            }
                            else
                            {
                                removeSprite(item);
                            }
                        }
                    }

                    // Remove any residual effects if sprites are no longer there
                    {
                        // Sprites flagged for deletion lose their puddle silently, so no splash
                        // appears where they vanished.
                        toDelete.Clear();

                        foreach (Sprite sprite in spritesInWater)
                        {
                            if (sprite.ShouldDelete())
                            {
                                toDelete.Add(sprite);
                            }
                        }
                        foreach (Sprite sprite in toDelete)
                        {
                            removeSpriteNoSplash(sprite.spriteID, sprite);
                        }
                    }

                    // Remove any residual effects if sprites are out of the height
                    {
                        // Catches submerged sprites that no search above removed, such as when the
                        // water has dropped below them. They get a normal splash.
                        toDelete.Clear();
                        foreach (Sprite sprite in spritesInWater)
                        {
                            if (!sprite.collisionRect.Intersects(collisionRect)) toDelete.Add(sprite);
                        }

                        foreach (Sprite sprite in toDelete)
                        {
                            removeSprite(sprite);
                        }
                    }
                }

                // Position all cloud sprites to match the current height
                frameTimer = (frameTimer + 0.1f) % 4f;
                // Runs even out of view, so height changes made elsewhere always move the tiles.
                foreach (TextureSprite sprite in waterSprites)
                {
                    sprite.SetDestinationRectHeight(height);
                    sprite.Y = originalY - height;
                }
                for (int i = 0; i < aboveWaterSprites.Length; i++)
                {
                    // Strips follow the surface with the same 4- and 8-pixel offsets and source-Y
                    // animation as in the constructor. Odd strips are forced to int.MinValue z
                    // order each update.
                    aboveWaterSprites[i].Y = originalY - height - ((i % 2 + 1) * 4);
                    TextureSpriteRenderer rend = aboveWaterSprites[i].TexRenderer;
                    rend.SetSourceRectY(((i + 1) % 2) * 16);
                    rend.AddSourceRectY((int)frameTimer * 4);
                    if (i % 2 == 0)
                    {
                        aboveWaterSprites[i].SendToFront = true;
                    }
                    else
                    {
                        aboveWaterSprites[i].zOrder = int.MinValue;
                    }
                }
            }
        }

        /// <summary>
        /// If the sprite already has a puddle, this only moves it and returns, so the splash sound,
        /// splash sprite and Submerge happen once per entry.
        /// </summary>
        private void addSprite(Sprite sprite)
        {
            // Add puddle effect
            string name = sprite.spriteID;
            // The puddle and splash sit 2 pixels above the water surface.
            int newY = originalY - height - 2;
            {
                Option<Sprite> effect = puddlesInWater.GetMaybe(name);
                if (effect.HasValue)
                {
                    Sprite spr = effect.Value;
                    spr.X = sprite.X;
                    spr.Y = newY;

                    return;
                }
            }

            // The splash sound plays only if the sprite is in the camera view.
            if (level.cam.IsInCurrentView(sprite.X, sprite.Y))
            {
                AudioManager.PlaySound("CloudWaterSplash", "splash");
            }

            int snappedX = sprite.X;
            TextureSprite puddle = TextureSprite.CreateSprite(level, "Levels\\Level2\\waterclouds-puddle",
                42, 5, snappedX, newY, currentLayer, true);
            puddle.setOriginBottom();

            puddlesInWater.Add(name, puddle);
            spritesInWater.Add(sprite);

            puddle.CreateAnimations(level, 1, true);
            puddle.DefineAnimation(4, -1, 3, 0.12f, -1, "");
            puddle.Animator.Reversed = true;

            TextureSprite splash = TextureSprite.CreateSprite(level, "Levels\\Level2\\waterclouds-splash",
                102, 51, snappedX, newY, currentLayer, true);
            splash.setOriginBottom();
            LightweightAnimator a = new LightweightAnimator(level, splash, 6, 0.1f, true, false);
            splash.AddAnimator(a);

            // A ColorSwap of -1 means no recoloring.
            if (self.ColorSwap != -1)
            {
                int swapIndex = self.ColorSwap;
                ColorSwap cs = level.ColorSwaps[swapIndex];
                puddle.Recolor(cs);
                splash.Recolor(cs);
            }

            // Only the first ISubmergable animator on the sprite is notified.
            ISubmergable submergable = sprite.SpriteAnimators.OfType<ISubmergable>().FirstOrDefault();
            submergable?.Submerge();
        }

        /// <summary>
        /// Does nothing unless the sprite has a puddle, so Update can call it on every nearby
        /// sprite outside the water each frame without repeating splashes.
        /// </summary>
        private void removeSprite(Sprite sprite)
        {
            string name = sprite.spriteID;
            if (name != null)
            {
                Option<Sprite> effect = puddlesInWater.GetMaybe(name);
                if (effect.HasValue)
                {
                    effect.Value.destroy();
                    puddlesInWater.Remove(name);

                    if (level.cam.IsInCurrentView(sprite.X, sprite.Y))
                    {
                        // Stopping first restarts the splash sound rather than layering it.
                        AudioManager.stopSound("splash");
                        AudioManager.PlaySound("CloudWaterSplash", "splash");
                    }

                    // The exit splash is placed at the sprite's EarliestX, while the entry splash
                    // uses X.
                    TextureSprite splash = TextureSprite.CreateSprite(level, "Levels\\Level2\\waterclouds-splash", 102, 51,
                        sprite.EarliestX, originalY - height - 2, currentLayer, true);
                    LightweightAnimator a = new LightweightAnimator(level, splash, 6, 0.1f, true, false);
                    splash.AddAnimator(a);
                    splash.setOriginBottom();
                    currentLayer.AddSprite(splash);

                    Option<ISubmergable> submergable = sprite.TryGetAnimator<ISubmergable>();
                    if (submergable.HasValue) submergable.Value.Emerge();

                    if (self.ColorSwap != -1)
                    {
                        int swapIndex = self.ColorSwap;
                        ColorSwap cs = level.ColorSwaps[swapIndex];
                        splash.Recolor(cs);
                    }

                    spritesInWater.Remove(sprite);
                }
            }
        }

        /// <summary>
        /// Looks the puddle up by the passed name rather than sprite.spriteID. There is no splash,
        /// sound or Emerge call.
        /// </summary>
        private void removeSpriteNoSplash(string name, Sprite sprite)
        {
            if (!Utility.IsNull(name))
            {
                Option<Sprite> effect = puddlesInWater.GetMaybe(name);
                if (effect.HasValue)
                {
                    effect.Value.destroy();
                    puddlesInWater.Remove(name);
                    spritesInWater.Remove(sprite);
                }
            }
        }
    }
}
