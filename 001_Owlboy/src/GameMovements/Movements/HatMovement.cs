/*
 * The hat shown on the hero lives on its own sprite, which carries a ShakerMovement and an
 * animator and sits on the level's sprite layer. SetHat destroys the current hat sprite and builds
 * a new one for the given name. It records a hat number in the CurrentHat game flag, the name in
 * level.equippedHat and, for most hats, heroMove.previousHat. DropHat hands the sprite to HatDrop,
 * which throws it off with a spin until it falls below the camera.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class HatMovement : SpriteAnimator
	{
		public TextureSprite sprHat;
		public TextureSpriteAnimator anims;

		bool glowing;
		ShakerMovement shakeMove;

		public HatMovement(SpriteHandler spriteHandler)
		: base(spriteHandler)
		{
			sprHat = new TextureSprite(spriteHandler, "sprHatAlphonse", 112, 96);
			// The origin sits at the bottom edge and X 48, so the hat is placed by its base;
			// SetHat repeats this for every new sprite.
			sprHat.setOriginBottom();
			sprHat.SetOriginX(48);
			shakeMove = new ShakerMovement(level, sprHat);
			shakeMove.AddTo(sprHat);

			// The value -1 means no hat has been set yet; SetHat resets it to 0.
			TimeEquipped = -1;

			anims = new TextureSpriteAnimator(spriteHandler, 3);
			anims.setAnimationDetails(0, 1, 0, 0, 0, -1, "");
			anims.setAnimationDetails(0, 5, 0, 0, 0, -1, "");
			anims.setAnimationDetails(0, 8, 0, 0, 0, -1, "");
			sprHat.AddAnimator(anims);

			level.spriteLayer.AddSprite(sprHat);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			sprHat.SpriteRenderer.loadTexture();
		}

		public void ShakeHat(float x, float y)
		{
			shakeMove.SetShake(x, y);
		}

		public void DropHat(bool flip)
		{
			// The hat sprite itself is thrown; flag 0 and an empty previousHat record that the
			// hero has no hat.
			sprHat.AddAnimator(new HatDrop(level, sprHat, flip));
			level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 0;
			level.heroMove.previousHat = "";
		}

		public int TimeEquipped { get; set; }

		public void SetHat(string hatName)
		{
			sprHat.destroy();
			TimeEquipped = 0;
			// Flag numbers: HAT_GEDDY 1, HAT_ALPHONSE 2, HAT_SPIDERGUY 3, HAT_KERNELLE 4,
			// HAT_GAWKMASK 5, GAWK_HAT 6, and the empty name 0. The two mask names leave
			// previousHat untouched.
			switch (hatName)
			{
				case "HAT_GEDDY":
					sprHat = new TextureSprite(_spriteHandler, "sprHatGeddy", 112, 96);
					sprHat.Visible = true;
					level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 1;
					level.heroMove.previousHat = hatName;
					break;
				case "HAT_ALPHONSE":
					sprHat = new TextureSprite(_spriteHandler, "sprHatAlphonse", 112, 96);
					sprHat.Visible = true;
					level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 2;
					level.heroMove.previousHat = hatName;
					break;
				case "HAT_SPIDERGUY":
					sprHat = new TextureSprite(_spriteHandler, "sprHatTwig_112x96", 112, 96);
					sprHat.Visible = true;
					level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 3;
					level.heroMove.previousHat = hatName;
					break;
				case "HAT_KERNELLE":
					sprHat = new TextureSprite(_spriteHandler, "sprHatAlphonse", 112, 96);
					sprHat.Visible = true;
					level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 4;
					level.heroMove.previousHat = hatName;
					break;
				case "HAT_GAWKMASK":
					sprHat = new TextureSprite(_spriteHandler, "sprHatGawkMask_112x96", 112, 96);
					sprHat.Visible = true;
					level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 5;
					break;
				case "GAWK_HAT":
					sprHat = new TextureSprite(_spriteHandler, "sprHatGawkMask_112x96", 112, 96);
					sprHat.Visible = true;
					level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 6;
					break;
				// The empty name creates no new sprite; it hides the current one and sets the flag
				// to 0.
				case "":
					sprHat.Visible = false;
					level.CurrentPlayerInfo.gameFlags["CurrentHat"] = 0;
					level.heroMove.previousHat = hatName;
					break;
			}
			// Whatever sprite the switch leaves in sprHat gets its texture, origin, shaker and
			// animator set up again and goes back on the sprite layer.
			sprHat.SpriteRenderer.loadTexture();
			sprHat.setOriginBottom();
			sprHat.SetOriginX(48);
			shakeMove = new ShakerMovement(level, sprHat);
			shakeMove.AddTo(sprHat);

			anims = new TextureSpriteAnimator(level.sprites, 3);
			anims.setAnimationDetails(0, 1, 0, 0, 0, -1, "");
			anims.setAnimationDetails(0, 5, 0, 0, 0, -1, "");
			anims.setAnimationDetails(0, 8, 0, 0, 0, -1, "");
			sprHat.AddAnimator(anims);

			level.spriteLayer.AddSprite(sprHat);
			level.equippedHat = hatName;
		}
	}

	public class HatDrop : SpriteAnimator
	{
		float rotateSpeed;

		Vector2 pos;
		Vector2 velocity;

		/// <summary>
		/// The hat pivots near its centre at 45,40 and starts 24 pixels higher. Its launch speed is
		/// 6 plus a random part. The flip flag picks 245 degrees over 285, two angles mirrored
		/// about 270.
		/// </summary>
		public HatDrop(Level level, TextureSprite self, bool flip)
		: base(level, self)
		{
			self.SetOrigin(45, 40);
			self.Y -= 24;
			pos = self.Pos;

			if (flip)
			{
				velocity = Geometry.ToVector(6 + Utility.Randomize(2f), Geometry.Rad(245));
			}
			else
			{
				velocity = Geometry.ToVector(6 + Utility.Randomize(2f), Geometry.Rad(285));
			}
			self.IsFlipped = Utility.Randomize(100) < 50;
			// The spin is 5 degrees plus a random part per update, with an even chance of either
			// direction, and is stored in radians.
			rotateSpeed = 5 + Utility.Randomize(2f);
			if (Utility.Randomize(100) < 50)
			{
				rotateSpeed = -rotateSpeed;
			}
			rotateSpeed = Geometry.Rad(rotateSpeed);
		}

		public override void Update(Sprite parent)
		{
			self.angle += rotateSpeed;
			pos += velocity;
			// Gravity adds 0.2 per update until the downward speed reaches 12.
			if (velocity.Y < 12)
			{
				velocity.Y += 0.2f;
			}
			self.SetPosition(pos);
			// The hat is removed once its position passes the bottom of the camera's view.
			if (pos.Y > level.cam.ViewRect.Bottom)
			{
				self.destroy();
			}
		}
	}
}
