/*
 * Drives the Rasta pirate's relic-pulling scene as a small state machine over Status. StartPull
 * shows the sprite and loops a pull animation whose frames nudge the lava relic found through the
 * level's NPC list. Surprise breaks off into an idle pose, and JumpUp starts a timed wind-up after
 * which gravity throws the sprite upward until it leaves the screen and is hidden.
 * LoadAdditionalContent has to run before the pull loop, because the loop writes to the relic's
 * offset. The sprite stays invisible and its gravity stays off until these calls switch them on.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RastaLavaRelic : SpriteAnimator
    {
        /// <summary>
        /// Hidden is the end state; Update does nothing for Run or Hidden.
        /// </summary>
        private enum Status
        {
            Pulling = 0,
            ReadyJump,
            Jump,
            Run,
            Hidden
        }

        private Vector2 pos;
        private Gravity grav;
        private float velocityX;
        /// <summary>
        /// Updates left in the ReadyJump wind-up before the launch.
        /// </summary>
        private int actionDelay;
        /// <summary>
        /// Updates left while the pull animation is held paused; zero means no hold is running,
        /// which is also what lets a new hold start.
        /// </summary>
        private int animDelay;
        private RelicLava relic;
        private Status status;
        private TextureSpriteAnimator anims;

        public RastaLavaRelic(Level level, TextureSprite self)
            : base(level, self)
        {
            this.status = Status.Pulling;

            // Texture 0 becomes the pull overlay strip, with a 100x110 frame and a bottom origin,
            // so the sprite stands on its position.
            self.ReplaceTexture(0, "Characters\\RastaPirate\\Relic\\pullRelicOverlay_strip5");
            self.SetSourceRect(0, 0, 100, 110);
            self.setOriginBottom();
            self.AddTextures(level, "Characters\\RastaPirate\\Relic\\", new string[]
            {
                "pullRelicLand_strip5",
                "pullRelicSuccess_strip6",
                "pullRelicStove_strip6"
            });
            self.AddTextures(level, "Characters\\RastaPirate\\Default\\", new string[]
            {
                "jumpDown_strip3",
                "idle",
                "talk_strip9",
                "talkPoint_strip10"
            });
            self.AddTextures(level, "Characters\\RastaPirate\\", new string[]
            {
                "dash",
                "landOnFeet_strip2",
                "jumpChase_strip3"
            });

            // Eleven animations for the eleven textures: the frame counts below follow the _stripN
            // suffixes in the order the textures were added (5, 5, 6, 6, 3, 1, 9, 10, 1, 2, 3), so
            // both lists have to change together.
            this.anims = self.CreateAnimations(level, 11, true, null);
            self.DefineAnimation(5, -1, 0, 0.1f, -1, "pullRelic", null);
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "pullLand", null);
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "pullSuccess", null);
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "pullStove", null);
            self.DefineAnimation(3, -1, 1, 0.12f, -1, "jumpDown", null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle", null);
            self.DefineAnimation(9, -1, 0, 0.15f, -1, "talk", null);
            self.DefineAnimation(10, -1, 1, 0.15f, -1, "talkPoint", null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "dash", null);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "readyJump", null);
            self.DefineAnimation(3, -1, 1, 0.06f, -1, "jumpUp", null);
            // Hidden until StartPull makes it visible; CheckPullAnim also does nothing while the
            // sprite is invisible.
            self.Visible = false;

            this.pos = this.self.Pos;
            // Gravity is attached now but stays off until the ReadyJump countdown ends, so the
            // sprite holds its place during the pull.
            this.grav = MovementCreator.CreateGravityMovement(level, this.self, 0);
            this.grav.active = false;
            this.self.AddAnimator(grav);
        }

        public override void LoadAdditionalContent()
        {
            // The relic adds itself to the NPC list in its own constructor, so it is looked up
            // here after construction; CheckPullAnim writes through this field.
            this.relic = this.level.npcList["relicLava"].MustGetAnimator<RelicLava>();
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            switch (this.status)
            {
                case Status.Pulling:
                    CheckPullAnim();
                    break;
                // Counts down the 30 updates set by JumpUp; on the update it reaches zero, gravity
                // is switched on with force -20 and the state moves to Jump, so the launch happens
                // once.
                case Status.ReadyJump:
                    if (this.actionDelay > 0)
                    {
                        this.actionDelay--;
                        if (this.actionDelay <= 0)
                        {
                            this.anims.setAnimation("jumpUp", false);
                            this.grav.MaxPull = 0f;
                            this.grav.PullDelay = 0f;
                            this.grav.force = -20f;
                            this.grav.active = true;
                            this.status = Status.Jump;
                            level.cam.SetWildShake(12, .5f, 3);
                            AudioManager.PlaySound("RastaLavaRelicJumpUp", "sndDashAttack");
                            this.level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        }
                    }
                    break;
                case Status.Jump:
                    // Once Y drops below 2700 the sprite is parked at (0, 0), made invisible and
                    // left in Hidden, where Update does nothing more.
                    if (self.Y < 2700) // Kill outside of view
                    {
                        this.self.SetPosition(0, 0);
                        this.self.Visible = false;
                        this.status = Status.Hidden;
                    }
                    break;
                case Status.Run:
                    break;
            }
            base.Update(parent);
        }

        private void CheckPullAnim()
        {
            // Runs only while pullRelic plays on a visible sprite, so Surprise switching to idle
            // ends the loop even though the status stays Pulling.
            if (this.anims.AnimationPlaying == "pullRelic" && self.Visible)
            {
                // Each pass of the loop holds frame 0 for 30 updates and frame 3 for 45, and the
                // animDelay check keeps a running hold from being restarted. A hold set here is
                // counted down in the same call, so a value of 30 lasts 30 updates in all.
                if (this.anims.ChangedFrameTo(0) && this.animDelay == 0)
                {
                    this.anims.active = false;
                    this.animDelay = 30;
                }
                if (this.anims.ChangedFrameTo(1))
                {
                    // Frame 1 lifts the relic by one pixel and frame 4 lowers it again, so the
                    // relic stays raised through the long hold on frame 3; the shake and sound are
                    // skipped when the sprite is off screen.
                    this.relic.self.offsetY = -1;
                    if (self.IsInsideView(level))
                    {
                        level.cam.SetWildShake(3, .5f, 3);
                        AudioManager.PlaySound("RastaLavaRelicPull", "click");
                    }
                }
                if (this.anims.ChangedFrameTo(4))
                {
                    this.relic.self.offsetY = 0;
                }
                if (this.anims.ChangedFrameTo(3) && this.animDelay == 0)
                {
                    this.anims.active = false;
                    this.animDelay = 45;
                }
                if (this.animDelay > 0)
                {
                    this.animDelay--;
                    if (this.animDelay <= 0)
                    {
                        this.anims.active = true;
                    }
                }
            }
        }

        public void DropDown()
        {
        }

        public void Surprise()
        {
            AudioManager.PlaySound("RastaLavaRelicSpot", "spot");

            TextureSprite spr = TextureSprite.CreateSprite(this.level, "Effects\\surpriseEffect_39x30_strip5", 39, 30, this.self.X - 15, this.self.Y - 65, this.self.Layer, true);
            spr.AddAnimator(new LightweightAnimator(this.level, spr, 5, 0.1f, false, false));
            spr.AddAnimator(new FadeOutAndDestroy(this.level, spr, .05f, 30));
            spr.IsFlipped = true;
            spr.setOriginMiddle();

            this.level.cam.SetWildShake(8, .5f, 3);
            this.anims.setAnimation("idle");
            // Turns the animation back on in case Surprise came during a pull hold, which had
            // switched it off.
            this.anims.active = true;
        }

        public void Jump(float xSpeed, float ySpeed)
        {
            // Sets the state, animation, horizontal speed and gravity force, but leaves gravity's
            // active flag as it is.
            this.status = Status.Jump;
            this.anims.setAnimation("dash");
            this.velocityX = xSpeed;
            this.grav.force = ySpeed;
        }

        public void JumpUp()
        {
            // Starts the wind-up: readyJump plays for 30 updates before Update launches the jump.
            this.status = Status.ReadyJump;
            this.actionDelay = 30;
            this.anims.setAnimation("readyJump");
        }

        public void StartPull()
        {
            // Restarts the pull loop from pullRelic; the relic has to be loaded already through
            // LoadAdditionalContent.
            this.self.Visible = true;
            this.self.IsFlipped = true;
            this.status = Status.Pulling;
            this.anims.setAnimation("pullRelic");
        }
    }
}
