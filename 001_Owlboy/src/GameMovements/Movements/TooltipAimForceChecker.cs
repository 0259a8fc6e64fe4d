/*
 * Turns forced tutorial prompts on while the hero touches an entry rectangle and off at an exit
 * rectangle, and also shows the aim tooltip and sets the Mechanic's aim tutorial flag. Each frame
 * Update checks definedRectangles[0] (entry) and then definedRectangles[1] (exit). The isShowing
 * flag carries state across frames, so the tooltip is posted every frame until the exit and the
 * Mechanic is flagged once per entry.
 */
using GamedevUtility;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class TooltipAimForceChecker : SpriteAnimator
    {
        /// <summary>
        /// When true, touching the exit rectangle turns this animator off, so the prompts can be
        /// forced only once.
        /// </summary>
        private bool deactivateOnExit;
        private bool isShowing;

        public TooltipAimForceChecker(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            deactivateOnExit = Parse.AsBool(args[0]);
        }

        public TooltipAimForceChecker(Level level, TextureSprite self)
            : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;

            // Uses the previous frame's isShowing, so the tooltip first appears on the frame after
            // entry and is not posted when the mouse is the input.
            if (isShowing && !Input.mouseControl)
            {
                level.guiUpdater.SetTooltipRightTop("aim", "Rthumbstick", "", true, true, true);
            }

            if (level.hero.CollidesWith(self.definedRectangles[0]))
            {
                GameInfo.ForceTutorialPrompts = true;
                self.UpdateOffscreen = true;

                if (!isShowing)
                {
                    isShowing = true;
                    // The null check covers an NPC under this key that is not a TextureSprite; the
                    // flag is only set if it carries a MechanicMovement.
                    TextureSprite mechSprite = level.npcList["Mechanic"] as TextureSprite;
                    if (mechSprite != null)
                    {
                        Option<MechanicMovement> mechMov = mechSprite.TryGetAnimator<MechanicMovement>();
                        if (mechMov.HasValue)
                        {
                            mechMov.Value.IsAimTutorialActive = true;
                        }
                    }
                }
            }

            // The exit check runs after the entry check, so if the hero overlaps both rectangles
            // in one frame the prompts end up off.
            if (level.hero.CollidesWith(self.definedRectangles[1]))
            {
                GameInfo.ForceTutorialPrompts = false;
                self.UpdateOffscreen = false;
                isShowing = false;

                if (deactivateOnExit)
                {
                    active = false;
                }
            }

            base.Update(parent);
        }
    }
}
