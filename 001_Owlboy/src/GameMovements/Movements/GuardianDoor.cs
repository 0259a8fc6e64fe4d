using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Animates a door sprite: its obstacle collision is active while the animation is past its first frame
    /// and cleared on the first frame. Once the animation reaches frame 6 the camera shakes and the
    /// closing sound plays, one time only.
    /// </summary>
    public class GuardianDoor : SpriteAnimator
    {
        TextureSpriteAnimator anims;
        Rectangle originalRect;
        bool closed;
        public GuardianDoor(SpriteHandler sprites, TextureSprite self) : base(sprites, self)
        {
            // Frames 0 to 10 play without looping.
            anims = new TextureSpriteAnimator(sprites, 1);

            anims.setAnimationDetails(0, 10, 0, 0, 0.12f, -1, "");
            self.AddAnimator(anims);
            // The first obstacle rectangle must exist. It is saved so collision can be restored
            // after it is emptied on frame 0.
            originalRect = self.ObstacleCollisionList[0];
            self.SendToFront = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            if (anims.CurrentFrame > 0)
            {
                parent.ObstacleCollisionList[0] = originalRect;
                // Frame 6 is taken as the point where the door has shut; closed makes the shake
                // and sound happen one time only.
                if (anims.CurrentFrame >= 6)
                {
                    if (!closed)
                    {
                        level.cam.SetShakeAmount(8f, 0.5f);
                        AudioManager.PlaySound("GuardianDoorClose", "sndBoulderLand");
                        closed = true;
                    }
                }
            }
            else
            {
                // On frame 0 the door is open and blocks nothing.
                parent.ObstacleCollisionList[0] = Rectangle.Empty;
            }
        }

    }
}
