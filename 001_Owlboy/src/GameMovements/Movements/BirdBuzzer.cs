/*
 * Ambient bird that sits looking around, blinking and hopping until it is scared away. Each
 * grounded cycle blinks a few times in the current look direction, then either turns to a new
 * random direction or, when at least two rectangles are defined, counts down jumpCooldown and hops
 * one or two times toward the second rectangle's side. The hero within 128 pixels, touching the
 * first rectangle, or the deletion of the perch sprite named in its argument scares it. It then
 * flies up and is destroyed off camera, and Geddy bullets destroy it outright.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BirdBuzzer : SpriteAnimator, IShootable
    {
              
        public bool IgnoreAim {
            get { return false; }
        }

        public BirdBuzzer(Level level, TextureSprite self) : base(level, self) {

            // Computed first but applied only at the end, after setup and the enemy-list
            // registration.
            var removeBirds = level.fileName == "Vellie" &&
                              level.Flags["VellieProgress"] == 5;

            // The count matches the eleven definitions below.
            self.CreateAnimations(level, 11);
            self.DefineAnimation(1, "idle", -1, 0, 0.12f);
            self.DefineAnimation(2, "lookBack", 0, 0, 0.12f);
            self.DefineAnimation(2, "lookBackBlink", 0, 0, 0.12f);
            self.DefineAnimation(2, "lookSide", 0, 0, 0.12f);
            self.DefineAnimation(2, "lookSideBlink", 0, 0, 0.12f);
            self.DefineAnimation(2, "lookDown", 0, 0, 0.12f);
            self.DefineAnimation(2, "lookDownBlink", 0, 0, 0.12f);
            self.DefineAnimation(2, "lookUp", 0, 0, 0.12f);
            self.DefineAnimation(2, "lookUpBlink", 0, 0, 0.12f);
            self.DefineAnimation(12, -1, 0, 0.10f, -1, "fly");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "land");

            // X shifts by the origin's X, left when flipped, and Y shifts down by its Y, before
            // pos is cached.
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

            // Starts with 2 blinks, the first 30 frames away, and 2 plus up to 2 look cycles
            // before the first hop.
            jumpCooldown = 2 + 2.Randomize();
            numberOfBlinks = 2;
            actionTimer = 30;
            var rand = 1 + 4.Randomize();
            // 1 plus up to 4 skips Idle (0); rolls of 0 to 3 give LookBack through LookUp.
            status = (BirdStatus)rand;

            if (Utility.IsNull(self.spriteID)) {
                self.spriteID = "birdBuzzer" + GameInfo.UniqueSpriteId;
            }

            self.AddToEnemyList(level);

            if (removeBirds) {
                self.destroy();
            }
        }

        public BirdBuzzer(Level level, TextureSprite self, Arguments args)
            : this(level, self) {

            // Name of a stored sprite the bird perches on, resolved in LoadAdditionalContent.
            sittingOnName = args[0];
        }

        public override void LoadAdditionalContent() {

            if (Utility.IsNotNull(sittingOnName)) {
                // The as cast leaves sprSittingOn null when the stored sprite is not a
                // TextureSprite, which turns off the perch check.
                sprSittingOn = level.storedSprites[sittingOnName] as TextureSprite;
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {

            

            if (status != BirdStatus.Fly && status != BirdStatus.Jump) {
                actionTimer--;
                if (actionTimer <= 0) {
                    // Plays the blink variant of the current look; Idle has no case and just uses
                    // up a blink.
                    if (numberOfBlinks > 0) {

                        switch (status) {
                            case BirdStatus.LookBack:
                                self.Animator.setAnimation("lookBackBlink", true);
                                break;
                            case BirdStatus.LookSide:
                                self.Animator.setAnimation("lookSideBlink", true);
                                break;
                            case BirdStatus.LookDown:
                                self.Animator.setAnimation("lookDownBlink", true);
                                break;
                            case BirdStatus.LookUp:
                                self.Animator.setAnimation("lookUpBlink", true);
                                break;
                        }
                        numberOfBlinks--;
                        // The final blink is followed by a longer wait, 30 plus up to 15, than the
                        // 15 plus up to 15 between blinks.
                        if (numberOfBlinks <= 0) {
                            actionTimer = 30 + 15.Randomize();
                        }
                        else {
                            actionTimer = 15 + 15.Randomize();
                        }
                    }
                    else if (self.definedRectangles != null && self.definedRectangles.Count > 1) {
                        jumpCooldown--;
                        if (jumpCooldown <= 0) {
                            // A random part under 1.5 truncates to 0 or 1, giving 1 or 2 hops.
                            numberOfJumps = 1 + (int)1.5f.Randomize();
                            // Zero makes UpdateJump start moving on the next update; the animator
                            // is paused on land in the air, and origPos holds the ground height
                            // each hop lands on.
                            actionTimer = 0;
                            status = BirdStatus.Jump;
                            // Facing and the fixed 3 pixels per frame both point toward the second
                            // rectangle's X.
                            self.IsFlipped = self.X < self.definedRectangles[1].X;
                            if (self.IsFlipped) {
                                velocity.X = 3;
                            }
                            else {
                                velocity.X = -3;
                            }
                            velocity.Y = -(2f + 1f.Randomize());
                            self.Animator.setAnimation("land", false);
                            self.Animator.active = false;
                            pos = self.Pos;
                            origPos = pos;
                        }
                        else {
                            actionTimer = 60 + 60.Randomize();

                            LookInRandomDirection();
                        }
                    }
                    else {
                        actionTimer = 60 + 60.Randomize();

                        LookInRandomDirection();
                    }
                }

                var dist = Geometry.PointDistance(self.Pos, level.hero.Pos);
                var intersect = self.definedRectangles != null &&
                                level.hero.collisionRect.Intersects(self.definedRectangles[0]);
                // Deleting the perch sprite also scares the bird.
                var scare = sprSittingOn != null &&
                            (sprSittingOn).ShouldDelete();

                if (dist <= 128 || intersect || scare) {
                    Scare();
                }
                if (DebugInfo.CamSetting != 0) {

                    Input input = Input.State;

                    if (input.XPressed && self.IsInsideView(level)) {
                        Scare();
                    }
                }
            }
            else {
                switch (status) {
                    case BirdStatus.Jump:
                        UpdateJump();
                        break;
                    case BirdStatus.Fly:
                        UpdateFlight();
                        break;
                }
            }
            base.Update(parent);
        }

        public void Scare() {

            AudioManager.PlaySoundPitched("BirdBuzzerScared", "birdScatter3",
                0.35f.Randomize());

            status = BirdStatus.Fly;
            self.Animator.setAnimation("fly", false);
            velocity.X = 2 + 2f.Randomize();
            if (!self.IsFlipped) {
                velocity.X = -velocity.X;
            }
            velocity.Y = -1f.Randomize();
        }

        private void UpdateJump() {

            // Ground pause between hops; when it ends, land restarts.
            if (actionTimer > 0) {
                actionTimer--;
                if (actionTimer <= 0) {
                    self.Animator.setAnimation("land", true);
                }
                return;
            }
            // Gravity adds 1 per frame up to 12, and a landing is detected once Y passes the
            // ground, since Y grows downward. From -2.5 the speeds run -1.5, -0.5, 0.5, 1.5, 2.5,
            // so the bird lands on the fifth frame, 15 pixels along.
            if (velocity.Y < 12) {
                velocity.Y++;
            }
            pos += velocity;
            if (pos.Y > origPos.Y) {
                numberOfJumps--;
                // After the last hop the bird stops, snaps to the ground, picks a random look
                // state and waits 90 plus up to 30 frames.
                if (numberOfJumps <= 0) {
                    jumpCooldown = 2 + 2.Randomize();
                    velocity = Vector2.Zero;
                    pos.Y = origPos.Y;
                    self.Animator.active = true;
                    var rand = 1 + 4.Randomize();
                    status = (BirdStatus)rand;
                    actionTimer = 90 + 30.Randomize();
                }
                else {
                    // Horizontal speed is kept, so the next hop goes the same way after a 10-frame
                    // pause.
                    pos.Y = origPos.Y;
                    velocity.Y = -(2f + 1f.Randomize());
                    actionTimer = 10;
                    self.Animator.active = true;
                }
            }
            self.SetPosition(pos);
        }

        private void UpdateFlight() {

            if (velocity.Y > -5f) {
                velocity.Y -= 0.1f;
            }
            velocity.X = velocity.X.StepTowards(0.05f);
            pos += velocity;
            self.SetPosition(pos);

            // Destruction off camera is the only way the flight state ends.
            if (!level.cam.IsCloseWithinView(self.X, self.Y)) {
                self.destroy();
            }
        }

        private void LookInRandomDirection() {
            numberOfBlinks = 1 + 2.Randomize();
            var rand = 1 + 4.Randomize();
            var current = (BirdStatus)rand;
            // Rerolls until the direction differs, so the same look never plays twice in a row.
            while (current == status) {
                rand = 1 + 4.Randomize();
                current = (BirdStatus)rand;
            }
            status = current;
            switch (status) {
                case BirdStatus.LookBack:
                    self.Animator.setAnimation("lookBack", false);
                    break;
                case BirdStatus.LookSide:
                    self.Animator.setAnimation("lookSide", false);
                    break;
                case BirdStatus.LookDown:
                    self.Animator.setAnimation("lookDown", false);
                    break;
                case BirdStatus.LookUp:
                    self.Animator.setAnimation("lookUp", false);
                    break;
            }
        }

        #region BULLET DAMAGE FUNCTION

        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null) {
            var type = bullet.bulletType;

            // Only Geddy bullets affect the bird; other types are ignored.
            if (type == BulletType.GeddyBullet) {
                for (int i = 0; i < 12; i++) {

                    var feather = TextureSprite.CreateSprite(level, "Effects\\birdFeather_9x4_strip12", 9, 4, self.CenterX, self.CenterY, level.spriteLayer, true);

                    feather.AddAnimator(new BirdyFeather(level, feather));
                }
                AudioManager.PlaySound("birdBuzzerHit", "sndHit");
                AudioManager.PlaySound("birdBuzzerHit", "sndCurtain");
                
                level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 4, self.Layer);

                self.destroy();
            }
        }

        #endregion BULLET DAMAGE FUNCTION

        public bool HurtEnemy(int damage, string action = null,
            SpriteAnimator otherMovement = null) {
            return false;
        }

        /// <summary>
        /// The numeric values matter: look states are picked by casting 1 to 4, so LookBack through
        /// LookUp must stay contiguous right after Idle.
        /// </summary>
        private enum BirdStatus {
            Idle,
            LookBack,
            LookSide,
            LookDown,
            LookUp,
            Jump,
            Fly,
        }
              
        private BirdStatus status;
        private Vector2 velocity;
        private Vector2 origPos;
        private Vector2 pos;
        private int actionTimer;
        private int numberOfBlinks;
        /// <summary>
        /// Look cycles left before the next hop sequence; it only counts down when two rectangles
        /// are defined.
        /// </summary>
        private int jumpCooldown;
        /// <summary>
        /// Hops left in the current sequence; each landing uses one.
        /// </summary>
        private int numberOfJumps;
        private string sittingOnName;
        private TextureSprite sprSittingOn;
    }
}
