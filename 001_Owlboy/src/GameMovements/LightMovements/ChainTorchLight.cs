/*
 * Swings a torch hung on a chain; fire lights it and hits knock it sideways. The constructor
 * attaches a PulseLight and adds the sprite to the enemy list, so bullets and HurtEnemy actions
 * reach it. bulletDamage, HurtEnemy and contact with an active FlameMovement all lead to LightUp,
 * which grows the light, switches to the lit animation and sets a level flag that
 * LoadAdditionalContent reads back. Update runs a pendulum: angle is in radians, angleSpeed is in
 * degrees per update, and each frame the torch is placed from the ChainTorch sprite, which is
 * rotated to match.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.LightMovements
{
    public class ChainTorchLight : SpriteAnimator, IShootable
    {
        PulseLight light;
        ChainTorch chain;
        /// <summary>
        /// Swing angle in radians, where 0 is rest; Update bounces it back at plus or minus 90
        /// degrees.
        /// </summary>
        float angle;
        /// <summary>
        /// Angular speed in degrees per update; it is converted with ToRadians before being added
        /// to angle.
        /// </summary>
        float angleSpeed;

        public bool IgnoreAim
        {
            get { return false; }
        }

        public ChainTorchLight(Level level, TextureSprite self, ChainTorch chain)
            : base(level, self)
        {
            // One step below the chain's zOrder, so the two sprites keep a fixed draw order
            // relative to each other.
            self.zOrder = chain.self.zOrder - 1;

            this.chain = chain;
            self.AddTextures(level, "Levels\\Misc\\_ChainTorch\\", new string[] { "lit_strip12" });
            // Two animations: index 0 is the single unlit frame and index 1 the 12-frame lit loop,
            // so the other methods read CurrentAnimation == 0 as unlit.
            self.CreateAnimations(level, 2, true, null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(12, -1, 8, 0.12f, -1, "lit");

            TextureSprite sprLight = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
            sprLight.LoadTexture();
            sprLight.setOriginMiddle();

            self.SetCollisionDefinition(-12, -12, 24, 24);
            sprLight.SetPosition(self.X, self.Y);

            light = new PulseLight(level, sprLight);
            light.distinguishable = false;

            self.AddAnimator(light);

            level.AddToEnemyList(self);
        }

        public override void LoadAdditionalContent()
        {
            // Restores the lit state, without the sound or a new flag, when the flag stored under
            // spriteID is 1.
            if (level.Flags[self.spriteID] == 1)
            {
                light.AddRadius(999f);
                self.Animator.setAnimation(1, false, 0);
            }

            base.LoadAdditionalContent();
        }

        new public BulletCollisionType bulletCollision
        {
            get;
            private set;
        }

        new public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            JugMovement jug = bullet.self.GetAnimator<JugMovement>();
            // Jug bullets get Nothing and leave the torch alone; any other bullet is destroyed on
            // it and may light and push it.
            if (jug == null)
            {
                bulletCollision = BulletCollisionType.Destroy;

                if (self.Animator.CurrentAnimation == 0 && bullet.fireDamage > 0)
                {
                    LightUp();
                }

                AudioManager.PlaySound("chainTorchLightHit", "sndSwoosh2");

                // A push is applied only within 55 degrees of rest, so a hit near the top of a
                // swing leaves the speed alone. The torch being left of the bullet gives +3, or +4
                // for a spin attack; otherwise the same value is negative.
                if (Utility.Abs(Geometry.ToDegrees(angle)) < 55f)
                {
                    float angularDelta = 3f;
                    if (bullet.bulletType == BulletType.HeroSpinAttack)
                    {
                        angularDelta = 4f;
                    }


                    if (self.X < bullet.self.X)
                    {
                        angleSpeed = angularDelta;
                    }
                    else
                    {
                        angleSpeed = -angularDelta;
                    }
                }

            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // fireFly only lights the torch, while fuseFire also pushes it like a bullet hit. The
            // result is true only when an unlit torch got lit, so an already lit torch returns
            // false.
            if (action == "fireFly")
            {
                if (self.Animator.CurrentAnimation == 0)
                {
                    LightUp();
                    return true;
                }
            }
            else if (action == "fuseFire")
            {
                if (self.Animator.CurrentAnimation == 0)
                {
                    LightUp();
                    if (otherMovement != null && Geometry.ToDegrees(angle).Abs() < 55f)
                    {
                        if (self.X < otherMovement.self.X)
                        {
                            angleSpeed = 3;
                        }
                        else
                        {
                            angleSpeed = -3;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        void LightUp()
        {
            AudioManager.PlaySound("chainTorchLightLightUp", "Flame");
            light.AddRadius(999f);
            self.Animator.setAnimation(1, false, 0);
            // Records the lit state under spriteID, which LoadAdditionalContent checks on the next
            // load.
            level.Flags.Add(self.spriteID, 1);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                float lastAngle = angle;

                // Bounce: past -90 or +90 degrees and still moving outward, the angle snaps to the
                // limit and the speed reverses at 75%, so -4 becomes +3.
                var degAngle = Geometry.Deg(angle);
                if (degAngle < -90 && angleSpeed < 0)
                {
                    angle = -90.ToRadians();
                    angleSpeed = -angleSpeed * 0.75f;
                }
                if (degAngle > 90 && angleSpeed > 0)
                {
                    angle = 90.ToRadians();
                    angleSpeed = -angleSpeed * 0.75f;
                }

                // A pull of 0.12 per update back toward 0, with the else branch taken at exactly
                // 0; speed 0 stays at rest. Example: a push of 3 at angle 0 becomes 2.88 before it
                // is added, then drops 0.12 each update until it turns negative and swings back.
                if (Utility.Abs(angleSpeed) != 0)
                {
                    if (angle < 0)
                    {
                        angleSpeed += 0.12f;
                    }
                    else
                    {
                        angleSpeed -= 0.12f;
                    }
                }

                angle += angleSpeed.ToRadians();

                // Each crossing of the rest angle keeps 75% of the speed. Anything left under 0.5
                // stops the swing (0.6 becomes 0.45, then 0); only speeds above 0.5 play the
                // swoosh.
                if (lastAngle < 0 && angle >= 0 || lastAngle > 0 && angle <= 0)
                {
                    angleSpeed *= 0.75f;
                    if (Utility.Abs(angleSpeed) < 0.5f)
                    {
                        angleSpeed = 0;
                    }
                    else if(Utility.Abs(angleSpeed) > 0.5f)
                    {
                        AudioManager.PlaySound("chainTorchLightSwoosh", "sndSwoosh3");
                    }
                }

                chain.self.angle = angle;

                var position = chain.self.Position.AsVector2();
                // Places the torch 70 units from the chain along angle plus 90 degrees, and the
                // light follows the torch.
                Geometry.MoveInDirection(ref position, 70f, angle + 90.ToRadians());
                self.SetPosition(position);
                light.self.SetPosition(self.Position);
            }

            // This runs even when inactive, so an active flame touching the torch can light it
            // while the swing is paused.
            var possibleFlameMovements = level.Interactors.Are<FlameMovement>();
            foreach (var flameMovement in possibleFlameMovements)
            {
                if (flameMovement.active)
                {
                    if (flameMovement.self.CollidesWith(self))
                    {
                        if (self.Animator.CurrentAnimation == 0)
                        {
                            LightUp();
                        }
                    }
                }
            }

            base.Update(parent);
        }

        public void Destroy()
        {
            level.darknessControl.RemoveLightSource(light);
            light.self.destroy();
            self.destroy();
        }
    }
}
