/*
 * Groups mist sprites with the horizontal speed, fractional carry and scroll coefficient needed to
 * move them as one band, and lets the group be enumerated directly as its sprites.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using System.Collections;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class MistList : IEnumerable<TextureSprite>
    {
        public List<TextureSprite> mists;
        /// <summary>
        /// Fractional horizontal movement carried between updates.
        /// </summary>
        public float cumulativeX;
        public float moveSpeed;
        public Vector2 scroll;

        public MistList(float moveSpeed, Vector2 scroll)
        {
            mists = new List<TextureSprite>();
            this.moveSpeed = moveSpeed;
            this.scroll = scroll;
        }

        public IEnumerator<TextureSprite> GetEnumerator()
        {
            return mists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mists.GetEnumerator();
        }
        /// <summary>
        /// Applies one tint to every sprite in the group.
        /// </summary>
        public void SetTint(Color tint)
        {
            foreach (TextureSprite sprite in mists)
            {
                sprite.Tint = tint;
            }
        }
    }
}
