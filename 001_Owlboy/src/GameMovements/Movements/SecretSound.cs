/*
 * Plays a one-time discovery sound when the hero finishes revealing a hidden area. It watches the
 * LayerFadeMovement of the stored sprite named by the fader argument. It fires on the frame that
 * fader completes its fade-out while its latched rectangle index equals rectIndex. Discovery is
 * saved in level.Flags under a key built from the level file name and this sprite's ID, so it
 * fires once while that flag stays set.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class SecretSound : SpriteAnimator
    {
        private bool discovered = false;
        private readonly string faderName;
        private readonly int rectIndex;

        private LayerFadeMovement layerFade;

        readonly string flagName;

        public SecretSound(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Compared with CurrentRectIndex, which is 1-based.
            rectIndex = args.Get<int>("rectIndex");
            faderName = args.Get<string>("fader");

            flagName = level.fileName + "-HiddenArea-" + self.spriteID;
            discovered = level.Flags[flagName] == 1;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // The fader is resolved here, so Update depends on LoadAdditionalContent having run
            // first.
            layerFade = level.storedSprites[faderName].MustGetAnimator<LayerFadeMovement>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!discovered)
            {
                if (layerFade.CurrentRectIndex == rectIndex && layerFade.FadedOut)
                {
                    level.Flags[flagName] = 1;
                    AudioManager.PlaySound("SecretSoundEnteredHiddenArea", "enterHiddenArea");
                    discovered = true;
                }
            }
        }
    }
}
