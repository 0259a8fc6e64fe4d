/*
 * Runs a hatch through a timed state machine from locked to unlocking, opening and open; once
 * open, it spawns three PirateChopper sprites 30 updates apart. Each state waits for its animation
 * to finish and then a delay before switching. The hatch stays locked until SetDelay or Unlock
 * gives it a positive delay. OpenInsta jumps straight to the open state without spawning choppers,
 * and the constructor calls it when the DreadnoughtsShown flag is 1.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class DreadnaughtBombHatch : SpriteAnimator
	{
		public DreadnaughtBombHatch(Level level, TextureSprite self) : base(level, self)
		{
			state = State.Locked;
			self.SetOrigin(0, 0);
			self.CreateAnimations(level, 5, true);
			self.DefineAnimation(7, 0, 0, 0.08f, 1);
			self.DefineAnimation(4, 0, 0, 0.08f);
			self.DefineAnimation(3, 0, 0, 0.08f);
			self.DefineAnimation(7, 0, 0, 0.08f, -1, "open");
			self.DefineAnimation(7, 0, 0, 0.12f, -1, "close");
			self.Animator.setAnimation(0);
			// The animator stays paused until the locked countdown ends.
			self.Animator.active = false;
			self.TexRenderer.shader = new FullColorShader(_spriteHandler);
			self.TexRenderer.shader.LoadEffect();
			level.AddToNpcList(self);
			SpriteList aboveLayer = level.layerDictionary["aboveAboveLayer"];
			string spriteStripName = "Levels\\AdventAttack\\_NewDreadnought\\bombChuteOverlay_236x79_strip6";
			sprOverlay = TextureSprite.CreateSprite(level, spriteStripName, 236, 79, self.X, self.Y, aboveLayer, true);
			chopperDelay = 1;
			choppersLeft = 3;
			if (level.Flags["DreadnoughtsShown"] == 1)
			{
				OpenInsta();
			}
		}

		public AmbientSoundManager SoundManager { get; set; }

		public bool CreateExplosions { get; set; }

		public bool FreezeTimer { get; set; }

		public void SetDelay(int d)
		{
			delay = d;
		}

		public void Unlock()
		{
			delay = 120;
			self.Animator.setAnimation(0);
		}

		public bool IsOpen()
		{
			return isOpen;
		}

		private enum State { Locked, Unlocking, Opening, Open, Closing, Closed };

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;
			switch (state)
			{
				case State.Locked:
					// With delay at 0 the hatch never leaves Locked; Unlock sets 120 and restarts
					// animation 0.
					if (delay > 0)
					{
						delay--;
						if (delay <= 0)
						{
							delay = 30;
							state = State.Unlocking;
							self.Animator.setAnimation(0);
							self.Animator.active = true;
						}
					}
					break;
				case State.Unlocking:
					if(self.Animator.CurrentAnimation == 1 && self.Animator.IsFinished)
					{
						delay--;
						if(delay <= 0)
						{
							delay = 30;
							state = State.Opening;
							self.Animator.setAnimation(2);
						}
					}
					break;
				case State.Opening:
					if (self.Animator.IsFinished)
					{
						delay--;
						if (delay <= 0)
						{
							delay = 30;
							self.Animator.setAnimation(3);
							state = State.Open;
							bombsLeft = 3;
							isOpen = true;
						}
					}
					break;
				case State.Open:
					delay--;
					// chopperDelay starts at 1, so the first chopper comes on the update the open
					// delay runs out. With choppersLeft at 3, the next two follow 30 updates
					// apart, then chopperDelay stays 0 and spawning ends.
					if(delay <= 0 && chopperDelay > 0)
					{
						chopperDelay--;
						if(chopperDelay <= 0)
						{
							choppersLeft--;
							string fileName = "Enemies\\PirateChopper\\spr_PirateChopper_152x96";
							// The chopper's top edge is set 96 pixels, its height, above the
							// hatch, so with origin (73, 0) its bottom sits level with the hatch's
							// Y.
							int xPos = self.X + 126;
							SpriteList backLayer = level.layerDictionary["backLayer"];
							TextureSprite sprite = TextureSprite.CreateSprite(level, fileName, 152, 96, xPos, self.Y - 96, backLayer, true);
							sprite.spriteID = "HatchChopper" + GameInfo.UniqueSpriteId;
							sprite.SetOrigin(73, 0);
							sprite.AddAnimator(new ChopperDreadnaught(level, sprite));
							if(choppersLeft > 0)
							{
								chopperDelay = 30;
							}
						}
					}
					break;
				case State.Closing:
					if (self.Animator.IsFinished)
					{
						delay--;
						if (delay <= 0)
						{
							// Reopening from Closing waits 15 updates instead of 30.
							delay = 15;
							state = State.Opening;
							self.Animator.setAnimation(2);
						}
					}
					break;
			}
		}

		public void OpenInsta()
		{
			state = State.Open;
			self.Animator.setAnimation(3, true, 6);
			// A zero chopperDelay keeps the Open branch from spawning any choppers.
			chopperDelay = 0;
			isOpen = true;
			level.SetRoomActive(82, false);
		}

		private TextureSprite sprOverlay;

		private State state;
		private bool isOpen;
		private int bombsLeft;
		private int choppersLeft;
		private int delay;
		private int chopperDelay;
	}
}
