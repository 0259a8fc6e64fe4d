/*
 * Fills each defined rectangle of a sprite with a grid of single-sprite mist cells and keeps only
 * the cells that overlap the camera populated. MistsInArea parses an optional tint and the grid
 * spacing, then builds one MistZone per rectangle. Each Update spawns cells entering the view and
 * despawns those leaving it, or despawns a whole zone once its rectangle is out of view. MistZone
 * lays out the grid and owns the particle creators its cells share, while MistArea spawns and
 * destroys one sprite at a time. MistLone only randomizes a sprite's opacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class MistsInArea : SpriteAnimator
    {
        private MistZone[] mistZones;

        public MistsInArea(Level level, TextureSprite self, string[] args) : base(level)
        {
            Color tint = Color.White;
            // The colour option is optional; when given it comes first and is skipped, so the
            // spacing follows it.
            if (args[0].StartsWith("color:"))
            {
                string removedPrefix = args[0].Replace("color:", "");
                string[] rgb = removedPrefix.Split(';');
                int red = Parse.AsInt(rgb[0]);
                int green = Parse.AsInt(rgb[1]);
                int blue = Parse.AsInt(rgb[2]);

                tint = new Color(red, green, blue);
                args = args.Skip(1).ToArray();
            }

            // The spacing is the grid step in pixels between cell origins. It comes from the first
            // argument left after the optional colour.
            int spacing = Parse.AsInt(args[0]);

            List<Rectangle> rectangles = self.definedRectangles;
            this.mistZones = new MistZone[rectangles.Count];
            for (int j = 0; j < rectangles.Count; j++)
            {
                Rectangle rect = rectangles[j];
                this.mistZones[j] = new MistZone(level, rect, spacing, self.Layer);
            }

            // Always applied, so a missing colour gives white.
            foreach (MistZone zone in mistZones)
            {
                zone.SetTint(tint);
            }

            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!this.active)
            {
                return;
            }

            CameraMovement camera = level.cam;
            Rectangle viewRect = camera.ViewRect;

            foreach (MistZone zone in this.mistZones)
            {
                if (zone.Intersects(viewRect))
                {
                    // Marks the zone so that DespawnAll has work to do when the zone later leaves
                    // the view.
                    zone.Spawned = true;
                    MistArea[,] areas = zone.Areas;
                    int upperX = areas.GetUpperBound(0);
                    int upperY = areas.GetUpperBound(1);
                    for (int x = areas.GetLowerBound(0); x <= upperX; x++)
                    {
                        for (int y = areas.GetLowerBound(1); y <= upperY; y++)
                        {
                            MistArea mistArea = areas[x, y];
                            // Cell areas include padding around the sprite size. Cells therefore
                            // spawn a little before they come into view and despawn a little
                            // after.
                            if (mistArea.Area.Intersects(viewRect))
                            {
                                if (!mistArea.Spawned)
                                {
                                    mistArea.Spawn();
                                }
                            }
                            else if (mistArea.Spawned)
                            {
                                mistArea.Despawn();
                            }
                        }
                    }
                }
                else
                {
                    // DespawnAll returns at once unless the zone was spawned, so zones that stay
                    // out of view cost almost nothing per frame.
                    zone.DespawnAll();
                }
            }
        }
    }

    /// <summary>
    /// One grid of mist cells covering a rectangle, inset by padding on every side.
    /// </summary>
    public class MistZone
    {
        public MistArea[,] Areas;
        public bool Spawned;
        private ParticleCreator[] creators;
        private Rectangle checkRect;
        private SpriteList layer;
        private Level level;

        /// <summary>
        /// level and layer must be assigned before CreateMistCreators, which reads both. The
        /// creators must also exist before the grid loop picks from them.
        /// </summary>
        public MistZone(Level level, Rectangle checkRect, int spacing, SpriteList layer)
        {
            this.level = level;
            this.layer = layer;
            this.checkRect = checkRect;
            CreateMistCreators();
            int paddingX = 60;
            int paddingY = 10;

            // The grid is inset 60 pixels on the left and right and 10 on the top and bottom. For
            // example, a 400x100 rectangle with spacing 40 leaves 280x80, which gives a 7 by 2
            // grid.
            Rectangle boundsRect = checkRect;
            boundsRect.X += paddingX;
            boundsRect.Y += paddingY;
            boundsRect.Width -= paddingX * 2;
            boundsRect.Height -= paddingY * 2;

            // Math.Max keeps the array size non-negative when the rectangle is narrower than 120
            // or shorter than 20 pixels, which gives an empty grid.
            int height = Math.Max(0, boundsRect.Height / spacing);
            int width = Math.Max(0, boundsRect.Width / spacing);

            Areas = new MistArea[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {

                    // Fraction of the grid height reached by this row; with two rows it is 0.5,
                    // then 1.
                    float mistLevel = (y + 1) / (float)height;
                    // Next(2) returns 0 or 1, so each cell uses creators[0] or creators[1].
                    int mistType = GameInfo.random.Next(2);
                    Point position = new Point(boundsRect.X, boundsRect.Y);
                    // In the 7 by 2 example, cell (3, 1) sits 120 pixels right of and 40 pixels
                    // below the inset corner.
                    int areaX = x * spacing + position.X;
                    int areaY = y * spacing + position.Y;
                    Areas[x, y] = new MistArea(level, areaX, areaY, creators[mistType], paddingX, paddingY, mistLevel);
                }
            }
        }

        public void DespawnAll()
        {
            if (Spawned)
            {
                Spawned = false;
                MistArea[,] areas = Areas;
                int upperX = areas.GetUpperBound(0);
                int upperY = areas.GetUpperBound(1);
                for (int x = areas.GetLowerBound(0); x <= upperX; x++)
                {
                    for (int y = areas.GetLowerBound(1); y <= upperY; y++)
                    {
                        MistArea mistArea = areas[x, y];
                        mistArea.Despawn();
                    }
                }
            }
        }

        public bool Intersects(Rectangle rect)
        {
            return checkRect.Intersects(rect);
        }

        public void SetTint(Color tint)
        {
            MistArea[,] areas = Areas;
            int upperX = areas.GetUpperBound(0);
            int upperY = areas.GetUpperBound(1);
            for (int x = areas.GetLowerBound(0); x <= upperX; x++)
            {
                for (int y = areas.GetLowerBound(1); y <= upperY; y++)
                {
                    MistArea mistArea = areas[x, y];
                    mistArea.Tint = tint;
                }
            }
        }

        /// <summary>
        /// Creates three creators, loads each texture once and assigns the zone's layer to each.
        /// All cells of the zone share these instances.
        /// </summary>
        private void CreateMistCreators()
        {
            creators = new ParticleCreator[3];
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                        creators[i] = new ParticleCreator(level,
                            "Levels\\Dream\\dreamMist3_50x10", 50, 10);
                        break;
                    case 1:
                        creators[i] = new ParticleCreator(level,
                            "Levels\\Dream\\dreamMist1_60x11", 60, 11);
                        break;
                    case 2:
                        creators[i] = new ParticleCreator(level,
                            "Levels\\Dream\\dreamMist2_99x22", 99, 22);
                        break;
                }

                creators[i].LoadTexture();
                creators[i].Layer = layer;
            }
        }
    }

    /// <summary>
    /// One grid cell that holds at most one mist sprite at a time.
    /// </summary>
    public class MistArea
    {
        public Rectangle Area { get; private set; }
        public bool Spawned { get; private set; }

        private int paddingX, paddingY;
        private float level;
        private ParticleCreator creator;
        private TextureSprite currentSprite;
        private Level map;

        /// <summary>
        /// Area starts at the cell origin and spans the creator's sprite size plus the padding on
        /// both sides. A 50x10 sprite therefore gives 170x30.
        /// </summary>
        public MistArea(Level map, int x, int y, ParticleCreator creator, int paddingX, int paddingY, float level)
        {
            this.map = map;
            this.level = level;
            this.paddingX = paddingX;
            this.paddingY = paddingY;
            this.creator = creator;

            Point size = creator.Size;
            int width = size.X;
            int height = size.Y;

            width += paddingX * 2;
            height += paddingY * 2;

            Area = new Rectangle(x, y, width, height);
        }

        public Color Tint { get; set; }

        /// <summary>
        /// Callers check Spawned before calling, because Spawn itself does not check it.
        /// </summary>
        public void Spawn()
        {
            currentSprite = creator.GetSprite();
            currentSprite.X = Area.X;
            // Y lands at a random point within paddingY above or below the cell's top edge.
            currentSprite.Y = Area.Y - paddingY + Utility.Randomize(paddingY * 2);
            currentSprite.AddAnimator(new SaunaMist(map, currentSprite)
            {
                Range = 10
            });
            currentSprite.Alpha = 0.15f;
            // Scale is 0.2 plus a random amount from Utility.Randomize(1f).
            currentSprite.SetScale(0.2f + Utility.Randomize(1f));
            // Depending on a random draw, the sprite moves to the level's wall layer instead of
            // staying on the creator's layer.
            if (Utility.Randomize(1f) < 0.5f)
            {
                currentSprite.Layer = creator.level.layerDictionary["wallLayer"];
            }
            // The tint is copied at spawn time, so a later SetTint only affects sprites spawned
            // after it.
            currentSprite.Tint = Tint;
            this.Spawned = true;
        }

        /// <summary>
        /// Does nothing unless a sprite is currently spawned.
        /// </summary>
        public void Despawn()
        {
            if (Spawned)
            {
                currentSprite.destroy();
                Spawned = false;
            }
        }
    }

    public class MistLone : SpriteAnimator
    {
        public MistLone(Level level, TextureSprite self) : base(level, self)
        {
            // Each lone mist gets opacity 0.5 plus a random amount from Utility.Randomize(0.25f).
            self.Alpha = (0.5f + Utility.Randomize(0.25f));
        }        
    }
}
