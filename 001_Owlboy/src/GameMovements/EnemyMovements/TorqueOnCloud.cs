/*
 * Drives the rock thrower riding the cloud. When the cloud is not mid-hop it creates a rock, holds
 * it at an offset set by the windup animation frame, and after 40 frames throws it at the hero at
 * speed 12. A single timer orders the cycle: 40 frames of holding, a 60-frame cooldown after the
 * throw, then 50 frames after the attack animation ends. The sprite only updates when the cloud
 * calls Tick. Thrown tells the cloud when its pause may count down.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TorqueOnCloud : BaseEnemyMovement
    {
        private readonly TextureSpriteAnimator anims;
        private PickUpItem currentItem;
        private int timer;
        public TorqueOnCloud(Level level, TextureSprite self) : base(level, self)
        {
            anims = self.GetAnimator<TextureSpriteAnimator>();
            // Starts true so the cloud's first pause counts down before any rock is held.
            Thrown = true;
        }

        public TorqueCloud ParentCloud { get; set; }
        public bool Thrown { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            // Pickup and holding wait while the cloud is mid-hop. The attack-animation check and
            // the countdown below still run.
            if (!ParentCloud.Moving)
            {
                // Creating the rock sets Thrown to false, which freezes the cloud's pause until
                // the throw.
                if (currentItem == null && timer == 0)
                {
                    currentItem = GetObject();
                    timer = 40;
                    Thrown = false;
                }
                if (currentItem != null)
                {
                    if (timer <= 0)
                    {
                        SetPosThrowObject(self);
                        // The rock is placed once more just before the throw, so it leaves from
                        // the current windup offset.
                        ThrowObject();
                        Thrown = true;
                        timer = 60;
                    }
                    else
                    {
                        SetPosThrowObject(self);
                    }
                }
            }
            if (anims.CurrentAnimation == ANIM_ATTACK && anims.AnimationFinished)
            {
                // When the attack animation ends, the timer is set to 50, replacing whatever is
                // left of the 60-frame cooldown.
                anims.setAnimation(ANIM_IDLE, false);
                timer = 50;
            }

            // This decrement runs in the same frame the timer is set, so a value of 40 is 39 when
            // the frame ends.
            if (timer > 0)
            {
                timer--;
            }
        }
        /// <summary>
        /// Forces active on for just this call, so the rider's logic runs only when the cloud ticks
        /// it. Any other Update call returns early after base.Update.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
        /// <summary>
        /// Spawns a rock sprite at the rider's position, one z level in front of it, as a
        /// PickUpItem.
        /// </summary>
        private PickUpItem GetObject()
        {
            var newSprite = TextureSprite.CreateSprite(level, "rock", 23, 21, self.X, self.Y, null);
            newSprite.zOrder = self.zOrder + 1;
            newSprite.setOriginMiddle();
            var newMovement = new PickUpItem(level, newSprite, null, 0, 0, -1, false);
            newSprite.AddAnimator(newMovement);
            return newMovement;
        }
        private void ThrowObject()
        {
            var target = level.hero;
            // The angle is taken from the rock's center to the hero's center at the moment of the
            // throw.
            float direction = currentItem.self.Center.AsVector2().PointDirection(target.Center.AsVector2());
            currentItem.Gravity.MaxPull = 0;
            currentItem.Gravity.PullDelay = 0;
            currentItem.PerformEnemyThrow(self, 12f, direction);
            currentItem.HeroDamage = 20;
            currentItem.destroyEffect = DestroyEffectType.Rock;
            // Clearing currentItem lets the next cycle create a new rock.
            currentItem = null;
            anims.setAnimation(ANIM_ATTACK, true);
        }
        /// <summary>
        /// Keeps ANIM_RANGED without restarting it and places the rock by its frame, mirrored in X
        /// when the sprite is flipped. For example, frame 1 gives (-30, -26) unflipped and (+30,
        /// -26) flipped. Any frame above 2 leaves the rock at the rider's own position.
        /// </summary>
        private void SetPosThrowObject(TextureSprite p)
        {
            anims.setAnimation(ANIM_RANGED, false);
            int direction = 1;
            int newX = p.X;
            int newY = p.Y;
            if (p.IsFlipped)
            {
                direction = -1;
            }
            switch (anims.CurrentFrame)
            {
                case 0:
                    // take distance and lock it to FlipX
                    newX += -20 * direction;
                    newY += -20;
                    break;
                case 1:
                    newX += -30 * direction;
                    newY += -26;
                    break;
                case 2:
                    newX += -32 * direction;
                    newY += -24;
                    break;
            }
            currentItem.thisItem.X = newX;
            currentItem.thisItem.Y = newY;
            //Following line fixes the graphical bug where the rock is thrown behind the cloud
            currentItem.thisItem.SendToFront = true;
        }
    }
}
