/*
 * Runs a cog enemy that each bullet hit makes spin faster. Once its spin exceeds activateSpeed it
 * fires its "event", holds that speed and starts an optional countdown from the "timer" argument.
 * When the countdown hits zero it fires "endEvent" and becomes inactive again, so hits can set it
 * off once more. Until it activates, the spin decays toward zero by 0.05 degrees per tick. The
 * countdown advances only while no game events are running, and its ticking sound switches to a
 * fast clock below 300 ticks.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
	public class Cog : BaseEnemyMovement
	{
		Option<string> eventName;
		Option<string> endEvent;
		Option<int> activeTime;
		int timer;

		Rad spinSpeed;
		Rad activateSpeed;
		bool activated;

		public Cog(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.activeTime = args.GetMaybe<int>("timer");
			this.activateSpeed = args.GetMaybe<Rad>("activateSpeed").OrElse(Rad.FromDeg(8));
			this.eventName = args.GetMaybe<string>("event");
			this.endEvent = args.GetMaybe<string>("endEvent");
			// Both optional events are registered up front so StartEvent can trigger them later by
			// name.
			eventName.Try(AddEvent);
			endEvent.Try(AddEvent);

			self.setOriginMiddle();
			// The collision box is centred on the origin to match setOriginMiddle.
			self.SetCollisionDefinition(-self.Width / 2, -self.Height / 2, self.Width, self.Height);

			level.AddToEnemyList(self);
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			//inherited code
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
			
			//activate the cog
			if(activated == false) //add 5 degrees every bullet to spin speed
				spinSpeed += Rad.FromDeg(5);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if(active == false)
				return;

			if(activated == false)
			{
				if(spinSpeed.Abs() > activateSpeed.Abs())
				{
					activated = true;
					eventName.Try(StartEvent);
					// Spin is set to activateSpeed on activation; after this tick the decay step
					// no longer runs, so the cog keeps spinning at roughly that speed.
					spinSpeed = activateSpeed;
					level.effects.CreateDustEffect(self.X, self.Y, 40, self.Layer);
					// Without a "timer" argument the countdown is 0, so the block below never
					// runs: the cog stays activated and endEvent never fires.
					timer = activeTime.OrElse(0);
					StartTimer();
				}

				spinSpeed = spinSpeed.StepTowards(Rad.FromDeg(0.05f), Rad.FromDeg(0));
			}

			// The countdown pauses whenever a game event is in progress.
			if(timer > 0 && level.gameEvents.isEmpty())
			{
				timer--;
				if(timer == 0)
				{
					StopTimer();
					activated = false;
					endEvent.Try(StartEvent);
				}
				else if(timer < 300)
				{
					AudioManager.stopSound("sndTicktock");
					AudioManager.PlaySound("CogTick", "sndTicktockFast");
				}
			}

			self.angle += (float)spinSpeed;
		}

		void StopTimer()
		{
			AudioManager.stopSound("sndTicktockFast");
		}

		void StartTimer()
		{
			if(timer > 0)
			{
				// The clock sound is chosen from the starting time, so a timer under 300 ticks
				// begins with the fast clock.
				var clock = timer < 300 ? "sndTicktockFast" : "sndTicktock";
				AudioManager.PlaySound("CogStartTimer", clock);
			}
		}
	}
}
