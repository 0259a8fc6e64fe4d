/*
 * Cycles a bomb hatch between closed and open with one shared countdown, dropping three bombs per
 * open phase unless the hero overlaps it. The open flag and the animator's current animation
 * together gate each step. Counting while open only happens during animation 2, and the flag flips
 * only when the open or close animation finishes. CreateBomb spawns a bomb sprite 200 pixels above
 * the hatch with a ParticleMovement and an AdventAttackBomb that ignores the hero.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BombHatch : SpriteAnimator
	{
		public BombHatch(Level level, TextureSprite self) : base(level, self)
		{
			self.setOriginBottom();
			self.CreateAnimations(level, 4, true);
			self.DefineAnimation(1, -1, 0, 0.08f);
			self.DefineAnimation(8, 0, 0, 0.08f, -1, "open");
			self.DefineAnimation(1, -1, 0, 0.08f);
			self.DefineAnimation(6, 0, 0, 0.08f, -1, "close");
			self.Animator.PlayAnimation(2);
			self.SetCollisionDefinition(-50, -80, 100, 100);
			open = true;
			// The hatch starts open with 120, which is below the 230/210/190 drop ticks, so the
			// first open phase drops no bombs.
			delay = 120;
		}

		public AmbientSoundManager SoundManager { get; set; }

		public bool Open
		{
			get
			{
				return open;
			}
		}

		public bool CreateExplosions { get; set; }

		public bool FreezeTimer { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;
			if (!open)
			{
				if (delay > 0)
				{
					delay--;
					if(delay == 0)
					{
						self.Animator.PlayAnimation("open", false);
						// 300 is set while the open animation plays but is only counted during
						// animation 2. That gives 70 idle open updates before the first drop at
						// 230, then drops at 210 and 190.
						delay = 300;
					}
				}
				if (self.Animator.AnimationFinished && self.Animator.CurrentAnimation == 1)
				{
					self.Animator.PlayAnimation(2);
					open = true;
				}
			}
			else
			{
				if (self.Animator.AnimationFinished && self.Animator.CurrentAnimation == 3)
				{
					self.Animator.PlayAnimation(0);
					open = false;
				}
				if (!FreezeTimer)
				{
					if (delay > 0 && self.Animator.CurrentAnimation == 2)
					{
						delay--;
						// The countdown keeps running while the hero overlaps, so a drop tick
						// missed here is skipped, not postponed.
						if (!self.CollidesWith(level.hero))
						{
							if (delay == 210)
							{
								CreateBomb();
							}
							if (delay == 230)
							{
								CreateBomb();
							}
							if (delay == 190)
							{
								CreateBomb();
							}
						}
						if (delay == 0)
						{
							self.Animator.PlayAnimation("close", false);
							delay = 120;
						}
					}
				}
			}
		}

		public void OpenHatch()
		{
			self.Animator.PlayAnimation(2);
			open = true;
		}

		public void DropBombsNow()
		{
			FreezeTimer = false;
			// 231 makes the next counting update reach 230 and drop a bomb at once. This takes
			// effect only while open with animation 2.
			delay = 231;
		}

		private void CreateBomb()
		{
			if (self.IsInsideView(level))
			{
				AudioManager.SetTimedSound("bombHatchMakeBomb","sndSwoosh3",30);
			}
			TextureSprite o = TextureSprite.CreateSprite("Levels\\DungeonPirate\\spr_bomb_56x34", 56, 34, self.X, self.Y - 200, "backLayer", level);
			o.zOrder = self.zOrder - 1;
			o.spriteID = GameInfo.UniqueSpriteId;
			o.setOriginMiddle();
			o.SetCollisionDefinition(-10, -10, 20, 20);
			o.Tint = new Microsoft.Xna.Framework.Color(150, 150, 200);
			o.angle = -Geometry.Rad(90f);
			ParticleMovement m = new ParticleMovement(level, o, false, 0f, 0f, 0f, 0.12f);
			o.AddAnimator(m);
			AdventAttackBomb bomb = new AdventAttackBomb(level, o);
			bomb.IgnoreHero = true;
			bomb.CreateExplosion = CreateExplosions;
			if (CreateExplosions)
			{
				bomb.SoundManager = SoundManager;
			}
			o.AddAnimator(bomb);
		}

		private bool open;
		private int delay;
	}
}
