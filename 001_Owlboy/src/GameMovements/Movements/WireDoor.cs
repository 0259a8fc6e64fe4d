/*
 * A shockable door that switches between open and closed each time it is shocked. Animation 0 is
 * the 4-frame open strip and animation 1 the 9-frame close strip, and the obstacle collision is on
 * only while closed. The constructor registers the door in level.wireComponentList, where
 * WireRoomManager finds it. After each switch, activationDelay makes the door ignore shocks for
 * 100 frames.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WireDoor : SpriteAnimator, IShockable
    {
        private readonly TextureSpriteAnimator anims;
        private int activationDelay;

        public WireDoor(Level level, TextureSprite self, bool open)
            : base(level, self)
        {
            self.SetNewTexture(157, 33, "Levels\\Dungeon3\\spr_WireDoorOpen_157x33_strip4", "Levels\\Dungeon3\\sprWireDoorClose_157x33_strip9");

            anims = new TextureSpriteAnimator(level, self, 2);
            anims.setAnimationDetails(0, 4, 0, 0, 0.12f, -1, "");
            anims.setAnimationDetails(1, 9, 0, 0, 0.12f, -1, "");
            anims.active = true;
            self.AddAnimator(anims);

            // A 160x20 bar is rotated by the sprite's angle around its origin and moved into world
            // space. It is then turned back into an offset from the sprite's position, giving a
            // collision that follows the placed rotation.
            Rectangle origCollision = new Rectangle(0, 0, 160, 20);
            origCollision = Geometry.RotateRectangle(origCollision, self.origin, self.angle);
            origCollision.Offset(self.X - (int)self.origin.X, self.Y - (int)self.origin.Y);
            Rectangle newCollision = new Rectangle(origCollision.X - self.X, origCollision.Y - self.Y, origCollision.Width, origCollision.Height);
            self.SetCollisionDefinition(newCollision);

            // The obstacle keeps the 160x20 box from before the inflate, because Rectangle is a
            // value type. The collision definition grows by 10 on each side, for example 160x20 to
            // 180x40.
            self.collisionDefinition.Inflate(10, 10);
            self.ObstacleCollisionList = new[] { newCollision };
            self.UpdateOffscreen = true;

            // The starting state is set without playing an animation, and it also sets collision
            // to match.
            if (open)
            {
                SetOpenInstant();
            }
            else
            {
                SetClosedInstant();
            }

            level.wireComponentList.Add(this);
        }

        public bool UnaffectedBySparks { get; set; }

        /// <summary>
        /// Reads the current animation, so it turns true as soon as Open starts, before the
        /// animation finishes.
        /// </summary>
        public bool IsOpen => anims.CurrentAnimation == 0;

        public Sprite Self => self;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            // Counts down the 100-frame lockout set by GiveShock; it stops while the animator is
            // inactive.
            if (activationDelay > 0)
                activationDelay--;
        }

        public void Close()
        {
            anims.PlayAnimation(1);
            ActivateCollision();
        }

        public void Open()
        {
            anims.PlayAnimation(0);
            DeactivateCollision();
        }

        public void SetClosedInstant()
        {
            anims.setAnimation(1);
            // Freezing on the last frame shows the end state at once instead of playing the strip.
            anims.FreezeFrame = anims.CurrentMaxFrame - 1;
            ActivateCollision();
        }

        public void SetOpenInstant()
        {
            anims.setAnimation(0);
            anims.FreezeFrame = anims.CurrentMaxFrame - 1;
            DeactivateCollision();
        }

        private void ActivateCollision()
        {
            self.ObstacleEnabled = true;
        }

        private void DeactivateCollision()
        {
            self.ObstacleEnabled = false;
        }

        public void GiveShock()
        {
            // A shock when activationDelay is 0 flips the door and sets the delay to 100. Shocks
            // during those 100 frames, or any shock when UnaffectedBySparks is set, do nothing.
            if (activationDelay == 0 && !UnaffectedBySparks)
            {
                if (IsOpen)
                {
                    Close();
                }
                else
                {
                    Open();
                }

                activationDelay = 100;
            }
        }
    }
}
