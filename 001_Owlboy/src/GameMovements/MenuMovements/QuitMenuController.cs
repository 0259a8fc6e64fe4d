/*
 * Drives the quit confirmation screen using menu selections and the back button. Choosing item 1
 * flags the game to exit, blocks hero input and records a game-end flag. Any selection closes the
 * screen, and so does a fresh press of back once the screen has been up for more than 30 updates.
 */
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public class QuitMenuController : SpriteAnimator
    {
        MenuControl menuControl;
        QuitMenuScreen quitScreen;
        SpriteHandler spriteHandler;
        InputHandler lastInput;
        int timer = 0;

        public QuitMenuController(SpriteHandler spriteHandler, QuitMenuScreen quitScreen, MenuControl menuControl) : base(spriteHandler)
        {
            this.menuControl = menuControl;
            this.quitScreen = quitScreen;
            this.spriteHandler = spriteHandler;
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            InputHandler input = InputHandler.getState();

            if (menuControl.selected)
            {
                if (menuControl.selectedItem == 1)
                {
                    GameInfo.exitGame = true;
                    Input.ActiveLevel.heroMove.InputDisabled.AddRequest("quit");
                    // This check keeps Add from running a second time for the same key if the quit
                    // is chosen again.
                    if (!Input.ActiveLevel.CurrentPlayerInfo.gameFlags.ContainsKey("gameEnd"))
                    {
                        Input.ActiveLevel.CurrentPlayerInfo.gameFlags.Add("gameEnd", 1);
                    }
                }
                quitScreen.ExitScreen();
            }

            // Because timer is tested first, lastInput is only read after earlier updates have
            // stored it. Comparing it with the current state turns back into a single press, so
            // holding the button down does nothing.
            if (timer > 30 && input.Buttons.back == ButtonState.Pressed && lastInput.Buttons.back == ButtonState.Released)
            {
                quitScreen.ExitScreen();
            }
            lastInput = input;
            timer++;
        }
    }
}
