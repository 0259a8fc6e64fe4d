/*
 * Scripts Twig's first encounter. PlaceInHole drops him at fixed level coordinates with a shake
 * and debris. In the JumpDown state, Update lands him with dust and a flash, and a scared Alphonse
 * backs away. Escape later lifts him straight up until he, the Pirate NPC and his webs are
 * destroyed. Between these calls, CreateDebrisEffect, Laugh and the web animation run timed
 * effects through counters that Update decrements each frame.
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

    public class TwigD1 : SpriteAnimator
    {
        private enum Status
        {
            Idle,
            JumpDown,
            Land,
            Webbing,
            Escaping
        }

        private Status status;
        private TextureSpriteAnimator anims;
        private Vector2 pos;
        private Gravity grav;
        private Pool<ReuseSprite> debrisPool;
        private int digEffectDelay;
        private int tauntDelay;
        private List<TextureSprite> climbingWebs;

        public TwigD1(Level level, TextureSprite self)
            : base(level, self)
        {
            self.SetCollisionDefinition(-10, -85, 20, 60);
            this.anims = self.MustGetAnimator<TextureSpriteAnimator>();
            this.anims.setAnimationDetails(41, 2, 0, 0, 0.12f, -1, "thrownLand", 0, null);


            self.UpdateOffscreen = true;

            self.setOriginBottom();
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.MaxFallSpeed = 16;
            grav.MaxPull = grav.PullDelay = 0.25f;
            self.AddAnimator(grav);

            status = Status.Idle;

            climbingWebs = new List<TextureSprite>();
            debrisPool = Owlboy.ScreenManagement.Pool.SharedSprites<CeilingDebris>("ceilingDebris", level, 30, Sprites.GreyRubble);
        }

        public void PlaceInHole()
        {
            // The hole is at fixed coordinates. A grav.force of 0 starts the fall from rest, and
            // JumpDown makes Update wait for ground contact.
            self.SetPosition(8664, 1260);
            this.pos = self.Pos;
            grav.force = 0;
            this.status = Status.JumpDown;
            this.anims.setAnimation("thrownFalling", false);
            AudioManager.PlaySound("TwigD1PlaceInHole", "impact");

            level.cam.SetWildShake(16, 0.5f);

            for (int i = 0; i < 25; i++)
            {
                // The 25 pieces scatter left of x 8696 and below y 1261 by random offsets.
                Vector2 p = new Vector2(8696 - Utility.Randomize(64), 1261 + Utility.Randomize(32));
                debrisPool.PlaceParticle(p, self.Layer);
            }
        }

        public override void Update(Sprite parent)
        {
            switch (status)
            {
                case Status.JumpDown:
                    // The landing block runs once, because status moves to Land straight away. The
                    // Alphonse reaction needs an Alphonse entry that is a TextureSprite; otherwise
                    // the as cast skips it.
                    if (grav.CheckBottom(self))
                    {
                        status = Status.Land;
                        this.anims.setAnimation("thrownLand", false);
                        AudioManager.PlaySound("TwigD1Land", "crush");
                        level.cam.SetWildShake(16, 0.5f);

                        level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0.025f);

                        var alphonse = level.npcList["Alphonse"] as TextureSprite;
                        if (alphonse != null)
                        {
                            var anims = alphonse.MustGetAnimator<TextureSpriteAnimator>();
                            anims.setAnimation("scared", false);

                            // Alphonse keeps his Y and tweens to x 8758 at a rate of 0.05.
                            var move = new TweenToPosition(level, alphonse, new Vector2(8758, alphonse.Y), 0.05f);
                            alphonse.AddAnimator(move);
                        }
                    }
                    break;

                case Status.Escaping:
                    // Escape has switched gravity and collisions off, so this climbs 5 pixels a
                    // frame. Once Y drops under 1000, it destroys the Pirate entry, which must
                    // exist in the NPC list, then the webs and Twig himself.
                    self.Y -= 5;
                    if (self.Y < 1000)
                    {
                        var pirate = level.npcList["Pirate"];
                        pirate.destroy();
                        DestroyWebs();
                        self.destroy();
                    }
                    break;
            }

            // CreateDebrisEffect sets 30 frames. Debris drops only on level ticks divisible by 5,
            // which gives about six pieces if the tick advances once per update.
            if (digEffectDelay > 0)
            {
                digEffectDelay--;
                if(level.ticks % 5 == 0)
                {
                    Vector2 p = new Vector2(8696 - Utility.Randomize(64), 1261);
                    debrisPool.PlaceParticle(p, self.Layer);
                }
            }

            if (tauntDelay > 0)
            {
                tauntDelay--;
                if (tauntDelay <= 0)
                    this.anims.setAnimation("laughLoopEnd", false);
            }

            //web effect
            if (this.anims.animationJustFinished && this.anims.CurrentAnimation == 8)
            {
                // Same web stacking as in TwigBase: two webs each time animation 8 finishes, kept
                // 150 pixels apart above him.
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

            base.Update(parent);
        }

        public void CreateDebrisEffect()
        {
            digEffectDelay = 30;
            AudioManager.PlaySound("TwigD1CreateDebrisEffect", "sndSand");
            level.cam.SetWildShake(6, 0.25f);
        }

        public void RecoverFromLand()
        {
            this.anims.setAnimationDetails(41,
                                        7, 0, 0, 0.1f, -1, "thrownLand");
            // Redefines thrownLand as TwigBase does and leaves Land for Idle, a status the switch
            // in Update ignores.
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
            // laughLoopEnd follows 60 updates later, unless another Laugh restarts the count.
            tauntDelay = 60;
            AudioManager.PlaySound("TwigD1Laugh", "sndSpiderguyLaugh");
        }

        public void DestroyWebs()
        {
            foreach (var web in climbingWebs)
                web.destroy();
            climbingWebs.Clear();
        }

        public void Escape()
        {
            this.status = Status.Escaping;
            this.anims.setAnimation(9);
            // Turning gravity off and ignoring collisions lets the upward climb in Update go on
            // without being pulled back or blocked.
            this.grav.active = false;
            this.grav.IgnoreCollisions = true;
        }
    }
}
