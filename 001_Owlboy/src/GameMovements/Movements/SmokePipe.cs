/*
 * Turns a pipe sprite into a shootable smoke source. Constructor arguments set how long each puff
 * drifts, the sprite is shifted along its facing, and the spawner hole sits 5 pixels back from the
 * new position. A bullet hit switches to animation 1, and from then on Update ticks the spawner
 * every frame while the pipe is active. The ISmokeSpawner members report the smoke direction,
 * area, state and point.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using System;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SmokePipe : BaseEnemyMovement, ISmokeSpawner
    {
        /// <summary>
        /// Push strength given to the spawner's puffs.
        /// </summary>
        const int DefaultForce = 4;
        SmokeSpawner hole;
        Vector2 spawnPoint;
        Tuple<Vector2, Vector2> cutOffVector;
        /// <summary>
        /// Passes one empty argument so the other constructor falls back to its defaults.
        /// </summary>
        public SmokePipe(Level level, TextureSprite self) : this(level, self, new string[1] { "" })
        {
        }
        public SmokePipe(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            spawnPoint = new Vector2();
            int ticksTillStopped = 120;
            // The first argument, when present and not empty, replaces the default drift time of
            // 120 ticks.
            if (args.Length != 0 && !string.IsNullOrEmpty(args[0]))
                ticksTillStopped = Parse.AsInt(args[0]);
            // Smoke leaves at 90 degrees to the sprite's own angle.
            hole = new SmokeSpawner(level, self)
            {
                Frequency = 3,
                Angle = self.angle + Geometry.Rad(90),
                Force = DefaultForce,
                TicksTillStopped = ticksTillStopped
            };
            // Animation 1 is the smoking state; both Update and Smoking test for it.
            self.CreateAnimations(level, 2);
            self.DefineAnimation(8, -1, 0, 0.12f);
            self.DefineAnimation(10, -1, 6, 0.12f);
            // The origin and the position are both moved by 34 along the pipe's axis, so the art
            // and the collision point line up with the pipe mouth.
            self.AddOriginY(-34);
            Vector2 spawnPointCut = Geometry.ToVector(34, self.angle - Geometry.Rad(90));
            Vector2 spawnpoint = new Vector2(self.X, self.Y) + spawnPointCut;
            self.SetPosition(spawnpoint);
            // Angle minus 90 plus 180 degrees points back against the shift above, so the hole
            // sits 5 pixels inside the moved position.
            Vector2 holepoint = Geometry.ToVector(5, self.angle - Geometry.Rad(90) + Geometry.Rad(180));
            hole.X = (int)(self.X + holepoint.X);
            hole.Y = (int)(self.Y + holepoint.Y);
            self.SetCollisionDefinition(-15, -20, 30, 20);
            // Needs hole and SmokeArea to be set up first, because the walk starts from SmokePoint
            // along the hole's angle.
            cutOffVector = GenerateCutoffVector();
            level.interactiveObjectList.Add(this);
        }

        public override void bulletDamage(GameMovements.BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, GameMovements.BulletMovements.LightweightBullet newBullet = null)
        {
            // Any bullet the base logic accepts also starts the smoking animation.
            base.bulletDamage(bullet, parent, damage, isProjectile);
            self.Animator.PlayAnimation(1);
        }

        /// <summary>
        /// Unit vector along the hole's angle.
        /// </summary>
        public Vector2 SmokeCurtainVector => Geometry.ToVector(1, hole.Angle);
        public Rectangle SmokeArea => self.definedRectangles[0];
        public bool Smoking => self.Animator.CurrentAnimation == 1;
        public Point SmokePoint => self.Position;
        public Tuple<Vector2, Vector2> CutOffVector => null;
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The base update still runs when inactive; only the smoke stops.
            if (!active) return;
            if (self.Animator.CurrentAnimation == 1)
            {
                hole.Tick();
            }
        }
        /// <summary>
        /// Walks from the smoke point in 16-pixel steps along the smoke direction until it reaches
        /// an obstacle tile, and returns null if it leaves SmokeArea first. It then backs up one
        /// step to the last free spot; for example, hitting a wall on the third step leaves the
        /// cut-off 32 pixels out.
        /// </summary>
        Tuple<Vector2, Vector2> GenerateCutoffVector()
        {
            Vector2 cutOff = new Vector2(SmokePoint.X, SmokePoint.Y);
            Vector2 nudge = Geometry.ToVector(16, Geometry.ToAngle(SmokeCurtainVector));
            while (!level.col.IsObstacleTile((int)cutOff.X, (int)cutOff.Y))
            {
                cutOff += nudge;
                if (!SmokeArea.Contains(cutOff.AsPoint()))
                {
                    return null;
                }
            }
            cutOff -= nudge;
            Vector2 normalVector;
            // A horizontal surface gives a normal at 0 radians, a vertical one gives a normal at
            // 180 degrees, and any other surface gives a normal perpendicular to the smoke
            // direction.
            if (IsSurfaceHorizontal(cutOff))
            {
                normalVector = Geometry.ToVector(1, 0);
            }
            else if (IsSurfaceVertical(cutOff))
            {
                normalVector = Geometry.ToVector(1, Geometry.Rad(180));
            }
            else // surface slanted
            {
                normalVector = Geometry.ToVector(1, Geometry.ToAngle(SmokeCurtainVector) + Geometry.Rad(90));
            }
            return new Tuple<Vector2, Vector2>(cutOff, normalVector);
        }
        /// <summary>
        /// Samples the tiles 16 pixels to the left and right of the point.
        /// </summary>
        bool IsSurfaceHorizontal(Vector2 pos)
        {
            bool isSurface = true;
            int X = (int)pos.X,
                Y = (int)pos.Y;
            isSurface |= level.col.IsObstacleTile(X + 16, Y);
            isSurface |= level.col.IsObstacleTile(X - 16, Y);
            return isSurface;
        }
        /// <summary>
        /// Samples the tiles 16 pixels above and below the point.
        /// </summary>
        bool IsSurfaceVertical(Vector2 pos)
        {
            bool isSurface = true;
            int X = (int)pos.X,
                Y = (int)pos.Y;
            isSurface |= level.col.IsObstacleTile(X, Y + 16);
            isSurface |= level.col.IsObstacleTile(X, Y - 16);
            return isSurface;
        }
    }
}
