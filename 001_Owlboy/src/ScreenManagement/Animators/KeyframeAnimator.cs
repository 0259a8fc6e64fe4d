using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;

namespace Owlboy.ScreenManagement.Animators
{
    /// <summary>
    /// Where one part stands in a keyframe: position and angle (radians).
    /// </summary>
    public class KeyframePart
    {
        public float X;
        public float Y;
        public float angle;
    }

    /// <summary>
    /// One pose: a KeyframePart for each part, in the order of the animator's parts.
    /// </summary>
    public class Keyframe
    {
        private readonly KeyframePart[] parts;

        public Keyframe(int partCount)
        {
            parts = new KeyframePart[partCount];
            for (int i = 0; i < partCount; i++) parts[i] = new KeyframePart();
        }

        public int Count => parts.Length;

        public KeyframePart this[int part] => parts[part];
    }

    /// <summary>
    /// The poses of one clip; frame n of the clip shows keyframe n.
    /// </summary>
    public class KeyframeAnimation
    {
        public readonly List<Keyframe> Keyframes = new List<Keyframe>();

        /// <summary>
        /// Appends a pose; keyframes play in the order they are added.
        /// </summary>
        public Keyframe AddKeyframe(int partCount)
        {
            var keyframe = new Keyframe(partCount);
            Keyframes.Add(keyframe);
            return keyframe;
        }
    }

    /// <summary>
    /// Moves a set of part sprites through keyframed poses, with the clip timing of
    /// TextureSpriteAnimator (details, loops, speeds, names). Instead of changing a sprite's
    /// source rectangle, each shown frame places the parts at that frame's keyframe; with
    /// TweeningEnabled they glide toward the next keyframe meanwhile. Positions are level
    /// coordinates, or offsets from the parent given to UpdateRelativeToParent. Flipped mirrors the
    /// pose around its last part, which is the anchor.
    /// </summary>
    public class KeyframeAnimator : TextureSpriteAnimator
    {
        public readonly KeyframeAnimation[] Animations;

        public bool TweeningEnabled;

        public bool Flipped;

        protected TextureSprite[] parts = new TextureSprite[0];

        protected Vector2 origin;

        public KeyframeAnimator(SpriteHandler spriteHandler, int animationCount, TextureSprite[] parts)
            : base(spriteHandler, animationCount)
        {
            Animations = new KeyframeAnimation[animationCount];
            for (int i = 0; i < animationCount; i++) Animations[i] = new KeyframeAnimation();
            if (parts != null) SetParts(parts);
        }

        /// <summary>
        /// Uses the sprites of the level being played.
        /// </summary>
        public KeyframeAnimator(int animationCount, TextureSprite[] parts)
            : this(Input.ActiveLevel.sprites, animationCount, parts)
        {
        }

        /// <summary>
        /// Reads one clip per name from Data/Keyframes/&lt;directory&gt;&lt;name&gt;.txt and names
        /// the clip after it. Each line of a file is a keyframe: for every part "X Y angle",
        /// parts separated by ';'.
        /// </summary>
        public static KeyframeAnimator CreateFromFiles(int partCount, string directory, string[] names)
        {
            var animator = new KeyframeAnimator(names.Length, null);
            for (int i = 0; i < names.Length; i++)
            {
                animator.setAnimationDetails(i, 1, 0, 0, 0.1f, names[i]);
                string path = Path.Combine("Data", "Keyframes",
                    directory.Replace('\\', Path.DirectorySeparatorChar), names[i] + ".txt");
                if (!File.Exists(path)) continue;

                foreach (string line in File.ReadAllLines(path))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    Keyframe keyframe = animator.Animations[i].AddKeyframe(partCount);
                    string[] poses = line.Split(';');
                    for (int p = 0; p < partCount && p < poses.Length; p++)
                    {
                        string[] values = poses[p].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        keyframe[p].X = float.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture);
                        keyframe[p].Y = float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);
                        keyframe[p].angle = float.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            return animator;
        }

        public void SetParts(TextureSprite[] parts)
        {
            this.parts = parts;
        }

        public KeyframeAnimation GetAnimation(int animation)
        {
            return Animations[animation];
        }

        public void setAnimationDetails(string animName, int maxFrames, int numLoops, int repeatFrame, float frameDelay)
        {
            setAnimationDetails(GetAnimNum(animName), maxFrames, numLoops, repeatFrame, frameDelay, animName);
        }

        /// <summary>
        /// loop, when given, makes the clip loop forever (true) or play once (false).
        /// </summary>
        public void setAnimation(int animNum, bool force = false, int frame = 0, bool? loop = null)
        {
            if (loop.HasValue) setAnimLoops(animNum, loop.Value ? -1 : 0);
            base.setAnimation(animNum, force, frame);
        }

        /// <summary>
        /// True on the step the clip reaches the given frame.
        /// </summary>
        public bool CheckFrame(int frame)
        {
            return ChangedFrameTo(frame);
        }

        public void SetPartsAlpha(float alpha)
        {
            foreach (var part in parts) part.Alpha = alpha;
        }

        public void ShowAndPlayAnimation(int animation, bool force)
        {
            SetPartsAlpha(1f);
            active = true;
            setAnimation(animation, force);
        }

        /// <summary>
        /// Steps the clip and places the parts as offsets from the parent's position.
        /// </summary>
        public void UpdateRelativeToParent(Sprite parent)
        {
            origin = parent.Pos;
            Update(parent);
        }

        protected override void UpdateSourceRect(TextureSprite parent)
        {
            PoseParts();
        }

        /// <summary>
        /// Places every part at the current keyframe, part way to the next one when tweening.
        /// </summary>
        protected void PoseParts()
        {
            var keyframes = Animations[CurrentAnimation].Keyframes;
            if (keyframes.Count == 0 || parts.Length == 0) return;

            int frame = Math.Max(0, Math.Min(CurrentFrame, keyframes.Count - 1));
            Keyframe from = keyframes[frame];
            Keyframe to = from;
            float ratio = 0;
            if (TweeningEnabled && frame + 1 < keyframes.Count && frame + 1 < CurrentMaxFrame && DelaySeconds > 0)
            {
                to = keyframes[frame + 1];
                float frameScale = GameInfo.FPS.Milliseconds / 16.666666f;
                double elapsed = (_spriteHandler.CurrentElapsedTime - StartSeconds) / frameScale;
                ratio = MathHelper.Clamp((float)(elapsed / DelaySeconds), 0, 1);
            }

            int count = Math.Min(parts.Length, from.Count);
            float anchorX = from[from.Count - 1].X;
            for (int i = 0; i < count; i++)
            {
                float x = Geometry.Lerp(from[i].X, to[i].X, ratio);
                float y = Geometry.Lerp(from[i].Y, to[i].Y, ratio);
                float angle = from[i].angle + Geometry.TurnDistance(from[i].angle, to[i].angle) * ratio;
                if (Flipped)
                {
                    x = 2 * anchorX - x;
                    angle = MathHelper.Pi - angle;
                }
                PlacePart(parts[i], new Vector2(x, y), angle);
            }
        }

        protected virtual void PlacePart(TextureSprite part, Vector2 offset, float angle)
        {
            part.SetPosition(origin + offset);
            part.angle = angle;
        }
    }

    /// <summary>
    /// A KeyframeAnimator whose keyframes are offsets from the sprite it animates, turned by Angle
    /// around that anchor.
    /// </summary>
    public class RotatableKeyframeAnimator : KeyframeAnimator
    {
        public float Angle;

        /// <summary>
        /// The partCount parts are handed over later with SetParts.
        /// </summary>
        public RotatableKeyframeAnimator(int animationCount, int partCount)
            : base(animationCount, null)
        {
        }

        public Vector2 RotateOffsetAroundAnchor(Vector2 offset, float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return new Vector2(offset.X * cos - offset.Y * sin, offset.X * sin + offset.Y * cos);
        }

        public override void Update(Sprite parent)
        {
            origin = parent.Pos;
            base.Update(parent);
        }

        protected override void PlacePart(TextureSprite part, Vector2 offset, float angle)
        {
            part.SetPosition(origin + RotateOffsetAroundAnchor(offset, Angle));
            part.angle = angle + Angle;
        }
    }
}
