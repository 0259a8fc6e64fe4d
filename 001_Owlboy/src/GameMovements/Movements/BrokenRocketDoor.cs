/*
 * A door piece that, once PopOff is called, flies off under gravity, drag and a steady spin while
 * fading out. It also spawns dust and green sparks at each of its defined rectangles, plays a
 * sound and shakes the camera.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	class BrokenRocketDoor : Particle
	{
		public BrokenRocketDoor (Level level, TextureSprite self) :
			base (level, self) {}

		public void PopOff ()
		{
			velocity = Geometry.ToVector (6, Rad.FromDeg (225));
			pos = self.Pos;

			foreach (Rectangle rect in self.definedRectangles)
			{
				// This pos is a local for the effect position and does not touch the particle's
				// own pos set above.
				var pos = Parse.ToVector2(rect);
				var point = pos.AsPoint();

				level.effects.CreateGreenFlairParticles (pos, 1, 0, self.Layer);
				level.effects.CreateDustEffect (point.X, point.Y, 1, 0, self.Layer);
			}
			
			AudioManager.PlaySound("BrokenRocketDoorPopOff", "sndBoulderLand");
			FadeOutAndDestroy fadeOut = new FadeOutAndDestroy (level, self, 0.02f, 60, false);
			self.AddAnimator (fadeOut);
			level.cam.SetWildShake (6, 0.2f, 3);
		}

		public override void Update (Sprite parent)
		{
			base.Update (parent);

			// Motion runs only while velocity is nonzero. Each tick adds 0.32 gravity and then
			// keeps 99% of the speed, so a vertical speed of 0 becomes 0.3168 after one tick.
			if (velocity != Vector2.Zero)
			{
				velocity.Y += 0.32f;
				velocity *= 0.99f;
				UpdatePos ();

				self.angle -= 0.02f;
			}
		}

		public override void Requeue () {}
	}
}
