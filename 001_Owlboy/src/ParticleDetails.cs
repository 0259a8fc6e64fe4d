/*
 * Plain value type holding a particle's animation settings, texture name, rectangles and progress
 * counters.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Owlboy
{
    public struct ParticleDetails
    {
        public int loops;
        public int frames;
        public int repeatframe;
        public float speed;
        public String texture;
        public Rectangle destRect;
        public Rectangle sourceRect;
        /// <summary>
        /// Because this is a struct, assigning it copies every field, so advancing currentFrame on
        /// a copy leaves the original unchanged.
        /// </summary>
        public int currentFrame;
        public int currentLoop;
    }
}
