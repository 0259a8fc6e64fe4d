/*
 * Floats a small smoke puff upward from the position captured by Reset, showing one of several
 * frames picked at random. Each update steps the upward speed toward zero by 0.1 and lowers alpha
 * by 0.025 plus a random amount. The puff is destroyed when alpha reaches zero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class SmokeSmall : SpriteAnimator, IResettable
	{
		Vector2 pos;
		float ySpeed;

		public SmokeSmall(Level level, TextureSprite self)
			: base(level, self)
		{

		}

		public void Reset()
		{
			this.pos = self.Pos;
			this.ySpeed = -(0.5f + Utility.Randomize(2f));
			// Frames are 11 units wide, so the random index picks one frame.
			self.TexRenderer.SetSourceRectX(11 * Utility.Randomize(5));
			self.Alpha = 1;
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			this.ySpeed = Utility.StepTowards(this.ySpeed, 0.1f, 0);
			pos.Y += this.ySpeed;
			self.SetPosition(this.pos);

			self.Alpha -= 0.025f + Utility.Randomize(0.025f);
			if (self.Alpha <= 0)
			{
				self.destroy();
				self.UpdateOffscreen = false;
			}
		}
	}
}
