/*
 * Moves a burning piece of debris that carries its own light. The debris falls under a push set by
 * its mass, drifts right with wind and a sine sway, spins at a random rate, and destroys itself
 * once it passes the camera's right or bottom edge. The constructor seeds the position, sway
 * phase, spin and mass, and attaches a light that is also registered with the level's darkness
 * control.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class BurningDebris : SpriteAnimator
    {
        private const float Wind = 0.5f;

        private float sinStep;

        private Vector2 velocity;

        /// <summary>
        /// Sub-pixel position. The sprite only gets whole-pixel coordinates from it, so drift of
        /// less than one pixel per tick still adds up.
        /// </summary>
        private Vector2 pos;

        private RotatorMovement rotate;

        private float mass;

        public BurningDebris(Level level, TextureSprite self) : base(level, self)
        {
            this.pos = self.Pos;
            this.velocity = Geometry.ToVector(3f + Utility.Randomize(2f), Utility.Randomize (MathHelper.TwoPi));
            this.sinStep = Utility.Randomize(MathHelper.TwoPi);
            DarknessControlMovement darknessControl = level.darknessControl;
            TextureSprite texture = new TextureSprite(base._spriteHandler, "spr_light_circle", 256, 256);
            texture.LoadTexture();
            texture.setOriginMiddle();
            DestructibleLight destructibleLight = new DestructibleLight(level, texture, darknessControl);
            destructibleLight.AddRadius(30f);
            darknessControl.AddLightSource(destructibleLight);
            self.AddAnimator(destructibleLight);
            self.setOriginMiddle();
            int rotateConst = Utility.Randomize(20);
            // Caps the random spin value at 13, so every roll above 13 gives the same rotation
            // rate.
            rotateConst = Math.Min(rotateConst, 13);
            this.rotate = new RotatorMovement(level, self, new Deg(rotateConst));
            this.mass = 1f + Utility.Randomize(4f);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            CameraMovement camera = this.level.cam;
            int rightBorder = camera.Right();
            int bottomBorder = camera.Bottom();
            // The sprite must be more than 50 pixels past the camera's right or bottom edge before
            // it is destroyed; leaving by the left or top never removes it.
            bool shouldBeDestroyedX = this.self.X - 50 > rightBorder;
            bool shouldBeDestroyedY = this.self.Y - 50 > bottomBorder;
            if (shouldBeDestroyedX || shouldBeDestroyedY)
            {
                this.self.destroy();
                return;
            }
            this.rotate.Tick();
            float massForce = 0.300f * this.mass;
            Vector2 massVector = Geometry.ToVector(massForce, new Deg(90f).Rad);
            float currentVelocity = this.velocity.Length();
            // The reversed vector has the same length as velocity, so adding it cancels the old
            // velocity and leaves the new velocity equal to the mass push plus the wind push.
            Vector2 directionVector = Geometry.ToVector(currentVelocity, Geometry.GetRad(this.velocity) + new Deg(180f).Rad);
            Vector2 windVector = Geometry.ToVector(0.5f, 0f);
            Vector2 pushVector = massVector + windVector + directionVector;
            this.velocity += pushVector;
            this.pos += this.velocity;
            this.pos.X += 0.5f;
            // The sine term sways the drawn X by up to 20 pixels either side of pos.X without
            // changing pos itself.
            this.self.X = (int)(this.pos.X + Math.Sin(this.sinStep) * 20d);
            this.self.Y = (int)this.pos.Y;
            this.sinStep += 0.02f + Utility.Randomize(0.01f);
        }
    }

}
