using Owlboy.ScreenManagement.Animators;
using Owlboy.Interfaces;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.DialogueManagement;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.TextMessages;
using Owlboy.GameMovements.ParticleTypes;
using Owlboy.GameMovements.GameObjects;
using Owlboy.GameMovements.Particles;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ConditionalInterfaces;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerStratoPirateship : LevelManager
    {
        public LevelManagerStratoPirateship(Level level, TextureSprite self) : base(level, self)
        {
        }

        /// <summary>
        /// This ship has no coin set of its own. It uses the StratosSkies coin level, set after the
        /// base load.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            level.SetCustomCoinLevel("StratosSkies");
        }
    }
}
