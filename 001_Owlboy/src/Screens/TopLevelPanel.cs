/*
 * Lets the user pick and inspect level sprites with the mouse. While left control is held, Update
 * hit-tests the sprites under the cursor, lets the right and left shoulder inputs cycle through
 * overlapping hits, and tints the chosen sprite red. On a left mouse-up, the highlighted sprite is
 * destroyed if shift is also held, or it is passed to the builder. Without a highlight, every
 * sprite under the cursor is passed to the builder. hoveringSprite and origTint are shared between
 * both paths and must be restored together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Screens
{
    /// <summary>
    /// This class handles clicking on sprites and hovering over them.
    /// </summary>
    public class TopLevelPanel : Panel
    {
        /// <summary>
        /// Builds inspection widgets for clicked sprites; its parentScreen receives them, so it
        /// must be set before any click reaches TryClickSprite.
        /// </summary>
        DefaultPanelBuilder builder;
        
        Level level;
        /// <summary>
        /// The sprite currently tinted red; origTint holds the tint it must get back.
        /// </summary>
        Option<TextureSprite> hoveringSprite;
        Option<Color> origTint;

        /// <summary>
        /// Position in the hovered list, which runs from the last layer and last item backwards; it
        /// wraps at both ends.
        /// </summary>
        int highlightedSpriteIndex;
        int lastListSize;
        
        public TopLevelPanel(SpriteHandler sprites, Level level, DefaultPanelBuilder builder, int width, int height) : base(sprites.LoadHandle, null, width, height)
        {
            this.level = level; this.builder = builder;
        }

        public override void Update(double elapsedSeconds)
        {
            base.Update(elapsedSeconds);

            Input input = Input.State;
            if (input.KeyHeld(Keys.LeftControl))
            {
                // The old highlight is undone every frame before a new one is picked, so at most
                // one sprite stays red.
                if(hoveringSprite.HasValue && origTint.HasValue) 
                {
                    hoveringSprite.Value.Tint = origTint.Value;
                    hoveringSprite = (TextureSprite)null;
                }
                
                var mouseState = Mouse.GetState();
                var mousePos = new Point(mouseState.X, mouseState.Y);
                var sprites = GetHoveredSprites(mousePos.X, mousePos.Y).ToList();

                if(input.RBPressed)
                    highlightedSpriteIndex++;
                if(input.LBPressed)
                    highlightedSpriteIndex--;
                
                // Example: with 3 hits, stepping to index 3 finds nothing and wraps to 0, and
                // stepping to -1 wraps to 2; with no hits, the index ends at -1 and nothing is
                // shown.
                var spriteToDisplay = sprites.GetMaybe(highlightedSpriteIndex);

                if(!spriteToDisplay.HasValue)
                {
                    // this covers cases where lslot=0, and rslot>sprites.size
                    if(highlightedSpriteIndex<0)
                        highlightedSpriteIndex = sprites.Count-1;
                    if(highlightedSpriteIndex>sprites.Count-1)
                        highlightedSpriteIndex = 0;
                    spriteToDisplay = sprites.GetMaybe(highlightedSpriteIndex);
                }

                if(spriteToDisplay.HasValue)
                {
                    var sprite = spriteToDisplay.Value;
                    var textureSprite = sprite as TextureSprite;
                    if(textureSprite != null)
                    {
                        // The tint is saved before turning the sprite red so the restore paths can
                        // put it back.
                        origTint = textureSprite.Tint;
                        textureSprite.Tint = Color.Red;
                        hoveringSprite = textureSprite;
                    }
                }
            }
            else
            {
                if(hoveringSprite.HasValue && origTint.HasValue) 
                {
                    hoveringSprite.Value.Tint = origTint.Value;
                    hoveringSprite = (TextureSprite)null;
                }
            }
        }

        public override void OnMouseUp(MouseEventArgs me)
        {
            base.OnMouseUp(me);
            // Clicks already consumed by a child widget are ignored.
            if(me.Handled)
                return;

            // only left clicks
            if(me.Button == MouseButton.Left)
            {
                var mousePos = me.Position;
                int mouseX = mousePos.X, mouseY = mousePos.Y;

                // A highlight only exists while control is held, so the click acts on that single
                // chosen sprite.
                if(hoveringSprite.HasValue)
                {
                    // delete sprite if shift is also pressed
                    var input = Input.State;
                    if(input.KeyHeld(Keys.LeftControl) && input.KeyHeld(Keys.LeftShift))
                    {
                        hoveringSprite.Value.destroy();
                    }
                    else
                    {
                        TryClickSprite(hoveringSprite.ToEnumerable());
                    }
                }
                else
                {
                    // Without a highlight, every sprite under the cursor is offered.
                    var spritesHit = GetHoveredSprites(mouseX, mouseY);
                    TryClickSprite(spritesHit);
                }
            }
        }

        /// <summary>
        /// One sprite goes to GetInterfaceFromObject and several go to GetInterfaceFromSpriteList;
        /// only the first returned widget is added, and an empty input does nothing.
        /// </summary>
        void TryClickSprite(IEnumerable<Sprite> sprites)
        {
            var sprites_ = sprites.ToList();
            if(sprites_.Count==1)
            {
                var dps = builder.GetInterfaceFromObject(sprites_[0], null);
                builder.parentScreen.AddTopLevelWidget(dps[0]);
            }
            else if (sprites_.Count>1)
            {
                var dps = builder.GetInterfaceFromSpriteList(sprites_);
                builder.parentScreen.AddTopLevelWidget(dps[0]);
            }
        }

        IEnumerable<Sprite> GetHoveredSprites(int x, int y)
        {
            CameraMovement cam = level.cam;
            // Screen-centre offset in drawn pixels; for example, a real width of 640 and
            // LayerScale 1 give 640/2*1*2 = 640.
            int camOffsetX = (int) (cam.getRealScreenWidth()/2 * cam.LayerScale * 2);
            int camOffsetY = (int) (cam.getRealScreenHeight()/2 * cam.LayerScale * 2);

            int size = level.sprites.SpriteListCount;
            // Layers and their items are walked backwards, so results come in reverse draw-list
            // order.
            for(int layer=size-1;layer>=0;layer--)
            {
                SpriteList list = level.sprites.GetLayer(layer);
                // guaranteed to be an int (SHOULD BE)
                int camX = (int) cam.x, camY = (int) cam.y;
                // Parallax: the camera position is weighted by this layer's scrolling coefficient.
                float scrollOffsetX = camX * list.scrollingCoeff.X;
                float scrollOffsetY = camY * list.scrollingCoeff.Y;
                float scale = 2f * cam.LayerScale; // account for the fact that we're drawing at half scale

                for(int i=list.Count-1;i>=0;i--)
                {
                    var sprite = list[i];
                    // Null, transparent, hidden or inactive sprites can never be hit.
                    if(sprite!=null && sprite.Alpha>0f && sprite.Visible && sprite.Active) // filter
                    {
                        var spriteScreenArea = sprite.RealDestRect;
                        
                        // translates point to actual pixel positions and then scales it
                        spriteScreenArea.X = (int)((spriteScreenArea.X-scrollOffsetX) * scale + camOffsetX);
                        // Example: X=100, scroll offset 50, scale 2 and camera offset 640 give
                        // (100-50)*2+640 = 740.
                        spriteScreenArea.Y = (int)((spriteScreenArea.Y-scrollOffsetY) * scale + camOffsetY);
                        spriteScreenArea.Width = (int)(spriteScreenArea.Width*scale);
                        spriteScreenArea.Height = (int)(spriteScreenArea.Height*scale);
                        
                        if(spriteScreenArea.Contains(x,y))
                        {
                            // Results are yielded lazily, so callers that call ToList hit-test
                            // once against the current camera.
                            yield return sprite;
                        }
                    }
                }
            }
        }
    }
}
