/*
 * Collects per-frame hidden signals from CrateArea and HideCrate instances and turns them into a
 * gradual tint. Signalled sprites step toward gray, while sprites no longer signalled step back to
 * white and leave the hidden set once fully white. At load it hands itself to every registered
 * area and crate; they call SignalHidden during their updates, and this Update consumes and clears
 * those signals. It also switches the hero's spin attack off while the hero is signalled.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CrateAreaManager : SpriteAnimator
    {
        private readonly FastClearList<Sprite> spritesToHide;
        private readonly FastClearList<Sprite> toRemove;
        private readonly List<Sprite> hiddenSprites;

        public CrateAreaManager(Level level, TextureSprite self) : base(level, self)
        {
            spritesToHide = new FastClearList<Sprite>();
            toRemove = new FastClearList<Sprite>();
            hiddenSprites = new List<Sprite>();

            // Kept updating off screen so tints still fade back and pending signals are still
            // cleared.
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            List<CrateArea> crateAreas = level.Interactors.Are<CrateArea>();

            foreach (CrateArea crateArea in crateAreas)
            {
                crateArea.SetManager(this);
            }

            List<HideCrate> hideCrates = level.Interactors.Are<HideCrate>();

            foreach (HideCrate hideCrate in hideCrates)
            {
                hideCrate.SetManager(this);
            }
        }

        /// <summary>
        /// Stays true while a sprite fades back to white, not only while it is inside an area.
        /// </summary>
        public bool IsHidden(Sprite sprite)
        {
            return hiddenSprites.Contains(sprite);
        }

        public void SignalHidden(Sprite sprite)
        {
            spritesToHide.Add(sprite);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            // Reset on every update and set again below only if the hero was signalled since the
            // last update.
            level.heroMove.SpinAttackIneffective = false;

            foreach (Sprite spriteToHide in spritesToHide)
            {
                // A sprite signalled by two areas in the same frame appears twice in the list and
                // is stepped twice.
                StepTintTowards(spriteToHide, Color.FromNonPremultiplied(130, 130, 130, 255));

                if (!hiddenSprites.Contains(spriteToHide))
                {
                    hiddenSprites.Add(spriteToHide);
                }

                if (spriteToHide == level.hero)
                {
                    level.heroMove.SpinAttackIneffective = true;
                }
            }

            foreach (Sprite hiddenSprite in hiddenSprites)
            {
                if (!spritesToHide.Contains(hiddenSprite))
                {
                    StepTintTowards(hiddenSprite, Color.White);

                    // Removal is collected in toRemove and applied after the loop, because
                    // hiddenSprites is being enumerated here.
                    if (hiddenSprite.Tint == Color.White)
                    {
                        toRemove.Add(hiddenSprite);
                    }
                }
            }

            foreach (Sprite removeSprite in toRemove)
            {
                hiddenSprites.Remove(removeSprite);
            }

            toRemove.Clear();
            spritesToHide.Clear();
        }

        private void StepTintTowards(Sprite spr, Color color)
        {
            spr.Tint = Utility.StepTowards(spr.Tint, 10, color);

            Option<PickUpNPC> pickUpNPC = spr.TryGetAnimator<PickUpNPC>();
            if (pickUpNPC.HasValue)
            {
                // A carried gunner's parts are separate sprites, so they get the body's tint to
                // match it.
                foreach (TextureSprite textureSprite in pickUpNPC.Value.GunnerParts)
                {
                    textureSprite.Tint = spr.Tint;
                }
            }
        }
    }
}
