/*
 * Drives a breakable relic that the mechanic opens in four hammer strikes; each strike moves the
 * relic up one animation slot, flashes the screen white, raises the ambience and sprays particles.
 * Update first fades any flash, then waits for the gunner sprite to touch the relic and caches its
 * MechanicMovement. From then on it watches the mechanic's HammerDown animation: frame 4 plays the
 * wield sound and frame 13 lands a strike. Between swings the mechanic's animator is paused by a
 * cooldown that Update counts down and SetHammerCooldown can restart. LoadAdditionalContent must
 * run before the first strike, because strikes retune the AudioDistanceArea it looks up, and
 * SetHammerEvent replaces the code's own swing trigger with a cutscene and an ending event.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class RelicMovement : SpriteAnimator
    {
        /// <summary>
        /// Animation slots of the relic. Order matters because each strike moves to
        /// CurrentAnimation + 1, so Idle leads through the three strike strips to Explode, and any
        /// slot below Explode still accepts a strike.
        /// </summary>
        enum RelicAnims
        {
            Idle,
            Strike1,
            Strike2,
            Strike3,
            Explode
        }

        /// <summary>
        /// Slots of the mechanic's animations (AnimationCreator.CreateMechanicAnims): the looping
        /// 15-frame "hammer" swing and "stopHammer", which returns him to idle.
        /// </summary>
        enum MechanicAnimType
        {
            HammerDown = 11,
            HammerRelicEnd = 12
        }

        /// <summary>
        /// The relic's own animator. The final strike pauses it, and it resumes once the white
        /// flash has started to fade.
        /// </summary>
        TextureSpriteAnimator anims;
        /// <summary>
        /// Mechanic cached on first contact with the gunner sprite. Once set it is never looked up
        /// again, and every later step reads its Animator.
        /// </summary>
        MechanicMovement geddyMovement;
        /// <summary>
        /// Edge guard so that frames 4 and 13 of the swing each act once, even if a frame spans
        /// several updates. Any other frame clears it.
        /// </summary>
        bool hammered;

        /// <summary>
        /// Ambience emitter taken from the NPC keyed by audioName. It is null after the final
        /// strike.
        /// </summary>
        AudioDistanceArea audioArea;
        string audioName;
        /// <summary>
        /// Number of the next strike, 1 to 4. It stays in step with the relic animation index.
        /// </summary>
        int currentSoundId = 1;

        /// <summary>
        /// Updates the flash holds at full alpha before fading. Only the final strike sets it.
        /// </summary>
        int backbufferFadeDelay;

        /// <summary>
        /// Current flash alpha, 0 to 255. Strikes 1 to 3 fade at 5 per update: strike 1 sets 64,
        /// which falls 64, 59, ..., 4 and is then clamped to 0, so it lasts 13 updates. The final
        /// strike lowers the step to 1.
        /// </summary>
        int backBufferColorAlpha;
        int backBufferAlphaPerStep = 5;

        Color backbufferColor;

        /// <summary>
        /// Updates left until the paused mechanic animator resumes. 0 means nothing is pending. -1
        /// is never counted down or rearmed, so the animator stays paused until SetHammerCooldown
        /// sets a positive count.
        /// </summary>
        int hammerCooldown;

        string eventName;

        TextureSprite sprFlash;
        /// <summary>
        /// Counts updates after the explosion while the relic is close to the view, and paces the
        /// trickle of particles.
        /// </summary>
        int persistentTimer;

        public RelicMovement(Level level, TextureSprite self, string audioName) : base(level, self)
        {
            // Strips are listed in RelicAnims order, so each animation index picks its own
            // texture.
            var path = "Misc\\Relic\\";
            var textures = new List<string>();
            textures.Add(path + "spr_Relic_67x70");
            textures.Add(path + "sprRelicStrike1_67x70_strip5");
            textures.Add(path + "sprRelicStrike2_67x70_strip5");
            textures.Add(path + "sprRelicStrike3_67x70_strip6");
            textures.Add(path + "sprRelicBreak_67x70_strip14");
            self.SetNewTexture(67, 70, textures);

            // The frame counts passed below (1, 5, 5, 6, 14) match the strip suffixes of the
            // textures above.
            anims = new TextureSpriteAnimator(_spriteHandler, 5);
            anims.setAnimationDetails((int)RelicAnims.Idle,     1, -1, 0, 0.12f);
            anims.setAnimationDetails((int)RelicAnims.Strike1,  5,  0, 0, 0.12f);
            anims.setAnimationDetails((int)RelicAnims.Strike2,  5,  0, 0, 0.12f);
            anims.setAnimationDetails((int)RelicAnims.Strike3,  6,  0, 0, 0.12f);
            anims.setAnimationDetails((int)RelicAnims.Explode, 14,  0, 0, 0.12f);
            anims.active = true;
            self.AddAnimator(anims);

            sprFlash = new TextureSprite( _spriteHandler, "spr_whitePixel_2x2", 2, 2);
            sprFlash.LoadTexture();
            sprFlash.AddToLayer(level.spriteLayer);

            this.audioName = audioName;

            // White with zero alpha. Only the alpha changes later, so the flash is always white.
            backbufferColor = new Color(255, 255, 255, 0);

            // Registers the events that the first strike and, in GDC mode, the final strike start.
            if (level.fileName == "DungeonVellie")
            {
                AddEvent("DungeonVellie\\relicThereIsSomethingInside");
                AddEvent("GDC\\StartTrailer");
            }
        }

        public override void LoadAdditionalContent()
        {
            // audioName serves as the npcList key of the NPC whose AudioDistanceArea the strikes
            // retune. A strike needs this lookup to have found that animator.
            var pinkGeddy = level.npcList[audioName];
            audioArea = (pinkGeddy.GetAnimator("AudioDistanceArea") as AudioDistanceArea);

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Stores the event and registers it with the level. A non-null name makes first contact
        /// open a cutscene, stops Update from starting the swing on its own, and starts this event
        /// when the relic explodes outside GDC mode.
        /// </summary>
        public void SetHammerEvent(string eventName)
        {
            this.eventName = eventName;
            LevelCreator.AddEvent(level, eventName);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Fades the flash. It holds for backbufferFadeDelay updates, then drops by
                // backBufferAlphaPerStep. The colour and fade amount are pushed to the game frame
                // on every update while any alpha remains. After the final strike this means 120
                // updates at 255, then 255 more updates at 1 each.
                if (backBufferColorAlpha > 0)
                {
                    if (backbufferFadeDelay > 0)
                    {
                        backbufferFadeDelay -= 1;
                    }
                    else
                    {
                        backBufferColorAlpha -= backBufferAlphaPerStep;
                        backBufferColorAlpha = Utility.Clamp(backBufferColorAlpha, 0, 255);
                    }

                    backbufferColor.A = (byte)backBufferColorAlpha;

                    level.MainGameFrame.BackBufferColor = backbufferColor;
                    level.MainGameFrame.ScreenFade = backBufferColorAlpha;
                }

                // Only the final strike pauses the relic animator, so this runs once. After 120
                // held updates and six steps of 1 (255 down to 249), the Explode animation resumes
                // and 100 particles are scattered across the camera's view rectangle.
                if (!anims.active && backBufferColorAlpha < 250)
                {
                    anims.active = true;

                    var layer = level.layerDictionary["backdropLayer"];

                    var rect = level.cam.GetViewRect();

                    for (int i = 0; i < 100; i++)
                    {
                        var tex = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, rect.Left + Utility.Randomize(rect.Width), rect.Top + Utility.Randomize(rect.Height), layer, true);

                        var effAnim = new LightweightAnimator(level, tex, 13, 0.18f, false, true);
                        // A random start frame keeps the particles from animating in sync.
                        effAnim.CurrentFrame = Utility.Randomize(13);
                        tex.AddAnimator(effAnim);
                        tex.SetScale(1 + Utility.Randomize(1));

                        var move = new ParticleMovement(level, tex);
                        move.vspeed = -Utility.Randomize(1);
                        move.frictionX = 0;
                        move.hspeed = 0;
                        move.gravity = -1.001f - Utility.Randomize(0.002f);
                        move.vspeedMax = 0.5f + Utility.Randomize(0.5f);

                        tex.AddAnimator(move);

                        tex.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.002f, tex));
                    }
                }

                // Once the relic is on Explode, no contact checks, swings or strikes are handled
                // any more.
                if (anims.CurrentAnimation != (int)RelicAnims.Explode)
                {
                    if (geddyMovement == null)
                    {
                        // The first time the gunner sprite overlaps the relic, its
                        // MechanicMovement is cached. A gunner without one leaves geddyMovement
                        // null, and the check repeats on the next update.
                        if (level.sprGunner != null && level.sprGunner.collisionRect.Intersects(self.collisionRect))
                        {
                            var mech = level.sprGunner.GetAnimator<MechanicMovement>();
                            if (mech != null)
                            {
                                geddyMovement = mech;

                                // With an event set and the mechanic active, this takes over the
                                // mechanic's animation, shows cutscene bars, blocks hero input and
                                // points the camera at the relic. The bars and the input block
                                // both use the request key "cutscene".
                                if (geddyMovement.active && eventName != null)
                                {
                                    geddyMovement.overrideAnimationActivity = true;

                                    level.CutsceneManager.RequestCutsceneBars("cutscene");
                                    level.heroMove.InputDisabled.AddRequest("cutscene");
                                    level.cam.setTarget(self);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Counts down the pause between swings and resumes the mechanic's animator
                        // at zero. A value of -1 is not positive, so it skips this.
                        if (hammerCooldown > 0)
                        {
                            hammerCooldown--;
                            if (hammerCooldown <= 0)
                            {
                                hammerCooldown = 0;
                                geddyMovement.Animator.active = true;
                            }
                        }

                        if (geddyMovement.Animator.CurrentAnimation == (int)MechanicAnimType.HammerDown)
                        {
                            // At the end of each swing loop the mechanic's animator is paused. A
                            // 100-update cooldown is armed unless the cooldown is -1, in which
                            // case the pause lasts until SetHammerCooldown is called.
                            if (geddyMovement.Animator.justLooped)
                            {
                                geddyMovement.Animator.justLooped = false;
                                geddyMovement.Animator.active = false;
                                if (hammerCooldown != -1)
                                {
                                    hammerCooldown = 100;
                                }
                            }

                            // Frame 13 is the impact. It advances the relic one slot and applies
                            // the effects for the current strike number.
                            if (geddyMovement.Animator.CurrentFrame == 13)
                            {
                                if (!hammered && anims.CurrentAnimation < (int)RelicAnims.Explode)
                                {
                                    anims.setAnimation(anims.CurrentAnimation + 1);

                                    hammered = true;

                                    AudioManager.PlaySound("RelicHammered", "hammerRelic");

                                    // Strike n sets the flash alpha to 64 times n (64, 128, 192),
                                    // capped at 255 on the fourth. Each strike also steps the
                                    // ambience up and sprays more particles (15, 25, 35).
                                    switch(currentSoundId)
                                    {
                                        case 1:
                                            backBufferColorAlpha = 64;
                                            audioArea.ChangeSound("ambienceRelic2");
                                            audioArea.PlayAtVolume(6);
                                            StartEvent("DungeonVellie\\relicThereIsSomethingInside");
                                            
                                            // After the first strike the cooldown is set to -1, so
                                            // the mechanic stays paused after this swing until
                                            // SetHammerCooldown is called, presumably by the event
                                            // just started.
                                            hammerCooldown = -1;
                                            CreateHammerEffect(15);

                                            break;
                                        case 2:
                                            backBufferColorAlpha = 128;
                                            audioArea.ChangeSound("ambienceRelic3");
                                            audioArea.PlayAtVolume(6);

                                            CreateHammerEffect(25);
                                            break;

                                        case 3:
                                            backBufferColorAlpha = 192;
                                            audioArea.ChangeSound("ambienceRelic4");
                                            audioArea.PlayAtVolume(6);

                                            CreateHammerEffect(35);
                                            break;

                                        // On the final strike the screen goes full white and holds
                                        // for 120 updates. The relic animator is paused until the
                                        // fade passes below 250, the fade slows to 1 per update,
                                        // and the ambience emitter is removed.
                                        case 4:
                                            backBufferColorAlpha = 255;
                                            backbufferFadeDelay = 2 * 60;
                                             anims.active = false;
                                            backBufferAlphaPerStep = 1;

                                            audioArea.StopSoundAndDestroy();
                                            audioArea = null;

                                            // In GDC mode all audio and music is cut and the
                                            // trailer event takes over. The explosion sound below
                                            // still plays.
                                            if(GameInfo.Options.GDCMode)
                                            {
                                                AudioManager.StopAllSounds();
                                                AudioManager.StopMusic();
                                                StartEvent("GDC\\StartTrailer");
                                            }


                                            AudioManager.PlaySound("RelicExplode", "sndExplosionSmall");
                                            break;
                                    };

                                    // After strike n this holds n + 1 while the relic sits on slot
                                    // n.
                                    currentSoundId++;

                                    // When Explode is reached without an event, the mechanic is
                                    // sent to HammerRelicEnd and gets its own animation control
                                    // back. With an event, that event starts, except in GDC mode,
                                    // where the trailer has already started.
                                    if (anims.CurrentAnimation == (int)RelicAnims.Explode)
                                    {
                                        if (eventName == null)
                                        {
                                            geddyMovement.Animator.setAnimation((int)MechanicAnimType.HammerRelicEnd);
                                            geddyMovement.overrideAnimationActivity = false;
                                        }
                                        else if (!GameInfo.Options.GDCMode)
                                        {
                                            StartEvent(eventName);
                                        }
                                    }
                                }
                            }
                            else if (geddyMovement.Animator.CurrentFrame == 4)
                            {
                                // Frame 4 is the wind-up. The flag limits the wield sound to once
                                // per swing, and frames other than 4 and 13 clear the flag so that
                                // frame 13 can fire afterwards.
                                if (!hammered)
                                {
                                    hammered = true;

                                    AudioManager.PlaySound("RelicWieldHammer", "sndMechanicWieldHammer");
                                }
                            }
                            else
                            {
                                hammered = false;
                            }
                        }
                        else if (eventName == null)
                        {
                            // Without an event, the code starts the swing itself whenever the
                            // mechanic's Gravity reports collision[3] and the mechanic's sprite
                            // overlaps the relic.
                            if (geddyMovement.Gravity.collision[3] && geddyMovement.self.collisionRect.Intersects(self.collisionRect))
                            {
                                geddyMovement.Animator.setAnimation((int)MechanicAnimType.HammerDown);
                            }
                        }
                    }
                }
            }

            // After the explosion, while the camera is close, one particle rises from the relic
            // every 25 updates. This runs even when the animator is inactive, and the timer only
            // advances while the relic is in view.
            if ((anims.CurrentAnimation == (int)RelicAnims.Explode) && level.cam.IsCloseWithinView(self.X, self.Y))
            {
                persistentTimer += 1;

                if ((persistentTimer % 25) == 0)
                {
                    var layer = level.layerDictionary["backdropLayer"];
                    var tex = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, self.X + 12 - Utility.Randomize(24), self.Y - 8, layer, true);

                    var effAnim = new LightweightAnimator(level, tex, 13, 0.18f, false, true);
                    tex.AddAnimator(effAnim);
                    tex.SetScale(1 + Utility.Randomize(1));

                    var move = new ParticleMovement(level, tex);
                    move.vspeed = 0;
                    move.frictionX = 0;
                    move.hspeed = 0;
                    move.gravity = -0.002f;
                    move.vspeedMax = 0.5f;

                    if (move.self.X < self.X)
                        move.hspeed = -move.hspeed;

                    tex.AddAnimator(move);

                    tex.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.002f, tex));
                }
            }

            base.Update(parent);
        }

        /// <summary>
        /// Sets the countdown that Update reads. A positive value resumes the paused mechanic after
        /// that many updates, and within this class it is the only way past the -1 set by the first
        /// strike.
        /// </summary>
        public void SetHammerCooldown(int hammerCooldown)
        {
            this.hammerCooldown = hammerCooldown;
        }

        /// <summary>
        /// Sprays amount particles from around and above the relic on the wall layer. Each one is
        /// pushed away from the relic's X at a speed of 2 plus a random extra, so particles spawned
        /// to the left fly left.
        /// </summary>
        void CreateHammerEffect(int amount)
        {
            var layer = level.layerDictionary["wallLayer"];
            for (int i = 0; i < amount; i++)
            {
                var tex = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, self.X + 12 - Utility.Randomize(24), self.Y - 8 - Utility.Randomize(64), layer, true);

                var effAnim = new LightweightAnimator(level, tex, 13, 0.18f, false, true);
                tex.AddAnimator(effAnim);
                tex.SetScale(1 + Utility.Randomize(1));

                var move = new ParticleMovement(level, tex);
                move.vspeed = - Utility.Randomize(1);
                move.frictionX = 0.1f;
                move.hspeed = 2 + Utility.Randomize(3);
                move.gravity = -0.025f;

                if(move.self.X < self.X)
                    move.hspeed = -move.hspeed;

                tex.AddAnimator(move);

                tex.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.01f, tex));
            }
        }
    }
}
