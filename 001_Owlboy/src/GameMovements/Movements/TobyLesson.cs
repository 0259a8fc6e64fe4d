/*
 * Starts the event named by the first argument once the hero has stayed in the sauna water until a
 * countdown runs out. The countdown is reset to 800 ticks whenever the hero is out of the water.
 * The event also needs no running game event and "VellieProgress" not equal to 5. Afterwards this
 * animator switches itself off, so it fires once.
 */
using System;

using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class TobyLesson : SpriteAnimator
    {
        private readonly string eventName;

        private SaunaWaterMovement sauna;

        /// <summary>
        /// Starts at 0, so if the hero is already in the water on the first active update, the
        /// event can start at once.
        /// </summary>
        private int giftDelay;
        private int giftTime = 800;

        public TobyLesson ( Level level, TextureSprite self, Arguments args )
            : base ( level, self )
        {
            eventName = args[0];

            AddEvent ( eventName );
        }

        public override void LoadAdditionalContent ()
        {
            base.LoadAdditionalContent ();

            // Fetched after base loading from the level's interactors, where SaunaWaterMovement
            // registers itself.
            sauna = level.Interactors.Is<SaunaWaterMovement> ();
        }

        public override void Update ( Sprite parent )
        {
            base.Update ( parent );

            if ( !active )
                return;

            if ( sauna.ContainsSprite ( level.hero ) ) {
                giftDelay--;
                if ( giftDelay <= 0 && level.gameEvents.isEmpty () && level.Flags["VellieProgress"] != 5 ) {
                    StartEvent ( eventName );
                    active = false;
                    return;
                }
            }
            else {
                giftDelay = giftTime;
            }
        }
    }
}
