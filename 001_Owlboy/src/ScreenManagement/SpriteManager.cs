/*
 * A sprite animator that owns a flat list of child sprites and draws them through its host sprite.
 * Each Update updates every child, shifts its position history, queues it for drawing and collects
 * the children that ask to be deleted, then removes them once the loop ends. The constructor
 * installs a private renderer on the host that shares the draw list by reference and sorts it by Z
 * before drawing, so the renderer always shows what the last Update queued.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.ScreenManagement
{
    public class SpriteManager : SpriteAnimator
    {
        /// <summary>
        /// Shared by reference with the renderer, which reads it at draw time.
        /// </summary>
        protected readonly FastClearList<Sprite> toRemove;
        protected readonly FastClearList<Sprite> toDraw;
        protected readonly List<Sprite> managedSprites;

        public SpriteManager(Level level, TextureSprite self) : base(level, self)
        {
            managedSprites = new List<Sprite>();
            toDraw = new FastClearList<Sprite>();
            toRemove = new FastClearList<Sprite>();
            self.SpriteRenderer = new SpriteManagerRenderer(toDraw);
            self.Visible = true;
        }

        #region Public Methods

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach (var sprite in managedSprites)
            {
                foreach (var animator in sprite.SpriteAnimators)
                {
                    animator.LoadAdditionalContent();
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Both lists are rebuilt every frame, so a child not reached in this Update is not
            // drawn.
            toDraw.Clear();
            toRemove.Clear();

            foreach (var sprite in managedSprites)
            {
                UpdateSprite(sprite);
                AddToDrawList(sprite);
            }

            RemoveDestroyedSprites();
        }

        #endregion

        #region Protected Methods

        protected void UpdateSprite(Sprite s)
        {
            s.HasBeenUpdated = true;
            s.Update(_spriteHandler.CurrentElapsedTime);
            // Shifts history oldest first: if Y went 10, 12, 15, after this update EarlierY is 15
            // and EarliestY is 12. Reversing the two assignments would make both equal the current
            // position.
            s.EarliestY = s.EarlierY;
            s.EarlierY = s.Y;
            s.EarliestX = s.EarlierX;
            s.EarlierX = s.X;

            if (s.ShouldDelete())
            {
                toRemove.Add(s);
            }
        }

        /// <summary>
        /// Runs after the update loop because managedSprites cannot change while it is being
        /// enumerated. Deleted sprites are still drawn this frame, since they were queued before
        /// removal.
        /// </summary>
        protected virtual void RemoveDestroyedSprites()
        {
            foreach (var sprite in toRemove)
            {
                managedSprites.Remove(sprite);
                sprite.RemoveFromLists();
            }
            toRemove.Clear();
        }

        public virtual void AddSprite(Sprite sprite)
        {
            managedSprites.Add(sprite);
        }

        public virtual void RemoveSprite(Sprite sprite)
        {
            managedSprites.Remove(sprite);
        }

        protected void ClearDrawList()
        {
            toDraw.Clear();
        }

        protected void AddToDrawList(Sprite sprite)
        {
            toDraw.Add(sprite);
        }

        #endregion

        #region Private Classes

        private class SpriteManagerRenderer : SpriteRenderer
        {
            private readonly FastClearList<Sprite> toDraw;
            private readonly SortByZ sorter;

            public SpriteManagerRenderer(FastClearList<Sprite> toDraw)
            {
                this.toDraw = toDraw;
                this.sorter = new SortByZ();
            }

            #region Public methods

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
            {
                base.Draw(spriteBatch, parent);
                // Sorts the shared list in place on every draw call, tinted or not.
                if (toDraw.Count > 0)
                    toDraw.TimSort(sorter, true);

                for (int i = 0; i < toDraw.Count; i++)
                {
                    Sprite c = toDraw[i];
                    c.Draw(spriteBatch);
                }
            }

            public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
            {
                base.DrawTinted(spriteBatch, parent, tint);
                if (toDraw.Count > 0)
                    toDraw.TimSort(sorter, true);

                for (int i = 0; i < toDraw.Count; i++)
                {
                    Sprite c = toDraw[i];
                    c.DrawTinted(spriteBatch, tint);
                }
            }

            #endregion


        }

        #endregion
    }
}
