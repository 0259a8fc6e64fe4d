/*
 * Flies at speed 16 through an attached RoamMovement, starting along the sprite's angle, and
 * relies on the base class for hits. Because canReflect is set, a Reflect response marks it
 * reflected; it then turns around once by roughly 170 to 190 degrees and destroys itself a short
 * time later. Its destroy effect is a hue-shifted burst with a pitched break sound.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.BulletMovements
{
	public class SligthlyHomedBullet : LightweightBullet
	{
		public SligthlyHomedBullet(Level level, TextureSprite self, TextureSprite sprTarget) : base(level, self)
		{
			this.roamMove = new RoamMovement(level, self);
			this.roamMove.SetAngleInstant(Geometry.ToDegrees(self.angle));
			this.roamMove.SetSpeedInstant(16f);
			self.AddAnimator(this.roamMove);
			this.sprTarget = sprTarget;
			this.canReflect = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (this.reflected && !this.turned)
			{
				this.roamMove.SetAngleInstant(this.roamMove.CurrentAngle + 180f - 10f + Utility.Randomize(20));
				this.turned = true;
				this.timer++;
			}
			// The turning update already takes timer to 2, so the sprite is destroyed 38 updates
			// after the turn.
			if (this.timer > 0)
			{
				this.timer++;
				if (this.timer == 40)
				{
					this.self.destroy();
				}
			}
		}

		/// <summary>
		/// Places the burst about 6 pixels from the bullet in a random direction, pointing opposite
		/// to it, with an 18-frame animation that removes itself. It then hides the bullet.
		/// </summary>
		public override void CreateDestroyEffect()
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "sprMechanicBulletEffect_41x40_strip18", 41, 40, this.self.X, this.self.Y, this.level.spriteLayer, true);
			textureSprite.origin = new Vector2(40f, 20f);
			textureSprite.zOrder = 10000;
			textureSprite.angle = this.self.angle + Utility.ToRadians(180);
			textureSprite.SetPosition(this.self.Pos + Geometry.ToVector(6f, Geometry.Rad(Utility.Randomize(360))));
			textureSprite.IsFlipped = (Utility.Randomize(1) == 0);
			textureSprite.Shader = new HueShader(this._spriteHandler, 6.7f, true);
			textureSprite.Shader.LoadEffect();
			textureSprite.TexRenderer.SetUseEffect(true);
			LightweightAnimator lightweightAnimator = new LightweightAnimator(this.level, textureSprite, 18, 0.06f - Utility.Randomize(0.03f), false, true);
			textureSprite.AddAnimator(lightweightAnimator);
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(this.level, textureSprite, lightweightAnimator, 18));
			AudioManager.PlaySoundPitched("homedBulletDestroy", "break", 0.25f + Utility.Randomize(0.25f), 5f, true);
			this.self.Visible = false;
		}

		private RoamMovement roamMove;

		private TextureSprite sprTarget;

		private bool turned;

		private int timer;
	}
}
