/*
 * Controls the mentor NPC: gravity and a look-at-hero animator are attached in the constructor,
 * animation choice is overridden for flying, idle and walking, and Update runs a small flight
 * state machine. FlyToTopOfHouse and FlyToProfessor set the state and an upward force. Update then
 * re-applies that force whenever it turns downward until a height is passed, and afterwards either
 * waits on the roof or removes the sprite. While it waits, the hero leaving the first defined
 * rectangle starts the registered checkStray event, and PlaceOtusWithinBorder pushes the hero back
 * inside that rectangle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.NPCMovements
{
    public class MentorMainMovement : AnimationController
    {
        enum Status
        {
            Idle,
            FlyToTopOfHouse,
            WaitOnTopOfHouse,
            FlyToProfessor
        }

        Gravity grav;
        LookAtHero lookMove;
        Status status;
        int actionDelay;

        public bool Talking
        {
            get;
            set;
        }
        public bool Running
        {
            get;
            set;
        }

        public MentorMainMovement(Level level, TextureSprite self) : base(level, self)
        {
            status = Status.Idle;
            active = true;
            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.ShadowRender = level.shadowRender;
            self.AddAnimator(grav);
            lookMove = new LookAtHero(level, self, level.hero);
            self.AddAnimator(lookMove);
            AddEvent(@"Vellie/Asio/checkStray");
        }

        public override void PlayFlyingAnimation()
        {
            self.Animator.setAnimation(1, true);
        }

        public override void RestoreAnimation()
        {
            base.RestoreAnimation();
            self.Animator.setAnimation(0, false);
        }

        /// <summary>
        /// Four cases, walking or running, each with or without talking: running picks named clips,
        /// and walking uses clip 7 or the talking walk.
        /// </summary>
        public override void PlayWalkingAnimation()
        {
            base.PlayWalkingAnimation();
            if (!Running)
            {
                if (!Talking)
                {
                    self.Animator.setAnimation(7, false);
                }
                else
                {
                    self.Animator.PlayAnimation("walkieTalkie");
                }
            }
            else
            {
                if (Talking)
                {
                    self.Animator.PlayAnimation("runTalking", false);
                }
                else
                {
                    self.Animator.PlayAnimation("run", false);
                }
            }

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                TextureSpriteAnimator anims = self.Animator;
                CheckSpreadWingsEffect(anims);
                switch (status)
                {
                    case Status.FlyToTopOfHouse:
                        // Y grows downward, so above 5830 it is still climbing; a positive force
                        // means gravity has turned it back down, so another -5 flap is given.
                        if (self.Y > 5830)
                        {
                            if (grav.force > 0)
                            {
                                grav.force = -5;
                                self.Animator.setAnimation(1, true);
                            }
                        }
                        else
                        {
                            status = Status.WaitOnTopOfHouse;
                            // Kept updating offscreen so the wait check below still runs.
                            self.UpdateOffscreen = true;
                        }
                        break;
                    case Status.WaitOnTopOfHouse:
                        // Checked on every update while the hero stays outside the first defined
                        // rectangle.
                        if(!level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                        {
                            StartEvent(@"Vellie/Asio/checkStray");
                        }
                        break;
                    case Status.FlyToProfessor:
                        // Rising above 5507 ends the flight: the sprite is destroyed and the state
                        // reset; otherwise a fall triggers a stronger -7 flap.
                        if (self.Y < 5507)
                        {
                            self.destroy();
                            status = Status.Idle;
                        }
                        else if (grav.force > 0)
                        {
                            grav.force = -7;
                            self.Animator.setAnimation(1, true);
                        }
                        break;
                }

                // When clip 14 is current, idle plays and facing flips in the same update.
                if (anims.CurrentAnimation == 14)
                {
                    self.Animator.PlayAnimation(0);
                    parent.IsFlipped = !parent.IsFlipped;
                }

                // The flying clip meeting collision flag 3 switches to clip 8, which returns to
                // idle once finished, as clip 2 does.
                if (anims.CurrentAnimation == 1 && grav.collision[3])
                {
                    anims.setAnimation(8, false);
                }

                if (anims.AnimationFinished)
                {
                    if (anims.CurrentAnimation == 8 || anims.CurrentAnimation == 2)
                    {
                        anims.setAnimation(0, false);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the wing spread in two. When spreadWings reaches frame 4, a 30-update pause is
        /// counted down, then spreadWingsPart2 starts, and its frame 1 plays two sounds and shakes
        /// the camera. Example: frame 4 sets 30 and the same call lowers it to 29, so part 2 starts
        /// on the 30th update counting that one.
        /// </summary>
        private void CheckSpreadWingsEffect(TextureSpriteAnimator anims)
        {
            if (anims.IsAnimationPlaying("spreadWings"))
            {
                if (anims.ChangedFrameTo(4))
                {
                    actionDelay = 30;
                }
                
                if(actionDelay > 0)
                {
                    actionDelay--;

                    if (actionDelay <= 0) anims.setAnimation("spreadWingsPart2", false);
                }
            }
            if (anims.IsAnimationPlaying("spreadWingsPart2"))
            {
                if (anims.ChangedFrameTo(1))
                {
                    AudioManager.PlaySound("MentorMainSpreadWings", "sndWingFlapBig01");
                    AudioManager.PlaySound("MentorMainSpreadWings2", "sndDashAttack");
                    level.cam.SetWildShake(16, 0.5f, 5);
                }
            }
        }

        public void FlyToTopOfHouse()
        {
            status = Status.FlyToTopOfHouse;
            grav.force = -5;
            PlayFlyingAnimation();
        }

        public void FlyToProfessor()
        {
            status = Status.FlyToProfessor;
            grav.force = -5;
            PlayFlyingAnimation();
        }

        /// <summary>
        /// Nudges the hero one pixel at a time until its collision box lies strictly inside the
        /// first defined rectangle, right and left edges first, then top and bottom.
        /// </summary>
        public void PlaceOtusWithinBorder()
        {
            var hero = level.hero;
            Rectangle borders = self.definedRectangles[0];
            
            while (hero.collisionRect.Right >= borders.Right)
            {
                hero.X--;
            }
            while (hero.collisionRect.Left <= borders.Left)
            {
                hero.X++;
            }
            while (hero.collisionRect.Top <= borders.Top)
            {
                hero.Y++;
            }
            while(hero.collisionRect.Bottom >= borders.Bottom)
            {
                hero.Y--;
            }
        }
    }
}
