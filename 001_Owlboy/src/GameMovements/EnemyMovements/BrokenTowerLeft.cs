/*
 * Animates the left tower bending and then falling away. Bend shows the bent frame, swaps a
 * backdrop, drops rubble and records where the Molstrom sprite sits relative to the tower. While
 * bending, each frame tilts the tower and carries Molstrom around with it. KickOff hides the fence
 * and pushes the tower off with a decaying spin and gravity until it drops below the camera.
 * LoadAdditionalContent must run first so both linked sprites exist.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Steamworks;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BrokenTowerLeft : BreakableTower
	{
		private TextureSprite towerLeftFence;
		private MolstromInAdvent2 molstrom;
		private Vector2 velocity;
		private Vector2 pos;
		private Vector2 molstromRelativePos;
		private float rotateVelocity;
		private BrokenTowerLeft.State m_state;

		public BrokenTowerLeft(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{
			self.CreateAnimations(level, 1, true, null);
			self.DefineAnimation(2, -1, 0, 0.12f, -1, "", null);
			// The animator is switched off so the frame only changes when Bend sets it.
			self.Animator.active = false;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			this.molstrom = level.Interactors.Is<MolstromInAdvent2>();
			this.towerLeftFence = (level.storedSprites["leftTowerFence"] as TextureSprite);
		}

		private BrokenTowerLeft.State CurrentState
		{
			get
			{
				return this.m_state;
			}
			set
			{
				this.m_state = value;
				switch (this.CurrentState)
				{
					case BrokenTowerLeft.State.Cracked:
						this.towerLeftFence.Visible = false;
						// Position is snapshot here so Update can integrate from it; KickOff adds
						// its push only after this.
						this.pos = self.Pos;
						return;
					case BrokenTowerLeft.State.Bending:
						self.Animator.CurrentFrame = 1;
						level.HideBackdrop("backlayer", "background");
						// The offset is recorded once, so Molstrom keeps the same distance to the
						// tower while it bends.
						this.molstromRelativePos = this.molstrom.self.Pos - self.Pos;
						base.PartialCollapse();
						return;
					default:
						return;
				}
			}
		}

		public void Bend()
		{
			this.CurrentState = BrokenTowerLeft.State.Bending;
		}

		public void KickOff(int angle)
		{
			this.CurrentState = BrokenTowerLeft.State.Cracked;
			this.rotateVelocity = 0.02f;
			// Velocity is added to, not replaced, so any earlier velocity carries into the push.
			this.velocity += 3f.ToVector(new Deg(angle));
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!this.active)
			{
				return;
			}
			switch (this.CurrentState)
			{
				case BrokenTowerLeft.State.Bending:
					self.angle -= 0.0015f;
					// The recorded offset's direction is rotated by the tower's angle, keeping
					// Molstrom fixed to the tilting tower.
					float dir = Geometry.PointDirection(Vector2.Zero, this.molstromRelativePos) + self.angle;
					float distance = this.molstromRelativePos.Length();
					Vector2 scaledDirection = self.Pos + distance.ToVector(dir);
					this.molstrom.self.SetPosition(scaledDirection);
					return;
				case BrokenTowerLeft.State.Cracked:
					self.angle -= this.rotateVelocity;
					// Spin decays by 10% each frame, so the total extra tilt is about 0.02/(1-0.9)
					// = 0.2 rad.
					this.rotateVelocity *= 0.9f;
					this.velocity.Y += 0.04f;
					this.velocity *= 0.97f;
					this.pos += this.velocity;
					self.SetPosition(this.pos);
					if (self.RealDestRect.Top > level.cam.Bottom())
					{
						self.destroy();
					}
					break;
				default:
					return;
			}
		}

		private enum State
		{
			Stable,
			Bending,
			Cracked
		}
	}
}
