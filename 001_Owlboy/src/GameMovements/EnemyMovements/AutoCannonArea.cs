/*
 * Groups PirateAutoCannon sprites, named by id in the arguments, under one manager. It pulls them
 * off their own layers and owns their updating and drawing. They are updated and drawn only while
 * the hero overlaps one of this sprite's defined rectangles. While the manager is active, each
 * cannon is also asked to delete bullets outside those rectangles.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AutoCannonArea : SpriteManager
    {
        private readonly string[] cannonIds;
        private PirateAutoCannon[] cannons;
        private bool cannonsActive;

        public AutoCannonArea(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Each unnamed argument is the stored-sprite id of one cannon.
            cannonIds = args.UnnamedArgs;
            activateRects = self.definedRectangles.ToArray();
            boundingRect = Geometry.BoundingBox(activateRects);
            self.UpdateOffscreen = true;
        }

        private readonly Rectangle[] activateRects;
        private readonly Rectangle boundingRect;

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Every id must exist in storedSprites and carry a PirateAutoCannon animator.
            cannons = cannonIds.Select(id => level.storedSprites[id].MustGetAnimator<PirateAutoCannon>()).ToArray();
            foreach (PirateAutoCannon c in cannons)
            {
                // Giving the cannon a parent makes it treat itself as on screen when deciding
                // whether to fire.
                c.MaybeParent = this;
                TakeSpriteFromLayer(c.self);
            }
            // Read from the first cannon only.
            cannonsActive = cannons[0].active;
        }

        public override void Update(Sprite parent)
        {
            bool heroInside = false;
            foreach (Rectangle rect in activateRects)
            {
                if (level.hero.CollidesWith(rect))
                {
                    heroInside = true;
                    break;
                }
            }

            // The draw list is rebuilt every frame, so when the hero is outside every rectangle
            // the cannons are neither updated nor drawn.
            toDraw.Clear();
            toRemove.Clear();

            if (heroInside)
            {
                foreach (Sprite s in managedSprites)
                {
                    UpdateSprite(s);
                    AddToDrawList(s);
                }
            }
            RemoveDestroyedSprites();

            if (!active) return;
            foreach (PirateAutoCannon cannon in cannons)
            {
                cannon.DeleteBulletsOutside(activateRects);
            }
        }

        private void TakeSpriteFromLayer(Sprite sprite)
        {
            SpriteList fromLayer = sprite.Layer;
            // Refuses to take a sprite from the manager's own layer; it throws instead.
            if (fromLayer == self.Layer)
            {
                throw new System.Exception("The synchronizer should not be on the same layer as the sprites it synchronizes, because that would cause concurrent modification of its own layer. Move the synchronizer or its sprites to a new layer and try again.");
            }
            sprite.SpriteRenderer.loadTexture();
            // A sprite with no layer is just added to the managed set.
            if (fromLayer != null) fromLayer.Remove(sprite);
            AddSprite(sprite);
        }
    }
}
