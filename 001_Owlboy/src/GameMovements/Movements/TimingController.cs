/*
 * Activates a named object the first time the hero's collision box enters this sprite's first
 * defined rectangle. The first argument is the spriteID of the object to drive, and the optional
 * second argument is passed to Activate and Deactivate. The target is found in
 * LoadAdditionalContent, which must run before Update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class TimingController : SpriteAnimator
    {
        string activateId;
        Option<string> argument;
        IActivatable target;
        Rectangle insideRect;
        /// <summary>
        /// Makes Activate fire once, on the first overlapping frame, rather than every frame the
        /// hero stays inside.
        /// </summary>
        bool activated;
        public TimingController(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            this.activateId = args[0];
            insideRect = self.definedRectangles[0];

            this.argument = args.GetMaybe(1);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach (SpriteAnimator sa in level.interactiveObjectList)
            {
                Option<IActivatable> activatable = Option.TryCast<IActivatable>(sa);
                // The object must both implement IActivatable and carry the matching spriteID. If
                // several match, the last one in the list is used.
                if (activatable.HasValue && sa.self.spriteID == activateId)
                {
                    target = activatable.Value;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            Rectangle heroRect = level.hero.collisionRect;
            if (heroRect.Intersects(insideRect))
            {
                if (!activated)
                {
                    target.Activate(argument);
                    activated = true;
                }
            }
            else if (activated)
            {
                target.Deactivate(argument);
            }
        }
    }
}
