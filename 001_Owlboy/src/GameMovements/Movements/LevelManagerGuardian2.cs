/*
 * On load, sets the player's health to its MaxHealth value, so each entry to this level starts at
 * full health.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerGuardian2 : LevelManager
    {
        public LevelManagerGuardian2(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            level.CurrentPlayerInfo.heroHealth = level.CurrentPlayerInfo.MaxHealth; //return the players helth to full
        }
    }
}
