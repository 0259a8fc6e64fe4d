/*
 * Spins a bar that carries four spikes along its face and a larger tip. On each update it rotates
 * the bar, repositions the spike sprites to match, and hurts the hero by 20 for each spike or the
 * tip that collides. The spikes are exposed through AdditionalSprites.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class PirateChaseSpikeRevolver : SpriteAnimator, IHasAdditionalSprites
	{
		private const int NumSpikes = 4;

		public float RotateSpeed
		{
			get;
			set;
		}

		private readonly TextureSprite tip;
		private readonly TextureSprite[] alongFace;

		public PirateChaseSpikeRevolver(Level level, TextureSprite self) : base(level, self)
		{
			tip = TextureSprite.CreateSprite (level, "Levels\\Dungeon3\\spikes", 68, 40, 0, 0, self.Layer);
			tip.setOriginMiddle ();
			alongFace = new TextureSprite[NumSpikes];
			for (int i = 0; i < NumSpikes; i++)
			{
				TextureSprite spike = TextureSprite.CreateSprite (level, "Levels\\Dungeon3\\spikes", 60, 48, 0, 0, self.Layer);
				spike.setOriginMiddle ();
				alongFace [i] = spike;
			}
			this.PlaceSpikes ();

			this.RotateSpeed = 0.04f;

		}

		public override void Update(Sprite parent)
		{
			base.Update (parent);
			if (!active) {
				return;
			}
			// At the default 0.04 radians per update, a full turn takes about 157 updates.
			self.angle += this.RotateSpeed;
			this.PlaceSpikes ();
			foreach (TextureSprite spike in this.alongFace) {
				if (spike.CollidesWith (this.level.hero)) {
					this.level.heroMove.HurtPlayer (20, true, false, true, 30, spike, 30, 0, 0, 0, false, "sndHit");
				}
			}
			if (this.tip.CollidesWith (this.level.hero)) {
				this.level.heroMove.HurtPlayer (20, true, false, true, 30, this.tip, 30, 0, 0, 0, false, "sndHit");
			}
		}

		private void PlaceSpikes()
		{
			Vector2 pos = this.self.Pos;
			// The offset has length Height - 10 and points along angle plus pi/2. Spikes sit at 0,
			// 1/4, 1/2 and 3/4 of it and the tip at the end, so a Height of 110 puts the spikes at
			// 0, 25, 50 and 75 pixels and the tip at 100.
			Vector2 offset = Geometry.ToVector (this.self.Height - 10, this.self.angle + Rad.PiOverTwo);
			for (int i = 0; i < NumSpikes; i++)
			{
				float progress = i / (float)NumSpikes;
				Vector2 spoff = offset * progress;
				this.alongFace [i].SetPosition (pos + spoff);
				this.alongFace [i].angle = this.self.angle - Rad.PiOverTwo;
			}

			this.tip.SetPosition (pos + offset);
			this.tip.angle = this.self.angle + Rad.Pi;
		}

		public IEnumerable<Sprite> AdditionalSprites {
			get {
				foreach (TextureSprite spike in this.alongFace) { yield return spike; }
				yield return this.tip;
			}
		}
	}
}
