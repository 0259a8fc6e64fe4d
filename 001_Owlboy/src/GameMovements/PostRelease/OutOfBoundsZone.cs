/*
 * Marks tiles of a level as out of bounds and, when the hero's centre enters one, fades the screen
 * to black and reloads the last checkpoint. The constructor builds a boolean grid with the same
 * shape as the level's collision grid and fills it from a map file beside the level, preferring an
 * LZ4-pickled .oobx copy over a raw .oob one. Update then checks that grid on each update at the
 * hero's tile. Both the constructor and Update stop early when the level has no collision grid, so
 * the grid is not touched in that case. The instance also registers itself as
 * GameInfo.OutOfBoundsEditor.
 */
using System;
using System.IO;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.PostRelease
{
    public class OutOfBoundsZone : SpriteAnimator
    {
        GenericRenderer render;
        /// <summary>
        /// Indexed [row, column], i.e. [y, x] in tiles, with the same shape as level.collisions; a
        /// true cell sends the hero back to the last checkpoint.
        /// </summary>
        readonly bool[,] outOfBounds;

        public OutOfBoundsZone(Level level, TextureSprite self) : base(level, self)
        {
            if (level.collisions == null) return;
            var rows = level.collisions.GetLength(0);
            var cols = level.collisions.GetLength(1);
            render = new GenericRenderer(self, Draw);
            self.SpriteRenderer = render;
            // Keeps Update running while this sprite is off screen, since the hero can be anywhere
            // in the level.
            self.UpdateOffscreen = true;
            outOfBounds = new bool[rows, cols];
            GameInfo.OutOfBoundsEditor = this;
            try
            {
                var lzFile = level.fileName + ".oobx";
                var datFullPathLz = Path.Combine("Data", "Maps", lzFile);
                if (File.Exists(datFullPathLz))
                {
                    // The LZ4 pickle unwraps to the same bytes as the raw .oob file, one
                    // ReadBoolean byte per cell in row-major order, with rows outer and columns
                    // inner.
                    var bytes = File.ReadAllBytes(datFullPathLz);
                    var unpickled = K4os.Compression.LZ4.LZ4Pickler.Unpickle(bytes);
                    using (var ms = new MemoryStream(unpickled))
                    {
                        using (var reader = new BinaryReader(ms))
                        {
                            for (var y = 0; y < rows; ++y)
                            {
                                for (var x = 0; x < cols; ++x)
                                {
                                    outOfBounds[y, x] = reader.ReadBoolean();
                                }
                            }
                        }
                    }
                    // A successful compressed load skips the raw file entirely.
                    return;
                }
                var file = level.fileName + ".oob";
                var datFullPath = Path.Combine("Data", "Maps", file);

                // With neither file present the grid stays all false, so no cell of the level is
                // out of bounds.
                if (!File.Exists(datFullPath)) return;

                using (FileStream stream = File.OpenRead(datFullPath))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        for (var y = 0; y < rows; ++y)
                        {
                            for (var x = 0; x < cols; ++x)
                            {
                                outOfBounds[y, x] = reader.ReadBoolean();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GameInfo.AddLog("Failed to load OOB zone:" + level.fileName);
                GameInfo.AddLog(e.ToString());
                // A file shorter than rows × cols bytes, or any other read failure, ends here;
                // cells already read are wiped so a half-loaded grid cannot trigger a reload.
                Array.Clear(outOfBounds, 0, outOfBounds.Length);
            }
        }

        bool filling;
        Vector2 fillStart;
        Vector2 fillEnd;

        Vector2 dragStart;
        Vector2 origCamPos;
        bool dragging;

        bool loadedMap;
        bool fading;
        float fade;

        public bool editing;
        
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (level.collisions == null) return;

            // Hero centre in tile units; integer division truncates toward zero, so a centre a few
            // pixels left of or above the map still lands in column or row 0.
            var x = level.hero.collisionRect.Center.X / Tile.tileWidth;
            var y = level.hero.collisionRect.Center.Y / Tile.tileHeight;
            var fitsColumns = x >= 0 && y >= 0 && x < outOfBounds.GetLength(1);
            var fitsRows = y < outOfBounds.GetLength(0);
            var dead = false;
            if (fitsColumns && fitsRows)
            {
                dead = outOfBounds[y, x];
            }

            // fading latches: nothing here resets it, so once set the fade goes on even if the
            // hero leaves the cell.
            if (dead)
            {
                fading = true;
            }

            if (fading)
            {
                // Each update adds 0.05, so ScreenFade reaches 255 after about twenty updates; at
                // fade 0.5 it is 127, because the cast truncates 127.5.
                fade += 0.05f;
                level.MainGameFrame.BackBufferColor = Color.Black;
                level.MainGameFrame.ScreenFade =
                    (int)Utility.Clamp(255.0f * fade, 0, 255);

                // loadedMap makes the checkpoint load happen once, while fade keeps rising on
                // later updates; the current frame's transition-off time is zeroed first.
                if (fade >= 1 && !loadedMap)
                {
                    level.MainGameFrame.TransitionOffTime = new TimeSpan();
                    LoadingScreen.Load(
                        GameInfo.ScreenManager,
                        ReloadFromLastCheckpoint,
                        true
                    );
                    loadedMap = true;
                }
            }
        }

        /// <summary>
        /// Writes one cell only when it lies inside the grid and the level has no collision tile
        /// there. Clearing such a cell always writes, while setting one that is already marked does
        /// not. Returns true when the value was written, and false when it is out of range, blocked
        /// by a collision tile, already marked (for true) or when the lookup throws.
        /// </summary>
        private bool SetTileSafe(int gridx, int gridy, bool value)
        {
            if (gridx < 0) return false;
            if (gridy < 0) return false;
            if (gridx >= outOfBounds.GetLength(1)) return false;
            if (gridy >= outOfBounds.GetLength(0)) return false;

            try
            {
                if (level.collisions[gridy, gridx] == null && (!value || !outOfBounds[gridy, gridx]))
                {
                    outOfBounds[gridy, gridx] = value;
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
        {
            var show = GameInfo.ShowOutOfBoundsZones;
        }

        /// <summary>
        /// Callback handed to LoadingScreen.Load; it moves to the map recorded in
        /// GameInfo.LastCheckPointSave.
        /// </summary>
        void ReloadFromLastCheckpoint(object o, EventArgs e)
        {
           LevelCreator.MoveToMap(
                GameInfo.LastCheckPointSave
            );
        }
    }
}
