/*
 * Loads a menu layout from a map file and builds a popup screen from it. The constructor parses
 * the LevelData, sets up a camera and a crosshair layer, and creates one SpriteList per map layer.
 * It then fills those layers with backdrop sprites and movement-driven sprites, registers each
 * named sprite in MenuSprites and keeps the last MenuController it finds. Backdrops go through the
 * instance CreateSprite. Map sprites go through CreateSpriteWithMovements, which combines the
 * static CreateSprite, an animation factory found by reflection and a menu animator from
 * InstanceCreator. The screen manager then drives the result through LoadGraphicsContent, Update
 * and Draw, which share the SpriteHandler and camera built here.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Owlboy;
namespace Owlboy.Screens {
    public class MenuScreen : GameScreen {
        /// <summary>
        /// Name passed to GetLevelData, such as "Menus\\loadMapScreen" for the debug map loader.
        /// </summary>
        public readonly string fileName;
        /// <summary>
        /// Backdrop color read from the map; Draw clears the device with it every frame before
        /// drawing sprites.
        /// </summary>
        readonly Color backgroundColor;
        /// <summary>
        /// Created on the first AddPostUpdateAction call, so it stays null for menus that never
        /// register an action; Update checks for that.
        /// </summary>
        List<Action> PostUpdateActionList;
        /// <summary>
        /// Invoked from UnloadGraphicsContent whether or not the content is retained.
        /// </summary>
        public Action OnUnload;
        /// <summary>
        /// When true, UnloadGraphicsContent skips the base unload; PopupMenuScreen exposes this
        /// flag as neverReload.
        /// </summary>
        protected bool retainContent = false;

        public MenuScreen(string fileName, LoadHandle loadHandle) : base(loadHandle) {
            this.fileName = fileName;

            // The result converts to bool to signal presence; when no MainGameFrame is open,
            // GameLevel stays null, and that null is what ShowError receives on a crash.
            var mainGame = GameInfo.ScreenManager.GetFirstScreen<MainGameFrame>();
            if(mainGame) {
                GameLevel = mainGame.Value.Sprites.level;
            }
            TransitionOnTime = TimeSpan.FromSeconds(0.35);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            IsPopup = true;

            // The whole map is parsed here, before any sprite exists, so every later step reads
            // from this one LevelData.
            LevelData levelData = GetLevelData(fileName);
            backgroundColor = levelData.BackdropColor;
            
            Sprites = new SpriteHandler(this);
            var rooms = levelData.Rooms;
            Sprite sprite = new Sprite();
            Camera = new CameraMovement(Sprites);
            Camera.EnableCrosshairInCutscene = true;
            // The camera gets the map's room list, but its current room is one room spanning the
            // whole map, from 0,0 to MapWidth by MapHeight.
            Camera.SetRoomList(rooms.ToArray(), levelData.MapWidth, levelData.MapHeight);
            Camera.currentRoom = new Room(0, 0, levelData.MapWidth, levelData.MapHeight);

            sprite.AddAnimator(Camera);
            Input.camera = Camera;
            // Layer with scroll coefficients 1,1; the camera is set to it and it holds the camera
            // sprite, while the crosshair list below uses 0,0.
            SpriteList spriteList1 = new SpriteList(Sprites, 1f, 1f);
            Sprites.SetSpriteList("zzzzzz", spriteList1);
            Sprites.Camera = Camera;

            SpriteList spriteList2 = new SpriteList(Sprites, 0f, 0f);
            
            spriteList2.ZoomWithoutPerspective = true;
            Sprites.SetSpriteList("zzzzzzzzzz", spriteList2);
            Camera.setCurrentLayer(spriteList1);
            // on spriteList2, crosshair position is global, not room-relative

            Sprite spriteCameraFix = new Sprite();
            // The camera runs as an animator of a plain sprite added to spriteList1, and both
            // start at y 0.
            Camera.y = 0;
            spriteCameraFix.Y = 0;
            spriteCameraFix.AddAnimator(Camera);
            spriteList1.AddSprite(spriteCameraFix);

            // The arrow crosshair gets a TextureSpriteAnimator with four animations, all four set
            // up identically.
            TextureSprite spriteCrossHair = new TextureSprite(Sprites, "arrow", 14, 14);
            Camera.CrossHairSprite = spriteCrossHair;
            spriteCrossHair.spriteID = "arrow";
            TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(Sprites, 4);
            textureSpriteAnimator.setAnimationDetails(0, 1, -1, 0, 0.0f, -1, "", 0, null);
            textureSpriteAnimator.setAnimationDetails(1, 1, -1, 0, 0.0f, -1, "", 0, null);
            textureSpriteAnimator.setAnimationDetails(2, 1, -1, 0, 0.0f, -1, "", 0, null);
            textureSpriteAnimator.setAnimationDetails(3, 1, -1, 0, 0.0f, -1, "", 0, null);
            spriteCrossHair.AddAnimator(textureSpriteAnimator);
            spriteList2.AddSprite(spriteCrossHair);

            MenuSprites = new Dictionary<string, Sprite>();
            this.Layers = new Dictionary<string, SpriteList>();

            var SpriteLayerIndex = levelData.SpriteLayerIndex;
            var Layers = levelData.Layers;

            // Pairs each map layer with its SpriteList in file order, so the backdrop pass below
            // can walk them again.
            var spriteLayerIndexZOfff = new List<Tuple<LayerData, SpriteList>>();

            // Find all Layers
            {
                // Each map layer is registered under its zero-padded order, so the third layer
                // gets key "02"; from the hundredth layer on, the key grows to three digits.
                int zOrder = 0;
                foreach(var layerData in Layers) {
                    var spriteX = layerData.ScrollCoeffs.X;
                    var spriteY = layerData.ScrollCoeffs.Y;
                    var layer = new SpriteList(Sprites, spriteX, spriteY);
                    layer.layerName = layerData.Name;
                    Sprites.SetSpriteList(zOrder.ToString("00"), layer);
                    spriteLayerIndexZOfff.Add(new Tuple<LayerData, SpriteList>(layerData, layer));
                    // With duplicate layer names, the later layer replaces the earlier one in
                    // Layers, though both stay registered in Sprites.
                    this.Layers[layerData.Name] = layer;
                    zOrder++;
                }
            }

            // Insert all entities in layers
            foreach(var layerTuple in spriteLayerIndexZOfff) {
                var layerData = layerTuple.Item1;
                var layer = layerTuple.Item2;
                foreach(var backdrop in layerData.Backdrops) {
                    var bg = CreateSprite(layer, backdrop);
                    // Backdrops with a blank TextureId are still built and placed but cannot be
                    // reached through MenuSprites; a repeated ID replaces the earlier entry.
                    if(!string.IsNullOrWhiteSpace(bg.spriteID)) {
                        MenuSprites[bg.spriteID] = bg;
                    }

                    // Controller ends up as the last MenuController found; sprites are processed
                    // after backdrops, so a controller on a sprite replaces one on a backdrop, and
                    // with none at all Controller stays null.
                    var foundAnimator = bg.TryGetAnimator<MenuController>();
                    if(foundAnimator) {
                        Controller = foundAnimator.Value;
                    }
                }
            }

            foreach(var spriteData in levelData.Sprites) {
                // CustomLayer is one-based, and 0 or less means the map's default sprite layer:
                // CustomLayer 3 gives index 2, while CustomLayer 0 gives SpriteLayerIndex.
                var layerXIndex = (spriteData.CustomLayer <= 0) ? SpriteLayerIndex : spriteData.CustomLayer - 1;
                var layer = Sprites.GetLayer(layerXIndex);
                var menuSprite = CreateSpriteWithMovements(Sprites, spriteData, layer);
                if(!string.IsNullOrWhiteSpace(menuSprite.spriteID)) {
                    MenuSprites[menuSprite.spriteID] = menuSprite;
                }

                var foundAnimator = menuSprite.TryGetAnimator<MenuController>();
                if(foundAnimator) {
                    Controller = foundAnimator.Value;
                }
            }
        }
        /// <summary>
        /// Actions accumulate for the screen's lifetime and run in registration order after each
        /// focused Update; nothing here removes one.
        /// </summary>
        public void AddPostUpdateAction(Action action) {
            if(PostUpdateActionList == null) {
                PostUpdateActionList = new List<Action>();
            }
            PostUpdateActionList.Add(action);
        }

        public Level GameLevel { get; set; }

        public SpriteHandler Sprites {
            get; private set;
        }

        public CameraMovement Camera { get; private set; }

        public MenuController Controller { get; private set; }
        
        /// <summary>
        /// Named sprites keyed by spriteID, filled in the constructor so that subclasses can look
        /// them up in Initialize.
        /// </summary>
        public Dictionary<string, Sprite> MenuSprites { get; private set; }

        /// <summary>
        ///   SpriteLists by layer name
        /// </summary>
        public Dictionary<string, SpriteList> Layers { get; private set; }

        public override void Initialize() {
            base.Initialize();
        }

        /// <summary>
        /// Builds a backdrop sprite from BackdropData: texture, ID, position, rotation, flip and
        /// source rectangle, plus an optional menu movement and a looping frame animator.
        /// </summary>
        TextureSprite CreateSprite(SpriteList spriteList, BackdropData bd) {
            var sprite = new TextureSprite(Sprites, bd.Texture, bd.W, bd.H);
            sprite.LoadTexture();
            sprite.spriteID = bd.TextureId;
            sprite.definedRectangles = bd.MaybeDefinedRects.OrElse(null);

            // Records the list's Count at creation time as spawnZOrder; the sprite is tied to the
            // list through Layer.
            sprite.AlterableValues["spawnZOrder"] = spriteList.Count;


            sprite.Layer = spriteList;

            float angle = bd.Angle;
            Rectangle rect = new Rectangle(bd.X, bd.Y, bd.W, bd.H);
            SpriteEffects spriteEffect = SpriteEffects.None;
            
            // Only a horizontal flip alone shifts X by the width, so X 100 with width 32 becomes
            // 132. When both flips are set, no SpriteEffects is used; the sprite is instead
            // rotated by pi, which mirrors both axes and replaces the map's angle.
            if(bd.FlippedHoriz && !bd.FlippedVert) {
                spriteEffect = SpriteEffects.FlipHorizontally;
                rect.X += rect.Width;
            }
            else if(!bd.FlippedHoriz && bd.FlippedVert) {
                spriteEffect = SpriteEffects.FlipVertically;
            }
            else if(bd.FlippedHoriz) {
                angle = (float)Math.PI;
            }

            {
                sprite.origin = bd.Origin;
                sprite.X = rect.X;
                sprite.Y = rect.Y;
                sprite.angle = angle;
                sprite.flipped = spriteEffect;
            }
            
            var tex_renderer = (TextureSpriteRenderer)sprite.SpriteRenderer;
            // The map's source rectangle replaces the renderer's default one.
            tex_renderer.SourceRect = bd.SourceRect;

            var movementName = bd.MovementName;
            if(!string.IsNullOrWhiteSpace(movementName) && movementName != null) {
                var anim = InstanceCreator.GetMenuAnimator(this, sprite, bd.MovementName, bd.MovementArgs);
                sprite.AddAnimator(anim);
            }

            {
                // A frame-cycling LightweightAnimator is added only when the backdrop has frames,
                // a speed and no TextureSpriteAnimator yet. The speed is given in hundredths, so
                // 50 becomes 0.5f, and the starting frame comes from Utility.Randomize over the
                // frame count.
                if(bd.Animations > 0 && bd.AnimSpeed.HasValue && sprite.GetAnimator<TextureSpriteAnimator>() == null) {
                    LightweightAnimator huh = new LightweightAnimator(Sprites, sprite, bd.Animations, bd.AnimSpeed.Value / 100f);
                    huh.CurrentFrame = Utility.Randomize(bd.Animations);
                    sprite.AddAnimator(huh);
                }
            }

            return sprite;
        }


        /// <summary>
        /// Builds a map sprite: the base TextureSprite from SpriteData, then its ID, layer, event
        /// strings, collision, and the menu movement named first in its movement list.
        /// </summary>
        TextureSprite CreateSpriteWithMovements(SpriteHandler sprites, SpriteData sd, SpriteList layer) {
            var colDef = sd.ColDef.ToNullable();
            var spriteID = sd.SprID;
            // Only an exactly empty ID is replaced with a generated one; a whitespace ID is kept
            // and later left out of MenuSprites.
            if(spriteID == "")
                spriteID = GameInfo.UniqueSpriteId;

            var movementNames = sd.MovementNames;
            var movementArgsList = sd.MovementArgsList;

            // Only the first movement and its arguments are used; an empty list would throw here.
            var movementName = movementNames[0];
            var movementArgs = movementArgsList[0];

            // The static MovementCreator fields describe the sprite under construction and are
            // filled in stages (name and args first, then sprite, then animation), so the sprite
            // and animation fields are current only after CreateAnimation returns.
            MovementCreator.currentMovementName = movementName;
            MovementCreator.currentArgs = movementArgs;

            var sprite = CreateSprite(sprites, sd);
            sprite.spriteID = spriteID;
            sprite.definedRectangles = sd.MaybeDefinedRectangles.OrElse(null);
            // Same spawnZOrder rule as for backdrops, counted on the target layer.
            sprite.AlterableValues["spawnZOrder"] = layer.Count;

            sprite.Layer = layer;

            MovementCreator.currentSprite = sprite;
            var anim = CreateAnimation(Sprites, sprite, movementName);
            MovementCreator.currentAnim = anim;

            // Event names are copied from the map into AlterableStrings under fixed keys, for code
            // that reads them by those keys.
            sprite.AlterableStrings["eventOnStart"] = sd.EventOnStart;
            sprite.AlterableStrings["eventOnDestroy"] = sd.EventOnDestroy;
            sprite.AlterableStrings["eventOnCheck"] = sd.EventOnCheck;
            sprite.AlterableStrings["eventOnTouch"] = sd.EventOnTouch;

            // Collision applies only when the map defines it. Gravity animators already attached
            // get their detectors from the sprite's collision definition, which is why this step
            // follows SetCollisionDefinition; the movement animator added below is not visited.
            if(colDef.HasValue) {
                sprite.SetCollisionDefinition(colDef.Value);
                sprite.SetObstacleRect(colDef.Value);
                foreach(var animator in sprite.SpriteAnimators) {
                    var dirDetect = animator as Gravity;
                    if(dirDetect != null) {
                        dirDetect.SetDetectors(sprite.collisionDefinition);
                    }
                }
            }
            
            // A name of "(none)" or a blank name means no movement animator.
            if(!string.IsNullOrWhiteSpace(movementName) && movementName != "(none)") {
                var movementAnimator = InstanceCreator.GetMenuAnimator(this, sprite, movementName, movementArgs);
                sprite.AddAnimator(movementAnimator);
            }
            

            return sprite;
        }


        /// <summary>
        /// Looks up a public static method on AnimationCreator named after the movement, so "Bird"
        /// gives CreateBirdAnims, and calls it with the handler and sprite; a missing method or a
        /// result of another type yields null.
        /// </summary>
        private static TextureSpriteAnimator CreateAnimation(SpriteHandler sprites, TextureSprite ts, string movementIDString) {
            TextureSpriteAnimator result = null;
            var methodName = "Create" + movementIDString + "Anims";
            var mi = typeof(AnimationCreator).GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            var @params = new object[2] { sprites, ts };
            if(mi != null) {
                var created = mi.Invoke(null, @params);
                result = created as TextureSpriteAnimator;
            }
            ts.X = ts.X;
            return result;
        }

        /// <summary>
        /// Builds the bare TextureSprite from SpriteData; the placeholder texture "sprite" makes it
        /// invisible.
        /// </summary>
        private static TextureSprite CreateSprite(SpriteHandler sprites, SpriteData sd) {
            var sprite = new TextureSprite(sprites, sd.Texture, sd.W, sd.H);
            if(sd.Texture == "sprite") {
                sprite.Visible = false;
            }
            var tex_renderer = sprite.TexRenderer;
            float angle = 0;
            if(sd.Angle.HasValue) {
                angle = sd.Angle.Value;
            }
            if(sd.Alpha.HasValue) {
                sprite.Alpha = sd.Alpha.Value;
            }
            Vector2 origin;
            if(sd.Origin.HasValue) {
                origin = sd.Origin.Value;
            }
            else {
                // Without a map origin, the pivot is bottom centre, for example (16, 48) for a 32
                // by 48 sprite.
                origin = new Vector2(sprite.Width / 2f, sprite.Height);
            }
            SpriteEffects spriteEffect = SpriteEffects.None;
            // If both flip flags are set, the vertical flip wins because it is assigned last.
            if(sd.FlipHor) {
                spriteEffect = SpriteEffects.FlipHorizontally;
            }
            if(sd.FlipVer) {
                spriteEffect = SpriteEffects.FlipVertically;
            }
            // The source rectangle is the texture's top-left W by H region.
            tex_renderer.SetSourceRectX(0);
            tex_renderer.SetSourceRectY(0);
            tex_renderer.Width = sd.W;
            tex_renderer.Height = sd.H;
            tex_renderer.SetSourceRectWidth(sd.W);
            tex_renderer.SetSourceRectHeight(sd.H);
            // Position, size, angle, flip and origin are applied in one call.
            sprite.BatchChangeHeavy(sd.X, sd.Y, sd.W, sd.H, angle, spriteEffect, origin);
            return sprite;
        }

        public override void LoadGraphicsContent(bool loadAllContent) {
            

            // Textures load before the shared sprite batch is pointed at this camera and resized;
            // base.LoadGraphicsContent runs last.
            Sprites.LoadTextures();
            ScreenManager.SpriteBatch.Camera = Camera;
            ScreenManager.SpriteBatch.resize(ScreenManager);
            base.LoadGraphicsContent(loadAllContent);
        }

        public override void CreateRenderTargets(GameTime gameTime) {
            // Render targets are built inside one Begin/End pair on the shared batch, base first,
            // then the sprite handler.
            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            base.CreateRenderTargets(gameTime);
            Sprites.CreateRenderTargets(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Sprites and post-update actions advance only while this screen has focus and is
            // uncovered.
            if(!otherScreenHasFocus && !coveredByOtherScreen) {
                
                // A crash in the sprite update is logged and reported through ShowError with
                // GameLevel instead of propagating; the post-update actions still run afterwards.
                try {
                    Sprites.Update(gameTime);
                }
                catch(Exception e) {
                    GameInfo.AddLog("Crash in menu: \n" + e);
                    ScreenManager.ShowError(e, GameLevel);
                }
                if(PostUpdateActionList != null) {
                    foreach(var action in PostUpdateActionList) {
                        action();
                    }
                }
            }
        }

        public override void ResizeAndReload(GraphicsDevice device) {
            
            Sprites.ResizeAndReload(device);
        }

        public override void Draw(GameTime gameTime) {
            // Each frame clears to the map's backdrop color, then draws every sprite list through
            // the shared batch with this screen's camera and adds sides before End; drawing
            // exceptions are logged and shown like update ones.
            ScreenManager.GraphicsDevice.Clear(backgroundColor);

            try {
                ScreenManager.SpriteBatch.Camera = Camera;
                ScreenManager.SpriteBatch.fixRoomSize(false);

                ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                Sprites.Draw(ScreenManager.SpriteBatch);
                ScreenManager.SpriteBatch.addSides();
                ScreenManager.SpriteBatch.End();
            }
            catch(Exception ex) {
                GameInfo.AddLog("Crash in menu drawing: \n" + ex);
                ScreenManager.ShowError(ex, GameLevel);
            }
        }

        /// <summary>
        /// Resolves the map path in this order: the exact name under ContentPath's Maps folder,
        /// then that name plus ".ini", else Data\Maps plus the name plus ".xnb", without an
        /// existence check. For example, "Menus\\title" tries Maps\Menus\title, then
        /// Maps\Menus\title.ini, then Data\Maps\Menus\title.xnb.
        /// </summary>
        private static LevelData GetLevelData(string filePath) {
            string fileName = filePath;
            var head = GameInfo.ContentPath + "Maps\\";
            string path;
            if(ResExt.Exists(head + fileName)) {
                path = head + fileName;
            }
            else if(ResExt.Exists(head + fileName + ".ini")) {
                path = head + fileName + ".ini";
            }
            else {
                path = "Data\\Maps\\" + fileName + ".xnb";
            }
            // Any double forward slash becomes a backslash before reading.
            var yarn = ResExt.ReadAllText(path.Replace("//", "\\"));
            

            StringReader sr = new StringReader(yarn);
            var lol = sr.ReadToEnd();
            // ParseMapFile takes a stream, so the text is encoded back into UTF-8 bytes in memory.
            using(var weirdTextStream = new MemoryStream(Encoding.UTF8.GetBytes(lol))) {
                return SaveGameParser.ParseMapFile(weirdTextStream);
            }
        }

        public override void UnloadGraphicsContent(bool unloadAllContent) {
            // A screen that retains its content stays loaded when it is removed, so it updates and
            // draws again when it is added back.
            if(!retainContent)
                base.UnloadGraphicsContent(unloadAllContent);
            // OnUnload runs even when retainContent skipped the unload.
            if (OnUnload != null)
            {
                OnUnload();
            }
        }
    }
}
