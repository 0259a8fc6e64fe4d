/*
 * Makes a tile drawn above the darkness take on the darkness sprite's colour and opacity. The
 * constructor puts a blend-colour shader on the tile's renderer. LoadAdditionalContent looks up
 * the level's "DarknessControl" animator. Each Update then copies that sprite's tint and alpha
 * into the shader before the base update runs.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.LightMovements
{
	public class AboveDarknessTile : SpriteAnimator
    {
        DarknessControlMovement darknessControl;
        BlendColorShader blendShader;

        public AboveDarknessTile(Level level, TextureSprite self) : base(level, self)
        {
	        blendShader = new BlendColorShader(this._spriteHandler, Color.White, 0.0f);
            self.Shader = blendShader;
            self.TexRenderer.SetUseEffect(true);
		    var mirrored = self.IsFlipped;
        }

        public override void LoadAdditionalContent()
        {
	        // Update reads darknessControl, so this lookup must happen before the first Update.
	        darknessControl = level.npcList["DarknessControl"].GetAnimator<DarknessControlMovement>();
	        base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            blendShader.Color = darknessControl.self.Tint;
            blendShader.Alpha = darknessControl.self.Alpha;
            base.Update(parent);
        }
    }
}
