/*
 * Flies a tweened fire bullet that deals 10 fire damage and 10 normal damage. Only when the level
 * has darkness control, it also carries a hidden light sprite with a FadeLight. Each Update moves
 * that light onto the bullet. The light starts fading near the end of the tween or when the bullet
 * is marked for deletion. CreateDestroyEffect spawns a one-shot flare animation at the bullet.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.BulletMovements
{
	public class FireBullet : TweenedBullet
	{
		/// <summary>
		/// Null when the level has no darkness control, so Update checks it before touching the
		/// light.
		/// </summary>
		private FadeLight light;

		public FireBullet(Level level, TextureSprite self, Vector2 endPos, float factorPerStep = 0.025f) : base(level, self, endPos, factorPerStep)
		{
			this.fireDamage = 10;
			this.damage = 10;
			if (level.darknessControl != null)
			{
				TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Misc\\Lights\\spr_Light64_64x64", 64, 64, self.Pos, self.Layer);
				textureSprite.setOriginMiddle();
				textureSprite.Visible = false;
				this.light = new FadeLight(level, textureSprite, true, 32f, 1f);
				textureSprite.AddAnimator(this.light);
				// The light sprite keeps updating offscreen so it can follow and fade even when
				// the bullet is out of view.
				textureSprite.UpdateOffscreen = true;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (this.light != null)
			{
				this.light.self.SetPosition(self.Position);
				// Fires once the base tween's factor reaches 0.9 or the bullet is marked for
				// deletion, and the timer is set again on every such frame.
				if (factor >= 0.9f || self.ShouldDelete())
				{
					this.light.SetFadeTimer(15);
				}
			}
		}

		public override void CreateDestroyEffect()
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\flair_35x37_strip13", 35, 37, self.X, self.Y, this.level.spriteLayer, true);
			textureSprite.setOriginMiddle();
			LightweightAnimator lightweightAnimator = new LightweightAnimator(this.level, textureSprite, 13, 0.06f, false, true);
			textureSprite.AddAnimator(lightweightAnimator);
			// The destroyer gets the same animator and the same frame count, 13, as the flair
			// strip.
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(this.level, textureSprite, lightweightAnimator, 13));
			textureSprite.zOrder = 10000000;
		}
	}
}
