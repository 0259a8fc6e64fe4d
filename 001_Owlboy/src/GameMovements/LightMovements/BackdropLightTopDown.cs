/*
 * Makes a hidden sprite into a top-down backdrop light whose radius is half its drawn width.
 * Pulsing is disabled, and the tint eases from dim to full brightness as UpdateDestRect is called.
 */
using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightSystem;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.LightMovements {
	public class BackdropLightTopDown : PulseLight
    {
        
        public BackdropLightTopDown(Level level, TextureSprite self)
            : base(level, self, false, 0)
        {
            self.Visible = false;

            // Centring the origin horizontally and moving X by the same radius keeps the sprite's
            // left edge where it was placed.
            int radius = self.DestinationRect.Width / 2;
            self.SetOriginX(radius);
            self.X += radius;

            targetRadius = radius;
            this.radius = targetRadius;

            // The light is added to the NPC list only when it has a sprite ID.
            if (Utility.IsNotNull(self.spriteID))
            {
                level.AddToNpcList(self);
            }
         }

        public void SetWidth(int width)
        {
            self.SetDestinationRectWidth(width);
        }

        float brightnessFactor = 0;

        protected override void UpdatePulse()
        {

        }

        public override void UpdateDestRect()
        {
            // Each call adds 0.01, so the grey tint eases from 160 to 255 over 100 calls along a
            // sine in-out curve.
            this.brightnessFactor += 0.01f;

            int bright = (int)Tween.ByFunction(160, 255, this.brightnessFactor, Tween.EaseInOutSine);
            this.self.Tint = new Color(bright, bright, bright);
        }
    }
}
