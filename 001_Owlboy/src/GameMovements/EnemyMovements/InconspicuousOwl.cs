/*
 * Movement for an owl NPC that registers itself in the level's NPC list, adds a disabled gravity
 * movement and a shadow, and stays idle until FlyTo is called. In the Flying state, Update steers
 * it horizontally toward the target, pulls it down with gravity, and gives it an upward kick each
 * time the fly animation reaches frame 2. Flapping restarts only while the target is above the
 * owl. As an IAnimationController it picks its idle and walk animations by the Cloaked flag.
 */
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class InconspicuousOwl : BaseOwlboyMovement, IAnimationController
    {
        Vector2 pos, target, move;
        int flapTimer;
        bool flying;
        enum State
        {
            Idle,
            Flying,
            FlyAndLand
        }
        State currentState;
        public bool Cloaked
        {
            get;
            set;
        }
        public InconspicuousOwl(Level level, TextureSprite self)
            : base(level, self)
        {
            anims.PlayAnimation("idle", false, 0);
            level.AddToNpcList(self);
            // Added disabled, so it doesn't move the sprite unless something turns it on.
            var gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            gravity.active = false;
            self.AddAnimator(gravity);
            self.AddAnimator(new Shadow(level, self));
        }
        /// <summary>
        /// pos is seeded from the sprite, but the velocity in move carries over from earlier
        /// flights.
        /// </summary>
        public void FlyTo(int x, int y)
        {
            currentState = State.Flying;
            target = new Vector2(x, y);
            self.Animator.PlayAnimation("fly", false, 0);
            self.CurrentFrame = 1;
            pos = self.Pos;
            flying = true;
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            switch (currentState)
            {
                case State.Flying:
                    // Horizontal speed eases toward ±4 by 0.04 per frame, so from rest it takes
                    // 100 frames to reach full speed.
                    int moveX = target.X > pos.X ? 4 : -4;
                    move.Y += 0.16f;
                    move.X = Utility.StepTowards(move.X, 0.04f, moveX);
                    // Screen Y grows downward, so this is true while the target is above; the
                    // animation then restarts every 40 frames, and at once on the first frame
                    // because the timer starts at 0.
                    if (target.Y < pos.Y)
                    {
                        flapTimer--;
                        if (flapTimer <= 0)
                        {
                            flapTimer = 40;
                            anims.PlayAnimation("fly", false, 0);
                        }
                    }
                    // Fires only on the frame the animation enters frame 2, and sets rather than
                    // adds, so each flap gives the same -6 lift.
                    if (anims.CurrentFrame == 2 && anims.LastFrame != 2)
                        move.Y = -6;
                    
                    pos += move;
                    self.SetPosition(pos);
                    break;
            }
        }

        /// <summary>
        /// Cloaked chooses between the plain and the cloaked animation sets; this method and
        /// PlayWalkingAnimation follow the same rule.
        /// </summary>
        public void RestoreAnimation()
        {
            if (!Cloaked)
                self.Animator.PlayAnimation("idle", false, 0);
            else
                self.Animator.PlayAnimation("cloakedIdle", false, 0);
        }

        public void PlayWalkingAnimation()
        {
            if (!Cloaked)
                self.Animator.PlayAnimation("walk", false, 0);
            else
                self.Animator.PlayAnimation("cloakedRun", false, 0);
        }
    }
}
