/*
 * Spawns a swarm of snowflake enemies around the dune and leaves them to move on their own.
 * SnowDune creates args[0] flake sprites, each with a SnowParticle, all sharing one list of
 * siblings. In LoadAdditionalContent it then hands every flake the same wind source. Each tick a
 * SnowParticle combines a pull toward the hero, attraction toward a random sample of siblings, a
 * small push away from very close siblings and wind. It clamps the results and integrates them
 * into a float position. Bullet hits add a separate knockback velocity that decays back to zero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SnowDune : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {


        List<SnowParticle> particles;

        public SnowDune(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // args[0] is parsed as the flake count and also used as the list capacity.
            int particleCount = args[0].AsInt();
            this.particles = new List<SnowParticle>(particleCount);
            CreateSnowParticle(particleCount);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            SnowflakeSpawner spawn = null;

            // Only the first NPC carrying a SnowflakeSpawner is used; if none exists the flakes
            // get no wind source.
            foreach (var sprite in level.npcList.Values)
            {
                var thisOne = sprite.GetAnimator<SnowflakeSpawner>();
                if (thisOne != null)
                {
                    spawn = thisOne;
                    break;
                }
            }
           
            if(spawn != null)
            {
                foreach (SnowParticle animator in this.particles)
                {
                    animator.WindSource = spawn;
                }
            }
        }

        private void CreateSnowParticle(int number)
        {
            for(int i = 0; i < number; i++)
            {
                // Flakes start scattered in a square about 40 units wide, roughly centred on the
                // dune.
                int x = self.X - 20 + Utility.Randomize(40);
                int y = self.Y - 20 + Utility.Randomize(40);
                TextureSprite sprite = TextureSprite.CreateSprite(level, "sprSnowFlake_3x3", 3, 3, x,y,self.Layer,true);
                // Each flake gets a fresh sprite id from GameInfo.
                sprite.spriteID = GameInfo.UniqueSpriteId;
                SnowParticle anim = new SnowParticle(level,sprite);
                sprite.AddAnimator(anim);

                // Every flake references this same list, so flakes added later are still seen by
                // the earlier ones.
                anim.Siblings = particles;
                particles.Add(anim);
                // The flakes are registered as enemies in their own right; the dune keeps only
                // their animators.
                this.level.AddToEnemyList(sprite);
            }
        }



    }

    public class SnowParticle : BaseEnemyMovement
    {
        Owlboy.ScreenManagement.Animators.LightweightAnimator anim;

        public SnowParticle(Level level, TextureSprite self) : base(level,self)
        {
            // The float pos is the real position; the sprite's position is set from it each tick,
            // so sub-unit motion accumulates.
            this.pos = Utility.AsVector2(self.Position);
            // A randomised frame speed and start frame keep the flakes from animating in step.
            anim = new Owlboy.ScreenManagement.Animators.LightweightAnimator(level, self, 5, 0.16f + Utility.Randomize(0.04f), false, true)
            {
                CurrentFrame = Utility.Randomize(5)
            };
            self.AddAnimator(anim);
            // Lets the swarm keep moving while off screen.
            self.UpdateOffscreen = true;
        }

        public SnowflakeSpawner WindSource { get; set; }
        public List<SnowParticle> Siblings { get; set; }

        private Vector2 pos;
        /// <summary>
        /// accel is rebuilt each tick, velocity carries over between ticks, and extraVelocity holds
        /// the bullet knockback.
        /// </summary>
        private Vector2 accel,velocity, extraVelocity;
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            // The direction runs from the bullet toward the flake, pushing the flake away. The
            // speed is 5 plus a floored random amount up to 3.
            float dir = Geometry.PointDirection(bullet.self.Center, self.Position);
            extraVelocity = Geometry.ToVector(5 + Utility.Floor(Utility.Randomize(3f)), dir);


        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            TextureSprite player = level.hero;
            Vector2 playerPos = Utility.AsVector2(player.collisionRect.Center);
            float distance = Geometry.DistanceSquared(pos, playerPos);

            accel = Vector2.Zero;
            // The pull is 5000 divided by the squared distance, clamped to between 0.05 and 0.2.
            // At 100 units, 10000 gives 0.5, clamped to 0.2. At 300 units, 90000 gives about
            // 0.056. Beyond about 316 units the pull stays at 0.05. A zero distance gives
            // infinity, which clamps to 0.2.
            float pull = Math.Max(Math.Min(0.2f, 5000 / distance),0.05f);
            float playerDir = Geometry.PointDirection(this.pos, playerPos);
            accel += Geometry.ToVector(pull, playerDir);
            // Needs Siblings set by SnowDune when the flake is created.
            int randomNumber = Utility.Randomize(Siblings.Count - 1);
            // Three random siblings (possibly including this flake) are averaged pairwise, so the
            // result weights them 1/4, 1/4 and 1/2.
            Vector2 averagePos = Siblings[randomNumber].pos;

            for (int i = 0; i < 2; i++)
            {
                randomNumber = Utility.Randomize(Siblings.Count - 1);
                SnowParticle anim = Siblings[randomNumber];
                averagePos.X = (averagePos.X + anim.pos.X) / 2;
                averagePos.Y = (averagePos.Y + anim.pos.Y) / 2;
            }

            float groupDist = Geometry.DistanceSquared(this.pos, averagePos);
            float groupDir = Geometry.PointDirection(this.pos, averagePos);
            // Squared distance makes the pull grow quickly: 50 units away gives 2500/10000 = 0.25
            // per tick, before the later velocity clamp limits the total.
            float bias = (groupDist / 10000);

            velocity += Geometry.ToVector(bias / 1f, groupDir);
            
            foreach (var other in Siblings)
            {
                float clump = Geometry.DistanceSquared(other.pos, this.pos);
                // A squared distance under 20 means siblings within about 4.5 units, and each one
                // adds a push of 0.01 away from it.
                bool close = clump < 20;
                if(close && other != this)
                {
                    float dir = Geometry.PointDirection(other.pos, this.pos);
                    velocity += Geometry.ToVector(0.01f, dir);
                }
                
            }

            // Wind is applied at half the spawner's strength, along its target direction; with no
            // spawner there is no wind.
            var wind = WindSource != null ? Geometry.ToVector(WindSource.windStrength / 2, WindSource.windTarget) : Vector2.Zero;
            this.velocity += wind;

            // Velocity is clamped before this tick's acceleration is added, so it can exceed ±3 by
            // up to the acceleration.
            accel.X = Utility.Clamp(accel.X, -2, 2);
            accel.Y = Utility.Clamp(accel.Y, -2, 2);
            velocity.X = Utility.Clamp(velocity.X, -3, 3);
            velocity.Y = Utility.Clamp(velocity.Y, -3, 3);

            velocity += this.accel;
            // Knockback moves the position but is never folded into velocity, so it escapes the
            // velocity clamp and does not persist in velocity.
            pos += this.velocity + extraVelocity;

            // Knockback decays by 0.1 per tick per axis, so a push of 5 fades out over 50 ticks.
            extraVelocity.X = Utility.StepTowards(extraVelocity.X, 0.1f, 0);
            extraVelocity.Y = Utility.StepTowards(extraVelocity.Y, 0.1f, 0);


            self.SetPosition(pos);
        }
    }
}
