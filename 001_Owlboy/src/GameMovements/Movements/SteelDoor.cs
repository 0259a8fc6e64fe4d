/*
 * A steel door with up to three hit points that only the "explode" action damages; bullet hits are
 * accepted and ignored. Its frame shows the damage: frames 0, 2, 4 or 6 for 3, 2, 1 or fewer hp.
 * At 0 hp its collision area is removed. RespawnDoor restores the collision area and the starting
 * hp and plays the close animation, whose frame 4 triggers a sound and a camera shake in Update. A
 * front-layer overlay sprite shares the door's shaker, so both shake together.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements
{
	public class SteelDoor : SpriteAnimator, IShootable
	{
		public BulletCollisionType bulletCollision { get; private set; }
		public bool IgnoreAim { get { return true; } }

		private int startHp;
		private int hp = 3;
		private ShakerMovement shakeMove;

		public SteelDoor(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			self.CreateAnimations(level, 3);

			self.DefineAnimation(7, -1, 0, 0.12f);
			self.DefineAnimation(10, -1, 0, 0.12f);
			self.DefineAnimation(8, 0, 0, 0.1f); //Close

			self.Animator.active = false;

			int w = 32;
			// A 32-pixel-wide box, centred on the origin and rising the full sprite height above
			// it.
			self.SetCollisionDefinition(-w / 2, -self.Height, w, self.Height);
			self.AddToEnemyList(level);

			level.effects.PrepareMetalDebris(50);
			level.col.AddCollisionArea(self.definedRectangles[0]);

			// hp comes from the first argument and is capped at 3. At 0 or less the door starts on
			// frame 6, although its collision area was already added above.
			hp = Parse.AsInt(args[0]);
			if(hp > 3) { hp = 3; }
			startHp = hp;
			switch(hp)
			{
				case 3: self.Animator.CurrentFrame = 0; break;
				case 2: self.Animator.CurrentFrame = 2; break;
				case 1: self.Animator.CurrentFrame = 4; break;
				default: self.Animator.CurrentFrame = 6; break;
			}

			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			var overlay = level.layerDictionary["frontLayer"];
			// The overlay sits 12 pixels right of the door, or 11 pixels left of it (12 - 23) when
			// flipped.
			var doorExtraSprite = TextureSprite.CreateSprite(level, "levels\\dungeonpirate\\safetyDoorOverlay", 37, 247, self.X + 12, self.Y, overlay, true);
			doorExtraSprite.setOriginBottom();
			doorExtraSprite.IsFlipped = self.IsFlipped;
			doorExtraSprite.AddAnimator(shakeMove);
			if(doorExtraSprite.IsFlipped) { doorExtraSprite.X -= 23; }
		}

		/// <summary>
		/// Bullet hits reach the door through IShootable but change nothing.
		/// </summary>
		public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
		{
			
		}

		public void Open()
		{
			// Only the picture changes here: animation 0 is frozen on frame 6, and the collision
			// area is left as it is.
			self.Animator.setAnimation(0);
			self.Animator.CurrentFrame = 6;
			self.Animator.active = false;
		}

		public void RespawnDoor()
		{
			// Characters overlapping the restored area are moved along the vertical axis for a
			// tall door and along the horizontal axis for a wide one.
			Shift shiftedBy = self.RealDestRect.Height > self.RealDestRect.Width ? Shift.Vertical : Shift.Horizontal;
			level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shiftedBy, true);

			hp = startHp;

			self.Animator.setAnimation(2);
			self.Animator.active = true;
			AudioManager.PlaySound("SteelDoorClose", "shoot1");
		}

		public bool HurtEnemy(int damage, String action = null, SpriteAnimator otherMovement = null)
		{
			if (action == "explode")
			{
				hp--;
				// hp 2 shows frame 2, hp 1 shows frame 4, and 0 or below shows frame 6.
				switch (hp)
				{
					case 1: self.Animator.CurrentFrame = 4; break;
					case 2: self.Animator.CurrentFrame = 2; break;
					default: self.Animator.CurrentFrame = 6; break;
				}

				shakeMove.SetShake(3, 3);

				level.effects.CreateMetalDebris(self.CenterX, self.CenterY, self.Layer, 0, 30, 16, Utility.Randomize(Geometry.Rad(360)), 3, 2);
				if (hp <= 0) { level.col.RemoveCollisionArea(self.definedRectangles[0]); self.Animator.CurrentFrame = 6; }
				return true;
			}
			return false;
		}

		public override void Update(Sprite parent)
		{
			// During the close animation, frame 4 plays the slam sound and shakes the camera. When
			// the animation finishes, the door returns to animation 0 and freezes.
			if (self.Animator.CurrentAnimation == 2)
			{
				if(self.Animator.ChangedFrameTo(4)) { AudioManager.PlaySound("SecurityClosedOrOpened", "sndBoulderLandWeak"); level.cam.SetWildShake(6, 0.25f, 3); }
				if (self.Animator.AnimationFinished) { self.Animator.setAnimation(0); self.Animator.active = false; }
			}
			base.Update(parent);
		}
	}
}
