/*
 * Plays a death sequence as a popup over the level, chosen by a DeathEffect value. The constructor
 * stores the level and the effect. Initialize builds a new SpriteHandler with three sprite lists,
 * reuses the level's camera, and attaches one of three death-manager animators to a sprite on the
 * main list. Update advances those sprites and copies this screen's camera sprite position into
 * the level's camera sprite, and Draw dims what lies beneath before drawing through the shared
 * camera. The other overrides read sprites and cameraMovement, which are only set in Initialize,
 * so Initialize must run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.Screens
{
	internal class DeathScreen : GameScreen
	{
		public DeathScreen(Level level, DeathEffect deathEffect) : base(level.sprites.LoadHandle)
		{
			this.level = level;
			this.deathEffect = deathEffect;
			// Three seconds to come on and 0.2 to leave; Draw scales its darkening by
			// TransitionAlpha, so the dimming builds up over the slower entry.
			base.TransitionOnTime = TimeSpan.FromSeconds(3.0);
			base.TransitionOffTime = TimeSpan.FromSeconds(0.2);
			base.IsPopup = true;
		}

		public override void LoadGraphicsContent(bool loadAllContent)
		{
			// The content manager is made only once, so calling this method again reuses it.
			if (this.content == null)
			{
				this.content = base.ScreenManager.GenContentManager();
			}
			// sprites is created in Initialize, so this call relies on Initialize having already
			// run.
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
			// Room bounds are the map size rounded down, e.g. a map width of 640.7 gives maxX 640.
			this.currentRoom.maxX = GamedevUtility.Utility.Floor(GameInfo.mapSize.X);
			this.currentRoom.maxY = GamedevUtility.Utility.Floor(GameInfo.mapSize.Y);
			// The level's own camera object is reused, not copied, so the room, input camera and
			// shakes set here act on the level's camera as well.
			this.cameraMovement = this.level.cam;
			Input.camera = this.cameraMovement;
			this.cameraMovement.currentRoom = this.currentRoom;
			this.sprites.Camera = this.cameraMovement;
			// The lists are keyed "0", "5" and "z". The back list is handed to the death manager
			// below so it can add sprites of its own to it.
			SpriteList layerBack = new SpriteList(this.sprites, 0f, 0f);
			this.sprites.SetSpriteList("0", layerBack);
			SpriteList layerMain = new SpriteList(this.sprites, 1f, 1f);
			this.sprites.SetSpriteList("5", layerMain);
			this.layer1 = layerMain;
			// Sorting is switched on only for the main list, which holds the sequence sprite and
			// the camera sprite.
			this.layer1.sortList = true;
			SpriteList layerFront = new SpriteList(this.sprites, 0f, 0f);
			this.sprites.SetSpriteList("z", layerFront);
			// Each case puts a 32x32 sprite on the main list and gives the sequence to a manager
			// animator. Normal and EatenByGnome also stop all sounds and music and play their own
			// sound, while Abyss leaves audio alone. Any other value adds no sequence sprite.
			switch (this.deathEffect)
			{
			case DeathEffect.Normal:
			{
				TextureSprite deathSequenceSprite = TextureSprite.CreateSprite(this.sprites, "sprite", 32, 32, 0, 0, this.layer1, true);
				deathSequenceSprite.AddAnimator(new DeathScreenManager(this.sprites, this.level, deathSequenceSprite, this, layerBack, this.cameraMovement));
				AudioManager.StopAllSounds();
				AudioManager.StopMusic();
				AudioManager.PlaySound("DeathScreenDeath", "sndPunchFinal");
				break;
			}
			case DeathEffect.EatenByGnome:
			{
				TextureSprite gnomeSequenceSprite = TextureSprite.CreateSprite(this.sprites, "sprite", 32, 32, 0, 0, this.layer1, true);
				gnomeSequenceSprite.AddAnimator(new GnomeDeathManager(this.sprites, this.level, gnomeSequenceSprite, this, layerBack, this.cameraMovement));
				AudioManager.StopAllSounds();
				AudioManager.StopMusic();
				AudioManager.PlaySound("DeathScreenEatenByGnome", "sndPunchFinal");
				break;
			}
			case DeathEffect.Abyss:
			{
				TextureSprite abyssSequenceSprite = TextureSprite.CreateSprite(this.sprites, "sprite", 32, 32, 0, 0, this.layer1, true);
				abyssSequenceSprite.AddAnimator(new AbyssDeathManager(this.sprites, this.level, abyssSequenceSprite, this, layerBack, this.cameraMovement));
				break;
			}
			}
			// The camera sprite starts at the saved camera position, truncated to whole pixels
			// (e.g. 120.8 becomes 120). It carries the camera movement as its animator, so the
			// camera updates with the main list.
			this.sprCamera = new Sprite();
			this.cameraMovement.y = GameInfo.cameraPos.Y;
			this.cameraMovement.x = GameInfo.cameraPos.X;
			this.sprCamera.Y = (int)this.cameraMovement.y;
			this.sprCamera.X = (int)this.cameraMovement.x;
			this.sprCamera.AddAnimator(this.cameraMovement);
			this.layer1.AddSprite(this.sprCamera);
			// The 14x14 crosshair is set on the camera rather than added to a list; its animator
			// has four one-frame slots.
			TextureSprite crosshairSprite = new TextureSprite(this.sprites, "arrow");
			crosshairSprite.Height = 14;
			TextureSpriteRenderer textureSpriteRenderer = crosshairSprite.SpriteRenderer as TextureSpriteRenderer;
			textureSpriteRenderer.SetSourceRectX(0);
			textureSpriteRenderer.SetSourceRectY(0);
			textureSpriteRenderer.Width = 14;
			textureSpriteRenderer.Height = 14;
			crosshairSprite.SetDestinationRectWidth(14);
			crosshairSprite.SetDestinationRectHeight(14);
			this.cameraMovement.CrossHairSprite = crosshairSprite;
			TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(this.sprites, 4);
			textureSpriteAnimator.setAnimationDetails(0, 1, -1, 0, 0.0f, -1, "", 0, null);
			textureSpriteAnimator.setAnimationDetails(1, 1, -1, 0, 0.0f, -1, "", 0, null);
			textureSpriteAnimator.setAnimationDetails(2, 1, -1, 0, 0.0f, -1, "", 0, null);
			textureSpriteAnimator.setAnimationDetails(3, 1, -1, 0, 0.0f, -1, "", 0, null);
			crosshairSprite.AddAnimator(textureSpriteAnimator);
			// GUI health is forced to 0 and DiedInMap is set as soon as the screen initializes,
			// before any frame of the sequence plays.
			this.level.guiRender.setHealth(0);
			GameInfo.DiedInMap = true;
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			// While another screen covers this one or holds focus, the base state still updates
			// but the death sprites stay frozen.
			if (coveredByOtherScreen || otherScreenHasFocus)
			{
				return;
			}
			this.sprites.Update(gameTime);
			this.level.cam.x = this.cameraMovement.x;
			this.level.cam.y = this.cameraMovement.y;
			// The level's camera sprite is made to follow this screen's separate camera sprite
			// while the sequence runs.
			this.level.CameraSprite.X = this.sprCamera.X;
			this.level.CameraSprite.Y = this.sprCamera.Y;
		}

		public override void CreateRenderTargets(GameTime gameTime)
		{
			// Render targets are built inside their own Begin/End pair with the same states that
			// Draw uses.
			base.ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			base.CreateRenderTargets(gameTime);
			this.sprites.CreateRenderTargets(base.ScreenManager.SpriteBatch);
			base.ScreenManager.SpriteBatch.End();
		}

		public override void Draw(GameTime gameTime)
		{
			// Darkens by five sixths of the transition alpha, so even a finished transition does
			// not fully black out what lies beneath.
			base.ScreenManager.FadeBackBufferToBlack(base.TransitionAlpha * 5 / 6);
			base.ScreenManager.SpriteBatch.Camera = this.cameraMovement;
			base.ScreenManager.SpriteBatch.fixRoomSize(false);
			base.ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			this.sprites.Draw(base.ScreenManager.SpriteBatch);
			base.ScreenManager.SpriteBatch.addSides();
			base.ScreenManager.SpriteBatch.End();
		}

		private Level level;

		private Room currentRoom;

		private Sprite sprCamera;

		private SpriteList layer1;

		private ContentManager content;

		private SpriteHandler sprites;

		private CameraMovement cameraMovement;

		/// <summary>
		/// Selects which death manager Initialize attaches.
		/// </summary>
		private DeathEffect deathEffect;
	}
}
