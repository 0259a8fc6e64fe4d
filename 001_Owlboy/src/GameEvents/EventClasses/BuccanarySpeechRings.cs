/*
 * Shows the Buccanary coin bubble over a speaker and updates the level's coin reward flags.
 * createEvent reads the player's money and level flags, picks a localized message, and sets
 * buccanaryItem and buccanaryItemGained. It then builds a SpeechBubbleSprite on the GUI layer and
 * attaches three animators to it. Unlike most events here, it does not finish in createEvent: the
 * SpeechBubbleDestroyer's onFinish calls bubbleDestroyed, which clears the cached references and
 * raises this event's onFinish. The three constructors differ only in which pause tables and color
 * switches they supply.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;
using System.Text;

namespace Owlboy.GameEvents.EventClasses
{
    public class BuccanarySpeechRings : GameEvent
    {
        string spriteName;
        public override event EventFinishedHandler onFinish;
        Sprite hero;
        Sprite target;
        CameraMovement camera;
        SpriteList bubbleLayer;
        SpriteHandler sprites;
        string displayText;
        /// <summary>
        /// Pause tables and color switches start empty so the shorter constructors still hand valid
        /// values to the printer and renderer; colorSwitches reaches the renderer only when it is
        /// non-empty.
        /// </summary>
        Dictionary<int, int> pauseValues = new Dictionary<int, int>();
        Dictionary<int, int> longPauseValues = new Dictionary<int, int>();
        int[] colorSwitches = new int[0];

        public BuccanarySpeechRings(EventQueue thisQueue, string spriteName, string text) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.displayText = text;
        }

        public BuccanarySpeechRings(EventQueue thisQueue, string spriteName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.displayText = text;
            this.pauseValues = pauseValues;
            this.longPauseValues = longPauses;
        }

        public BuccanarySpeechRings(EventQueue thisQueue, string spriteName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, int[] colorSwitches) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.displayText = text;
            this.pauseValues = pauseValues;
            this.longPauseValues = longPauses;
            this.colorSwitches = colorSwitches;
        }

        public override void createEvent()
        {
            base.createEvent();
            sprites = thisQueue.GetSpriteHandler();
            camera = thisQueue.GetCamera();
            target = thisQueue.GetSprite(spriteName);
            bubbleLayer = thisQueue.GetBubbleLayer();
            hero = thisQueue.GetSprite("hero");

            var bubble = new SpeechBubbleSprite(thisQueue.GetSpriteHandler(), "speechBubble", "SpriteFont1");
            var buccanaries = level.CurrentPlayerInfo.money;
            // nextItemUnlockAtRing holds the coin count for the next reward; a value of -1 is
            // treated as already reached in both branches below.
            var nextItem = level.Flags["nextItemUnlockAtRing"];

            // With BuccanaryHiding above zero, the bubble only says whether the threshold is met;
            // otherwise it reports the coin total and how many coins remain.
            if (level.Flags["BuccanaryHiding"] > 0)
            {
                var LocLang = Localization.Localizer.Lang;
                if (buccanaries >= nextItem || nextItem == -1)
                {
                    displayText = LocLang.GetString("Huh! You've found all the coins!?");
                    level.Flags["buccanaryItemGained"] = 1;
                    level.Flags["buccanaryItem"]++;
                    if (buccanaries > 2800)
                        level.Flags["TooManyCoinsWow"] = 1;
                }
                else
                {
                    displayText = LocLang.GetString("Come back when you've found all the coins.");
                    // buccanaryItemGained is 1 when a reward is due and 9999 when it is not; each
                    // path ends by writing one of the two.
                    level.Flags["buccanaryItemGained"] = 9999;
                }
            }
            else
            {
                var LocLang = Localization.Localizer.Lang;
                displayText = LocLang.GetString("You've collected ") + buccanaries + LocLang.GetString(" Buccanary Coins!");
                if (!level.Flags.ContainsKey("buccanaryItemGained"))
                    level.Flags["buccanaryItemGained"] = 9999;
                if (buccanaries >= nextItem || nextItem == -1)
                {
                    
                    // A real threshold bumps the item counter by one; with no threshold left (-1),
                    // the counter is forced to 0 for zero coins or to 1 otherwise.
                    if (nextItem != -1)
                        level.Flags["buccanaryItem"] += 1;
                    else if (buccanaries == 0)
                        level.Flags["buccanaryItem"] = 0;
                    else
                        level.Flags["buccanaryItem"] = 1;

                    level.Flags["buccanaryItemGained"] = 1;
                }
                else
                {
                    // Example: 30 coins with nextItemUnlockAtRing at 50 gives remaining 20 and
                    // appends "Collect 20 more coins for a surprise!".
                    var remaining = nextItem - buccanaries;
                    displayText += LocLang.GetString("\nCollect ") + remaining + LocLang.GetString(" more coins for a surprise!");
                    level.Flags["buccanaryItemGained"] = 9999;
                }
            }

            bubble.displayText = displayText;
            bubble.textColor = new Color(69, 41, 43);

            // Only the hero's own bubble gets this blue tint; other speakers keep the default.
            if(spriteName == "hero")
                bubble.Tint = new Color(160, 202, 228);

            var renderer = bubble.SpriteRenderer as SpeechBubbleRenderer;

            if(colorSwitches.Length != 0)
            {
                renderer.colorChanges = colorSwitches;
            }

            bubble.UpdateOffscreen = true;
            renderer.RenderTextSeparately = true;
            renderer.SpeechBubbleTileHeight = 13;
            renderer.SpeechBubbleTileWidth = 6;
            // The bubble starts at (-5000, -5000), well outside the visible area, before any of
            // its animators has run.
            bubble.X = -5000;
            bubble.Y = -5000;

            if (level.guiLayer.contentLoaded)
            {
                renderer.loadTexture();
            }

            // Size comes from measuring the final text: text measuring 120 by 40 gives a 126 by 25
            // destination rectangle.
            bubble.SetDestinationRectWidth((int)bubble.measureText(displayText).X + 6);
            bubble.SetDestinationRectHeight((int)bubble.measureText(displayText).Y - 15);

            bubble.AddToLayer(level.guiLayer);
            level.guiLayer.SpritesOnScreen.Add(bubble);

            // Animators are attached in follow, print, destroy order; the printer gets the speaker
            // via an as-cast, which is null if the target is not a TextureSprite.
            var follow = new SpeechBubbleFollowSprite(sprites, target, camera, new SpeechBubbleConfig());
            bubble.AddAnimator(follow);

            var print = new SpeechBubblePrinter(sprites, bubble, target as TextureSprite, pauseValues, longPauseValues);
            bubble.AddAnimator(print);

            var destroy = new SpeechBubbleDestroyer(sprites, hero);
            // This handler is the only way the event finishes; createEvent itself never raises
            // onFinish.
            destroy.onFinish += bubbleDestroyed;
            bubble.AddAnimator(destroy);
        }

        /// <summary>
        /// Drops the cached sprite, camera and layer references, then raises onFinish before
        /// destroy, the reverse of AddAliasEvent's order.
        /// </summary>
        public void bubbleDestroyed(object o, EventFinishedArgs e)
        {
            sprites = null;
            camera = null;
            target = null;
            bubbleLayer = null;
            hero = null;
            onFinish(this, e);
            destroy();
        }
    }
}
