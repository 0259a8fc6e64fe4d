/*
 * Drives the hero while it carries the guardian in the chase scene, on top of HeroCarryMove. The
 * constructor moves the hero into the guardian's layer, stacks the z-orders and registers the
 * carry animations. Each Update keeps the hero's carried sprite, angle and facing tied to the
 * guardian until Pull switches to a hurt flight, and applies damage flashing in both states.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HeroCarryingGuardian : HeroCarryMove
    {
        private readonly GuardianInChaseScene guardian;

        private readonly PlatformMovement heroMove;
        private readonly TextureSpriteAnimator anims;

        private bool beingPulled;

        public HeroCarryingGuardian(Level level, TextureSprite self, PlatformMovement heroMove,
            GuardianInChaseScene guardian) : base(level, heroMove)
        {
            this.heroMove = heroMove;
            this.guardian = guardian;

            this.anims = heroMove.animator;

            level.hero.zOrder = 1000000;

            // Hero, guardian and arm overlay share the guardian's layer, with z-orders stacked as
            // hero, then guardian at hero + 1, then arm overlay at guardian + 3.
            this.guardian.self.zOrder = level.hero.zOrder + 1;
            level.hero.Layer = this.guardian.self.Layer;
            level.hero.Layer.sortList = true;

            heroMove.sprArmOverlay.Layer = level.hero.Layer;
            heroMove.sprArmOverlay.zOrder = this.guardian.self.zOrder + 3;

            heroMove.animator.setAnimationDetails((int)HeroAnim.Action.FlyCarry, 11, -1, 0, 0.08f, "flyCarry", null);
            // Both start animations name FlyCarry as the animation that follows them.
            heroMove.animator.setAnimationDetails((int)HeroAnim.Action.StartFlyCarryingUp, 8, 0, 0, 0.08f, (int) HeroAnim.Action.FlyCarry, "startFlyUpCarry", 0, null);
            heroMove.animator.setAnimationDetails((int)HeroAnim.Action.StartFlyCarryDescend, 6, 0, 0, 0.08f, (int) HeroAnim.Action.FlyCarry, "startDescendCarry", 0, null);
        }

        public void Pull()
        {
            this.beingPulled = true;

            // Once pulled, Update stops tying the hero to the guardian and replays hurtFly each
            // time it finishes.
            this.anims.PlayAnimation("hurtFly", false);
            this.self.angle = 0f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!active)
            {
                return;
            }

            if(!beingPulled)
            {
                if(this.anims.AnimationFinished)
                {
                    this.anims.FreezeFrame = 0;
                }

                heroMove.animator.Update(heroMove.self);
                heroMove.CarryingSprite = guardian.self;
                heroMove.self.angle = guardian.self.angle;
                heroMove.self.IsFlipped = true;

                // hurtCarry gives way to flyCarry once it has looped more than twice.
                if(anims.AnimationPlaying == "hurtCarry" && this.anims.CurrentLoop > 2)
                {
                    anims.PlayAnimation("flyCarry", false);
                }

                heroMove.hurtDelay--;
                this.level.hero.angle = self.angle;
            }
            else if(this.anims.AnimationFinished)
            {
                this.anims.PlayAnimation("hurtFly", true);
            }

            if(this.level.heroMove.flashingDelay > 0)
            {
                // While flashingDelay is above 0, the hero is hidden unless the value is a
                // multiple of 3: 6 shows, 5 and 4 hide, 3 shows. Alpha returns to 1 once the delay
                // reaches 0.
                if(this.level.heroMove.flashingDelay % 3 != 0)
                {
                    this.level.hero.Alpha = 0f;
                }
                else
                {
                    this.level.hero.Alpha = 1f;
                }
            }
            else
            {
                this.level.hero.Alpha = 1f;
            }
        }
    }
}
