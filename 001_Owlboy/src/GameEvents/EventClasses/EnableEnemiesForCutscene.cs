/*
 * Resolves a list of sprite names and makes them the level's cutscene-enabled enemies, finishing
 * at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement;
using System.Collections.Generic;

namespace Owlboy.GameEvents.EventClasses
{
    public class EnableEnemiesForCutscene : GameEvent
    {
        string[] enemies;
        public override event EventFinishedHandler onFinish;
        public EnableEnemiesForCutscene(EventQueue thisQueue, string[] enemies) : base(thisQueue)
        {
            this.enemies = enemies;
        }

        public override void createEvent()
        {
            base.createEvent();
            // A new list replaces the old one rather than adding to it, kept in the order the
            // names were given; ControlEnemyMovement clears it when enemy movement is turned back
            // on.
            var realEnemies = new List<Sprite>(enemies.Length);
            foreach (var name in enemies)
            {
                realEnemies.Add(thisQueue.GetSprite(name));
            }
            level.CutsceneEnabledEnemies = realEnemies;
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
