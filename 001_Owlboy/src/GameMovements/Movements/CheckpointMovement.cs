/*
 * A checkpoint whose respawn point defaults to its sprite's position. A level flag named by
 * args[0] can disable it, and extra arguments can override the coordinates.
 */
using GamedevUtility;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
    public class CheckpointMovement : CheckpointBase
    {
        public CheckpointMovement(Level level, TextureSprite self, Arguments args)
            : this(level, self)
        {
            if (level.Flags.ContainsKey(args[0]))
            {
                active = false;
            }

            // Any second argument means args[1] and args[2] are both read, as X and Y.
            if (args.Count > 1)
            {
                heroX = Parse.AsInt(args[1]);
                heroY = Parse.AsInt(args[2]);
            }
        }

        public CheckpointMovement(Level level, TextureSprite self)
            : base(level, self)
        {
            heroX = self.X;
            heroY = self.Y;
        }
    }
}
