/*
 * Ambient perching bird that idles, sometimes sings, and flies off for good once scared. While
 * grounded, a timer that runs only during the idle animation chooses between a song and another
 * idle loop. The hero coming within 128 pixels, or touching the first defined rectangle, calls
 * Scare, which switches to Fly; flight rises until the bird leaves the camera and is destroyed. A
 * Geddy bullet destroys it in a burst of feathers.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BirdBill : SpriteAnimator, IShootable
    {
        
        
        private enum BirdStatus {
            Land,
            Idle,
            Sing,
            Fly,
        }
        private BirdStatus status;
        private Vector2 velocity;
        private Vector2 origPos;
        private Vector2 pos;
        private int actionTimer;
        private TextureSpriteAnimator anims;
        private ShakerMovement shakeMove;
        /// <summary>
        /// Songs left before the next long one; it is reset to 2 plus up to 2 after each long song.
        /// </summary>
        private int timesTillLongToot;

        public bool IgnoreAim {
            get { return false; }
        }

        public BirdBill(Level level, TextureSprite self) : base(level, self) {
            status = BirdStatus.Idle;
            self.CreateAnimations(level, 7);
            self.DefineAnimation(7, -1, 0, 0.08f, -1, "fly");
            self.DefineAnimation(2, 0, 0, 0.12f, 2, "land");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "idle");
            // The last argument of each definition matches another animation's index in definition
            // order: sing1 to sing2, sing2 to sing3, sing3 to singEnd, singEnd and land to idle.
            self.DefineAnimation(3, 3, 1, 0.12f, 4, "sing1");
            self.DefineAnimation(3, 3, 1, 0.12f, 5, "sing2");
            self.DefineAnimation(3, 3, 1, 0.12f, 6, "sing3");
            self.DefineAnimation(2, 0, 0, 0.12f, 2, "singEnd");
            self.Animator.setAnimation("idle", false);
            anims = self.Animator;

           // X moves by the origin's X, left when flipped and right otherwise, and Y moves down by
           // the origin's Y before the position is cached in pos.
           self.setOriginBottom();
            if (self.IsFlipped) {
                self.X -= (int)self.origin.X;
            }
            else {
                self.X += (int)self.origin.X;
            }
            self.Y += (int)self.origin.Y;
            pos = self.Pos;
            self.SetCollisionDefinition(-16,-16,32,16);

            actionTimer = 30 + 90.Randomize();

            if (Utility.IsNull(self.spriteID)) {
                self.spriteID = "billbird" + GameInfo.UniqueSpriteId;
            }

            self.AddToEnemyList(level);
            timesTillLongToot = 4.Randomize();

            // The bird is registered in the enemy list before being destroyed here in Vellie at
            // progress 5.
            var removeBirds = level.fileName == "Vellie" && level.Flags["VellieProgress"] == 5;

            if (removeBirds) {
                self.destroy();
            }
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {

            if (status != BirdStatus.Fly) {
                if (anims.AnimationPlaying == "idle") {
                    // The countdown only runs while idle plays, so it pauses for the whole song.
                    actionTimer--;
                    if (actionTimer <= 0) {

                        // A roll under 45 out of 100 sings; otherwise the idle loop restarts with
                        // a new wait.
                        bool sing = 100.Randomize() < 45;

                        if (sing) {
                            actionTimer = 90 + 90.Randomize();
                            timesTillLongToot--;
                            if (timesTillLongToot <= 0) {
                                timesTillLongToot = 2 + 2.Randomize();
                                // The two calls differ only in 4 versus 6, which are the indices
                                // of sing2 and singEnd in definition order.
                                anims.setAnimationDetails(3,3,3,1,0.12f, 4,"",0);
                            }
                            else {
                                anims.setAnimationDetails(3,3,3,1,0.12f, 6,"",0);

                            }
                            anims.setAnimation("sing1", false);

                        }
                        else {
                            actionTimer = 30 + 120.Randomize();

                            anims.setAnimation("idle", true);
                        }

                    }
                }

                var dist = Geometry.PointDistance(self.Pos, level.hero.Pos);
                var intersect = self.definedRectangles != null && level.hero.collisionRect.Intersects(self.definedRectangles[0]);

                if (dist <= 128 || intersect) {
                    Scare();
                }
                // With a nonzero debug camera setting, pressing X scares any bird inside the view.
                if (DebugInfo.CamSetting != 0) {

                    Input input = Input.State;

                    if (input.XPressed && self.IsInsideView(level)) {
                        Scare();
                    }
                }
            }
            else {
                switch (status) {
                    case BirdStatus.Fly:
                        UpdateFlight();
                        break;
                }
            }
            base.Update(parent);
        }

        public void Scare() {

            AudioManager.PlaySoundPitched("BillBirdScared", "birdScatter3", 0.35f.Randomize());

            status = BirdStatus.Fly;
            self.Animator.setAnimation("fly", false);
            // Speed is 4 plus up to 2, negated unless flipped, so a flipped bird flies right.
            velocity.X = 4 + 2f.Randomize();
            if (!self.IsFlipped) {
                velocity.X = -velocity.X;
            }
            velocity.Y = -1f.Randomize();
        }
        
        private void UpdateFlight() {

            // Upward speed grows by 0.1 per frame until it reaches -5, about 50 frames from rest,
            // while horizontal speed eases toward zero.
            if (velocity.Y > -5f) {
                velocity.Y -= 0.1f;
            }
            velocity.X = velocity.X.StepTowards(0.05f);
            pos += velocity;
            self.SetPosition(pos);
            
            // Destruction off camera is the only way flight ends, so a scared bird never lands
            // again.
            if (!level.cam.IsCloseWithinView(self.X, self.Y)) {
                self.destroy();
            }
        }

        #region BULLET DAMAGE FUNCTION

        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null) {
            var type = bullet.bulletType;

            // Only Geddy bullets affect the bird; any other bullet type has no effect.
            if (type == BulletType.GeddyBullet) {
                for (int i = 0; i < 12; i++) {

                    var feather = TextureSprite.CreateSprite(level, "Effects\\birdFeather_9x4_strip12", 9, 4, self.CenterX, self.CenterY, level.spriteLayer, true);

                    feather.AddAnimator(new BirdyFeather(level, feather));
                }
                AudioManager.PlaySound("birdbillhit1", "sndHit");
                AudioManager.PlaySound("birdbillhit2", "sndCurtain");
                
                level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 4, self.Layer);

                self.destroy();
            }
        }

        #endregion BULLET DAMAGE FUNCTION

        /// <summary>
        /// Always false, so this path never harms the bird.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null,
            SpriteAnimator otherMovement = null) {
            return false;
        }
       
    }
}
