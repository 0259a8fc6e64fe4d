/*
 * Manages the level's PhantomPlatform sprites, fading each one out while it overlaps InsideRect or
 * lies within CutoffDistance of the manager sprite, and back in otherwise. Once loaded, the
 * platforms are taken off their own layers and drawn by this manager's renderer. Every Update
 * re-sorts the sprites into fully opaque and partly transparent lists. The renderer holds those
 * same two list instances, so it draws whatever the latest Update put there. Opaque sprites draw
 * normally, while the others draw inside a DisplacementShader pass that takes opacity from sprite
 * alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GamedevUtility;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class SeethroughPlatformManager : SpriteManager
    {
        /// <summary>
        /// Receives the manager's own list instances, so refilling them in Update changes what this
        /// renderer draws.
        /// </summary>
        private class SeethroughSpritesRenderer : SpriteRenderer
        {
            private readonly FastClearList<Sprite> toDraw, toDrawShaded;
            private readonly SortByZ sorter;

            public SeethroughSpritesRenderer(FastClearList<Sprite> toDraw, FastClearList<Sprite> toDrawShaded, SpriteShader shader)
            {
                this.shader = shader;
                this.toDrawShaded = toDrawShaded;
                this.toDraw = toDraw;
                this.sorter = new SortByZ();
            }

            /// <summary>
            /// Draws opaque sprites first, then every see-through sprite inside a single shader
            /// Begin/End pair, which is skipped when none are present.
            /// </summary>
            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
            {
                for (int i = 0; i < toDraw.Count; i++)
                {
                    Sprite s = toDraw[i];
                    s.Draw(spriteBatch);
                }
                if (toDrawShaded.Count > 0)
                {
                    shader.BeginEffect(spriteBatch, null);
                    for (int i = 0; i < toDrawShaded.Count; i++)
                    {
                        Sprite s = toDrawShaded[i];
                        s.Draw(spriteBatch);
                    }
                    shader.EndEffect(spriteBatch, null);
                }
            }

            public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
            {
                base.DrawTinted(spriteBatch, parent, tint);
                // The tinted pass sorts the shared opaque list by z in place and draws only opaque
                // sprites.
                this.toDraw.TimSort(this.sorter, true);
                for (int i = 0; i < toDraw.Count; ++i)
                {
                    Sprite s = toDraw[i];
                    s.DrawTinted(spriteBatch, tint);
                }
            }
        }

        /// <summary>
        /// Each update moves alpha by 0.04, so a full fade from 1 to 0 takes 25 updates.
        /// </summary>
        private const float ALPHA_INCREMENT = 0.04f;

        private readonly FastClearList<Sprite> seethroughs;
        private readonly FastClearList<Sprite> opaques;

        public SeethroughPlatformManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var sCutoffDist = args.GetMaybe<int>("cutoffdist");

            // Defaults to 0, which turns distance mode off.
            this.CutoffDistance = sCutoffDist.OrElse(0);

            // First defined rectangle, if any; when set it takes priority over the distance check.
            this.InsideRect   = this.self.definedRectangles.GetMaybe(0).ToNullable();

            seethroughs = new FastClearList<Sprite>();
            opaques = new FastClearList<Sprite>();

            var shader = new DisplacementShader(_spriteHandler);
            shader.LoadEffect();
            shader.OpacityFromAlpha = true;

            this.self.SpriteRenderer = new SeethroughSpritesRenderer(opaques, seethroughs, shader);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            
            // Select is deferred, so this query runs again when the delayed callback enumerates
            // it.
            var phantomPlatformSelfs = level.Interactors.Are<PhantomPlatform>().Select(p => p.self);
            this.managedSprites.AddRange(phantomPlatformSelfs);
            Delay(1, () =>
            {
                foreach (TextureSprite s in phantomPlatformSelfs)
                {
                    // Runs one frame later and removes each platform from its layer, leaving the
                    // manager's renderer to draw it.
                    s.Layer.Remove(s);
                }
            });
        }

        public int CutoffDistance { get; set; }
        public Rectangle? InsideRect { get; set; }

        public override void Update(Sprite parent)
        {
            // Both draw lists are rebuilt from scratch on every update.
            opaques.Clear();
            seethroughs.Clear();
            toRemove.Clear();
            foreach (var s in managedSprites)
            {
                UpdateSprite(s);

                if (InsideRect.HasValue)
                {
                    if (s.DestinationRect.Intersects(InsideRect.Value))
                    {
                        // Example: alpha 1 becomes 0.96 after one update and reaches 0 after 25.
                        s.Alpha = Utility.StepTowards(s.Alpha, ALPHA_INCREMENT, 0);
                    }
                    else
                    {
                        //opaque
                        s.Alpha = Utility.StepTowards(s.Alpha, ALPHA_INCREMENT, 1);
                    }
                }
                else if(CutoffDistance > 0)
                {
                    float dist = this.self.PointDistance(s);

                    if (dist < CutoffDistance)
                    {
                        s.Alpha = Utility.StepTowards(s.Alpha, ALPHA_INCREMENT, 0);
                    }
                    else
                    {
                        //opaque
                        s.Alpha = Utility.StepTowards(s.Alpha, ALPHA_INCREMENT, 1);
                    }
                }

                // Only exactly 1 counts as opaque; any value from 0 up to just below 1 goes to the
                // shaded list. With neither a rectangle nor a distance set, alpha is never changed
                // here.
                if (s.Alpha == 1)
                {
                    opaques.Add(s);
                }
                else
                {
                    seethroughs.Add(s);
                }

            }
            // Destroyed sprites are removed after the loop, using the toRemove list cleared at the
            // top.
            RemoveDestroyedSprites();
        }
    }
}
