/*
 * Makes the sprite a talkable area registered as an NPC, with its first argument stored as
 * eventOnCheck.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class CheckableArea : SpriteAnimator
    {
        public CheckableArea(Level level, TextureSprite self, Arguments args) : base(level, self) {

            self.canTalk = true;


            level.AddToNpcList(self);

            self.AlterableStrings["eventOnCheck"] = args[0];

            // Needs a first defined rectangle, which is shifted by the negated position so the
            // collision box is relative to the sprite.
            self.SetCollisionDefinition(self.definedRectangles[0].WithOffset(-self.Pos));
        }

    }
}
