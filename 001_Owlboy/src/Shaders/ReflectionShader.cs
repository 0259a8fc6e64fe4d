/*
 * Reflects part of the already drawn screen onto a sprite. It copies the screen area beside the
 * sprite into a sprite-sized render target and hands that to the effect as ScreenTexture. It then
 * copies the screen through a second target and back, and restarts the batch with the effect. Both
 * targets are created on the first BeginEffect and reused afterwards.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.Shaders {
	public class ReflectionShader : SpriteShader {
		
		private RenderTarget2D container;
        private RenderTarget2D mirrorSurface;

		private TextureSprite self;
		private Level level;

		public ReflectionShader( Level level, string effectname, TextureSprite parent ) : base( level.sprites, effectname ) {
			this.level = level;
			self = parent;
		}

		public override void BeginEffect( SpriteBatch spriteBatch, GameTime gameTime ) {
             
			if( container == null ) {
				// The container has a fixed size of 800 by 600, whatever the size of the game
				// surface.
				container = TextureHandler.GenerateRenderTarget( 800, 600, level.sprites.GameScreen.LoadHandle );
			}
			if( mirrorSurface == null ) {
				mirrorSurface = TextureHandler.GenerateRenderTarget( self.Width, self.Height, level.sprites.GameScreen.LoadHandle );
			}

			var totalScreen = ScreenManager.gameSurface;

			spriteBatch.GraphicsDevice.SetRenderTarget( mirrorSurface );
			// The source is the area one sprite width to the left of the sprite, in screen space
			// relative to the camera center. Example: sprite X 500, camera x 400, screen width 320
			// and Width 32 give 500 − 240 − 32 = 228.
			var sourceRect = new Rectangle(self.X - (int)(level.cam.x - level.cam.getRealScreenWidth() / 2) - self.Width, self.Y - (int)(level.cam.y - level.cam.getRealScreenHeight() / 2), self.Width, self.Height);
			var destRect = new Rectangle(0, 0, mirrorSurface.Width, mirrorSurface.Height);
			spriteBatch.Draw( totalScreen, destRect, sourceRect, Color.White );
			var tex = (Texture2D) mirrorSurface;

			// Setting the texture before drawing into container lets the effect read the mirrored
			// strip.
			spriteBatch.GraphicsDevice.SetRenderTarget( container );
			effect.Parameters["ScreenTexture"].SetValue( tex );
			spriteBatch.Draw( totalScreen, new Rectangle( 0, 0, totalScreen.Width, totalScreen.Height ), null, Color.White );

			// The screen is copied into container and then back onto the game surface.
			spriteBatch.GraphicsDevice.SetRenderTarget( totalScreen );
			spriteBatch.Draw(  container, new Rectangle( 0, 0, totalScreen.Width, totalScreen.Height ), null,Color.White );
			
			spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
		}
	}
}
