/*
 * Controls a vine that grows into a solid platform and can burn away. Grow starts the growth
 * animation while it freezes the hero and shows cutscene bars; when Update sees the animation
 * finish, it adds the collision area and undoes those steps. Once the vine is grown, a bullet with
 * fire damage calls CatchFire, which clears the collision cells and plays the burning animation.
 * When burning ends, Update resets the vine to its ungrown first frame so it can grow again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class VineMovement : BaseEnemyMovement
    {
        public VineMovement(Level level, TextureSprite self, TextureSpriteAnimator animations, Rectangle collisionArea, bool hasGrown) : base(level, self)
        {
            var array = new List<string>
            {
                "Levels\\Dungeon2\\growingVine_32x81",
                "Levels\\Dungeon2\\sprVineBurning_32x81_strip10"
            };
            self.SetNewTexture(32, 81, array);
            self.SpriteRenderer.loadTexture();
            active = true;
            this.animations = animations;
            // Animation 1 at frame 0, inactive, is the ungrown state that Grow requires.
            animations.setAnimation(1, false, 0);
            animations.active = false;
            this.collisionArea = collisionArea;
            bulletCollision = BulletCollisionType.Destroy;
            if (hasGrown)
            {
                // A vine loaded as already grown jumps to frame 10, the frame bulletDamage treats
                // as fully grown, and gets its collision at once.
                animations.setAnimation(1, false, 0);
                animations.CurrentFrame = 10;
                animations.active = false;
                AddCollisionArea();
            }

            self.zOrder = 100000;
            InvulnerableToPunch = true;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            // Bullets pass through while the vine is still growing or burning. Only a fully grown
            // vine destroys bullets, and only then can fire damage ignite it. The collision type
            // is chosen before the base call so that the base sees it.
            if (animations.CurrentAnimation == 1 && animations.CurrentFrame < 10)
            {
                bulletCollision = BulletCollisionType.Nothing;
            }
            else if (animations.CurrentAnimation == 1 && animations.CurrentFrame >= 10)
            {
                bulletCollision = BulletCollisionType.Destroy;
                if (bullet.fireDamage > 0)
                {
                    CatchFire();
                }
            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }

            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if (animations.CurrentAnimation == 1 && animations.active)
                {
                    if (level.cam.IsInCurrentView(self.X, self.Y))
                    {
                        // The grow sound plays once on reaching frame 7, and only while the vine
                        // is on camera. soundPlayed clears on any other frame so the next growth
                        // can play it again.
                        if (animations.CurrentFrame == 7)
                        {
                            if (!soundPlayed)
                            {
                                soundPlayed = true;
                                AudioManager.PlaySound("VineGrow", "sndVineGrow");
                            }
                        }
                        else
                        {
                            soundPlayed = false;
                        }
                    }

                    if (animations.AnimationFinished)
                    {
                        animations.active = false;
                        AddCollisionArea();
                        // These string keys match the ones used in Grow, which releases the
                        // movement lock and the cutscene-bar request that Grow placed.
                        level.heroMove.EnableMovement("vine");
                        level.CutsceneManager.CancelCutsceneBarRequest("vinemovement");
                        level.heroMove.Focus();
                    }
                }

                // When burning (animation 4) finishes, the vine returns to the ungrown state so
                // that Grow can run again.
                if (animations.AnimationFinished && animations.CurrentAnimation == 4)
                {
                    animations.setAnimation(1, false, 0);
                    animations.active = false;
                }
            }
        }

        public void CatchFire()
        {
            // Clears level.collisions, indexed as [row, column], from collisionArea.Y up to and
            // including its Height value and from X up to and including its Width value.
            for (var i = collisionArea.Y; i <= collisionArea.Height; i++)
            {
                for (var j = collisionArea.X; j <= collisionArea.Width; j++)
                {
                    level.collisions[i, j] = null;
                }
            }

            animations.setAnimation(4, false, 0);
            animations.active = true;
            AudioManager.PlaySound("VineCatchFire", "Flame");
        }

        public void Grow()
        {
            // Only starts from the ungrown state, so calls during growth or after it do nothing.
            if (animations.CurrentAnimation == 1 && animations.CurrentFrame == 0)
            {
                animations.setAnimation(1, true, 0);
                animations.active = true;
                level.heroMove.DisableMovement("vine");
                level.CutsceneManager.RequestCutsceneBars("vinemovement");
                level.cam.setTarget(self);
            }
        }

        public void AddCollisionArea()
        {
            var collisionY = collisionArea.Y;
            var collisionX = collisionArea.X;
            var width = collisionArea.Width;
            var height = collisionArea.Height;
            level.AddCollision(collisionX, collisionY, width, height);
        }

        public TextureSpriteAnimator animations;

        private bool soundPlayed;

        private Rectangle collisionArea;
    }
}
