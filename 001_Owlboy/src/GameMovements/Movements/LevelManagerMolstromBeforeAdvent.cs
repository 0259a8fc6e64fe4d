/*
 * On load, enables the teleporter, Geddy and Alphonse unlocks and stages a scene: six sprites are
 * moved to one shared spot, Molstrom is then moved aside, and Molstrom and Rasta are dropped to
 * the ground.
 */
namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerMolstromBeforeAdvent : LevelManager
    {
        public LevelManagerMolstromBeforeAdvent(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            level.Unlocks.TeleporterEnabled = true;
            level.Unlocks.GeddyUnlocked = true;
            level.Unlocks.AlphonseUnlocked = true;

            moveToTower("Rasta");
            moveToTower("Molstrom");
            moveToTower("Bodyguard1");
            moveToTower("Bodyguard2");
            moveToTower("hero");
            moveToTower("Mechanic");

            // Runs after moveToTower, so Molstrom ends at (631, 1955) rather than the shared (600,
            // 1939).
            MoveTo("Molstrom", 631, 1955);
            DeactivateRoomLua(3);
            MoveGravitySpriteToBottom("Molstrom");
            MoveGravitySpriteToBottom("Rasta");
            level.hero.Y += 10;
        }

        private void moveToTower(string spriteid)
        {
            int x = 600;
            int y = 1939;
            MoveTo(spriteid, x, y);
        }
    }
}
