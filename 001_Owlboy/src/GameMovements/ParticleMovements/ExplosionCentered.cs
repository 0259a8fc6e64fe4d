/*
 * Plays a two-part explosion on the sprite and spawns a tinted spreading dust cloud partway
 * through. When animation 0 finishes, the sprite switches to animation 1, and when that one
 * finishes, the sprite is destroyed. On the update where animation 0 changes to frame 6, and only
 * if Small is unset, the dust is added to the sprite's layer at the explosion position. Its
 * resettable animators are then restarted, and SprToDestroy is destroyed if it is set.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class ExplosionCentered : SpriteAnimator, IResettable
	{
		public bool Small { get; set; }
		public Color Tint { get; set; }
		
		TextureSprite spriteToDestroy;
		public TextureSprite SprToDestroy
		{
			get { return this.spriteToDestroy; }
			set { this.spriteToDestroy = value; }
		}

		private readonly TextureSprite dust;
		public TextureSprite ExplosionDust { get { return this.dust; } }

		public ExplosionCentered(Level level, TextureSprite self, TextureSprite sprToDestroy = null)
			: base(level, self)
		{
			// The dust sprite is built once and reused, and it joins a layer only at frame 6 of
			// each run.
			this.dust = TextureSprite.CreateSprite(level, @"Effects\spreadCloud_143x78_strip14", 143, 78, self.X, self.Y, self.Layer, false);
			this.dust.setOriginMiddle();
			this.dust.AddAnimator(new LightweightAnimator(level, this.dust, 14, 0.06f, true, false));
			this.dust.zOrder = 10000;
			this.dust.Tint = this.Tint;
			this.dust.Alpha = 1f;
			self.AddTextures(level, @"Effects\", "explosionPart2_110x125_strip11");
			self.CreateAnimations(level, 2, true, null);
			self.DefineAnimation(10, 0, 0, 0.06f, -1, "", null);
			self.DefineAnimation(11, 0, 0, 0.06f, -1, "", null);
			self.setOriginMiddle();
			this.spriteToDestroy = sprToDestroy;
		}
		
		public override void Update(Sprite parent)
		{
			if (self.Animator.AnimationFinished)
			{
				switch (self.Animator.CurrentAnimation)
				{
					case 0:
						self.Animator.setAnimation(1);
						break;
					case 1:
						self.destroy();
						break;
				}
				// The base update runs only on the update where an animation finishes.
				base.Update(parent);
			}
			if (self.Animator.CurrentAnimation == 0 && self.Animator.ChangedFrameTo(6) && !this.Small)
			{
				this.self.Layer.Add(dust);
				this.dust.SetPosition(self.X, self.Y);
				this.dust.Tint = this.Tint;
				this.PlaceDust();
				
				if (this.spriteToDestroy != null)
					this.spriteToDestroy.destroy();
			}
		}

		public void PlaceDust()
		{
			foreach (var animator in dust.SpriteAnimators)
			{
				var l = animator as IResettable;
				if (l != null)
					l.Reset();
			}
		}

		/// <summary>
		/// Prepares the explosion for reuse. It recovers the dust, rewinds the dust animator,
		/// replays animation 0 and clears the sprite-to-destroy link so an earlier target is not
		/// destroyed again.
		/// </summary>
		public void Reset()
		{
			dust.Recover();
			dust.MustGetAnimator<LightweightAnimator>().Reset();
			self.Animator.PlayAnimation(0);
			this.spriteToDestroy = null;
		}
	}
}
