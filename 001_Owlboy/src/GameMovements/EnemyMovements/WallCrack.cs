/*
 * Sets up a hidden wall crack sprite with three animations, picking the reverse or normal crack
 * textures by its current texture path; its update adds nothing to the base.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.EnemyMovements
{
	public class WallCrack : SpriteAnimator
	{
		public WallCrack(Level level, TextureSprite self) : base(level, self)
		{
			// The placed origin is saved before the texture swap and animation setup and restored
			// afterwards, so the crack keeps the origin it was placed with.
			Vector2 origin = self.origin;
			// Exact string match: only this reverse path selects the reverse set, and any other
			// texture gets the normal crack set.
			if (self.Texture == "Levels\\MolstromsCabin\\WallCracks\\spr_wallCrackReverse_343x312_strip5")
			{
				self.SetNewTexture("Levels\\MolstromsCabin\\WallCracks\\", 343, 312, new string[]
				{
					"spr_wallCrackReverse_343x312_strip5",
					"crackReverse2_strip4",
					"crackReverse3_strip5"
				});
			}
			else
			{
				self.SetNewTexture("Levels\\MolstromsCabin\\WallCracks\\", 343, 312, new string[]
				{
					"spr_wallCrack_343x312_strip5",
					"crack2_strip4",
					"crack3_strip5"
				});
			}
			self.CreateAnimations(level, 3, false, null);
			self.DefineAnimation(5, 0, 0, 0.05f, -1, "", null);
			self.DefineAnimation(4, 0, 0, 0.05f, -1, "", null);
			self.DefineAnimation(5, 0, 0, 0.05f, 0, "", null);
			self.origin = origin;
			self.Visible = false;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}
	}
}
