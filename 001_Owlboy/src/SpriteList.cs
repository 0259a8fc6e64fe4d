using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Color = Microsoft.Xna.Framework.Color;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy
{
    [DebuggerDisplay("SpriteList: {layerName}")]
    public class SpriteList : List<Sprite>
    {
        /// <summary>
        /// Shared by every layer, so handles keep counting up across layers; Insert and AddUnsafe
        /// also advance it, which means not every value is handed back to a caller.
        /// </summary>
        private static int nextSpriteHandle = 1;

        public readonly SpriteHandler spriteHandler;

        public int AddSprite(Sprite sprite)
        {
            return Add(sprite);
        }

        protected internal bool m_sortList;
        protected internal bool m_finalized;
        SortByZ sorter = new SortByZ();

        public bool finalized
        {
            get { return m_finalized; }
            set
            {
                m_finalized = value;

                // Sorting happens once when the layer is finalized; after that, Add keeps the
                // order by inserting at the right z position instead of sorting again.
                if (value == true && sortList == true)
                {
                    this.TimSort(sorter, true);
                    SpritesToUpdate.TimSort(sorter, true);
                }
            }
        }

        public bool sortList
        {
            get { return m_sortList; }
            set
            {
                m_sortList = value;
                // This test runs after m_sortList is set, so sortList already equals value and
                // this branch is never taken; setting sortList does not sort.
                if (value == true && sortList == false)
                {
                    this.TimSort(sorter, true);
                    SpritesToUpdate.TimSort(sorter, true);
                }
            }
        }

        public BackdropTile[] tiles;
        public Vector2 scrollingCoeff;
        public bool attachToBottom;
        public bool HideBackdrops;

        public bool contentLoaded;

        public bool UpdateSpritesOffscreen = true;

        public bool Active = true;
        public bool ignoreScale = false;

        public Texture2D ShaderTexture;
        public Effect Shader;

        public SpriteShader LayerShader;

        public List<Sprite> SpritesToUpdate;
        public List<Sprite> SpritesToDraw;
        public List<Sprite> SpritesOnScreen;
        public List<SpriteShader> BackdropShaders;

        public List<Sprite> RendertargetModifiedSprites;
        public Sprite RendertargetSpriteToRemove;

        //Layer stuff
        public Color? LayerTint;

        public bool ZoomWithoutPerspective = false;

        public void ClearSpritesOnScreen()
        {
            SpritesOnScreen.Clear();
        }

        public void AddToUpdateList(Sprite s)
        {
            SpritesOnScreen.Add(s);
        }

        public bool UsePostShader = false;
        public int inflateViewRectX = 0;
        public int inflateViewRectY = 0;

        public string layerName = "";

        public CameraBoundsManager BoundsManager;

        public StaticSpriteManager staticManager;

        public SpriteList(SpriteHandler spriteHandler) : this(spriteHandler, 1, 1) { }

        public SpriteList(SpriteHandler spriteHandler, float scrollX, float scrollY)
        {
            this.spriteHandler = spriteHandler;

            scrollingCoeff = new Vector2(scrollX, scrollY);

            attachToBottom = false;

            SpritesToUpdate = new DebugList<Sprite>();
            SpritesToDraw = new List<Sprite>();
            SpritesOnScreen = new List<Sprite>();
            RendertargetModifiedSprites = new List<Sprite>();
            BackdropShaders = new List<SpriteShader>();
        }

        //Creates a special object that can be used to query what background tiles are visible in a camera view
        //this can speed things up when there are a bunch of tiles - we can cache information about what tiles are on screen instead
        //of checking every tile to see if it's visible when drawing
        //most layers will need it - some foreground layers are small enough or only contain a few tiles and don't benefit from it
        public void CreateBoundsManager()
        {
            BoundsManager = CameraBoundsManager.PopulateFromSpriteList(this);
        }

        public int Add(Sprite sprite)
        {
            // The handle is read before the counter moves; in the sorted path Insert advances it,
            // in the unsorted path it is advanced below.
            int thisSpriteHandle = nextSpriteHandle;

            //Upon adding a sprite it will remove itself from a different layer (Normally foreground or background to Midground)
            if (sprite.Layer != null)
            {
                // A sprite belongs to at most one layer, so it is detached from its old one first;
                // without this it would be drawn and updated twice.
                sprite.Layer.RemoveSprite(sprite);
            }

            // Once finalized and sorted, the order is kept by insertion, which costs a linear scan
            // of the list per add.
            if (sortList && finalized)
            {
                int index = GetListPosition(sprite.zOrder);

                InsertSorted(sprite, index);
            }
            else
            {
                base.Add(sprite);
                SpritesToUpdate.Add(sprite);
                nextSpriteHandle++;

                sprite.UnsafeSetLayer(this);

                //Resize list when it becomes necessary - adding items without resizing can cause GC collections
                if (this.SpritesToDraw.Capacity < this.SpritesToUpdate.Capacity)
                {
                    this.SpritesToDraw.Capacity = this.SpritesToUpdate.Capacity;
                    this.SpritesOnScreen.Capacity = this.SpritesToUpdate.Capacity;
                }
            }

            return thisSpriteHandle;
        }

        public void AddStaticSprite(Sprite sprite)
        {
            if (GameInfo.DisableStaticSpriteManager == false)
            {
                staticManager.AddSprite(sprite);
            }
            else
            {
                AddSprite(sprite);
            }
        }

        /// <summary>
        /// Appends without detaching from an old layer or checking sort order; callers have already
        /// removed the sprite or know it belongs at the end.
        /// </summary>
        int AddUnsafe(Sprite sprite)
        {
            int thisSpriteHandle = nextSpriteHandle;
            nextSpriteHandle++;

            base.Add(sprite);
            SpritesToUpdate.Add(sprite);


            sprite.UnsafeSetLayer(this);

            //Resize list when it becomes necessary - adding items without resizing can cause GC collections
            if (this.SpritesToDraw.Capacity < this.SpritesToUpdate.Capacity)
            {
                this.SpritesToDraw.Capacity = this.SpritesToUpdate.Capacity;
                this.SpritesOnScreen.Capacity = this.SpritesToUpdate.Capacity;
            }

            return thisSpriteHandle;
        }

        public void Insert(int i, Sprite sprite)
        {
            //Upon adding a sprite it will remove itself from a different layer (Normally foreground or background to Midground)
            if (sprite.Layer != null)
            {
                SpriteList parent = sprite.Layer;
                sprite.UnsafeSetLayer(null);
                parent.Remove(sprite);
            }

            base.Insert(i, sprite);
            // Uses the same index in both lists, which is only correct while SpritesToUpdate stays
            // in step with this list.
            SpritesToUpdate.Insert(i, sprite);
            nextSpriteHandle++;

            sprite.UnsafeSetLayer(this);

            //Resize list when it becomes necessary - adding items without resizing can cause GC collections
            if (this.SpritesToDraw.Capacity < this.SpritesToUpdate.Capacity)
            {
                this.SpritesToDraw.Capacity = this.SpritesToUpdate.Capacity;
                this.SpritesOnScreen.Capacity = this.SpritesToUpdate.Capacity;
            }
        }

        public void RemoveSprite(Sprite sprite)
        {
            // The layer reference is cleared first, so a later Add does not try to remove the
            // sprite from this layer again.
            sprite.UnsafeSetLayer(null);                        //if this sprite will ever be added to another list
            base.Remove(sprite);
            SpritesToUpdate.Remove(sprite);
        }

        public void Remove(Sprite sprite)
        {
            RemoveSprite(sprite);
        }

        public void AddBackdrop(Sprite sprite)
        {
            Add(sprite);
        }

        public void UpdateZOrder(Sprite sprite, int zOrder)
        {
            // Removing before finding the position stops the sprite from comparing against its own
            // old entry.
            RemoveSprite(sprite);
            int index = GetListPosition(zOrder);
            // -1 means no sprite has a z order at least this high, so the sprite goes at the end.
            if (index >= 0)
                Insert(index, sprite);
            else
                AddUnsafe(sprite);
        }

        void InsertSorted(Sprite sprite, int pos)
        {
            if (pos >= 0)
                Insert(pos, sprite);
            else
                AddUnsafe(sprite);
        }

        /// <summary>
        /// Returns the first index whose z order is at least zOrder, so a new sprite goes ahead of
        /// any with an equal z; for z orders 1, 3, 3, 5 and zOrder 3 the result is 1. Returns -1
        /// when every z order is lower or the list is empty.
        /// </summary>
        int GetListPosition(int zOrder)
        {
            for (int i = 0; i < Count; i++)
            {
                if (zOrder <= this[i].zOrder)
                {
                    //insert sprite here
                    return i;
                }
            }

            return -1;
        }

        public virtual void Cull(CameraMovement camera)
        {
            //any sprites that should update if they're off the screen can be added to the list now
            if (this.UpdateSpritesOffscreen)
            {
                this.ClearSpritesOnScreen();

                foreach (var s in SpritesToUpdate)
                {
                    if (s.Active)
                    {
                        s.HasBeenUpdated = false;
                        this.AddToUpdateList(s);
                    }
                }
            }
            else
            {
                // Sprites flagged UpdateOffscreen pass without a room check; for the rest, a
                // missing camera lets every active sprite pass, as the unbounded view rect does.
                this.ClearSpritesOnScreen();

                if (camera != null) //we won't have a camera early in the engine init
                    camera.CalculateCurrentRoomBoundaries(this);

                foreach (var s in SpritesToUpdate)
                {
                    if (s.Active)
                    {
                        if (s.UpdateOffscreen || camera == null || camera.IsInCurrentRooms(s.RealDestRect))
                        {
                            s.HasBeenUpdated = false;
                            this.AddToUpdateList(s);
                        }
                    }
                }
            }
        }

        public virtual void CreateRendertargets(ScaledSpriteBatch spriteBatch)
        {
            for (int i = 0; i < RendertargetModifiedSprites.Count; i++)
            {
                var sprite = RendertargetModifiedSprites[i];

                if (sprite != null)
                {
                    sprite.CreateRenderTargets(spriteBatch);

                    if (sprite.ShouldDelete() || RendertargetSpriteToRemove == sprite)
                    {
                        RendertargetSpriteToRemove = null;
                        RendertargetModifiedSprites.Remove(sprite);
                        // Step back so the item that moved into this slot is not skipped.
                        i--;
                    }
                }
            }
        }


        /// <summary>
        /// Updates every sprite that Cull put on screen once, moves the saved past positions along
        /// by one frame, and removes sprites that report they should be deleted.
        /// </summary>
        public virtual void Update(double sec)
        {
            //if we sort the sprites by some value each frame, we need to make
            //a special list meant for drawing that we can sort
            if (sortList)
            {
                SpritesToDraw.Clear();
            }

            // This loop does not step back after a removal from SpritesOnScreen, so the index does
            // not change to match.
            for (int i = 0; i < SpritesOnScreen.Count; i++)  //Can't use foreach here because we may remove Sprites from list while iterating over it
            {
                Sprite sprite = SpritesOnScreen[i];
                if (sprite.HasBeenUpdated == false && sprite.ShouldDelete() == false)
                {
                    sprite.HasBeenUpdated = true;
                    sprite.Update(sec);


                    //Multidimensional depth algorithm
                    sprite.EarliestY = sprite.EarlierY;
                    sprite.EarlierY = sprite.Y;
                    sprite.EarliestX = sprite.EarlierX;
                    sprite.EarlierX = sprite.X;
                }
                if (sprite.ShouldDelete() == true)
                {
                    sprite.RemoveFromLists();   //we may need to remove it from any helper lists, like GroundStickingEnemySprites
                    sprite.Active = false;
                    this.Remove(sprite);
                    // Remove has already taken the sprite out of SpritesToUpdate, so this call
                    // finds nothing.
                    SpritesToUpdate.Remove(sprite);
                }
                if (sortList)
                {
                    SpritesToDraw.Add(sprite);
                }

            }
        }

        public virtual void Draw(ScaledSpriteBatch spriteBatch, CameraMovement camera, Texture2D[] backdropTextures)
        {
            if (!Active)
            {
                return;
            }

            if (LayerShader != null && !this.UsePostShader)
                LayerShader.BeginEffect(spriteBatch, new GameTime());

            spriteBatch.XScrollingCoeff = scrollingCoeff.X;
            spriteBatch.YScrollingCoeff = scrollingCoeff.Y;
            spriteBatch.currentAttachToBottom = attachToBottom;
            // The scroll settings are stored on the batch before anything is drawn, because tiles
            // and sprites in this layer read them from there.
            spriteBatch.CalculateCameraPosition(scrollingCoeff);
            Rectangle cameraInsideRect = GetCameraViewRect(camera);

            if (camera != null)
                camera.ZoomWithoutPerspective = this.ZoomWithoutPerspective;

            spriteBatch.ignoreLayerScale = this.ignoreScale;

            DrawAllTiles(spriteBatch, cameraInsideRect, backdropTextures);

            DrawAllSprites(spriteBatch);

            if (LayerShader != null)
            {
                if (!this.UsePostShader)
                    LayerShader.EndEffect(spriteBatch);
                else
                {
                    var sm = GameInfo.ScreenManager;
                    var rt = sm.ShaderRenderTarget;

                    // The post shader reads back what was already drawn, so a 2D render target
                    // must be bound at this point; a cast fails otherwise.
                    var originalRenderTarget = spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
                    var spr = (RenderTarget2D)originalRenderTarget;
                    var tex = (Texture2D)spr;
                    var rect = new Rectangle(0, 0, tex.Width, tex.Height);

                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

                    this.LayerShader.BeginEffect(spriteBatch, null);


                    

                    // draw to rendertarget with the shader, using the original output we drew on as the texture
                    spriteBatch.GraphicsDevice.SetRenderTarget(rt);
                    // Pass one draws the finished layer output through the shader into the shared
                    // ShaderRenderTarget.
                    spriteBatch.GraphicsDevice.Clear(Color.Black);
                    spriteBatch.DrawIgnoreScaleAndCamera(tex, rect, Color.White);

                    this.LayerShader.EndEffect(spriteBatch);

                    spriteBatch.End();

                    // make the RT we drew to the current texture
                    var drawnRT = rt;

                    // (we already have the original output rendertarget from before) - set as current rendertarget
                    spriteBatch.GraphicsDevice.SetRenderTarget(spr);
                    // Pass two clears the original target and copies the shaded result back, then
                    // the batch starts again in its normal sorting mode.
                    spriteBatch.GraphicsDevice.Clear(Color.White);

                    // use a normal blend render state.
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

                    // draw
                    spriteBatch.DrawIgnoreScaleAndCamera(drawnRT, rect, Color.White);

                    spriteBatch.End();
                    spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                }
            }
        }

        protected virtual void DrawAllTiles(ScaledSpriteBatch spriteBatch, Rectangle cameraInsideRect, Texture2D[] backdropTextures)
        {
            if (tiles == null || BoundsManager == null || HideBackdrops)
                return;

            BoundsManager.Update(cameraInsideRect, scrollingCoeff);
            FastClearList<DrawInfo> tilesOnScreen = BoundsManager.GetTilesOnScreen();
            int len = tilesOnScreen.Count;
            for (int i = 0; i < len; i++)
            {
                DrawInfo info = tilesOnScreen[i];
                int tileIndex = info.TileIndex;
                BackdropTile tile = tiles[tileIndex];
                bool oversized = info.Oversized;

                // Only tiles flagged oversized get a second visibility check; the rest are taken
                // as visible because the bounds manager listed them.
                if (oversized == false || spriteBatch.IsTileVisible(ref tile, cameraInsideRect))
                {
                    if (tile.visible == true)
                    {
                        Rectangle origSourceRect = tile.sourceRect;

                        // Repeating tiles need a wrapping sampler, so the batch is restarted just
                        // around this one draw.
                        if (tile.repeatX == true || tile.repeatY == true)
                        {
                            spriteBatch.End();
                            spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);
                        }

                        if (LayerTint == null)
                            spriteBatch.Draw(tile.texture, tile.destRect, origSourceRect, tile.tint, tile.angle, tile.origin, tile.effects, 0);
                        else
                        {
                            // Multiplies each channel and scales by 255; a tint of 200 with a
                            // layer tint of 128 gives 200*128/255 = 100.
                            Color newColor = new Color(tile.tint.R * LayerTint.Value.R / 255, tile.tint.G * LayerTint.Value.G / 255, tile.tint.B * LayerTint.Value.B / 255, tile.tint.A * LayerTint.Value.A / 255);

                            spriteBatch.Draw(tile.texture, tile.destRect, origSourceRect, newColor, tile.angle, tile.origin, tile.effects, 0);
                        }

                        if (tile.repeatX == true || tile.repeatY == true)
                        {
                            spriteBatch.End();
                            spriteBatch.BeginDefault();
                        }
                    }
                }
            }
        }

        protected void DrawAllSprites(ScaledSpriteBatch spriteBatch)
        {
            if (sortList)
            {
                if (LayerTint == null)
                {
                    foreach (Sprite sprite in SpritesToDraw)
                    {
                        sprite.Draw(spriteBatch);
                    }
                }
                else
                {
                    
                    foreach (Sprite sprite in SpritesToDraw)
                    {
                        sprite.DrawTinted(spriteBatch, LayerTint.Value);
                    }
                }
            }
            else
            {
                if (LayerTint == null)
                {
                    for (int i = 0; i < SpritesOnScreen.Count; i++)
                    {
                        Sprite sprite = SpritesOnScreen[i];
                        sprite.Draw(spriteBatch);
                    }
                }
                else
                {
                    for (int i = 0; i < SpritesOnScreen.Count; i++)
                    {
                        Sprite sprite = SpritesOnScreen[i];
                        sprite.DrawTinted(spriteBatch, LayerTint.Value);
                    }
                }
            }
        }
        protected virtual Rectangle GetCameraViewRect(CameraMovement camera)
        {
            //This rectangle can be retrieved by other layers to determine what areas need to be updated
            //We can't simply use the camera's ViewRect because the boundary is at the current room
            //we need to get it at farther out, so we use the bounds to get the biggestviewrect for the area
            Rectangle cameraInsideRect = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
            if (camera != null)
            {
                cameraInsideRect = camera.GetLayerAdjustedViewRect(this);
                cameraInsideRect.Inflate(inflateViewRectX, inflateViewRectY);

                // Storing the rect on the camera makes it available to other code while this layer
                // draws.
                camera.LayerAdjustedViewRect = cameraInsideRect;
            }

            return cameraInsideRect;
        }
    }
}
