/*
 * Sets the primary tooltip and, if given, the secondary one from the arguments; the literal none
 * clears either to null.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class NPCTooltip : BaseNPCMovement
    {
        public NPCTooltip(Level level, TextureSprite self, Arguments args) : base(level, self) {
            if (args[0] == "none") {
                Tooltip = null;
            }
            else {
                Tooltip = args[0];
            }

            // Without a second argument SecondaryTooltip keeps its default, null.
            if (args.Count > 1) {
                if (args[1] == "none") {
                    SecondaryTooltip = null;
                }
                else {
                    SecondaryTooltip = args[1];
                }
            }

            
        }
    }
}
