/*
 * Hosts, on a hidden sprite, the looping scripted path that the patrol leader follows. It also
 * keeps the list of live minions that the leader and SpreadGawks act on.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyGawkPatrolManager : SpriteAnimator
    {
        public List<EnemyGawkPatrolMinion> gawkList;


        public EnemyGawkPatrolManager(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            gawkList = new List<EnemyGawkPatrolMinion>();
            
            self.Visible = false;
            self.setOriginMiddle();

            ScriptedMovement scriptedMovement = new ScriptedMovement(level, self, args) { Loop = true };
            self.AddAnimator(scriptedMovement);
        }

        public override void Update(Sprite parent)
        {
            // Deleted minions are dropped one per pass, and the scan restarts after each Remove
            // because changing a List during foreach would invalidate the enumerator.
            bool removedMinions = true;
            while (removedMinions)
            {
                removedMinions = false;
                foreach (EnemyGawkPatrolMinion gawk in gawkList)
                {
                    if (gawk.self.ShouldDelete())
                    {
                        removedMinions = true;
                        gawkList.Remove(gawk);
                        break;
                    }
                }
            }

            base.Update(parent);
        }

        public void SpreadGawks(TextureSprite sprGawkHit)
        {
            foreach (EnemyGawkPatrolMinion gawkPatrolMinion in gawkList)
            {
                // Only minions within 64 units of the hit gawk are pushed, away from it at speed 4
                // plus a random part.
                if (Geometry.PointDistance(sprGawkHit.Position, gawkPatrolMinion.self.Position) < 64)
                {
                    Vector2 vel = new Vector2(0f, 0f);
                    float angle = Geometry.PointDirection(sprGawkHit.Position, gawkPatrolMinion.self.Position);
                    Geometry.MoveInDirection(ref vel, 4f + Utility.Randomize(1f), angle);
                    gawkPatrolMinion.SetVelocity(vel);
                }
            }
        }
    }
}
