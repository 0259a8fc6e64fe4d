/*
 * A horizontal ward: it slides along the width of its track to match the hero's X, and fires round
 * bullets up or down toward the hero. The base constructor first builds the track through the
 * overridden CreateRopes; this constructor then keeps the track as ropeRect and swaps the upright
 * collision box for a flat one. bulletDamage sets the stun, flash and defeat state. Update counts
 * those timers down, steers, flips toward the hero and drives the charge-and-shoot cycle before it
 * calls the base Update. It has no web or action handling of its own.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class WardHorizontal : BaseWard
    {
        /// <summary>
        /// Copy of definedRectangles[0], the track that the ward's X is clamped to.
        /// </summary>
        protected Rectangle ropeRect;
        public WardHorizontal(Level level, TextureSprite self, string[] args)
            : base(level, self, args)
        {
            health = 1;
            ropeRect = self.definedRectangles[0];
            // Replaces the base's upright box, and the obstacle box after it, with a flat 50 by 16
            // one; unlike the base, the obstacle box is not pulled in.
            self.SetCollisionDefinition(-25, -8, 50, 16);

            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
        }

        /// <summary>
        /// Runs from the base constructor before ropeRect is set, so it reads definedRectangles[0]
        /// directly. The track sprites are rotated to lie along the track at the ward's Y: the top
        /// cap sits at the right end and the bottom cap at the left. The middle starts 19 pixels in
        /// and is Width-24 long, so a 300-pixel-wide track gets a 276-pixel middle.
        /// </summary>
        protected override void CreateRopes(string layerName)
        {
            SpriteList layer = level.layerDictionary[layerName];

            Rectangle rect = self.definedRectangles[0];

            sprRopeTop = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\sprAegisRopeTop_20x19", 20, 19, rect.Right, self.Y, layer, true);
            sprRopeTop.origin = new Vector2(10, 0);
            sprRopeTop.angle = Utility.ToRadians(90);

            sprRopeBottom = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\sprAegisRopeBottom_24x23", 24, 23, rect.Left, self.Y, layer, true);
            sprRopeBottom.origin = new Vector2(12, 23);
            sprRopeBottom.angle = Utility.ToRadians(90);


            sprRopeMiddle = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\sprAegisRopeMiddle_8x64", 8, 64, rect.Left + 19, self.Y, layer, true);
            sprRopeMiddle.origin = new Vector2(4, 0);
            sprRopeMiddle.zOrder = -1000;
            sprRopeMiddle.TexRenderer.Repeat = true;
            sprRopeMiddle.angle = Utility.ToRadians(270);
            sprRopeMiddle.SetSourceRect(0, 0, 8, rect.Width - 24);
            sprRopeMiddle.SetDestinationRectHeight(sprRopeMiddle.TexRenderer.SourceRect.Height);
        }

        /// <summary>
        /// Update calls this with (X, Y+8). An unflipped shot therefore starts at Y+16 heading down
        /// (90 degrees), and a flipped one, with the hero above, starts at Y-16 heading up. It is
        /// declared without override, so only calls made through this class reach it. The bullet
        /// goes to spriteLayer, not the enemy list, and is bounded by definedRectangles[1] and the
        /// view.
        /// </summary>
        protected TextureSprite CreateBullet(int x, int y)
        {
            AudioManager.PlaySound("WardHorizontalCreateBullet", "sndLaser01");

            Vector2 vect = new Vector2(x, y + 8);
            float angle = Utility.ToRadians(90);

            if (self.IsFlipped)
            {
                vect.Y = y - 24;
                angle = Utility.ToRadians(270);
            }

            TextureSprite tempBullet = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, (int)vect.X, (int)vect.Y, level.spriteLayer, true);
            // Drawn above nearly everything, with an 8 by 8 collision box centred on its origin.
            tempBullet.zOrder = 9999999;
            tempBullet.SetCollisionDefinition(new Rectangle(-4, -4, 8, 8));
            tempBullet.UpdateOffscreen = true;
            tempBullet.angle = angle;
            tempBullet.setOriginMiddle();
            tempBullet.CreateAnimations(level, 1, true);
            tempBullet.DefineAnimation(8, -1, 0, 0.1f, -1, "");
            Phantom phantom = new Phantom(level, tempBullet);
            phantom.LoadAdditionalContent();
            tempBullet.AddAnimator(phantom);
            tempBullet.spriteID = "aegisBullet" + GameInfo.UniqueSpriteId;
            // Speed 3 along the chosen angle with a white colour list and no trail; the bullet
            // collides with walls and cannot be punched.
            var temp = new EnemyBulletMovement(level, tempBullet, 3, angle, 25, new List<Color>() { Color.White });
            temp.leaveTrail = false;
            temp.IgnoreWallCollisions = false;
            temp.InvulnerableToPunch = true;
            tempBullet.AddAnimator(temp);
            tempBullet.AddAnimator(new DeleteOutsideRectAndView(level, tempBullet, self.definedRectangles[1]));
            return tempBullet;
        }

        /// <summary>
        /// Dead wards ignore bullets. A spin attack while hurtDelay is zero costs one health, and a
        /// spin attack during a stun does nothing, not even the base call. Any other bullet stuns
        /// the ward and is reflected, with no exception by type.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (health <= 0)
                return;
            if (bullet.bulletType == BulletType.HeroSpinAttack)
            {
                if (hurtDelay <= 0)
                {
                    health--;
                    if (health <= 0)
                    {
                        // Inline version of Defeat without camera shake: the sideways speed is 2
                        // minus a random amount, and frame 2 with hurtDelay 35 starts the
                        // explosion countdown in Update.
                        self.Animator.setAnimation(0);
                        self.Animator.CurrentFrame = 2;
                        self.Animator.active = false;
                        hurtDelay = 35;

                        particleMovement.active = true;
                        particleMovement.gravity = 0.15f;
                        particleMovement.frictionX = 0.05f;
                        particleMovement.hspeed = 2 - Utility.Randomize(4);
                        particleMovement.pos = new Vector2(self.X, self.Y);
                        bulletCollision = BulletCollisionType.Destroy;

                        AudioManager.PlaySound("WardHorizontalSpun", "sndEnemyDeath");

                        // A bullet left of the ward gives a positive vspeed; otherwise the vspeed
                        // is negative.
                        if (bullet.self.X < self.X)
                        {
                            particleMovement.vspeed = 3 + Utility.Randomize(1);
                        }
                        else
                        {
                            particleMovement.vspeed = -(3 + Utility.Randomize(1));
                        }
                    }
                    else
                    {
                        AudioManager.PlaySound("WardHorizontalHit", "sndHit");
                        // A surviving ward waits twice the normal interval before its next shot.
                        shootTimer = shootTimerMax * 2;
                        self.Animator.setAnimation(0);
                        self.Animator.active = false;
                        SetShakeAmount(3, 0f);
                        hurtDelay = 15;
                        flashDelay = 7;

                        level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0f, 180f, 3, 0, null, 99999, -1f);
                    }

                    base.bulletDamage(bullet, parent, damage, isProjectile);
                    return;
                }
            }
            else
            {
                self.Animator.setAnimation(0);
                self.SpriteRenderer.SetUseEffect(true);
                self.Animator.active = false;
                shootTimer = 60;
                self.Animator.CurrentFrame = 1;
                hurtDelay = 12;
                flashDelay = 7;

                bulletCollision = BulletCollisionType.Reflect;

                base.bulletDamage(bullet, parent, damage, isProjectile);
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                sprRopeMiddle.spriteID = "lolsnes";
                bool follow = level.cam.IsCloseWithinView(self.X, self.Y);
                Sprite hero = level.hero;
                bool heroClose = hero.collisionRect.Intersects(self.definedRectangles[1]);
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.SpriteRenderer.SetUseEffect(flashDelay > 0);
                }
                // Flipped whenever the hero's centre is above the ward's centre, which turns the
                // next bullet upward.
                self.IsFlipped = level.hero.CenterY < self.CenterY;
                // Defeat countdown. The separate hurtDelay decrement below also runs in this
                // state, so from 35 it falls by two per update and the explosion comes on the 18th
                // update.
                if (self.Animator.CurrentFrame == 2 && self.Animator.CurrentAnimation == 0)
                {
                    hurtDelay--;
                    if (hurtDelay <= 0)
                    {
                        self.destroy();
                        level.effects.CreateExplosionCentered(self.Pos, self.Layer, Color.GreenYellow, null, true);
                    }
                }
                else
                {
                    if (heroClose && hurtDelay <= 0 && shootTimer > 0)
                    {
                        shootTimer--;
                        if (shootTimer <= 0)
                        {
                            self.Animator.active = true;
                            self.Animator.setAnimation("charge");
                        }
                    }

                    if (follow || heroClose)
                    {
                        // Tracks the hero's X, clamped 32 pixels inside ropeRect. The left limit
                        // plays the impact toward the left (direction 2) and the right limit
                        // toward the right (0), once per arrival and only while follow holds.
                        self.X = level.hero.X;
                        self.X = Utility.Clamp(self.X, ropeRect.Left + 32, ropeRect.Right - 32);
                        if (self.X == ropeRect.Left + 32 || self.X == ropeRect.Right - 32)
                        {
                            if (!bangedWall)
                            {
                                bangedWall = true;
                                if (follow)
                                {
                                    if (self.X == ropeRect.Left + 32)
                                        CheckCollisionEffect(2);
                                    else
                                        CheckCollisionEffect(0);
                                }
                            }
                        }
                        else
                        {
                            bangedWall = false;
                        }
                    }
                }


                // This sits outside the defeat check, so it also counts down the defeat delay; at
                // zero it restores the normal frame after a stun.
                if (hurtDelay > 0)
                {
                    hurtDelay--;
                    if (hurtDelay <= 0)
                    {
                        self.Animator.CurrentFrame = 0;
                    }
                }
                // Charge fires one bullet and switches to shoot, and shoot ends in the stopped
                // idle animation. shootTimer is refilled only here.
                if (self.Animator.AnimationFinished)
                {
                    string text = self.Animator.AnimationPlaying;
                    if (text == "charge")
                    {
                        self.Animator.setAnimation("shoot");
                        CreateBullet(self.X, self.Y + 8);
                        shootTimer = shootTimerMax;
                    }
                    else if (text == "shoot")
                    {
                        self.Animator.setAnimation(0);
                        self.Animator.active = false;
                    }
                }
            }
            base.Update(parent);
        }
    }
}
