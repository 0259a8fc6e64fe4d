/*
 * Moves a core that drifts toward the hero, is drawn aside by nearby coils, and is destroyed on
 * touching one. Each update, FindAndIntersectTargets picks a target and a speed to aim for. The
 * core then eases toward that speed, moves a Vector2 base position, and adds a small circular
 * wobble on top. On coil contact it respawns a spikeball at CreatorPos with CreatorScript, and
 * static counters track live cores and number the respawns.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeCore : SpriteAnimator
    {
        /// <summary>
        /// Shared by all instances: raised in each constructor and lowered when a core is destroyed
        /// by a coil.
        /// </summary>
        public static int NumberOfCores;
        public static int RespawnedSpikeballs;

        private const float Radius = 5f;
        private const float RotateSpeed = 0.3f;
        private const float MaxSpeed = 1f;
        private const float Acceleration = 0.05f;

        private float currentRotateAngle;
        private float currentVelocity;
        private float targetVelocity;
        private float moveAngle;
        private Vector2 pos;

        /// <summary>
        /// Coils are gathered once at construction, so coils added to the level later are never
        /// targeted.
        /// </summary>
        private readonly List<Coil> coils;

        public SpikeCore(Level level, TextureSprite self)
            : base(level, self)
        {
            coils = level.interactiveObjectList.OfType<Coil>().ToList();

            self.setOriginMiddle();
            self.UpdateOffscreen = true;
            pos = new Vector2(self.X, self.Y);
            NumberOfCores++;
        }

        /// <summary>
        /// Both must be set before the core can reach a coil, because RespawnSpikeball reads them.
        /// </summary>
        public Point CreatorPos { get; set; }

        public string[] CreatorScript { get; set; }

        private bool HasRespawnedCreator { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            Sprite target = null;

            FindAndIntersectTargets(ref target);

            // With no target, moveAngle keeps its old value, so the core coasts in its last
            // direction while slowing to zero.
            if(target != null)
                moveAngle = Geometry.PointDirection(self.X, self.Y, target.collisionRect.Center.X, target.collisionRect.Center.Y);

            // Steps of 0.05 per update, so from rest it reaches MaxSpeed 1 after about 20 updates.
            if (currentVelocity < targetVelocity)
                currentVelocity += Acceleration;
            else if (targetVelocity < currentVelocity)
                currentVelocity -= Acceleration;

            Geometry.MoveInDirection(ref pos, currentVelocity, moveAngle);
            self.SetPosition(pos);

            currentRotateAngle += RotateSpeed;

            // The wobble is applied after SetPosition(pos) and never written back to pos, so it
            // does not accumulate; its angle advances 0.3 per update.
            self.X += (int)Geometry.LengthDirX2(Radius, currentRotateAngle);
            self.Y += (int)Geometry.LengthDirY2(Radius, currentRotateAngle);
        }

        private void FindAndIntersectTargets(ref Sprite target)
        {
            var hero = level.hero;

            var distanceToHero = Geometry.PointDistance(self.X, self.Y, hero.collisionRect.Center.X, hero.collisionRect.Center.Y);

            // Within 800 units of the hero's collision centre the core speeds up toward it;
            // otherwise it slows to a stop.
            if (distanceToHero < 800)
            {
                targetVelocity = MaxSpeed;
                target = hero;
            }
            else
            {
                targetVelocity = 0;
            }

            // Coils within 200 units override the hero as target, and when several qualify the
            // last one iterated wins.
            foreach (var coil in coils.Where(coil => Geometry.PointDistance(self.X, self.Y, coil.self.X, coil.self.Y) < 200))
            {
                target = coil.self;

                if (self.DestinationRect.Intersects(coil.self.collisionRect))
                {
                    coil.SendSparks();
                    self.destroy();
                    RespawnSpikeball();
                    NumberOfCores--;
                    level.explosionType1.CreateNewParticle(self.X, self.Y, 1);
                }
            }
        }

        private void RespawnSpikeball()
        {
            var spike = TextureSprite.CreateSprite(level, @"spikeball", 66, 72, CreatorPos.X, CreatorPos.Y, level.spriteLayer);
            spike.setOriginBottom();
            spike.AddAnimator(new SpikeballMovement(level, spike, CreatorScript));

            RespawnedSpikeballs++;

            // The counter is incremented first, so the first respawn gets the suffix 1.
            spike.spriteID = "RespawnedSpikeballNumber" + RespawnedSpikeballs;

            level.AddToEnemyList(spike);
            HasRespawnedCreator = true;
        }
    }
}
