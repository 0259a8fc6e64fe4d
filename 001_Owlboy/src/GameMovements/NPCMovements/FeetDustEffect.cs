/*
 * A one-shot dust puff that plays a five-frame animation once and destroys itself when it ends.
 * Reset rewinds it so the same sprite can be reused, and SetAngle rotates and mirrors it before it
 * plays.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects;

namespace Owlboy.GameMovements.NPCMovements;

public class FeetDustEffect : SpriteAnimator, IResettable
{
    #region Constructors

    public FeetDustEffect(Level level, TextureSprite self) : base(level, self)
    {
        self.CreateAnimations(level, 1);
        self.DefineAnimation(5, 0, 0, 0.06f);
        self.setOriginMiddle();
    }

    #endregion

    public void SetAngle(float angle, bool flip)
    {
        self.angle = angle;
        self.IsFlipped = flip;
    }

    public override void Update(Sprite parent)
    {
        // Offscreen updating is also turned off, so the finished puff stops updating offscreen
        // until Reset enables it again.
        if (self.Animator.IsFinished)
        {
            self.destroy();
            self.UpdateOffscreen = false;
        }
    }

    public void Reset()
    {
        self.Animator.setAnimation(0, true, 0);
        self.flipped = SpriteEffects.None;
        self.IsFlipped = false;
        self.UpdateOffscreen = true;
    }
}
