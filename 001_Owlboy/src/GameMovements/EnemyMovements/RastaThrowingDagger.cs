/*
 * Flies a dagger sprite in a straight line from where it was created to a target position, turned
 * to face that target. It covers the line in ten updates as its factor steps 0.1 toward 1. On the
 * update it arrives, it reports the hit to the given IRastaDaggerHitable and destroys its own
 * sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RastaThrowingDagger : SpriteAnimator
    {
        private TweenFunction daggerTween;
        private float daggerTweenFactor;
        private Vector2 posOrig;
        private Vector2 posTarget;
        private IRastaDaggerHitable hitableMovement;

        public RastaThrowingDagger(Level level, TextureSprite self, Vector2 targetPos,
            IRastaDaggerHitable hitableMovement) : base(level, self)
        {
            self.setOriginMiddle();
            this.posOrig = self.Pos;
            this.posTarget = targetPos;
            self.angle = Geometry.PointDirection(posOrig, posTarget);
            this.hitableMovement = hitableMovement;
        }

        public override void Update(Sprite parent)
        {
            daggerTweenFactor = Utility.StepTowards(this.daggerTweenFactor, .1f, 1f);
            Vector2 position = Tween.ByFunction(posOrig, posTarget, daggerTweenFactor, Tween.LinearTween);
            self.SetPosition(position);
            
            // If tween finished
            if (daggerTweenFactor >= 1.0f)
            {
                this.hitableMovement.HitByDagger(this.self);
                self.destroy();
            }
            
            base.Update(parent);
        }
    }
}
