/*
 * A CityDefender with the same behavior, drawn gray at 0.8 scale, smaller and darker than
 * CityDefenderBack.
 */
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class CityDefenderBacker : CityDefender
    {
        public CityDefenderBacker(Level level, TextureSprite self) : base(level, self)
        {
            self.Tint = Color.Gray;
            self.SetScale(0.8f);
        }
    }
}
