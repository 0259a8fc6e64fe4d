/*
 * Runs the base sway every update and then casts the renderer's shader to SwayShader, so a shader
 * of any other type makes the cast throw.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Color = Microsoft.Xna.Framework.Color;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements {
	public class CutsceneBackgroundFlames : Sway {
		public CutsceneBackgroundFlames(Level level, TextureSprite self) : base(level, self) {
			
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			var shader = (SwayShader) self.TexRenderer.shader;
		}
	}
}
