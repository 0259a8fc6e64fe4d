/*
 * Sets up a patrolling flock of gawks. EnemyGawkPatrol is a plain gawk with fixed stats. The
 * leader spawns an invisible manager sprite that runs a looping scripted path, follows it, and
 * records one FlapPos per update into posList, newest first. Twelve minions replay that list with
 * growing delays, so the flock trails the leader along the path. The first hit on the leader or
 * any minion switches them all to the base gawk movement and pushes the minions away from the gawk
 * that was hit.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyGawkPatrol : EnemyGawkMovement
    {
        public EnemyGawkPatrol(Level level, TextureSprite self) : base(level, self)
        {
            health = 3;
            pos = self.Position.AsVector2();
            self.setOriginMiddle();
        }
        public override void LoadAdditionalContent()
        {
            self.Animator.setAnimation(0);
            base.LoadAdditionalContent();
        }
    }

    public class EnemyGawkPatrolLeader : EnemyGawkPatrol
    {
        public List<FlapPos> posList;

        private TextureSprite sprManager;
        private EnemyGawkPatrolManager managerMove;
        private bool moveNormal;

        public EnemyGawkPatrolLeader(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            health = 7;

            // The manager sprite starts on the leader and carries the path arguments; the leader
            // only follows it.
            sprManager = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.X, self.Y, level.spriteLayer);
            managerMove = new EnemyGawkPatrolManager(level, sprManager, args);
            sprManager.AddAnimator(managerMove);

            posList = new List<FlapPos>();

            self.zOrder = 10000;
            self.setOriginMiddle();
            self.SetCollisionDefinition(-16, -16, 32, 32);

            int index = 0;

            // Each minion's moveIndex is 10 + i * 8, so the twelve delays are 10, 18, up to 98
            // updates. Later minions are drawn further back in z order.
            for (int i = 0; i < 12; i++)
            {
                TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Enemies\\Gawk\\spr_Gawk_81x70", 81, 70, self.X, self.Y, level.spriteLayer);
                textureSprite.spriteID = "minionGawk" + self.spriteID + GameInfo.UniqueSpriteId;
                EnemyGawkPatrolMinion gawkMinion = new EnemyGawkPatrolMinion(level, textureSprite, managerMove, this, 10 + (i * 8));
                textureSprite.AddAnimator(gawkMinion);

                managerMove.gawkList.Add(gawkMinion);
                level.AddToEnemyList(textureSprite);
                textureSprite.zOrder = 10000 - (i * 100);
                index = 10 + (i * 8);
            }

            // The history is pre-filled with index entries (98, the last minion's delay) at the
            // spawn point, so minions have data before the leader moves. The last minion still
            // waits for the first leader update, since it needs Count > 98.
            Vector2 posV = self.Position.AsVector2();

            for (int i = 0; i < index; i++)
            {
                FlapPos flapPos = new FlapPos { pos = posV, flap = false };
                posList.Add(flapPos);
            }

            pos = posV;
        }

        public void ActivateGawkMove()
        {
            SetPos(pos);
            moveNormal = true;
        }

        public void GawkHasBeenHit(TextureSprite sprGawkHit)
        {
            // Only the first hit does anything here, because ActivateGawkMove sets moveNormal.
            if (moveNormal)
                return;

            ActivateGawkMove();

            foreach (EnemyGawkPatrolMinion gawkPatrolMinion in managerMove.gawkList)
            {
                if (gawkPatrolMinion.active)
                {
                    gawkPatrolMinion.StartChase();
                    // Each still-active minion is knocked straight away from the gawk that was
                    // hit, at speed 5 plus a random part.
                    Vector2 vel = new Vector2(0f, 0f);
                    float angle = Geometry.PointDirection(sprGawkHit.Position, gawkPatrolMinion.self.Position);
                    Geometry.MoveInDirection(ref vel, 5 + Utility.Randomize(1), angle);
                    gawkPatrolMinion.SetVelocity(vel);
                }
            }
        }

        /// <summary>
        /// base.HurtEnemy is called once, and its result is what gets returned.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            bool hurt = base.HurtEnemy(damage, action, otherMovement);
            if (hurt)
            {
                GawkHasBeenHit(self);
            }

            return hurt;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (active)
            {
                GawkHasBeenHit(self);
            }

            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;

            if (moveNormal)
            {
                base.Update(parent);
                return;
            }

            // The recorded point is the position from before this update's move.
            FlapPos posData = new FlapPos { pos = pos };

            bool flap = (self.Animator.CurrentAnimation == 0 && self.Animator.AnimationFinished);

            // A flap starts only when the last flap has finished and the leader has sunk below the
            // manager (larger Y). The upward kick is -3 when more than 16 below, otherwise -1.
            if (flap && pos.Y > sprManager.Y)
            {
                posData.flap = true;
                self.Animator.setAnimation(0, true, 0);
                velocity.Y = -2f;

                if (pos.Y > sprManager.Y + 16)
                {
                    velocity.Y = -3f;
                }
                else
                {
                    velocity.Y = -1f;
                }
            }

            if (self.IsFlipped)
            {
                if (sprManager.X > self.X)
                {
                    self.IsFlipped = false;
                }
            }
            else if (sprManager.X < self.X)
            {
                self.IsFlipped = true;
            }

            posData.flip = self.IsFlipped;

            // Between flaps the fall speed steps toward 4 by 0.1 when above the manager, and
            // toward 3 by 0.05 when below. For example, from -3 it takes 60 updates at 0.05 to
            // stop rising.
            if (pos.Y < sprManager.Y)
            {
                velocity.Y = Utility.StepTowards(velocity.Y, .1f, 4f);
            }
            else
            {
                velocity.Y = Utility.StepTowards(velocity.Y, .05f, 3f);
            }

            // X is locked to the manager sprite; only Y is simulated.
            pos.X = sprManager.X;
            pos.Y += velocity.Y;

            self.SetPosition(pos);

            posList.Insert(0, posData);

            // Caps the history at 200 entries. After the insert the count is at most 201, so
            // removing index 200 drops the oldest entry.
            if (posList.Count > 200)
            {
                posList.RemoveAt(200);
            }
        }
    }
}
