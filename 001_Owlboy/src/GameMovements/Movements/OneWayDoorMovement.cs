/*
 * Opens a door sprite once, when the hero enters a fixed zone above it. During animation 0 the
 * door waits for contact. Animation 1 plays the opening and removes the door's first obstacle
 * rectangle. Once the opening finishes, the door stays open and later updates only run the base
 * logic.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class OneWayDoorMovement : SpriteAnimator
    {
        public TextureSpriteAnimator anims;
        bool open;
        Sprite hero;
        Rectangle checkRectangle;

        public OneWayDoorMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, Sprite hero, Sprite parent)
            : base(spriteHandler)
        {
            this.active = true;
            this.hero = hero;
            this.anims = anims;
            parent.SendToFront = true;
            // The zone is 120 by 64 pixels, centred on the door's X and spanning from 160 to 96
            // pixels above its Y. It is computed once here from the door's position at
            // construction.
            this.checkRectangle = new Rectangle(parent.X - 60, parent.Y - 32 - 128, 120, 64);
        }

        public override void Update(Sprite parent)
        {
            var t = parent as TextureSprite;

            base.Update(parent);

            if (t != null && this.active && !this.open)
            {
                if (this.anims.CurrentAnimation == 0)
                {
                    if (this.hero.collisionRect.Intersects(this.checkRectangle))
                    {
                        this.anims.setAnimation(1, false, 0);
                        // Clearing the obstacle as soon as the opening starts lets the hero pass
                        // without waiting for the animation.
                        parent.ObstacleCollisionList[0] = Rectangle.Empty;
                    }
                }
                else if (this.anims.CurrentAnimation == 1)
                {
                    if (this.anims.AnimationFinished)
                    {
                        this.open = true;
                        // Once the opening finishes, this sets the speed of animation 2; open then
                        // stops all further checks.
                        this.anims.setAnimationSpeed(2, 0.5f);
                    }
                }
            }
        }
    }
}
