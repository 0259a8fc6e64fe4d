/*
 * Runs a lava pillar door that blocks definedRectangles[0] while closed and opens once enough
 * "open factor" has built up. args[0] of "true" or "open" leaves it open, with its animator
 * stopped and no collision. Any other value closes it during construction. AddOpenFactor opens the
 * pillar when the total reaches 1, and RemoveOpenFactor closes it when the total drops to 0.
 * Update shakes a nearby camera when animation 2 finishes and stops the animator when the opening
 * animation 4 ends.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DoorLavaPillar : SpriteAnimator
    {
        private float openFactor;
        private bool isOpen;
        public DoorLavaPillar(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            movementType = "DoorLavaPillar";
            self.CreateAnimations(level, 5, true);
            self.DefineAnimation(5, 3, 0, 0.05f, 1, "");
            self.DefineAnimation(7, 3, 0, 0.05f, 2, "");
            self.DefineAnimation(5, 0, 0, 0.05f, 3, "");
            self.DefineAnimation(5, -1, 0, 0.05f, -1, "");
            self.DefineAnimation(7, 0, 0, 0.05f, -1, "");

            if (args[0] == "true" || args[0] == "open")
            {
                self.Animator.active = false;
            }
            else
            {
                // Close plays its smash sound when in view, so a pillar that starts closed on
                // screen plays it during construction.
                Close();
            }

            self.UpdateOffscreen = true;
        }
        public void Close()
        {
            if (self.IsInsideView(level))
            {
                AudioManager.PlaySound("DoorLavaPillarClose", "sndLavaPillarSmash");
            }
            self.Animator.setAnimation(0);
            self.Animator.active = true;
            var startRect = self.RealDestRect;
            // A rectangle narrower than tall counts as vertical and pushes characters right;
            // otherwise they are pushed up.
            Shift s = startRect.Width < startRect.Height ? Shift.Right : Shift.Up;
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], s);
        }
        public void Open()
        {
            // The animator stays active here; Update turns it off once animation 4 has finished.
            self.Animator.setAnimation(4);
            level.col.RemoveCollisionArea(self.definedRectangles[0]);            
        }

        public void AddOpenFactor(float value)
        {
            // Gains are ignored at 1 or above. From 0.7, adding 0.5 gives 1.2 and opens the
            // pillar. After a close the factor may sit below 0, such as -0.2, and must climb from
            // there.
            if (openFactor < 1)
            {
                openFactor += value;
                if (openFactor >= 1 && !isOpen)
                {
                    isOpen = true;
                    Open();
                }
            }
        }
        public void RemoveOpenFactor(float value)
        {
            // Losses are only applied while the pillar is open. For example, at 1.0 a
            // removal of 0.4 leaves 0.6, which keeps it open. It closes once removals bring it to 0.
            if (isOpen)
            {
                openFactor -= value;
                if (openFactor <= 0)
                {
                    isOpen = false;
                    Close();
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (self.Animator.animationJustFinished)
            {
                switch (self.Animator.CurrentAnimation)
                {
                    case 2:
                        // The shake happens only when the pillar is close to the camera's view.
                        if (level.cam.IsCloseWithinView(parent.X, parent.Y))
                        {
                            level.cam.SetShakeAmount(3, 0.2f);
                        }
                        break;
                    case 4:
                        self.Animator.active = false;
                        break;
                }
            }

        }
    }
}
