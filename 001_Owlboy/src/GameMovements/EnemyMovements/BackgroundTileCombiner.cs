/*
 * Takes a set of named backdrop tiles out of the level's sprite layers and gathers them into one
 * group. It hides each tile in its layer and returns them as parallel Tiles and Textures arrays,
 * together with an Origin. Each tile is found through level.storedBackdrops, keyed by layer name,
 * a hyphen, then backdrop name. Both constructors store the level and the backdrop names before
 * calling GetBackdropTiles, because that method reads those fields. Sorting puts the tiles back in
 * draw order: by layer index, then by position in the layer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BackgroundTileCombiner : ITileCombiner
    {
        /// <summary>
        /// Backdrop names as passed to the constructor. The arrays built from them come out in
        /// sorted order, not in this order.
        /// </summary>
        private readonly string[] backdrops;
        private readonly Level level;
        /// <summary>
        /// Pairs a tile with its layer and its position in that layer so sorting restores the draw order
        /// regardless of the order the backdrop names were passed in.
        /// </summary>
        protected struct TileData : IComparable<TileData>
        {
            private readonly int layer;
            private readonly int index;
            public BackdropTile tile;
            public Texture2D texture;

            /// <summary>
            /// Uses layer 0 for every entry, so tiles from a single layer are compared by their
            /// index alone.
            /// </summary>
            public TileData(int index, BackdropTile tile, Texture2D texture)
                : this(0, index, tile, texture)
            {
            }
            public TileData(int layer, int index, BackdropTile tile, Texture2D texture)
            {
                this.layer = layer;
                this.index = index;
                this.tile = tile;
                this.texture = texture;
            }
            /// <summary>
            /// Orders by layer first and falls back to index only on a tie. For example, (layer 1,
            /// index 5) sorts before (layer 2, index 0), and (layer 1, index 3) sorts before (layer
            /// 1, index 5).
            /// </summary>
            public int CompareTo(TileData other)
            {
                int byLayer = layer.CompareTo(other.layer);
                return byLayer != 0 ? byLayer : index.CompareTo(other.index);
            }
        }
        /// <summary>
        /// Single-layer form: every backdrop name is looked up in the layer called layerName.
        /// </summary>
        public BackgroundTileCombiner(Level level, Vector2 origin, string layerName, params string[] backdrops)
        {
            this.level = level;
            this.backdrops = backdrops;
            Origin = origin;
            GetBackdropTiles(layerName, out BackdropTile[] tiles, out Texture2D[] textures);
            Textures = textures;
            Tiles = tiles;
        }
        /// <summary>
        /// Multi-layer form: layerNames[i] names the layer for backdrops[i], so layerNames needs at
        /// least as many entries as backdrops.
        /// </summary>
        public BackgroundTileCombiner(Level level, Vector2 origin, string[] layerNames, params string[] backdrops)
        {
            this.level = level;
            this.backdrops = backdrops;
            Origin = origin;
            GetBackdropTiles(layerNames, out BackdropTile[] tiles, out Texture2D[] textures);
            Textures = textures;
            Tiles = tiles;
        }

        public Vector2 Origin { get; protected set; }
        public Texture2D[] Textures { get; protected set; }
        public BackdropTile[] Tiles { get; protected set; }

        /// <summary>
        /// Looks up each backdrop in its own layer, hides it, records its layer and index, then
        /// sorts and unpacks into the two output arrays. Both arrays are sized to the number of
        /// backdrop names.
        /// </summary>
        protected void GetBackdropTiles(string[] layerNames, out BackdropTile[] tiles, out Texture2D[] textures)
        {
            tiles = new BackdropTile[backdrops.Length];
            textures = new Texture2D[backdrops.Length];
            List<TileData> indexedTiles = new List<TileData>();
            for (int i = 0; i < backdrops.Length; i++)
            {
                string backdropName = backdrops[i];
                string layerName = layerNames[i];
                string backdropKey = layerName + "-" + backdropName;
                int layerIndex = level.sprites.GetLayerIndex(layerName);
                SpriteList layer = level.sprites.GetLayer(layerIndex);
                int index = level.storedBackdrops[backdropKey];
                BackdropTile tile = layer.tiles[index];
                Texture2D texture = tile.texture;
                // Writes through the layer's array element, so the tile is hidden in the level
                // itself.
                layer.tiles[index].visible = false;
                indexedTiles.Add(new TileData(layerIndex, index, tile, texture));
            }
            // Sorts before unpacking; because each tile and its texture travel in the same
            // TileData, Tiles[i] and Textures[i] stay paired.
            indexedTiles.Sort();
            for (int i = 0; i < indexedTiles.Count; i++)
            {
                tiles[i] = indexedTiles[i].tile;
                textures[i] = indexedTiles[i].texture;
            }
        }

        protected void GetBackdropTiles(string layerName, out BackdropTile[] tiles, out Texture2D[] textures)
        {
            tiles = new BackdropTile[backdrops.Length];
            textures = new Texture2D[backdrops.Length];
            List<TileData> indexedTiles = new List<TileData>();
            // Every backdrop shares one layer here, so the layer index and list are looked up
            // once, outside the loop.
            int layerIndex = level.sprites.GetLayerIndex(layerName);
            SpriteList layer = level.sprites.GetLayer(layerIndex);
            foreach (string backdropName in backdrops)
            {
                string backdropKey = layerName + "-" + backdropName;
                int index = level.storedBackdrops[backdropKey];
                BackdropTile tile = layer.tiles[index];
                Texture2D texture = tile.texture;
                layer.tiles[index].visible = false;
                indexedTiles.Add(new TileData(index, tile, texture));
            }
            indexedTiles.Sort();
            for (int i = 0; i < indexedTiles.Count; i++)
            {
                tiles[i] = indexedTiles[i].tile;
                textures[i] = indexedTiles[i].texture;
            }
        }
    }
}
