/*
 * Drives the mentor's flapping flight while carrying the professor, as long as the "mentorFlyStep"
 * flag is set. A gravity animator added to the parent pulls it down, and each flap sets an upward
 * force. Animation 1 glides until the sprite sinks to targetY, then animation 0 plays and its
 * first frame triggers the next flap. Past X 900 it stops and clears the flag.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    public class MentorCarryProfessor : SpriteAnimator
    {
        Gravity gravity;
        TextureSpriteAnimator anims;
        int targetY;
        GameFlags flags;
        bool needFlap;
        bool firstFlap;
        public MentorCarryProfessor(Level level, TextureSprite parent, TextureSpriteAnimator anims) : base(level)
        {
            gravity = MovementCreator.CreateGravityMovement(level.sprites, parent, level.collisions, level.obstacleList);
            gravity.active = true;
            parent.AddAnimator(gravity);

            this.anims = anims;
            flags = level.CurrentPlayerInfo.gameFlags;
            anims.setAnimation(1, false, 0);
            targetY = 150;
            needFlap = true;
            firstFlap = true;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (flags.ContainsKey("mentorFlyStep"))
                {
                    var tex = parent as TextureSprite;
                    // && binds tighter than ||, so the very first update flaps regardless of
                    // animation; later flaps need frame 0 of animation 0 with needFlap set, which
                    // gives one flap per wingbeat.
                    if (anims.CurrentAnimation == 0 && anims.CurrentFrame == 0 && needFlap || firstFlap)
                    {
                        gravity.force = -2f;
                        gravity.PullDelay = -0.2f;
                        needFlap = false;
                        firstFlap = false;
                    }
                    if (anims.CurrentAnimation == 0 && anims.CurrentFrame == anims.CurrentMaxFrame - 1)
                    {
                        anims.setAnimation(1, false, 0);
                        
                    }
                    // Y grows downward here, so reaching 150 means it has sunk to the flap height.
                    if (anims.CurrentAnimation != 0 && tex.Y >= targetY)
                    {
                        anims.setAnimation(0, false, 0);
                        needFlap = true;
                    }
                    if (tex.X > 900)
                    {
                        active = false;
                        flags.Remove("mentorFlyStep");
                    }
                }
            }
        }
    }
}
