/*
 * Makes a breakable brick that blocks movement until an explosive bullet hits it. The explosion
 * breaks this brick and every other brick whose collision rectangle overlapped it at load time.
 * Fire and hero spin attacks only make it shake and flash through the reflect shader. The
 * constructor registers the brick and its collision area. LoadAdditionalContent must run after all
 * bricks exist, or the overlap list is incomplete. Break scatters eight small block particles and
 * then destroys the sprite.
 */
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BreakBrick : SpriteAnimator, IShootable
    {
        /// <summary>
        /// Guards Break so that a brick reached both by a direct hit and through a neighbour's list
        /// runs its break only once.
        /// </summary>
        private bool isBroke = false;
        /// <summary>
        /// Frames left of the hit flash: bulletDamage sets it to 7 and Update counts it down.
        /// </summary>
        private int reflectDelay = 0;
        private string eventName;

        private ReflectShader reflectShader;
        private ShakerMovement shakeMove;
        /// <summary>
        /// Filled in LoadAdditionalContent and null until then, so bulletDamage relies on that call
        /// having happened.
        /// </summary>
        private List<BreakBrick> connectedBricks;

        public bool IgnoreAim
        {
            get { return false; }
        }

        public BreakBrick(Level level, TextureSprite self)
            : base(level, self)
        {
            self.SetCollisionDefinition(-3, -3, 49, 39);
            // Gives every unnamed brick its own id by appending the game's unique sprite counter.
            if (self.spriteID.IsNull())
                self.spriteID = "BreakBrick" + GameInfo.UniqueSpriteId;
            // The first defined rectangle is what makes the brick solid in the level collision
            // map; Break removes that same rectangle.
            if (self.definedRectangles != null)
                level.col.AddCollisionArea(self.definedRectangles[0]);

            reflectShader = new ReflectShader(_spriteHandler, self, 0.1f, 0.1f);
            self.Shader = reflectShader;

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            level.AddToEnemyList(self);
            level.AddToInteractors(this);
        }
        /// <summary>
        /// Level-data overload: the first argument names an event that is started when the brick
        /// breaks.
        /// </summary>
        public BreakBrick(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            eventName = args[0];
            AddEvent(eventName);
        }

        public override void LoadAdditionalContent()
        {
            // Collects only direct overlaps with this brick and skips itself. Break does not walk
            // the neighbours' own lists, so an explosion reaches one ring of bricks, not a whole
            // chain.
            var breakBricks = level.GetInteractiveAnimators<BreakBrick>();
            connectedBricks = new List<BreakBrick>();
            foreach(var bb in breakBricks)
            {
                if (bb == this)
                    continue;

                if (bb.self.collisionRect.Intersects(self.collisionRect))
                    connectedBricks.Add(bb);
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // Trace: a hit sets 7, so over the next seven updates Offset climbs by 0.1 each time
            // to 0.7. UseEffect stays true for six of those updates and turns off when the count
            // reaches 0.
            if (reflectDelay > 0)
            {
                --reflectDelay;
                reflectShader.Offset += 0.1f;
                self.UseEffect = reflectDelay > 0;
            }
            base.Update(parent);
        }

        #region IShootable members
        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, Owlboy.GameMovements.BulletMovements.LightweightBullet newBullet = null)
        {
            // Explosives break this brick and its overlapping neighbours and mark the bullet to be
            // destroyed.
            if (bullet.explosiveDamage > 0)
            {
                Break();
                foreach (var bb in connectedBricks)
                    bb.Break();

                bulletCollision = BulletCollisionType.Destroy;
                return;
            }

            var fireDamage = bullet.GetDamage(DamageResistance.Fire);
            // Fire damage or a spin attack only shakes the brick and reflects the bullet. While
            // the brick is still shaking, further hits are ignored. Other bullets leave
            // bulletCollision at its last value.
            if (fireDamage > 0 || bullet.bulletType == BulletType.HeroSpinAttack)
            {
                if (shakeMove.ShakeX() <= 0)
                {
                    shakeMove.SetShake(2, 2);
                    reflectDelay = 7;
                    reflectShader.Offset = 0;
                    bulletCollision = BulletCollisionType.Reflect;
                }
            }
        }
        #endregion

        #region BreakBrick implementation
        private void Break()
        {
            if (!isBroke)
            {
                isBroke = true;
                // The event starts only when the player's game flags do not already hold its name,
                // so an event that has already run is not triggered again.
                if (eventName.IsNotNull() && !level.CurrentPlayerInfo.gameFlags.ContainsKey(eventName))
                    StartEvent(eventName);
                if (self.IsInsideView(level))
                    AudioManager.PlaySound("BreakBrickCrack", "sndCrack");
                if (self.definedRectangles != null)
                    level.col.RemoveCollisionArea(self.definedRectangles[0]);
                // Spawns 2 × 4 = 8 particles from the centre of the collision rectangle. For j =
                // -2, -1, 0, 1 the gravity force is -1, -2, -3, -2, and BrickParticleMovement gets
                // -1.5, -0.5, 0.5, 1.5, so each row spreads symmetrically. Each particle gets a
                // random angle and the highest zOrder.
                for (var i = 0; i < 2; i++)
                {
                    for (var j = -2; j < 2; j++)
                    {
                        TextureSprite particle = new TextureSprite(_spriteHandler, "levels\\level1\\block-small", 15, 14);
                        particle.SpriteRenderer.loadTexture();
                        particle.DestinationRect = new Microsoft.Xna.Framework.Rectangle(0, 0, 15, 14);
                        particle.setOriginBottom();
                        particle.collisionDefinition = new Microsoft.Xna.Framework.Rectangle(-7, -14, 15, 14);
                        particle.X = self.collisionRect.X + self.collisionRect.Width / 2;
                        particle.Y = self.collisionRect.Y + self.collisionRect.Height / 2;
                        particle.zOrder = int.MaxValue;

                        var grav = MovementCreator.CreateGravityMovement(particle, level);
                        particle.AddAnimator(grav);
                        grav.force = -3 + System.Math.Abs(j);

                        BrickParticleMovement brickMove = new BrickParticleMovement(_spriteHandler, grav, particle.X, j + 0.5f);
                        particle.AddAnimator(brickMove);

                        particle.angle = GamedevUtility.Geometry.Rad(GamedevUtility.Utility.Randomize(360));
                        self.Layer.AddSprite(particle);
                    }
                }
                self.destroy();

            }
        }
        #endregion

        #region IEnemy members
        /// <summary>
        /// Bricks take no normal enemy damage; only bulletDamage can break them.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }
        #endregion
    }
}
