/*
 * Makes a hidden wall that slides aside in two stages once Open is called. The constructor
 * arguments are an X offset, a Y offset and a flag name. If that flag is already set, the wall
 * opens at once with OpenInsta. Both Open and OpenInsta remove the wall's collision rectangles
 * right away, before any movement happens.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ExtraWall : SpriteAnimator
	{
		private int targetX, targetY;
		private int moveDelay;
		private bool open;
		private bool isOpened;
		
		public ExtraWall(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			// The target is stored in absolute coordinates. For example, a wall at X=100 with an X
			// offset of 30 gets targetX=130.
			targetX = self.X + args[0].AsInt();
			targetY = self.Y + args[1].AsInt();
			if (level.Flags[args[2]] > 0) // already opened
			{
				OpenInsta();
			}
			level.AddToNpcList(self);
		}

		/// <summary>
		/// The wall moves horizontally first and then vertically, jittering its draw offset and
		/// shaking the camera whenever a leg ends. With offsets of 30 and 60, the trace is 30 steps
		/// every 3rd tick, which takes 90 ticks. Then comes a 45-tick pause. Then come 30 steps of
		/// 2 pixels, which takes another 90 ticks. After that the wall is hidden.
		/// </summary>
		public override void Update(Sprite parent)
		{
			if (!isOpened && open)
			{
				//move horizontally
				if (self.X != targetX)
				{
					if (level.ticks % 3 == 0)
					{
						self.X = self.X.StepTowards(1, targetX);
						self.offsetX = 2 - Utility.Randomize(4);
						self.offsetY = -Utility.Randomize(3);
					}
					if (level.ticks % 5 == 0)
					{
						AudioManager.PlaySound("HiddenWallMoveableHorizontalMoving", "break");
					}
					//reached target spot
					if (self.X == targetX) {
						AudioManager.PlaySound("HiddenWallMoveableHorizontalReachedTarget", "sndRockSmash4");
						// The pause is set only when a horizontal leg finishes. If targetX already
						// equals X, the vertical move starts without waiting.
						moveDelay = 45;
						level.cam.SetWildShake(6, 0.3f);
					}
				}
				else if (self.Y != targetY)
				{
					if (moveDelay > 0)
					{
						moveDelay--;
					}
					else
					{
						if (level.ticks % 3 == 0)
						{
							self.Y = self.Y.StepTowards(2, targetY);
							self.offsetX = 3 - Utility.Randomize(6);
							self.offsetY = 3 - Utility.Randomize(6);
						}
						if (level.ticks % 5 == 0)
						{
							AudioManager.PlaySound("HiddenWallMoveableHorizontalMoving", "break");
						}
						if (self.Y == targetY)
						{
							// isOpened stops all further movement, and the wall stays invisible
							// from then on.
							isOpened = true;
							self.Visible = false;
							AudioManager.PlaySound("HiddenWallMoveableHorizontalReachedTarget", "sndScrewInPlace");
							level.cam.SetWildShake(6, 0.3f);
						}
					}
				}
			}
			base.Update(parent);
		}

		public void Open()
		{
			open = true;
			foreach (Rectangle collisionDef in self.definedRectangles)
			{
				level.RemoveCollisions(collisionDef);
			}
		}

		public void OpenInsta()
		{
			open = true;
			isOpened = true;
			self.Visible = false;
			foreach (Rectangle collisionDef in self.definedRectangles)
			{
				level.RemoveCollisions(collisionDef);
			}
		}
	}
}
