/*
 * Plays a hit-a-wall reaction as a popup over the level, much like HurtScreen but built from a
 * single die strip. Initialize makes a copy of the hero on this screen's main list from the level
 * hero's position, flip, offset, origin and angle, and starts its die animation at frame 9. It
 * also gives the copy a white FullColorShader that HurtWallScreenManager switches on for its first
 * ticks. The manager then shakes the copy and exits the screen, while the level camera sprite is
 * borrowed onto the main list and has its layer restored on close. Initialize must run before the
 * other overrides.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.Screens
{
	internal class HurtWallScreen : GameScreen
	{
		/// <summary>
		/// There is no delay parameter: HurtWallScreenManager exits as soon as the shake has died
		/// down.
		/// </summary>
		public HurtWallScreen(Level level, float shakeX = 0f, float shakeY = 0f) : base(level.sprites.LoadHandle)
		{
			this.level = level;
			this.shakeAmount = new Vector2(shakeX, shakeY);
			// With zero transition times, the screen appears and leaves in the same frame.
			base.TransitionOnTime = TimeSpan.FromSeconds(0.0);
			base.TransitionOffTime = TimeSpan.FromSeconds(0.0);
			base.IsPopup = true;
		}

		public override void LoadGraphicsContent(bool loadAllContent)
		{
			if (this.content == null)
			{
				this.content = base.ScreenManager.GenContentManager();
			}
			this.sprites.LoadTextures();
			base.ScreenManager.SpriteBatch.Camera = this.cameraMovement;
			this.StealsFocus = true;
			base.LoadGraphicsContent(loadAllContent);
		}

		public override void ResizeAndReload(GraphicsDevice device)
		{
			this.sprites.ResizeAndReload(device);
			base.ResizeAndReload(device);
		}

		public override void Initialize()
		{
			base.Initialize();
			this.sprites = new SpriteHandler(this);
			this.currentRoom = new Room();
			this.currentRoom.maxX = GamedevUtility.Utility.Floor(GameInfo.mapSize.X);
			this.currentRoom.maxY = GamedevUtility.Utility.Floor(GameInfo.mapSize.Y);
			this.cameraMovement = this.level.cam;
			Input.camera = this.cameraMovement;
			// The room and the input camera are set on the level's own camera object, which this
			// screen shares.
			this.cameraMovement.currentRoom = this.currentRoom;
			SpriteList layerBack = new SpriteList(this.sprites, 0f, 0f);
			this.sprites.SetSpriteList("0", layerBack);
			SpriteList layerMain = new SpriteList(this.sprites, 1f, 1f);
			this.sprites.SetSpriteList("5", layerMain);
			this.sprites.Camera = this.cameraMovement;
			SpriteList layerFront = new SpriteList(this.sprites, 0f, 0f);
			this.sprites.SetSpriteList("z", layerFront);
			TextureSprite levelHero = this.level.hero;
			// This overload takes layerMain directly, so unlike HurtScreen, there is no separate
			// AddSprite call for the hero here.
			this.hero = TextureSprite.FromTextureName(this.level, "Characters\\Otus\\sprOtusDie_112x96_strip12", 112, 96, layerMain);
			this.hero.X = levelHero.X;
			this.hero.Y = levelHero.Y;
			this.hero.flipped = levelHero.flipped;
			this.hero.Offset = levelHero.Offset;
			this.hero.origin = levelHero.origin;
			// The angle is copied too, which HurtScreen does not do.
			this.hero.angle = levelHero.angle;
			this.hero.CreateAnimations(this.level, 1, false, this.sprites);
			this.hero.DefineAnimation(12, 0, 0, 0.1f, -1, "die", null);
			this.hero.Animator.setAnimation("die", false, 0);
			// Playback starts at frame 9 rather than at the start of the 12-frame strip.
			this.hero.Animator.CurrentFrame = 9;
			// This solid white shader is switched on and off by HurtWallScreenManager's flash
			// countdown.
			this.hero.TexRenderer.shader = new FullColorShader(this.sprites, "solidColor", Color.White);
			this.hero.TexRenderer.shader.LoadEffect();
			this.hero.UpdateOffscreen = true;
			// The manager's constructor hides the level hero, disables input and spawns landing
			// dust at the copy's position.
			this.hero.AddAnimator(new HurtWallScreenManager(this.level, this.sprites, this.hero, this.shakeAmount, layerBack, this, this.hero.Offset));
			this.sprCamera = this.level.CameraSprite;
			this.origCamLayer = this.level.CameraSprite.Layer;
			layerMain.AddSprite(this.sprCamera);
			// Restores the camera sprite's layer, which was changed when the sprite was added to
			// layerMain.
			this.OnClose += delegate()
			{
				this.sprCamera.Layer = this.origCamLayer;
			};
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			if (coveredByOtherScreen || otherScreenHasFocus)
			{
				return;
			}
			this.sprites.Update(gameTime);
			// Centres the screen on sprCamera: the camera keeps its sprite at the centre of the screen, not at a corner.
			this.level.CameraSprite.X = this.sprCamera.X;
			this.level.CameraSprite.Y = this.sprCamera.Y;
		}

		public override void CreateRenderTargets(GameTime gameTime)
		{
			base.ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			base.CreateRenderTargets(gameTime);
			this.sprites.CreateRenderTargets(base.ScreenManager.SpriteBatch);
			base.ScreenManager.SpriteBatch.End();
		}

		public override void Draw(GameTime gameTime)
		{
			base.ScreenManager.SpriteBatch.Camera = this.cameraMovement;
			base.ScreenManager.SpriteBatch.fixRoomSize(false);
			base.ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			this.sprites.Draw(base.ScreenManager.SpriteBatch);
			base.ScreenManager.SpriteBatch.addSides();
			base.ScreenManager.SpriteBatch.End();
		}

		private Room currentRoom;

		private ContentManager content;

		private SpriteHandler sprites;

		private Level level;

		private CameraMovement cameraMovement;

		private TextureSprite hero;

		private Sprite sprCamera;

		/// <summary>
		/// Starting shake handed to the manager; the screen itself never changes it.
		/// </summary>
		private Vector2 shakeAmount;

		private SpriteList origCamLayer;
	}
}
