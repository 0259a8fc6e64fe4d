/*
 * Watches a target sprite and returns it to this sprite after it stays outside a range for 60
 * updates. On return it also zeroes the target's Gravity force and puffs dust. Leaving the range
 * starts the countdown, and the respawn clears it. The target's Gravity animator is found once, in
 * the constructor.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.Movements
{
    //Code to respawn the target back to this sprite's position
    public class RespawnerMovement : SpriteAnimator
    {
        int timer;
        TextureSprite target;
        int x;
        int y;
        int width;
        int height;
        bool timerStarted;
        /// <summary>
        /// The last Gravity found among the target's animators at construction. Respawn writes its
        /// force.
        /// </summary>
        Gravity targetGravity;

        public RespawnerMovement(Level level, TextureSprite self, TextureSprite target, int x, int y, int width, int height) : base(level.sprites, self)
        {
            this.target = target;
            foreach (var anim in target.SpriteAnimators)
            {
                if (anim is Gravity)
                    targetGravity = (Gravity)anim;
            }
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public override void Update(Sprite parent)
        {
            if (timer > 0 && timerStarted)
                timer--;

            // The range is X from x to width and Y from y to height, with the fields compared
            // directly. A countdown that has started keeps running even if the target comes back
            // inside. When the target next leaves with the timer at 0, the respawn happens on that
            // same update.
            if (target.X < x || target.X > width || target.Y < y || target.Y > height)
            {
                if (timerStarted)
                {
                    if (timer == 0)
                    {
                        Respawn();
                        Reset();
                        return;
                    }
                }
                else
                {
                    Start();
                }
            }
        }

        void Respawn()
        {
            target.X = self.X;
            target.Y = self.Y;
            targetGravity.force = 0;
            Reset();

            // Twenty dust effects are spawned at the respawn point on the sprite layer.
            for (int i = 0; i < 20; i++)
            {
                level.effects.CreateDustEffect(target.X, target.Y, 32, (NonNull<SpriteList>)level.spriteLayer);
            }

            timerStarted = false;
        }

        void Reset()
        {
            timer = 0;
            timerStarted = false;
        }

        void Start()
        {
            timer = 60;
            timerStarted = true;
        }
    }
}
