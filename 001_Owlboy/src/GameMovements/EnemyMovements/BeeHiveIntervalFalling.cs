/*
 * Moves a falling beehive debris sprite that bounces once and then shatters. Before its first
 * landing it checks nearby enemies and calls HurtEnemy on each one it overlaps. It bounces when it
 * touches ground or when one of those calls returns true: the animation is set, a sound plays, the
 * gravity force becomes -4 and dust is raised. After the bounce it turns by 4 degrees every frame.
 * On the next ground contact it makes seven small explosions and smoke, plays a pitched impact
 * sound and destroys itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BeeHiveIntervalFalling : SpriteAnimator
    {
        Gravity grav;
        /// <summary>
        /// False until the first bounce, whether off ground or off an enemy.
        /// </summary>
        bool hitGround;
        public BeeHiveIntervalFalling(Level level, TextureSprite self)
            : base(level, self)
        {
            self.origin = new Vector2(34, 40);
            self.AddTextures(level, "Enemies\\Beehive\\Debris\\", "fallen");
            self.SetCollisionDefinition(new Rectangle(-25, -25, 50, 50));
            grav = MovementCreator.CreateGravityMovement(self, level);
            self.AddAnimator(grav);
            self.CreateAnimations(level, 2, true, null);
            self.DefineAnimation(2, -1, 0, 0.12f);
            self.DefineAnimation(1, -1, 0, 0.12f);
            self.Animator.setAnimation(1);
        }
        public override void Update(Sprite parent)
        {
            if (hitGround)
            {
                self.angle -= Utility.ToRadians(4f);
                if (grav.CheckBottom(self))
                {
                    for (int i = 0; i < 7; i++)
                    {
                        // Places each of the seven explosions 24 units from the centre at a random
                        // angle, so they form a ring around the debris.
                        Vector2 explosionPos = self.CenterPos + Geometry.ToVector(24f, Geometry.Rad(Utility.Randomize(360)));
                        level.effects.CreateSmallExplosion(explosionPos, self.Layer);
                    }
                    level.effects.CreateSmokeEffect(self.CenterX, self.CenterY, 5, 16, level.spriteLayer);
                    AudioManager.PlaySoundPitched("beehiveIntervalBreak", "impact", 1f, -2f);
                    self.destroy();
                }
            }
            else
            {
                bool bounceEnemy = false;
                // Only sprites returned by the enemy searcher for the collision rectangle are
                // tested, then narrowed by an exact CollidesWith check.
                var spriteList = level.enemySearcher.GetCloseSprites(self.collisionRect);
                foreach (var sprite in spriteList)
                {
                    if (sprite.CollidesWith(self))
                    {
                        var enem = sprite.TryGetAnimator<BaseEnemyMovement>();
                        if (enem.HasValue)
                        {
                            // Passes 0 damage and this animator as the source; the return value
                            // decides whether hitting this enemy counts as a bounce.
                            bounceEnemy = enem.Value.HurtEnemy(0, "beehiveFalling", this);
                        }
                    }
                }
                // Either ground contact or an enemy hit triggers the same bounce, so debris
                // falling onto an enemy bounces off it.
                if (grav.CheckBottom(self) || bounceEnemy)
                {
                    self.Animator.setAnimation(1);
                    AudioManager.PlaySound("beehiveIntervalBounce", "jumpHard");
                    grav.force = -4f;
                    hitGround = true;
                    level.effects.CreateLandingDust(self.X, self.Y + 25, null);
                }
            }              
            base.Update(parent);
        }
    }
}
