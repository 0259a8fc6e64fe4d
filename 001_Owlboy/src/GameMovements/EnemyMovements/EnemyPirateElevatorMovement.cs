/*
 * An enemy that stays closed in animation 0 and ignores bullets until the hero comes within 128
 * pixels or OpenUp is called. It then plays animation 1, switches to animation 2 when that
 * finishes, and shows a separate arm sprite. Every update the arm is placed 10 pixels right and 42
 * pixels up from the enemy. It is turned toward the hero's vertical middle, or toward a fixed
 * point after SetTargetPos.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyPirateElevatorMovement : BaseEnemyMovement
    {
        int flashingDelay;
        Owlboy.ScreenManagement.Animators.TextureSpriteAnimator anims;
        TextureSprite sprArm;
        TextureSprite currentTarget;
        Vector2 targetPos;

        public EnemyPirateElevatorMovement(Level level, TextureSprite self, Owlboy.ScreenManagement.Animators.TextureSpriteAnimator anims) : base(level.sprites, self)
        {
            this.active = false;
            this.health = 3;
            this.bulletCollision = BulletCollisionType.Destroy;
            this.enemyDamage = 20;
            this.itemName = "GREEN_ISH";
            this.dropChance = 0;
            this.movementType = "EnemyPirateElevatorMovement";
            this.anims = anims;

            sprArm = new TextureSprite(_spriteHandler, "Levels\\DungeonPirate\\spr_PirateMinionBlueArm_33x18", 33, 18);
            sprArm.origin = new Vector2(2, 10);
            sprArm.SpriteRenderer.loadTexture();
            sprArm.X = self.X;
            sprArm.Y = self.Y;
            sprArm.Visible = false;
            level.spriteLayer.AddSprite(sprArm);

            currentTarget = level.hero;
        }

        public override void bulletDamage(Owlboy.GameMovements.BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // While closed (animation 0), hits are ignored entirely, including the base handling.
            if (this.anims.CurrentAnimation != 0)
            {
                // Health drops only when no flash window is running, so a hit within 12 updates of
                // the previous one still reaches the base handling but costs no health.
                if (this.flashingDelay <= 0)
                {
                    this.health -= damage;
                    this.flashingDelay = 12;
                }
                base.bulletDamage(bullet, parent, damage, isProjectile);
            }
        }

        public void SetTargetPos(int x, int y)
        {
            // Clearing the target hands aiming to targetPos; only the constructor ever sets
            // currentTarget to the hero.
            currentTarget = null;
            targetPos = new Vector2(x, y);
        }

        public void OpenUp()
        {
            anims.setAnimation(1);
        }

        public override void Update(Sprite parent)
        {
            if (anims.CurrentAnimation == 0 && Vector2.Distance(new Vector2(self.X, self.Y), new Vector2(level.hero.X, level.hero.Y)) < 128f)
            {
                anims.setAnimation(1);
            }

            // Counts the flash window down: for updates 11 to 1 after a hit animation 3 shows, and
            // on the update it reaches 0 animation 2 and the arm return.
            if (this.flashingDelay > 0) {
                flashingDelay--;
                if (flashingDelay <= 0)
                {
                    anims.setAnimation(2);
                    sprArm.Visible = true;
                }
                else
                {
                    anims.setAnimation(3);
                }
            }

            // Setting the animation to the shooting one once it has finished opening up
            if(anims.AnimationFinished && anims.CurrentAnimation == 1)
            {
                anims.setAnimation(2);
                sprArm.Visible = true;
            }

            // Calculate the rotation angle of the arm.
            if(currentTarget != null)
            {
                // Aims at the target's vertical middle: Y minus half its height, using integer
                // division.
                sprArm.angle = Geometry.PointDirection(sprArm.X, sprArm.Y, currentTarget.X, currentTarget.Y - currentTarget.Height/2);
            } else if (targetPos != Vector2.Zero)
            {
                sprArm.angle = Geometry.PointDirection(sprArm.X, sprArm.Y, targetPos.X, targetPos.Y);
            }

            // The arm moves after its angle is computed, so the aim uses the arm's position from
            // the previous update.
            sprArm.X = self.X + 10;
            sprArm.Y = self.Y - 42;
        }
    }
}
