/*
 * Drives a cloud that hops between three positions set relative to the camera, carrying a rock
 * thrower on top. It wakes the first time the hero's rectangle lies fully inside the cloud's first
 * defined rectangle. If the hero then leaves, it drifts toward a point 300 px above the first
 * position instead. It pauses 60 frames at each stop, and that pause only counts down after the
 * rider has thrown. Every frame it pins the rider 40 px above itself and runs the rider's Update
 * through Tick. Moving lets the rider know when to pick up a rock.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using System;
using Owlboy.GameMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TorqueCloud : SpriteAnimator
    {
        /// <summary>
        /// Offsets added to the camera position to place the cloud.
        /// </summary>
        private readonly Point[] throwPoints;
        private int currentTarget;
        private int timer;
        private Point relativePos;
        private float ratio;
        private Sprite guardian;
        /// <summary>
        /// Stays true once set, so the cloud keeps updating after the hero leaves the zone.
        /// </summary>
        private bool activated;
        private readonly TorqueOnCloud torque;

        public TorqueCloud(Level level, TextureSprite self) : base(level, self)
        {
            // The thrower sprite, with its animator, must exist before the TorqueOnCloud
            // constructor runs, because that constructor looks the animator up.
            var spriteTorque = MakeTorque();
            torque = new TorqueOnCloud(level, spriteTorque) { ParentCloud = this };
            throwPoints = new[]
            {
                new Point(-140, -130),
                new Point(-240, -70),
                new Point(-170, 180),
            };
            // A value of -1 makes the first hop start from offset (0,0).
            currentTarget = -1;
            active = false;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            guardian = level.npcList["Guardian"];
        }

        /// <summary>
        /// True only mid-hop, while the pause timer is at zero; the thrower waits for this to be
        /// false before picking up a rock.
        /// </summary>
        public bool Moving => (timer == 0 && ratio < 1f && ratio != 0f);

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Contains requires the hero's whole rectangle to lie inside; a partial overlap counts
            // as outside.
            if (self.definedRectangles[0].Contains(level.hero.collisionRect))
            {
                active = true;
                activated = true;
            }
            else
            {
                active = false;
            }

            if (!active && !activated)
            {
                return;
            }
            SetRelativePosition();
            LockTorqueToCloud();
            UpdateTimer();

            // Since this entire animator is stopped when the player leaves the castle, we need to handle this externally
            torque.Tick();
        }

        private void UpdateTimer()
        {
            // The pause holds while the rider still holds its rock.
            if (timer > 0 && torque.Thrown)
            {
                timer--;
            }
        }
        /// <summary>
        /// Tweens from the current point a to the next point b with ease-out sine, adding 0.02 to
        /// ratio each frame, so one hop takes about 50 frames. For example, from currentTarget -1
        /// it goes from (0,0) to (-140,-130). When ratio reaches 1, it resets, starts a 60-frame
        /// pause and advances the target, with the index limited by ExceedsTo to 0..2.
        /// </summary>
        private void SetRelativePosition()
        {
            Point a = new Point(0, 0);
            if (currentTarget >= 0)
            {
                a = throwPoints[currentTarget];
            }
            int newTarget = currentTarget + 1;
            newTarget = newTarget.ExceedsTo(0, throwPoints.Length - 1);
            Point b = throwPoints[newTarget];
            if (!active)
            {
                b = new Point(throwPoints[0].X, throwPoints[0].Y - 300);
            }
            if (timer == 0)
            {
                if (ratio < 1f)
                {
                    ratio += 0.02f;
                    relativePos = Tween.ByFunction(a, b, ratio, Tween.EaseOutSine);
                }
                else
                {
                    ratio = 0f;
                    timer = 60;
                    currentTarget = newTarget;
                }
            }
            var cam = level.cam;
            // Runs every frame, pause included, so the cloud keeps its place on screen as the
            // camera moves.
            self.SetPosition(cam.x.Floor() + relativePos.X, cam.y.Floor() + relativePos.Y);
        }

        private void LockTorqueToCloud()
        {
            torque.self.X = self.X;
            torque.self.Y = self.Y - 40;
            torque.self.zOrder = self.zOrder + 1;
        }

        /// <summary>
        /// Builds the thrower sprite with camera-aware gravity, thrower animations and a unique id,
        /// and registers it as an enemy and in the sprite layer.
        /// </summary>
        private TextureSprite MakeTorque()
        {
            var torqueSprite = new TextureSprite(_spriteHandler, "thrower", 100, 70);
            torqueSprite.SpriteRenderer.loadTexture();
            torqueSprite.spriteID = self.spriteID + GameInfo.UniqueSpriteId;

            var gravityTorque = MovementCreator.CreateGravityMovement(level.sprites, torqueSprite, level.collisions, level.obstacleList);
            gravityTorque.ActiveOffScreen = false;
            gravityTorque.ShadowRender = level.shadowRender;
            torqueSprite.AddAnimator(gravityTorque);
            var animTorque = AnimationCreator.CreateThrowerAnims(level, torqueSprite, false);
            torqueSprite.AddAnimator(animTorque);
            level.AddToEnemyList(torqueSprite);
            level.spriteLayer.AddSprite(torqueSprite);
            return torqueSprite;
        }
    }
}
