/*
 * A CityDefender with the same behavior, drawn light gray at 0.9 scale after the base setup.
 */
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class CityDefenderBack : CityDefender
    {
        public CityDefenderBack(Level level, TextureSprite self) : base(level, self)
        {
            self.Tint = Color.LightGray;
            self.SetScale(0.9f);
        }
    }
}
