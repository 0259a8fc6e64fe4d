/*
 * Moves a wall of explosions along a scripted path once activated; it starts inactive. Each update
 * it drops pooled explosion particles across its width and shakes the camera and plays sounds on
 * random timers. It kills the hero on contact with a row of rectangles behind it, and brightens a
 * full-screen flash as the hero nears. The travel direction comes from the sprite's two earlier
 * positions. The width follows Radius, which steps toward TargetRadius.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateChaseExplosion : SpriteAnimator
    {
        private readonly TextureSprite flash;
        private readonly ScriptedMovement movementPath;
        private readonly Pool<ReuseSprite> explosions;
        private readonly Rectangle[] killRects;

        private int explodeDelay;
        private int shakeDelay;
        private int soundDelay;
        private float currentRadius;

        public PirateChaseExplosion(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            flash = TextureSprite.CreateSprite(level, "white", 1280, 720, level.layerDictionary["mistLayer"]);
            flash.Tint = Color.White;
            // A pool of 30 explosion particles that Update places along the wall.
            explosions = Pool.Populate<ChaseExplosion>(level, 30, "Effects\\explosionCloud_104x128_strip18", 104, 129);
            movementPath = new ScriptedMovement(level, self, args.ToArray());
            movementPath.accel = 0.2f;

            // Ten 100 by 100 rectangles whose positions are set on every update by
            // UpdateKillRects.
            killRects = new Rectangle[10];
            for (int i = 0; i < killRects.Length; i++)
            {
                Rectangle r = killRects[i];
                r.Width = 100;
                r.Height = 100;
                killRects[i] = r;
            }
            Radius = 100;
            TargetRadius = 100;
            self.UpdateOffscreen = true;
            TargetSpeed = movementPath.TargetSpeed;
            active = false;
        }

        public float Radius
        {
            get { return currentRadius; }
            set { currentRadius = value; }
        }

        /// <summary>
        /// The base speed for the path is kept separately, so the catch-up boost below is applied
        /// to it fresh each update instead of compounding.
        /// </summary>
        public float TargetSpeed { private get; set; }

        public int TargetRadius { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            var dX = self.EarlierX - self.EarliestX;
            var dY = self.EarlierY - self.EarliestY;
            Rad angle = Rad.Direction(0, 0, dX, dY);
            Rad perpendicular = angle + Rad.PiOverTwo;

            // The spawn interval in updates shrinks as the radius grows. Radius 100 gives one
            // explosion every 10 updates; radius 200 gives one every 5.
            int delay = (int) (1000/currentRadius);
            if (TimerCompleted(ref explodeDelay, delay))
            {
                const int OFFSET = 50;
                // The spot is currentRadius minus Utility.Randomize(2 * currentRadius) sideways,
                // and 50 minus Utility.Randomize(100) along the travel direction.
                Vector2 sideways = Geometry.ToVector(currentRadius - Utility.Randomize(currentRadius*2), perpendicular);
                Vector2 upwards = Geometry.ToVector(OFFSET - Utility.Randomize(OFFSET*2), angle);
                explosions.PlaceParticle(self.Pos + sideways + upwards, self.Layer);
            }

            if (TimerCompleted(ref shakeDelay, 30 + Utility.Randomize(120)))
                level.cam.SetWildShake(7, 0.2f, 3);

            if (TimerCompleted(ref soundDelay, 30 + Utility.Randomize(120)))
                AudioManager.PlaySoundPitched("PirateChaseExplosionExplode", "sndExplosionSmall", 0.25f + Utility.Randomize(0.75f), 0, true);

            float distToHero = level.hero.DistanceTo(self);
            // Moves 1.5 times faster while the hero is more than 500 away.
            float speedRatio = distToHero > 500 ? 1.5f : 1;
            movementPath.TargetSpeed = TargetSpeed*speedRatio;
            movementPath.Update(parent);

            // Changes by 1 per update, so a new TargetRadius takes effect gradually.
            currentRadius = Utility.StepTowards(currentRadius, 1, TargetRadius);

            UpdateKillRects(angle, perpendicular);
            UpdateFlash();
        }

        private void UpdateKillRects(Rad angle, Rad perpendicular)
        {
            Vector2 backwards = Geometry.ToVector(-100, angle);
            for (var i = 0; i < killRects.Length; i++)
            {
                Rectangle r = killRects[i];
                // progress runs 0, 0.1, and so on up to 0.9. This spreads the rectangles from the
                // centre out to one side, 100 units behind the sprite. Subtracting 50 centres each
                // 100-wide rectangle on its point.
                float progress = i/((float) killRects.Length);
                Vector2 sideways = Geometry.ToVector(currentRadius*progress, perpendicular);
                Point newPos = (self.Pos + sideways + backwards).AsPoint();
                r.X = newPos.X - 50;
                r.Y = newPos.Y - 50;
                killRects[i] = r;

                if (level.hero.CollidesWith(r))
                    level.heroMove.HurtPlayer(10000);
            }
        }

        private void UpdateFlash()
        {
            flash.X = level.cam.Left();
            flash.Y = level.cam.Top();

            const float MAX_RADIUS = 800;
            const float MIN_ALPHA = 0.0f;
            const float MAX_ALPHA = 0.4f;
            float dist = level.hero.DistanceTo(self);
            // Alpha falls linearly with distance: 0.4 at the sprite, 0.2 at 400 and 0 at 800,
            // before a small random flicker is added.
            float inversedRatio = 1 - dist/MAX_RADIUS;
            float alpha = MIN_ALPHA + (MAX_ALPHA - MIN_ALPHA)*inversedRatio;
            alpha += Utility.Randomize(0.1f) - 0.05f;
            flash.Alpha = alpha;
        }

        private bool TimerCompleted(ref int timer, int newDelay)
        {
            // Counts down on each call, fires once the timer reaches 0, then reloads with
            // newDelay. Timers start at 0, so each one fires on the first active update.
            timer--;
            if (timer <= 0)
            {
                timer = newDelay;
                return true;
            }

            return false;
        }

        private class ChaseExplosion : BaseParticle
        {
            public ChaseExplosion(Level level, TextureSprite self)
                : base(level, self)
            {
                var animator = new LightweightAnimator(level, self, 18, 0.06f, true, false);
                self.AddAnimator(animator);
                self.setOriginMiddle();
                enemyDamage = 20;
                self.UpdateOffscreen = true;
                self.spriteID = GameInfo.UniqueSpriteId;
            }

            public override void Reset()
            {
                base.Reset();
                // The particle is registered as an enemy on every reuse; its enemyDamage is 20.
                level.AddToEnemyList(self);
            }
        }
    }
}
