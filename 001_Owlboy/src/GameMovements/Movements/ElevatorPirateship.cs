/*
 * Runs a multi-stop elevator car that the hero rides between fixed heights, with a gear, floor
 * platform and two chains linked to it. The constructor parses the stops and each stop's events
 * from the arguments and snaps them to the 16-pixel grid. It restores the last stop from level
 * flags and builds the linked sprites. Each Update first syncs those sprites to currentY. It then
 * moves the car toward targetY while carrying the hero and camera, or waits at a stop for Up/Down
 * input. While inactive, it lets velocity from Rise or Lower coast to a halt. Arriving fires the
 * stop's arrival event and saves the index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	public class ElevatorPirateship : SpriteAnimator
	{
		/// <summary>
		/// Vertical shift from the car's Y to the floor and gear; both chain heights and insideRect
		/// include it.
		/// </summary>
		protected const int FloorOffset = 67;

		protected readonly ShakerMovement gearShake;
		protected readonly ShakerMovement chainShakeL;
		protected readonly ShakerMovement chainShakeR;
		protected readonly ShakerMovement elevatorShake;
		
		protected readonly TextureSprite sprChainL;
		protected readonly TextureSprite sprChainR;
		protected readonly TextureSprite sprFloor;
		protected readonly TextureSprite sprGear;
		protected readonly TextureSpriteAnimator animsGear;

		/// <summary>
		/// Stop heights after grid alignment; index 0 is reached with Up and the last index with
		/// Down.
		/// </summary>
		protected readonly int[] destinationYPoints;
		protected readonly string[] eventsOnArrival;
		protected readonly string[] eventsOnDeparture;

		/// <summary>
		/// Hero and camera offsets from the car, recorded when a ride starts and reapplied every
		/// tick of the move.
		/// </summary>
		protected int relativeHeroY;
		protected int relativeCamY;
		
		/// <summary>
		/// Running total of velocity, used only to scroll the chain textures.
		/// </summary>
		private float chainY;
		/// <summary>
		/// Exact float position; self.Y is reset to its truncated value every Update.
		/// </summary>
		private float currentY;
		private int targetY;
		private int targetYPrevious;

		public float VelocityY
		{
			get { return velocityY; }
		}
		private float velocityY;

		private Rectangle insideRect;
		private int currentPoint;

		private bool stopped;
		public bool HeroIsOn = true;
		private bool isInside;

		private float factor;
		/// <summary>
		/// A value other than 3, truncated, marks a scripted ride: on arrival at the bottom the
		/// elevator locks itself.
		/// </summary>
		private float velocityMax = 3f;
		private bool operational = true;

		private string startEventArrival;
		private string startEventDeparture;

		/// <summary>
		/// Rounds up to the next multiple of 16 and adds 6. For example, 100 becomes 112 + 6 = 118
		/// and 96 becomes 102.
		/// </summary>
		private int AlignWithGrid(int yPos)
		{
			int alignY = Utility.Ceil(yPos / 16f) * 16;
			return alignY + 6;
		}

		public ElevatorPirateship(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			active = false;

			//Sets the destinations to the arraypoints
			int length = args.Count;
			destinationYPoints = new int[length];

			// Sets the events on the arraypoints
			eventsOnArrival = new string[length];
			eventsOnDeparture = new string[length];

			for (int i = 0; i < length; i++)
			{
				// Splits the events from the destinations
				string[] args_split = args[i].Split('-');

				int yPos = Parse.AsInt(args_split[0]);
				destinationYPoints[i] = yPos;

				if (args_split.Length > 1)
				{
					eventsOnArrival[i] = args_split[1];
					AddEvent(args_split[1]);
				}


				if (args_split.Length > 2)
				{
					eventsOnDeparture[i] = args_split[2];
					AddEvent(args_split[2]);
				}
			}

			// Align with grid
			self.setOriginMiddle();
			self.Y = AlignWithGrid(self.Y);

			for(int i = 0; i < destinationYPoints.Length; i++)
			{
				destinationYPoints[i] = AlignWithGrid(destinationYPoints[i]);

				// The stop matching the aligned start height becomes current; if none matches, it
				// stays 0.
				if (self.Y == destinationYPoints[i])
					currentPoint = i;
			}

			// From Flags local object
			if (level.Flags.ContainsKey(level.fileName + self.spriteID))
			{
				int previousPoint = currentPoint;
				currentPoint = level.Flags[level.fileName + self.spriteID];

				self.Y = destinationYPoints[currentPoint];

				// Events for a restored stop are kept and only registered later in
				// LoadAdditionalContent.
				if (Utility.IsNotNull(eventsOnArrival[currentPoint]))
					startEventArrival = eventsOnArrival[currentPoint];

				if (Utility.IsNotNull(eventsOnArrival[currentPoint]))
					startEventDeparture = eventsOnDeparture[previousPoint];
			}
			else
			{
				level.Flags[level.fileName + self.spriteID] = currentPoint;
			}

			elevatorShake = new ShakerMovement(level, self);
			self.AddAnimator(elevatorShake);

			var layerWalls = level.layerDictionary["wallLayer"];
			var layerSprites = level.layerDictionary["spriteLayer"];

			// Create GFX
			sprFloor = CreateSprite("levels\\dungeonpirate\\platform",
				172, 33, self.X, self.Y + 13 + FloorOffset, layerWalls, int.MinValue, int.MinValue, true);

			sprFloor.offsetY = 2;
			sprFloor.SetObstacleRect(-90, 59, 180, 16);
			sprFloor.ObstacleEnabled = true;
			self.addLinkedSprite(sprFloor);
			sprFloor.spriteID = self.spriteID + "floor";

			level.AddToObstacleList(sprFloor);

			sprGear = CreateSprite("levels\\dungeonpirate\\spr_ElevatorGear_102x47",
				102, 47, self.X, self.Y - 90 + FloorOffset, layerSprites, int.MinValue, int.MinValue, true);
			sprGear.spriteID = self.spriteID + "Gear";

			Rectangle[] rectTransform = new Rectangle[] { new Rectangle(-100, -34, 200, 10) };

			sprGear.SetObstacleRects(rectTransform);
			sprGear.ObstacleEnabled = true;
			level.AddToObstacleList(sprGear);

			self.addLinkedSprite(sprGear);

			// The gear's animation speed is set each Update from velocity, so it turns only while
			// the car moves.
			animsGear = new TextureSpriteAnimatorReversed(level, sprGear, 1);
			animsGear.setAnimationDetails(0, 4, -1, 0, 0, -1, "");
			animsGear.active = true;
			sprGear.AddAnimator(animsGear);

			gearShake = new ShakerMovement(level, sprGear);
			sprGear.AddAnimator(gearShake);
			sprGear.spriteID = self.spriteID + "Gear";

			// Create Chains
			sprChainL = TextureSprite.CreateSprite(level, "Levels//DungeonPirate//chainLoop_16x128",
				16, 128, self.X - 28, self.definedRectangles[0].Top, layerWalls);

			sprChainL.SetOrigin(8, 0);
			sprChainL.TexRenderer.Repeat = true;
			sprChainL.SetDestinationRectHeight(self.Y - 90 + FloorOffset - sprChainL.Y);
			sprChainL.TexRenderer.SetSourceRectHeight(sprChainL.DestinationRect.Height);

			chainShakeL = new ShakerMovement(level, sprChainL);
			sprChainL.AddAnimator(chainShakeL);

			sprChainR = TextureSprite.CreateSprite(level, "Levels//DungeonPirate//chainLoop_16x128",
				16, 128, self.X + 28, self.definedRectangles[0].Top, layerWalls);

			sprChainR.SetOrigin(8, 0);
			sprChainR.TexRenderer.Repeat = true;
			sprChainR.SetDestinationRectHeight(self.Y - 90 - sprChainR.Y);
			sprChainR.TexRenderer.SetSourceRectHeight(sprChainR.DestinationRect.Height);

			chainShakeR = new ShakerMovement(level, sprChainR);
			sprChainR.AddAnimator(chainShakeR);

			//Created the usable rectangles for the player
			insideRect = new Rectangle(self.X - 48, self.Y - 128 + FloorOffset, 96, 20);

			// Set current sprite Y pos
			currentY = self.Y;

			targetY = self.Y;
			targetYPrevious = targetY;

			// This sprite ID starts out of service until StartElevator turns it on.
			if (self.spriteID == "Elevator03")
				operational = false;
		}

		public override void LoadAdditionalContent()
		{
			if (Utility.IsNotNull(startEventArrival))
				AddEvent(startEventArrival);

			if (Utility.IsNotNull(startEventDeparture))
				AddEvent(startEventDeparture);

			base.LoadAdditionalContent();
		}

		#region Helpers
		/// <summary>
		/// Creates the sprite at the car's position and sets its origin so it draws at (relX,
		/// relY). With origBottom, that point becomes bottom-center. For the floor, X gives 0 +
		/// 172/2 = 86 and Y gives -80 + 33 = -47.
		/// </summary>
		private TextureSprite CreateSprite(string texture, int w, int h, int relX, int relY, SpriteList layer, int origX = int.MinValue, int origY = int.MinValue, bool origBottom = false)
		{
			var sprite = TextureSprite.CreateSprite(level, texture, w, h, self.X, self.Y, layer);
			int relOrigX = self.X - relX;
			int relOrigY = self.Y - relY;
			
			if (origX != int.MinValue)
				relOrigX -= origX;
			if (origY != int.MinValue)
				relOrigY -= origY;
			if (origBottom)
			{
				relOrigX += sprite.Width / 2;
				relOrigY += sprite.Height;
			}

			sprite.SetOrigin(relOrigX, relOrigY);
			return sprite;
		}
		#endregion

		#region Controls
		public void Activate()
		{
			active = true;
		}
		public void Deactivate()
		{
			active = false;
		}
		public void StopElevator()
		{
			// Freezes at the current pixel and makes it the target, so the move branch idles.
			// stopped also blocks Up/Down input until StartElevator clears it.
			currentY = self.Y;

			targetYPrevious = targetY;
			targetY = self.Y;

			velocityY = 0;

			stopped = true;

			AudioManager.PlaySound("ElevatorPirateShipStopElevator", "sndExplodeBig");
			level.cam.SetShakeAmount(3, 0.1f);
		}
		public void StartElevator(int targetPoint, float velocityMax)
		{
			// Scripted ride to a stop; a velocityMax other than 3 locks the elevator on arrival.
			currentPoint = targetPoint;

			targetYPrevious = targetY;
			targetY = destinationYPoints[targetPoint];

			operational = true;
			active = true;
			stopped = false;

			this.velocityMax = velocityMax;
		}

		public void Rise()
		{
			self.UpdateOffscreen = true;

			// Pushes the car up by 1.25 per call, limited to 16. Lower is limited to 4. Both only
			// take effect in the inactive coasting branch.
			float maxFall = 16;

			velocityY -= 1.25f;
			velocityY = Utility.Clamp(velocityY, -maxFall, maxFall);
		}

		public void Lower()
		{
			self.UpdateOffscreen = true;

			float maxFall = 4;

			velocityY += 1.25f;
			velocityY = Utility.Clamp(velocityY, -maxFall, maxFall);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			//Linked sprites seem to have the position of the first one
			self.Y = (int)currentY;
			sprGear.Y = self.Y;
			sprFloor.Y = self.Y;
			insideRect.Y = self.Y - 28 + FloorOffset;

			// Angle and fake collisions
			sprGear.angle = self.angle;
			sprFloor.angle = self.angle;

			sprFloor.offsetY = self.offsetY;
			sprGear.offsetY = self.offsetY;

			chainY += velocityY;

			// Make some noise and shakes on fast movement 
			float absVelocityY = Utility.Abs(velocityY);
			if (absVelocityY > 0)
			{
				gearShake.SetShakeAmount(absVelocityY / 2, 0, true);
				chainShakeL.SetShakeAmount(absVelocityY / 2, 0, true);
				chainShakeR.SetShakeAmount(absVelocityY / 2, 0, true);
				
				// Faster movement ticks more often. At speed 3 a tick sounds every 9 frames; from
				// speed 11 up it sounds every frame.
				int tickSound = (12 - (int)absVelocityY);
				if (tickSound < 1)
					tickSound = 1;

				if (level.ticks % tickSound == 0)
					AudioManager.PlaySound("ElevatorPirateshipTick", "break");
			}

			// chain and gear animation    
			sprChainL.SetDestinationRectHeight(self.Y - 90 + FloorOffset - sprChainL.Y);
			sprChainL.TexRenderer.SetSourceRectHeight(sprChainL.DestinationRect.Height);

			sprChainR.SetDestinationRectHeight(self.Y - 90 + FloorOffset - sprChainR.Y);
			sprChainR.TexRenderer.SetSourceRectHeight(sprChainR.DestinationRect.Height);

			if (!active)
			{
				sprChainR.TexRenderer.SetSourceRectY((int)(chainY / 2));
				sprChainL.TexRenderer.SetSourceRectY((int)(-chainY * 2));
			}
			else
			{
				sprChainR.TexRenderer.SetSourceRectY((int)(chainY / 2));
				sprChainL.TexRenderer.SetSourceRectY((int)(-chainY * 2));
			}

			animsGear.setAnimationSpeed(0, -velocityY * 0.2f);
			// end of chain animation
			
			if(operational)
			{
				if (active)
				{
					bool heroInside = level.hero.CollidesWith(insideRect);
					bool standingOnIt = !level.heroMove.IsFlying && Collisions.StandingOn(level.hero, level.heroMove.PlayerGravity, sprFloor);

					// Shows only the available directions, and only while the car is nearly still.
					if (heroInside && standingOnIt)
					{
						string upKey = Input.mouseControl ? "key" : "Up";
						string downKey = Input.mouseControl ? "key" : "Down";

						if (Utility.Abs(velocityY) <= .1f)
						{
							if(Input.mouseControl)
							{
								if (currentPoint > 0)
									level.guiUpdater.SetTooltipRight("up", "key", "w");
								if (currentPoint < destinationYPoints.Length - 1)
									level.guiUpdater.SetTooltipLeft("down", "key", "s");
							}
							else
							{
								if (currentPoint > 0)
									level.guiUpdater.SetTooltipRight("up", upKey);
								if (currentPoint < destinationYPoints.Length - 1)
									level.guiUpdater.SetTooltipLeft("down", downKey);
							}
						}
						// centers animation
						if (level.hero.X != parent.X)
						{ 
							if (level.hero.X < parent.X)
							{
								level.hero.X += 2;

								var heroMove = level.heroMove;

								if (level.hero.X >= parent.X)
								{
									level.hero.X = parent.X;
									heroMove.RestoreAnimation();
								}
								else
								{
									heroMove.PlayWalkingAnimation();
								}
							}

							if (level.hero.X > parent.X)
							{
								level.hero.X -= 2;

								var heroMove = level.heroMove;

								if (level.hero.X <= parent.X)
								{
									level.hero.X = parent.X;
									heroMove.RestoreAnimation();
								}
								else
								{
									heroMove.PlayWalkingAnimation();
								}
							}
						}
					}

					// Larger Y is lower on screen. Speed grows by 0.1 per tick up to velocityMax,
					// and the hero and camera ride at their recorded offsets.
					if (currentY < targetY)
					{
						if (velocityY < velocityMax)
							velocityY += .1f;

						currentY += velocityY;
						level.hero.Y = self.Y + relativeHeroY;
						level.cam.y = self.Y + relativeCamY;

						if (currentY >= targetY) //Arrived at bottom 
						{
							AudioManager.PlaySound("ElevatorPirateshipMoveDown", "elevatorStart");

							currentY = targetY;
							self.Y = (int)currentY;

							level.hero.Y = self.Y + relativeHeroY;
							// Lifts the hero a pixel at a time until the bottom check stops
							// reporting contact.
							while (level.heroMove.gravity.CheckBottom(null))
								level.hero.Y--;

							velocityY = 0f;

							// Shake only once
							elevatorShake.SetShakeAmount(0, 3);

							if (Utility.IsNotNull(eventsOnArrival[currentPoint]))
								StartEvent(eventsOnArrival[currentPoint]);

							level.Flags[level.fileName + self.spriteID] = currentPoint;

							// Scripted rides end here: the elevator shuts down, jumping stays off,
							// and gravity and input return to the hero.
							if ((int)velocityMax != 3)
							{
								operational = false;
								active = false;

								level.heroMove.CanJump = false;

								level.cam.SetShakeAmount(3, 0.2f);
	                                    
								level.heroMove.PlayerGravity.active = true;
								level.heroMove.InputDisabled.CancelRequest("elevator");
							}
						}
					}
					else if (currentY > targetY)
					{
						if (velocityY > -velocityMax)
							velocityY -= .1f;

						currentY += velocityY;
						level.hero.Y = self.Y + relativeHeroY;
						level.cam.y = self.Y + relativeCamY;

						if (currentY <= targetY) //Arrived at top
						{
							currentY = targetY;
							velocityY = 0f;

							AudioManager.PlaySound("ElevatorPirateshipMoveUp", "elevatorStart");

							// Shake only once
							elevatorShake.SetShakeAmount(0, 3);

							if (Utility.IsNotNull(eventsOnArrival[currentPoint]))
								StartEvent(eventsOnArrival[currentPoint]);

							level.Flags[level.fileName + self.spriteID] = currentPoint;
						}
					}
					else if(!stopped)
					{
						var input = Input.State;

						// Unlocks the walking
						if (level.hero.X == self.X)
						{
							// Press and move the elevator forces unlocking.
							if (input.Right)
							{
								active = false;

								level.heroMove.InputDisabled.CancelRequest("elevator");
								level.heroMove.CanJump = true;
								
								level.heroMove.PlayerGravity.active = true;
							}

							if (input.Left)
							{
								active = false;

								level.heroMove.InputDisabled.CancelRequest("elevator");
								level.heroMove.CanJump = true;

								level.heroMove.PlayerGravity.active = true;
							}
						}


						if (active)
						{
							/*
							*   Y axis lowereing on positive and rising with inverted axis "-"
							*/

							// elevator up
							if (input.Up && currentPoint > 0)
							{
								// The departure event and OnStartMoving belong to the stop being
								// left, so both run before the index changes.
								if (Utility.IsNotNull(eventsOnDeparture[currentPoint]))
									StartEvent(eventsOnDeparture[currentPoint]);

								OnStartMoving(true);

								currentPoint--;

								targetYPrevious = targetY;
								targetY = destinationYPoints[currentPoint];

								// Offsets are recorded at departure so the hero and camera keep
								// the same spacing during the ride.
								relativeHeroY = level.hero.Y - self.Y;
								relativeCamY = (int)(level.cam.y - self.Y);
							}
							//elevator down
							if (input.Down && currentPoint < destinationYPoints.Length - 1)
							{
								if (Utility.IsNotNull(eventsOnDeparture[currentPoint]))
									StartEvent(eventsOnDeparture[currentPoint]);

								OnStartMoving(false);

								currentPoint++;
								
								targetYPrevious = targetY;
								targetY = destinationYPoints[currentPoint];

								relativeHeroY = level.hero.Y - self.Y;
								relativeCamY = (int)(level.cam.y - self.Y);
							}
						}
					}
				}
				else
				{
					if (Utility.Abs(velocityY) > 0f)
					{
						// Velocity from Rise or Lower carries the car and decays by 0.02 per tick.
						// One Rise from rest (-1.25) takes about 63 ticks to stop.
						currentY += velocityY;

						// Slow down to a stop
						velocityY = Utility.StepTowards(velocityY, 0.02f, 0f);

						if (velocityY == 0)
						{
							// Setting the target to the stopping point keeps the active branch
							// from moving the car once the hero steps in.
							targetY = (int)currentY;

							AudioManager.PlaySound("ElevatorPirateshipMove", "break");
						}
						else
						{
							// Overshooting the top stop counts as a crash: a hard impact if faster
							// than 2, otherwise a light rattle. Then the car snaps to stop 0 and
							// fires its arrival event.
							if (velocityY < 0 && currentY < destinationYPoints[0]) //going up Y axis animation
							{
								if (velocityY < -2f)
								{
									AudioManager.PlaySound("ElevatorPirateshipExplode", "sndExplodeBig");

									level.cam.SetShakeAmount(3f, 0.25f);
									elevatorShake.SetShakeAmount(0, 3);
								}
								else
								{
									elevatorShake.SetShakeAmount(0, 2);

									chainShakeL.SetShakeAmount(2, 0);
									chainShakeR.SetShakeAmount(2, 0);
								}

								if (Utility.IsNotNull(eventsOnArrival[0]))
									StartEvent(eventsOnArrival[0]);

								velocityY = 0f;
								currentY = destinationYPoints[0];

								currentPoint = 0;
								targetY = (int)currentY;

								AudioManager.PlaySound("ElevatorPirateshipRushDown", "break");
							}

							// The same impact handling applies at the bottom, snapping to the last
							// stop.
							if(velocityY > 0 && currentY > destinationYPoints[destinationYPoints.Length - 1]) // going down Y axis animation
							{ 
								if (velocityY > 2f)
								{
									AudioManager.PlaySound("ElevatorPirateshipExplodeBig", "sndExplodeBig");

									level.cam.SetShakeAmount(3f, 0.25f);
									elevatorShake.SetShakeAmount(0, 3);
								}
								else
								{
									elevatorShake.SetShakeAmount(0, 2);

									chainShakeL.SetShakeAmount(2, 0);
									chainShakeR.SetShakeAmount(2, 0);
								}

								if (Utility.IsNotNull(eventsOnArrival[destinationYPoints.Length - 1]))
									StartEvent(eventsOnArrival[destinationYPoints.Length - 1]);

								velocityY = 0f;
								currentY = destinationYPoints[destinationYPoints.Length - 1];

								currentPoint = destinationYPoints.Length - 1;
								targetY = (int)currentY;

								AudioManager.PlaySound("ElevatorPirateshipRushToBottom", "break");
							}
						}
					}

					if (!isInside)
					{	
						bool isMoving = level.heroMove.IsFlying;

						// Boarding requires the hero to be grounded and overlapping insideRect.
						// isInside then stays set until the hero leaves, so boarding happens once
						// per visit.
						if (!isMoving && level.hero.collisionRect.Intersects(insideRect))
						{
							isInside = true;
							active = true;

							level.heroMove.InputDisabled.AddRequest("elevator");
							level.heroMove.CanJump = false;
							level.heroMove.horizontalSpeed = 0;
						}
					}
					else if(!level.hero.collisionRect.Intersects(insideRect))
						isInside = false;
				}
			}
		}

		/// <summary>
		/// Called with the direction just before the stop index changes; the default does nothing.
		/// </summary>
		protected virtual void OnStartMoving(bool up) { }
		#endregion
	}
}
