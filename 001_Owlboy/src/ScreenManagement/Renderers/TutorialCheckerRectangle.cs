/*
 * Runs a two-stage tutorial trigger from two rectangles defined on its sprite. Entering the first
 * rectangle shows a GUI tutorial. Entering the second hides it, sets the level flag named by the
 * sprite's ID to 1 and deactivates the trigger. The arguments give, in order, the tooltip text,
 * the controller animation, the keyboard or mouse animation and the key name.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.ScreenManagement.Renderers
{
    public class TutorialCheckerRectangle : SpriteAnimator
    {
        string tooltip;
        string buttonAnim;
        string keyAnim;
        string keyName;
        bool isTutorialSet;

        public TutorialCheckerRectangle(Level level, TextureSprite self, Arguments args)
          : base(level, self)
        {
            tooltip = args[0];
            buttonAnim = args[1];
            keyAnim = args[2];
            keyName = args[3];

        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;

            // Under mouse control the keyboard animation and key name are passed; otherwise the
            // controller animation is passed with an empty key name.
            if (!isTutorialSet)
            {
                if (level.hero.CollidesWith(self.definedRectangles[0]))
                {
                    if (Input.mouseControl)
                    {
                        level.guiRender.SetTutorial(tooltip, keyAnim, keyName, true);
                    }
                    else
                    {
                        level.guiRender.SetTutorial(tooltip, buttonAnim, "", true);
                    }

                    isTutorialSet = true;
                }
            }
            else
            {


                if (level.hero.CollidesWith(self.definedRectangles[1]))
                {
                    active = false;

                    level.Flags[self.spriteID] = 1;
                    level.guiRender.HideTutorial();
                    
                }
            }
            base.Update(parent);
        }
    }
}
