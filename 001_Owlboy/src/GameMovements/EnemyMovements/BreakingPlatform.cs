/*
 * Moves a platform toward a target with speed capped by the remaining distance. After Float it
 * drifts off along a fixed angle with damping, and after Dissolve it explodes and removes itself.
 * Invisible 30-pixel obstacle squares are laid along its first defined rectangle and repositioned
 * each update from stored offsets. Two stopper sprites fetched in LoadAdditionalContent follow at
 * fixed offsets, and that method must run before Update or Float, which use them.
 */
using Owlboy.ScreenManagement;
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BreakingPlatform : BaseEnemyMovement
	{
		public BreakingPlatform(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
			pos = self.Pos;
			obstacleParts = new List<TextureSprite>();
			// Offsets are relative to the sprite. For example, a rectangle spanning -60 to 60
			// gives parts at -60, -30, 0 and 30, and a width not divisible by 30 makes the last
			// part reach past the right edge.
			var rect = self.definedRectangles[0].WithOffset(-self.Pos);
			int obstacleW = 30;
			for (int x = rect.X; x < rect.Right; x += obstacleW)
			{
				var sprite = new TextureSprite(_spriteHandler, "white", obstacleW, obstacleW);
				sprite.X = self.X + x;
				sprite.Y = self.Y + rect.Y;
				sprite.SetCollisionDefinition(0, 0, obstacleW, obstacleW);
				sprite.SetObstacleRect(0, 0, obstacleW, obstacleW);
				sprite.ObstacleEnabled = true;
				sprite.spriteID = "PlatformObstaclePart" + GameInfo.UniqueSpriteId;
				sprite.AddToObstacleList(level);
				sprite.AlterableValues["x"] = x;
				sprite.AlterableValues["y"] = rect.Y;
				sprite.Layer = self.Layer;
				sprite.Alpha = 0;
				obstacleParts.Add(sprite);
			}
			CurrentState = State.LockedAndMoving;
		}

		public override void LoadAdditionalContent()
		{
			topPart = (TextureSprite)level.storedSprites["stopper1"];
			botPart = (TextureSprite)level.storedSprites["stopper2"];
			topPartOffset = topPart.Pos - self.Pos;
			botPartOffset = botPart.Pos - self.Pos;
		}

		enum State { LockedAndMoving, Floating };
		private State CurrentState
		{
			get
			{
				return m_state;
			}
			// Setting the state has side effects: Floating destroys the lower stopper and gives an
			// initial speed of 2 along -20 degrees.
			set
			{
				m_state = value;
				switch (m_state)
				{
					case State.LockedAndMoving:
						velocity = Vector2.Zero;
						self.SetPosition(pos);
						break;
					case State.Floating:
						botPart.destroy();
						velocity = Geometry.ToVector(2f, -Geometry.Rad(20));
						self.SetPosition(pos);
						break;
				}
			}
		}

		public void Float()
		{
			CurrentState = State.Floating;
		}

		public void SetTarget(int x, int y)
		{
			target = new Vector2(x, y);
		}

		public void Dissolve()
		{
			dissolving = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			switch (CurrentState)
			{
				case State.LockedAndMoving:
					velocity += AccelerateToTarget();
					// Each axis cap is 10% of the remaining distance and at most 2, so the
					// platform eases into the target. At 15 pixels away it may move 1.5 per
					// update, and at 5 pixels 0.5. The target is (0,0) until SetTarget is called.
					velocity = ClampVelocity(0.1f);
					pos += velocity;
					break;
				case State.Floating:
					velocity.X *= 0.99f;
					velocity.Y *= 0.95f;
					pos += velocity;
					break;
			}
			UpdateObstacleParts();
			self.SetPosition(pos);
			topPart.SetPosition(pos + topPartOffset);
			botPart.SetPosition(pos + botPartOffset);
		}

		private void UpdateObstacleParts()
		{
			foreach (TextureSprite obstacle in obstacleParts)
			{
				obstacle.X = self.X + obstacle.AlterableValues["x"];
				obstacle.Y = self.Y + obstacle.AlterableValues["y"];
			}
			if (dissolving)
			{
				// dissolveDelay starts at 0, so the first update after Dissolve already reaches -1
				// and triggers the explosions.
				dissolveDelay--;
				SetShakeAmount(2f, 2f);
				if (dissolveDelay <= 0)
				{
					dissolving = false;
					AudioManager.PlaySound("breakingPlatformExplode","sndExplosionSmall");
					level.effects.CreateSmallExplosion(new Vector2(self.Pos.X - 40, self.Pos.Y), self.Layer);
					level.effects.CreateSmallExplosion(self.Pos, self.Layer);
					level.effects.CreateSmallExplosion(new Vector2(self.Pos.X + 40, self.Pos.Y), self.Layer);
					Delay(60, self.destroy);
					Delay(60, topPart.destroy);
					// The obstacle colliders are scheduled on a longer Delay than the visible
					// sprites.
					Delay(80, DestroyColliders);
				}
			}
		}

		private void DestroyColliders()
		{
			foreach (TextureSprite obstacle in obstacleParts)
			{
				obstacle.destroy();
			}
		}

		private Vector2 AccelerateToTarget()
		{
			float x = target.X > pos.X ? 0.1f : -0.1f;
			float y = target.Y > pos.Y ? 0.1f : -0.1f;

			return new Vector2(x, y);
		}

		private Vector2 ClampVelocity(float maxSpeedCoeff)
		{
			float maxX = Math.Abs((target.X - pos.X) * maxSpeedCoeff);
			float maxY = Math.Abs((target.Y - pos.Y) * maxSpeedCoeff);

			float x = Utility.Clamp(velocity.X, -maxX, maxX);
			float y = Utility.Clamp(velocity.Y, -maxY, maxY);

			x = Utility.Clamp(x, -2f, 2f);
			y = Utility.Clamp(y, -2f, 2f);

			return new Vector2(x, y);
		}

		private List<TextureSprite> obstacleParts;
		private Vector2 topPartOffset;
		private Vector2 botPartOffset;
		private TextureSprite topPart;
		private TextureSprite botPart;

		private Vector2 target;
		private State m_state;

		private Vector2 pos;
		private Vector2 velocity;
		private bool dissolving = false;
		private int dissolveDelay = 0;
	}
}
