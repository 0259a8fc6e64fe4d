/*
 * Plays the hero's item pickup scene. The hero starts the collect animation, and the item sprite
 * plus a hidden white copy are created above the hero with an ItemGainedMovement attached. update
 * does nothing until the collect animation has finished. It then reveals the item with a sound and
 * pickup effect and counts down 240 updates. At the end it hides the tutorial, returns the hero to
 * standing, and destroys both item sprites and itself.
 */
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses {
    public class HeroGainItem : GameEvent {
        private string itemName;
        private TextureSprite sprItem;
        private TextureSprite sprItemTop;
        private int gainedDelay;

        public override event EventFinishedHandler onFinish;

        public HeroGainItem(EventQueue thisQueue, string itemName) : base(thisQueue) {
            this.itemName = itemName;
        }

        public override void createEvent() {
            base.createEvent();
            level.heroMove.animator.setAnimation((int)OwlAction.collectitem, true, 0);
            // The item sprite is 18 by 14 and starts hidden, so it only appears once the animation
            // is done.
            sprItem = TextureSprite.CreateSprite(level, this.itemName, 18, 14, level.spriteLayer, true);

            // The item is offset 4 toward the hero's facing: an unflipped hero at X 200 puts it at
            // 204, a flipped one at 196.
            if (level.hero.flipped == Microsoft.Xna.Framework.Graphics.SpriteEffects.None) {
                sprItem.X = level.hero.X + 4;
            } else {
                sprItem.X = level.hero.X - 4;
            }

            sprItem.Y = level.hero.Y - 74;

            // The white copy uses the item name plus "White" at the same size and position, stays
            // hidden, and is handed to ItemGainedMovement.
            sprItemTop = TextureSprite.CreateSprite(level, itemName + "White", sprItem.DestinationRect.Width, sprItem.DestinationRect.Height, sprItem.Pos, level.spriteLayer);
            sprItemTop.Visible = false;

            ItemGainedMovement mov = new ItemGainedMovement(level, sprItem, level.hero, sprItemTop);
            sprItem.AddAnimator(mov);
            sprItem.Visible = false;

            gainedDelay = 240;

        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {

            if (level.heroMove.animator.CurrentAnimation == (int)OwlAction.collectitem && level.heroMove.animator.AnimationFinished == true) {
                var inputState = Input.State;

                // Testing Visible makes the reveal, sound and effect run only on the first
                // finished-animation update.
                if (sprItem.Visible == false) {
                    sprItem.Visible = true;

                    // The teleporter item gets its own pickup sound.
                    if (itemName == "sprItemTeleporter")
                        AudioManager.PlaySound("HeroGainItemGainTeleporter", "sndItemGained");
                    else
                        AudioManager.PlaySound("HeroGainItemGainItem", "sndPickupItem3");

                    level.effects.CreateItemPickupEffect(sprItem.X, sprItem.Y, null);
                }

                if (gainedDelay > 0) {

                    gainedDelay--;

                    if (gainedDelay <= 0) {

                        level.guiRender.HideTutorial();


                        level.heroMove.animator.setAnimation((int)OwlAction.stand, true, 0);
                        AudioManager.PlaySound("HeroGainItemHideTutorial", "menu_selection");
                        // onFinish is raised before the two item sprites and the event are
                        // destroyed.
                        onFinish(this, new EventFinishedArgs());

                        sprItemTop.destroy();
                        sprItem.destroy();

                        destroy();

                    }

                }

            }

        }
    }
}
