/*
 * Builds three stacked totem heads above the sprite it is given. While active, it hurts the hero
 * once per head when the hero touches that head during hero animation 25. Each hit takes the
 * current health divided by the number of heads not yet triggered. A hit is reduced by one
 * whenever it would equal or exceed the current health. It also registers a level event at
 * construction, and Update starts that event.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class OwlboyTotem : SpriteAnimator
    {
        const string EventName = "doNothing";
        TextureSprite head1;
        TextureSprite head2;
        TextureSprite head3;
        List<TextureSprite> heads;
        int headsSpun;

        public OwlboyTotem(Level level, TextureSprite self) : base(level)
        {
            LevelCreator.AddEvent(level, EventName);
            // The top head's left edge is 32 pixels left of the sprite's X, and its top sits
            // self.Height minus 28 above the sprite's Y. Each further head is 48 pixels lower, one
            // head height.
            this.head1 = TextureSprite.CreateSprite(level, "Levels\\OwlboyLibrary\\sprPlaceholderTotemHead_64x48", 64, 48, self.X - 32, self.Y - self.Height + 28);
            this.head1.CreateAnimations(level, 2);
            // Two one-frame animations are defined; animation 1 marks a head that has already been
            // triggered.
            this.head1.DefineAnimation(1, -1, 0, 0, -1, "");
            this.head1.DefineAnimation(1, -1, 0, 0, -1, "");
            this.head1.Animator.PlayAnimation(0);

            this.head2 = TextureSprite.CreateSprite(level, "Levels\\OwlboyLibrary\\sprPlaceholderTotemHead_64x48", 64, 48, self.X - 32, this.head1.Y + 48);
            this.head2.CreateAnimations(level, 2);
            this.head2.DefineAnimation(1, -1, 0, 0, -1, "");
            this.head2.DefineAnimation(1, -1, 0, 0, -1, "");
            this.head2.Animator.PlayAnimation(0);

            this.head3 = TextureSprite.CreateSprite(level, "Levels\\OwlboyLibrary\\sprPlaceholderTotemHead_64x48", 64, 48, self.X - 32, this.head2.Y + 48);
            this.head3.CreateAnimations(level, 2);
            this.head3.DefineAnimation(1, -1, 0, 0, -1, "");
            this.head3.DefineAnimation(1, -1, 0, 0, -1, "");
            this.head3.Animator.PlayAnimation(0);

            this.heads = new List<TextureSprite>();

            this.heads.Add(this.head1);
            this.heads.Add(this.head2);
            this.heads.Add(this.head3);

            foreach (var head in this.heads)
            {
                // Collision covers each head's whole 64 by 48 area.
                head.SetCollisionDefinition(0, 0, head.Width, head.Height);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!this.active)
                return;

            foreach (var head in this.heads)
            {
                var collisionRect = head.collisionRect;
                // Requiring the head not to be in animation 1 lets each head trigger once. Nothing
                // here returns a head to animation 0, so headsSpun runs from 0 to 2 when a hit is
                // computed, and the divisor runs from 3 down to 1.
                if (collisionRect.Intersects(this.level.hero.collisionRect) && level.heroMove.Animator.CurrentAnimation == 25 && head.Animator.CurrentAnimation != 1)
                {
                    head.Animator.PlayAnimation(1);
                    // Example: with 12 health, the first hit deals 12/3 = 4, leaving 8; the second
                    // deals 8/2 = 4, leaving 4; the third is 4/1 = 4, cut to 3, leaving 1.
                    var damage = this.level.CurrentPlayerInfo.currentHealth / (3 - this.headsSpun);
                    if (damage >= this.level.CurrentPlayerInfo.currentHealth)
                        damage--;
                    level.heroMove.HurtPlayer(damage, true, true, true, 30, null, 30, 0, 0, 0, false, "sndHit");
                    this.headsSpun++;
                }
            }
            var isNotCarryingSomething = true;
            foreach (var head in this.heads)
            {
                isNotCarryingSomething |= (head.Animator.CurrentAnimation == 1);
            }
            if (isNotCarryingSomething)
            {
                this.StartEvent(EventName);
            }
        }
    }
}
