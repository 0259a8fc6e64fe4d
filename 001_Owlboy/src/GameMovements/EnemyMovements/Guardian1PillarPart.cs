/*
 * Extends BreakablePillar for the Guardian1 fight with a second, flying-off state. The constructor
 * re-centres the sprite's origin and shifts the collision definition and the first obstacle
 * rectangle by the same amount, then rebuilds the gravity detectors. LoadAdditionalContent must
 * run before any rubble is made, because it fills the rubble layers and finds the stored Guardian1
 * sprite. In Normal state the base pillar update runs. Setting the state to Whacked turns off
 * obstacle collision, shakes the pillar and launches it, after which Update moves it with gravity,
 * drag and spin while flashing it white.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.Shaders;

    public class Guardian1PillarPart : BreakablePillar
    {
        private enum State
        {
            Normal,
            Whacked
        }

        /// <summary>
        /// Both fields take the same owlRubble pool; they differ only in how CreateRubbleParticle
        /// prepares each piece.
        /// </summary>
        private readonly Pool<ReuseSprite> guardianRubble;
        private readonly Pool<ReuseSprite> slowRubble;

        private SpriteList[] rubbleLayers;
        private SpriteList backLayer;

        private Sprite guardian;

        private Vector2 vel;

        private Vector2 pos;
        private Rad rotateSpeed;

        private State m_state;

        public Guardian1PillarPart(Level level, TextureSprite self)
            : base(level, self)
        {
            this.guardianRubble = level.sharedPools.GetNamedPool("owlRubble");
            this.slowRubble = level.sharedPools.GetNamedPool("owlRubble");

            // Records the origin before and after centring, and the integer difference offsets the
            // boxes. For example, an origin moving from (0,0) to (16,24) moves a collision box at
            // (-4,-10) to (-20,-34). Fractions are truncated by the casts.
            float originX = self.origin.X;
            float originY = self.origin.Y;
            MoveHelper.SafeSetOriginMiddle(self);
            float newOriginX = self.origin.X;
            float newOriginY = self.origin.Y;
            int originDiffX = (int)(newOriginX - originX);
            int originDiffY = (int)(newOriginY - originY);
            Rectangle collisionDefinition = self.collisionDefinition;
            // Read before either box is rewritten; only obstacle rectangle 0 is shifted.
            Rectangle rect = self.ObstacleCollisionList[0];
            self.SetCollisionDefinition(collisionDefinition.X - originDiffX, collisionDefinition.Y - originDiffY, collisionDefinition.Width, collisionDefinition.Height);
            self.ObstacleCollisionList[0] = new Rectangle(rect.X - originDiffX, rect.Y - originDiffY, rect.Width, rect.Height);

            // Rebuilt after the shift so the detectors use the new origin and collision box.
            var gravityAnim = self.MustGetAnimator<Gravity>();
            gravityAnim.RecalculateDetectors(self);

            // White full-colour shader, shown only while Update sets UseEffect in the Whacked
            // state.
            self.Shader = new FullColorShader(this._spriteHandler, Color.White);
            this.CurrentState = State.Normal;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            var fore = this.level.layerDictionary["aboveParticles"];

            this.backLayer = this.level.layerDictionary["backParticles"];
            this.rubbleLayers = new[] { backLayer, fore };
            this.guardian = this.level.storedSprites["Guardian1"];
        }

        /// <summary>
        /// The setter has side effects: entering Whacked starts the launch, while setting Normal
        /// only stores the value.
        /// </summary>
        private State CurrentState
        {
            get
            {
                return this.m_state;
            }
            set
            {
                this.m_state = value;

                if (this.m_state == State.Whacked)
                {
                    this.self.ObstacleEnabled = false;
                    SetShakeAmount(2, 2, true);

                    // Speed is 9 plus up to 3, at an angle between -45 and -30 degrees. pos caches
                    // the current position so Update can integrate from it.
                    Rad angle = Rad.Between(Rad.FromDeg(-45f), Rad.FromDeg(-30f));
                    this.vel = Geometry.ToVector(9f + Utility.Randomize(3f), angle);
                    this.pos = self.Pos;

                    // Random spin between -0.2 and 0.2 radians per tick, decayed by 1% each tick
                    // in Update.
                    this.rotateSpeed = Rad.Between(-.2f, .2f);
                }
            }
        }

        /// <summary>
        /// rubbleRect is the collision rectangle inflated vertically by -Height/4, for example -16
        /// for a 64-pixel sprite. The layer is chosen at random, and a back-layer piece is gray
        /// with the lower YOffset.
        /// </summary>
        protected override void CreateRubbleParticle(TextureSprite other)
        {
            var rubbleRect = self.collisionRect.WithInflate(0, -self.Height / 4);
            var layer = rubbleLayers.GetRandomItem();
            var backLayer = layer == this.backLayer;

            var yOs = backLayer ? -10 + Utility.Randomize(5) : -5 + Utility.Randomize(5);

            // Hits from the stored Guardian1 sprite keep whatever velocity the piece already has.
            // Any other hitter, or a null one, gets the slower velocity set below.
            if (other == guardian)
            {
                var sprite = guardianRubble.PlaceParticle(rubbleRect, layer);

                if (sprite.HasValue)
                {
                    var rub = sprite.Value;

                    rub.Tint = backLayer ? Color.Gray : Color.White;
                    var particle = rub.MustGetAnimator<Guardian1Rubble>();
                    particle.YOffset = yOs;
                }
            }
            else
            {
                var sprite = slowRubble.PlaceParticle(rubbleRect, layer);
                if (sprite.HasValue)
                {
                    var rub = sprite.Value;

                    rub.Tint = backLayer ? Color.Gray : Color.White;
                    var rubbled = rub.MustGetAnimator<Guardian1Rubble>();

                    // Direction follows the hitter's angle, or a random angle when there is no
                    // hitter. Speed is 2 to 4, then 1 is subtracted from Y. For example, angle 0
                    // with speed 3 gives (3, -1).
                    float direction = other != null 
                        ? other.angle
                        : (float)Rad.Random;

                    float overallVel = 2f + Utility.Randomize(2f);

                    var rubbleVelocity = Geometry.ToVector(overallVel, direction);

                    rubbleVelocity.Y -= 1;

                    rubbled.Velocity = rubbleVelocity;
                    rubbled.YOffset = yOs;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            // The base pillar logic only runs in Normal; a whacked pillar moves only through the
            // code below.
            switch (this.CurrentState)
            {
                case State.Normal:
                    {
                        base.Update(parent);
                    }
                    break;
                case State.Whacked:
                    {
                        // Each tick adds 0.08 of gravity, then applies 1% drag to velocity.
                        vel.Y += .08f;
                        vel *= .99f;
                        pos += vel;

                        rotateSpeed *= .99f;
                        self.angle += (float)rotateSpeed;

                        self.SetPosition(pos);

                        // flashDelay counts down and wraps to 60. The shader is on while the value
                        // is 10 or less, so the pillar flashes for 10 ticks out of every 60.
                        flashDelay--;
                        if (flashDelay <= 0)
                        {
                            flashDelay = 60;
                        }

                        self.UseEffect = flashDelay <= 10;
                    }
                    break;
            }
        }
    }
}
