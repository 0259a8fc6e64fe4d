/*
 * Slides a door and a set of named piece sprites vertically to a requested height, and moves the
 * door's obstacle rectangle with them. The constructor records each piece's starting Y and the
 * obstacle's starting Y. After MoveToY sets a target, Update steps an internal Y by 2 per update
 * and applies the change from the start to every piece and to the obstacle. It shakes the camera
 * and spawns dust from the second and third defined rectangles along the way.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
	class LavaRockBlastDoor : BaseEnemyMovement
	{
		readonly TextureSprite[] pieces;
		readonly int[] origYs;

		readonly float origY;
		readonly float origObsY;
		float y;
		float targetY;

		public LavaRockBlastDoor(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			List<string> names = args.GetNameRange();
			pieces = names.Select(id => (TextureSprite)level.storedSprites[id]).ToArray();
			origYs = pieces.Select(p => p.Y).ToArray();
			
			y = origY = self.Y;
			// definedRectangles[0] is in level coordinates, so it is shifted by the door's
			// position to become a local obstacle rectangle.
			self.SetObstacleRect(self.definedRectangles[0].WithOffset( -self.Pos));
			self.ObstacleEnabled = true;
			origObsY = self.ObstacleCollisionList[0].Y;
			level.AddToObstacleList(self);
		}

		public void MoveToY(float target)
		{
			targetY = target;
			AudioManager.PlaySound(@"LavaRockBlastDoorMove", @"rumble1");
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// A target of 0 or less never moves the door, which keeps the default 0 idle. Once y
			// reaches the target this check fails, so the landing sound plays once per move.
			if (targetY > 0 && !Utility.IsCloseTo(targetY, y))
			{
				if (level.ticks % 5 == 0)
				{
					level.cam.SetWildShake(3, 0.2f, 3);
					SetShakeAmount(2, 2, true);
					CreateDust(self.definedRectangles[1], true);
					CreateDust(self.definedRectangles[2], false);
				}
				y = Utility.StepTowards(y, 2, targetY);

				if (Utility.IsCloseTo(y, targetY))
				{
					level.cam.SetWildShake(10, 0.2f, 3);
					AudioManager.PlaySound(@"LavaRockBlastDoorMoved", @"sndCannon");
				}
				
				// The offset is measured from the starting Y, not from the last frame. With origY
				// 400 and target 300, after 10 updates y is 380 and every piece sits 20 px above
				// its own starting Y.
				int offset = (int)(y - origY);
				for (var i = 0; i < pieces.Length; i++)
				{
					TextureSprite piece = pieces[i];
					int origY = origYs[i];
					piece.Y = origY + offset;
					piece.offsetX = self.offsetX;
					piece.offsetY = self.offsetY;
				}

				self.ObstacleCollisionList[0].Y = (int)(origObsY + offset);
			}
		}

		void CreateDust(Rectangle rect, bool isFlipped)
		{
			Vector2 pos = rect.RandomPos();
			var dust = TextureSprite.CreateSprite(level, "Effects\\Dust\\ground_35x26_strip6", 35, 26, pos, self.Layer);
			dust.angle = self.angle + 90.ToRadians();
			dust.Alpha = 0.5f;
			dust.IsFlipped = isFlipped;
			dust.setOriginMiddle();
			dust.AddAnimator(new LightweightAnimator(level, dust, 6, 0.06f + Utility.Randomize(0.02f), false, false));
			dust.AddAnimator(new FadeOutAndDestroy(level, dust, 0.05f + Utility.Randomize(0.02f), 15 + Utility.Randomize(5)));
		}
	}
}
