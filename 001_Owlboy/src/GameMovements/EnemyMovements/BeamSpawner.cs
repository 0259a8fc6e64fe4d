/*
 * Runs a two-part charge effect around the owning sprite. Each active tick it keeps the optional
 * light manager lit, adds three dust particles and, every Frequency ticks, adds one beam. Beams
 * start out along a random angle between minAngle and maxAngle and are driven back to the owner by
 * the Beam animator. Dust starts at random points in roomRect and is drawn to the owner by
 * DustParticle. When the spawner goes inactive, every tracked beam gets a fade-out, every tracked
 * dust particle is switched to falling, and both lists are emptied.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BeamSpawner : SpriteAnimator
	{
		private readonly List<TextureSprite> beams;
		/// <summary>
		/// Each DustParticle gets this list as its container and removes itself once it has faded
		/// out while falling, so the list holds only particles that are still alive or newly
		/// created.
		/// </summary>
		private readonly List<DustParticle> dusts;

		public float minAngle;
		public float maxAngle;
		private Rectangle roomRect;
		/// <summary>
		/// The timer counts every update, active or not, so the beam cadence after reactivation
		/// depends on where the count stands.
		/// </summary>
		private int timer;

		public BeamSpawner(
			Level level,
			TextureSprite self,
			float minAngle,
			float maxAngle,
			Rectangle roomRect,
			int frequency = 3)
			: base(level, self)
		{
			beams = new List<TextureSprite>();
			dusts = new List<DustParticle>();
			this.minAngle = minAngle;
			this.maxAngle = maxAngle;
			this.roomRect = roomRect;
			Frequency = frequency;
		}

		public Option<Guardian2LightManager> LightManager { get; set; }

		public int Frequency { get; set; }

		public Color Tint { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (this.active)
			{
				// The light duration is refreshed to 20 on every active tick, so the light stays
				// on only while updates keep coming.
				Option<Guardian2LightManager> lightManager = LightManager;
				lightManager.Try((Guardian2LightManager val) => 
				{
					val.SetLightDuration(20);
				});

				// Frequency must not be zero, since the modulo divides by it; with the default 3,
				// beams appear on ticks 0, 3, 6 and so on.
				if (timer % Frequency == 0)
				{
					CreateBeam();
				}
				// timer % 1 is always zero, so three dust particles are added on every active
				// tick.
				if (timer % 1 == 0)
				{
					CreateDust();
					CreateDust();
					CreateDust();
				}
			}
			else
			{
				foreach (TextureSprite beam in beams)
				{
					beam.AddAnimator(new FadeOutAndDestroy(level, beam, 0.2f, 0, false));

				}
				foreach (DustParticle dust in dusts)
				{
					dust.Fall = true;
				}

				// The lists are cleared after the hand-off, so a later deactivated tick does not
				// fade or drop the same sprites again.
				beams.Clear();
				dusts.Clear();
			}

			timer++;
		}

		void CreateDust()
		{
			int which = Utility.Randomize(5);
			int animFrames = 0;
			TextureSprite dust;
			switch (which)
			{
				case 0:
					dust = new TextureSprite(_spriteHandler, 2, 2, "spr_whitePixel_2x2");
					break;
				case 1:
					dust = new TextureSprite(_spriteHandler, 2, 2, "Effects\\sprParticle1_2x2_strip13");
					animFrames = 12;
					break;
				case 2:
					dust = new TextureSprite(_spriteHandler, 2, 2, "Effects\\sprParticle2_2x2_strip33");
					animFrames = 32;
					break;
				case 3:
					dust = new TextureSprite(_spriteHandler, 2, 2, "Effects\\sprParticle3_2x2_strip5");
					animFrames = 4;
					break;
				case 4:
					dust = new TextureSprite(_spriteHandler, 2, 2, "Effects\\sprParticle4_2x2_strip10");
					animFrames = 9;
					break;
				default:
					dust = new TextureSprite(_spriteHandler, 2, 2, "spr_whitePixel_2x2");
					break;
			}
			dust.LoadTexture();
			// The candidate spans a full width and height either side of the centre, and the
			// clamps pull outliers onto the border. For example, with Left 100 and Width 200,
			// Center.X is 200, a roll of 50 gives 50, and that is clamped to 100.
			Point point = new Point(roomRect.Center.X - roomRect.Width + Utility.Randomize(roomRect.Width * 2),
				roomRect.Center.Y - roomRect.Height + Utility.Randomize(roomRect.Height * 2));
			int x = Utility.Clamp(point.X, roomRect.Left, roomRect.Right);
			int y = Utility.Clamp(point.Y, roomRect.Top, roomRect.Bottom);
			dust.X = x;
			dust.Y = y;
			dust.SetScale(1 + Utility.Randomize(1));
			dust.setOriginBottom();
			dust.Layer = self.Layer;
			if (animFrames > 0)
			{
				// Only the animated strips get a frame animator; the plain white pixel stays
				// static.
				dust.AddAnimator(new LightweightAnimator(level, dust, animFrames, 0.06f, false, true));
			}
			DustParticle anm = new DustParticle(level, dust, self, dusts);
			dust.AddAnimator(anm);
			dusts.Add(anm);
		}

		void CreateBeam()
		{
			float angle = this.minAngle + Utility.Randomize(this.maxAngle - this.minAngle);
			// Beams start 8 pixels below the owner's vertical centre and are then pushed outward
			// along the chosen angle by a random distance of up to 400.
			Vector2 spawnOffset = new Point(self.X, self.CenterY + 8).AsVector2();
			Vector2 spawnDist = Geometry.ToVector(Utility.Randomize(400), angle);
			Point point = (spawnOffset + spawnDist).AsPoint();
			TextureSprite beam = TextureSprite.CreateSprite(level, "Effects\\chargeBeam_70x1_strip12", 70, 1, point.X, point.Y, self.Layer, true);
			// A zero origin pivots the 70×1 strip at its corner, so rotating it swings the strip
			// out from the spawn point.
			beam.origin = new Vector2(0, 0);
			beam.angle = angle;
			beam.Tint = Tint;
			beam.AddAnimator(new Beam(level, beam, self, 4));
			beams.Add(beam);
		}
	}
}
