/*
 * A one-shot checkpoint. It runs the base checkpoint update on a single level tick and then
 * destroys its sprite, and it also destroys the sprite whenever a cutscene is playing.
 */
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class CheckpointOnEnter : CheckpointBase
    {
        public CheckpointOnEnter(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            heroX = self.X;
            heroY = self.Y;

            // args[0] names a level flag and args[1] a value. If the flag equals that value, the
            // checkpoint is deactivated.
            if (args.Count > 0)
            {
                if (level.Flags[args[0]] == Parse.AsInt(args[1]))
                {
                    active = false;
                }
            }

            if (args.Count > 2)
            {
                heroX = Parse.AsInt(args[2]);
                heroY = Parse.AsInt(args[3]);
            }
        }

        public override void Update(Sprite parent)
        {
            if (level.CutsceneIsPlaying)
            {
                self.destroy();
            }

            // The base update runs only when level.ticks equals exactly 30.
            if (level.ticks == 30U)
            {
                base.Update(parent);
                self.destroy();
            }
        }
    }
}
