/*
 * Emits short-lived speed lines on the "lightLayer" layer, running against the velocity of
 * MovingObject and drawn from a pool of 40. The manager starts inactive and registers itself as an
 * interactor. Once it is activated MovingObject must be set, since Update reads its Velocity. Each
 * Speedline fades in, fades out and destroys itself, and DestroyLines clears every active one at
 * once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseSpeedlineManager : SpriteAnimator
    {
        readonly Pool<ReuseSprite> speedlines;
        readonly SpriteList aboveLayer;

        int delay;

        public IVelocity MovingObject;

        public ChaseSpeedlineManager(Level level, TextureSprite self) : base(level, self)
        {
            speedlines = Pool.Populate<Speedline>(level, 40, Sprites.Speedlines);
            aboveLayer = level.layerDictionary["lightLayer"];

            active = false;

            level.AddToInteractors(this);
        }

        public void DestroyLines()
        {
            // The active lines are copied before any is destroyed, so the loop runs over a fixed
            // list whatever destroy does to ActiveParticles.
            int count = speedlines.ActiveParticles.Count;
            var toDestroy = new List<ReuseSprite>(count);

            foreach (ReuseSprite line in speedlines.ActiveParticles)
            {
                toDestroy.Add(line);
            }

            for (int i = 0; i < count; i++)
            {
                var line = toDestroy[i];
                line.destroy();
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            delay -= 1;
            if (delay <= 0)
            {
                delay = 2;

                // lr picks which way the offset points from the camera centre: toward the
                // right-top corner, or its mirror.
                bool lr = Utility.Randomize(1f) < 0.5f;
                Vector2 oppositeVel = MovingObject.Velocity;
                float angleAlong = Geometry.GetAngle(oppositeVel);

                var camPos = new Vector2(level.cam.x, level.cam.y);

                Vector2 offsetToMove = new Vector2(level.cam.Right(), level.cam.Top());

                offsetToMove = (lr ? offsetToMove - camPos : camPos - offsetToMove);
                // The spawn is offsetToMove minus up to Randomize(0.5) of itself from the camera
                // centre. With a random term of 0.2 it lands 80% of the way out.
                Vector2 baseOffsetSpawn = 
                    camPos + 
                    offsetToMove 
                    - offsetToMove * Utility.Randomize(0.5f);

                // Moves the spawn along the velocity by Randomize(60) times its value.
                Vector2 offset = oppositeVel * Utility.Randomize(60);

                Vector2 newOffset = baseOffsetSpawn + offset;

                Option<ReuseSprite> option = speedlines.PlaceParticle(newOffset, aboveLayer);
                if (option.HasValue)
                {
                    var psp = option.Value;
                    var speedline = psp.MustGetAnimator<Speedline>();
                    psp.angle = angleAlong;
                    // Lines move opposite to MovingObject at 0.5 plus Randomize(0.5) of its speed.
                    speedline.SetVelocity(-oppositeVel * (0.5f + Utility.Randomize(0.5f)));
                }
            }
        }

        class Speedline : BaseParticle
        {
            float maxAlpha;
            float ratio;
            bool fadeIn;

            public Speedline(Level level, TextureSprite self) : base(level, self)
            {
                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // ratio gains 0.04 a frame. That gives 25 frames of ease-out fade in to maxAlpha
                // and 25 of ease-in fade out, after which the line is destroyed.
                ratio += 0.04f;

                if (ratio <= 1)
                {
                    self.Alpha = Tween.ByFunction(0, maxAlpha, ratio, Tween.EaseOutSine);
                }
                else if (ratio <= 2)
                {
                    self.Alpha = Tween.ByFunction(maxAlpha, 0, ratio % 1, Tween.EaseInSine);
                }
                else
                {
                    self.destroy();
                }

                UpdatePos();
            }

            public override void Reset()
            {
                base.Reset();

                // Lines under 20 pixels tall peak fully opaque; taller ones peak at 0.8.
                if (self.Height < 20)
                {
                    maxAlpha = 1f;
                }
                else
                {
                    maxAlpha = 0.8f;
                }

                ratio = 0;
                self.Alpha = 0;
                fadeIn = true;
            }
        }
    }
}
