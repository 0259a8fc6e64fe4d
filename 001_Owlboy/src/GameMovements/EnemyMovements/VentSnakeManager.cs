/*
 * Switches a group of VentSnakeJumperArced animators on while the hero is inside this sprite's
 * first defined rectangle, and off when the hero leaves. The snakes are looked up in
 * level.storedSprites by the names in args during LoadAdditionalContent, which must run before
 * Update.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class VentSnakeManager : SpriteAnimator
    {
        /// <summary>
        /// Remembers the last state, so the snakes are only toggled on entry and exit, not on every
        /// frame.
        /// </summary>
        private bool inside;
        private string[] args;
        private List<VentSnakeJumperArced> snakeList;
        public VentSnakeManager(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            this.args = args;
            inside = false;
        }

        public override void LoadAdditionalContent()
        {
            snakeList = new List<VentSnakeJumperArced>();
            for (int i = 0; i < args.Length; i++)
            {
                var snake = level.storedSprites[args[i]].GetAnimator<VentSnakeJumperArced>();
                // Switched off at load so the snakes stay idle until the hero first enters.
                snake.active = false;
                snakeList.Add(snake);
            }
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!inside)
            {
                if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    inside = true;
                    foreach (var snake in snakeList)
                    {
                        snake.active = true;
                    }
                }
            }
            else
            {
                if (!level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    inside = false;
                    foreach (var snake in snakeList)
                    {
                        snake.active = false;
                    }
                }
            }
            base.Update(parent);
        }
    }
}
