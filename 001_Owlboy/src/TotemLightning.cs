/*
 * An animated lightning bolt identified by an id from argument 0. It registers as an interactor
 * and stays invisible until Show plays its animation once, after which Update hides it again.
 */
using GamedevUtility;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using Movements;
        using Owlboy.ScreenManagement.Animators;
        public class TotemLightning : SpriteAnimator
        {
            public readonly int id;
            readonly TextureSpriteAnimator anim;
            public TotemLightning(Level level, TextureSprite self, Arguments args) : base(level, self)
            {
                id = Parse.AsInt(args[0]);
                // The frame count is the texture width divided by the sprite width, so a 256-wide
                // texture with a 64-wide sprite gives 4 frames and a speed of 0.04.
                int count = self.TexRenderer._texture[0].Width;
                int width = self.Width;
                int loops = count / width;
                // A single-frame texture uses the larger value of 0.07.
                float speed = loops == 1? 0.07f : 0.04f;

                // Creates one animation slot and then defines its frames in row 0.
                anim = self.CreateAnimations(level, 1, true, null);
                self.DefineAnimation(loops, 0, 0, speed);

                self.Alpha = 0f;
                level.AddToInteractors(this);
            }
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                    return;

                // The check only runs while the animator is active, so an inactive bolt keeps
                // whatever alpha it has.
                if (anim.AnimationFinished)
                    self.Alpha = 0f;
            }
            public void Show()
            {
                self.Alpha = 1f;
                anim.PlayAnimation(0, true);
            }
        }
    }
}
