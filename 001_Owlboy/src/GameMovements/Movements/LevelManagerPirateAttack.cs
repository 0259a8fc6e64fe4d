/*
 * Runs the pirate-attack level: at load it restores doors, prisoners and chopper fights from saved
 * flags and sets up a group of background choppers, and on each update it crossfades two looping
 * music cues. Both cues start in the constructor at -96, and Update then drives their volumes
 * through mainFactor and sneakFactor. When autoFade is on, Update decides whether the main theme
 * fades; SetAutoFade and SetFadeMainTheme let outside callers take over that choice. PauseMusic
 * and StartMusic stop and restart both cues together, and Update sets the volume only of a cue
 * that is playing.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerPirateAttack : LevelManager
    {
        GameCue musicMain;
        GameCue musicSneak;
        /// <summary>
        /// Blend weights between 0 and 1 that Update steps and maps to cue volumes. mainFactor
        /// starts at 1 and sneakFactor at 0, so on the first update the main cue jumps to its full
        /// -32 while the sneak cue starts its climb from -96.
        /// </summary>
        float mainFactor;
        float sneakFactor;
        /// <summary>
        /// fadeMain asks Update to fade the main cue out. While autoFade is on, Update recomputes
        /// fadeMain on every call, which overwrites any value set through SetFadeMainTheme.
        /// </summary>
        bool fadeMain;
        bool autoFade;

        public LevelManagerPirateAttack(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            this.mainFactor = 1.0F;
            // Both cues start at once at -96, and Update raises their volumes from there.
            this.musicMain = new GameCue("musicAdventAttack");
            this.musicMain.Play();
            this.musicMain.SetVolume(-96.0f);
            this.musicSneak = new GameCue("musicAdventAttackSneak");
            this.musicSneak.Play();
            this.musicSneak.SetVolume(-96.0F);
            this.autoFade = true;
        }

        public override void LoadAdditionalContent()
        {
            // Each flag block restores the saved state of one part of the level, closing or
            // opening doors instantly instead of animating them.
            if (level.Flags["PirateAttack\\ClosePreAnneDoors"] == 1)
            {
                HiddenDoorVertical HDV = level.npcList["ChDoor3"].MustGetAnimator<HiddenDoorVertical>();
                HDV.CloseInstantly();
            }
            if (level.Flags["PirateAttack\\CheckChaseBombPuzzleDoor"] == 1)
            {
                HiddenDoorHorizontal HDH = level.GetAnimator<HiddenDoorHorizontal>("chaseBombDoor");
                HDH.CloseInstantly();
            }
            if (level.Flags["PirateAttack\\CloseAnneDoors"] == 1)
            {
                HiddenDoorVertical HDV1 = level.npcList["ChDoor1"].MustGetAnimator<HiddenDoorVertical>();
                HDV1.CloseInstantly();
                HiddenDoorVertical HDV2 = level.npcList["ChDoor2"].MustGetAnimator<HiddenDoorVertical>();
                HDV2.OpenInstantly();
            }
            if (level.Flags["PirateAttack/meetTrappedGuy"] == 1)
            {
                DestroySprite("TrappedGuy");
                DestroySprite("Psst1");
            }

            // Any value other than -1 counts here: the first prisoner is moved to the fixed
            // position (3450, 6961), and its cutscene sprite and TrappedGuy1 are removed.
            if (level.Flags["PirateAttack/freeFirstPrisoner"] != -1)
            {
                DestroySprite("FirstPrisonerCutscene");
                level.npcList["FirstPrisoner"].SetPosition(3450, 6961);
                level.npcList["TrappedGuy1"].destroy();
            }
            // Only between freeing the second prisoner and opening the hangar door, the prisoner
            // is placed at the hero's position and passed to PickUpByHero with two null arguments.
            if (level.Flags["PirateAttack/freeSecondPrisoner"] > 0 && level.Flags["PirateAttack/openHangarDoor"] <= 0)
            {
                var secondPrisoner = level.GetAnimator<SecondPrisoner>("SecondPrisoner");
                secondPrisoner.self.SetPosition(level.hero.Pos);
                secondPrisoner.PickUpByHero(null, null);
            }
            // Once the hangar door flag is positive, the hangar wall is destroyed, all three
            // prisoner sprites are removed and one collision area is cleared.
            if (level.Flags["PirateAttack/openHangarDoor"] > 0)
            {
                level.portedLuaFunctions.DestroyHangarWall();
                DestroySprite("TrappedGuy1");
                DestroySprite("FirstPrisoner");
                DestroySprite("SecondPrisoner");
                level.col.RemoveCollisionArea(224, 423, 224, 434);
            }

            if (level.Flags["ChopperAdventBattleDefeat1"] > 0)
            {
                HiddenDoorHorizontal HDH = level.GetAnimator<HiddenDoorHorizontal>("chaseBombDoor");
                HiddenDoorVertical HDV = level.GetAnimator<HiddenDoorVertical>("ChopperDoor2");
                HDH.CloseInstantly();
                HDV.OpenInstantly();
                DestroySprite("FightRoomChopper1");
            }
            if (level.Flags["PirateAttack/lastChopperbattleOver"] > 0)
            {
                DestroySprite("ChopperFight2Starter");
                DestroySprite("ChopperFight1");
                DestroySprite("FightRoomChopper7");
            }
            // All five show choppers start inactive and fully transparent. Choppers 2, 5 and 4 get
            // progressively darker tints (90, 70, 40) and speed factors of 0.9, 0.8 and 2.4, and
            // chopper 4 also gets its own flight animator.
            this.hideChopper("ForShowChopper3");
            this.hideChopper("ForShowChopper1");
            this.hideChopper("ForShowChopper2");
            TextureSprite chopper2 = this.GetSprite("ForShowChopper2");
            chopper2.GetAnimator<CruisingChopper>().SpeedCoefficient = 0.9F;
            chopper2.Tint = Color.FromNonPremultiplied(90, 90, 90, 255);
            this.hideChopper("ForShowChopper5");
            TextureSprite chopper5 = this.GetSprite("ForShowChopper5");
            chopper5.GetAnimator<CruisingChopper>().SpeedCoefficient = 0.8F;
            chopper5.Tint = Color.FromNonPremultiplied(70, 70, 70, 255);
            this.hideChopper("ForShowChopper4");
            TextureSprite chopper4 = this.GetSprite("ForShowChopper4");
            chopper4.GetAnimator<CruisingChopper>().SpeedCoefficient = 2.4F;
            chopper4.Tint = Color.FromNonPremultiplied(40, 40, 40, 255);
            chopper4.AddAnimator(new ForShowChopper4(this.level, chopper4));
        }

        /// <summary>
        /// Switches the chopper's CruisingChopper off and sets its sprite alpha to 0.
        /// ForShowChopper4 watches for that animator being switched back on.
        /// </summary>
        private void hideChopper(string id)
        {
            CruisingChopper chopper = this.GetAnimator<CruisingChopper>(id);
            chopper.active = false;
            chopper.self.Alpha = 0.0F;
        }

        public void PauseMusic()
        {
            this.musicMain.Stop();
            this.musicSneak.Stop();
        }

        /// <summary>
        /// Only the main cue is checked, so if it is already playing, neither cue is restarted. The
        /// volumes set here are replaced on the next Update, which caps the main cue at -32.
        /// </summary>
        public void StartMusic()
        {
            if (!this.musicMain.IsPlaying())
            {
                this.musicMain.Play();
                this.musicSneak.Play();
                this.musicMain.SetVolume(-12.0F);
                this.musicSneak.SetVolume(0.0F);
            }
        }

        public void StartTensionTrack(int delay)
        {
        }

        public void FadeInTensionTrack(int fadeDelay)
        {
        }

        public void FadeOutTensionTrack()
        {
        }

        public void SetFadeMainTheme(bool f)
        {
            this.fadeMain = f;
        }

        /// <summary>
        /// With autoFade off, fadeMain stays at f, so the main cue fades out or returns only when a
        /// caller says so.
        /// </summary>
        public void SetAutoFade(bool a, bool f)
        {
            this.autoFade = a;
            this.fadeMain = f;
        }

        /// <summary>
        /// With autoFade on, the main theme fades whenever the hero's spin attack is flagged
        /// ineffective or the hero overlaps any defined rectangle of this manager; otherwise it
        /// returns. At 0.01 per update the main factor needs 100 updates to fall from 1 to 0, and
        /// at 0.015 about 67 updates to climb back.
        /// </summary>
        public override void Update(Sprite parent)
        {
            const float fadeIn = 0.015F;
            const float fadeOut = 0.01F;
            if (this.autoFade)
            {
                this.fadeMain = false;
                this.fadeMain = (this.level.heroMove.SpinAttackIneffective);
                if (!this.fadeMain)
                    foreach (Rectangle r2 in this.self.definedRectangles)
                        if (this.level.hero.CollidesWith(r2))
                        {
                            this.fadeMain = true;
                            break;
                        }
            }
            if (this.fadeMain) this.mainFactor = Utility.StepTowards(this.mainFactor, fadeOut, 0.0F);
            else this.mainFactor = Utility.StepTowards(this.mainFactor, fadeIn, 1.0F);
            // sneakFactor only rises, so about 67 updates after load the sneak cue stays at 0 for
            // as long as it plays.
            this.sneakFactor = Utility.StepTowards(this.sneakFactor, fadeIn, 1.0F);
            // LinearTween maps a factor of 1 to -32 and 0 to -96, so a main factor of 0.5 plays at
            // -64. The local fadeMain shadows the field of the same name.
            float fadeMain = Tween.ByFunction(-96.0f, -32f, this.mainFactor, Tween.LinearTween);
            float fadeSneak = Tween.ByFunction(-96.0f, 0f, this.sneakFactor, Tween.LinearTween);
            if (this.musicMain.IsPlaying()) this.musicMain.SetVolume(fadeMain);
            if (this.musicSneak.IsPlaying()) this.musicSneak.SetVolume(fadeSneak);
            base.Update(parent);
        }

        /// <summary>
        /// Takes over the motion of chopper 4. The first time its CruisingChopper is found active,
        /// this animator switches it off again and from then on flies the sprite itself along a
        /// curve.
        /// </summary>
        private class ForShowChopper4 : SpriteAnimator
        {
            private float posX;
            private float posY;
            private float velY;
            private int left;
            /// <summary>
            /// Set once and never cleared here, so the custom flight continues even though
            /// CruisingChopper has been disabled.
            /// </summary>
            private bool m_active;

            public ForShowChopper4(Level level, TextureSprite self) : base(level, self)
            {
            }

            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();
                this.m_active = false;
                // Float copies of the position keep the fractional movement that the int sprite
                // coordinates would drop.
                this.posX = this.self.X;
                this.posY = this.self.Y;
                this.velY = 2.0F;
                this.left = this.self.definedRectangles[0].X;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                CruisingChopper crc = this.self.GetAnimator<CruisingChopper>();
                if (crc.active)
                {
                    this.m_active = true;
                    crc.active = false;
                }
                // Each update moves the sprite 4.8 to the left, and velY drops by 0.02 before it
                // is added. Starting from 2, Y increases for 100 updates, about 99 units in total,
                // over 480 units of leftward travel. After that velY turns negative, and Y falls
                // faster on each update.
                if (this.m_active)
                {
                    this.velY -= 0.02F;
                    this.posX -= 4.8F;
                    this.posY += this.velY;
                    this.self.X = (int)this.posX;
                    this.self.Y = (int)this.posY;
                }
            }
        }
    }
}
