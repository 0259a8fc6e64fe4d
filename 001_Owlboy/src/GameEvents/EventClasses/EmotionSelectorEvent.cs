/*
 * Runs a dialogue choice. A speech bubble prints the speaker's text beside a sprite, then a
 * selector lets the player pick an answer, and the event queue jumps to the label tied to that
 * answer. createEvent builds the bubble and stacks three animators on it in order: one that
 * follows the target through the camera, one that prints the text, and one that handles the
 * choice. In the three-label form the choice comes from an emote sprite drawn by
 * EmotionSelectRenderer and is read back as 1, 2 or 3. In the array form a CustomEmotionSelector
 * gives an index into labels. Either finish handler jumps, drops its scene references, raises
 * onFinish and destroys the event.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;

namespace Owlboy.GameEvents.EventClasses {
    public class EmotionSelectorEvent : GameEvent {

        private string npcName;
        private Sprite target;
        private Sprite hero;
        private CameraMovement camera;
        private SpriteList bubbleLayer;
        private SpriteHandler sprites;
        private string displayText;
        private EmotionSelectRenderer render;
        /// <summary>
        /// Handed unchanged to the SpeechBubblePrinter together with longPauses.
        /// </summary>
        private Dictionary<int, int> pauseValues;
        private Dictionary<int, int> longPauses;
        private string labelHappy;
        private string labelAngry;
        private string labelSad;
        /// <summary>
        /// Set only by the array constructor; while it is null the event runs in three-label mode
        /// with the built-in emote selector, and every later branch in createEvent tests this field
        /// to pick the mode.
        /// </summary>
        private string[] icons;
        /// <summary>
        /// Parallel to icons in the array form: the index selected in CustomEmotionSelector picks
        /// the label to jump to.
        /// </summary>
        private string[] labels;
        private CustomEmotionSelector customChoice;

        public override event EventFinishedHandler onFinish;

        /// <summary>
        /// Three-label form: icons stays null, so createEvent uses the emote renderer and labelSad
        /// decides whether the sad option is offered.
        /// </summary>
        public EmotionSelectorEvent(EventQueue thisQueue, string npcName, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, string labelHappy, string labelAngry, string labelSad) : base(thisQueue) {
            this.npcName = npcName;
            this.displayText = text;
            this.labelAngry = labelAngry;
            this.labelHappy = labelHappy;
            this.labelSad = labelSad;
            this.pauseValues = pauseValues;
            this.longPauses = longPauses;
        }

        /// <summary>
        /// Array form: the three label fields stay null, so only gotoCustomLabels can finish this
        /// event.
        /// </summary>
        public EmotionSelectorEvent(EventQueue thisQueue, string npc, string text, Dictionary<int, int> pauseValues, Dictionary<int, int> longPauses, string[] icons, string[] labels) : base(thisQueue) {
            this.npcName = npc;
            this.displayText = text;
            this.pauseValues = pauseValues;
            this.longPauses = longPauses;
            this.icons = icons;
            this.labels = labels;
        }

        public override void createEvent() {
            base.createEvent();

            this.sprites = thisQueue.GetSpriteHandler();
            this.bubbleLayer = thisQueue.GetBubbleLayer();
            this.hero = thisQueue.GetSprite("hero");
            this.target = thisQueue.GetSprite(npcName);
            this.camera = thisQueue.GetCamera();

            SpeechBubbleSprite bubble = new SpeechBubbleSprite(thisQueue.GetSpriteHandler(), "speechBubble", "SpriteFont1");
            bubble.displayText = displayText;
            bubble.textColor = new Color(69, 41, 43);
            // The hero's own lines get a tinted bubble; any other speaker keeps the default tint.
            if (npcName == "hero") {
                bubble.Tint = new Color(160, 202, 228);
            }

            // The cast assumes a SpeechBubbleSprite carries a SpeechBubbleRenderer, since its
            // properties are set right after.
            SpeechBubbleRenderer bubbleRender = bubble.SpriteRenderer as SpeechBubbleRenderer;
            bubbleRender.SpeechBubbleTileHeight = 13;
            bubbleRender.SpeechBubbleTileWidth = 6;
            bubbleRender.RenderTextSeparately = true;
            bubble.X = 64;
            bubble.Y = 64;

            // If the bubble layer has already loaded its content, the renderer's texture is loaded
            // here at once.
            if (bubbleLayer.contentLoaded == true) {
                bubbleRender.loadTexture();
            }

            // The bubble size comes from the measured text. For text measuring 120 by 40, the
            // destination is 126 wide and 25 high.
            bubble.SetDestinationRectWidth((int)bubble.measureText(displayText).X + 6);
            bubble.SetDestinationRectHeight((int)bubble.measureText(displayText).Y - 15);

            TextureSprite emotes = new TextureSprite(thisQueue.GetSpriteHandler());

            // Add emotion select renderer.
            if (this.icons == null) {
                // Only in three-label mode does the emote sprite get a renderer and go onto the
                // GUI layer.
                render = new EmotionSelectRenderer(thisQueue.GetSpriteHandler(), "Emotes");
                emotes.SpriteRenderer = render;
                this.level.guiLayer.AddSprite(emotes);
            }

            // Same rule as for the bubble: if the GUI layer is already loaded, load the emote
            // texture now.
            if (this.level.guiLayer.contentLoaded) {
                if (this.icons == null)
                    render.loadTexture();
            }

            //Important that bubble it's added before animator.
            bubble.AddToLayer(this.level.guiLayer);

            // The follow, printer and selector animators are added in that order; in three-label
            // mode the selector also receives this bubbleFollow.
            SpeechBubbleFollowSprite bubbleFollow = new SpeechBubbleFollowSprite(this.sprites, this.target, this.camera, default(SpeechBubbleConfig));
            bubble.AddAnimator(bubbleFollow);

            // target is cast to TextureSprite here, so the speaking sprite has to be one.
            SpeechBubblePrinter printer = new SpeechBubblePrinter(this.sprites, bubble, (TextureSprite)this.target, this.pauseValues, this.longPauses);
            bubble.AddAnimator(printer);

            EmotionSelectorMovement bubbleMove = null;

            if (icons != null) {
                this.customChoice = new CustomEmotionSelector(this.level, bubble, icons, labels);
                bubble.AddAnimator(this.customChoice);
            } else {
                bubbleMove = new EmotionSelectorMovement(this.sprites, emotes, this.hero, bubbleFollow);
                bubble.AddAnimator(bubbleMove);
            }

            // Only one of the two selectors is ever created, so exactly one finish handler gets
            // hooked.
            if (this.customChoice != null)
                this.customChoice.onFinish += this.gotoCustomLabels;

            if (bubbleMove != null)
                bubbleMove.onFinish += bubbleDestroyed;

            // If no sad label, don't show it
            if (this.icons == null) {
                // An empty labelSad hides the sad option, leaving happy and angry.
                if (this.labelSad.Length == 0) {
                    render.ShowSad = false;
                } else {
                    render.ShowSad = true;
                }
            }
        }


        /// <summary>
        /// Finish handler for the array form. Selected indexes labels, so with labels {"a","b"} and
        /// Selected 1 the queue jumps to "b"; the selector's args are then passed on through
        /// onFinish.
        /// </summary>
        public void gotoCustomLabels(object o, EventFinishedArgs e) {
            thisQueue.JumpToLine(labels[this.customChoice.Selected]);
            this.sprites = null;
            this.bubbleLayer = null;
            this.hero = null;
            this.target = null;
            this.camera = null;

            this.onFinish(this, e);

            this.destroy();
        }

        /// <summary>
        /// Finish handler for the three-label form. Selected 1, 2 and 3 map to the happy, angry and
        /// sad labels; any other value makes no jump.
        /// </summary>
        public void bubbleDestroyed(object o, EventFinishedArgs e) {

            switch (render.Selected) {
                case 1:
                    thisQueue.JumpToLine(labelHappy);
                    break;
                case 2:
                    thisQueue.JumpToLine(labelAngry);
                    break;
                case 3:
                    thisQueue.JumpToLine(labelSad);
                    break;
            }

            // References are cleared before onFinish and destroy, so the finished event no longer
            // holds the sprites, layer or camera.
            this.sprites = null;
            this.bubbleLayer = null;
            this.hero = null;
            this.target = null;
            this.camera = null;

            this.onFinish(this, e);

            this.destroy();
        }
    }
}
