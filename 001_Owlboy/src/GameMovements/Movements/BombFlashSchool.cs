/*
 * Holds an overlay at full alpha that Flash can only dim, after which Update climbs it back toward
 * 1 by 0.01 per update (Flash(0.5) from full takes 50 updates); it registers as an interactor so
 * AdventSchoolManager can collect it.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class BombFlashSchool : SpriteAnimator
    {
        public BombFlashSchool(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = 0;
            level.AddToInteractors(this);
        }

        public void Flash(float alph)
        {
            // Flash only ever lowers alpha, so a weaker call never cuts short a stronger one.
            if (self.Alpha > alph)
            {
                self.Alpha = alph;
            }
        }

        public override void Update(Sprite parent)
        {
            self.Alpha = GamedevUtility.Utility.StepTowards(self.Alpha, 0.01f, 1.0f);
            base.Update(parent);
        }
    }
}
