/*
 * Saves the game while showing a speech bubble over a named sprite. createEvent records the hero's
 * position in the player info, builds and sizes the bubble, attaches follow, printer,
 * SaveGameWithText and destroyer animators, and writes the save before the last two. Finish is
 * signalled only from bubbleDestroyed, when the bubble's destroyer reports it is done, so the
 * queue waits through the whole bubble sequence.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses
{
    public class SaveGameEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private Sprite hero;
        private Sprite target;

        private CameraMovement camera;
        private SpriteList bubbleLayer;
        private SpriteHandler sprites;

        private string spriteName;

        public SaveGameEvent(EventQueue thisQueue, string spriteName) : base(thisQueue)
        {
            this.spriteName = spriteName;
        }

        public override void createEvent()
        {
            base.createEvent();
            hero = thisQueue.GetSprite("hero");
            target = thisQueue.GetSprite(this.spriteName);
            sprites = thisQueue.GetSpriteHandler();

            camera = thisQueue.GetCamera();
            bubbleLayer = thisQueue.GetBubbleLayer();

            string saveText = "Saving game...\nDone!";

            // savedX and savedY are written before the SaveGame call below.
            level.CurrentPlayerInfo.savedX = hero.X;
            level.CurrentPlayerInfo.savedY = hero.Y;

            SpeechBubbleSprite speechBubble = new SpeechBubbleSprite(thisQueue.GetSpriteHandler(), "speechBubble", "SpriteFont1");
            speechBubble.displayText = "Saving game...";
            speechBubble.textColor = new Color(69, 41, 43);

            SpeechBubbleRenderer render = speechBubble.SpriteRenderer as SpeechBubbleRenderer;
            render.SpeechBubbleTileHeight = 13;
            render.SpeechBubbleTileWidth = 6;

            speechBubble.X = 64;
            speechBubble.Y = 64;

            // When the bubble layer already has content loaded, the renderer's texture is loaded
            // right away.
            if (bubbleLayer.contentLoaded)
            {
                render.loadTexture();
            }

            // The size is measured from the full two-line text, not just the first line shown: its
            // width plus 6 and its height minus 15.
            speechBubble.SetDestinationRectWidth((int)speechBubble.measureText(saveText).X + 6);
            speechBubble.SetDestinationRectHeight((int)speechBubble.measureText(saveText).Y - 15);

            speechBubble.AddToLayer(level.guiLayer);

            SpeechBubbleFollowSprite follow = new SpeechBubbleFollowSprite(sprites, target, camera, default(SpeechBubbleConfig));
            speechBubble.AddAnimator(follow);

            SpeechBubblePrinter printer = new SpeechBubblePrinter(sprites, speechBubble);
            speechBubble.AddAnimator(printer);

            SpeechBubbleDestroyer speechDestroyer = new SpeechBubbleDestroyer(sprites, hero);
            // The handler is attached before the destroyer is added, so its finish reaches
            // bubbleDestroyed.
            speechDestroyer.onFinish += bubbleDestroyed;

            //Save the game
            level.SaveGame(SaveGameManager.CurrentSlot);

            SaveGameWithText toText = new SaveGameWithText(sprites, speechDestroyer, speechBubble);
            speechBubble.AddAnimator(toText);

            //Destroy speech bubble (is added last because can be deleted only if other animators are done)
            speechBubble.AddAnimator(speechDestroyer);
        }

        /// <summary>
        /// Releases the cached sprites, camera and layer, forwards the destroyer's event args as
        /// this event's finish, then destroys itself.
        /// </summary>
        public void bubbleDestroyed(object o, EventFinishedArgs e)
        {
            hero = null;
            target = null;
            sprites = null;
            bubbleLayer = null;
            camera = null;

            onFinish(this, e);
            destroy();
        }
    }
}
