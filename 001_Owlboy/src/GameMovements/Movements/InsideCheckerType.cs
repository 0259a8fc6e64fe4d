/*
 * Starts an event once an enemy carrying a given animator type is inside this sprite's first
 * defined rectangle, and adds that enemy to the level's CutsceneEnabledEnemies. The rectangle is
 * copied at construction, so later moves of the sprite do not shift it.
 */
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class InsideCheckerType : SpriteAnimator
    {
        private Rectangle _checkRectangle;
        private string movementType;
        private string eventName;

        public InsideCheckerType(Level level, TextureSprite self, string[] args) 
            : base(level, self) {
            this.movementType = "InsideCheckerType";
            this._checkRectangle = self.definedRectangles[0];
            // args[0] is the animator type name matched through GetAnimatorByType, and args[1] is
            // the event name.
            this.movementType = args[0];
            this.eventName = args[1];
            this._spriteHandler.AddCustomEvent(eventName);
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            if (active) {
                // The loop does not stop after a match, so every matching enemy inside the
                // rectangle during that Update is added, and the event is queued once for each.
                foreach (Sprite sprite in level.enemyList.Values) {
                    if (sprite.collisionRect.Intersects(_checkRectangle)) {
                        var animator = sprite.GetAnimatorByType(this.movementType);
                        if (animator != null) {
                            level.CutsceneEnabledEnemies.Add(sprite);
                            level.availableEvents[eventName].AddNextEvent(null, null);
                            this.active = false;
                        }
                    }
                }
            }
        }
    }
}
