using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;


namespace Owlboy.GameMovements.Movements {

	/// <summary>
	/// This is basically a very specific movement to make the big zoomout island scene to work.
	/// Uses one pointofFocus to show the large island, when it comes to the rock starting to fall down.
	/// Uses points to tell when to zoom in again to 65% 
	/// </summary>
	public class IslandCameraManager : SpriteAnimator {
		PointOfFocus focusPoint;
		List<Point> points; //The points of interest where the camerafocus should be changed in sequence.
		Rectangle insideRect; //The specific rect that covers the EXACT viewing area of the large island

		public IslandCameraManager(Level level, TextureSprite self) : base(level, self) {
			active = false;
		}	

		public override void Update(Sprite parent) {
			base.Update(parent);
			// Does nothing until activated, and also while a cutscene is playing.
			if (!active || level.CutsceneIsPlaying) return;

			TextureSprite followed = level.hero;
			if (insideRect.Intersects(followed.collisionRect)) {
				Point? changePoint = null;
				// The first point in the list that lies to the right of the hero is the one
				// used. The chosen focus is the point after it, or the point
				// itself when it is the last one.
				for (int i = 0; i < points.Count; i++) {
					var p = points[i];
					if (followed.X < p.X) {
						if (i + 1 < points.Count) {
							changePoint = points[i + 1];
						}
						else {
							changePoint = points[i];
						}
						break;
					}
				}
				if (changePoint != null) {
					focusPoint.sprite.SetPosition(changePoint.Value);
					focusPoint.isActive = true;
				}
			}
			else {
				// Leaving the island's rectangle releases the camera focus.
				if (focusPoint.isActive)
					focusPoint.isActive = false;
			}
		}
		private List<Point> GetFocusPoints(IEnumerable<Rectangle> rects) {
			return rects.Select(rect => new Point(rect.X, rect.Y)).ToList();
		}
	}
}
