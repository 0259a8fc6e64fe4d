/*
 * Gives a sprite an animation whose frame value comes from the "strip" number in its texture name,
 * then attaches a ScriptedMovement that receives the same argument array.
 */
using System;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class ScriptParticle : SpriteAnimator
	{
		public ScriptParticle(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{	
			string texName = self.TexRenderer.textureName[0];

			var array = texName.Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			int texStrip = 0;
			// Only the first segment containing "strip" counts: "fx_8x8_strip6" yields 6, and a
			// name with no such segment leaves texStrip at 0.
			foreach (var c in array)
			{
				if (c.Contains("strip"))
				{
					string numString = c.Replace("strip", "");
					texStrip = GamedevUtility.Parse.AsInt(numString);
					break;
				}
			}

			self.CreateAnimations (level, 1);
			self.DefineAnimation (texStrip, -1, 0, 0.12f);

			self.AddAnimator (new ScriptedMovement (level, self, args));
		}
	}
}
