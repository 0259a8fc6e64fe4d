/*
 * Runs a shelled flying enemy as a state machine stepped by Update. It patrols around its spawn
 * point and switches to Chase, crossfading two music faders, while the hero is near and inside the
 * sprite's first defined rectangle. Chase steers toward the hero and spews, and every third attack
 * is a stationary charged spew or slime throw. Only explosive bullets with explosiveDamage of 10
 * or more cost health; at zero the shell closes, drops to groundY and waits for the "Mechanic" NPC
 * to hammer it three times. It then rises in Recover and either restarts faster with one fewer
 * life or bursts into debris.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Health counts hits within one round; lives counts rounds, and each round ends in the
    /// hammering sequence.
    /// </summary>
    public class EnemyAlgrossMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Behaviour states; only Patrol and Chase are switched by the hero's position, while the
        /// others advance on animation frames and the Mechanic's actions.
        /// </summary>
        private enum Status
        {
            Chase,
            Patrol,
            ChargeSpew,
            ChargeSpewThrower,
            Closed,
            BeingHammered,
            Recover
        }
        private Status currentStatus;

        /// <summary>
        /// Distance from the hero to pos beyond which Chase falls back to Patrol, whatever the
        /// trigger rectangle says.
        /// </summary>
        private float maxDistance = 800;
        /// <summary>
        /// Frames counted down in Chase before the next attack may start; each reset sets (2 +
        /// Utility.Randomize(1)) * 60, so a random part of 0.5 gives 150 frames.
        /// </summary>
        private int spewCooldown = 300;
        /// <summary>
        /// Starting at 1, the attack choice sends counts 1 and 2 to small spews and 3 to a charged
        /// attack, then 4 and 5 small and 6 charged, so two small spews precede each charged one.
        /// </summary>
        private int timesSpewed = 1;
        /// <summary>
        /// Tick divisor for spits in ChargeSpew; it drops by one on each recovery, so spits come
        /// every 5, then 4, then 3 ticks.
        /// </summary>
        private int spewDelay = 5;

        private Vector2 pos;
        private Vector2 velocity;
        /// <summary>
        /// Absolute world Y where the closed shell stops falling.
        /// </summary>
        private int groundY = 4884;

        /// <summary>
        /// Rounds left; each completed Recover removes one, so the third hammering sequence
        /// destroys the enemy.
        /// </summary>
        private int lives = 3;
        /// <summary>
        /// Per-axis speed clamp in Chase; it grows by one on each recovery, going 3, then 4, then
        /// 5.
        /// </summary>
        private float maxVelocity = 3f;
        /// <summary>
        /// Set 192 above the shell when the last hammer blow lands; Recover ends once the sprite
        /// rises to it.
        /// </summary>
        private Vector2 targetPos;
        /// <summary>
        /// Spawn position that Patrol steers back to.
        /// </summary>
        private Vector2 origPos;

        /// <summary>
        /// Frames left for the solid-color shader flash after a hit.
        /// </summary>
        private int flashDelay;

        /// <summary>
        /// Frames the Mechanic's animator stays paused after each completed swing.
        /// </summary>
        private int hammerCooldown = 0;
        /// <summary>
        /// Latch so the sound and state change on a swing frame happen once, even if that frame
        /// lasts several ticks.
        /// </summary>
        private bool hammered = false;
        /// <summary>
        /// Set when the closing animation reaches its hop frame; gravity applies only while it is
        /// true.
        /// </summary>
        private bool startFalling = false;

        /// <summary>
        /// Volume faders for the battle and normal tracks; aggro changes swap their targets between
        /// 3 and -96.
        /// </summary>
        private readonly SoundFadeMovement battleMusic;
        private readonly SoundFadeMovement normalMusic;

        /// <summary>
        /// Resolved in LoadAdditionalContent, which therefore has to run before the Closed and
        /// BeingHammered states read it.
        /// </summary>
        private MechanicMovement geddyMovement;
        private FocusPointMovement focusPoint;

        public EnemyAlgrossMovement(Level level, TextureSprite self) : base(level, self)
        {
            // Three qualifying explosive hits close the shell, each removing one point in
            // bulletDamage.
            health = 3;
            this.battleMusic = new SoundFadeMovement(level, self, "musicGuardianSuccess");
            this.normalMusic = new SoundFadeMovement(level, self, "musicTropos");

            self.AddAnimator(this.battleMusic);
            self.AddAnimator(this.normalMusic);

            bool live2dMode = false;
            if (live2dMode)
            {
                self.SetNewTexture("Enemies\\Algross\\",
                247, 247,
                new[]
                {
                    "flyEye_strip8",
                    "spewEye_strip6",
                    "spewChargeEye_strip6",
                    "spewLoopStartEye_strip3",
                    "spewLoopEye_strip4",
                    "spewFinishedEye_strip2",
                    "openEye_strip4",
                    "eyeStolen_strip7",
                    "closed",
                    "hammer1_strip4",
                    "hammer2_strip4",
                    "hammerFinished_strip6",
                });
                self.CreateAnimations(level, 12, true, null);
                self.DefineAnimation(8, -1, 0, 0.1f, -1);
                // spew animations
                self.DefineAnimation(6, 0, 0, 0.12f, 0);
                self.DefineAnimation(6, 2, 3, 0.1f, 3);
                self.DefineAnimation(3, 0, 0, 0.1f, 4);
                self.DefineAnimation(4, 3, 0, 0.1f, 5);
                self.DefineAnimation(2, 0, 0, 0.12f, 0);
                // open animaiton
                self.DefineAnimation(5, 0, 0, 0.12f, 7);
                // stolen animation
                self.DefineAnimation(5, 0, 0, 0.12f, 8);
                // closed
                self.DefineAnimation(1, -1, 0, 0.12f, -1);
                // hammer animation
                self.DefineAnimation(4, 0, 0, 0.12f, -1);
                // hammer animation
                self.DefineAnimation(4, 0, 0, 0.12f, -1);
                // recover animation
                self.DefineAnimation(6, 0, 0, 0.12f, 0);
            }
            else
            {
                // The strip order fixes the animation indexes Update uses: 0 flying, 1 small spew,
                // 2 to 5 the charged spew stages, 6 and 7 closing, 8 closed, and 9 to 11 the
                // hammer stages.
                self.SetNewTexture("Enemies\\Algross\\",
                247, 247,
                new[]
                {
                    "spr_Algross_247x247_strip8",
                    "spewSmall_strip6",
                    "spewCharge_strip6",
                    "spewLoopStart_strip3",
                    "spewLoop_strip4",
                    "spewFinished_strip2",
                    "closePart1_strip5",
                    "closePart2_strip5",
                    "closed",
                    "hammer1_strip4",
                    "hammer2_strip4",
                    "hammerFinished_strip6",
                });
                self.CreateAnimations(level, 12, true, null);
                // Update sets animation 2 and then only waits for 4 and 5, and sets 6 and then
                // waits for 7 and 8, so these definitions must carry the 2 to 5 and 6 to 8 chains;
                // Recover reads and raises the value GetAnimLoops(4) returns.
                self.DefineAnimation(8, -1, 0, 0.1f, -1);
                // spew animations
                self.DefineAnimation(6, 0, 0, 0.12f, 0);
                self.DefineAnimation(6, 2, 3, 0.1f, 3);
                self.DefineAnimation(3, 0, 0, 0.1f, 4);
                self.DefineAnimation(4, 3, 0, 0.1f, 5);
                self.DefineAnimation(2, 0, 0, 0.12f, 0);
                self.DefineAnimation(5, 0, 0, 0.12f, 7);
                self.DefineAnimation(5, 0, 0, 0.12f, 8);
                // closed
                self.DefineAnimation(1, -1, 0, 0.12f, -1);
                // hammer animation
                self.DefineAnimation(4, 0, 0, 0.12f, -1);
                // hammer animation
                self.DefineAnimation(4, 0, 0, 0.12f, -1);
                // recover animation
                self.DefineAnimation(6, 0, 0, 0.12f, 0);
            }

            self.LoadTexture();

            // pos is the position integrated each Update and written to the sprite; origPos keeps
            // the spawn point for Patrol.
            pos = new Vector2(self.X, self.Y);
            origPos = pos;

            currentStatus = Status.Patrol;
            self.Animator.setAnimation(0);

            // Loaded once with white; bulletDamage recolors it, and Update turns it on only while
            // flashDelay is above zero.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler,
                "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();

            self.SetCollisionDefinition(-64, -48, 128, 90);
            self.zOrder = -100000;
            // Keeps the state machine and movement running while off screen.
            self.UpdateOffscreen = true;

            // Contact damage; it becomes 0 while closed and 15 after each recovery.
            this.enemyDamage = 50;
        }

        public override void LoadAdditionalContent()
        {
            // The as cast yields null if that animator is not a MechanicMovement.
            this.geddyMovement = (level.npcList["Mechanic"].GetAnimator("MechanicMovement") as MechanicMovement);

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Sets bulletCollision on every path before the base call. Hits with explosiveDamage of 10
        /// or more while health remains are destroyed and cost one health. Weaker explosive hits,
        /// or any explosive hit once health is 0, are destroyed with only an effect. All other
        /// bullets are reflected.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if(health > 0 && bullet != null && bullet.explosiveDamage >= 10)
            {
                // Destroy bullet due to explosive damage
                this.bulletCollision = BulletCollisionType.Destroy;
                this.health--;
                if (bullet != null)
                {
                    // Pixel particles fly back opposite the bullet's travel, at its angle plus 180
                    // degrees.
                    CreatePixelParticle(self.CenterX, self.CenterY, bullet.Angle + Utility.ToRadians(180), 35f, 8, 8, bullet.pixelColorList);
                }
                SetShakeAmount(6f, 0f);
                // Each damaging hit zeroes the velocity, so a chasing enemy must accelerate again
                // from rest.
                velocity = new Vector2(0, 0);

                // Example: health 3 is hit down to 2 and then 1 with a white flash; the third hit
                // reaches 0 and takes this branch.
                if(health <= 0)
                {
                    AudioManager.PlaySound("EnemyAlgrossDeath", "sndEnemyDeath");
                    SetShakeAmount(6f, 0f);
                    if (bullet != null)
                    {
                        CreateWhiteCircleEffect(bullet.self.X, bullet.self.Y, 1f);
                        CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180f, 5);
                    }
                    var shader = this.self.SpriteRenderer.shader as FullColorShader;
                    shader.SetColor(Color.Red);
                    // The closed shell is harmless on contact; animation 6 starts the closing
                    // chain that the Closed state follows.
                    enemyDamage = 0;
                    self.Animator.setAnimation(6);
                    currentStatus = Status.Closed;
                    flashDelay = 7;
                    velocity = new Vector2(0, 0);
                }
                else
                {
                    var shader = this.self.SpriteRenderer.shader as FullColorShader;
                    shader.SetColor(Color.White);
                    flashDelay = 7;
                    AudioManager.PlaySound("EnemyAlgrossHit", "sndHit");
                    if (bullet != null)
                    {
                        CreateWhiteCircleEffect(bullet.self.X, bullet.self.Y, 1f);
                        CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180f, 2);
                    }
                }
            }
            else if(bullet != null && bullet.explosiveDamage > 0)
            {
                AudioManager.PlaySound("EnemyAlgrossExplosiveHit", "sndHit");
                if (bullet != null)
                {
                    CreateWhiteCircleEffect(bullet.self.X, bullet.self.Y, 1f);
                    SetShakeAmount(3f, 0f);
                }
                this.bulletCollision = BulletCollisionType.Destroy;
            }
            else
            {
                // Reflect other bullet types
                this.bulletCollision = BulletCollisionType.Reflect;
            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        public override void Update(Sprite parent)
        {
            // While inactive the state machine is skipped, but pos still advances by the last
            // velocity below.
            if (active)
            {
                // With flashDelay 7 the shader stays on for six updates and turns off on the
                // seventh.
                if(flashDelay > 0)
                {
                    flashDelay--;
                    this.self.SpriteRenderer.SetUseEffect(flashDelay > 0);
                }
                
                var hero = level.hero;
                Vector2 heroPosition = new Vector2(hero.X, hero.Y);

                // Only Patrol and Chase swap here. Chase needs both the distance test and an
                // overlap with the first defined rectangle, and losing either sends it back to
                // Patrol with the music targets reversed.
                if(Vector2.Distance(heroPosition, pos) < maxDistance)
                {
                    if(self.definedRectangles[0].Intersects(hero.collisionRect))
                    {
                        if (currentStatus == Status.Patrol)
                        {
                            currentStatus = Status.Chase;
                            this.battleMusic.SetTargetVolume(3);
                            this.normalMusic.SetTargetVolume(-96);
                        }
                    }
                    else
                    {
                        if (currentStatus == Status.Chase)
                        {
                            currentStatus = Status.Patrol;
                            this.battleMusic.SetTargetVolume(-96);
                            this.normalMusic.SetTargetVolume(3);
                        }
                    }
                }
                else
                {
                    if (currentStatus == Status.Chase)
                    {
                        currentStatus = Status.Patrol;
                        this.battleMusic.SetTargetVolume(-96);
                        this.normalMusic.SetTargetVolume(3);
                    }
                }

                if (currentStatus == Status.Chase)
                {
                    // Flipped when the hero is to the right.
                    self.IsFlipped = heroPosition.X > self.X;
                }

                switch(currentStatus)
                {
                    // Rises after the last hammer blow. Horizontal motion is stopped and
                    // velocity.Y, starting at -6, eases back by 0.25 per frame (24 frames from -6
                    // to 0), except on frames 1 to 4 of the flying animation, where it gains 0.1
                    // upward.
                    case Status.Recover:
                        {
                            this.velocity.X = 0;
                            // Reaching targetPos ends the round. The branch below restores health
                            // and contact damage, releases the cutscene bars and input lock taken
                            // in Closed, and goes straight into a charged spew with a longer loop,
                            // a smaller spewDelay and a higher speed cap.
                            if(self.Y <= this.targetPos.Y)
                            {
                                this.lives--;
                                this.maxVelocity++;
                                if(this.lives <= 0)
                                {
                                    // Last life: debris burst, then the sprite is destroyed.
                                    this.DestroyEffect();
                                    self.destroy();
                                }
                                else
                                {
                                    self.Animator.setAnimation(2);
                                    currentStatus = Status.ChargeSpew;
                                    spewCooldown = (2 + Utility.Randomize(1)) * 60;
                                    // The loop value of animation 4 goes up by 2, lengthening each
                                    // later charged spew.
                                    var anima = self.Animator.GetAnimLoops(4);
                                    anima += 2;
                                    spewDelay--;
                                    self.Animator.setAnimLoops(4, anima);
                                    velocity.Y = 0;
                                    this.health = 3;
                                    this.enemyDamage = 15;
                                    level.CutsceneManager.CancelCutsceneBarRequest("algross");
                                    level.heroMove.InputDisabled.CancelRequest("algross");
                                    level.cam.setTarget(this.focusPoint.sprFocusPoint);
                                }
                            }
                            else
                            {
                                if(self.Animator.CurrentAnimation == 0 && self.Animator.CurrentFrame >= 1 && self.Animator.CurrentFrame < 5)
                                {
                                    this.velocity.Y -= 0.1f;
                                }
                                else
                                {
                                    if(this.velocity.Y < 0)
                                    {
                                        this.velocity.Y += 0.25f;
                                        if(this.velocity.Y > 0)
                                        {
                                            this.velocity.Y = 0;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // Waits for frame 3 of the second closing animation to hop up at -6, then
                    // falls under 0.5 per frame of gravity clamped to 12; from -6 it peaks after
                    // 12 frames.
                    case Status.Closed:
                        {
                            if(self.Animator.CurrentAnimation == 7 && self.Animator.CurrentFrame == 3)
                            {
                                this.velocity.Y = -6;
                                this.startFalling = true;
                            }
                            if(this.startFalling)
                            {
                                this.velocity.Y += 0.5f;
                                this.velocity.Y = velocity.Y.Clamp(-12, 12);
                                // Landing snaps to groundY and stops gravity, then adds a dust
                                // sprite, camera shake, sound and 20 dust particles.
                                if(this.self.Y >= this.groundY)
                                {
                                    this.velocity.Y = 0;
                                    this.startFalling = false;
                                    this.self.Y = this.groundY;
                                    // The dust sprite is bottom-anchored at the landing point,
                                    // animates 8 frames and fades out through FadeOutAndDestroy.
                                    var effect = TextureSprite.CreateSprite(this.level, "sprLandingDust_79x50_strip8", 79, 50, this.self.X, this.self.Y, this.level.spriteLayer);
                                    effect.setOriginBottom();
                                    effect.AddAnimator(new LightweightAnimator(this.level, effect, 8, 0.12f, false));
                                    effect.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.015f, effect));

                                    level.cam.SetShakeAmount(3f, 0.1f);
                                    AudioManager.PlaySound("EnemyAlgrossLand", "sndBoulderLand");
                                    for (int i = 0; i < 20; i++)
                                    {
                                        level.effects.CreateDustEffect(self.X, self.Y, 32, level.spriteLayer, 0.005f, -1, -3, -2f, 2f, 1f, 1f);
                                    }
                                }
                            }
                            // Once fully closed on the ground, an active Mechanic touching the
                            // shell starts the hammering. Its animations are taken over, cutscene
                            // bars and the input lock are requested under the "algross" key, and
                            // the camera follows the shell.
                            if(self.Animator.CurrentAnimation == 8 && this.self.Y >= this.groundY)
                            {
                                if(geddyMovement.self.collisionRect.Intersects(this.self.collisionRect) && geddyMovement.active)
                                {
                                    this.geddyMovement.overrideAnimationActivity = true;
                                    this.level.CutsceneManager.RequestCutsceneBars("algross");
                                    this.level.heroMove.InputDisabled.AddRequest("algross");
                                    this.level.cam.setTarget(this.self);
                                    currentStatus = Status.BeingHammered;
                                }
                            }

                            break;
                        }
                    // Within 16 pixels horizontally the Mechanic swings; farther away it walks
                    // toward the shell while grounded.
                    case Status.BeingHammered:
                        {
                            int distance = Utility.Abs(this.geddyMovement.self.X - this.self.X);
                            if(distance <= 16)
                            {
                                // Counts down the pause set when a swing loops, then resumes the
                                // Mechanic's animator.
                                if(this.hammerCooldown > 0)
                                {
                                    this.hammerCooldown--;
                                    if(this.hammerCooldown <= 0)
                                    {
                                        this.geddyMovement.Animator.active = true;
                                    }
                                }
                                // A new swing (animation 11) starts only when Gravity.collision[3]
                                // is set and the Mechanic overlaps the shell.
                                if(this.geddyMovement.Animator.CurrentAnimation != 11)
                                {
                                    if (this.geddyMovement.Gravity.collision[3] && this.geddyMovement.self.collisionRect.Intersects(this.self.collisionRect))
                                    {
                                        this.geddyMovement.Animator.setAnimation(11, false);
                                    }
                                }
                                else
                                {
                                    // After each full swing the Mechanic's animator is paused for
                                    // 30 frames.
                                    if(this.geddyMovement.Animator.justLooped)
                                    {
                                        this.geddyMovement.Animator.justLooped = false;
                                        this.geddyMovement.Animator.active = false;
                                        this.hammerCooldown = 30;
                                    }
                                    // Frame 13 of the swing is the blow. Each blow advances the
                                    // shell from 8 to 9 to 10 to 11, with flashes of alpha 64, 128
                                    // and 192 and 15, 25 and 35 particles; the third blow releases
                                    // the Mechanic and starts Recover.
                                    if(this.geddyMovement.Animator.CurrentFrame == 13)
                                    {
                                        if(!this.hammered)
                                        {
                                            this.hammered = true;
                                            AudioManager.PlaySound("EnemyAlgrossHammer", "hammerRelic");
                                            switch(self.Animator.CurrentAnimation)
                                            {
                                                case 8:
                                                    {
                                                        this.SetScreenFlash(64);
                                                        this.CreateHammerEffect(15);
                                                        self.Animator.setAnimation(9);
                                                        break;
                                                    }
                                                case 9:
                                                    {
                                                        this.SetScreenFlash(128);
                                                        this.self.Animator.setAnimation(10);
                                                        this.CreateHammerEffect(25);
                                                        break;
                                                    }
                                                case 10:
                                                    {
                                                        this.SetScreenFlash(192);
                                                        this.self.Animator.setAnimation(11);
                                                        this.CreateHammerEffect(35);
                                                        AudioManager.PlaySound("EnemyAlgrossRecover", "sndExplosionSmall");
                                                        this.geddyMovement.Animator.setAnimation(12, false);
                                                        this.geddyMovement.overrideAnimationActivity = false;
                                                        currentStatus = Status.Recover;
                                                        // pos is resynced to the sprite so Recover starts
                                                        // from where the shell rests, with targetPos 192
                                                        // above it.
                                                        pos = new Vector2(self.X, self.Y);
                                                        targetPos = new Vector2(self.X, self.Y - 192);
                                                        velocity.Y = -6;
                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Frame 4 plays the wind-up sound once; any frame other
                                        // than 4 or 13 clears the latch for the next swing.
                                        if(this.geddyMovement.Animator.CurrentFrame == 4)
                                        {
                                            if(!this.hammered)
                                            {
                                                this.hammered = true;
                                                AudioManager.PlaySound("EnemyAlgrossWieldHammer", "sndMechanicWieldHammer");
                                            }
                                        }
                                        else
                                        {
                                            this.hammered = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Walks 2 pixels per frame toward the shell, facing it, and
                                // restores the Mechanic's own animation once within 16 pixels.
                                if(this.geddyMovement.Gravity.collision[3])
                                {
                                    this.geddyMovement.PlayWalkingAnimation();
                                    if(this.geddyMovement.self.X < this.self.X)
                                    {
                                        this.geddyMovement.self.X += 2;
                                        this.geddyMovement.self.IsFlipped = false;
                                    }
                                    else
                                    {
                                        this.geddyMovement.self.X -= 2;
                                        this.geddyMovement.self.IsFlipped = true;
                                    }
                                    distance = Utility.Abs(this.geddyMovement.self.X - this.self.X);
                                    if(distance <= 16)
                                    {
                                        this.geddyMovement.RestoreAnimation();
                                    }
                                }
                            }
                            break;
                        }
                    // The cooldown may sit at or below zero until the flying animation reaches its
                    // last frame, 7, so attacks start in step with the flight cycle.
                    case Status.Chase:
                        {
                            spewCooldown--;
                            if(spewCooldown <= 0)
                            {
                                if(self.Animator.CurrentAnimation == 0 && self.Animator.CurrentFrame == 7)
                                {
                                    // Every third count goes to a charged attack, choosing
                                    // ChargeSpew when the rounded random value is 0 and the slime
                                    // thrower otherwise; other counts play the small spew
                                    // animation.
                                    if(timesSpewed % 3 == 0)
                                    {
                                        // Incremented here as well, so the count moves off the
                                        // multiple of three and the next two attacks are small
                                        // spews.
                                        timesSpewed++;
                                        self.Animator.setAnimation(2);
                                        var rand = Utility.Round(Utility.Randomize(1));
                                        if(rand == 0)
                                        {
                                            currentStatus = Status.ChargeSpew;
                                        }
                                        else
                                        {
                                            currentStatus = Status.ChargeSpewThrower;
                                        }
                                        spewCooldown = (2 + Utility.Randomize(1)) * 60;
                                    }
                                    else
                                    {
                                        self.Animator.setAnimation(1);
                                    }
                                }
                                else if(self.Animator.CurrentAnimation == 1 && self.Animator.CurrentFrame == 3)
                                {
                                    // Frame 3 of the small spew fires five spits and a green
                                    // flash; resetting the cooldown stops further volleys while
                                    // frame 3 lasts.
                                    timesSpewed++;
                                    for(int i = 0; i < 5; i++)
                                    {
                                        var bullet = TextureSprite.CreateSprite(level, "Bullets\\sprSpitBullet_64x59_strip4", 64, 59, self.X, self.Y, level.spriteLayer);
                                        bullet.AddAnimator(new AlgrossSpit(level, bullet));
                                    }
                                    level.MainGameFrame.SetScreenFlashEffect(new Microsoft.Xna.Framework.Color(155, 243, 141), 0.25f, 0.04f);
                                    spewCooldown = (2 + Utility.Randomize(1)) * 60;
                                }
                            }
                        
                            // While spewing, each axis's velocity moves 0.1 toward zero, so the
                            // enemy brakes.
                            if(self.Animator.CurrentAnimation == 1)
                            {
                                if(velocity.X > 0)
                                {
                                    velocity.X -= 0.1f;
                                }
                                else
                                {
                                    velocity.X += 0.1f;
                                }
                                if (velocity.Y > 0)
                                {
                                    velocity.Y -= 0.1f;
                                }
                                else
                                {
                                    velocity.Y += 0.1f;
                                }
                            }
                            else
                            {
                                // Otherwise it accelerates 0.05 per axis toward the hero's
                                // position clamped into the second defined rectangle, so it aims
                                // only at points inside that area; from rest, the starting cap of
                                // 3 is reached after 60 frames.
                                var targetPosition = new Vector2(heroPosition.X, heroPosition.Y);
                                targetPosition.X = targetPosition.X.Clamp(self.definedRectangles[1].Left, self.definedRectangles[1].Right);
                                targetPosition.Y = targetPosition.Y.Clamp(self.definedRectangles[1].Top, self.definedRectangles[1].Bottom);
                                if (targetPosition.X < pos.X)
                                {
                                    velocity.X -= 0.05f;
                                }
                                else
                                {
                                    velocity.X += 0.05f;
                                }
                                if (targetPosition.Y < pos.Y)
                                {
                                    velocity.Y -= 0.05f;
                                }
                                else
                                {
                                    velocity.Y += 0.05f;
                                }
                            }
                            // The cap is maxVelocity, so each recovered round chases faster.
                            velocity.X = velocity.X.Clamp(-this.maxVelocity, this.maxVelocity);
                            velocity.Y = velocity.Y.Clamp(-this.maxVelocity, this.maxVelocity);
                            break;
                        }
                    // Accelerates 0.05 per axis toward origPos with a fixed cap of 3, so it swings
                    // past the spawn point and back rather than settling on it.
                    case Status.Patrol:
                        {
                            if(origPos.X < pos.X)
                            {
                                velocity.X -= 0.05f;
                            }
                            else
                            {
                                velocity.X += 0.05f;
                            }
                            if (origPos.Y < pos.Y)
                            {
                                velocity.Y -= 0.05f;
                            }
                            else
                            {
                                velocity.Y += 0.05f;
                            }
                            velocity.X = velocity.X.Clamp(-3f, 3);
                            velocity.Y = velocity.Y.Clamp(-3f, 3);
                            break;
                        }
                    // Holds still; during the spew loop (animation 4) it fires one spit on each
                    // tick divisible by spewDelay, with a shake and a green screen fade.
                    case Status.ChargeSpew:
                        {
                            velocity.X = 0;
                            velocity.Y = 0;
                            
                            if(self.Animator.CurrentAnimation == 4 && level.ticks % spewDelay == 0)
                            {
                                var bullet = TextureSprite.CreateSprite(level, "Bullets\\sprSpitBullet_64x59_strip4", 64, 59, self.X, self.Y, level.spriteLayer);
                                bullet.AddAnimator(new AlgrossSpit(level, bullet));
                                SetShakeAmount(0, 3);
                                // Tints the back buffer green at fade 64, fading by 8 per step.
                                level.MainGameFrame.BackBufferColor = new Microsoft.Xna.Framework.Color(155, 243, 141);
                                level.MainGameFrame.ScreenFade = 64;
                                level.MainGameFrame.backBufferColorFadePerStep = 8;
                            }
                            // When the chain reaches animation 5 it drops to Patrol; the aggro
                            // check on the next Update returns it to Chase if the hero is still in
                            // range.
                            if(self.Animator.CurrentAnimation == 5)
                            {
                                currentStatus = Status.Patrol;
                                spewCooldown = (2 + Utility.Randomize(1)) * 60;
                            }
                            break;
                        }
                    // Same shape as ChargeSpew, but during animation 4 it spawns slimes carrying
                    // AlgrossSpewThrow, with the sprite strip picked by a rounded random value.
                    case Status.ChargeSpewThrower:
                        {
                            velocity.X = 0;
                            velocity.Y = 0;
                            if(self.Animator.CurrentAnimation == 4 && level.ticks % 1 == 0)
                            {
                                var rand = Utility.Round(Utility.Randomize(1));
                                string texture = "slime_35x61_strip10";
                                if(rand == 0)
                                {
                                    texture = "slime_58x61_strip10";
                                }
                                level.MainGameFrame.BackBufferColor = new Microsoft.Xna.Framework.Color(155, 243, 141);
                                level.MainGameFrame.ScreenFade = 64;
                                level.MainGameFrame.backBufferColorFadePerStep = 8;
                                var bullet = TextureSprite.FromTextureName(level, "Effects\\"+ texture, self.X, self.Y, level.spriteLayer);
                                bullet.AddAnimator(new AlgrossSpewThrow(level, bullet));
                            }
                            if(self.Animator.CurrentAnimation == 5)
                            {
                                currentStatus = Status.Patrol;
                                spewCooldown = (2 + Utility.Randomize(1)) * 60;
                            }
                            break;
                        }
                }
            }

            // Runs in every state, and also while inactive.
            pos += velocity;
            self.SetPosition(pos);

            base.Update(parent);
        }

        /// <summary>
        /// Flashes the screen white at the given alpha, fading by 5 per step; hammer blows use 64,
        /// 128 and 192, and the debris burst uses 255.
        /// </summary>
        private void SetScreenFlash(byte alpha)
        {
            level.MainGameFrame.BackBufferColor = new Microsoft.Xna.Framework.Color(255, 255, 255);
            level.MainGameFrame.ScreenFade = alpha;
            level.MainGameFrame.backBufferColorFadePerStep = 5;
        }

        /// <summary>
        /// Spawns nine shell pieces at horizontal offsets from -64 to +64. Each piece's hspeed is
        /// its offset divided by 25, so +64 gives 2.56 and 0 gives 0. Each is thrown with a random
        /// rotation, fades out and is deleted off screen.
        /// </summary>
        private void DestroyEffect()
        {
            var effects = new List<TextureSprite>();
            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shell1_57x58", this.self.X - 64,
                    this.self.Y, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shell2_60x44", this.self.X,
                    this.self.Y - 64, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shell3_70x56", this.self.X,
                    this.self.Y, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shell4_59x57", this.self.X + 64,
                    this.self.Y, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shellLower1_45x56", this.self.X + 64,
                    this.self.Y, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shellLower2_53x71", this.self.X + 32,
                    this.self.Y, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shellLower3_31x42", this.self.X,
                    this.self.Y, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shellLower4_35x49", this.self.X - 32,
                    this.self.Y, null));

            effects.Add(TextureSprite.FromTextureName(level, "Enemies\\Algross\\Debris\\shellLower5_63x59", this.self.X - 64,
                    this.self.Y, null));

            foreach(var effect in effects)
            {
                var movement = new ParticleMovement(level, effect, false, 0, 0);
                // Always negative, so every piece starts moving upward.
                movement.vspeed = -(2 + Utility.Randomize(2));
                movement.hspeed = (effect.X - this.self.X) / 25;
                movement.rotateSpeed = 3.0f - Utility.Randomize(6);
                effect.AddAnimator(movement);
                effect.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.01f, effect));
                effect.AddAnimator(new DeleteOffScreen(level, effect));
            }

            AudioManager.PlaySound("EnemyAlgrossDestroyEffect", "sndExplodeBig");
            level.cam.SetShakeAmount(4, 0.02f);
            this.SetScreenFlash(255);
        }

        /// <summary>
        /// Spawns amount spark particles around the top of the shell. Each drifts outward at 2 plus
        /// a random part, away from the shell's center (negated when left of it), slows under
        /// friction 0.1 and floats up under gravity -0.025.
        /// </summary>
        private void CreateHammerEffect(int amount)
        {
            for(int i = 0; i < amount; i++)
            {
                var particle = TextureSprite.CreateSprite(this.level, "Effects\\sprParticle1_2x2_strip13",
                    2, 2, this.self.X + 12 - Utility.Randomize(24),
                    this.self.Y - 8 - Utility.Randomize(64), this.level.layerDictionary["walls"], true);
                particle.AddAnimator(new LightweightAnimator(this.level, particle, 13, 0.18f, false));
                particle.SetScale(1 + Utility.Randomize(1));

                var ani = new ParticleMovement(level, particle);
                ani.vspeed = -Utility.Randomize(1);
                ani.frictionX = 0.1f;
                ani.hspeed = 2 + Utility.Randomize(3);
                ani.gravity = -0.025f;
                if(ani.self.X < this.self.X)
                {
                    ani.hspeed = -ani.hspeed;
                }
                particle.AddAnimator(ani);
                particle.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.01f, particle));
            }
        }
    }
}
