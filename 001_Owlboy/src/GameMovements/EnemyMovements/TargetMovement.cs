/*
 * Runs a shooting target that moves between two fixed spots. Each hit that is not a spin attack
 * costs one health, blanks the target and throws three fragments. Update then fades the target
 * back in at the spot for its remaining health and marks its arrival with a teleport effect. At 0
 * health the sprite is destroyed.
 */
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TargetMovement : BaseEnemyMovement
    {
        private Vector2[] positions;
        private SpriteList currentLayer;
        /// <summary>
        /// Static counter shared by all targets; each new target switches which pair of positions
        /// it uses.
        /// </summary>
        private static int targetCount = 0;

        public TargetMovement(SpriteHandler sprites, Sprite hero, SpriteList currentLayer) : base(sprites)
        {
            this.currentLayer = currentLayer;
            health = 2;
            // positions is indexed by health - 1, so its length equals the starting health of 2.
            positions = new Vector2[health];

            // Even-numbered targets take the first pair and odd-numbered ones the second. At
            // health 2 the target sits at positions[1], and after one hit at positions[0].
            if ((targetCount % 2) == 0)
            {
                positions[1].X = 568;
                positions[1].Y = 1965;
                positions[0].X = 203;
                positions[0].Y = 1989;
            }
            else
            {
                positions[1].X = 292;
                positions[1].Y = 1914;
                positions[0].X = 412;
                positions[0].Y = 1865;
            }


            InvulnerableToPunch = true;
            active = true;

            targetCount++;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet,
            Sprite parent, int damage, bool isProjectile 
            ,LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
            // Spin attacks still reach the base handler but cost no health.
            if (bullet.bulletType != BulletType.HeroSpinAttack)
            {
                --health;
                // Alpha 0 makes Update fade the target in again at its next position.
                parent.Alpha = 0;

                for (int i = 0; i < 3; i++)
                {
                    TextureSprite spr = new TextureSprite(_spriteHandler, "levels\\level1\\target", 54, 54);
                    spr.setOriginMiddle();
                    spr.X = parent.X;
                    spr.Y = parent.Y;
                    spr.SpriteRenderer.loadTexture();

    
                    // Fragments leave at -30, -150 and -270 degrees, 120 degrees apart. Each uses
                    // animation slot i + 1 and fades by 0.08 per update.
                    float angle = -30 - 120 * i;
                    angle = MathHelper.ToRadians(angle);

                    TextureSpriteAnimator anims = AnimationCreator.CreateTargetAnims(_spriteHandler, spr);
                    anims.setAnimation(i + 1);
                    BulletMovements.BulletMovement moveAnim = new BulletMovements.BulletMovement(_spriteHandler, null, -1, 0, 1f, angle, spr, null);
                    spr.AddAnimator(moveAnim);
                    FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, 0.08f, spr);
                    spr.SendToFront = true;
                    spr.AddAnimator(fade);

                    currentLayer.AddSprite(spr);
                }

            }
        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // An inactive target stays invisible and does nothing else.
            if (!active)
            {
                parent.Alpha = 0;
                return;
            }

            // Fades in by 0.1 per update, about 10 updates from 0. The teleport effect and explode
            // sound fire on the update where alpha reaches 1.
            if (parent.Alpha < 1)
            {
                parent.Alpha += 0.1f;
                if (parent.Alpha >= 1)
                {
                    TextureSprite spr = new TextureSprite(_spriteHandler, "teleporteffect", 139, 116);
                    spr.setOriginBottom();
                    spr.SpriteRenderer.loadTexture();

                    TextureSpriteAnimator a = new TextureSpriteAnimator(_spriteHandler, 1);
                    a.active = true;
                    a.setAnimationDetails(0, 13, 0, 0, 0.06f, -1);
                    // The effect starts at frame 5 of its 13 frames, and DestroyAfterAnimation
                    // removes it when the animation ends.
                    a.CurrentFrame = 5;

                    spr.AddAnimator(a);

                    DestroyAfterAnimation d = new DestroyAfterAnimation(_spriteHandler, a);
                    spr.AddAnimator(d);

                    currentLayer.AddSprite(spr);
                    spr.X = parent.X + 8;
                    spr.Y = parent.Y + 48;

                    Owlboy.ScreenManagement.AudioManager.PlaySound("TargetExplode","explode");
                }

            }


            // The target is set to the spot for its current health every update. At 0 health it is
            // destroyed, even in the middle of a fade-in.
            if (health > 0)
            {
                parent.X = (int)positions[health - 1].X;
                parent.Y = (int)positions[health - 1].Y;
            }
            else
                parent.destroy();


        }
    }
}
