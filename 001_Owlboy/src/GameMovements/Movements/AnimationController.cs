/*
 * Base class for cutscene actors. It offers animation hooks as empty virtual methods for
 * subclasses to override: flying, jumping, walking, descending, the three shooting directions,
 * teleporting and moving parts. It also holds public Gravity and Animator references. The
 * constructors chain so every overload ends in the CutsceneActorMovement base call, and the
 * overloads without a sprite pass null as the sprite.
 */
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AnimationController : CutsceneActorMovement, IAnimationController
    {
        public int timesThrownIntoSpikes;
        public Gravity Gravity;
        public TextureSpriteAnimator Animator;
        public AnimationController(Level level, TextureSprite self) : this(level.sprites, self)
        {
        }

        public AnimationController(SpriteHandler spriteHandler) : base(spriteHandler, null)
        {
        }

        public AnimationController(SpriteHandler spriteHandler, TextureSprite self) : base(spriteHandler, self)
        {

        }

        public AnimationController(SpriteHandler spriteHandler, TextureSprite self, Gravity gravity, TextureSpriteAnimator animator) : this(spriteHandler, self)
        {
            Gravity = gravity;
            Animator = animator;
        }

        public AnimationController(SpriteHandler spriteHandler, Gravity gravity, TextureSpriteAnimator animator) : this(spriteHandler)
        {
            Gravity = gravity;
            Animator = animator;
        }

        /// <summary>
        /// The default hooks do nothing, so they can be called on any controller and only
        /// subclasses that override them react.
        /// </summary>
        public virtual void PlayFlyingAnimation() { }

        public virtual void PlayJumpingAnimation() { }

        public virtual void RestoreAnimation() { }

        public virtual void PlayWalkingAnimation() { }

        public virtual void PlayDescendAnimation() { }

        public virtual void SetShootUpAnimation() { }

        public virtual void SetShootStraightAnimation() { }

        public virtual void SetShootDownAnimation() { }

        public virtual void TeleportOutOfDanger() { }

        public virtual void TeleportationEvent(){}

        public virtual void MoveParts(int x, int y) { }
    }
}
