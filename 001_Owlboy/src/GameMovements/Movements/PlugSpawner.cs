/*
 * Keeps a set number of throwable plugs inside an area. On each active update while its own
 * position is outside the camera view, it counts pickup objects whose ID starts with "plug" and
 * whose collision box touches checkRect, and it spawns one more plug when the count is short. A
 * spawned plug is a new sprite that uses the spawner's own texture, with gravity,
 * pick-up-and-throw behaviour, two animations and a fade-in. It is registered as a pickup and
 * added to the sprite layer. The spawner itself is made invisible.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
	public class PlugSpawner : SpriteAnimator
	{
		private int targetPlugAmount;
		private Rectangle checkRect;

		private int plugsSpawned;

		public PlugSpawner(Level level, TextureSprite self, Rectangle checkRect, int targetPlugAmount) : base(level, self) 
		{
			this.checkRect = checkRect;
			this.targetPlugAmount = targetPlugAmount;
			self.Alpha = 0;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active) { return; }

			var cam = level.cam;
			// Spawning happens only while the spawner point is off camera, so plugs do not appear
			// in view, and at most one plug is added per update.
			if (!cam.IsInCurrentView(self.X, self.Y))
			{
				CheckSpawnPlug();
			}
		}

		private void CheckSpawnPlug()
		{
			int count = 0;
			// The count stops at the target, so the comparison below only asks whether the target
			// was reached.
			foreach (TextureSprite ts in level.pickUpObjectList.Values.Select(sprite => sprite as TextureSprite).Where(ts => ts.spriteID.StartsWith("plug") && ts.collisionRect.Intersects(checkRect) && ts != self))
			{
				count++;
				if (count == targetPlugAmount) { break; }
			}

			//Only create a new if the amount of plugs is lower than the amount requested
			if (count < targetPlugAmount)
			{
				var plug = CreatePlug();
				plug.X = self.X; plug.Y = self.Y;
			}
		}

		private TextureSprite CreatePlug()
		{
			var newPlug = new TextureSprite(_spriteHandler, self.Texture, self.Width, self.Height);
			newPlug.SpriteRenderer.loadTexture();

			newPlug.X = self.X; newPlug.Y = self.Y;
			newPlug.setOriginBottom();

			// Every pickup object that shares the new plug's X when it is checked pushes the plug
			// 30 pixels right.
			foreach(var s in level.pickUpObjectList.Values) { if (s.X == newPlug.X && newPlug != s) { newPlug.X += 30; } }

			Gravity newGravity = MovementCreator.CreateGravityMovement(level.sprites, newPlug, level.collisions, level.obstacleList);
			newGravity.ActiveOffScreen = false;
			newGravity.ShadowRender = level.shadowRender;
			newPlug.AddAnimator(newGravity);

			PickUpItem throwMovement = new PickUpItem(level, newPlug, newGravity);
			throwMovement.IsThrowable = true;
			throwMovement.CanEnemyPickUp = false;
			throwMovement.SpeedMax = 7;
			throwMovement.HeroDamage = 0;
			throwMovement.EnemyDamage = 0;
			throwMovement.ignorePlayerMustBeAbove = true;
			throwMovement.heroCollisionSoundEffect = "strike2";
			newPlug.AddAnimator(throwMovement);
			newPlug.AddOriginY(-14);

			TextureSpriteAnimator allAnims = new TextureSpriteAnimator(level.sprites, 2);
			allAnims.setAnimationDetails(0, 1, 0, 0, 0, -1, "", 0, null);
			allAnims.setAnimationDetails(1, 6, -1, 0, 0.08f, -1, "", 0, null);
			allAnims.active = true;
			newPlug.AddAnimator(allAnims);

			// plugsSpawned keeps IDs unique per spawner, so spawner "A" yields "plugA0", "plugA1"
			// and so on. The "plug" prefix is what CheckSpawnPlug counts.
			newPlug.spriteID = "plug" + self.spriteID + plugsSpawned;
			plugsSpawned++;

			FadeInSprite fadeIn = new FadeInSprite(level.sprites, 0.1f, newPlug);
			newPlug.AddAnimator(fadeIn);

			// The key includes the plug's ID, so each spawn gets its own entry.
			level.pickUpObjectList.Add("fjapfjfjp" + newPlug.spriteID, newPlug);
			level.spriteLayer.AddSprite(newPlug);

			return newPlug;
		}
	}
}
