/*
 * Plays a short hurt reaction as a popup over the level by drawing a copy of the hero on this
 * screen's own sprite lists. Initialize copies the level hero's position, flip, offset and origin
 * onto the copy and picks a start animation from the level hero's current one. It also starts a
 * wild shake on the shared level camera and attaches a HurtScreenManager, which shakes the copy
 * and later exits the screen. The level's camera sprite is moved onto this screen's main list and
 * returned to its original layer when the screen closes. Initialize must run before the other
 * overrides.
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
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.Screens
{
	internal class HurtScreen : GameScreen
	{
		/// <summary>
		/// shakeX and shakeY are the starting offsets that HurtScreenManager shrinks by 0.5 every
		/// fourth tick; delay is the number of further ticks it waits before exiting.
		/// </summary>
		public HurtScreen(Level level, float shakeX = 0f, float shakeY = 0f, int delay = 0) : base(level.sprites.LoadHandle)
		{
			this.level = level;
			this.shakeAmount = new Vector2(shakeX, shakeY);
			// With zero transition times, the screen appears and leaves in the same frame.
			base.TransitionOnTime = TimeSpan.FromSeconds(0.0);
			base.TransitionOffTime = TimeSpan.FromSeconds(0.0);
			this.delay = delay;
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
			this.cameraMovement.currentRoom = this.currentRoom;
			// The shake is applied to the level's own camera object, because cameraMovement is
			// level.cam.
			this.cameraMovement.SetWildShake(12, 0.5f, 3, null);
			SpriteList layerBack = new SpriteList(this.sprites, 0f, 0f);
			this.sprites.SetSpriteList("0", layerBack);
			SpriteList layerMain = new SpriteList(this.sprites, 1f, 1f);
			this.sprites.SetSpriteList("5", layerMain);
			this.sprites.Camera = this.cameraMovement;
			SpriteList layerFront = new SpriteList(this.sprites, 0f, 0f);
			this.sprites.SetSpriteList("z", layerFront);
			TextureSprite levelHero = this.level.hero;
			this.hero = new TextureSprite(this.sprites);
			// The copy takes three texture strips of 112x96 frames, and its renderer texture is
			// loaded straight away in Initialize.
			this.hero.SetNewTexture("Characters\\Otus\\", 112, 96, new string[]
			{
				"sprOtusHurt_112x96",
				"sprOtusDeathSpin_strip9",
				"sprOtusDie_112x96_strip12"
			});
			this.hero.X = levelHero.X;
			this.hero.Y = levelHero.Y;
			this.hero.SpriteRenderer.loadTexture();
			this.hero.flipped = levelHero.flipped;
			this.hero.Offset = levelHero.Offset;
			this.hero.origin = levelHero.origin;
			// Five animation slots are defined, but this method only ever selects slot 0, 1 or 2,
			// each two frames at 0.15.
			this.heroAnims = new TextureSpriteAnimator(this.sprites, 5);
			this.heroAnims.setAnimationDetails(0, 2, -1, 0, 0.15f, -1, "", 0, null);
			this.heroAnims.setAnimationDetails(1, 2, -1, 0, 0.15f, -1, "", 0, null);
			this.heroAnims.setAnimationDetails(2, 2, -1, 0, 0.15f, -1, "", 0, null);
			this.heroAnims.setAnimationDetails(3, 9, 2, 1, 0.03f, -1, "", 0, null);
			this.heroAnims.setAnimationDetails(4, 12, 0, 0, 0.12f, -1, "", 0, null);
			this.heroAnims.active = true;
			this.heroAnims.Loop = true;
			this.heroAnims.setAnimation(0, true, 0);
			// The start slot follows the level hero's current animation: 18 selects slot 1, 19
			// selects slot 2, and anything else keeps slot 0.
			int currentAnimation = this.level.heroMove.animator.CurrentAnimation;
			if (currentAnimation != 18)
			{
				if (currentAnimation == 19)
				{
					this.heroAnims.setAnimation(2);
				}
			}
			else
			{
				this.heroAnims.setAnimation(1);
			}
			this.hero.AddAnimator(this.heroAnims);
			this.hero.UpdateOffscreen = true;
			// heroAnims is added before the manager. The manager's constructor hides the level
			// hero and disables input until it exits the screen.
			this.hero.AddAnimator(new HurtScreenManager(this.level, this.sprites, this.hero, this.shakeAmount, layerBack, this, this.hero.Offset, this.delay));
			layerMain.AddSprite(this.hero);
			this.sprCamera = this.level.CameraSprite;
			// The original layer is saved because adding the camera sprite to layerMain changes
			// it; OnClose puts it back.
			this.origCameraLayer = this.sprCamera.Layer;
			layerMain.AddSprite(this.sprCamera);
			this.OnClose += delegate()
			{
				this.sprCamera.Layer = this.origCameraLayer;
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
			// The level camera sprite is placed so that the screen is centred on sprCamera's
			// position: the camera keeps its sprite at the centre of the screen, not at a corner.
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
			// Unlike DeathScreen, no back-buffer fade is applied before drawing.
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

		private TextureSpriteAnimator heroAnims;

		private TextureSprite hero;

		private Sprite sprCamera;

		private Vector2 shakeAmount;

		/// <summary>
		/// Passed on to HurtScreenManager; the screen itself does not read it again.
		/// </summary>
		private int delay;

		/// <summary>
		/// Layer the level camera sprite had before this screen took it, restored by OnClose.
		/// </summary>
		private SpriteList origCameraLayer;
	}
}
