/*
 * Shows a gunner unlock as a popup over a level. It builds its own SpriteHandler with three lists,
 * reuses the level's camera and GUI renderer, and attaches an UnlockGunnerManager to the gunner
 * sprite. The manager plays the sequence and calls ExitScreen when done. Initialize must run
 * before LoadGraphicsContent and ResizeAndReload, since sprites is only created there. While the
 * screen is open, the level's camera sprite is moved into the screen's black list and put back on
 * its original layer by the OnClose handler.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.Screens
{
	class UnlockGunnerScreen : GameScreen
	{

		Room currentRoom;

		ContentManager content;
		SpriteHandler sprites;

		Level level;
		CameraMovement cameraMovement;

		Sprite sprCamera;
		TextureSprite sprGunner;

		SpriteList origCameraLayer;

		readonly Color backgroundColor;

		CameraMovement camera;
		HPBarRenderer hpRender;

		string gunnerToUnlock;

		public UnlockGunnerScreen(Level level, string gunnerToUnlock) : base(level.sprites.LoadHandle)
		{
			this.gunnerToUnlock = gunnerToUnlock;
			this.level = level;
			// Fades in over 0.25 s and out over 1 s, and is marked as a popup.
			this.TransitionOnTime = TimeSpan.FromSeconds(0.25);
			this.TransitionOffTime = TimeSpan.FromSeconds(1.0);
			IsPopup = true;

			backgroundColor = Color.Black;

			camera = level.cam;
		}

		public override void LoadGraphicsContent(bool loadAllContent)
		{
			// The content manager is created once and kept on later reloads.
			if (content == null)
				content = ScreenManager.GenContentManager();

			sprites.LoadTextures();

			ScreenManager.SpriteBatch.Camera = cameraMovement;
			StealsFocus = true;
			base.LoadGraphicsContent(loadAllContent);

		}


		public override void ResizeAndReload(GraphicsDevice device)
		{
			sprites.ResizeAndReload(device);
			base.ResizeAndReload(device);
		}

		public override void Initialize()
		{
			base.Initialize();

			sprites = new SpriteHandler(this);
			currentRoom = new Room();
			currentRoom.maxX = 640;
			currentRoom.maxY = 360;

			cameraMovement = level.cam;
			// Input and the shared camera are pointed at a fixed 640 by 360 room; both are the
			// level's objects, so the change is visible to the level too.
			Input.camera = cameraMovement;
			cameraMovement.currentRoom = currentRoom;

			SpriteList emptyList = new SpriteList(sprites);
			// Lists are registered under the keys "0", "5" and "z". The gui sprite goes into "0",
			// the camera sprite into "5" and the gunner into "z".
			sprites.SetSpriteList("0", emptyList);

			SpriteList blackList = new SpriteList(sprites, 1, 1);
			sprites.SetSpriteList("5", blackList);
			sprites.Camera = cameraMovement;

			SpriteList guiList = new SpriteList(sprites);
			sprites.SetSpriteList("z", guiList);

			hpRender = new HPBarRenderer(level, "GUI");
			// This renderer is not attached to a sprite here; it is handed to the manager, which
			// shifts its offsetX.
			hpRender.loadTexture();

			TextureSprite gui = new TextureSprite(sprites);
			gui.SpriteRenderer = level.guiRender;
			gui.X = 16;
			gui.Y = 16;
			gui.AddToLayer(emptyList);

			sprGunner = new TextureSprite(sprites, "HUD\\Unlock\\gunnerUnlocks_44x31", 44, 31);
			sprGunner.X = -321;
			sprGunner.Y = -173;
			sprGunner.SetOrigin(0, 0);
			sprGunner.SpriteRenderer.loadTexture();

			guiList.AddSprite(sprGunner);
			// The manager receives this screen so it can end it once its sequence finishes.
			sprGunner.AddAnimator(new UnlockGunnerManager(level,
														  sprites,
														  sprGunner,
														  gunnerToUnlock,
														  hpRender,
														  this));

			sprCamera = level.CameraSprite;
			origCameraLayer = sprCamera.Layer;

			// Adding the level's camera sprite here changes its Layer, so the original is saved
			// first and restored by OnClose.
			blackList.AddSprite(sprCamera);

			OnClose += () => { sprCamera.Layer = origCameraLayer; };
		}


		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// While covered or unfocused, the sprites, and with them the unlock sequence, are not
			// updated.
			if (coveredByOtherScreen || otherScreenHasFocus)
			{
				return;
			}

			sprites.Update(gameTime);

			// The camera keeps its sprite at the centre of the screen, so the position is kept as
			// it is.
			level.CameraSprite.X = sprCamera.X;
			level.CameraSprite.Y = sprCamera.Y;

		}

		public override void CreateRenderTargets(GameTime gameTime)
		{
			ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode,
											BlendState.NonPremultiplied,
											SamplerState.PointClamp,
											DepthStencilState.Default,
											RasterizerState.CullNone);
			base.CreateRenderTargets(gameTime);
			// The sprites' render targets are built inside their own Begin/End pair, using the
			// same states as Draw.
			sprites.CreateRenderTargets(ScreenManager.SpriteBatch);
			ScreenManager.SpriteBatch.End();
		}

		public override void Draw(GameTime gameTime)
		{
			// The fade strength follows TransitionAlpha scaled by 5/6, so it grows and shrinks
			// with the 0.25 s and 1 s transitions.
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 5 / 6);
			ScreenManager.SpriteBatch.Camera = camera;
			ScreenManager.SpriteBatch.fixRoomSize(false);
			ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode,
											BlendState.NonPremultiplied,
											SamplerState.PointClamp,
											DepthStencilState.Default,
											RasterizerState.CullNone);
			sprites.Draw(ScreenManager.SpriteBatch);
			ScreenManager.SpriteBatch.addSides();
			ScreenManager.SpriteBatch.End();
		}
	}
}
