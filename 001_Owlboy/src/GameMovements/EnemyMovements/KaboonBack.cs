/*
 * A background sprite that idles until the hero touches its first defined rectangle, then jumps
 * upward and removes itself once it rises above a target height. It adds itself to the level's NPC
 * list so another controller can find it and call StopAnimation, Activate, Antagonize and Jump on
 * it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class KaboonBack : SpriteAnimator
	{

		/// <summary>
		/// Y threshold from the first argument; once self.Y drops below it, the sprite is
		/// destroyed.
		/// </summary>
		private int targetY;
		/// <summary>
		/// Stays 0 until Jump sets it to -6, so the sprite does not move before the jump.
		/// </summary>
		private int velocityY;
		private TextureSpriteAnimator anims;

		public KaboonBack(Level level, TextureSprite self, string[] args) : base(level, self) 
		{
			targetY = args[0].AsInt();
			if (self.spriteID.IsNotNull())
			{
				level.AddToNpcList(self);
			}
		}

		public override void LoadAdditionalContent()
		{
			self.RemoveAnimator<LightweightAnimator>();
			anims = self.CreateAnimations(level, 2, true);
			anims.IncreaseAnimationCapacity(1);
			// Frame speed varies by a random amount so several instances don't animate in step.
			anims.setAnimationDetails(0, 6, -1, 0, 0.12f - Utility.Randomize(0.02f), -1, "idle");
			anims.setAnimationDetails(1, 1, -1, 0, 0.12f, -1, "jump");

			anims.CurrentFrame = Utility.Randomize(anims.CurrentMaxFrame);
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{

			// After one trigger the rectangle list is set to null, so the jump fires only once.
			if (self.definedRectangles != null && self.definedRectangles.Count > 0 && level.hero.Intersects(self.definedRectangles[0]))
			{
				Jump();
				self.definedRectangles.RemoveAt(0);
				self.definedRectangles = null;
			}

			// Worked example: with Y = 160, targetY = 100 and velocity -6, Y reaches 100 after ten
			// updates, which is not below the target, and 94 on the eleventh, when the sprite is
			// destroyed.
			self.Y += velocityY;
			if (self.Y < targetY)
			{
				self.destroy();
			}

			base.Update(parent);
		}

		public void StopAnimation()
		{
			anims.active = false;
			anims.CurrentFrame = 0;
		}

		public void Antagonize()
		{
			anims.active = true;
			anims.setAnimation(0, true, Utility.Randomize(6));
			anims.setAnimationDetails(0, 6, 3, 0, 0.06f + Utility.Randomize(0.02f), -1, "");
		}

		public void Activate()
		{
			anims.active = true;
			anims.setAnimation(0, true, Utility.Randomize(6));
			anims.setAnimationDetails(0, 6, -1, 0, 0.12f - Utility.Randomize(0.02f), -1, "idle");
		}

		public void Jump()
		{
			AudioManager.PlaySound("KaboonBackJump", "sndLavaMonkeyJump1");
			anims.setAnimation("jump", false, 0);
			velocityY = -6;
		}
	}
}
