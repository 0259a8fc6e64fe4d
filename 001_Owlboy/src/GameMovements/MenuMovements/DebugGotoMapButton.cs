/*
 * Animator tied to a sprite that holds a screen manager and a level name. While it is active, each
 * update reads the adjusted mouse position and tests it against the sprite's destination
 * rectangle.
 */
using System;
using System.Linq;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.MenuMovements
{
    public class DebugGotoMapButton : SpriteAnimator
    {
        private readonly Sprite self;
        private readonly string levelName;
        private readonly ScreenManager screenManager;

        public DebugGotoMapButton(Level level, ScreenManager screenManager, Sprite self, string levelName) : base(level)
        {
            this.screenManager = screenManager;
            this.self = self;
            this.levelName = levelName;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // The casts truncate the adjusted position to whole units to build the Point that
                // Rectangle.Contains takes.
                int mouseX = (int)Input.adjustedMousePos.X;
                int mouseY = (int)Input.adjustedMousePos.Y;
                var mouse = new Point(mouseX, mouseY);
                self.DestinationRect.Contains(mouse);
            }
        }
    }
}
