/*
 * Builds a stationary set piece from the owner sprite's defined rectangles. Each rectangle is
 * parsed to a point, and LoadAdditionalContent places one sprite from GetSprite at each point on
 * the owner's layer.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PlaceAtRectanglesSetPiece : SetPiece
    {
        private readonly Point[] points;

        private List<Sprite> pieces;

        public PlaceAtRectanglesSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            this.points = this.self.definedRectangles.Select(r => Parse.ToPoint(r)).ToArray();
            Stationary = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            this.pieces = new List<Sprite>();
            foreach (Point p in this.points)
            {
                TextureSprite spr = this.GetSprite();
                spr.SetPosition(p);
                spr.Layer = this.self.Layer;

                this.pieces.Add(spr);
            }
        }

        /// <summary>
        /// Indexes pieces in defined-rectangle order. pieces is null until LoadAdditionalContent
        /// runs, so reading earlier throws NullReferenceException.
        /// </summary>
        public Sprite this[int index]
        {
            get
            {
                return this.pieces[index];
            }
        }
    }
}
