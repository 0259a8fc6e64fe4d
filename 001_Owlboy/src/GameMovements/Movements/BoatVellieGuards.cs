/*
 * Builds a boat scene around the host sprite. A ferryman, an underlay and two guards are created
 * at fixed offsets from it. The guards get idle and talk animations and are registered as NPCs,
 * and the host gets a bobbing animator. Each update puts the extras back at those offsets and
 * copies the host's Offset so they move with the bobbing. Destroy removes all five sprites
 * together.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class BoatVellieGuards : SpriteAnimator
	{
		readonly TextureSprite ferryMan, guardLeft, guardRight, underlay;

		public BoatVellieGuards(Level level, TextureSprite self) : base(level, self)
		{
			this.ferryMan = TextureSprite.CreateSprite(@"Characters\Ferryman\spr_Ferryman_63x74", 63, 74, self.X - 81, self.Y - 67, "backLayer", level);
			ferryMan.setOriginBottom();

			this.underlay = TextureSprite.CreateSprite(@"Misc\boatUnderlay_233x46", 233, 46, self.X + 3, self.Y - 64, "backLayer", level);
			underlay.setOriginBottom();
			// int.MinValue gives the underlay the lowest possible zOrder of any sprite.
			underlay.zOrder = int.MinValue;

			this.guardLeft = TextureSprite.CreateSprite(@"Characters\VellieGuards\spr_VellieGuardLeft_45x55", 45, 55, self.X - 1, self.Y - 66, "backLayer", level);
			guardLeft.AddTextures(level, @"Characters\VellieGuards\", "leftTalk_strip10");
			guardLeft.setOriginBottom();

			guardLeft.CreateAnimations(level, 2, true);
			// Animation 0 is a single idle frame and animation 1 is talking; the frame counts 10
			// and 6 match the strip sizes named in the added textures.
			guardLeft.DefineAnimation(1, -1, 0, .12f, -1, "idle");
			guardLeft.DefineAnimation(10, -1, 0, .12f, -1, "talk");
			guardLeft.spriteID = "GuardLeftOnBoat";

			level.AddToNpcList(guardLeft);

			this.guardRight = TextureSprite.CreateSprite(@"Characters\VellieGuards\spr_VellieGuardRight_35x60", 35, 60, self.X + 64, self.Y - 75, "backLayer", level);
			guardRight.AddTextures(level, @"Characters\VellieGuards\", "rightTalk_strip6");
			guardRight.setOriginBottom();

			guardRight.CreateAnimations(level, 2, true);
			guardRight.DefineAnimation(1, -1, 0, .12f, -1, "idle");
			guardRight.DefineAnimation(6, -1, 0, .12f, -1, "talk");
			guardRight.spriteID = "GuardRightOnBoat";

			level.AddToNpcList(guardRight);


			self.addLinkedSprite(guardLeft);
			self.addLinkedSprite(guardRight);
			self.addLinkedSprite(underlay);
			self.addLinkedSprite(ferryMan);

			self.AddAnimator(new BobbingMovement(level, self));
		}

		public void Destroy()
		{
			ferryMan.destroy();
			guardLeft.destroy();
			guardRight.destroy();
			underlay.destroy();
			self.destroy();
		}

		public override void Update(Sprite parent)
		{
			// These offsets must match the ones used at creation, or the extras would jump on the
			// first update; base.Update runs last, after the extras are placed.
			ferryMan.SetPosition(self.X - 81, self.Y - 67);
			underlay.SetPosition(self.X + 3, self.Y - 64);
			guardLeft.SetPosition(self.X - 1, self.Y - 66);
			guardRight.SetPosition(self.X + 64, self.Y - 75);
			ferryMan.Offset = self.Offset;
			underlay.Offset = self.Offset;
			guardLeft.Offset = self.Offset;
			guardRight.Offset = self.Offset;
			base.Update(parent);
		}
	}
}
