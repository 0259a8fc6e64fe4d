/*
 * Moves a shield toward open air holes and seals the nearest one. Until it is stuck, each Update
 * adds a pull from every open hole, friction and gravity to a float velocity stored in pos. Once
 * within 50 pixels of a hole's plug point it closes the hole, then glides and rotates onto the
 * plug point and freezes there with dust and a flash. LoadAdditionalContent must run before the
 * first Update, because it fills the hole list that Update iterates.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PlugShield : BaseEnemyMovement
    {
        private EscapingAirHole stuckTo;
        private Gravity grav;
        /// <summary>
        /// pos holds the exact float position, and the sprite is set from it at the end of every
        /// Update.
        /// </summary>
        private Vector2 velocity, pos, targetPos;
        private int gravDelay;
        private bool stuck, still;
        private List<EscapingAirHole> holes;

        public PlugShield(Level level, TextureSprite self) : base(level, self)
        {
            pos = self.Pos;
            self.SetCollisionDefinition(-self.Width / 4 - 10, -self.Height / 4, self.Width / 2, self.Height / 4);
            grav = MovementCreator.CreateGravityMovement(self, level);
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.setOriginMiddle();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            holes = level.interactiveObjectList.OfType<EscapingAirHole>().ToList();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (bullet.bulletType == BulletType.HeroSpinAttack && !still && !stuck)
            {
                bool left = bullet.self.X < self.X;
                Deg angle = left ? new Deg(-45) : new Deg(-135);
                // Moves the shield up one pixel at a time until it no longer touches the ground,
                // so the ground check does not zero the launch velocity.
                while (grav.CheckBottom())
                {
                    self.Y--;
                    pos.Y--;
                }

                velocity = Geometry.ToVector(20, angle);
                // For the next 20 updates, touching the ground does not reset the velocity, so the
                // launch can play out.
                gravDelay = 20;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!stuck)
            {
                Vector2 desiredVelocity = Vector2.Zero;
                float distance = float.MaxValue;
                EscapingAirHole closest = null;
                foreach (EscapingAirHole hole in holes)
                {
                    if (hole.Closed) continue;
                    
                    Point plugPoint = hole.PlugPoint;
                    float dist = Geometry.PointDistance(self.Position, plugPoint);
                    float direction = Geometry.PointDirection(self.Position, plugPoint);
                    const int maxSpeed = 20; //Max speed it can move towards a hole
                    // The pull shrinks with distance: a hole 200 pixels away adds 0.1 per update
                    // toward it, and one 20 pixels away adds 1.
                    float influence = maxSpeed / dist;
                    desiredVelocity += Geometry.ToVector(influence, direction);
                    if (dist < distance)
                    {
                        distance = dist;
                        closest = hole;
                    }
                }
                bool allowGrav = false;
                // Within 80 pixels (50 * 1.6) of the closest hole, touching the ground no longer
                // stops the shield. Within 50 pixels it closes that hole and locks onto its plug
                // point.
                if (closest != null && distance < 50 * 1.6f)
                {
                    allowGrav = true;
                    if (distance < 50)
                    {
                        closest.CloseHole(self, self.spriteID, startEvents: true);
                        targetPos = new Vector2(closest.PlugPoint.X, closest.PlugPoint.Y);
                        stuck = true;
                        stuckTo = closest;
                    }
                }

                const float grav = 0.4f;
                var desiredGravity = new Vector2(0, grav);
                const float friction = 0.1f;
                // Friction removes 10% of the velocity each update, before the hole pull and the
                // 0.4 downward gravity are added.
                var frictionForce = -velocity * friction;
                velocity += frictionForce;
                velocity += desiredVelocity;
                velocity += desiredGravity;
                if (velocity.X > 0)
                {
                    if (this.grav.CheckRight())
                    {
                        velocity.X = -velocity.X;
                    }
                }
                else if (velocity.X < 0)
                {
                    if (this.grav.CheckLeft())
                    {
                        velocity.X = -velocity.X;
                    }
                }

                if (gravDelay > 0) gravDelay--;
                if (!allowGrav && gravDelay == 0 && this.grav.CheckBottom())
                {
                    velocity = Vector2.Zero;
                }
                pos += velocity;
            }
            else if(!still)
            {
                bool toTheRightOfHole =
                    stuckTo.self.X > self.X; //Stuck to a hole to the right of the shield or the left one
                float angleDiff = Geometry.TurnDistance(
                    self.angle, toTheRightOfHole ? new Deg(-90).Rad : new Deg(90).Rad
                ); //how far to turn, and which direction
                // Turning half the remaining angle on each update eases the shield into its final
                // rotation.
                self.angle += angleDiff / 2; //Turn halfway there

                const int minSpeed = 2; //Slow speed when the target is far away
                const int maxSpeed = 10; //High speed when the target is close
                const int snapDistance = 50; //The distance within which it moves at full speed
                float dist = Geometry.PointDistance(pos, targetPos);
                float direction = Geometry.PointDirection(pos, targetPos);
                //The closer it gets, the higher the influence
                float influence = snapDistance / dist;
                influence = Utility.Clamp(influence, 0f, 1f); //Influence cannot exceed 1
                // For example, at a distance of 100 the influence is 0.5 and the speed is 6. At 50
                // or closer it is 10, and at 500 it is 2.8.
                float speed = minSpeed + (maxSpeed - minSpeed) * influence;
                Vector2 moveForce = Geometry.ToVector(speed, direction);
                Vector2 diff = targetPos - pos;
                // When the next step would overshoot, the shield lands exactly on the target,
                // spawns two dust puffs and sets still, so later updates neither move nor turn it.
                if (moveForce.Length() > diff.Length())
                {
                    moveForce = diff;
                    CreateDust(-40, new Deg(-90).Rad, false);
                    CreateDust(40, new Deg(-90).Rad, true);
                    still = true;
                    flashDelay = 7;
                }

                pos += moveForce;
            }

            self.SetPosition(pos);
            UpdateFlashEffect();
        }

        private void CreateDust(int yOffset, Rad angle, bool flipped)
        {
            // Places the dust 25 pixels right of the shield at the given vertical offset, runs a
            // 6-frame animation and fades it out from an alpha of 0.6.
            var sprite = TextureSprite.CreateSprite(level, "effects\\directdust1_40x26_strip6", 40, 26, self.X + 25, self.Y + yOffset, self.Layer);
            sprite.setOriginMiddle();
            sprite.angle = (float) angle;
            sprite.IsFlipped = flipped;
            sprite.Alpha = 0.6f;
            var effect = new LightweightAnimator(level, sprite, 6, .06f);
            sprite.AddAnimator(effect);
            var destroy = new FadeOutMovement(level, sprite) { Step = 0.02f };
            sprite.AddAnimator(destroy);
        }
    }
}
