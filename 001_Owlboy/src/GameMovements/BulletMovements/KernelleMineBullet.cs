/*
 * Drives a thrown mine that flies along a gravity arc and switches animation when the throw
 * finishes. It explodes on hitting an enemy or a wall, or once its last animation ends. The mine
 * adds itself to the level's interactive object list, so a KernelleMineExplosion nearby can find
 * it and chain it. Explode shakes the camera, plays the sound and draws hit lines. It then spawns
 * an explosion cloud carrying a KernelleMineExplosion, which deals the area damage, and destroys
 * the mine.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.BulletMovements
{
	public class KernelleMineBullet : LightweightBullet
	{
		/// <summary>
		/// Sub-pixel position moved by Update; the sprite only receives it through SetPosition.
		/// </summary>
		private Vector2 pos;

		private Vector2 velocity;

		/// <summary>
		/// Public so KernelleMineExplosion can flag this mine before triggering it, which keeps a
		/// chain from picking the same mine twice.
		/// </summary>
		public bool exploded;

		public KernelleMineBullet(Level level, TextureSprite self, Vector2 velocity) : base(level, self)
		{
			this.ignoreWalls = true;
			this.ignoreEnemies = true;
			this.ignoreView = true;
			this.pos = new Vector2(self.X, self.Y);
			this.velocity = velocity;
			self.SetNewTexture("Bullets\\KernelleMine\\", 59, 46, new string[]
			{
				"thrown_59x46_strip6",
				"chopperPop_strip3",
				"chopper_strip4",
				"explode_strip2"
			});
			self.CreateAnimations(level, 4, true, null);
			self.DefineAnimation(6, 0, 0, 0.06f, -1, "", null);
			self.DefineAnimation(3, 0, 0, 0.1f, 2, "", null);
			self.DefineAnimation(4, 6, 0, 0.06f, 3, "", null);
			self.DefineAnimation(2, 0, 0, 0.1f, -1, "", null);
			self.AddAnimator(new BobbingMovement(level, self));
			// The unique suffix gives every mine a distinct sprite ID.
			self.spriteID = "kernelleBomb" + GameInfo.UniqueSpriteId;
			level.interactiveObjectList.Add(this);
		}

		public override void Update(Sprite parent)
		{
			if (self.Animator.CurrentAnimation == 0)
			{
				// Motion runs only during the thrown animation. For example, with velocity (2, -3)
				// the mine rises for 25 frames, because 0.12 is added to Y each frame, and then
				// falls.
				this.pos += this.velocity;
				this.velocity.Y = this.velocity.Y + 0.12f;
				this.self.SetPosition(this.pos);
				if (self.Animator.AnimationFinished)
				{
					self.Animator.setAnimation(1, false, 0);
				}
			}
			if (this.CheckCollisionWithEnemy() != null)
			{
				this.exploded = true;
			}
			if (this.CheckCollisionWalls())
			{
				this.exploded = true;
			}
			// An untouched mine still goes off by itself once animation 3 has finished.
			if (self.Animator.CurrentAnimation == 3 && self.Animator.AnimationFinished)
			{
				this.exploded = true;
			}
			if (this.exploded)
			{
				this.Explode();
			}
		}

		public override void CreateDestroyEffect()
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\explosionCloud_104x128_strip18", 104, 128, self.X, self.Y, this.level.spriteLayer, true);
			textureSprite.origin = new Vector2(52f, 78f);
			LightweightAnimator lightweightAnimator = new LightweightAnimator(this.level, textureSprite, 19, 0.06f, false, true);
			textureSprite.AddAnimator(lightweightAnimator);
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(this.level, textureSprite, lightweightAnimator, 18));
			textureSprite.zOrder = 10000000;
		}

		public void Explode()
		{
			this.level.cam.SetShakeAmount(3f, 0.5f);
			AudioManager.PlaySound("KernelleMineExplode", "sndExplodeBig");
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\explosionCloud_104x128_strip18", 104, 128, self.X, self.Y, this.level.spriteLayer, true);
			textureSprite.origin = new Vector2(52f, 78f);
			LightweightAnimator lightweightAnimator = new LightweightAnimator(this.level, textureSprite, 19, 0.06f, false, true);
			textureSprite.AddAnimator(lightweightAnimator);
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(this.level, textureSprite, lightweightAnimator, 18));
			// This animator, not the mine, deals the blast damage, and it waits for the cloud's
			// frame 2 before doing so.
			textureSprite.AddAnimator(new KernelleMineExplosion(level, textureSprite, lightweightAnimator));
			textureSprite.zOrder = 10000000;
			this.level.effects.CreateHitLines(self.X, self.Y, 4);
			self.destroy();
		}
	}
}
