/*
 * Turns a placed sprite into a steady backdrop light. The radius comes from the "radius" argument
 * or half the texture width and starts at full size. The sprite itself is hidden, so only the
 * light shows.
 */
using Microsoft.Xna.Framework;

using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightSystem;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.LightMovements {
	public class BackdropLight : PulseLight
    {
        public BackdropLight(Level level, TextureSprite self, Arguments args)
            : base(level, self, false, 0)
        {
            targetRadius = args.GetMaybe<int>("radius").OrElse(self.TexRenderer.Width / 2);
            currentRadius = targetRadius;

            self.Visible = false;
        }
    }
}
