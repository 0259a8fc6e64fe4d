/*
 * Popup variants of MenuScreen. PopupMenuScreen adds an optional dimmed background and can skip
 * reloading once loaded. DebugPopupScreen closes on Escape. DebugLoadMapScreen hands a
 * TitleScreenMenuController to the map's controller animator once initialized.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements;
using Owlboy.GameMovements.MenuMovements;
using GamedevUtility;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy;
namespace Owlboy.Screens
{
    public class PopupMenuScreen : MenuScreen
    {
        /// <summary>
        /// The same flag as retainContent, so setting it affects both unloading and
        /// ResizeAndReload.
        /// </summary>
        public bool neverReload { get { return retainContent; } set { retainContent = value; } }
        private readonly bool dim;
        private bool loaded = false;

        public PopupMenuScreen(string fileName, LoadHandle handle, bool dim = true) : base(fileName, handle) {
            this.dim = dim;
        }

        public override void ResizeAndReload(GraphicsDevice device) {
            // Reloads on every call unless neverReload is set; with it set, only the first call
            // reloads, since loaded then stays true.
            if(!neverReload || !loaded) {
                base.ResizeAndReload(device);
                loaded = true;
            }
        }

        public override void Draw(GameTime gameTime) {
            
            // The dim follows TransitionAlpha scaled by five sixths. Unlike MenuScreen.Draw, the
            // device is not cleared, so whatever is already in the back buffer stays under the
            // dim.
            if(dim) {
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 5 / 6);
            }
            
            ScreenManager.SpriteBatch.Camera = Camera;
            ScreenManager.SpriteBatch.fixRoomSize(false);

            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            Sprites.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.addSides();
            ScreenManager.SpriteBatch.End();
        }

        public override void UnloadGraphicsContent(bool unloadAllContent) {
            base.UnloadGraphicsContent(unloadAllContent);
            if (OnUnload != null)
            {
		        OnUnload();
	        }
        }
    }

    public class DebugLoadMapScreen : DebugPopupScreen {
        TitleScreenMenuController titleScreenController;

        public DebugLoadMapScreen(LoadHandle handle, TitleScreenMenuController titleScreenController) : base("Menus\\loadMapScreen", handle) {
            this.titleScreenController = titleScreenController;
        }

        public override void Initialize() {
            base.Initialize();
            // Requires the map to contain a sprite with ID "Controller", since the dictionary
            // indexer throws otherwise; MenuSprites is filled in the constructor, so it is ready
            // here.
            MenuSprites["Controller"].MustGetAnimator<DebugFileLookup>().titleScreenController = titleScreenController;
        }
    }

    public class DebugPopupScreen : PopupMenuScreen {
        public DebugPopupScreen(string fileName, LoadHandle handle, bool dim = true) : base(fileName, handle, dim) {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            var input = Input.State;
            // Escape is checked on every update, even when another screen has focus or covers this
            // one.
            if(input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape)) {
                ExitScreen();
            }
        }
    }
}
