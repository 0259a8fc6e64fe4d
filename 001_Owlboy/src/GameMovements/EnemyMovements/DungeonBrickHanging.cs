/*
 * A dungeon brick that, after base loading, switches off the pickup's grav movement, which Init
 * had switched on.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    public class DungeonBrickHanging : DungeonBrickMovement
    {
        public DungeonBrickHanging(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {}
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            (pickupMove as DungeonBrickPickup).grav.active = false;
        }
    }
}
