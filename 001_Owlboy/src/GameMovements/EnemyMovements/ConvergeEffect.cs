/*
 * Gives a sprite a burst of charge beams that stay attached to it. While active, it adds one beam
 * at a random angle between minAngle and maxAngle every Frequency ticks, and each beam plays a
 * 12-frame strip. On every update, active or not, it moves each tracked beam onto the owner's
 * Position and drops beams that report ShouldDelete.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ConvergeEffect : SpriteAnimator
	{
		public ConvergeEffect(Level level, TextureSprite self, float minAngle, float maxAngle, int frequency = 10) : base(level, self)
		{
			beams = new List<TextureSprite>();

			this.minAngle = minAngle;
			this.maxAngle =  maxAngle;

			Frequency = frequency;
		}

		public int Frequency { get; set; }

		public Color Tint { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				// Frequency must be nonzero because of the modulo; the default of 10 gives a beam
				// every tenth active tick.
				if (timer % Frequency == 0)
				{
					CreateBeam();
				}
			}

			// Delete dead beams
			List<TextureSprite> beamsToRemove = new List<TextureSprite>();
			foreach (TextureSprite beam in beams)
			{
                // Beams are created at the CenterY + 8 point but re-pinned here to Position, so
                // from the next update on they follow the owner rather than the creation point.
                beam.SetPosition(self.Position);
				if (beam.ShouldDelete())
				{
					beamsToRemove.Add(beam);
				}
			}
			// Removal happens in a second pass because List<T> throws if it is changed during its
			// own foreach.
			foreach (TextureSprite beam in beamsToRemove)
			{
				beams.Remove(beam);
			}

			timer++;
		}

		void CreateBeam()
		{
			float angle = this.minAngle + Utility.Randomize(maxAngle - minAngle);

			TextureSprite beam = TextureSprite.CreateSprite(level, "Effects\\chargeBeam_70x1_strip12", 70, 1, self.X, self.CenterY + 8, self.Layer, true);
			beam.origin = new Vector2(0, 0);
			beam.angle = angle;
			beam.Tint = Tint;
			LightweightAnimator anm = new LightweightAnimator(level, beam, 12, 0.06f, true, true);
			beam.AddAnimator(anm);
			beams.Add(beam);
		}

		public float minAngle;
		public float maxAngle;
		private List<TextureSprite> beams;
		private int timer;
    }
}
