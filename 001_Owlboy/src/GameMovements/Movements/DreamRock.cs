/*
 * Makes a dream rock break off after a countdown. By default the countdown starts when the rock
 * first comes into view, with 60 to 120 frames to wait; with the "true" argument it waits for
 * BreakOff instead. At zero it spins, drifts, bursts grey pixels and plays one of three sounds.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class DreamRock : SpriteAnimator
    {
        private bool started;
        private bool activateManually;
        private int timer;

        public DreamRock(Level level, TextureSprite self) : base(level, self)
        {
            timer = 60;
            self.setOriginMiddle();
        }

        public DreamRock(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            timer = 60;
            self.setOriginMiddle();
            // A first argument of "true" turns off starting on sight, so only BreakOff can start
            // the countdown.
            if (args.Length >= 1)
            {
                if (args[0] == "true")
                    activateManually = true;
            }
        }

        /// <summary>
        /// Starts the 60-frame countdown, with no random extra.
        /// </summary>
        public void BreakOff()
        {
            started = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;
            // Adds a random extra of up to 60 frames, so nearby rocks do not all break at once.
            if (!activateManually && self.IsInsideView(level) && !started)
            {
                started = true;
                timer += Utility.Randomize(60);
            }

            // The timer keeps decreasing past zero, so this break-off runs only once.
            if (timer == 0)
            {
                // Rotation direction is picked with even odds.
                var rand = Utility.Randomize(1);
                var rotateSpeed = 0.2f;
                if (rand > 0.5f)
                    rotateSpeed = -0.2f;
                self.AddAnimator(new RotatorMovement(level.sprites, rotateSpeed) { Accel = 0.0002f });
                self.AddAnimator(new ParticleMovement(level, self)
                {
                    vspeed = 0.5f,
                    gravity = -0.01f,
                    hspeed = 0.5f,
                    frictionX = 0.02f,
                    frictionY = 0f
                });
                var colorList = new List<Color>();
                colorList.Add(new Color(200, 200, 200));
                level.effects.CreatePixelZoomoutEffect(self.X, self.CenterY, 10, Utility.Randomize(Geometry.Rad(360)), 360, 0, colorList, 2, 3, 0.02f);

                AudioManager.PlayRandomSound("DreamRockBreakOff", 0, Utility.Randomize(0.5f), "dreamRock1", "dreamRock2", "dreamRock3");
            }

            // Counts down only after the rock has started, either on sight or through BreakOff.
            if (started)
                timer--;
        }
    }
}
