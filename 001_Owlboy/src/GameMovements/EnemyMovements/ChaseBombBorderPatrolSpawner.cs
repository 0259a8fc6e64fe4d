/*
 * Controls a group of border-patrol bombs named by id in the arguments, so they can all be
 * exploded or brought back together. LoadAdditionalContent must run first to resolve the ids into
 * chaseBombList. DestroyBombs and RespawnBombs then walk that list in order.
 */
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseBombBorderPatrolSpawner : SpriteAnimator
    {
        int spawnTime;
        PoisoningAlarmManager alarmManager;
        System.Collections.Generic.List<ChaseBombBorderPatrol> chaseBombList;

        Arguments args;
        public ChaseBombBorderPatrolSpawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.args = args;
        }

        public override void LoadAdditionalContent()
        {
            chaseBombList = new System.Collections.Generic.List<ChaseBombBorderPatrol>();
            for (int i = 0; i < args.Count; i++)
            {
                // Each argument is an id into the level's enemy list whose sprite carries a
                // ChaseBombBorderPatrol animator.
                string id = args[i];
                ChaseBombBorderPatrol chaseBomb = level.enemyList[id].MustGetAnimator<ChaseBombBorderPatrol>();
                chaseBombList.Add(chaseBomb);
            }
            alarmManager = level.npcList["AlarmManager"].MustGetAnimator<PoisoningAlarmManager>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        public void DestroyBombs()
        {
            foreach (var bomb in chaseBombList)
            {
                bomb.Explode();
            }
        }

        /// <summary>
        /// Visible must be set again because Update returns early for hidden bombs. Alpha starts at
        /// 0 and Reset puts each bomb back on its start waypoint with its start-up delay.
        /// </summary>
        public void RespawnBombs()
        {
            foreach (var bomb in chaseBombList)
            {
                bomb.self.Alpha = 0f;
                bomb.self.Visible = true;
                bomb.Reset();
            }
        }
    }
}
