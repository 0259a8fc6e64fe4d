/*
 * An inspector stands at the head of a line of gunner pirates that it builds from its level
 * arguments, and it sends them one by one onto the current ship of a bay manager. Each working
 * update counts down a timer and alternates between a thinking phrase and a job phrase in a speech
 * bubble. Saying a job dequeues the front pirate, shifts the rest forward and gives it an order
 * that matches the chosen phrase. Queue pirates walk to slots from GetQueuePosition, then walk off
 * or jump aboard and re-enter the back of the line at RespawnX, so the same pirates keep
 * circulating.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Localization;
using static Owlboy.GameMovements.EnemyMovements.BusyPirate;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class InspectingPirate : BusyPirate, IPirateQueueBoss
	{
		/// <summary>
		/// The null entry makes SaySomethingNew return false, so the caller falls back to a job
		/// line and thinking stays on.
		/// </summary>
		private readonly string[] thinkingPhrases = { "Hm ...", "Your job is ...", "Let's see.", "Ha!", "You, eh?", null };
		/// <summary>
		/// Index order matters: SaySomethingNew maps choices 0 and 3 to boarding the ship, or
		/// walking off when there is no ship; 1 maps to a sad walk-off and 2 to a plain walk-off.
		/// </summary>
		private readonly string[] jobs = { "Attack squad.", "Construction.", "Weapon production.", "Bomb squad." };
		private readonly SpeechBubbleSprite speech;

		/// <summary>
		/// Pixel offset of the first queue slot from the inspector, and the spacing between slots;
		/// both default to 40.
		/// </summary>
		private readonly int lineStart, lineDistance;

		public enum Job
		{
			/// <summary>
			/// NotYet means the pirate is still waiting in line; the other values are orders the
			/// inspector hands out.
			/// </summary>
			NotYet, WalkOff, WalkOffSad, IntoShip
		}

		public interface IQueuePirate
		{
			void GiveOrder(Job job);

			void AdvanceInQueue();

			void Requeue();
		}

		/// <summary>
		/// A gunner in the inspector's line that acts only through UpdateWorking, driven by the job
		/// the boss assigns.
		/// </summary>
		public class QueuePirate : BusyPirate, IQueuePirate
		{
			private readonly IPirateQueueBoss boss;
			private readonly SpriteList origLayer;
			private Vector2 pos, velocity;

			/// <summary>
			/// positionInQueue 0 is the front slot: AdvanceInQueue lowers it and Requeue sets it to
			/// the line's current length. walkDelay is also reused as the pause before a jump.
			/// </summary>
			private int origY, positionInQueue, walkDelay;
			/// <summary>
			/// Slot X from the previous update; when it changes, the walk delay restarts.
			/// </summary>
			private int previousTarget;

			private int timer;

			private Job job;

			public QueuePirate(Level level, TextureSprite self, IPirateQueueBoss boss, int positionInQueue)
				: base(level, self)
			{
				this.boss = boss;
				this.positionInQueue = positionInQueue;

				origLayer = self.Layer;
			}

			public override void LoadAdditionalContent()
			{
				origY = self.Y; // not in constructor, because position not applied yet
			}

			private Job ThisJob
			{
				get => job;
				// Setting a job resets the tint and moves the sprite to that job's layer.
				// Walk-offs start a 60-frame timer, and IntoShip clears vertical velocity so the
				// next update launches a fresh jump.
				set
				{
					self.Tint = Color.White;
					job = value;
					switch (job)
					{
						case Job.NotYet:
							self.Layer = origLayer;
							break;

						case Job.WalkOff:
						case Job.WalkOffSad:
							self.Layer = boss.BackLayer;
							timer = 60;
							break;

						case Job.IntoShip:
							self.Layer = boss.BackLayer;
							velocity.Y = 0;
							break;
					}
				}
			}

			protected override void StartedWorking()
			{
			}

			protected override void UpdateWorking()
			{
				switch (ThisJob)
				{
					case Job.NotYet:
						// Slot X is the inspector's X plus a signed offset; with the defaults,
						// slot 2 lies 40 + 40*2 = 120 pixels from the inspector.
						int target = boss.Position.X + boss.GetQueuePosition(positionInQueue);
						if (previousTarget != target)
						{
							walkDelay = 40 + Utility.Randomize(40);
						}

						if (walkDelay > 0)
						{
							walkDelay--;
						}

						if (self.X != target && walkDelay == 0)
						{
							self.IsFlipped = target > self.X;
							WalkTowards(target);

							// Only the front pirate arriving at its slot restarts the inspector's
							// timer.
							if (self.X == target && positionInQueue == 0)
							{
								boss.NewPirateArrived();
							}
						}
						else
						{
							self.Animator.PlayAnimation("idle");
						}

						previousTarget = target;
						break;

					case Job.WalkOff:
					case Job.WalkOffSad:
						int bossLeaveX = boss.LeaveX;
						if (self.X != bossLeaveX)
						{
							WalkTowards(bossLeaveX);
							self.IsFlipped = bossLeaveX > self.X;

							// After 60 frames of walking, the boss's FirstPirateLeft is called
							// once.
							if (timer > 0)
							{
								timer--;
								if (timer == 0)
								{
									boss.FirstPirateLeft();
								}
							}
						}
						else if (self.X == bossLeaveX)
						{
							Requeue();
							ThisJob = Job.NotYet;
						}
						break;

					case Job.IntoShip:
						var jumpTarget = boss.TargetJumpPoint;

						// Zero vertical velocity means no jump has started. The launch velocity
						// comes from the horizontal and vertical distance to the ship point,
						// together with gravity 0.16 and an initial vertical speed of -8.5.
						if (velocity.Y == 0)
						{
							if (jumpTarget.HasValue)
							{
								Point target2 = jumpTarget.Value;
								walkDelay = 30;
								pos = self.Pos;
								velocity.Y = -8.5f;

								int xSpeed = target2.X - self.X;
								int ySpeed = self.Y - target2.Y;
								velocity = Geometry.ThrowTowards(xSpeed, ySpeed, 0.16f, velocity.Y);
							}
						}
						else
						{
							// Without a ship the jump halts where it is, while the tint below
							// keeps stepping toward gray.
							if (jumpTarget.HasValue)
							{
								walkDelay--;
								if (walkDelay <= 0)
								{
									self.Animator.PlayAnimation(velocity.Y > 0 ? "jumpdown" : "jumpup");
									velocity.Y += 0.16f;
									pos += velocity;
									self.SetPosition(pos);

									// While falling, the pirate joins the ship layer with the
									// minimum zOrder. Once it drops below the point 100 pixels
									// above the ship, it counts as boarded.
									if (velocity.Y > 0)
									{
										if (self.Layer != boss.ShipLayer)
										{
											self.Layer = boss.ShipLayer;
											self.zOrder = int.MinValue;
										}

										Point target2 = jumpTarget.Value;
										if (pos.Y > target2.Y)
										{
											// PirateGone requeues this pirate and adds one crewman
											// to the current ship; the job and layer then reset
											// for the next trip.
											boss.PirateGone(this, true);
											ThisJob = Job.NotYet;
											self.Layer = origLayer;
											self.Animator.PlayAnimation("idle");
										}
									}
								}
							}

							self.Tint = Utility.StepTowards(self.Tint, 2, Color.Gray);
						}
						break;
				}
			}

			private void WalkTowards(int target)
			{
				self.Animator.PlayAnimation("walk");
				int stepWidth = CheckFootMovement();
				self.X = Utility.StepTowards(self.X, stepWidth, target);
			}

			public void GiveOrder(Job job)
			{
				ThisJob = job;
			}

			public void AdvanceInQueue()
			{
				positionInQueue--;
			}

			public void Requeue()
			{
				// The count is read before enqueueing, so the new index equals the number of
				// pirates ahead of it.
				positionInQueue = boss.Line.Count;
				boss.Line.Enqueue(this);

				self.SetPosition(boss.RespawnX, origY);
			}
		}

		public SpriteList ShipLayer => bayManager.self.Layer;

		/// <summary>
		/// Prefers a layer named backLayer, and otherwise uses the layer one index below the
		/// level's sprite layer.
		/// </summary>
		public SpriteList BackLayer
		{
			get
			{
				int myLayerIndex = level.sprites.GetLayerIndex(level.spriteLayer);
				int backIndex = myLayerIndex - 1;
				var backLayerOrLess = level.sprites.GetLayer(backIndex);
				return level.sprites.GetMaybeLayer("backLayer").OrElse(backLayerOrLess);
			}
		}

		public Queue<IQueuePirate> Line { get; private set; }

		/// <summary>
		/// Point 100 pixels above the current ship's position, or None while the bay has no current
		/// ship.
		/// </summary>
		public Option<Point> TargetJumpPoint
		{
			get
			{
				if (bayManager.CurrentShip)
				{
					var current = bayManager.CurrentShip.Value;
					var currentSelfPos = current.self.Position;
					return new Point(currentSelfPos.X, currentSelfPos.Y - 100);
				}

				return Option<Point>.None;
			}
		}

		public int LeaveX { get; private set; }

		public int RespawnX { get; private set; }

		public Point Position => self.Position;

		public int GetQueuePosition(int place)
		{
			int distFromCenterInLine = lineStart + lineDistance * place;
			// The offset is positive when the inspector stands at or left of RespawnX, so the line
			// extends toward the respawn side; with the defaults, place 0 is ±40 and place 3 is
			// ±160.
			return self.X <= RespawnX ? distFromCenterInLine : -distFromCenterInLine;
		}

		public void NewPirateArrived()
		{
			// Next phrase, in 120 frames, is a thinking phrase.
			thinking = true;
			actionTimer = 120;
		}

		public void AdvanceQueue()
		{
			// Each remaining pirate's slot drops by one, matching the front pirate's removal just
			// before this call.
			foreach (IQueuePirate pirate in Line)
			{
				pirate.AdvanceInQueue();
			}

			waitingForNewPirate = false;
		}

		public void FirstPirateLeft()
		{
		}

		public void PirateGone(IQueuePirate pirate, bool enteredShip)
		{
			pirate.Requeue();
			if (enteredShip)
			{
				bayManager.CurrentShip.Value.Crewmen++;
			}
		}

		protected override void StartedWorking()
		{
			// First phrase comes 60 frames after work starts.
			actionTimer = 60;
		}

		protected override void UpdateWorking()
		{
			// Facing is restored every update, undoing any turn made in other states.
			self.IsFlipped = originalFlip;

			if (InSightRange(hero, self.definedRectangles))
			{
				CurrentState = State.SpottedHero;
				return;
			}

			Option<Point> target = TargetJumpPoint;
			bool shipAvailable = target.HasValue;
			bool guysToday = Line.Count > 0;
			// Without both a ship and queued pirates, the timer is held at 20, so speech begins
			// about 20 frames after both exist.
			if (actionTimer > 0 && !waitingForNewPirate)
			{
				actionTimer--;

				if (!(shipAvailable && guysToday))
				{
					actionTimer = 20;
				}

				// After a thinking phrase the next line waits 120 frames. After a job line the
				// timer stays at 0 until NewPirateArrived sets it again.
				if (actionTimer == 0)
				{
					bool talked = SaySomethingNew(thinking ? thinkingPhrases : jobs, thinking);

					if (!talked)
					{
						SaySomethingNew(jobs, false);
					}

					if (thinking)
					{
						actionTimer = 120;
					}

					if (talked)
					{
						thinking = !thinking;
					}

					// Adds the bubble to its layer's modified-sprite list after its text and
					// bounds changed.
					speech.Layer.RendertargetModifiedSprites.Add(speech);
				}
			}

			// Bubble hides once changeTimer, set to 60 per phrase, runs out.
			if (speech.Visible && changeTimer > 0)
			{
				changeTimer--;
				if (changeTimer == 0)
				{
					speech.Visible = false;
				}
			}
		}

		private bool SaySomethingNew(string[] phrases, bool thinking)
		{
			// choice is the index of the picked phrase, which selects the job below.
			string s = phrases.GetRandomItem(out int choice);
			if (s == null)
			{
				return false;
			}

			s = Localizer.Lang.GetString(s);

			//Stop displaying after one second.
			changeTimer = 60;
			speech.Visible = true;
			speech.displayText = s;
			speech.storedText = s;

			//position text
			Vector2 textSize = speech.measureText(s);
			// Bubble is 4 pixels wider than the text and 16 shorter, centered over the sprite and
			// placed above its top.
			var adjWidth = (int)textSize.X + 4;
			var adjHeight = (int)textSize.Y - 16;
			speech.X = self.X - (adjWidth / 2);
			speech.Y = self.Y - self.Height - adjHeight;

			((SpeechBubbleRenderer)speech.SpriteRenderer).ArrowX = adjWidth / 2;
			speech.SetDestinationRectBounds(adjWidth, adjHeight);

			//own speech
			var chosenJob = Job.IntoShip;
			// Chosen job is only applied for a job line, not for a thinking phrase.
			switch (choice)
			{
				case 0:
				case 3:
					chosenJob = TargetJumpPoint.HasValue ? Job.IntoShip : Job.WalkOff;
					break;

				case 1:
					chosenJob = Job.WalkOffSad;
					break;

				case 2:
					chosenJob = Job.WalkOff;
					break;
			}

			if (!thinking)
			{
				waitingForNewPirate = true;
				//advance line
				var next = Line.Dequeue();
				AdvanceQueue();
				next.GiveOrder(chosenJob);
			}

			return true;
		}

		/// <summary>
		/// Yields one gunner per slot, facing opposite the inspector, until the slot passes
		/// RespawnX. With the inspector at X 100, RespawnX 250 and the defaults, pirates appear at
		/// 140, 180 and 220 with indices 0 to 2.
		/// </summary>
		private IEnumerable<IQueuePirate> CreatePirates()
		{
			//FORWARD
			if (self.X < RespawnX)
			{
				for (int current = lineStart + self.X, currentIndex = 0; current <= RespawnX; current += lineDistance, currentIndex++)
				{
					var p = TextureSprite.CreateSprite(level, "Enemies\\PirateMinionGunner\\spr_pirateminiongunner_100x100", 100, 100, current, self.Y, self.Layer, true);
					p.setOriginBottom();
					var queuePirate = new QueuePirate(level, p, this, currentIndex);
					p.IsFlipped = !self.IsFlipped;
					p.AddAnimator(queuePirate);
					yield return queuePirate;
				}
			}
			//BEHIND
			else
			{
				// Mirror case: slots step left from the inspector while still at or beyond
				// RespawnX.
				for (int current = -lineStart + self.X, currentIndex = 0; current >= RespawnX; current -= lineDistance, currentIndex++)
				{
					var p = TextureSprite.CreateSprite(level, "Enemies\\PirateMinionGunner\\spr_pirateminiongunner_100x100", 100, 100, current, self.Y, self.Layer, true);
					p.setOriginBottom();
					var queuePirate = new QueuePirate(level, p, this, currentIndex);
					p.IsFlipped = !self.IsFlipped;
					p.AddAnimator(queuePirate);
					yield return queuePirate;
				}
			}
		}

		public InspectingPirate(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// bayManager, leaveX and respawnX are required. RespawnX and the spacing must be set
			// before the line is built below.
			bayManagerId = args.Get<string>("bayManager");
			LeaveX = args.Get<int>("leaveX");
			RespawnX = args.Get<int>("respawnX");
			lineStart = args.GetMaybe<int>("lineStart").OrElse(40);
			lineDistance = args.GetMaybe<int>("lineDistance").OrElse(40);

			originalFlip = self.IsFlipped;

			speech = DefaultSpeechBubble.Create(level.sprites, jobs.GetRandomItem(), self.X, self.Y, self.Layer);
			speech.Visible = false;

			Line = new Queue<IQueuePirate>(CreatePirates());
		}

		private readonly bool originalFlip;
		public bool WaitForPirate;

		private bool thinking, waitingForNewPirate;

		private BayManager bayManager;
		private readonly string bayManagerId;

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// Bay manager is looked up by id from the level's NPC list. TargetJumpPoint and
			// ShipLayer depend on it, so neither works before this runs.
			bayManager = level.npcList[bayManagerId].MustGetAnimator<BayManager>();
			ShipLayer.sortList = true;
		}
	}
}
