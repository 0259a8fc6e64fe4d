/*
 * Drives two kinds of moving pillar. The horizontal lava pillar accelerates between xMin and xMax,
 * waits 60 ticks at each end and, as it nears an end, kills the hero if the hero is inside that
 * end's crush zone. The spike pillar moves one pixel per tick up and down over a set distance with
 * 60-tick pauses. It also carries a separate spike sprite that it creates, registers as an enemy
 * and keeps aligned with itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class MovingLavaPillarMovementHorizontal : SpriteAnimator
	{
		/// <summary>
		/// The level's hero, taken in the constructor; tryCrushHero tests its box against the
		/// crush zones.
		/// </summary>
		private Sprite hero;
		private float velocityX, xPos;
		private int xMin, xMax, delay;
		private Rectangle crushRectangleLeft, crushRectangleRight;

		public MovingLavaPillarMovementHorizontal(SpriteHandler sprites, Sprite parent, 
		                                          TextureSpriteAnimator anims, string[] movementArgs) : 
		                                          base(sprites)
		{
			this.active = true;
			this.hero = this.level.hero;
			this.xPos = parent.X;
			this.xMin = int.Parse(movementArgs[0]);
			this.xMax = int.Parse(movementArgs[1]);
			this.velocityX = 0.1f;

			// A pillar started at xMin begins with a negative velocity, so its first moving tick
			// runs the leftward branch, which at xMin flips it to +0.1 and waits 60 ticks.
			if(this.xPos == this.xMin)
			{
				this.velocityX *= -1;
			}

			this.crushRectangleLeft = Rectangle.Empty;
			this.crushRectangleRight = Rectangle.Empty;
			// The first move waits 60 ticks plus the extra delay from args[2].
			this.delay = 60 + int.Parse(movementArgs[2]); 
			#region crushing mechanism
			// args[3] and args[4] give the X of the 64-wide crush zones at the left and right
			// ends. A value of -1 leaves that zone empty, and tryCrushHero skips empty zones.
			if(int.Parse(movementArgs[3]) != -1)
			{
				this.crushRectangleLeft = new Rectangle(int.Parse(movementArgs[3]), 
				                                        parent.collisionRect.Top - 110, 
				                                        64, 
				                                        parent.collisionDefinition.Height);
			}
			if(int.Parse(movementArgs[4]) != -1)
			{
				this.crushRectangleRight = new Rectangle(int.Parse(movementArgs[4]), 
				                                         parent.collisionRect.Top - 110,
				                                         64,
				                                         parent.collisionDefinition.Height);
			}
			#endregion
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(this.active)
			{
				if(this.delay > 0)
				{
					delay--;
				}
				else
				{
					if(velocityX > 0)
					{
						// Speed grows by 0.1 each tick, so from 0.1 the pillar moves 0.2, 0.3 and
						// 0.4 units on its first ticks, roughly 0.05 n squared units after n
						// ticks.
						velocityX += 0.1f;
						// The crush test runs while the pillar is within 16 units of its end,
						// using the position written on the previous tick.
						if(parent.X + 16 > xMax)
						{
							this.tryCrushHero(this.crushRectangleRight);
						}
						if(parent.X >= xMax)
						{
							parent.X = xMax;
							velocityX = -0.1f;
							delay = 60;
						}
					}
					else
					{
						velocityX -= 0.1f;
						if(parent.X - 16 < xMin)
						{
							this.tryCrushHero(this.crushRectangleLeft);
						}
						if(parent.X <= xMin)
						{
							parent.X = xMin;
							velocityX = 0.1f;
							delay = 60;
						}
					}

					xPos += velocityX;
					// Clamping keeps the float position inside the range even when the accelerated
					// step overshoots an end.
					xPos = MathHelper.Clamp(xPos, xMin, xMax);
					parent.X = (int)xPos;
				}
				
				// Reapplied on every active tick so the pillar keeps the lowest draw order.
				parent.zOrder = int.MinValue;
			}
		}

		public void tryCrushHero(Rectangle crushRectangle)
		{
			if(crushRectangle != Rectangle.Empty && crushRectangle.Intersects(this.hero.collisionRect))
			{
				this.level.heroMove.HurtPlayer(10000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
			}
		}
	}

	#region class MovingSpikePillarMovement

	public class MovingSpikePillarMovement : SpriteAnimator
	{
		private TextureSprite spikes;
		private Sprite hero;
		private int delay, offset, originalY, distance;
		
		public MovingSpikePillarMovement(SpriteHandler sprites, Sprite hero, Sprite parent, 
		                                 SortedList<string, Sprite> obstacleList, 
		                                 SortedList<string, Sprite> enemList, SpriteList currentLayer, 
		                                 bool isFlipped, int distance) : base(sprites)
		{
			delay = 60;
			this.hero = hero;
			originalY = parent.Y;
			active = true;
			offset = 1;
			this.distance = distance;

			if(isFlipped)
			{
				parent.flipped = SpriteEffects.FlipVertically;
				// The flipped pillar's obstacle box is moved 16 units down.
				parent.ObstacleCollisionList[0].Y += 16;
			}

			spikes = new TextureSprite(sprites, "levels\\level2\\spikes", 58, 42);
			spikes.setOriginBottom();
			AnimationCreator.CreateSpikeAnims(sprites, spikes);

			if(!isFlipped)
			{
				// Unflipped pillars pass "1" to the spike movement; flipped ones pass no
				// arguments.
				MovementCreator.CreateSpikeMovement(sprites, spikes, new string[] { "1" });   // Add argument to hitbox calculation
			}
			else
			{
				MovementCreator.CreateSpikeMovement(sprites, spikes, new string[0]);
			}

			spikes.spriteID = parent.spriteID + "-spikes";
			enemList.Add(spikes.spriteID, spikes);
			spikes.addListSubscription(enemList);
			currentLayer.AddSprite(spikes);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if(active)
			{
				if(delay > 0)
				{
					delay--;
				}
				else
				{
					parent.Y += offset;

					// Exact equality works because Y changes by exactly 1 per tick. The pillar
					// turns at originalY + distance and at originalY, pausing 60 ticks each time.
					if((offset > 0 && parent.Y == originalY + distance) || (offset < 0 && parent.Y == originalY))
					{
						offset *= -1;
						delay = 60;
					}
				}

				spikes.X = parent.X;
				// Unflipped spikes sit 10 below the pillar's Y; flipped ones sit 12 above the top
				// of its collision box.
				if(parent.flipped == SpriteEffects.None)
				{
					spikes.Y = parent.Y + 10;
				}
				else
				{
					spikes.Y = parent.collisionRect.Top - 12;
				}

				parent.zOrder = int.MinValue;
			}
		}
	}

	#endregion
}
