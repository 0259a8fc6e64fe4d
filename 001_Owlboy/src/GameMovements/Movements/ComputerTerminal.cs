/*
 * Runs an interactable terminal through a small state machine. While Ready, it plays boot when the
 * hero is within 200 units and shows the inactive frame otherwise. Interacting starts the event
 * named by the first argument. ShutDown and Break are called from elsewhere to play the emblem
 * clips. In Breaking, once emblemBreak finishes, Update sets off the explosion sound, smoke, shake
 * and flash, plays break and leaves the NPC list.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;

namespace Owlboy.GameMovements.Movements
{
	internal class ComputerTerminal : BaseNPCMovement
	{
		private const int ActivateDistance = 200;

		private enum State
		{
			Ready,
			Interacted,
			ShuttingDown,
			Breaking
		}

		/// <summary>
		/// Shared pool of 16 smoke particles. Each explosion asks for 8 and skips any the pool
		/// cannot supply.
		/// </summary>
		private readonly Pool<AutoParticle> smokes;
		private readonly string eventName;

		private State currentState = State.Ready;
		public ComputerTerminal(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.eventName = args[0];

			MoveHelper.SafeSetOriginBottom(self);

			CustomTimingSpriteAnimator anim = self.CreateCustomTimingAnimations(level, 7);

			self.DefineAnimation(2, 0, 0, 0.06f, 1, "boot");
			self.DefineAnimation(2, "idle");
			self.DefineAnimation(14, 0, 0, 0.08f, 3, "textCrawl");
			self.DefineAnimation(2, "textIdle");
			self.DefineAnimation(25, 0, 0, 0.06f, animName: "emblem");
			self.DefineAnimation(25, 0, 0, 0.06f, animName: "emblemBreak");
			self.DefineAnimation(3, 0, 0, 0.06f, animName: "break");
			self.Animator.AddNamedFreezeFrame("inactive", 0, 0);
			anim.SetFrameDelay(5, 12, 0.3f);

			Tooltip = "activate";
			IsInteractable = true;
			IsFlyingInteraction = false;

			smokes = Pool.SharedAnims<AutoParticle>("terminaldust", level, 16, "sprSmoke_37x25", 37, 25);
			smokes.InitializeSpritesWith(InitSmoke);

			self.SetCollisionDefinition(-20, -30, 40, 30);
			AddEvent(eventName);
		}

		/// <summary>
		/// Runs once per pooled sprite to attach its rising, slowing, zoom-out animator. ShootSmoke
		/// re-randomises scale and delay each time the particle is reused.
		/// </summary>
		private void InitSmoke(AutoParticle p)
		{
			TextureSprite smoke = p.self;
			p.accel = new Microsoft.Xna.Framework.Vector2(0, -0.16f);
			p.friction = 0.9f;
			smoke.Alpha = 0.8f;
			ZoomOutAndDestroy anim = new ZoomOutAndDestroy(level, smoke, 0.02f, 60);
			anim.origScale = Utility.Randomize(0.2f);
			anim.delayTicks = 40;
			smoke.AddAnimator(anim);
		}

		public override void Interact()
		{
			// Interacted and Breaking both block a repeat activation, while ShuttingDown lets the
			// terminal be used again.
			if (currentState == State.Ready || currentState == State.ShuttingDown)
			{
				base.Interact();
				StartEvent(eventName);
				currentState = State.Interacted;
			}
		}

		public void ShutDown()
		{
			self.Animator.PlayAnimation("emblem");
			currentState = State.ShuttingDown;
		}

		public void Break()
		{
			self.Animator.PlayAnimation("emblemBreak");
			currentState = State.Breaking;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			TextureSpriteAnimator anim = self.Animator;
			switch (currentState)
			{
				case State.Ready:
				{
					float distance = Geometry.DistanceTo(self.Pos, level.hero.Pos);
					if (distance < ActivateDistance) anim.PlayAnimation("boot");
					else anim.PlayAnimation("inactive");
				}
				break;
				case State.Interacted:
				case State.ShuttingDown:
					break;
				case State.Breaking:
				{
					IsInteractable = false;
					// Playing break replaces emblemBreak as the current clip, so this block fires
					// only on the tick emblemBreak completes.
					if (anim.AnimationPlaying == "emblemBreak" && anim.AnimationFinished)
					{
						AudioManager.PlaySound("ComputerTerminalExplode", "explode");
						for (int i = 0; i < 4; i++)
						{
							ShootSmoke(Rad.FromDeg(180));
							ShootSmoke(Rad.FromDeg(0));
						}

						level.cam.SetWildShake(5, 0.2f, 3);
						level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, 0.6f, 0.1f);
						anim.PlayAnimation("break");
						level.RemoveFromNPCList(self);
					}
				}
				break;
			}
		}

		private void ShootSmoke(Rad angle)
		{
			Option<AutoParticle> particle = smokes.PlaceParticle(self.Pos, self.Layer);
			if (!particle.HasValue)
			{
				return;
			}

			AutoParticle p = particle.Value;
			// Speed is 3 plus a random amount, aimed within 0.2 either side of the given
			// direction.
			p.SetVelocity(3 + Utility.Randomize(4), angle + Rad.Between(-0.2f, 0.2f));
			ZoomOutAndDestroy anims = p.self.MustGetAnimator<ZoomOutAndDestroy>();
			anims.origScale = 0.2f + Utility.Randomize(0.8f);
			anims.delayTicks = Utility.Randomize(40);
			anims.Reset();
		}
	}
}
