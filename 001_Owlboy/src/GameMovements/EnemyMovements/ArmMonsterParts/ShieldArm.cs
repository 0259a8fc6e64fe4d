/*
 * Builds an arm monster limb whose chain ends in a shield, and turns the limb toward its target
 * angle by at most 0.1 radians per update. The shield fades in once the monster's shield ring
 * animation advances. ShieldArm and its nested ShieldPart share one parts list and one
 * ChainMovement. A hero spin attack on the shield makes ShieldPart remove the shield, fling it
 * toward the hero and set PoppedOff. From then on Destroyed is true and UpdatePositions stops
 * repositioning. Update drops the remaining parts under gravity until the first part is ready for
 * deletion, then empties both lists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
namespace Owlboy.GameMovements.EnemyMovements.ArmMonsterParts
{
    public class ShieldArm : Arm
    {
        TextureSprite shield;
        ShieldPart shieldMove;
        /// <summary>
        /// One gravity movement per arm part that existed before the shield was appended, so index
        /// i here matches parts[i]; the shield never gets one.
        /// </summary>
        List<Gravity> gravities;

        public ShieldArm(Level level, TextureSprite self, RelativePositioner positioner, IMonsterArmBase monster)
            : base(level, self, positioner, monster)
        {
            gravities = new List<Gravity>();

            foreach (var part in parts)
            {
                var grav = MovementCreator.CreateGravityMovement(part, level);
                gravities.Add(grav);
            }

            shield = TextureSprite.CreateSprite(level, "Enemies\\ArmMonster\\ArmParts\\shield_41x70_strip8", 41, 70, self.X, self.Y, self.Layer, true);
            shield.setOriginMiddle();
            shield.SetCollisionDefinition(-32, -32, 64, 64);
            shield.spriteID = self.spriteID + "Arm" + GameInfo.UniqueSpriteId;
            shield.CreateAnimations(level, 1);
            shield.DefineAnimation(8, "openAndIdle", 0, 0, 0.08f);
            // Starts invisible; Update sets Alpha to 1 and plays the animation once the shield
            // ring reaches frame 1.
            shield.Alpha = 0;

            // The shield becomes the last element of parts, so the ChainMovement built next
            // receives it as its final element.
            parts.Add(shield);
            var chain = new ChainMovement(parts) { MaxDistance = 16f };

            // Replaces the base class chain with one that includes the shield.
            this.chain = chain;

            // ShieldPart gets this same parts list and chain, so its PopOff edits what this arm
            // iterates over.
            shieldMove = new ShieldPart(level, shield, chain, parts);

            shield.AddAnimator(shieldMove);
            amplitude = 5;

            // Every part but the shield is hidden and drawn one step above the monster;
            // UpdateZPositions keeps that z order on later updates.
            foreach (var part in parts)
            {
                if (part != shield)
                {
                    part.Alpha = 0;
                    part.zOrder = monster.ZOrder + 1;
                }
            }
        }

        public override bool Destroyed
        {
            // Destroyed means the shield has popped off, not that the sprites are gone; the
            // remaining parts may still be falling and fading.
            get { return shieldMove.PoppedOff; }
        }

        protected override void CreateArmPart(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                string spriteName = "Enemies\\ArmMonster\\ArmParts\\";
                int width = 0, height = 0, originY = 0;

                // When amount is 1, index 0 is both the start sprite and the last part, so it gets
                // the ArmWebPoint and skips the Alpha reset here; the constructor hides it
                // afterwards anyway.
                if (i == 0)
                {
                    spriteName += "shieldArmStart_19x24";
                    width = 19;
                    height = 24;

                    originY = 11;
                }
                else
                {
                    spriteName += "shieldArmMiddle_22x24";
                    width = 22;
                    height = 24;

                    originY = 11;
                }

                TextureSprite armPart = TextureSprite.CreateSprite(level, spriteName, width, height, self.X, self.Y, self.Layer, true);
                armPart.origin = new Vector2(0, originY);

                parts.Add(armPart);

                if (i == amount - 1)
                {
                    armPart.AddAnimator(new ArmWebPoint(level, armPart, this, positioner));
                }
                else
                {
                    armPart.Alpha = 0;
                }

            }
        }

        public override void Update(Sprite parent)
        {
            // After pop-off the remaining parts fall: index 0 is held by AdjustPart(0) while parts
            // 1 and up run their gravity each update. Once parts[0] reports ShouldDelete, both
            // lists are emptied so this branch stops running.
            if (shieldMove.PoppedOff && parts.Count != 0)
            {
                if (parts[0].ShouldDelete())
                {
                    parts.Clear();
                    gravities.Clear();
                }
                else
                {
                    for (int i = 1; i < gravities.Count; i++)
                    {
                        var gravity = gravities[i];
                        var part = parts[i];
                        gravity.Update(part);
                    }
                    AdjustPart(0);
                }              
            }

            // The Alpha == 0 check makes the reveal happen once, on the first update where the
            // ring animation is past frame 0.
            if (Monster.ShieldRingAnims.HasValue)
            {
                var ringAnims = Monster.ShieldRingAnims.Value;

                if (ringAnims.CurrentFrame >=1 && shield.Alpha == 0)
                {
                    shield.Animator.PlayAnimation(0);
                    shield.Alpha = 1;
                }
            }
      
            base.Update(parent);
            // Turning happens only while the shield is attached; the shield sprite copies
            // positioner.OrigAngle either way.
            if (!shieldMove.PoppedOff)
            {
                MoveTowardTarget(TargetAngle, positioner.OrigAngle, positioner, 0.1f);
            }
            shield.angle = positioner.OrigAngle;
        }

        protected override void UpdatePositions()
        {
            // Once the shield is off, skipping base positioning leaves the falling parts to their
            // gravity movements.
            if (!Destroyed)
            {
                base.UpdatePositions();
            }
        }

        /// <summary>
        /// Turns p.OrigAngle toward targetAngle the shorter way round, by at most turnSpeed radians
        /// per call, and lands exactly on the target when closer than that. Example: current -170°
        /// and target 170° give diff 340°, folded to -20°. Since 0.349 rad exceeds 0.1, the angle
        /// moves by -0.1 rad to about -175.7°. WrapAngle brings results past -180° back into range.
        /// </summary>
        void MoveTowardTarget(float targetAngle, float currentAngle, RelativePositioner p, float turnSpeed)
        {
            var diff = targetAngle - currentAngle;

            // Fold the difference into -180°..180° so the turn never goes the long way.
            if (diff < -MathHelper.ToRadians(180))
            {
                diff += MathHelper.ToRadians(360);
            }

            if (diff > MathHelper.ToRadians(180))
            {
                diff -= MathHelper.ToRadians(360);
            }

            if (System.Math.Abs(diff) > turnSpeed)
            {
                var step = turnSpeed;

                if (diff < 0)
                {
                    step = -turnSpeed;
                }

                p.OrigAngle += step;
            }
            else
            {
                p.OrigAngle += diff;
            }

            p.OrigAngle = MathHelper.WrapAngle(p.OrigAngle);
        }

        protected override void UpdateZPositions()
        {
            foreach (var part in parts)
            {
                part.zOrder = Monster.ZOrder + 1;
            }
        }

        protected override int GetNumParts()
        {
            return 1;
        }

        protected override int GetMaxWidth()
        {
            return 10;
        }

        /// <summary>
        /// Enemy movement on the shield sprite: it reflects bullets, registers the shield in the
        /// level's enemy list, and pops the shield off when a hero spin attack hits it.
        /// </summary>
        class ShieldPart : BaseEnemyMovement
        {
            ChainMovement chain;
            List<TextureSprite> parts;

            public ShieldPart(Level level, TextureSprite self, ChainMovement chain, List<TextureSprite> parts): base(level, self)
            {
                this.chain = chain;
                this.parts = parts;
                bulletCollision = BulletCollisionType.Reflect;
				level.AddToEnemyList(self);
            }

            public bool PoppedOff { get; private set; }

            public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
			{
                // Base damage handling runs for every bullet; only HeroSpinAttack detaches the
                // shield.
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

                if (bullet.bulletType == BulletType.HeroSpinAttack)
                {
                    PopOff();
                }
            }

            void PopOff()
            {
                // The guard keeps an empty chain from throwing; this drops the chain's last
                // element, the one the constructor gave it as the shield.
                if (chain.Elements.Count > 0)
                {
                    chain.Elements.RemoveAt(chain.Elements.Count - 1);
                }

                // Removing the shield from the shared list also stops ShieldArm's Update and
                // UpdateZPositions from touching it.
                parts.Remove(self);

                var hero = level.hero;
                // Direction from the shield to the hero, made into a vector of length 2, so the
                // shield flies off toward the hero while it fades.
                var angle = GamedevUtility.Geometry.PointDirection(self.Position, hero.Position);
                var heroMoveVector = GamedevUtility.Geometry.ToVector(2, angle);

                self.AddAnimator(new ParticleMovement(level, self, false, heroMoveVector.X, heroMoveVector.Y, 5, 0.2f));
                self.AddAnimator(new FadeOutAndDestroy(level, self, 0.02f, 40));

                // parts no longer holds the shield here, so only the arm pieces get the delayed
                // zoom-out.
                foreach (var part in parts)
                {
                    part.AddAnimator(new Owlboy.GameMovements.ParticleMovements.OldZoomOutAndDestroy(level, part, 0.02f) { ZoomOutDelay = 20 });
                }

                // ShieldArm.Destroyed and ShieldArm.Update read this flag.
                PoppedOff = true;
            }
        }
    }
}
