/*
 * Turns a speech bubble into a "Saved!" message: the constructor disables its destroyer, and each
 * update sets the text and enables the destroyer again.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SaveGameWithText : SpriteAnimator
    {
        private SpeechBubbleDestroyer destroyer;
        private SpeechBubbleSprite speechBubble;

        public SaveGameWithText ( SpriteHandler spriteHandler, SpeechBubbleDestroyer destroyer, SpeechBubbleSprite speechBubble )
            : base ( spriteHandler.level )
        {
            this.destroyer = destroyer;
            this.destroyer.active = false;
            this.speechBubble = speechBubble;
        }

        /// <summary>
        /// Repeats the same two assignments on every update, and base.Update is never called.
        /// </summary>
        public override void Update ( Sprite parent )
        {
            speechBubble.storedText = "Saved!";
            destroyer.active = true;
        }
    }
}
