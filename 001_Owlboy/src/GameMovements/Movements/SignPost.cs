/*
 * Sign post NPC that starts its named event when interacted with from the ground and reacts to
 * shots. A spin attack only shakes it. Each Geddy bullet shakes it, flashes it white and takes one
 * of three hit points, and the third destroys it with an explosion. It attaches its own
 * ShakerMovement, registers its event and joins the enemy list.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class SignPost : BaseNPCMovement, IShootable
    {
        public bool IgnoreAim {
            get { return false; }
        }

        public SignPost(Level level, TextureSprite self, string[] args) : base(level, self) {

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            self.SetCollisionDefinition(0,0, self.Width, self.Height);
            // When flipped, the collision box moves left by the sprite's width.
            if (self.IsFlipped) {
                self.collisionDefinition.X -= self.Width;
            }

            eventName = args[0];
            AddEvent(eventName);

            IsFlyingInteraction = false;

            hp = 3;

            // The white full-color shader only shows while UseEffect is on during a hit flash.
            self.Shader = new FullColorShader(_spriteHandler, Color.White);

            self.Shader.LoadEffect();

            if (Utility.IsNull(self.spriteID)) {
                self.spriteID = "signpost" + GameInfo.UniqueSpriteId;
            }

            self.AddToEnemyList(level);
        }

        public override void Interact() {

            StartEvent(eventName);
            base.Interact();
            
        }

        public override void Update(Sprite parent) {

            // A flashDelay of 7 keeps the effect on for six updates, 6 down to 1, and turns it off
            // at 0.
            if (flashDelay > 0) {

                flashDelay--;

                self.UseEffect = flashDelay > 0;
            }

            base.Update(parent);
        }

        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {

            // A null bullet is ignored, as are all types other than spin attack and Geddy bullet.
            if (bullet != null) {

                var type = bullet.bulletType;

                if (type == BulletType.HeroSpinAttack) {
                    
                    shakeMove.SetShakeAmount(3f, 0f, true);

                    AudioManager.PlaySound("signPostSpin", "sndHit");
                    
                }

                if (type == BulletType.GeddyBullet) {
                    shakeMove.SetShakeAmount(3f, 0f, true);
                    flashDelay = 7;


                    AudioManager.PlaySound("signPostGeddyHit", "sndHit");

                    level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 8, self.Layer);

                    // Starting from 3 hit points, the third Geddy hit destroys the sign.
                    hp--;

                    if (hp <= 0) {
                        AudioManager.PlaySound("signPostDeath", "sndEnemyDeath");

                        level.effects.CreateSmallExplosion(self.CenterPos, self.Layer);

                        self.destroy();
                        
                        
                    }
                    
                }
            }
        }


        /// <summary>
        /// Always false; only bulletDamage can hurt the sign.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null,
            SpriteAnimator otherMovement = null) {
            return false;
        }
        
        private int hp;
        private int flashDelay;
        private ShakerMovement shakeMove;
        private readonly string eventName;
        
    }
}
