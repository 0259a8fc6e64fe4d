namespace Owlboy.GameEvents.EventClasses
{
    // NOTE: Removing collisions blindly to add new ones can have bad consequences.
    // Collisions are not all manually controlled, they can be either My Collision (manual) or Collision (from guides)
    // We remove both types of collisions. They share the same array.
    public class ModifyCollisionEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        int gridX;
        int gridY;
        /// <summary>
        /// -1 means a single cell; a range needs both maxX and maxY, and only maxX is checked.
        /// </summary>
        int maxX = -1;
        int maxY = -1;
        bool platformType;
        /// <summary>
        /// Only "remove" is checked; any other command adds collisions.
        /// </summary>
        string command = "remove";

        /// <summary>
        /// The grid is indexed as collisions[row, column], so gridY is the row and gridX the
        /// column.
        /// </summary>
        public ModifyCollisionEvent(EventQueue thisQueue, string command, int gridX, int gridY, bool platformType = false)
            : base(thisQueue)
        {
            this.command = command;
            this.gridX = gridX;
            this.gridY = gridY;
            this.platformType = platformType;
        }

        public ModifyCollisionEvent(EventQueue thisQueue, string command, int gridX, int gridY, int maxX, int maxY, bool platformType = false) : base(thisQueue)
        {
            this.command = command;
            this.gridX = gridX;
            this.gridY = gridY;
            this.maxX = maxX;
            this.maxY = maxY;
            this.platformType = platformType;
        }

        public override void createEvent()
        {
            base.createEvent();
            if (command == "remove")
            {
                // Remove the existing collisions from the level's collision array.
                // If we don't have a width/height, just remove the single collision.
                if (maxX == -1)
                {
                    // Note the order [gridY, gridX]: Y picks the row.
                    level.collisions[gridY, gridX] = null;
                }
                else
                {
                    // Both bounds are inclusive; for example 2..4 by 1..3 clears 3 by 3 = 9 cells.
                    for (int row = gridY; row <= maxY; row++)
                    {
                        for (int col = gridX; col <= maxX; col++)
                        {
                            level.collisions[row, col] = null;
                        }
                    }
                }
            }
            else
            {
                int colIndex = 0, rowIndex = 0;
                if (platformType)
                {
                    // Tile column 1 of ColLevel1 is the platform tile, column 0 the solid one;
                    // both use Obstacle as the collision type.
                    colIndex = 1;
                }
                // If we don't have a width/height, just add the single collision.
                if (maxX == -1)
                {
                    Tile collision = new Tile("ColLevel1", colIndex, rowIndex, CollisionType.Obstacle, false, false);
                    level.collisions[gridY, gridX] = collision;
                }
                else
                {
                    for (int row = gridY; row <= maxY; row++)
                    {
                        for (int col = gridX; col <= maxX; col++)
                        {
                            // A new Tile is made for each cell, so the added cells never share one
                            // instance.
                            Tile collision = new Tile("ColLevel1", colIndex, rowIndex, CollisionType.Obstacle, false, false);
                            level.collisions[row, col] = collision;
                        }
                    }
                }
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
