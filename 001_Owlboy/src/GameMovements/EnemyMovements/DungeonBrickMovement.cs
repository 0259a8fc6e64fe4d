/*
 * Drives a dungeon brick enemy that can be carried and thrown. It breaks into eight particles on
 * an explosive hit or on a thrown collision, and it shakes and flashes on fire or spin attacks.
 * Either constructor ends in Init, which sets shared enemy fields, numbers the brick from a static
 * counter and attaches a DungeonBrickPickup that calls back into Break. Update keeps the flash
 * running and orders bricks by that number. Break starts an optional event, plays a sound, spawns
 * the particles on currentLayer and destroys the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class DungeonBrickMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Created in Init; DungeonBrickHanging reaches its grav through this field.
        /// </summary>
        protected PickUpItem pickupMove;

        readonly Tile[,] collisionMap;
        CameraMovement camera;
        SpriteList currentLayer = null;
        GameEventHandler gameEvents;
        Option<string> eventName;
        int idNum;
        /// <summary>
        /// Shared by every instance and only ever incremented, so each brick gets a distinct idNum
        /// in creation order.
        /// </summary>
        static int count;

        /// <summary>
        /// Overload that takes its dependencies directly. currentLayer may be null here;
        /// LoadAdditionalContent then takes it from the sprite.
        /// </summary>
        public DungeonBrickMovement(Level level,
            TextureSprite self,
            SpriteHandler spriteHandler,
            Tile[,] collisionMap,
            SpriteList currentLayer,
            CameraMovement camera,
            GameEventHandler gameEvents,
            string eventName)
            : base(spriteHandler, self)
        {
            this.camera = camera; this.currentLayer = currentLayer; this.collisionMap = collisionMap;
            this.gameEvents = gameEvents; this.eventName = eventName;
            Init();
        }
        public DungeonBrickMovement(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            camera = level.cam;
            currentLayer = self.Layer;
            collisionMap = level.collisions;
            gameEvents = level.gameEvents;
            // Optional event from the eventOnBreak argument; without it, Break starts no event.
            eventName = args.GetMaybe<string>("eventOnBreak");

            // Re-centres the origin, then shifts the collision rectangle back by how far the
            // origin moved, so it stays on the same part of the image. For a 48-pixel-wide brick
            // the rectangle starts 6 px in and is 36 px wide and 45 px tall.
            var width = self.DestinationRect.Width;
            var height = self.DestinationRect.Height;
            var oldOrigin = self.origin;
            MoveHelper.SafeSetOriginMiddle(self);
            var originDiff = Utility.AsPoint(self.origin - oldOrigin);
            self.SetCollisionDefinition(new Rectangle(6, -8, width - 12, 45)
                .WithOffset(-originDiff.X, -originDiff.Y));
            var source = new Rectangle(0, 0, width, height);
            source.Inflate(-4, -4);

            // The obstacle box is the collision rectangle with 4 px trimmed off the top and bottom
            // (45 becomes 37 high), moved 10 px down.
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition.WithInflate(0, -4).WithOffset(0, 10);
            self.ObstacleEnabled = true;
            level.AddToEnemyList(self);
            level.AddToObstacleList(self);

            Init();
        }
        public override void LoadAdditionalContent()
        {
            if (currentLayer == null) currentLayer = self.Layer;
            base.LoadAdditionalContent();
        }

        private void Init()
        {
            active = true;
            enemyDamage = 0;
            heroCollisionSoundEffect = "";
            bulletCollision = BulletCollisionType.Reflect;
            health = 1;
            _spriteHandler.AddCustomTexture("levels\\level1\\block-small");
            // idNum is read before count is incremented, so the first brick gets 0 and the second
            // gets 1.
            idNum = count;

            // Try calls AddEvent only when an event name is present.
            eventName.Try(AddEvent);
            sndReflect = "jumpHard";

            ++count;
            // The reflect shader's tick count sets how long a fire hit makes the brick
            // flash.
            reflectShader = new ReflectShader(_spriteHandler, self, 0.1f, 0.1f);
            pickupMove = new DungeonBrickPickup(level, self, this, 0, -10);
            self.AddAnimator(pickupMove);
            (pickupMove as DungeonBrickPickup).grav.active = true;
            IgnoreCollision = false;
            knockBackAmount = 1f;
        }
        /// <summary>
        /// A null bullet skips the checks. In every case the base handler runs afterwards with the
        /// chosen bulletCollision.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, Owlboy.GameMovements.BulletMovements.LightweightBullet newBullet = null) //handle bullet damage
        {
            if (bullet != null)
            {
                // Explosives always destroy the bullet and break the brick.
                if (bullet.explosiveDamage > 0)
                {
                    bulletCollision = BulletCollisionType.Destroy;
                    Break();
                }
                else
                {
                    var hit = false;
                    var fireDamage = bullet.GetDamage(DamageResistance.Fire);
                    // Fire or a spin attack reflects the bullet, starts a 2,2 shake and sets a
                    // flash that lasts the shader's tick count, but only when the brick is not
                    // already shaking. Any other hit, or a hit during the shake, sets Nothing.
                    if (fireDamage > 0 || bullet.bulletType == BulletType.HeroSpinAttack)
                    {
                        if (shakeX <= 0)
                        {
                            bulletCollision = BulletCollisionType.Reflect;
                            SetShakeAmount(2, 2);
                            reflectDelay = reflectShader.Ticks.Value;
                            hit = true;
                        }
                    }
                    if (!hit)
                        bulletCollision = BulletCollisionType.Nothing;
                }

            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }
        /// <summary>
        /// Public so that DungeonBrickPickup can break the brick when it collides after a throw.
        /// </summary>
        public void Break()
        {
            health = 0;
            // The event starts only if its name is not already among the player's game flags.
            if (eventName.HasValue && !level.CurrentPlayerInfo.gameFlags.ContainsKey(eventName.Value))
                eventName.Try(StartEvent);
            if (self.IsInsideView(level))
                AudioManager.PlaySound("DungeonBrickCrack", "sndCrack");
            // Same eight-particle burst as the breakable brick: j = -2..1 gives forces -1, -2, -3,
            // -2 and side values -1.5 to 1.5. Gravity here uses the stored collisionMap and the
            // level's obstacle list.
            for (var i = 0; i < 2; i++)
            {
                for (var j = -2; j < 2; j++)
                {
                    TextureSprite particle = new TextureSprite(_spriteHandler, "levels\\level1\\block-small", 15, 14);
                    particle.SpriteRenderer.loadTexture();
                    particle.DestinationRect = new Rectangle(0, 0, 15, 14);
                    particle.setOriginBottom();
                    particle.collisionDefinition = new Rectangle(-7, -14, 15, 14);
                    particle.X = self.collisionRect.X + self.collisionRect.Width / 2;
                    particle.Y = self.collisionRect.Y + self.collisionRect.Height / 2;
                    particle.zOrder = int.MaxValue;

                    Gravity grav = MovementCreator.CreateGravityMovement(_spriteHandler, particle, collisionMap, level.obstacleList);
                    particle.AddAnimator(grav);
                    grav.force = -3 + System.Math.Abs(j);

                    BrickParticleMovement brickMove = new BrickParticleMovement(_spriteHandler, grav, particle.X, j + 0.5f);
                    particle.AddAnimator(brickMove);

                    particle.angle = Geometry.Rad(Utility.Randomize(360));
                    currentLayer.AddSprite(particle);
                }
            }
            self.destroy();
        }
        #region IUpdateable
        public override void Update(Sprite parent)
        {
            // The flash is advanced before the active check, so it keeps running on an inactive
            // brick.
            UpdateFlashEffect();
            if (!active) return;

            // zOrder counts up from int.MinValue by idNum, so earlier bricks get lower values; for
            // example, idNum 3 gives int.MinValue + 3.
            parent.zOrder = int.MinValue + idNum; //Approximation of the bricks position in the level structure
            base.Update(parent);
        }
        #endregion
    }
}
