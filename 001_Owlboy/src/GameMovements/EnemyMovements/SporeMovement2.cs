/*
 * Moves a spore released by a SporePlantMovement2 around its target point. It pops on hero contact
 * or when a launched spore's speed runs out, then fades out and updates the plant's count.
 * Position, velocity, speed, angle, health and the punched flag come from SporeBase; this class
 * steers the spore, decides when it pops and handles the fade.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Geometry;
using static GamedevUtility.Utility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SporeMovement2 : SporeBase
    {
        private SporePlantMovement2 sporePlant;

        #region Constructors

        public SporeMovement2(Level level, TextureSprite self, Vector2 targetPos, SporePlantMovement2 sporePlant) : base(level, self)
        {
            this.sporePlant = sporePlant;
            this.targetPos = targetPos;
            // Starts with a random heading and a speed near 1.
            velocity = ToVector(1 + Utility.Randomize(0.5f), Geometry.Rad(Utility.Randomize(360f)));
        }

        #endregion

        public override void Update(Sprite parent)
        {
            if (!isPunched && health > 0)
            {
                // Each velocity axis steps toward +1 or -1 by 0.025 plus a random amount each
                // update, depending on which side of the target the spore is. The spore therefore
                // overshoots and swings around targetPos instead of stopping on it.
                float moveSpeed = 0.025f + Utility.Randomize(0.025f);
                if (pos.X < targetPos.X)
                    velocity.X = velocity.X.StepTowards(moveSpeed, 1);
                else
                    velocity.X = velocity.X.StepTowards(moveSpeed, -1);

                if (pos.Y < targetPos.Y)
                    velocity.Y = velocity.Y.StepTowards(moveSpeed, 1);
                else
                    velocity.Y = velocity.Y.StepTowards(moveSpeed, -1);

                if (self.collisionRect.Intersects(level.hero.collisionRect))
                {
                    // Contact hurts the hero for 5 and poisons. Health 0 sends later updates to
                    // the else branch, where speed 0 keeps velocity at zero.
                    level.heroMove.HurtPlayer(5, true, true, true, 30, null,
                        30, 0, 0, 0, false, "sndHit", false);
                    level.heroMove.SetPoison(10, 5);
                    health = 0;
                    speed = 0;
                    self.Animator.setAnimation(1);
                    self.Animator.active = true;
                }
            }
            else
            {
                // A spore with speed left slows by 0.15 per update along angle and pops when the
                // speed reaches 0.
                if (speed > 0)
                {
                    speed -= 0.15f;
                    if (speed <= 0)
                    {
                        speed = 0;
                        health = 0;
                        self.Animator.setAnimation(1);
                        self.Animator.active = true;
                        PlaySoundPop();
                    }
                }
                velocity = ToVector(speed, angle);
            }

            pos += velocity;
            self.SetPosition(pos);

            // In pop slot 1, alpha falls by 0.025 per update, about 40 updates from full. The
            // plant's spawned count is then lowered and its spawn delay set to 60 before the
            // sprite is destroyed.
            if (self.Animator.CurrentAnimation == 1)
            {
                velocity = Vector2.Zero;
                self.Alpha -= 0.025f;
                if (self.Alpha <= 0)
                {
                    sporePlant.sporesSpawned--;
                    sporePlant.sporeSpawnDelay = 60;
                    self.destroy();
                }
            }

            UpdateFlashEffect();
            base.Update(parent);
        }
    }
}
