/*
 * Scenery bird that perches, plays random idle animations and flies off when the hero comes near
 * or its perch is deleted. Other code can also trigger the flight through Scare, FlyDownwards or
 * ScareWithSpeed. When a bird is shot, bulletDamage stores its spriteID in the level flags, and
 * the constructor destroys any bird whose id is already flagged. While scared, Update adds a float
 * velocity to pos and copies it to the sprite. The bird is destroyed once it leaves the camera's
 * near view, unless it is flying downward.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class BirdScardy : BaseEnemyMovement
    {
        readonly TextureSpriteAnimator anims;
        private bool scaredAway;
        private bool flyDownwards;
        private Vector2 velocity;
        private Vector2 pos;
        private int actionTimer;

        private readonly string sittingOnName;
        private TextureSprite sprSittingOn;

        public BirdScardy(Level level, TextureSprite self) : base(level, self)
        {
            // The VellieProgress flag is read only when the level file is Vellie, because && stops
            // at the first false operand.
            var isVellie =  level.fileName == "Vellie" && level.Flags["VellieProgress"] == 5;

            if (level.Flags.ContainsKey(self.spriteID) | isVellie)
            {
                // Returns before anims is assigned, so a bird destroyed here keeps a null anims.
                self.destroy();
                return;
            }

            // Slots 0 and 2 are single-frame poses, 1 and 3 are idle actions of 28 and 29 frames,
            // and 4 is the 6-frame flight animation.
            anims = new TextureSpriteAnimator(level.sprites, 5);
            anims.setAnimationDetails(0, 1, 0, 0, 0, -1, "", 0, null);
            anims.setAnimationDetails(1, 28, 0, 0, 0.08f, -1, "", 0, null);
            anims.setAnimationDetails(2, 1, 0, 0, 0.08f, -1, "", 0, null);
            anims.setAnimationDetails(3, 29, 0, 0, 0.08f, -1, "", 0, null);
            anims.setAnimationDetails(4, 6, -1, 0, 0.08f, -1, "", 0, null);
            anims.active = true;
            self.AddAnimator(anims);
            // Depth comes from Y, so a lower bird gets a more negative z order.
            self.zOrder = -self.Y + 2;

            pos = new Vector2(self.X, self.Y);
            // The first idle action starts after 60 to 119 frames.
            actionTimer = 60 + GameInfo.random.Next(60);
            bulletCollision = BulletCollisionType.Destroy;
            self.SetCollisionDefinition(-16, -16, 32, 16);

            if (!level.enemyList.ContainsKey(self.spriteID))
                self.AddToEnemyList(level);
        }
       
        public BirdScardy(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            // args[0] names the stored sprite the bird perches on; LoadAdditionalContent resolves
            // it after loading.
            sittingOnName = args[0];
        }

        public override void LoadAdditionalContent()
        {
            // Null and the literal "true" both mean there is no perch sprite.
            if (Utility.IsNotNull(sittingOnName) && sittingOnName != "true")
                sprSittingOn = level.storedSprites[sittingOnName] as TextureSprite;

            base.LoadAdditionalContent();
        }
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            // Twelve feather sprites burst from the bird's center.
            for (int i = 0; i < 12; i++)
            {
                var effect = TextureSprite.CreateSprite(level, "Effects\\birdFeather_9x4_strip12", 9, 4, self.CenterX, self.CenterY, level.spriteLayer, true);
                effect.AddAnimator(new BirdyFeather(level, effect));
            }

            AudioManager.PlaySound("birdScaredyHit1", "sndHit");
            AudioManager.PlaySound("birdScaredyHit2", "sndCurtain");

            level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0);

            // Records the kill so the constructor destroys this bird when the level is loaded
            // again.
            level.Flags.Add(self.spriteID, 1);
            self.destroy();

            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }
        public void SetPos(int x, int y)
        {
            pos = new Vector2(x, y);
            self.X = x;
            self.Y = y;
        }
        public void FlyDownwards()
        {
            flyDownwards = true;
            Scare();
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (scaredAway == false)
            {
                // When the timer reaches zero, a random pick chooses the idle action: 1 plays
                // animation 1, 0 plays animation 3.
                if (actionTimer > 0)
                {
                    actionTimer--;
                    if (actionTimer <= 0)
                    {
                        var randAction = GameInfo.random.Next(2);
                        if (randAction == 1)
                        {
                            anims.setAnimation(1, false, 0);
                        }
                        else
                        {
                            anims.setAnimation(3, false, 0);
                        }
                    }
                }

                if (anims.AnimationFinished)
                {
                    // A finished action drops to its resting pose (1 to 0, 3 to 2) and schedules
                    // the next action after 60 to 179 frames.
                    if (anims.CurrentAnimation == 1 || anims.CurrentAnimation == 3)
                    {
                        anims.setAnimation(anims.CurrentAnimation - 1, false, 0);
                        actionTimer = 60 + GameInfo.random.Next(120);
                    }
                }

                //Scare if player gets close
                var distToHero = Geometry.PointDistance(self.Pos, level.hero.Pos);
                // Only the first defined rectangle is tested, and only when one exists.
                var intersectsHero = self.definedRectangles != null && self.definedRectangles.Count > 0 &&
                                     level.hero.collisionRect.Intersects(self.definedRectangles[0]);
                var isSittingOnDeletedSprite = sprSittingOn != null && sprSittingOn.ShouldDelete();
                // Any of the three triggers scares the bird; scaredAway then routes later frames
                // to the flight branch, so the sound plays once.
                if (distToHero <= 48f || intersectsHero || isSittingOnDeletedSprite)
                {
                    Scare();
                    AudioManager.PlaySoundPitched("BirdScardyScared", "birdScatter3", Utility.Randomize(0.35f));
                }
            }
            else
            {
                if (!flyDownwards)
                {
                    // Upward speed grows by 0.1 per frame until it passes -3; a downward flight
                    // instead gains 0.2 per frame until it passes 4.
                    if (velocity.Y > -3f)
                        velocity.Y -= 0.1f;
                }
                else
                {
                    if (velocity.Y < 4f)
                        velocity.Y += 0.2f;
                }

                // Horizontal speed decays by 0.025 per frame, so a speed of 3 reaches 0 after 120
                // frames.
                velocity.X = Utility.StepTowards(velocity.X, 0.025f, 0f);

                // pos keeps the fractional position, while the sprite receives truncated integers.
                pos += velocity;
                self.X = (int) pos.X;
                self.Y = (int) pos.Y;


                // A bird flying downward is never destroyed by this check.
                var isOutside = !flyDownwards && !level.cam.IsCloseWithinView(self.X, self.Y);
                if (isOutside)
                    self.destroy();
            }
        }
        public void Scare()
        {
            scaredAway = true;
            // xVel is 3 or 4, always positive, so Scare always sends the bird right with the
            // sprite flipped.
            float xVel = 3 + GameInfo.random.Next(2);
            velocity = new Vector2(xVel, 0f);
            self.IsFlipped = xVel > 0;
            anims.setAnimation(4, false, 0);
        }

        /// <summary>
        /// Works like Scare, but the caller sets the horizontal speed; a negative value flies left
        /// without flipping.
        /// </summary>
        public void ScareWithSpeed(float xspeed)
        {
            scaredAway = true;
            velocity = new Vector2(xspeed, 0);
            self.IsFlipped = velocity.X > 0;
            anims.setAnimation(4, false, 0);
        }
    }
}
