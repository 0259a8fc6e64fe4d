/*
 * Holds a keyframed animation for a set of 3D parts as an ordered list of frames. Each frame
 * stores one Vector3 per part, plus the tween function and speed used to reach it. Frames address
 * parts by index, so position i of a frame belongs to the part at index i of the list being
 * animated. AnimationIO saves and loads these frames. AnimationPlayer3D steps through them,
 * tweening each part from the previous frame to the current one.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Animation3D
    {
        private readonly List<AnimFrame> frames;

        public Animation3D()
        {
            frames = new List<AnimFrame>();
        }

        /// <summary>
        /// Starts with one frame captured from the parts' current pos3D values, so the animation
        /// begins at their present pose.
        /// </summary>
        public Animation3D(IEnumerable<Owlboy3DPart> positions)
        {
            frames = new List<AnimFrame>();
            frames.Add(new AnimFrame(positions));
        }

        public AnimFrame this[int index]
        {
            get { return frames[index]; }
            set { frames[index] = value; }
        }

        public int Count
        {
            get { return frames.Count; }
        }

        /// <summary>
        /// Reads frame 0, so the animation must have at least one frame before this is used.
        /// </summary>
        public int NumParts { get { return frames[0].Count; } }

        public bool Looping { get; set; }

        /// <summary>
        /// Checks bounds first: a valid index yields the frame, and any other index yields the
        /// Option built from a null frame instead of throwing.
        /// </summary>
        public Option<AnimFrame> GetMaybe(int index)
        {
            if (index >= 0 && index < frames.Count)
                return frames[index];
            return (AnimFrame)null;
        }

        public void AddFrame(AnimFrame frame)
        {
            frames.Add(frame);
        }

        public void AddFrame(IList<Owlboy3DPart> parts)
        {
            frames.Add(new AnimFrame(parts));
        }

        public void InsertFrame(int index, IList<Owlboy3DPart> parts)
        {
            frames.Insert(index, new AnimFrame(parts));
        }

        public void RemoveFrame(int index)
        {
            frames.RemoveAt(index);
        }

        public class AnimFrame
        {
            public const float DefaultTweenSpeed = 0.02f;
            private readonly List<Vector3> positions;
            private TweenFunction tween = Tween.LinearTween;
            /// <summary>
            /// Speed is the tween progress added per update. At the default 0.02, a frame takes 50
            /// updates to reach a ratio of 1.
            /// </summary>
            private float speed = DefaultTweenSpeed;

            public AnimFrame()
            {
                positions = new List<Vector3>();
            }

            public AnimFrame(IEnumerable<Vector3> positions)
            {
                this.positions = new List<Vector3>(positions);
            }

            public AnimFrame(IEnumerable<Owlboy3DPart> positions)
            {
                this.positions = new List<Vector3>();

                foreach (Owlboy3DPart p in positions)
                    this.positions.Add(p.pos3D);
            }

            public float Speed
            {
                get { return speed; }
                set { speed = value; }
            }

            public TweenFunction TweenFunction
            {
                get { return tween; }
                set { tween = value; }
            }

            public Vector3 this[int index]
            {
                get { return positions[index]; }
                set { positions[index] = value; }
            }

            public int Count
            {
                get { return positions.Count; }
            }

            /// <summary>
            /// Copies positions into parts by matching index. The parts must not outnumber the
            /// stored positions; any extra positions are ignored.
            /// </summary>
            public void Apply(IList<Owlboy3DPart> parts)
            {
                for (int i = 0; i < parts.Count; i++)
                    parts[i].pos3D = positions[i];
            }
        }
    }
}
