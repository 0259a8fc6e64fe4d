/*
 * Trigger sprites that switch the hero focus point's camera status while the hero is inside
 * rectangles defined on the sprite. CamChecker applies a status chosen by its first argument on
 * entry and restores Normal once the hero leaves all its rectangles. CamCheckerSpinPlatforms does
 * the same with PlatformSpin and a vertical offset, and stands aside while the status is
 * FocusDownwards. CamCheckerFocusRect uses its first rectangle as an outer area and the rest as
 * spots that make the camera target the trigger itself. All three keep updating off screen.
 */
namespace Owlboy.GameMovements.Movements
{
    public class CamChecker : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        /// <summary>
        /// Edge flag: the chosen status is set when the hero enters and Normal when the hero
        /// leaves, not on every update.
        /// </summary>
        private bool isInside = false;
        private bool isConstant = false;
        /// <summary>
        /// A first argument that matches no case leaves this at the enum's default value.
        /// </summary>
        private FocusPointHero.Status state;


        public CamChecker(Level level, TextureSprite self,  Arguments args) : base(level, self)
        {
            self.UpdateOffscreen = true;

            switch (args[0])
            {
                case "FocusDownwards":
                    state = FocusPointHero.Status.FocusDownwards;
                    break;
                case "JumpCam":
                    state = FocusPointHero.Status.JumpCam;
                    break;
                case "BorderCam":
                    state = FocusPointHero.Status.BorderCam;
                    break;
                case "D3StairsCam":
                    state = FocusPointHero.Status.D3StairsCam;
                    break;
                case "FocusCenter":
                    state = FocusPointHero.Status.FocusCenter;
                    break;
                default:
                    break;
            }

            if (args.Count > 1)
            {
                // Only the exact string "true" turns on constant mode.
                isConstant = (args[1] == "true");
            }
        }

        public override void Update(Sprite parent)
        {
            // if outside of arrange
            if(!isInside)
            {
                //check all rectangles
                foreach (Microsoft.Xna.Framework.Rectangle r in self.definedRectangles)
                {
                    // Every rectangle is tested; overlapping several just sets the same status
                    // again.
                    if( level.hero.CollidesWith(r))
                    {//if hero collides, put focus point in the configured state
                        level.focusPointHero.SetStatus(state);
                        isInside = true;
                    }
                }
            }
            // if inside area
            else
            {
                bool outside = true;
                foreach (Microsoft.Xna.Framework.Rectangle r in self.definedRectangles)
                {
                    if (level.hero.CollidesWith(r))
                    {
                        outside = false;
                    }
                }
                if (outside)
                {
                    level.focusPointHero.SetStatus(FocusPointHero.Status.Normal);
                    isInside = false;
                }
                else
                {
                    // In constant mode the status is re-applied on every update while the hero is
                    // inside, overriding any status set in the meantime.
                    if (isConstant)
                    {
                        level.focusPointHero.SetStatus(state);
                    }

                }
            }
            base.Update(parent);
        }



    }

    /// <summary>
    /// definedRectangles[0] is the outer check area and the entries from index 1 on are focus
    /// spots; index 0 is read on every update, so at least one rectangle is needed.
    /// </summary>
    public class CamCheckerFocusRect : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        private bool isInsideCheckArea = false;
        private bool isInside = false;
        private Microsoft.Xna.Framework.Rectangle currentRect;
        public CamCheckerFocusRect(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (!isInsideCheckArea)
            {
                if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    isInsideCheckArea = true;
                }

            }
            else
            {
                if (!level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    isInsideCheckArea = false;
                    // The camera and its weight are restored only if this trigger is still the
                    // camera target, and the status only if it is still FocusRect.
                    if (level.cam.getTarget() == self)
                    {
                        level.FocusHero();
                        if (level.focusPointHero.GetStatus() == FocusPointHero.Status.FocusRect)
                        {
                            level.cam.setWeightX(1f);
                            level.focusPointHero.SetStatus(FocusPointHero.Status.Normal);
                        }
                    }
                }
            }



            if (isInsideCheckArea)
            {
                if (!isInside)
                {
                    // A focus spot is taken only while the hero is standing on ground. When
                    // several spots overlap the hero, the last one in the list wins, because the
                    // loop does not stop.
                    if (level.heroMove.gravity.BottomCollision)
                    {
                        for (int i = 1; i < self.definedRectangles.Count; i++)
                        {
                            Microsoft.Xna.Framework.Rectangle r = self.definedRectangles[i];
                            if (level.hero.Intersects(r))
                            {
                                level.cam.setWeightX(1.5f);
                                level.focusPointHero.SetStatus(FocusPointHero.Status.FocusRect);
                                currentRect = r;
                                isInside = true;
                                // The trigger sprite moves to the spot's center and becomes the
                                // camera target, with a horizontal weight of 1.5.
                                self.SetPosition(currentRect.Center);
                                level.cam.setTarget(self);
                            }
                        }
                    }
                }
                else
                {
                    bool leaf = true;
                    for (int i = 1; i < self.definedRectangles.Count; i++)
                    {
                        Microsoft.Xna.Framework.Rectangle r = self.definedRectangles[i];
                        if (level.hero.Intersects(r))
                        {
                            leaf = false;
                        }
                    }
                    // Leaving a spot only re-arms detection; the camera stays on this trigger
                    // until the hero leaves the outer area or lands in another spot.
                    if (leaf)
                    {
                        isInside = false;
                    }
                }
            }
            base.Update(parent);
        }
    }

    /// <summary>
    /// Works like CamChecker, but is fixed to PlatformSpin and passes offsetY to the focus point;
    /// offsetY is 0 unless it is given as the first argument.
    /// </summary>
    public class CamCheckerSpinPlatforms : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        private bool isInside = false;
        private int offsetY = 0;
        public CamCheckerSpinPlatforms(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
        }

        public CamCheckerSpinPlatforms(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            offsetY = GamedevUtility.Parse.AsInt(args[0]);

        }

        public override void Update(Sprite parent)
        {
            // While the status is FocusDownwards this trigger resets and does nothing, so
            // afterwards it re-enters and applies PlatformSpin again.
            if (level.focusPointHero.GetStatus() == FocusPointHero.Status.FocusDownwards)
            {
                isInside = false;
                return;
            }

            // if outside of arrange
            if (!isInside)
            {
                //check all rectangles
                foreach (Microsoft.Xna.Framework.Rectangle r in self.definedRectangles)
                {
                    if (level.hero.CollidesWith(r))
                    {//if hero collides, focus point in state platform spin
                        level.focusPointHero.SetStatus(FocusPointHero.Status.PlatformSpin);
                        level.focusPointHero.SetPlatformSpinOffset(offsetY);
                        isInside = true;
                    }
                }
            }
            // if inside area
            else
            {
                bool outside = true;
                foreach (Microsoft.Xna.Framework.Rectangle r in self.definedRectangles)
                {
                    if (level.hero.CollidesWith(r))
                    {
                        outside = false;
                    }
                }
                if (outside)
                {
                    level.focusPointHero.SetStatus(FocusPointHero.Status.Normal);
                    isInside = false;
                }
            }
        }

    }
}
