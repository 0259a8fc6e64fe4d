/*
 * Animates a pulsing circular light area for a torch sprite while it is active. Each Update places
 * the centre 50 pixels below the sprite's collision centre unless this is a gnome torch. It then
 * grows and shrinks the radius on a sine wave and stores the square that bounds the circle in
 * Overlap. fadeIn counts down while the torch is active and snaps back to 1 when it is not.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Pulsing light area around a lit torch.
    /// </summary>
    public class LitTorchMovement : SpriteAnimator
    {
        public Point Center;
        public int Radius, startRadius;
        public Rectangle Overlap;
        public float timer;
        public bool isGnomeTorch;

        public Rectangle top, bottom, right, left;


        /// <summary>
        /// Initializes a new instance of the <see cref="LitTorchMovement" /> class.
        /// </summary>
        /// <param name="sprites">The sprites.</param>
        public LitTorchMovement(SpriteHandler sprites) : base(sprites)
        {
            active = false;
            Radius = 100;
            startRadius = 100;
            // A random starting phase between 0 and 2π, so separate torches pulse out of step.
            timer = (float)sprites.RandomGenerator.NextDouble() * 2 * (float)Math.PI;
            movementType = "LitTorch";
        }

        public float fadeIn = 1;

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if(fadeIn > 0)
                    fadeIn -= 0.01f;
                if (!isGnomeTorch)
                {
                    Center = new Point(parent.collisionRect.Center.X, parent.collisionRect.Center.Y + 50);
                }
                // The radius swings between startRadius minus 10 and startRadius. With 100 it runs
                // from 90 to 100.
                Radius = (int)(startRadius - (Math.Sin(timer) + 1) * 5);
                // Advancing 0.05 per update gives one full pulse about every 126 updates.
                timer = (timer + 0.05f) % (2 * (float)Math.PI);
                Overlap = new Rectangle(Center.X-Radius, Center.Y-Radius, Radius*2, Radius*2);
                
            }
            else
                fadeIn = 1;
               
        }
    }
}
