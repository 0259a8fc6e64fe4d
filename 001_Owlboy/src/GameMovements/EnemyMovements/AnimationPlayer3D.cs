/*
 * Plays an Animation3D on a list of parts, tweening each part's pos3D from the previous frame's
 * position to the current frame's. A ratio accumulates the current frame's Speed and moves on to
 * the next frame at 1.
 */
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AnimationPlayer3D : SpriteAnimator
    {
        private readonly List<Owlboy3DPart> parts;
        private readonly Animation3D anim;
        private int currentFrame;
        private float ratio;

        public AnimationPlayer3D(Level level, List<Owlboy3DPart> parts, Animation3D anim)
            : base(level)
        {
            this.parts = parts;
            this.anim = anim;
        }

        public bool Destroy { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (currentFrame >= anim.Count)
                currentFrame = 0;

            // Without looping, frame 0 has no frame before it to tween from, so it serves only as
            // the start pose and play moves to frame 1. A one-frame animation instead sets Destroy
            // and stops.
            if (currentFrame == 0 && !anim.Looping)
            {
                if (anim.Count > 1)
                    currentFrame = 1;
                else
                {
                    Destroy = true;
                    return;
                }
            }

            var currentNode = anim[currentFrame];
            ratio = (ratio + currentNode.Speed);
            int previousNodeIndex = currentFrame - 1;
            // When looping, frame 0 tweens from the last frame; with 4 frames, index -1 becomes 3.
            if (anim.Looping && previousNodeIndex < 0)
                previousNodeIndex = previousNodeIndex + anim.Count;
            var previousNode = anim.GetMaybe(previousNodeIndex);
            var tween = currentNode.TweenFunction;

            for (var i = 0; i < parts.Count; i++)
            {
                var part = parts[i];

                var currentPart = currentNode[i];
                var lastPart = previousNode.Value[i];
                part.pos3D = Tween.ByFunction(lastPart, currentPart, ratio, tween);
            }

            // Resets to 0 rather than carrying the overshoot, so a ratio of 1.01 still starts the
            // next frame at 0.
            if (ratio >= 1)
            {
                currentFrame++;
                ratio = 0;
            }
        }
    }
}
