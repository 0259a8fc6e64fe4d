/*
 * Replaces the hero's step, land, kickoff, jump and spin sounds and the step volume while the hero
 * is inside this sprite's defined rectangles, and puts back fixed defaults when the hero leaves.
 * The constructor picks a sound set from args[0]; LoadAdditionalContent handles a hero already
 * inside when content loads, and Update, while active, applies the set on entry and restores the
 * defaults on exit, with isInside remembering which side the hero is on.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    class FootstepChecker : SpriteAnimator
    {
        /// <summary>
        /// Step names restored on exit; they are the same six names the "rock" and unknown-surface
        /// cases build in a loop.
        /// </summary>
        public static readonly string[] origStepSounds = new string[] { "step1", "step2", "step3", "step4", "step5", "step6" };
        bool isInside = false;

        string[] _stepSounds;
        string landSound, kickoffSound, jumpSound, spinSound;
        float volume;

        public FootstepChecker(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // Set so the zone is still updated while its sprite is off screen, letting an exit be
            // noticed away from view.
            self.UpdateOffscreen = true;
            volume = -12;
            landSound = "sndOtusLand";
            kickoffSound = "kickoff";
            jumpSound = "sndOtusJump";
            spinSound = "sndSpinAttack";
            // args must hold at least one element; any name not listed, like "rock", gives "step1"
            // to "step6", and only "duct" and "echo" change the land or kickoff sounds or the -12
            // volume.
            switch (args[0])
            {
                case "grass":
                    _stepSounds = new string[3];
                    _stepSounds[0] = "sndStepGrass01";
                    _stepSounds[1] = "sndStepGrass02";
                    _stepSounds[2] = "sndStepGrass03";
                    break;
                case "snow":
                    _stepSounds = new string[3];
                    _stepSounds[0] = "sndStepSnow01";
                    _stepSounds[1] = "sndStepSnow02";
                    _stepSounds[2] = "sndStepSnow03";
                    break;
                case "rock":
                    _stepSounds = new string[6];
                    for (int i = 0; i < 6; i++)
                    {
                        _stepSounds[i] = ("step" + (i + 1).ToString());
                    }
                    break;
                case "duct":
                    _stepSounds = new string[] { "steppMetal1", "steppMetal2", "steppMetal3" };
                    landSound = "stepMetalsurface";
                    kickoffSound = "steppMetal1";
                    volume = 6;
                    break;
                // Echo has a single step sound, so every step gets the same name.
                case "echo":
                    _stepSounds = new string[1] { "step1Echo" };
                    landSound = "sndOtusLandEcho";
                    kickoffSound = "kickoffEcho";
                    jumpSound = "sndOtusJumpEcho";
                    spinSound = "sndSpinAttackEcho";
                    volume = -4;
                    break;
                default:
                    _stepSounds = new string[6];
                    for (int i = 0; i < 6; i++)
                    {
                        _stepSounds[i] = ("step" + (i + 1).ToString());
                    }
                    break;
            }
        }

        public override void LoadAdditionalContent()
        {
            foreach (var rect in self.definedRectangles)
            {
                if (rect.Intersects(level.hero.collisionRect))
                {
                    isInside = true;
                    level.heroMove.SetStepSoundVolume(volume);
                    level.heroMove.SetStepSounds(_stepSounds, landSound, kickoffSound, jumpSound, spinSound);
                    break;
                }
            }
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (!isInside)
                {
                    foreach (var rect in self.definedRectangles)
                    {
                        if (rect.Intersects(level.hero.collisionRect))
                        {
                            isInside = true;
                            level.heroMove.SetStepSoundVolume(volume);
                            level.heroMove.SetStepSounds(_stepSounds, landSound, kickoffSound, jumpSound, spinSound);
                            break;
                        }
                    }
                }
                else
                {
                    // Every rectangle is tested with no early exit; the hero counts as outside
                    // only when none of them touches its collision rectangle.
                    var outside = true;
                    foreach (var rect in self.definedRectangles)
                    {
                        if (rect.Intersects(level.hero.collisionRect))
                        {
                            outside = false;
                        }
                    }
                    if (outside)
                    {
                        isInside = false;
                        // Restores the same literal names the constructor starts from, but sets
                        // the volume to -99 rather than the -12 default used here.
                        level.heroMove.SetStepSounds(origStepSounds, "sndOtusLand", "kickoff", "sndOtusJump", "sndSpinAttack");
                        level.heroMove.SetStepSoundVolume(-99);
                    }
                }
            }
        }
    }
}
