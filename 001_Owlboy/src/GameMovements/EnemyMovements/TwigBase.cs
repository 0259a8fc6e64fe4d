/*
 * Controls the Twig character in scripted scenes. TwigBase runs a small state machine for jumps
 * and landing animations on top of a gravity animator, moves him sideways one pixel at a time
 * against walls, plays timed taunts, and stacks climbing webs above him. Swing hands control to
 * TwigSwingWeb, which rotates a web sprite and carries Twig, Alphonse and Geddy along its arc. At
 * the end of the arc it calls JumpOffWeb to launch him back into a jump. CeilingDebris is a
 * falling, fading rubble particle meant for a shared pool.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using System;
    using System.Collections.Generic;

    using Owlboy.GameMovements.BulletMovements;
    using Owlboy.GameMovements.Movements;
    using Owlboy.GameMovements.NPCMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    using GamedevUtility;

    using Microsoft.Xna.Framework;

    public class TwigBase : SpriteAnimator
    {
        private enum Status
        {
            Idle,
            Jump,
            JumpNormal,
            Land,
            Webbing,
            Swinging
        }

        private Status status;
        private TextureSpriteAnimator anims;
        private Gravity grav;
        private Pool<ReuseSprite> debrisPool;
        private int digEffectDelay;
        private int tauntDelay;
        private float xSpeed;
        private List<TextureSprite> climbingWebs;

        private TwigSwingWeb swingWebMove;

        private AlphonseBase alphonseMove;
        private GeddyBase geddyMove;

        public TwigBase(Level level, TextureSprite self)
            : base(level, self)
        {
            self.SetCollisionDefinition(-10, -85, 20, 60);
            this.anims = self.MustGetAnimator<TextureSpriteAnimator>();
            // Animation 41, named thrownLand, is defined here and again in RecoverFromLand with
            // other values (2 and 0.12 here, 7 and 0.1 there), so the two uses do not share one
            // definition.
            this.anims.setAnimationDetails(41, 2, 0, 0, 0.12f, -1, "thrownLand", 0, null);


            self.UpdateOffscreen = true;

            self.setOriginBottom();
            // grav.force is the value that Jump and JumpOffWeb set. Update treats a negative force
            // as rising.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.MaxFallSpeed = 16;
            grav.MaxPull = grav.PullDelay = 0.25f;
            self.AddAnimator(grav);

            status = Status.Idle;

            climbingWebs = new List<TextureSprite>();
            debrisPool = Owlboy.ScreenManagement.Pool.SharedSprites<CeilingDebris>("ceilingDebris", level, 30, Sprites.GreyRubble);
        }

        public override void Update(Sprite parent)
        {
            // While swinging, Update only keeps Geddy just behind Twig and Alphonse just in front,
            // moves both to his position, and holds the jumpDown animation. The early return skips
            // the landing checks, taunts, webs, side movement and base.Update until JumpOffWeb
            // changes the status.
            if (status == Status.Swinging)
            {
                geddyMove.self.zOrder = self.zOrder - 1;
                alphonseMove.self.zOrder = self.zOrder + 1;

                geddyMove.self.SetPosition(self.X, self.Y);
                alphonseMove.self.SetPosition(self.X, self.Y);

                self.Animator.setAnimation("jumpDown", true, 2);
                return;
            }

            switch (status)
            {
                case Status.Jump:
                case Status.JumpNormal:
                    // Both kinds of jump end with status Land and no sideways speed. Land stays
                    // until RecoverFromLand or another jump sets a new status.
                    if (grav.CheckBottom(self))
                    {
                        if (status == Status.Jump)
                        {
                            anims.setAnimation("thrownLand", false);
                            // The sound and dust play only when the landing is on screen.
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySound("TwigD1Land", "click");
                                level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                            }
                        }
                        else
                            anims.setAnimation("crossArms", false);
                        status = Status.Land;
                        this.xSpeed = 0;
                    }
                    else if (status == Status.Jump)
                    {
                        // A negative force means he is rising, so the up or falling frame is
                        // chosen again each tick.
                        if (grav.force < 0)
                            anims.setAnimation("thrownUp", false);
                        else
                            anims.setAnimation("thrownFalling", false);
                    }
                    else
                    {
                        if (grav.force < 0)
                            anims.setAnimation("jumpUp", false);
                        else
                            anims.setAnimation("jumpDown", false);
                    }
                    break;
            }

            //Tauns
            if (tauntDelay > 0)
            {
                // Laugh sets the counter to 60, so laughLoopEnd starts 60 updates later. A second
                // Laugh restarts the countdown.
                tauntDelay--;
                if (tauntDelay <= 0)
                    anims.setAnimation("laughLoopEnd", false);
            }

            //web effect
            if (anims.animationJustFinished && anims.CurrentAnimation == 8)
            {
                // Every time animation 8 finishes, two more webs are added. The loop below stacks
                // them 150 pixels apart above Twig: index 0 at Y - 258, index 1 at Y - 408.
                for (int i = 0; i < 2; i++)
                {
                    var web = TextureSprite.CreateSprite(level, "spiderweb", 63, 179, this.self.X - 40, self.Y - 258, level.spriteLayer);
                    web.AddAnimator(AnimationCreator.CreateOneAnimation(level.sprites, web, 12, 0, 0, 0.05f));
                    web.AddAnimator(new FadeInSprite(_spriteHandler, 0.1f, web));
                    climbingWebs.Add(web);
                }
            }
            foreach (var web in climbingWebs)
            {
                web.X = self.X - 40;
                web.Y = self.Y - (258 + climbingWebs.IndexOf(web) * 150);
            }

            //handle side collision
            if (Utility.Abs(xSpeed) > 0)
            {
                // Only the whole-pixel part of xSpeed moves him. A speed of 5.7 gives five
                // one-pixel steps, and a speed below 1 in size moves nothing. Any step that hits a
                // wall is undone and xSpeed is zeroed, so he stops flush against it.
                int xSpd = (int)xSpeed;
                while (xSpd > 0)
                {
                    xSpd--;
                    self.X++;

                    if (grav.CheckRight(self))
                    {
                        xSpd = 0;
                        xSpeed = 0;
                        self.X--;
                    }
                }
                while (xSpd < 0)
                {
                    xSpd++;
                    self.X--;

                    if (grav.CheckLeft(self))
                    {
                        xSpd = 0;
                        xSpeed = 0;
                        self.X++;
                    }
                }
            }
            base.Update(parent);
        }

        public void Swing(int x, int y)
        {
            // The web is pinned at (x, y) with origin (0, 4), the middle of its left end, so
            // TwigSwingWeb rotates it about that point.
            AudioManager.PlaySound("TwigWebD3", "sndWebSwish");
            var web = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, x, y, self.Layer);
            web.SetOrigin(0, 4);
            swingWebMove = new TwigSwingWeb(level, web, this);
            swingWebMove.AddTo(web);

            status = Status.Swinging;

            // Requires NPC entries AlphonseNPC and GeddyNPC with these animators. Update and
            // JumpOffWeb rely on the stored references.
            alphonseMove = level.npcList["AlphonseNPC"].MustGetAnimator<AlphonseBase>();
            geddyMove = level.npcList["GeddyNPC"].MustGetAnimator<GeddyBase>();

            alphonseMove.Swing();
            geddyMove.Swing();
        }

        public void RecoverFromLand()
        {
            this.anims.setAnimationDetails(41,
                                        7, 0, 0, 0.1f, -1, "thrownLand");
            // Replays 41 and returns to Idle, a status that the switch in Update leaves alone.
            this.anims.setAnimation(41, true, 1);
            status = Status.Idle;
        }

        public void SetTalkAnim()
        {
            anims.setAnimation("talk", false);
        }

        public void Laugh()
        {
            anims.setAnimation("laughLoop", false);
            tauntDelay = 60;
            AudioManager.PlaySound("TwigD1Laugh", "sndSpiderguyLaugh");
        }

        public void DestroyWebs()
        {
            foreach (var web in climbingWebs)
                web.destroy();
            climbingWebs.Clear();
        }

        public void Jump(float xSpd, float jumpSpd)
        {
            status = Status.Jump;
            grav.force = jumpSpd;
            xSpeed = xSpd;
            // Facing follows the sign of the horizontal speed; a speed of zero leaves him
            // unflipped.
            self.IsFlipped = xSpeed < 0;
        }

        /// <summary>
        /// Works like Jump, but Update shows jumpUp and jumpDown and lands on crossArms, with no
        /// sound or dust.
        /// </summary>
        public void JumpNormal(float xSpd, float jumpSpd)
        {
            status = Status.JumpNormal;
            grav.force = jumpSpd;
            xSpeed = xSpd;
            self.IsFlipped = xSpeed < 0;
        }

        public void JumpOffWeb()
        {
            // TwigSwingWeb calls this at the end of its arc, and it relies on Swing having set
            // geddyMove and alphonseMove. Force -3 sends him upward, and xSpeed 5 carries him
            // right through the side-collision steps.
            geddyMove.StopSwing();
            alphonseMove.StopSwing();

            this.status = Status.Jump;
            this.grav.force = -3;
            this.xSpeed = 5;
            this.self.IsFlipped = false;
        }
    }

    /// <summary>
    /// Rotates the web 3 degrees a frame from 225 down to 45, which takes 60 frames. Twig hangs 120
    /// pixels out along the web and 50 pixels lower.
    /// </summary>
    public class TwigSwingWeb : SpriteAnimator
    {
        private TwigBase twigMove;
        private float angle;

        public TwigSwingWeb(Level level, TextureSprite self, TwigBase twigMove)
            : base(level, self)
        {
            this.twigMove = twigMove;
            self.angle = Geometry.Rad(225);
            angle = 225;
            self.angle = Geometry.Rad(angle);
        }

        public override void Update(Sprite parent)
        {
            angle -= 3;
            // On the last step it launches Twig and destroys the web, but this frame still places
            // him at the 45-degree end.
            if (angle <= 45)
            {
                twigMove.JumpOffWeb();
                self.destroy();
            }
            self.angle = Geometry.Rad(angle);
            Vector2 target = self.Pos + Geometry.ToVector(120, self.angle);

            twigMove.self.SetPosition((int)target.X, (int)target.Y + 50);

            base.Update(parent);
        }
    }

    /// <summary>
    /// A rubble piece that shows one still frame, since its animator is switched off; Reset picks
    /// the frame at random.
    /// </summary>
    public class CeilingDebris : BaseParticle
    {
        private int fadeOutDelay;
        public CeilingDebris(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(4, 0, 0, 0.00f, -1, "");
            self.Animator.active = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            // Falls with 0.06 added per frame while its speed is below 6, so the speed levels off
            // just above 6, at most about 6.06.
            if (velocity.Y < 6)
                velocity.Y += 0.06f;
            UpdatePos();

            // After 10 frames alpha drops by 0.02 a frame, so the piece fades out and is destroyed
            // about 50 frames later.
            fadeOutDelay--;
            if (fadeOutDelay <= 0)
            {
                self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, 0);
                if (self.Alpha <= 0)
                    self.destroy();
            }
        }

        /// <summary>
        /// Re-rolls the angle, the frame and a downward speed from Randomize(1f), and restores the
        /// full alpha and the 10-frame delay that the fade in Update counts on.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            self.angle = Geometry.Rad(Utility.Randomize(360));
            self.Animator.CurrentFrame = Utility.Randomize(4);
            velocity = new Vector2(0, Utility.Randomize(1f));

            fadeOutDelay = 10;
            self.Alpha = 1;
        }
    }
}
