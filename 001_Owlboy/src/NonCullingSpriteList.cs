/*
 * Layer lists that change how sprites are culled against the camera. NonCullingSpriteList skips
 * culling: Cull only clears each sprite's HasBeenUpdated flag, Update walks the whole list rather
 * than SpritesOnScreen, and Draw draws every sprite after setting the camera's layer view rect to
 * a huge rectangle. GuardianChaseSpriteList keeps normal culling but widens the base view rect by
 * 1000 on each side, so sprites just off screen still count.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy
{
    //Sprites that shouldn't perform the culling math
    public class NonCullingSpriteList : SpriteList
    {
        public NonCullingSpriteList(SpriteHandler spriteHandler) : base(spriteHandler) { }
        /// <summary>
        /// The camera is unused; clearing the flag on every sprite lets Update run each of them
        /// once this frame.
        /// </summary>
        public override void Cull(CameraMovement camera)
        {
            foreach(Sprite s in this)
            {
                s.HasBeenUpdated = false;
            }
        }

        public override void Update(double sec)
        {
            for(int i = 0; i < this.Count; i++)  //Can't use foreach here because we may remove Sprites from list while iterating over it
            {
                Sprite sprite = this[i];
                if(sprite.HasBeenUpdated == false && sprite.ShouldDelete() == false)
                {
                    sprite.HasBeenUpdated = true;
                    // After the update, the current position is pushed into the Earlier/Earliest
                    // history and the oldest value is dropped.
                    sprite.Update(sec);


                    //Multidimensional depth algorithm
                    sprite.EarliestY = sprite.EarlierY;
                    sprite.EarlierY = sprite.Y;
                    sprite.EarliestX = sprite.EarlierX;
                    sprite.EarlierX = sprite.X;
                }
                // A sprite flagged for deletion is dropped from the lists; i-- makes the next pass
                // look at the sprite that slid into index i.
                if(sprite.ShouldDelete() == true)
                {
                    sprite.RemoveFromLists();   //we may need to remove it from any helper lists, like GroundStickingEnemySprites
                    sprite.Active = false;
                    this.Remove(sprite);
                    SpritesToUpdate.Remove(sprite);
                    i--;
                }
            }
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, CameraMovement camera, Texture2D[] backdropTextures)
        {
            if(!Active)
            {
                return;
            }

            if(LayerShader != null && !this.UsePostShader)
                LayerShader.BeginEffect(spriteBatch, new GameTime());

            // The unbounded rect tells any code reading LayerAdjustedViewRect that the whole area
            // is in view for this layer.
            if(camera != null)
                camera.LayerAdjustedViewRect = new Rectangle(-100000000, -100000000, int.MaxValue, int.MaxValue);

            spriteBatch.XScrollingCoeff = scrollingCoeff.X;
            spriteBatch.YScrollingCoeff = scrollingCoeff.Y;
            spriteBatch.currentAttachToBottom = attachToBottom;
            spriteBatch.CalculateCameraPosition(scrollingCoeff);

            if(camera != null)
                camera.ZoomWithoutPerspective = this.ZoomWithoutPerspective;

            spriteBatch.ignoreLayerScale = this.ignoreScale;

            // No tiles are drawn here; when LayerTint is set, it is passed to each sprite's
            // DrawTinted.
            if(LayerTint == null)
            {
                foreach(Sprite sprite in this)
                {
                    sprite.Draw(spriteBatch);
                }
            }
            else
            {
                foreach(Sprite sprite in this)
                {
                    sprite.DrawTinted(spriteBatch, LayerTint.Value);
                }
            }
        }
    }


    //A layer the Guardian sprites should be placed in
    public class GuardianChaseSpriteList : SpriteList
    {
        public GuardianChaseSpriteList(SpriteHandler spriteHandler) : base(spriteHandler) { }

        protected override Rectangle GetCameraViewRect(CameraMovement camera)
        {
            // The camera must be non-null here, since the widened rect is stored on it without a
            // null check.
            Rectangle cameraInsideRect = base.GetCameraViewRect(camera).WithInflate(1000, 1000);

            camera.LayerAdjustedViewRect = cameraInsideRect;

            return cameraInsideRect;
        }
    }
}
