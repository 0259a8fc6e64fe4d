/*
 * Holds a route built from the sprite's defined rectangles, each turned into a point, and throws
 * if there are none. NextPoint hands out the points in order and returns an empty Option after the
 * last one, which CargoGawk reads as the end of the route. Begin and Reset both rewind to the
 * start.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class Path : SpriteAnimator {
        private readonly List<Point> points;
        private int position;

        public Path(Level level, TextureSprite self) : base(level, self) {
            if (self.definedRectangles == null || self.definedRectangles.Count == 0) {
                throw new ArgumentException("Needs defined rectangles for building a path.");
            }
            points = new List<Point>();
            for (var i = 0; i < self.definedRectangles.Count; i++) {
                var rect = self.definedRectangles[i];
                points.Add(rect.ToPoint());
            }
            level.AddToNpcList(self);
        }

        public void Begin() {
            position = 0;
        }

        public Option<Point> NextPoint() {
            var next = points.GetMaybe(position);
            position++;
            return next;
        }

        public void Reset() {
            position = 0;
        }
    }
}
