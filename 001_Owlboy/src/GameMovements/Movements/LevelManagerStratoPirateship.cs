/*
 * Loads the base level content first and then switches this level's coin setup to the custom
 * StratosSkies coin level instead of whatever the base loading set.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.MenuMovements;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerStratoPirateship : LevelManager
    {
        public LevelManagerStratoPirateship(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            level.SetCustomCoinLevel("StratosSkies");
        }
    }
}
