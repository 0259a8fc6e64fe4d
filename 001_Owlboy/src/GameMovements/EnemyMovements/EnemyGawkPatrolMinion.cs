/*
 * A gawk that copies the leader's recorded position, facing and flap from moveIndex updates ago,
 * drawn at a fixed random offset, until the patrol is disturbed. Once it or the leader is hit, it
 * switches to the base gawk movement for good and alerts the leader, which alerts the rest.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyGawkPatrolMinion : EnemyGawkPatrol
    {
        private EnemyGawkPatrolLeader leaderMove;
        private int moveIndex;
        private bool moveNormal;
        private Vector2 offset;

        public EnemyGawkPatrolMinion(Level level, TextureSprite self, EnemyGawkPatrolManager patrolManager, EnemyGawkPatrolLeader leaderMove, int moveIndex) : base(level, self)
        {
            health = 3;
            this.leaderMove = leaderMove;
            self.SetCollisionDefinition(-16, -16, 32, 32);
            this.moveIndex = moveIndex;

            // Each axis gets 12 plus a random amount, then a random sign, so minions spread on
            // both sides of the leader's trail.
            offset.X = 12 + Utility.Randomize(12);
            offset.Y = 12 + Utility.Randomize(12);

            if (Utility.Randomize(2) == 0)
            {
                offset.X = -offset.X;
            }

            if (Utility.Randomize(2) == 0)
            {
                offset.Y = -offset.Y;
            }
        }

        public void StartChase()
        {
            if (moveNormal)
                return;

            moveNormal = true;
            // While following, pos holds the leader's point and the sprite is drawn at pos +
            // offset. Starting the base movement from pos + offset keeps the minion from jumping.
            SetPos(pos + offset);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            bool hurt = base.HurtEnemy(damage, action, otherMovement);

            if (hurt && !moveNormal)
            {
                moveNormal = true;
                SetPos(pos + offset);
                leaderMove.GawkHasBeenHit(self);
            }

            // The result of the single base.HurtEnemy call is returned.
            return hurt;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (!moveNormal)
            {
                moveNormal = true;
                SetPos(pos + offset);
                leaderMove.GawkHasBeenHit(self);
            }

            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override void Update(Sprite parent)
        {
            if (moveNormal)
            {
                base.Update(parent);
                return;
            }

            // posList is newest first, so index moveIndex holds the leader's state from that many
            // updates back. The guard skips this step until enough history exists.
            if (leaderMove.posList.Count > moveIndex)
            {
                FlapPos posData = leaderMove.posList[moveIndex];
                pos = posData.pos;
                self.IsFlipped = posData.flip;
                if (posData.flap)
                {
                    self.Animator.setAnimation(0, true, 0);
                }

                self.SetPosition(pos + offset);
            }
        }
    }
}
