/*
 * Pirate-encounter behaviours. A homing missile chases the hero; the hero can knock it back with
 * an attack or a roll so that it flies into other enemies, and it explodes on contact or drifts
 * away once its fuel runs out. Background ships bob until a bullet spawned far below brings them
 * down, and their trailing smoke comes from a pooled creator. Builder, gun-tester and cutscene
 * pirates hook into the working-state callbacks of their base classes, and a stash hops when a
 * thrown gun lands in it. Links between sprites, such as no-shoot areas, stashes and named
 * pirates, are resolved in LoadAdditionalContent through level.storedSprites, so the named sprites
 * must be stored by then.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Screens;
using Owlboy.Shaders;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateHomingMissile: BaseEnemyMovement, IResettable
    {
        readonly RoamMovement roam;
        readonly Gravity gravity;
        /// <summary>
        /// Sprite that TryToDamageEnemies spares while parentSafeTime is still running.
        /// </summary>
        public Sprite ParentChopper { get; set; }
        public PirateHomingMissile(Level level, TextureSprite self) : base(level, self)
        {
            health = 1;
            self.AddTextures(level, "bullets\\", "sprMissileNoFuse_42x22_strip12");
            self.CreateAnimations(level, 2, true);
            // Slot 0 is the thrusting look, and SpawnParticles emits exhaust only in this slot.
            // Slot 1 is used while braking and after a deflection; AccelMove switches between the
            // two while keeping the current frame.
            self.DefineAnimation(12, -1, 0, 0.12f);
            self.DefineAnimation(12, -1, 0, 0.12f);
            roam = new RoamMovement(level, self, 2, 90);
            
            // Keeps the missile homing while off screen. AdministerDeath only destroys it once it
            // is out of fuel and outside the view.
            self.UpdateOffscreen = true;
            self.SetCollisionDefinition(-5, -5, 10, 10);
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            // The pivot sits 5 px in from the right edge and halfway down. Deflect moves it to the
            // middle so the tumbling spin turns around the centre.
            self.SetOrigin(self.Width - 5, self.Height / 2);

            gravity = MovementCreator.CreateGravityMovement(self, level);
            gravity.ObstacleList = null;

            fuseSound = new GameCue("missileFuse1");
            knockBackAmount = 0;
            decelTimer = 120;
            // Reset holds all per-flight state, so calling it here leaves a new missile ready to
            // launch with the same values a reused one gets.
            Reset();
        }
        readonly GameCue fuseSound;
        int startTime;
        /// <summary>
        /// Ticks of grace after a launch. While it is above zero the missile blinks, cannot hurt
        /// the hero, spares ParentChopper and never enters the braking turnaround.
        /// </summary>
        int parentSafeTime;
        /// <summary>
        /// Fuel in ticks, 600 per launch. Once it reaches zero OutOfThrust is true, homing stops,
        /// and the missile only coasts until it leaves the view.
        /// </summary>
        int deathDelay;
        int flashDelay;
        protected float acceleration;
        /// <summary>
        /// Radians the velocity direction has swung since the last strong brake. Past 360 degrees
        /// in either direction, TurnAround forces another brake so the missile cannot circle the
        /// hero forever.
        /// </summary>
        float turned;
        bool thrustingLastStep;
        bool isDeflected;
        public void StartSound()
        {
            soundTimer = 10;
        }

        /// <summary>
        /// Fuel also counts as spent while any game event is queued, so missiles stop homing during
        /// scripted events.
        /// </summary>
        private bool OutOfThrust { get => level.gameEvents.isEmpty() == false || deathDelay <= 0; }

        protected Vector2 velocity;
        protected Vector2 pos;

        int blowTimer;
        uint timer;
        /// <summary>
        /// Countdown decremented by every AccelMove call. At zero it forces the braking branch even
        /// without a sharp turn, and a strong brake sets it back to 120.
        /// </summary>
        int decelTimer;
        int soundTimer;
        /// <summary>
        /// Nothing below runs while the missile is inactive, its enemy slot is disabled or a
        /// cutscene plays, so every timer pauses in those states.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active == false || level.CheckEnemyEnabled(parent) == false || level.CutsceneIsPlaying) return;
            if (soundTimer > 0)
            {
                soundTimer--;
            }
            if (parentSafeTime > 0)
            {
                parentSafeTime--;
                // During the grace period, alpha flips between 0 and 1 on every tick where the
                // counter is a multiple of 3. Example: 120 ticks give about 40 flips.
                if (parentSafeTime % 3 == 0)
                {
                    if (self.Alpha > 0)
                    {
                        self.Alpha = 0f;
                    }
                    else
                    {
                        self.Alpha = 1f;
                    }
                }

                // Forces full alpha at the end so the missile cannot stay invisible if the last
                // flip left it at 0.
                if (parentSafeTime <= 0)
                {
                    self.Alpha = 1f;
                }

            }
            // A deflected missile no longer homes. It follows a thrown arc, with X speed easing
            // toward zero, 0.25 px added to Y speed each tick and a 30 degree spin per tick. It
            // blows up after blowTimer runs out or as soon as it hurts an enemy it touches.
            if (isDeflected == true)
            {
                velocity.X = Utility.EaseTowards(velocity.X, 0.01f, 0f);
                velocity.Y += 0.25f;
                pos += velocity;
                self.SetPosition(pos);
                self.angle += Geometry.Rad(30);
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.UseEffect = flashDelay > 0;
                }
                blowTimer--;
                if (blowTimer <= 0)
                {
                    Explode();
                }
                else
                {
                    var chopperSprites = level.enemySearcher.GetCloseSprites(self);
                    foreach (var sprite in chopperSprites)
                    {
                        // Unlike TryToDamageEnemies, this loop does not spare ParentChopper, so a
                        // deflected missile can hit the chopper that fired it.
                        if (sprite != self)
                        {
                            if (sprite.CollidesWith(self))
                            {
                                var animator = sprite.TryGetAnimator<IShootable>();
                                if (animator.HasValue)
                                {
                                    IShootable e = animator.Value;
                                    bool hurt = e.HurtEnemy(1000, "missle", this);
                                    if (hurt)
                                    {
                                        Explode();
                                    }
                                }

                            }

                        }
                    }

                }

            }
            else
            {
                // Move first, so the particles, the hero-contact test and the enemy-contact test
                // all use this tick's position.
                AccelMove();
                PlaceCollisionRect();
                SpawnParticles();
                AdministerDeath();
                TryToDamageEnemies();
                // Low-fuel warning in the last 300 ticks. The flash interval shrinks from 45 to 30
                // below 240, 24 below 180 and 12 below 60. Example: at deathDelay 100 it is 24.
                // Each trigger sets flashDelay to 6, and the decrement in the same tick leaves the
                // effect visible for five ticks.
                if (deathDelay > 0 && deathDelay <= 300)
                {
                    int flashDelayMax = 45;
                    if (deathDelay < 240) flashDelayMax = 30;
                    if (deathDelay < 180) flashDelayMax = 24;
                    if (deathDelay < 60) flashDelayMax = 12;

                    if (level.ticks % flashDelayMax == 0)
                    {
                        flashDelay = 6;
                    }
                }
                if (flashDelay > 0)
                {
                    flashDelay--;
                }
                self.UseEffect = flashDelay > 0;
            }



        }

        /// <summary>
        /// Runs when the hero touches the missile while attacking or rolling. It sends the missile
        /// up and away in the hero's facing direction, adds screen flash, steam, shake and a 7-tick
        /// time stop, and tests enemy contact at once so an enemy already touching is hit on this
        /// tick.
        /// </summary>
        void Deflect()
        {
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
            CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 8, 8, null);
            SetShakeAmount(0, 6);
            self.Animator.setAnimation(1);
            isDeflected = true;
            blowTimer = 45;
            // X speed is 7 plus Utility.Randomize(4), with its sign taken from which way the hero
            // faces.
            if (level.hero.IsFlipped == false)
            {
                velocity.X = 7 + Utility.Randomize(4);
            }
            else
            {
                velocity.X = -(7 + Utility.Randomize(4));
            }
            // Moving the origin would shift where the sprite is drawn. The position is moved by
            // the same amount to keep it still: if the new origin is 16 px left of the old one, X
            // also moves 16 px left.
            Vector2 orig = self.origin;
            self.setOriginMiddle();
            self.X += (int)(self.origin.X - orig.X);
            self.Y += (int)(self.origin.Y - orig.Y);


            velocity.Y = -(6 + Utility.Randomize(2));
            flashDelay = 7;
            AudioManager.PlaySound("PirateHomingMissileDeflect", "crush", 6);
            GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 7));
            TryToDamageEnemies();

        }

        /// <summary>
        /// Hits every IShootable enemy overlapping the missile with 1000 damage and explodes if the
        /// hit is accepted. Meeting ParentChopper during the grace period returns from the whole
        /// method, so any sprites later in the list are not checked that tick.
        /// </summary>
        void TryToDamageEnemies()
        {
            var chopperSprites = level.enemySearcher.GetCloseSprites(self);
            foreach (var sprite in chopperSprites)
            {
                if (sprite == ParentChopper && parentSafeTime > 0)
                {
                    return;
                }
                if (sprite.CollidesWith(self))
                {
                    var animator = sprite.TryGetAnimator<IShootable>();
                    if (animator.HasValue)
                    {
                        IShootable e = animator.Value;
                        bool hurt = e.HurtEnemy(1000, "missle", this);
                        if (hurt)
                        {
                            Explode();
                        }
                    }

                }


            }
        }


        /// <summary>
        /// Hits from Geddy's bullet or Alphonse's shotgun blast detonate the missile at once,
        /// before the base class handles the damage.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (bullet != null)
            {
                if (bullet.GetBulletType == BulletType.GeddyBullet)
                {
                    Explode();
                }
                if (bullet.GetBulletType == BulletType.AlphonseShotgunBlast)
                {
                    Explode();
                }
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Restores launch state so the same missile object can be fired again. It points the roam
        /// helper at 90 degrees, clears speed and gravity, and refills fuel and the grace period.
        /// It also gives a first-thrust delay of 20 plus Utility.Randomize(40) ticks and puts the
        /// missile back on the enemy list. A spriteID is generated only when none is set, so an
        /// existing ID survives reuse.
        /// </summary>
        public virtual void Reset()
        {
            isDeflected = false;
            decelTimer = 120;
            self.Animator.setAnimation(0);
            pos = self.Pos;
            gravity.force = 0f;
            velocity = Vector2.Zero;
            roam.CurrentAngle = 90;
            roam.TargetAngle = 90;
            roam.CurrentSpeed = 2f;
            roam.TargetSpeed = 2f;
            roam.TurnSpeed = 0.01f;
            startTime = 20 + Utility.Randomize(40);
            parentSafeTime = 120;
            pos = self.Pos;
            acceleration = 0.6f;
            deathDelay = 600;
            if (Utility.IsNull(self.spriteID))
            {
                self.spriteID = "missile" + GameInfo.UniqueSpriteId;
            }
            self.UpdateOffscreen = true;
            self.AddToEnemyList(level);


        }
        void PlaceCollisionRect()
        {
        }
        /// <summary>
        /// Puffs small smoke 16 px behind the sprite's facing, and only while the thrusting
        /// animation (slot 0) is shown.
        /// </summary>
        void SpawnParticles()
        {
            if (self.Animator.CurrentAnimation == 0)
            {
                Vector2 exhaustPoint = self.Pos + Geometry.ToVector(16, self.angle + Geometry.Rad(180));
                level.effects.CreateSmallSmoke(exhaustPoint, self.Layer);
            }
        }

        /// <summary>
        /// Steers the missile in one of two regimes each tick. Braking, chosen by TurnAround or an
        /// expired decelTimer, pushes against the current velocity. Cruising adds a small constant
        /// drift plus, when fuel allows, acceleration toward the hero's collision centre. Speed is
        /// then capped, the fuse pitch follows speed, and the turn made this tick is added to
        /// turned.
        /// </summary>
        void AccelMove()
        {

            var velAngle = Geometry.GetAngle(velocity);

            Point heroCenter = level.hero.collisionRect.Center;
            float angle2Hero = Geometry.PointDirection(self.Position, heroCenter);

            float relativeTurn = Geometry.TurnDistance(Geometry.GetAngle(velocity), angle2Hero);
            decelTimer--;
            if (TurnAround(relativeTurn) || decelTimer <= 0)
            {
                float heroDist = Geometry.PointDistance(self.Center, heroCenter);
                float maxDist = 600;
                // How far inside 600 px the hero is, floored at zero. Example: hero 150 px away
                // gives 450, and 500 px away gives 100.
                int inverseDist = Math.Max(0, (int)(maxDist - heroDist));

                float angle = Geometry.GetAngle(velocity) + Geometry.Rad(180);
                float thrust = 0f;
                thrustingLastStep = false;

                if (self.Animator.CurrentAnimation == 0)
                {
                    self.Animator.setAnimation(1, true, self.Animator.CurrentFrame);
                }
                // A hero closer than 200 px (inverseDist above 400) gets only a feather brake of
                // 0.01. Farther away the brake is 0.5 and resets the turn tally and decelTimer,
                // which ends the forced-brake cycle.
                if (inverseDist > 400)
                {
                    thrust = 0.01f;
                }
                else
                {
                    thrust = 0.5f;
                    turned = 0;
                    decelTimer = 120;
                }
                var accel = Geometry.ToVector(thrust, angle);

                self.angle = angle2Hero;
                velocity += accel;
            }

            else
            {

                if (self.Animator.CurrentAnimation == 1)
                {
                    self.Animator.setAnimation(0, true, self.Animator.CurrentFrame);
                }
                // A constant 0.09 drift at 90 degrees is added on every cruising tick, whether or
                // not the missile has fuel.
                Vector2 dif = Geometry.ToVector(0.09f, Geometry.Rad(90));
                if (OutOfThrust == false)
                {
                    // No homing thrust until the random launch delay (decremented in
                    // AdministerDeath) reaches zero, so missiles fired together spread out.
                    if (startTime == 0)
                    {
                        dif += Geometry.ToVector(acceleration, angle2Hero);
                        // The burst sprite appears only on the first tick of a thrust run, and
                        // thrustingLastStep stays true until braking or fuel loss clears it.
                        if (thrustingLastStep == false)
                        {
                            var smoke = TextureSprite.CreateSprite(level, "Effects\\Dust\\burst_57x81_strip17", 57, 81, self.X, self.Y, self.Layer);
                            smoke.SetOrigin(smoke.Width, smoke.Height / 2);
                            smoke.angle = self.angle;
                            var animator = new LightweightAnimator(level, smoke, 17, 0.06f, true);
                            smoke.AddAnimator(animator);
                        }
                        thrustingLastStep = true;
                    }
                    self.angle = angle2Hero;
                }
                else
                {

                    // Without fuel, the sprite turns a twentieth of the remaining gap per tick
                    // toward its direction of travel, so it visibly noses over as it drifts.
                    var angle = Geometry.GetAngle(velocity);
                    var turnDist = Geometry.TurnDistance(self.angle, angle);
                    self.angle += (turnDist / 20);
                    thrustingLastStep = false;
                }
                velocity += dif;
            }

            // Caps speed while keeping direction. Example: velocity (6, 8) has length 10 and
            // becomes (4.8, 6.4).
            const int maxSpeed = 8;
            if (velocity.Length() > maxSpeed)
            {
                var direction = Geometry.ToAngle(velocity);
                velocity = Geometry.ToVector(maxSpeed, direction);

            }

            if (fuseSound.IsPlaying())
            {
                // Pitch follows speed divided by 6, so the 8 px cap gives about 1.33.
                float val = velocity.Length() / 6;
                fuseSound.SetPitch(val);
            }
            pos += velocity;
            self.SetPosition(pos);
            var newVelAngle = Geometry.GetAngle(velocity);
            turned += Geometry.TurnDistance(velAngle, newVelAngle);
        }

        /// <summary>
        /// Braking is called for when the hero is more than 135 degrees off the current heading or
        /// the missile has swung through over a full turn. Both cases require fuel left and the
        /// grace period over.
        /// </summary>
        protected virtual bool TurnAround(float turnDist) => (Utility.Abs(turnDist) > Geometry.Rad(135) || Utility.Abs(turned) > (float)new Deg(360).Rad) && OutOfThrust == false && parentSafeTime == 0;

        /// <summary>
        /// Counts fuel down and handles contact with the hero. An empty missile sheds dust every 5
        /// ticks and is destroyed only once outside the view. Touching the hero deflects the
        /// missile if the hero is attacking or rolling. Otherwise it explodes and deals 25 damage,
        /// but only after the grace period; during it, plain contact does nothing.
        /// </summary>
        void AdministerDeath()
        {
            deathDelay--;
            if (deathDelay <= 0)
            {
                if (level.ticks % 5 == 0)
                {
                    level.effects.CreateDustEffect(self.X, self.Y, 1, self.Layer);
                }
                if (self.IsInsideView(level) == false)
                {
                    self.destroy();
                }
            }
            if (isDeflected == false)
            {
                if (self.CollidesWith(level.hero))
                {
                    if (level.heroMove.attackAnimationActive || level.heroMove.IsRolling)
                    {
                        Deflect();
                    }
                    else if (parentSafeTime <= 0)
                    {
                        Explode();
                        level.heroMove.HurtPlayer(25, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
                    }

                }
            }
            if (startTime > 0)
            {
                startTime--;
            }
        }

        /// <summary>
        /// Shakes the camera, plays the blast, then deals 1000 damage to every other IShootable
        /// whose centre is under 128 px away. Candidates come from a 128 px square centred on the
        /// missile. Ends by destroying the sprite, which also runs OnDestroy.
        /// </summary>
        public void Explode()
        {
            level.cam.SetWildShake(12, 0.25f, 3);
            AudioManager.PlaySound("PirateHomingMissileExplode", "sndExplosionSmall");
            level.effects.CreateExplosionCloud(self.Pos, level.spriteLayer);
            level.effects.CreateHitLines(self.X, self.Y, 4);
            fuseSound.Stop();
            Rectangle boundsExplosion = new Rectangle(self.Center.X - 64, self.Center.Y - 64, 128, 128);

            var enemies = level.enemySearcher.GetCloseSprites(boundsExplosion);
            foreach (var enemy in enemies)
            {
                if (enemy != self)
                {
                    var distance = Geometry.PointDistance(self.CenterPos, enemy.CenterPos);
                    if (distance < 128)
                    {
                        var movement = enemy.TryGetAnimator<IShootable>();
                        if (movement.HasValue)
                        {
                            movement.Value.HurtEnemy(1000, "explode", this);
                        }
                    }
                }
            }
            self.destroy();
        }
        public override void OnDestroy(Sprite parent)
        {
            // Stops the fuse here too, so a missile removed without exploding does not leave its
            // loop sound playing.
            fuseSound.Stop();
            base.OnDestroy(parent);
        }



    }
    /// <summary>
    /// Spawns pre-scaled background ships. Each argument has the form "layer:count:texture". The
    /// layer name must be a key of level.layerDictionary, and the texture is looked up under the
    /// ScaledShips folder.
    /// </summary>
    public class BackgroundShipManager : SpriteAnimator
    {
        string[] args;
        public BackgroundShipManager(Level level, TextureSprite self, string[] args):base(level,self)
        {
            this.args = args;
        }

        public override void LoadAdditionalContent()
        {
            foreach(var item in args)
            {
                var itemSplit = item.Split(':');
                var layerName = itemSplit[0];
                var count = Parse.AsInt(itemSplit[1]);
                var textureString = itemSplit[2];
                var texturePath = "Levels\\AdventAttack\\ScaledShips\\" + textureString;
                var layer = level.layerDictionary[layerName];
                for(var x = 0; x < count; x++)
                {
                    var ship = TextureSprite.CreateSprite(level, texturePath, 40, 34, layer);
                    // Ships start at X -50 plus Utility.Randomize(500) and Y 850 plus
                    // Utility.Randomize(250).
                    var initialX = -50 + Utility.Randomize(500);
                    var initialY = 850 + Utility.Randomize(250);
                    
                    ship.SetPosition(initialX, initialY);
                    ship.AddAnimator(new BackgroundShipPreScaled(level, ship));
                }
            }
        }
    }
    /// <summary>
    /// A background ship that bobs in place until the hero enters its first defined rectangle. That
    /// calls in a bullet from below; when the bullet arrives, the ship explodes and drifts away
    /// trailing smoke.
    /// </summary>
    public class BackgroundShipPreScaled : SpriteAnimator
    {
        bool shotDown = false;
        /// <summary>
        /// Bullet currently flying toward the ship. Its own position and step are kept in bulletPos
        /// and bulletMove.
        /// </summary>
        Option<TextureSprite> approachingBullet;
        Vector2 bulletPos;
        Vector2 bulletMove;
        float sinStep;
        
        /// <summary>
        /// Resting position. Bobbing writes only self.Y, so pos stays fixed until the ship is shot
        /// down, and the bullet's hit test measures against pos.
        /// </summary>
        Vector2 pos;
        Vector2 velocity;
        readonly SmokeCreator smokeCreator;
        public BackgroundShipPreScaled(Level level, TextureSprite self):base(level,self)
        {
            self.SetOrigin(self.DestinationRect.Width / 2, self.DestinationRect.Height / 2);
            pos = self.Pos;
            smokeCreator = SmokeCreator.GetOrNew(level);
            self.Layer.UpdateSpritesOffscreen = true;
            self.Layer.sortList = true;
            self.zOrder = 464654656;
            // A random starting phase so ships on the same layer do not bob in unison.
            sinStep = Utility.Randomize(100);
        }

        /// <summary>
        /// Starts a bullet 1200 px below the ship, with a random sideways offset of
        /// Utility.Randomize(1200) minus 600. It flies in a straight line at 7 px per tick along
        /// the direction to the ship at launch. It does nothing while a bullet is already in
        /// flight.
        /// </summary>
        public void ShootDown()
        {
            if(approachingBullet.HasValue == false)
            {
                var shotDownX = self.X - 600 + Utility.Randomize(1200);
                var shotDownY = self.Y + 1200;
                approachingBullet = TextureSprite.CreateSprite(level, "Levels\\Advent\\sprAdventBulletSmallest_6x12", 6, 12, shotDownX, shotDownY, self.Layer);
                
                bulletPos = approachingBullet.Value.Pos;

                var bulletDirection = GeometryExtensions.PointDirection(approachingBullet.Value, self);
                bulletMove = Geometry.ToVector(7, bulletDirection);

                // The bullet art is turned 120 degrees past its travel direction so the sprite
                // lines up with its path.
                approachingBullet.Value.angle = Geometry.Rad(120) + bulletDirection;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active == false) return;
            var hero = level.hero;

            if(self.definedRectangles != null)
            {
                if (self.definedRectangles[0].Intersects(hero.collisionRect))
                {
                    ShootDown();
                }
            }
            
            if(shotDown == false)
            {
                // Bobs 2 px above and below the resting Y. The phase advances 0.02 per tick, so
                // one full bob takes about 314 ticks.
                var displaceY = pos.Y + (float)Math.Sin(sinStep) * 2;
                self.Y = (int)(displaceY);
                sinStep += 0.02f;

            }else
            {
                // After the hit, velocity moves each axis 0.005 per tick toward (-0.1, 0.2) for a
                // slow sinking drift. The hull turns 0.004 rad per tick toward the direction
                // opposite its travel, and smoke puffs out every 20 ticks.
                var velocityAngle = Geometry.GetAngle(velocity) - Geometry.Rad(180);
                velocity = Utility.StepTowards(velocity, 0.005f, 0.005f, new Vector2(-0.1f, 0.2f));
                pos += velocity;
                self.SetPosition(pos);

                self.angle = Utility.StepTowards(self.angle, 0.004f, velocityAngle);

                if (level.ticks % 20 == 0)
                {
                    CreateDust();
                }
            }

            if(approachingBullet.HasValue)
            {
                var bullet = approachingBullet.Value;
                bulletPos += bulletMove;
                bullet.SetPosition(bulletPos);
                // Squared distance, so 100 means the bullet is within 10 px of the resting
                // position.
                var distance = Geometry.DistanceSquared(bulletPos, pos);
                if (distance < 100)
                {
                    bullet.destroy();
                    approachingBullet = null;
                    shotDown = true;
                    level.effects.CreateExplosionEffect(self.X, self.Y, self.Layer);
                }
            }
        }

        void CreateDust()
        {
            // PutSpriteOnLayer can come back empty, and then no smoke is made this time.
            var smoke = smokeCreator.PutSpriteOnLayer(self.X + 5, self.Y - 10, self.Layer);
            if(smoke.HasValue)
            {
                var smokeSprite = smoke.Value;
                smokeSprite.SetSpeedAndAngle(velocity.Length(), new Rad(Geometry.GetAngle(velocity)));
                smokeSprite.self.SetScale(0.5f);
            }
        }
    }
    /// <summary>
    /// Pooled smoke puff. After Place it holds its first frame, slows toward rest and rises, and
    /// only after 90 ticks starts its 9-frame animation. On destruction it hands itself back to its
    /// creator.
    /// </summary>
    public class Smoke : SpriteAnimator, IRecycler
    {
        SmokeCreator creator;
        Vector2 velocity;
        Vector2 pos;
        LightweightAnimator anim;
        public Smoke(Level level, TextureSprite self, SmokeCreator creator) : base(level,self)
        {
            this.creator = creator;
            self.zOrder = 1000;
            anim = new LightweightAnimator(level, self, 9, 0.16f);
            self.AddAnimator(anim);
        }

        /// <summary>
        /// Resets a puff for reuse. The position is read from the sprite, so the sprite must
        /// already sit where the puff should start.
        /// </summary>
        public void Place()
        {
            velocity = Vector2.Zero;
            anim.CurrentFrame = 0;
            anim.active = false;
            pos = self.Pos;
            timer = 0;
        }

        int timer;

        /// <summary>
        /// Sets the starting drift. Call it after Place, because Place clears velocity.
        /// </summary>
        public void SetSpeedAndAngle(float speed, Rad angle)
        {
            velocity = Geometry.ToVector(speed, angle);
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Each axis decays 0.002 per tick toward zero while Y gains a steady -0.006 lift, with
            // upward speed capped at 1 px per tick.
            velocity = Utility.StepTowards(velocity, 0.002f, 0.002f, Vector2.Zero);
            velocity.Y -= 0.006f;
            velocity.Y = Math.Max(-1, velocity.Y);
            
            pos += velocity;
            self.SetPosition(pos);
            timer++;
            if(timer > 90)
            {
                anim.active = true;
            }
        }

        public void Requeue()
        {
            creator.Requeue(this);
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }
    }
    /// <summary>
    /// Creates and recycles Smoke puffs on 55 by 55 sprites with the molt-fire texture.
    /// </summary>
    public class SmokeCreator : OldEffectCreator<Smoke>
    {
        public SmokeCreator(Level level) : base(level)
        {
        }

        /// <summary>
        /// Builds a new creator on every call and initialises it through Init; it does not look up
        /// an existing one.
        /// </summary>
        public static SmokeCreator GetOrNew(Level level)
        {
            var creator = new SmokeCreator(level);
            creator = (SmokeCreator)Init(creator, "Levels\\Level2\\molt-fire", 55, 55, 20);
            return creator;
        }

        /// <summary>
        /// Each pooled sprite gets a Smoke animator that points back to this creator, which is how
        /// OnDestroy can requeue it.
        /// </summary>
        protected override Smoke PremakeParticle()
        {
            var sprite = GetTextureSprite();
            var smoke = new Smoke(level, sprite, this);
            sprite.AddAnimator(smoke);
            return smoke;
        }
    }
    /// <summary>
    /// A pirate minion that just plays its "work" loop. The working callbacks do nothing, and it
    /// ignores webs and all damage.
    /// </summary>
    public class BuilderPirate : BusyPirate
    {
        public BuilderPirate(Level level, TextureSprite self) : base(level, self)
        {
            // Replaces the base texture and its animator, then redefines nine slots. Only the
            // "work" slot, where PlayAnimation starts, differs from the rest.
            this.self.SetNewTexture(100, 100, "Levels\\DungeonPirate\\sprPirateMinion_100x100");
            this.self.RemoveAnimator<TextureSpriteAnimator>();
            this.self.CreateAnimations(level, 9, true);
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            //work animation
            this.self.DefineAnimation(7, -1, 0, 0.12f, -1, "work");
            this.self.DefineAnimation(0, -1, 0, 0.12f);
            self.Animator.PlayAnimation("work", false, 0);
        }

        protected override void StartedWorking()
        {
        }

        protected override void UpdateWorking()
        {

        }

        protected override bool VulnerableToWebs()
        {
            return false;
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            //the working work lad is invulnerable
            return false;
        }
    }
    /// <summary>
    /// Registers each of its defined rectangles as a no-shoot area on the pirate named by its first
    /// unnamed argument. That pirate must be in level.storedSprites with a PirateMinionMovement.
    /// Without the argument it does nothing.
    /// </summary>
    public class DontShootArea : SpriteAnimator
    {
        readonly Option<string> pirateName;
        public DontShootArea(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            pirateName = args.UnnamedArgs.GetMaybe(0);
        }

        public override void LoadAdditionalContent()
        {
            if(pirateName.HasValue)
            {
                var pirateSprite = level.storedSprites[pirateName.Value];
                foreach(var rect in self.definedRectangles)
                {
                    var pirateSpriteAnimator = pirateSprite.MustGetAnimator<PirateMinionMovement>();
                    pirateSpriteAnimator.AddDontShootRect(rect);
                }
            }
        }
    }


    /// <summary>
    /// A stash that hops when an item lands in it. height is still zero when the constructor runs,
    /// so the hop always goes from 0 to 10.
    /// </summary>
    public class GunStash : SpriteAnimator
    {
        float ratio;
        int height;
        int maxHeight;

        public GunStash(Level level, TextureSprite self) : base(level, self)
        {
            maxHeight = height + 10;
            ratio = 1;
        }

        /// <summary>
        /// Restarts the hop by setting the tween ratio back to 0.
        /// </summary>
        public void StashItem(TextureSprite item)
        {
            ratio = 0f;
        }

        public bool CheckIntersect(TextureSprite item)
        {
            return self.CollidesWith(item);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(active == false){
                return;
            }
            // The ratio climbs 0.02 per tick and is clamped at 1, so a hop lasts 50 ticks. The Hop
            // tween between height and maxHeight sets the drawn height; 25 ticks after a stash the
            // ratio is 0.5.
            ratio += 0.02f;
            ratio = Utility.Clamp(ratio, 0f, 1f);
            var newHeight = Tween.ByFunction(height, maxHeight, ratio, Tween.Hop);
            self.SetDestinationRectHeight((int)newHeight);
        }
    }
    /// <summary>
    /// A gun-testing pirate. In its working state it repeatedly fires or misfires, and it owns a
    /// hidden gun sprite that can be thrown toward an optional named stash.
    /// </summary>
    public class GunTesterPirate : SuperGunPirate
    {
        readonly TextureSprite discarded;
        DiscardedGun gunMove;
        Option<GunStash> stash;
        Option<string> stashName;
        int timer;
        enum WorkState
        {
            Shooting,
            Reloading,
        }

        WorkState m_state;
        /// <summary>
        /// Setting SubState here runs only the Shooting branch of its setter, which does not touch
        /// gunMove. Reloading needs gunMove, so it can only be entered after LoadAdditionalContent.
        /// </summary>
        public GunTesterPirate(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            stashName = args.GetMaybe<string>("stash");
            discarded = CreateDiscardedGun();
            SubState = WorkState.Shooting;
        }


        /// <summary>
        /// Resolves the optional "stash" sprite by name and attaches the discarded gun's movement,
        /// passing the stash or an empty option.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            if (stashName.HasValue)
            {
                var stashSprite = stashName.Value;
                var stashSpriteObject = level.storedSprites[stashSprite];
                this.stash = stashSpriteObject.MustGetAnimator<GunStash>();
            }
            gunMove = new DiscardedGun(level, discarded, stash);
            discarded.AddAnimator(gunMove);
        }

        /// <summary>
        /// The setter also starts the state. Shooting resets the 60-tick timer and plays
        /// "idlenoarm"; Reloading throws the gun at speed 4 and waits 60 ticks.
        /// </summary>
        WorkState SubState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case WorkState.Shooting:
                        timer = 60;
                        self.Animator.PlayAnimation("idlenoarm", false, 0);
                        break;
                    case WorkState.Reloading:
                        // -45 degrees when flipped and -135 degrees otherwise, so the throw goes
                        // upward to one side.
                        var angle = self.IsFlipped ? -Geometry.Rad(45) : -Geometry.Rad(135);
                        gunMove.velocity = Geometry.ToVector(4, angle);
                        timer = 60;
                        break;
                }
            }
        }

        protected override void StartedWorking()
        {
            gun.Visible = true;
            gun.angle = 0;
            gun.SetPosition(self.X, self.Y - 60);


        }

        /// <summary>
        /// While Shooting, the gun is aimed at a point 80 px ahead. Every 60 ticks it fires when
        /// Utility.Randomize(1f) is above 0.3 and misfires otherwise. Reloading returns to Shooting
        /// once the timer drops below zero, 61 ticks after it started.
        /// </summary>
        protected override void UpdateWorking()
        {
            switch (SubState)
            {
                case WorkState.Shooting:
                    var gunX = self.IsFlipped ? self.X + 80 : self.X - 80;
                    PositionAndAimGun(gun, new Point(gunX, gun.Y));
                    timer--;
                    if (timer <= 0)
                    {
                        if (Utility.Randomize(1f) > 0.3f)
                        {
                            Shoot();
                        }
                        else
                        {
                            Misfire();
                        }
                        timer = 60;
                    }
                    break;
                case WorkState.Reloading:
                    timer--;
                    if (timer < 0)
                    {
                        SubState = WorkState.Shooting;
                    }
                    break;

            }
        }

        /// <summary>
        /// Plays the first animation and puffs half-size landing dust 40 px along the gun's barrel,
        /// turned 90 degrees from it. CreateLandingDust may return null, and then no dust appears.
        /// </summary>
        void Misfire()
        {
            self.Animator.PlayAnimation(0);
            Vector2 pixieDustSpot = gun.Pos;
            pixieDustSpot += Geometry.ToVector(40, gun.angle);
            var smokeEffect = level.effects.CreateLandingDust((int)pixieDustSpot.X, (int)pixieDustSpot.Y, gun.Layer);
            if(smokeEffect != null)
            {
                smokeEffect.angle = gun.angle + Geometry.Rad(90);
                smokeEffect.SetScale(0.5f);
            }
        }

        /// <summary>
        /// Created hidden at the pirate's position. The origin (58, 25) sets the point it rotates
        /// around.
        /// </summary>
        TextureSprite CreateDiscardedGun()
        {
            var result = TextureSprite.CreateSprite(level, "Enemies\\PirateMinionGunner\\spr_PirateMinionGunnerGun_61x40_strip6", 61, 40, self.X, self.Y, self.Layer);
            result.Visible = false;
            result.zOrder = -1;
            result.origin = new Vector2(58, 25);
            return result;
        }

        /// <summary>
        /// The thrown gun. Until it is picked up or thrown again it falls under 0.16 px per tick of
        /// gravity while spinning, and it vanishes into the stash if it touches one. Once held, it
        /// shows the shoot tooltip and fires pooled pirate bullets while X is pressed.
        /// </summary>
        class DiscardedGun : PickUpItem
        {
            readonly Pool<ReuseSprite> bullets;
            readonly Option<GunStash> stash;
            public Vector2 velocity;
            public Rad rotateSpeed;

            Vector2 pos;
            public DiscardedGun(Level level, TextureSprite self, Option<GunStash> stash) : base(level, self)
            {
                this.stash = stash;
                // At most six bullets exist at once. When the pool is empty, PlaceParticle returns
                // none and Shoot does nothing.
                bullets = Pool.Populate<PirateBullet>(level, 6, Sprites.PirateBullet);
                this.pos = self.Pos;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (active == false) return;
                if (IsPickedUp == false && thrown == false)
                {
                    velocity.Y += 0.16f;
                    pos += velocity;
                    self.angle += (float)rotateSpeed;
                    self.SetPosition(pos);
                    if (stash.HasValue)
                    {
                        var stashItem = stash.Value;
                        if (stashItem.CheckIntersect(self))
                        {
                            // Triggers the stash hop, then removes the gun for good.
                            stashItem.StashItem(self);
                            self.destroy();
                        }
                    }
                }else if (IsPickedUp)
                {
                    level.guiUpdater.SetSpecialActionTooltip("shoot");
                    if(Input.State.X)
                    {
                        Shoot();
                    }
                }
            }
            void Shoot()
            {
                var bullet = bullets.PlaceParticle(self.Pos, self.Layer);
                if (bullet.HasValue)
                {
                    var bulletSprite = bullet.Value;
                    // Fires straight along the gun's facing at speed 14, to the left when the
                    // sprite is flipped.
                    Rad newAngle = self.IsFlipped ? Rad.Pi : new Rad(0);
                    bulletSprite.MustGetAnimator<PirateBullet>().SetAngle(14f, newAngle);
                }
            }
        }
    }

    /// <summary>
    /// A pirate driven by scripted calls. It starts with its gun hidden, holds the last bow pose,
    /// and during "run" keeps the gun above its head pointing straight ahead.
    /// </summary>
    public class CutscenePirate: BusyPirate
    {
        public CutscenePirate(Level level, TextureSprite self) : base(level, self)
        {
            gun.Visible = false;
        }

        protected override void StartedWorking()
        {
            self.Animator.PlayAnimation(0);
        }

        protected override void UpdateWorking()
        {
            // Freezing on frame 7 holds the bow until Rise clears FreezeFrame.
            if(self.Animator.AnimationPlaying == "bow" && self.Animator.CurrentFrame == 7)
            {
                self.Animator.FreezeFrame = 7;
            }
            if (self.Animator.AnimationPlaying == "run")
            {
                gun.X = self.X;
                gun.Y = self.Y - 60;
                Vector2 targetPosition = new Vector2(self.IsFlipped ? gun.X + 100 : gun.X - 100, gun.Y);
                Rad angle = Rad.Direction(gun.X, gun.Y, targetPosition.X, targetPosition.Y);



                // Over ±90 degrees from the wrapped angle, the gun points left, so it is mirrored
                // on both axes and pivots on its left edge so the art stays upright.
                float gunAngle = angle.Wrapped;

                bool flipped = gunAngle < -Geometry.Rad(90) || gunAngle > Geometry.Rad(90);

                gun.flipped = flipped ? SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically : SpriteEffects.FlipHorizontally;
                gun.origin = new Vector2(flipped ? 0 : gun.Width, gun.Height / 2);

                // The angle is kept at most 50 degrees when the pirate faces one way and at least
                // 130 degrees when it faces the other.
                if(self.IsFlipped)
                {
                    if (angle > Rad.FromDeg(50f))
                    {
                        angle = Rad.FromDeg(50f); ;
                    }
                }else
                {
                    if (angle < Rad.FromDeg(130f))
                    {
                        angle = Rad.FromDeg(130f); ;
                    }
                }
                gun.angle = (float)angle;
            }
        }

        /// <summary>
        /// Returns the pirate to the working state with its idle animation, so UpdateWorking runs
        /// again.
        /// </summary>
        public void Idle()
        {
            self.Animator.PlayAnimation("idle");
            CurrentState = State.Working;
        }

        public void Rise()
        {
            self.Animator.FreezeFrame = -1;
        }
    }
}
