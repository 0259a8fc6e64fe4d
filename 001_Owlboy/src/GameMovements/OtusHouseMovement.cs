/*
 * Drives a house prop's looping two-part animation and, on request, spawns a burst of falling
 * books. OtusHouseMovement plays two four-frame animations in turn, each one starting when the
 * other finishes. CreateBookEffect scatters books over three areas through CreateBook, which
 * cycles through ten book textures with a counter that also sets each book's draw order. Each book
 * gets a gravity movement and a BookPickup that throws it at a random speed and angle. Once the
 * book lands, BookPickup switches it to its second frame and makes it stop ignoring platforms.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements
{
	public class OtusHouseMovement : SpriteAnimator
	{
		/// <summary>
		/// Holds the two animations, indices 0 and 1, that Update plays in turn.
		/// </summary>
		TextureSpriteAnimator anims;
		/// <summary>
		/// Runs 1..10 across CreateBook calls and is never reset between effects, so a second burst
		/// continues the texture sequence where the first stopped.
		/// </summary>
		int currentBook = 1;

		public OtusHouseMovement(Level level, TextureSprite self) : base(level, self)
		{
			anims = new TextureSpriteAnimator(level.sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 4, 0, 0, 0.12f, -1, "", 0, null);
			anims.setAnimationDetails(1, 4, 0, 0, 0.12f, -1, "", 0, null);
			self.AddAnimator(anims);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// When the current animation ends, the other one starts, giving 0, 1, 0, 1 and so on.
			if(anims.AnimationFinished)
			{
				if(anims.CurrentAnimation == 0)
				{
					anims.setAnimation(1, false);
				}
				else
				{
					anims.setAnimation(0, false);
				}
			}
		}

		/// <summary>
		/// Spawns 2 + 2 + 5 = 9 books, each group offset from its own fixed point by a random
		/// amount scaled to that group's width and height.
		/// </summary>
		public void CreateBookEffect()
		{
			for(int i = 0; i < 2; i++)
			{
				int x = 304 + Utility.Randomize(40);
				int y = 286 + Utility.Randomize(10);

				CreateBook(x, y);
			}

			for(int i = 0; i < 2; i++)
			{
				int x = 382 + Utility.Randomize(20);
				int y = 303 + Utility.Randomize(10);

				CreateBook(x, y);
			}

			for(int i = 0; i < 5; i++)
			{
				int x = 302 + Utility.Randomize(40);
				int y = 224 + Utility.Randomize(40);

				CreateBook(x, y);
			}
		}

		private void CreateBook(int x, int y)
		{
			// The default texture and height of 19 cover currentBook 1 and any value without a
			// case; only book 9 gets the taller collision height of 22.
			string textureName = "sprBook1_18x16_strip2";
			int height = 19;

			switch (currentBook)
			{
				case 2:
					textureName = "sprBook2_14x12_strip2";
					break;
				case 3:
					textureName = "sprBook3_13x12_strip2";
					break;
				case 4:
					textureName = "sprBook4_18x13_strip2";
					break;
				case 5:
					textureName = "sprBook5_19x17_strip2";
					break;
				case 6:
					textureName = "sprBook6_13x16_strip2";
					break;
				case 7:
					textureName = "sprBook7_16x16_strip2";
					break;
				case 8:
					textureName = "sprBook8_18x17_strip2";
					break;
				case 9:
					textureName = "sprBook9_15x19_strip2";
					height = 22;
					break;
				case 10:
					textureName = "sprBook10_16x17_strip2";
					break;
			}

			TextureSprite book = TextureSprite.FromTextureName(level, "Misc\\Books\\" + textureName, x, y, level.layerDictionary["aboveLayer"]);
			book.spriteID = "book" + GameInfo.UniqueSpriteId;
			book.setOriginMiddle();
			book.SetCollisionDefinition(-10, -10, 20, height);
			// Z-order follows the book index 1..10, so books in one cycle get distinct draw
			// orders.
			book.zOrder = currentBook;
			book.SetCollisionDefinition(book.collisionDefinition);

			//gravity
			var grav = MovementCreator.CreateGravityMovement(level, book, 0);
			grav.ActiveOffScreen = true;
			// Books fall through platforms while airborne; BookPickup turns this off once the book
			// first touches ground.
			grav.IgnorePlatforms = true;
			grav.ShadowRender = level.shadowRender;
			book.AddAnimator(grav);

			//pick up
			BookPickup pickUp = new BookPickup(level, book, grav);
			pickUp.thrown = true;
			pickUp.CanBePickedUp = false;
			// Launch speed is 2 plus a random amount, and the angle is 290° plus a random spread
			// of up to 30°.
			pickUp.SetVelocity(2f + Utility.Randomize(3f), Geometry.Rad(290 + Utility.Randomize(30)));
			book.AddAnimator(pickUp);

			currentBook++;

			// Wraps after the tenth book: 10 becomes 11, which becomes 1.
			if(currentBook > 10)
			{
				currentBook = 1;
			}
		}
	}

	/// <summary>
	/// Frame 0 of the book is its in-flight look and frame 1 its landed look; the frame also
	/// records whether landing has already happened.
	/// </summary>
	public class BookPickup : PickUpItem
	{
		public BookPickup(Level level, TextureSprite self, Gravity grav) 
			: base(level, self, grav, 0, -16, -16, false, 0)
		{
			self.CreateAnimations(level, 1, false);
			self.DefineAnimation(2, 0, 0, 0.12f, -1, "");
			self.Animator.CurrentFrame = 0;
			IsThrowable = true;
			SpeedMax = 10f;
		}

		public override void Update(Sprite parent)
		{
			if(this.active)
			{
				if(self.Animator.CurrentFrame == 0)
				{
					// The first ground contact switches to frame 1 and restores platform
					// collision; the frame check means this runs once.
					if(grav.collision[Gravity.DOWN])
					{
						self.Animator.CurrentFrame = 1;
						grav.IgnorePlatforms = false;
					}
				}
			}

			// The base update runs after the landing check, so it already sees the new frame and
			// platform setting.
			base.Update(parent);
		}
	}
}
