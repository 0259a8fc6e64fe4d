/*
 * Drives a miniboss plug socket through its states: idle, jolting, shocking, and filled by a stuck
 * hand. Each state plays its own animation slot. Activate starts the jolt loop. HitWithHand makes
 * the plug active, freezes it on the filled frame and throws blob particles. Shock plays the shock
 * animation, tells the "Computer" NPC's MinibossComputer, and queues a lightning effect for the
 * next Update. A static flag shared by every plug makes the first lightning fade out and the later
 * ones kill the boss.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ShockPlug : SpriteAnimator
    {
        /// <summary>
        /// Static, so it is shared by every plug. Constructing any plug resets it to false.
        /// </summary>
        private static bool SecondTime;
        private readonly TextureSpriteAnimator anim;

        private int animCooldown;
        private bool addShockanim;
        private MinibossComputer computer;

        public ShockPlug(Level level, TextureSprite self, int angle) : base(level, self)
        {
            // A newly built plug resets the shared flag, so the next lightning from any plug fades
            // out instead of killing the boss.
            SecondTime = false;
            self.SetNewTexture(74, 67, new[]
            {
                "Levels\\Dungeon2\\sprPlugMiniboss_74x67",
                "Levels\\Dungeon2\\sprPlugMinibossActive_74x67_strip3",
                "Levels\\Dungeon2\\sprPlugMinibossShock_74x67_strip4",
                "Levels\\Dungeon2\\sprPlugMinibossFilled_74x67_strip3"
            });

            anim = new TextureSpriteAnimator(level, self, 4);
            anim.setAnimationDetails(0, 1, 0, 0, 0, -1, "", 0, null);
            anim.setAnimationDetails(1, 3, -1, 0, 0.12f, -1, "", 0, null);
            anim.setAnimationDetails(2, 4, 1, 0, 0.06f, -1, "", 0, null);
            anim.setAnimationDetails(3, 3, -1, 0, 0.12f, -1, "", 0, null);
            self.AddAnimator(anim);

            self.setOriginMiddle();

            self.SetCollisionDefinition(new Rectangle(-10, -20, 20, 40));

            if (angle == 180)
            {
                self.flipped = SpriteEffects.FlipHorizontally;
            }

            // The plug starts inactive. Update ignores the jolt loop, queued lightning and the
            // battle-over check until HitWithHand sets it active.
            active = false;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Requires an NPC named "Computer" that carries a MinibossComputer, because Shock
            // calls it.
            computer = level.npcList["Computer"].GetAnimator<MinibossComputer>();
        }

        public bool HasAHandStuckInIt { get; set; }
        public bool HasAHand() { return HasAHandStuckInIt; }
        public bool Activated() { return active; }

        public bool BossBattleOver { get; set; }

        public void Activate()
        {
            anim.active = true;
            anim.setAnimation(1, force: false);
        }

        public void HitWithHand()
        {
            active = true;
            HasAHandStuckInIt = true;
            PlayFilledNonShocking();

            CreateBlobSplash();
        }

        public void PlayFilledShockAnimation()
        {
            anim.PlayAnimation(3);
        }

        public void PlayFilledNonShocking()
        {
            // Sets slot 3 and stops the animator on frame 0, showing a still filled socket.
            anim.setAnimation(3);
            anim.active = false;
            anim.CurrentFrame = 0;
        }

        public void Shock()
        {
            anim.PlayAnimation(2);
            addShockanim = true;
            // Passes the flag as it stands before this shock's lightning is created. The flag
            // flips only in the next active Update.
            computer.Shock(SecondTime);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if (addShockanim)
            {
                var lightning = new PlugLightning(level, self);
                // The first lightning fades out. Each one after that has KillsBoss set and does
                // not fade.
                lightning.FadeOut = !SecondTime;
                lightning.KillsBoss = SecondTime;
                self.AddAnimator(lightning);
                addShockanim = false;
                SecondTime = true;
            }

            if (anim.active && anim.AnimationFinished)
            {
                switch (anim.CurrentAnimation)
                {
                    case 1:
                    {
                        // After each jolt the plug waits 15 frames before replaying it.
                        // animCooldown starts at 0, so the first replay is immediate.
                        if (animCooldown > 0)
                        {
                            animCooldown--;
                        }
                        else
                        {
                            // Repeat
                            anim.setAnimation(1, force: true);
                            animCooldown = 15;
                        }
                        break;
                    }
                    case 2: // Finish shock animation
                    {
                        // After a shock the plug goes back to the empty jolt loop, or to the
                        // filled loop if a hand is stuck in it.
                        if (!HasAHandStuckInIt)
                        {
                            // Go back to non-filled idle animation jolt
                            anim.setAnimation(1, force: true);
                        }
                        else
                        {
                            // Go to filled shock idle animation
                            anim.setAnimation(3, force: true);
                        }
                        break;
                    }
                }
            }

            if (BossBattleOver)
            {
                // Freezes the filled frame and deactivates, so Update stops doing anything after
                // this.
                PlayFilledNonShocking();
                active = false;
            }
        }

        private void CreateBlobSplash()
        {
            for (int i = 0; i < 10; i++)
            {
                // Each of the ten particles picks one of the numbered blob textures at random. It
                // also gets a random spin and a direction in a random spread starting at 135
                // degrees. A flipped plug turns that direction by a half turn. The blob sound
                // plays once for each particle.
                var index = Utility.Randomize(5) + 1;
                var particle = TextureSprite.CreateSprite(level,
                    "Effects\\BlobParticles\\" + index,
                    7, 6, self.X, self.Y, self.Layer, true);
                particle.angle = Utility.ToRadians(Utility.Randomize(360));
                var direction = Utility.ToRadians(90 + (45 + Utility.Randomize(90)));
                if (self.IsFlipped)
                {
                    direction += Geometry.Rad(180);
                }
                particle.AddAnimator(new DecceleratedMovement(level, particle, 6, direction, 0.55f + Utility.Randomize(0.2f)));
                particle.AddAnimator(new FadeOutAndDestroy(level, particle, 0.025f, 0));
                AudioManager.PlaySound("ShockPlugBlob", "blobb", -5);
            }
        }
    }
}
