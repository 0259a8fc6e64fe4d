/*
 * Drives the memory choice menu. On load it fixes the camera on the "CamTarget" menu sprite, sets
 * the screen's exit transition to a tenth of a second, and opens the "memory" menu group. Each
 * public handler closes the screen. Some first set level flags or register an OnClose handler that
 * moves the hero to a map position.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using System;

namespace Owlboy.GameMovements.MenuMovements
{
    public class MemoryMenuController : MenuController
    {
        public MemoryMenuController(MenuScreen screen, TextureSprite self) : base(screen, self) { }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var targMenuSprite = screen.MenuSprites["CamTarget"];
            screen.Camera.setTarget(targMenuSprite);
            screen.Camera.fixTarget();

            screen.TransitionOffTime = TimeSpan.FromSeconds(0.1);

            SetMenuGroup("memory");
        }

        public void ReturnToFloatingTower(object obj)
        {
            screen.GameLevel.Flags["CurrentHat"] = (int)CharacterHat.FloatingTowerOutfit;
            // The move is registered on OnClose and runs after the screen has closed, rather than
            // while the menu is still up.
            screen.OnClose += delegate
            {
                screen.GameLevel.heroMove.MoveToMap("OwlboyLibrary", 3051, 497);
            };
            screen.ExitScreen();
        }

        /// <summary>
        /// Closes the menu without changing flags or moving the hero.
        /// </summary>
        public void RemainInPast(object obj)
        {
            screen.ExitScreen();
        }

        public void ReturnToVellie(object obj)
        {
            screen.GameLevel.Flags["Remembering"] = 1;
            screen.OnClose += delegate
            {
                screen.GameLevel.heroMove.MoveToMap("Vellie", 3897, 3793);
            };
            screen.ExitScreen();
        }

        public void RemainInPresent(object obj)
        {
            screen.ExitScreen();
        }

        public void GoToSolus(object obj)
        {
            screen.OnClose += delegate
            {
                screen.GameLevel.heroMove.MoveToMap("OwlboyLibrary", 3005, 497);
            };
            screen.ExitScreen();
        }
    }
}
