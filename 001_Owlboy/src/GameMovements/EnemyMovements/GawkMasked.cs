/*
 * Gawk variant wearing a mask. The constructor swaps two texture slots for mask art, redefines
 * animation 2, and marks the gawk masked with a reflect shader. It then adds the peeks and fellow
 * gawks named in the arguments.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkMasked : EnemyGawkMovement
    {
        public GawkMasked(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            self.ReplaceTexture(2, "Enemies\\Gawk\\Mask\\spread_strip4");
            self.ReplaceTexture(3, "Enemies\\Gawk\\Mask\\fall_strip6");
            self.Animator.setAnimationDetails(2, 4, 0, -1, 0.12f, -1, "");
            isMasked = true;
            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, 0.1f);
            var peeks = args.GetMaybe<int>("peeks").OrElse(0);
            for (int i = 0; i < peeks; i++)
                AddPeek();

            var fellows = args.GetMaybe<string>("fellowGawks").OrElse("");
            // Splitting an empty string still gives one empty entry, so SetFellowGawks runs even
            // when the argument is missing.
            var fgs = fellows.Split('+');
            if (fgs.Length > 0)
                SetFellowGawks(fgs);
        }
    }
}
