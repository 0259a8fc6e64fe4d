/*
 * Owns the level's named sprite layers and a separate accelerated list, and drives them through
 * load, render-target, update and draw phases. LoadTextures loads backdrop, custom, shader,
 * renderer and animator content and then marks every layer finalized; CreateRenderTargets builds
 * layer targets, renders atlases and, once, remaps backdrop tiles into atlas coordinates. Update
 * culls layers to the camera, runs delayed actions, then advances layers and accelerated items
 * with the running total of game seconds; Draw renders layers in key order, then the accelerated
 * items. While debug camera roaming is active, Update stops after culling, so game time freezes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameEvents;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.ScreenManagement;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using GamedevUtility;
using static GamedevUtility.PositionStructExtensions;

namespace Owlboy;

public class SpriteHandler
{
    private readonly DebugCameraRoam debugRoam;
    private readonly GameScreen gameScreen;
    private readonly List<string> _customTextures;
    private readonly List<string> _customEvents;
    private readonly List<SortedList<string, Sprite>> subscriptionLists;
    /// <summary>
    /// Layers keyed by name; SortedList keeps them in key order, so update and draw order and the
    /// positions used by GetLayer and GetLayerIndex follow the names, not insertion order.
    /// </summary>
    private readonly SortedList<string, SpriteList> spriteLists;
    /// <summary>
    /// Shared by Update and Draw, each of which resets it before timing its own work.
    /// </summary>
    private readonly Stopwatch sw;
    private readonly TextureAtlasManager atlasManager;

    /// <summary>
    /// Items here are updated with the total elapsed time, removed once ShouldDelete reports true,
    /// and drawn after all layers.
    /// </summary>
    public List<SpriteBase> AcceleratedList = new List<SpriteBase>();

    /// <summary>
    /// Backdrop ids used by GetBackdropTexture are positions in this list; LoadTextures consumes
    /// and then clears it.
    /// </summary>
    public List<BackdropLookupData> texturesToLoad;
    private Texture2D[] backdropTextures;
    private CameraMovement camera;
    private GraphicsDevice device;
    public Color BackgroundColor;
    /// <summary>
    /// Running total of game seconds, advanced only by Update calls that get past the roaming
    /// check.
    /// </summary>
    private double lastTime;
    private double timeSinceLastUpdate;
    private Random r;
    private ShadowRenderer shadowRenderer;
    private DelayManager delayManager;
    /// <summary>
    /// Set the first time the atlas tile remap runs, so the remap is applied once per handler.
    /// </summary>
    private bool atlasingComplete;

    public ShadowRenderer ShadowRenderer { set { shadowRenderer = value; } }

    public GameScreen GameScreen { get { return gameScreen; } }

    public SpriteHandler(GameScreen gameScreen)
    {
        this.gameScreen = gameScreen;
        this.spriteLists = new SortedList<string, SpriteList>();
        this.BackgroundColor = Color.Black;
        this.r = new Random();
        this._customTextures = new List<string>();
        this._customEvents = new List<string>();
        this.subscriptionLists = new List<SortedList<string, Sprite>>();
        this.delayManager = new DelayManager();
        sw = new Stopwatch();
        debugRoam = new DebugCameraRoam(this);
        atlasManager = new TextureAtlasManager(this);
    }

    public ParticleManager ParticleManager { get; set; }
    public TextureAtlasManager AtlasManager => atlasManager;

    public bool CameraRoaming
    {
        get => debugRoam.active;
        set => debugRoam.active = value;
    }

    public CameraMovement Camera { get => camera; set => camera = value; }

    /// <summary>
    /// Random for any purpose
    /// </summary>
    public Random RandomGenerator => r;

    /// <summary>
    /// Removing first lets this replace an existing layer; SortedList.Add alone throws on a
    /// duplicate key.
    /// </summary>
    public void SetSpriteList(string name, SpriteList spriteList)
    {
        RemoveSpriteList(name);
        this.spriteLists.Add(name, spriteList);
    }

    /// <summary>
    /// Gets the count of the sprite list
    /// </summary>
    public int SpriteListCount => this.spriteLists.Count;

    public Level level;

    public Texture2D GetBackdropTexture(int id)
    {
        // Valid only after LoadTextures has filled backdropTextures; id is the entry's position in
        // texturesToLoad at that time.
        return this.backdropTextures[id];
    }

    /// <summary>
    /// Reads the level's layerDictionary, not spriteLists, so level must already be set.
    /// </summary>
    public Option<SpriteList> GetMaybeLayer(string name) => level.layerDictionary.GetMaybe(name);

    public SpriteList GetSpriteList(string name)
    {
        // The SortedList indexer throws KeyNotFoundException for an unknown name.
        return this.spriteLists[name];
    }

    public void RemoveSpriteList(string name)
    {
        this.spriteLists.Remove(name);
    }

    public int GetLayerIndex(SpriteList layer)
    {
        // Linear search of the sorted values; returns -1 when the layer is not registered here.
        return spriteLists.IndexOfValue(layer);
    }
        
    public int GetLayerIndex(string layerName)
    {
        // The name is resolved in the level's dictionary, so a list known to the level but not
        // registered here yields -1.
        var spriteList = level.layerDictionary[layerName];
        return GetLayerIndex(spriteList);
    }

    public SpriteList GetLayer(int i)
    {
        // i counts in key order, the same order Draw uses.
        return spriteLists.Values[i];
    }

    public void AddSubscriptionList(SortedList<string, Sprite> list)
    {
        this.subscriptionLists.Add(list);
    }

    public void AddCustomTexture(string texName)
    {
        this._customTextures.Add(texName);
    }

    public void AddCustomEvent(string eventname)
    {
        // Duplicate event names are ignored, unlike AddCustomTexture, which keeps repeats.
        if (!_customEvents.Contains(eventname))
            this._customEvents.Add(eventname);
    }

    // Total elapsed time, in seconds
    public double CurrentElapsedTime => this.lastTime;

    /// <summary>
    /// Elapsed seconds of the latest Update that got past the roaming check.
    /// </summary>
    public double TimeSinceLastUpdate => this.timeSinceLastUpdate;

    public LoadHandle LoadHandle => GameScreen.LoadHandle;

    /// <summary>
    /// A non-negative swapIndex selects an entry of level.ColorSwaps to recolor with; any negative
    /// value loads the texture unchanged.
    /// </summary>
    public Texture2D LoadBackdropTexture(BackdropLookupData current)
    {
        // Load either the plain texture or the recolored one
        if (current.swapIndex >= 0)
        {
            ColorSwap c = level.ColorSwaps[current.swapIndex];
            return TextureHandler.GetRecoloredTexture(current.OriginalTextureName, c, LoadHandle);
        }
        else
        {
            return TextureHandler.GetTexture(current.OriginalTextureName, LoadHandle);
        }
    }

    /// <summary>
    /// Order matters: tile bounds managers need Camera to be set, and each layer's finalized flag
    /// is raised only after every layer's content has loaded.
    /// </summary>
    public void LoadTextures()
    {
        // Load required textures
        if (this.texturesToLoad != null)
        {
            // When texturesToLoad is null, the earlier backdropTextures array, or null, stays in
            // place.
            this.backdropTextures = new Texture2D[this.texturesToLoad.Count];
            for (var i = 0; i < this.backdropTextures.Length; i++)
            {
                var current = texturesToLoad[i];
                this.backdropTextures[i] = LoadBackdropTexture(current);
            }

            // After this clear, a further LoadTextures call replaces backdropTextures with an
            // empty array.
            this.texturesToLoad.Clear();
        }

        // Create bounds managers for SpriteLists with tiles
        foreach (var spriteList in this.spriteLists.Values)
        {
            // Only layers with at least one tile get a bounds manager, seeded with the camera's
            // overall bounding box.
            if (spriteList.tiles != null && spriteList.tiles.Length > 0)
            {
                spriteList.CreateBoundsManager();
                spriteList.BoundsManager.AddCamera(Camera.GetOverallBoundingBox());
            }
        }

        foreach (var t in _customTextures)
        {
            // Each custom texture is requested through TextureHandler with the screen's load
            // handle; the result is not kept here.
            var ret = TextureHandler.GetTexture(t, LoadHandle);
        }
        // Load shader, renderer and animator content
        for (var c = 0; c < this.spriteLists.Values.Count; c++)
        {
            var list = this.spriteLists.Values[c];
            // contentLoaded is set before this layer's shaders, renderers and animators are
            // loaded.
            list.contentLoaded = true;
            foreach (var backdropShader in list.BackdropShaders)
            {
                backdropShader.LoadEffect();
            }

            for (var i = 0; i < list.Count; i++)
            {
                // Load all the renderer's textures
                var sprite = list[i];
                // Null slots in a layer are skipped here and in unload.
                if (sprite == null) continue;
                var r = sprite.SpriteRenderer;
                if (r != null)
                    r.loadTexture();

                // Load all associated animator content
                for (int j = 0; j < sprite.SpriteAnimators.Count; j++)
                {
                    var s = sprite.SpriteAnimators[j];
                    s.LoadAdditionalContent();
                }
            }
        }

        foreach (var list in this.spriteLists.Values)
        {
            list.finalized = true;
        }
    }

    public void ResizeAndReload(GraphicsDevice device)
    {
        this.device = device;
        foreach (var list in this.spriteLists.Values)
        {
            foreach (SpriteBase s in list)
            {
                // Entries that are not a Sprite, or that have no renderer, are left alone.
                var sprite = s as Sprite;
                if (sprite != null && sprite.SpriteRenderer != null)
                {
                    sprite.SpriteRenderer.resizeAndReload();
                }
            }
        }
    }

    /// <summary>
    /// For each sprite, animators unload before the renderer; layers and sprites stay registered
    /// afterwards.
    /// </summary>
    public void unload()
    {
        for (var c = 0; c < this.spriteLists.Values.Count; c++)
        {
            var list = this.spriteLists.Values[c];
            for (var i = 0; i < list.Count; i++)
            {
                // Unload all the renderer's locked textures
                var sprite = list[i];
                if (sprite != null)
                {
                    foreach (var animator in sprite.SpriteAnimators) 
                    {
                        animator.UnloadContent();
                    }

                    var r = sprite.SpriteRenderer;
                    if (r != null)
                        r.unloadContent();
                }
            }
        }
    }

    /// <summary>
    /// Perform an action after a number of ticks.
    /// </summary>
    /// <param name="delay">Number of ticks</param>
    /// <param name="action">Action to perform after the delay has passed.</param>
    public void DelayAction(int delay, Action action)
    {
        delayManager.AddAction(delay, action);
    }

    internal void Update(GameTime gameTime)
    {
        // Fixed time step is switched back on at every call if anything has turned it off.
        if (!GameInfo.ScreenManager.Game.IsFixedTimeStep)
            GameInfo.ScreenManager.Game.IsFixedTimeStep = true;

        // Timing starts here; with roaming active, the early return below leaves the stopwatch
        // running and logs nothing.
        sw.Reset();
        sw.Start();

        // DebugRoam dereferences level, so it is skipped until a level is assigned.
        if (CameraRoaming && level != null)
            DebugRoam();
            
        if (shadowRenderer != null)
            shadowRenderer.ResetShadows();

        // delayManager advances once per Update call, before culling and before the roaming check,
        // so delays keep counting while roaming.
        delayManager.Update();

        // Cull all existing sprites
        for (int i = 0; i < spriteLists.Values.Count; i++)
        {
            SpriteList spriteList = spriteLists.Values[i];
            // Culling runs even while roaming, so visibility keeps following the moving camera.
            spriteList.Cull(camera);
        }

        if (CameraRoaming)
            return;

        // Update sprite times
        double elapsedTime = gameTime.ElapsedGameTime.TotalSeconds;
        timeSinceLastUpdate = elapsedTime;
        // Layers get the accumulated total, not the frame delta: three frames of 1/60 s give about
        // 0.05.
        double currentTime = this.lastTime += elapsedTime;

        for (int i = 0; i < spriteLists.Values.Count; i++)
        {
            SpriteList spriteList = this.spriteLists.Values[i];
            spriteList.Update(currentTime);
        }
            

        // Update accelerated list
        for (var i = 0; i < AcceleratedList.Count; ++i)
        {
            var item = AcceleratedList[i];
            item.Update(currentTime);
            if (!item.ShouldDelete()) continue;
            AcceleratedList.Remove(item);
            i--;
        }

        sw.Stop();
        // Tick sampling runs only with debug strings on and more than three layers.
        if (GameInfo.DrawDebugStrings && spriteLists.Count > 3)
        {
            GameInfo.TickList.AddLast(sw.ElapsedTicks);
            // The oldest sample is dropped past 400 entries; Draw also appends to this same list.
            if (GameInfo.TickList.Count > 400)
                GameInfo.TickList.RemoveFirst();

            long sum = 0;
            foreach (long l in GameInfo.TickList)
            {
                sum += l;
            }
            // The sum is divided by the count, then by 2: samples 100 and 200 give 75.
            long average = sum / GameInfo.TickList.Count / 2;

            GameInfo.DebugStrings["Update Ticks"] = average.ToString();
        }
    }

    public void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
    {
        System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < spriteLists.Values.Count; i++)
        {
            SpriteList list = spriteLists.Values[i];
            list.CreateRendertargets(spriteBatch);
        }
        atlasManager.RenderAtlases(spriteBatch);

        // The remap needs AtlasBackdrops and runs once, because the flag is set before the loop.
        if (GameInfo.AtlasBackdrops && !atlasingComplete) {
            atlasingComplete = true;
            // Level-name switches: shrinkFlag enables the size clamp below and leafFlag the
            // transparency rule.
            bool shrinkFlag = GameInfo.levelName == "dungeon1" || GameInfo.levelName == "StratosSkies";
            bool leafFlag = GameInfo.levelName == "vellie_dream";
            foreach (var list in this.spriteLists.Values)
            {
                if (list == null || list.tiles == null)
                    continue;

                for (var k = 0; k < list.tiles.Length; k++)
                {
                    BackdropTile tile = list.tiles[k];
                    // Tiles without drawInfo keep their original texture and rectangle.
                    if (tile.drawInfo == null) continue;
                    var t = tile.drawInfo.texture;
                    var r = tile.drawInfo.area;

                    // Changing source rect to be the new atlas position
                    if (tile.destRect.Width == tile.sourceRect.Width && tile.destRect.Height == tile.sourceRect.Height && r != Rectangle.Empty)
                    {
                        var s = tile.sourceRect;
                        // This compares against the tile's original texture, since tile.texture is
                        // swapped to the atlas texture on the next line.
                        if (leafFlag && s.X > tile.texture.Width)
                        {
                            tile.tint = Color.Transparent;
                        }
                        tile.texture = t;
                        // A negative source X is clipped away: s.X = -4 with width 32 leaves width
                        // 28, shrinks the destination by 4 and moves its X by +4, or by -4 when
                        // flipped horizontally.
                        if (s.X < 0)
                        {
                            s.Width += s.X;
                            tile.destRect.Width += s.X;
                            if (tile.effects == SpriteEffects.FlipHorizontally)
                            {
                                tile.destRect.X += s.X;
                            }
                            else
                            {
                                tile.destRect.X -= s.X;
                            }
                            s.X = 0;
                        }

                        // The same clip is applied vertically, but destination Y is not moved: s.Y
                        // = -3 with height 16 gives height 13.
                        if (s.Y < 0)
                        {
                            s.Height += s.Y;
                            tile.destRect.Height += s.Y;
                            s.Y = 0;
                        }
                        tile.sourceRect = s.WithOffset(r.X, r.Y);
                        // For square atlas areas only, the source is capped to the area: a 16 by
                        // 16 area turns a 20 by 12 source into 16 by 12.
                        if (shrinkFlag && r.Width == r.Height)
                        {
                            if (tile.sourceRect.Width > r.Width)
                                tile.sourceRect.Width = r.Width;
                            if (tile.sourceRect.Height > r.Height)
                                tile.sourceRect.Height = r.Height;
                        }
                        list.tiles[k] = tile;
                    }
                }
            }
        }

        stopwatch.Stop();
        // Written on every call, even when debug strings are off.
        GameInfo.DebugStrings["rendertargets"] = stopwatch.ElapsedTicks.ToString();
    }

    /// <summary>
    /// Adds each registered custom event through the level's event loader, skipping blank names and
    /// names already in availableEvents, so existing entries are never replaced.
    /// </summary>
    public void LoadCustomEvents(ContentManager content, GameEventCreator eventCreator, Dictionary<string, EventQueue> availableEvents)
    {
        foreach (var s in _customEvents)
        {
            if (!s.Equals("") && !availableEvents.ContainsKey(s))
            {
                availableEvents.Add(s, level.gameEventLoader.loadEvent(s, ""));
            }
        }
    }

    public void AddAndLoadEvent(string eventName)
    {
        // Unlike LoadCustomEvents, this overwrites any event already stored under that name.
        level.availableEvents[eventName] = level.gameEventLoader.loadEvent(eventName, "");
    }

    public void Draw(ScaledSpriteBatch spriteBatch)
    {
        sw.Reset();
        sw.Start();

        // The view is computed once from camera before any layer draws.
        spriteBatch.CalculateView(this.camera);

        for (int i = 0; i < spriteLists.Count; i++)
        {
            SpriteList list = this.spriteLists.Values[i];
            list.Draw(spriteBatch, camera, backdropTextures);
        }

        // Draw accelerated list
        if (AcceleratedList != null)
        {
            // Accelerated items are drawn after every layer, with the camera position recalculated
            // for Vector2.One.
            spriteBatch.Camera.GetLayerAdjustedViewRect(1, 1);
            spriteBatch.CalculateCameraPosition(Vector2.One);
            for (int i = 0; i < AcceleratedList.Count; i++)
            {
                SpriteBase item = AcceleratedList[i];
                item.Draw(spriteBatch);
            }
        }

        if (GameInfo.DrawDebugStrings)
        {
            // The stopwatch is stopped and sampled only with debug strings on; past 400 entries,
            // the newest sample is dropped here.
            sw.Stop();
            if (spriteLists.Count > 3)
            {
                GameInfo.TickList.AddLast(sw.ElapsedTicks);
                if (GameInfo.TickList.Count > 400)
                    GameInfo.TickList.RemoveLast();

                GameInfo.DebugStrings["Draw ticks: "] = sw.ElapsedTicks.ToString();
            }
        }
    }

    private void DebugRoam() => debugRoam.Update();

    /// <summary>
    /// Releases only the atlas manager's resources.
    /// </summary>
    public void Dispose()
    {
        atlasManager.Dispose();
    }
}

/// <summary>
/// Debug free camera: activating it snapshots the camera's scale and position, Update steers the
/// level camera toward the mouse and lets the mouse place the hero, and deactivating it restores
/// the snapshot.
/// </summary>
internal class DebugCameraRoam
{
    private readonly SpriteHandler spriteHandler;
    
    private float origCamScale;
    private float targetScale;
    private float origCamX;
    private float origCamY;
    private bool pausedSong;

    private bool m_active;

    public DebugCameraRoam(SpriteHandler spriteHandler)
    {
        this.spriteHandler = spriteHandler;
    }

    public bool active
    {
        get { return m_active; }
        set
        {
            var cameraMovement = spriteHandler.Camera;
            // Only a real state change acts; setting the current value again just reassigns
            // m_active.
            if (value != m_active)
            {
                if (value)
                {
                    origCamScale = cameraMovement.LayerScale;
                    targetScale = origCamScale;
                    origCamX = cameraMovement.x;
                    origCamY = cameraMovement.y;

                    // The song is interrupted under the key "panning"; it resumes on deactivation
                    // only when pausedSong is true.
                    AudioManager.InterruptSong("panning");
                }
                else
                {
                    cameraMovement.LayerScale = origCamScale;
                    cameraMovement.x = origCamX;
                    cameraMovement.y = origCamY;
                    if (pausedSong)
                        AudioManager.ResumeSong("panning");
                }
            }
            m_active = value;
        }
    }

    public void Update()
    {
        // Position comes from level.cam, while the zoom below uses spriteHandler.Camera.
        var cameraMovement = spriteHandler.level.cam;
        // Camera at Mouse
        var adjustedMousePos = Input.GetMouseAdjustedDebug();
        var adx = adjustedMousePos.X - cameraMovement.x;
        var ady = adjustedMousePos.Y - cameraMovement.y;
        var camSlide = new Vector2(adx, ady);

        // On a MainGameFrame the offset is rotated by minus DrawAngle, keeping its length.
        if (spriteHandler.GameScreen is MainGameFrame m)
        {
            var angle = Geometry.GetAngle(camSlide);
            angle -= m.DrawAngle;
            camSlide = Geometry.ToVector(camSlide.Length(), angle);
            GameInfo.DebugStrings["angle"] = angle.ToString();
        }
        // The int cast and integer division move the camera a twelfth of the offset, truncated
        // toward zero: 100 gives 8, -30 gives -2, and anything under 12 in size gives 0.
        var finalAdxSlide = (int)camSlide.X / 12;
        var finalAdySlide = (int)camSlide.Y / 12;

        cameraMovement.x += finalAdxSlide;
        cameraMovement.y += finalAdySlide;

        // Move Hero
        var heroSprite = spriteHandler.level.hero;
        var heroMovement = spriteHandler.level.heroMove;
        var mState = Mouse.GetState();
        // Holding the left button moves the hero and its focus point to the mouse; the carried
        // sprite and piloted statue use Input.adjustedMousePos instead.
        if (mState.LeftButton == ButtonState.Pressed)
        {
            heroSprite.X = (int)adjustedMousePos.X;
            heroSprite.Y = (int)adjustedMousePos.Y;
            heroMovement.focusPoint.self.X = heroSprite.X;
            heroMovement.focusPoint.self.Y = heroSprite.Y;
            if (heroMovement.CarryingSprite != null)
            {
                heroMovement.CarryingSprite.SetPosition((int)Input.adjustedMousePos.X, (int)Input.adjustedMousePos.Y);
            }
            if (heroMovement.PilotedStatue.HasValue)
            {
                heroMovement.PilotedStatue.Value.SetPosition((int)Input.adjustedMousePos.X, (int)Input.adjustedMousePos.Y);
            }
        }

        // Move Layer
        Input i = Input.State;

        // LB wins if both are set; each Update that reports it divides targetScale by 1.5, while
        // RB multiplies it by 1.5.
        if (i.LB)
        {
            targetScale /= 1.5f;
        }
        else if (i.RB)
        {
            targetScale *= 1.5f;
        }

        var f = spriteHandler.Camera.LayerScale;
        // LayerScale eases toward targetScale instead of jumping to it.
        spriteHandler.Camera.LayerScale = Utility.EaseTowards(f, 0.1f, targetScale);
            
        // The camera sprite is updated with a time of 0 after the move.
        spriteHandler.level.CameraSprite.Update(0);
    }
}
