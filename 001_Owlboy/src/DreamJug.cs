/*
 * Makes a jug that does not respawn and uses the dream-lesson rules in JugMovement: a land
 * reminder event fires on every second landing, and the failure event fires when the jug breaks on
 * the dream jug tile.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace ItemMovements
        {
            public class DreamJug : JugMovement
            {
                private readonly Rectangle ignoreColRect;

                public DreamJug(Level level, TextureSprite self, Gravity gravity, BulletParticles jugParticles, AnimatedParticleController dust, JugWaterParticleController waterParticles) : base (level, self, gravity, jugParticles, dust, waterParticles, self.Animator)
                {
                    this.ignoreColRect = self.definedRectangles[0];

                    Respawn = false;
                    // Routes JugMovement's collision, special-action and tooltip logic into their
                    // dream-jug branches.
                    isDreamJug = true;
                    eventOnLand = "Dream\\asioLessonPickupsReminder";
                    AddEvent(eventOnLand);

                    AddEvent("Dream\\asioLessonPickupsFailed");
                }
            }
        }
    }
}
