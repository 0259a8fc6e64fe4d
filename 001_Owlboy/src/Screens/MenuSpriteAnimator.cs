/*
 * Base for sprite animators that need their MenuScreen: it registers with that screen's
 * SpriteHandler and keeps the screen in a public field.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using Owlboy;
namespace Owlboy.Screens
{
    public class MenuSpriteAnimator : SpriteAnimator
    {
        public MenuScreen screen;

        public MenuSpriteAnimator(MenuScreen screen, TextureSprite self) : base(screen.Sprites, self) {
            this.screen = screen;
        }
    }
}
