/*
 * Ties a hiding spot's rectangles to one named pirate. The level-built constructor reads an
 * optional pirate name and the sprite's defined rectangles, then registers the spot with the
 * level's interactors. LoadAdditionalContent resolves that name to the pirate's movement, and
 * MakeVisibleToPirate hands the rectangles to it. Without a pirate name nothing is resolved, and
 * MakeVisibleToPirate does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class HidingSpot : SpriteAnimator
    {
        public HidingSpot(Level level,
                          TextureSprite self,
                          Arguments args)
            : base(level, self)
        {
            maybePirateName = args.GetMaybe<string>("pirate");

            rects = self.definedRectangles.ToList();

            level.AddToInteractors(this);
        }

        /// <summary>
        /// Unlike the constructor above, this one does not register the spot with the level's
        /// interactors.
        /// </summary>
        public HidingSpot(Level level, TextureSprite self, string pirateName, List<Rectangle> rects) : base(level, self)
        {
            this.rects = rects;
            this.maybePirateName = pirateName;
        }

        private readonly List<Rectangle> rects;

        private readonly Option<string> maybePirateName;
        private Option<PirateMinionMovement> pirate;
        public override void LoadAdditionalContent()
        {
            if (maybePirateName.HasValue)
            {
                var pirateName = maybePirateName.Value;
                var pirateSprite = level.storedSprites[pirateName];
                pirate = pirateSprite
                         .MustGetAnimator<PirateMinionMovement>();
            }
        }

        public void MakeVisibleToPirate()
        {
            pirate.Try(p => p.AddVisibleRects(rects));
        }
    }
}
