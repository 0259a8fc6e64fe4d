/*
 * Groups Torque enemies, named by the sprite ids in the arguments, so they can be switched between
 * passive and aggressive together. On content load each id is looked up in the level's enemy list,
 * and its TorquePassive animator is collected and handed this manager. Then every one is set
 * passive. TurnTorquesAgressive and TurnTorquesPassive apply the state to the whole group.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class ManagerTorqueVillage : SpriteAnimator
    {
        List<TorquePassive> torqueList;

        Arguments args;

        public ManagerTorqueVillage(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.args = args;
        }


        public override void LoadAdditionalContent()
        {
            torqueList = new List<TorquePassive>();


            foreach (string id in args)
            {
                var sprite = level.enemyList[id];
                var torqueMovement = sprite.MustGetAnimator<TorquePassive>();
                torqueList.Add(torqueMovement);
                // Giving each Torque a reference back lets it call this manager.
                torqueMovement.SetVillageManager(this);
            }

            // The group always starts out passive.
            TurnTorquesPassive();
        }


        public void TurnTorquesAgressive()
        {
            foreach (var torque in torqueList)
            {
                torque.SetPassive(false);
            }
        }

        public void TurnTorquesPassive()
        {
            foreach (var torque in torqueList)
            {
                torque.SetPassive(true);
            }
        }
    }

}
