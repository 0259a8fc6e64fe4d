/*
 * Spawns parachuting bombs from a pool every 60 updates at x positions taken from three
 * rectangles, and destroys them once they drop below a fourth. Each ParachuteBomb floats down
 * under its parachute and starts a fuse when the hero comes near. Hits push it into Opening, then
 * Falling, which also lights the fuse. The fuse, another hit or the hero closing to within 30 ends
 * in Explode, which plays effects once and destroys the sprite.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ParachuteBombSpawner : SpriteManager
    {
        /// <summary>
        /// Holds 30 reusable ParachuteBomb sprites. While every one of them is active, placing
        /// returns no bomb.
        /// </summary>
        private readonly Pool<ReuseSprite> bombs;
        private readonly Pattern<int> bombPattern;
        /// <summary>
        /// Only the X of each of the first three defined rectangles is kept. The constructor
        /// therefore needs at least four defined rectangles.
        /// </summary>
        private readonly int[] positions;
        private readonly Rectangle insideRect;

        /// <summary>
        /// Starts at 0, so the first Update spawns a bomb at once.
        /// </summary>
        private int delay;

        public ParachuteBombSpawner(Level level, TextureSprite self) : base(level, self)
        {
            positions = self.definedRectangles.Take(3).Select(r => r.X).ToArray();
            insideRect = self.definedRectangles[3];
            // Indexes into positions. The sequence 0, 1, 2, 1 makes the middle lane drop twice as
            // often as either side.
            bombPattern = new Pattern<int>(0, 1, 2, 1);
            bombs = Pool.Populate<ParachuteBomb>(level, 30, "Levels\\Hazards\\sprPirateSmallBomb_43x55", 43, 55);

            // Runs Update once per unit of the rectangle's height, so spawning has already
            // advanced by that many updates when play begins.
            var fastForwardCount = insideRect.Height;
            for (var i = 0; i < fastForwardCount; i++)
                Update(self);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            delay--;
            if (delay <= 0)
            {
                // Each countdown to zero places one bomb at the x of the next pattern index, then
                // rearms the countdown to 60 updates. If no bomb could be placed, the delay still
                // resets.
                var nextPattern = bombPattern.GetNext();
                var x = positions[nextPattern];
                var myBomb = bombs.PlaceParticle(x, self.Y, this);
                if (myBomb.HasValue)
                    myBomb.Value.MustGetAnimator<ParachuteBomb>().Parent = this;
                delay = 60;
            }

            foreach (var item in bombs.ActiveParticles)
            {
                // A bomb whose top passes below the rectangle's bottom is destroyed one update
                // later. Deferring the destroy keeps ActiveParticles unchanged while this loop
                // walks it.
                if (item.RealDestRect.Top > insideRect.Bottom)
                    Delay(1, item.destroy);
            }
        }

        /// <summary>
        /// A pooled bomb with three states. While Parachuting it drifts down and lights its fuse
        /// when the hero comes near. When hit it moves to Opening, which kicks it upward and
        /// backward. After five updates it is Falling, where gravity grows and the fuse is always
        /// lit.
        /// </summary>
        private class ParachuteBomb : BaseParticle
        {
            /// <summary>
            /// Compared against a squared distance: 90 × 90 = 8100, so the hero must be closer than
            /// 90 units.
            /// </summary>
            private const int ExplodeDistanceSquared = 8100;
            private const int ExplodeDistance = 90;

            private readonly TextureSpriteAnimator anims;
            private readonly Pool<ReuseSprite> explosions;

            /// <summary>
            /// Fuse progress from 0 to 1. It rises 0.05 per update, so an unhurried fuse lasts 20
            /// updates.
            /// </summary>
            private float explodeRatio;
            private bool exploding;
            /// <summary>
            /// Lets Explode play its effects only once, even if it is queued several times or
            /// reached from both a hit and the fuse.
            /// </summary>
            private bool exploded;
            /// <summary>
            /// Counts down the Opening state. Falling sets it too, but only Opening reads it.
            /// </summary>
            private int delay;
            private State m_state;

            public ParachuteBomb(Level level, TextureSprite self) : base(level, self)
            {
                // One hit of health; the reaction to bullets is handled in bulletDamage.
                health = 1;
                // Each bomb owns a pool holding a single explosion cloud.
                explosions = Pool.Populate<SteambombExplosionMovement>(level, 1, "Effects\\explosionCloud_104x128_strip18", 104, 128);
                self.Shader = new FullColorShader(_spriteHandler, Color.White);
                // The shader only shows once BeginExplode sets UseEffect. Reset turns it off
                // again.
                self.Shader.LoadEffect();

                anims = self.CreateAnimations(level, 4, true);
                self.DefineAnimation(2, "fall", -1, 0, 0.12f, -1);
                self.DefineAnimation(4, 0, 0, 0.06f, -1, "openParachute");
                self.DefineAnimation(8, "parachute", -1, 0, 0.12f, -1);

                self.setOriginMiddle();
                self.SetCollisionDefinition(-20, -20, 40, 40);
                self.spriteID = "Bomb" + GameInfo.UniqueSpriteId;

                level.AddToEnemyList(self);
            }

            /// <summary>
            /// The setter applies each state's animation, velocity and timers. Assigning a state
            /// again reapplies them, so a second Opening restarts the upward kick and the
            /// five-update delay.
            /// </summary>
            private State CurrentState
            {
                get => m_state;
                set
                {
                    m_state = value;
                    switch (m_state)
                    {
                        case State.Parachuting:
                            bulletCollision = BulletCollisionType.DestroyWithEffect;
                            anims.PlayAnimation("parachute");
                            anims.Reversed = false;
                            velocity.Y = 1.5f;
                            break;
                        case State.Falling:
                            anims.PlayAnimation("fall");
                            anims.Reversed = false;
                            delay = 60;
                            break;
                        case State.Opening:
                            anims.PlayAnimation("openParachute");
                            // The opening animation is played from its last frame backwards, so
                            // the parachute visibly folds up.
                            anims.CurrentFrame = anims.CurrentMaxFrame - 1;
                            anims.Reversed = true;
                            SetShakeAmount(3, 1, true);
                            // Upward kick. The StepTowards calls in Update then pull velocity.Y
                            // from -5 toward 12 by 0.45 per update, taking about 38 updates.
                            velocity.Y = -5f;
                            delay = 5;

                            AudioManager.PlaySound("ParachuteBombOpeningParachute", "sndReflect01", 3f);

                            break;
                    }
                }
            }

            public SpriteManager Parent { get; set; }

            public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
            {
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

                // Bullets only have an effect while bulletCollision is DestroyWithEffect. Entering
                // Parachuting sets that value.
                if (bulletCollision != BulletCollisionType.DestroyWithEffect)
                    return;

                switch (bullet.bulletType)
                {
                    case BulletMovements.BulletType.GeddyBullet:
                        // The first Geddy hit knocks the bomb into Opening, and a second hit
                        // during Opening or Falling detonates it.
                        if (CurrentState == State.Opening || CurrentState == State.Falling)
                            Explode();
                        else
                        {
                            CurrentState = State.Opening;
                            // The bomb is pushed away from the hero. For example, with the hero at
                            // x 100 and the bomb at 150, velocity.X is set to 2, moving the bomb
                            // further right.
                            if (level.hero.X < self.X)
                                velocity.X = 2;
                            else
                                velocity.X = -2;
                        }

                        flashDelay = 7;
                        break;
                    case BulletMovements.BulletType.HeroSpinAttack:
                        // A spin attack only knocks a bomb out of Parachuting and never detonates
                        // it.
                        if (CurrentState != State.Parachuting)
                            break;

                        CurrentState = State.Opening;
                        if (level.hero.X < self.X)
                            velocity.X = 2;
                        else
                            velocity.X = -2;

                        flashDelay = 7;
                        break;
                    case BulletMovements.BulletType.AlphonseShotgunBlast:
                        Explode();
                        break;
                }
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if (!level.CheckEnemyEnabled(self))
                    return;

                switch (CurrentState)
                {
                    case State.Falling:
                        // BeginExplode returns early once the fuse is lit, so calling it on every
                        // Falling update only starts the fuse once.
                        BeginExplode();
                        velocity.Y = Utility.StepTowards(velocity.Y, 0.45f, 12f);
                        UpdatePos();
                        break;
                    case State.Opening:
                        // Once the reversed opening animation ends, the fall animation is shown
                        // for the rest of the Opening delay.
                        if (anims.AnimationPlaying == "openParachute" && anims.AnimationFinished)
                            anims.PlayAnimation("fall");
                        delay--;
                        if (delay <= 0)
                            CurrentState = State.Falling;
                        velocity.Y = Utility.StepTowards(velocity.Y, 0.45f, 12f);
                        UpdatePos();
                        break;
                    case State.Parachuting:
                        if (IsHeroInRange())
                            BeginExplode();
                        UpdatePos();
                        break;
                }

                if (exploding)
                {
                    explodeRatio += 0.05f;
                    // Over the fuse the sprite grows from scale 1 to 1.25, and its green and blue
                    // drop from 255 to 128, tinting it red.
                    var size = Tween.ByFunction(1, 1.25f, explodeRatio, Tween.EaseOutSine);
                    var color = Tween.ByFunction(255, 128, explodeRatio, Tween.EaseOutSine);
                    self.Tint = new Color(255, color, color);
                    self.SetScale(size);
                    // Detonates when the fuse completes or the hero gets within 30. Explode is
                    // queued for the next update, and its exploded flag keeps the effects to one
                    // burst.
                    if (explodeRatio >= 1 || self.DistanceTo(level.hero) < 30)
                        Delay(1, Explode);
                }

                UpdateFlashEffect();
            }

            public override void Reset()
            {
                base.Reset();

                explodeRatio = 0;
                velocity.X = 0;
                self.Tint = Color.White;
                self.SetScale(1);
                self.UseEffect = false;
                self.Visible = true;
                exploding = false;
                exploded = false;

                // Assigned after the other fields, so the parachute animation, the 1.5 fall speed
                // and the bullet reaction are in place when a pooled bomb is reused.
                CurrentState = State.Parachuting;

                // Pooled bombs re-register as enemies each time they are reused.
                level.AddToEnemyList(self);
            }

            private bool IsHeroInRange()
            {
                var distSquared = Geometry.DistanceSquared(ob, level.hero.Pos);
                if (distSquared < ExplodeDistanceSquared)
                    return true;
                return false;
            }

            private void BeginExplode()
            {
                if (exploding)
                    return;
                SetShakeAmount(3, 1, true);
                self.UseEffect = true;
                exploding = true;
            }

            private void Explode()
            {
                if (!exploded)
                {
                    AudioManager.PlaySound("ParachuteBombExplode", "sndExplosionSmall");

                    level.cam.SetWildShake(9, 0.5f, 3);
                    // The cloud is placed 40 units off the bomb's position on Y, on the level's
                    // aboveLayer rather than the bomb's own layer.
                    var newX = ob.WithOffset(0, 40f);
                    var explosion = explosions.PlaceParticle(newX, level.layerDictionary["aboveLayer"]);
                    if (explosion.HasValue)
                    {
                        var item = explosion.Value;
                        item.MustGetAnimator<SteambombExplosionMovement>().Explode(false, true);
                    }

                    for (var i = 0; i < 10; i++)
                    {
                        // Ten small explosions are scattered at random angles, at distances based
                        // on 32 with a random part from Utility.Randomize(16f).
                        var pos = self.Pos + Geometry.ToVector(32f + Utility.Randomize(16f), Geometry.Rad(Utility.Randomize(360)));
                        level.effects.CreateSmallExplosion(pos, level.layerDictionary["aboveLayer"]);
                    }

                    exploded = true;
                    self.Visible = false;
                }
                // Runs even after the bomb has exploded, so every call schedules a destroy 8
                // updates later.
                Delay(8, self.destroy);
            }

            private enum State
            {
                Parachuting,
                Opening,
                Falling,
            }
        }
    }
}
