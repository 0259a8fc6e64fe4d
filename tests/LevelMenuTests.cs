using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Xunit;

namespace Tests
{
    // The menus that a level's sprites open, each run on a map of tests/Maps with keys on the
    // keyboard's standard input.
    public class LevelMenuTests
    {
        static Level level;
        static MenuScreen shopMenu;
        static Level shopBefore;

        static T Screen<T>() where T : GameScreen
        {
            return Game1.screenManager.GetScreens().OfType<T>().FirstOrDefault(s => !s.IsExiting);
        }

        static MenuScreen Menu<T>() where T : MenuController
        {
            return Game1.screenManager.GetScreens().OfType<MenuScreen>().FirstOrDefault(s => s.Controller is T && !s.IsExiting);
        }

        // Runs the map until each step in turn says it is done (a step gets the updates it has
        // waited so far) or the game logs a crash.
        static void Run(string map, params Func<int, bool>[] steps)
        {
            int step = 0, updates = 0, logged = GameInfo.Log.Count;
            level = null;
            Func<bool> crashed = () => GameInfo.Log.Skip(logged).Any(line => line.StartsWith("Crash"));
            GameRun.Start(() =>
            {
                var frame = Screen<MainGameFrame>();
                if (frame != null)
                    level = frame.Sprites.level;
                if (level == null || step == steps.Length || crashed())
                    return level != null;
                if (steps[step](++updates))
                {
                    step++;
                    updates = 0;
                }
                return false;
            }, map: map);
            Assert.Equal(steps.Length, step);
            Assert.False(crashed());
        }

        static string Headline(MenuScreen shop)
        {
            return shop.MenuSprites["Headline"].MustGetAnimator<Label>().Text;
        }

        [Fact]
        public void ShopSellsTheItemThePlayerCanPayForRefusesTheNextAndCloses()
        {
            var headlines = new List<string>();
            int icons = 0;
            bool said = false;
            MenuScreen shop = null;
            Run("shopLevel",
                // Talks to the shopkeeper (again after a while if the hero was not yet down).
                n => { if (n % 60 == 1) GameRun.Type("Pad LeftTrigger"); return (shop = Menu<BuccanaryMenuController>()) != null; },
                n => Headline(shop) == "Cool Canteen",
                n =>
                {
                    headlines.Add(Headline(shop));
                    icons = shop.MenuSprites["ItemRow"].Layer.Count(s => s.GetAnimator<TexturedButton>() != null);
                    GameRun.Type("Pad A");
                    return true;
                },
                // The purchase closes the shop and hands the item over, which a press ends.
                n => { if (n % 30 == 0) GameRun.Type("Pad A"); return Menu<BuccanaryMenuController>() == null && level.gameEvents.isEmpty(); },
                n => { if (n % 60 == 1) GameRun.Type("Pad LeftTrigger"); return (shop = Menu<BuccanaryMenuController>()) != null; },
                n => { if (n == 10) GameRun.Type("Pad DPadRight"); return Headline(shop) == "Dorky Hat"; },
                n => { headlines.Add(Headline(shop)); GameRun.Type("Pad A"); return true; },
                // Inspecting the hat, which the coins don't reach, has the shopkeeper say a line.
                n => { said |= level.guiLayer.OfType<SpeechBubbleSprite>().Any(b => b.storedText == "A fine piece, isn't it?"); return n > 30; },
                n => { if (n == 1) GameRun.Type("Pad B"); return Menu<BuccanaryMenuController>() == null; });

            Assert.Equal(9, icons);
            Assert.Equal(new[] { "Cool Canteen", "Dorky Hat" }, headlines);
            Assert.True(said);
            Assert.Equal(1, level.Flags["Canteen1Unlocked"]);
            Assert.Contains(level.CurrentPlayerInfo.CurrentItems, item => item.itemName == "CANTEEN_1");
            Assert.NotEqual(1, level.Flags["buccGeddyHat"]);
            Assert.DoesNotContain(level.CurrentPlayerInfo.CurrentItems, item => item.itemName == "HAT_GEDDY");
            Assert.Equal(500, level.Flags["nextItemUnlockAtRing"]);
        }

        // Talks to the shopkeeper once the hero stands on the floor: the press that ends a
        // hand-over makes the hero jump, and an unlock's press reaches a hero in the air as the
        // shop closes, who then flies, and the hand-over waits for an animation that never ends.
        static bool TalkedToTheShop(int n)
        {
            if (n % 60 == 1 && level.heroMove.gravity.collision[3]) GameRun.Type("Pad LeftTrigger");
            return (shopMenu = Menu<BuccanaryMenuController>()) != null;
        }

        // The unlock closes the shop and hands the item over, which a press ends once the hero
        // has held it up (a press before that makes the hero jump).
        static bool HandedOver(int n)
        {
            if (n % 30 == 0 && level.heroMove.animator.AnimationFinished) GameRun.Type("Pad A");
            return Menu<BuccanaryMenuController>() == null && level.gameEvents.isEmpty();
        }

        // Walks out through the door on the left, which leads back into the shop, until the level
        // is built again.
        static bool WalkedOutThroughTheDoor(int n)
        {
            if (n == 1)
                shopBefore = level;
            if (n % 2 == 0 && !level.heroMove.isExiting) GameRun.Type("Left");
            return level != shopBefore;
        }

        // An icon flashes in full colour only for the few updates after its unlock: a second in
        // the shop, no icon uses the flash.
        [Fact]
        public void NoShopIconStaysInItsUnlockFlash()
        {
            int flashing = -1;
            Run("shopLevel",
                TalkedToTheShop,
                n =>
                {
                    flashing = shopMenu.MenuSprites["ItemRow"].Layer.Count(s => s.GetAnimator<TexturedButton>() != null && s.UseEffect);
                    return n > 60;
                },
                n => { if (n % 30 == 1) GameRun.Type("Pad B"); return Menu<BuccanaryMenuController>() == null; });

            Assert.Equal(0, flashing);
        }

        [Fact]
        public void BackInTheShopAfterAnUnlockTheItemIsOnItsShelf()
        {
            Run("shopLevel",
                TalkedToTheShop,
                n => Headline(shopMenu) == "Cool Canteen",
                n => { GameRun.Type("Pad A"); return true; },
                HandedOver,
                WalkedOutThroughTheDoor,
                TalkedToTheShop);

            Assert.Contains(level.layerDictionary["shopItemLayer"], item => item.spriteID == "Cool Canteen");
        }

        [Fact]
        public void EquippingTheBoughtHatPutsItOnAndTheNextLevelStartsWithIt()
        {
            Func<int, bool> toTheHat = n => { if (n == 10) GameRun.Type("Pad DPadRight"); return Headline(shopMenu) == "Dorky Hat"; };
            Run("shopLevel",
                TalkedToTheShop,
                n => Headline(shopMenu) == "Cool Canteen",
                n => { GameRun.Type("Pad A"); return true; },
                HandedOver,
                // The coins that the hat's unlock asks for, as if the hero had picked them up.
                n => { level.CurrentPlayerInfo.money = 500; return true; },
                TalkedToTheShop,
                toTheHat,
                n => { GameRun.Type("Pad A"); return true; },
                HandedOver,
                TalkedToTheShop,
                toTheHat,
                n => { GameRun.Type("Pad A"); return true; },
                n => level.Flags["CurrentHat"] != 0 || n > 60,
                n => { if (n % 30 == 1) GameRun.Type("Pad B"); return Menu<BuccanaryMenuController>() == null; },
                // The shop's level is built again, with the hat on.
                WalkedOutThroughTheDoor,
                // The hero's spin draws the hat from the second row of its sheet.
                n => { if (n % 20 == 0 && level.heroMove.gravity.collision[3]) GameRun.Type("Pad X"); return level.heroMove.animator.CurrentAnimation == 25; },
                n => n > 30);

            Assert.Equal(1, level.Flags["buccGeddyHat"]);
            Assert.Equal(1, level.Flags["CurrentHat"]);
            Assert.Equal("HAT_GEDDY", level.equippedHat);
            Assert.Equal("sprhatgeddy", level.heroMove.hat.sprHat.TexRenderer.Texture[0]);
        }

        [Fact]
        public void StarsMemoryMenuChoiceSetsTheHatAndMovesToTheMapItNames()
        {
            MenuScreen memory = null;
            int hat = 0;
            Run("starLevel",
                n => { if (n % 60 == 1) GameRun.Type("Pad LeftTrigger"); return (memory = Menu<MemoryMenuController>()) != null; },
                n => memory.Controller.SelectedSprite.HasValue && memory.Controller.SelectedSprite.Value.spriteID == "Return to the floating tower",
                n => { GameRun.Type("Pad A"); return true; },
                // The choice closes the menu with the flag set; the map moves once it has closed.
                n => { hat = level.Flags["CurrentHat"]; return memory.IsExiting; },
                n => level.fileName == "OwlboyLibrary" && n > 60);

            Assert.Equal((int)CharacterHat.FloatingTowerOutfit, hat);
            Assert.Equal(3051, level.hero.X);
        }

        [Fact]
        public void TrailerScreenPlaysItsTrailerUntilStartLeavesToTheTitleScreen()
        {
            MenuScreen trailer = null;
            bool playing = false;
            Run("trailerLevel",
                n => (trailer = Menu<TrailerMenuController>()) != null,
                n =>
                {
                    playing = !trailer.MenuSprites["Trailer"].MustGetAnimator<Cinema>().IsFinished;
                    GameRun.Type("Pad Start");
                    return true;
                },
                n => Game1.screenManager.GetScreens().OfType<MenuScreen>().Any(s => s.fileName == "Menus/titleScreen"));

            Assert.True(playing);
            Assert.True(trailer.IsExiting);
            Assert.Null(Screen<MainGameFrame>());
        }

        [Fact]
        public void TrailerScreenLeavesByItselfToTheTitleScreenOnceItsTrailerHasPlayed()
        {
            MenuScreen trailer = null;
            Run("trailerLevel",
                n => (trailer = Menu<TrailerMenuController>()) != null,
                // No key: the trailer plays its length, then the screen leaves for the title menu.
                n => Game1.screenManager.GetScreens().OfType<MenuScreen>().Any(s => s.fileName == "Menus/titleScreen"));

            Assert.True(trailer.IsExiting);
            Assert.Null(Screen<MainGameFrame>());
        }
    }
}
