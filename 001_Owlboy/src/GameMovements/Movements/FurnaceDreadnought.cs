/*
 * Runs a furnace set piece through a series of public calls. StartRumble starts a looping cue
 * whose volume rises each tick. IncreaseFurnaceSpeed raises the cue's pitch and changes the speed
 * of animation 1. StartBlowUp makes the sprite jitter sideways with a growing amplitude. Explode
 * stops the cue, spawns 50 explosions and starts a white screen flash. FadeFlash ends the flash,
 * then shows the fires and activates the pipes added through RegisterFire and RegisterFirePipe.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class FurnaceDreadnought : SpriteAnimator
    {
        GameCue rumbleCue;
        float rumblePitch;

        bool isBlowUp;

        bool isOnFire;
        float offsetX;

        bool flash;
        float flashFactor;

        ShakerMovement shakeMove;
        List<FurnaceFire> fireList;
        List<FirePipe> firePipeList;

        int fireActiveDelay;

        float furnaceSpeed = 0.12f;

        public FurnaceDreadnought(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2);
            self.DefineAnimation(6, -1, 0, 0.12f);
            self.DefineAnimation(6, -1, 0, 0.12f);

            rumbleCue = new GameCue("rumbleLoop");

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            fireList = new List<FurnaceFire>();
            firePipeList = new List<FirePipe>();

            AddEvent("Dreadnaught\\alphonseCrash");
            // Prepares 100 small explosions; Explode creates 50 of them in one call.
            level.effects.PrepareSmallExplosions(100);
        }

        public override void LoadAdditionalContent()
        {
            // When the flag reads 1, the hue area, flicker manager and doors are set directly. A
            // fireActiveDelay of 1 makes the first Update call FadeFlash, so Explode never plays.
            if (level.Flags["Dreadnaught\\alphonseCrash"] == 1)
            {
                var destroyedFarm = level.npcList["HueAreaFurnace"].MustGetAnimator<HueShaderArea>();
                destroyedFarm.SetFade(false);
                destroyedFarm.SetPermanent();

                var flickerMan = level.npcList["FlickerManager"].MustGetAnimator<HeatFlickerDreadnaughtManager>();
                flickerMan.StartFlicker();

                level.npcList["SecurityDoor4"].MustGetAnimator<SecurityDoor>().Close();
                level.npcList["SecurityDoor1"].MustGetAnimator<SecurityDoor>().Close();
                level.npcList["SecurityDoor2"].MustGetAnimator<SecurityDoor>().Open();

                fireActiveDelay = 1;
                // Keeps this sprite updating off screen until the delayed FadeFlash in Update has
                // run and cleared the flag.
                self.UpdateOffscreen = true;
                AudioManager.PlaySound("dreadface", "DreadnoughtEscape");
            }
            base.LoadAdditionalContent();
        }

        public void StartRumble()
        {
            rumbleCue.Play();
            // The volume starts at -16, and Update raises it by 0.2 per tick while the cue plays.
            rumbleCue.SetVolume(-16);
        }

        public void IncreaseFurnaceSpeed()
        {
            rumblePitch += 0.2f;
            rumbleCue.SetPitch(rumblePitch);

            // Each call adds 0.2 to the pitch and lowers the value passed for animation 1 by 0.02,
            // giving 0.12, then 0.10, then 0.08. Once the pitch reaches 0.6, every call also
            // shakes the sprite and plays the break sound.
            furnaceSpeed -= 0.02f;
            self.Animator.setAnimationSpeed(1, furnaceSpeed);
            if (rumblePitch >= 0.6f)
            {
                shakeMove.SetShake(3, 0f);
                AudioManager.PlaySound("FurnaceDreadnoughtIncreaseFurnaceSpeed", "break");
            }
        }

        public void Explode()
        {
            rumbleCue.Stop();

            AudioManager.PlaySound("FurnaceDreadnoughtExplode", "sndExplodeBig", 6f);

            level.cam.SetWildShake(32, 0.25f, 3);
            // Switches to animation 0 at 0.06.
            self.Animator.setAnimation(0);
            self.Animator.setAnimationSpeed(0, 0.06f);
            for (int i = 0; i < 50; i++)
            {
                level.effects.CreateSmallExplosion(Utility.RandomPos(level.cam.ViewRect), self.Layer);
            }
            flash = true;

            // Turning off isBlowUp stops the jitter, and zeroing offsetX puts the sprite back at
            // rest.
            isBlowUp = false;
            self.offsetX = 0;
        }

        public void StartBlowUp()
        {
            isBlowUp = true;

        }

        public void FadeFlash()
        {
            flash = false;
            isOnFire = true;
            foreach (var fire in fireList)
            {
                fire.self.Visible = true;
            }
            foreach (var pipe in firePipeList)
            {
                pipe.active = true;
            }
        }

        public void RegisterFire(FurnaceFire fire)
        {
            fireList.Add(fire);
        }

        public void RegisterFirePipe(FirePipe pipe)
        {
            firePipeList.Add(pipe);
        }

        public void SetAlphonseMode(bool a)
        {
            foreach (var pipe in firePipeList)
            {
                pipe.SetAlphonseMode(a);
            }
        }

        public override void Update(Sprite parent)
        {
            if (fireActiveDelay > 0)
            {
                fireActiveDelay--;
                if (fireActiveDelay <= 0)
                {
                    // The flag set at load is cleared before FadeFlash shows the fires.
                    self.UpdateOffscreen = false;
                    FadeFlash();
                }
            }

            if (rumbleCue.IsPlaying())
            {
                rumbleCue.IncreaseVolume(0.2f);
            }

            if (isBlowUp)
            {
                rumblePitch = Utility.StepTowards(rumblePitch, 0.001f, 1f);
                furnaceSpeed = Utility.StepTowards(furnaceSpeed, 0.001f, 0f);
                // The jitter amplitude grows by 0.025 per tick up to 24, which takes 960 ticks.
                offsetX = Utility.StepTowards(offsetX, 0.025f, 24f);

                // Every second tick the offset flips to the opposite side. Casting to int
                // truncates, so below an amplitude of 1 (the first 40 ticks) it stays at 0. After
                // that it alternates, for example -1, 1, -1.
                if (level.ticks % 2 == 0)
                {
                    if (self.offsetX < 0)
                    {
                        self.offsetX = (int)offsetX;
                    }
                    else
                    {
                        self.offsetX = (int)-offsetX;
                    }
                }
            }

            // While flashing, the fade rises by 0.05 per tick, reaching full white in 20 ticks,
            // then holds at 0xFF. After FadeFlash clears the flag, it falls by 0.01 per tick over
            // 100 ticks and is reset at zero.
            if(flash)
            {
                if(flashFactor >= 1)
                {
                    level.MainGameFrame.ScreenFade = 0xFF;
                    level.MainGameFrame.backBufferColorFadePerStep = 0;
                }
                else
                {
                    flashFactor = Utility.StepTowards(flashFactor, 0.05f, 1f);
                    level.MainGameFrame.BackBufferColor = Color.White;
                    level.MainGameFrame.ScreenFade = (byte)(0xFF * flashFactor);
                }
            }
            else if(flashFactor > 0f)
            {
                flashFactor = Utility.StepTowards(flashFactor, 0.01f, 0f);
                level.MainGameFrame.BackBufferColor = Color.White;
                level.MainGameFrame.ScreenFade = (byte)(0xFF * flashFactor);

                if(flashFactor <= 0f)
                {
                    level.MainGameFrame.ScreenFade = 0;
                    level.MainGameFrame.backBufferColorFadePerStep = 0;
                }
            }

            base.Update(parent);
        }
    }
}
