/*
 * Fruit hanging from a pulley that the hero grabs in flight and pulls loose. FruitPulley wraps an
 * inactive Fruit movement on the same sprite. While grabbed, it crops the drawn height to follow
 * how far the sprite has risen from its resting Y. Pop hands the fruit straight to the hero. Two
 * qualifying bullet hits or a spectre attack instead call PopNoPickup, which drops the fruit free.
 * Both pops activate the Fruit, give it a pickup-sized collision box, and remove this movement so
 * the Fruit drives the sprite from then on.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
	public class FruitPulley : PulleyObject, IShootable
	{
        /// <summary>
        /// Fruit movement kept inactive and unshootable while hanging, so only the pulley reacts.
        /// Both pops switch it on.
        /// </summary>
        Fruit fruitPickup;
        /// <summary>
        /// Sprite Y after recentring, used as the rest position for the crop in Update.
        /// </summary>
        int origY;
        /// <summary>
        /// Drawn height at rest, taken from args[1]; 0 when not given.
        /// </summary>
        int cutOffsetY;
        /// <summary>
        /// Hits left before the fruit drops on its own; starts at 2.
        /// </summary>
        int hp;

        public bool IgnoreAim
        {
            get
            {
                return false;
            }
        }

        public FruitPulley(Level level, TextureSprite self, string[] args) : base(level, self)
        {

            fruitPickup = new Fruit (level, self);
            fruitPickup.active = false;
            fruitPickup.AdjustAngleOnGrab = false;
            fruitPickup.CanBeShot = false;
            self.AddAnimator(fruitPickup);


            grav.willAffectSwitches = false;
            // The fruit animation is paused while hanging; PopNoPickup restarts it.
            self.Animator.active = false;

            // Recentring the origin moves the drawn sprite, so X and Y are shifted by the origin
            // change (truncated to int).
            var originOld = self.origin;
            self.setOriginMiddle();
            self.X += (int)(self.origin.X - originOld.X);
            self.Y += (int)(self.origin.Y - originOld.Y);

            int halfWidth = self.Width / 2;
            // The collision box spans the full width, from 20 above the origin to 10 below it.
            self.SetCollisionDefinition(-halfWidth, -20, self.Width, 30);
            grav.RecalculateDetectors(self, 0);

            HeroOffsetY = 22;
            RotateOnPull = true;
            AdjustAngleOnGrab = false;
            IsFlyingInteraction = true;

            mp = 0;
            hp = 2;
            PullHeight = 4;


            // Taken after the position shift, so it matches the Y that Update compares against.
            origY = self.Y;

            MaxPullHp = 4;
            cutOffsetY = 0;
            if (args != null) {
                if(args.Length > 0) {
                    // args[0] sets both the maximum and the current pull strength.
                    MaxPullHp = Parse.AsInt(args[0]);
                    CurrentPullHp = MaxPullHp;
                }
                if(args.Length > 1) {
                    cutOffsetY = Parse.AsInt(args[1]);
                    Rectangle destOld = self.DestinationRect;
                    Rectangle sourceOld = self.TexRenderer.SourceRect;

                    // Only cutOffsetY rows are drawn, in both destination and source, so the
                    // sprite starts cropped.
                    self.SetDestinationRectBounds(destOld.Width, cutOffsetY);
                    self.SetSourceRectBounds(sourceOld.Width, cutOffsetY);
                }
            }
        }

        public override void Interact()
        {
            // The sprite is drawn in front of the hero while grabbed and behind it after release.
            self.zOrder = level.hero.zOrder + 1;

            base.Interact();
        }
        public override void ReleaseGrab()
        {
            self.zOrder = level.hero.zOrder - 1;

            base.ReleaseGrab();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // When GameInfo.aaaa_IsNGC is set, the sprite is shown only while
            // GraphicsInfo.AnimateBackdrops is on.
            if (GameInfo.aaaa_IsNGC)
            {
                if (!GraphicsInfo.AnimateBackdrops)
                {
                    self.Visible = false;
                }
                else
                {
                    self.Visible = true;
                }
            }

            if (IsGrabbed())
            {
                // dif is how far the sprite sits above its rest Y, and the drawn height grows by
                // it, clamped to 0..Height. Example: origY 100, cutOffsetY 10 and Y+offsetY 94
                // give dif 6 and 16 rows. At Y+offsetY 110 the result is 0 rows.
                int dif = origY - (self.Y + self.offsetY);
                int newCut = cutOffsetY + dif;
                newCut = Utility.Clamp(newCut, 0, self.Height);
                self.SetDestinationRectBounds(self.Width, newCut);
                self.SetSourceRectBounds(self.Width, newCut);
            }
        }

        public override void Pop()
        {
            // Three dust puffs are scattered around the fruit with Utility.Randomize and drawn
            // over everything with zOrder int.MaxValue.
            for (int i = 0; i < 3; i++)
            {
                //Spawn a dust effect.
                TextureSprite dust = level.effects.CreateDustEffect(self.X + 16 - Utility.Randomize(32), self.Y + Utility.Randomize(8), 0, self.Layer);
                if (dust != null)
                {
                    dust.zOrder = int.MaxValue;
                }
            }

            // The fruit goes straight into the hero's hands with throws cancelled and
            // throwCooldown set to 2. It becomes active, angle-adjusting and shootable again.
            fruitPickup.PickUpByHero();
            fruitPickup.CancelThrow();
            fruitPickup.throwCooldown = 2;
            fruitPickup.active = true;
            fruitPickup.AdjustAngleOnGrab = true;
            fruitPickup.CanBeShot = true;

            level.heroMove.SetAnim("flyCarry");
            level.heroMove.isCarrying = true;
            // The pulley stops acting and can no longer be interacted with.
            active = false;
            IsInteractable = false;

            // Collision height depends on the texture: 29 for the white and carrot veggies, 26 for
            // purple, 27 for the yellow fruit, and 24 otherwise.
            switch (self.Texture)
            {
                case "pickups\\fruit\\spr_veggiewhite_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 29);
                    break;
                case "pickups\\fruit\\spr_veggiecarrot_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 29);
                    break;
                case "pickups\\fruit\\spr_veggiepurple_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 26);
                    break;
                case "pickups\\fruit\\spr_fruityellow_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 27);
                    break;
                default:
                    self.SetCollisionDefinition(-8, -8, 16, 24);
                    break;
            }
            grav.RecalculateDetectors(self, 0);

            //Delete the animator
            self.SpriteAnimators.Remove(this);
            grav.MaxFallSpeed = 8f;
            grav.MaxPull = 0.5f;
            grav.PullDelay = 0.5f;

            //Make the camera follow the player again:
            level.cam.setTarget(level.heroMove.focusPoint);
            level.cam.setWeightX(0.0f);
            level.cam.EaseIn = false;

            // Removes the pull crop so the full sprite is drawn.
            self.SetDestinationRectBounds(self.Width, self.Height);
            self.SetSourceRectBounds(self.Width, self.Height);


        }

        public void PopNoPickup()
        {
            for (int i = 0; i < 3; i++)
            {
                //Spawn a dust effect.
                TextureSprite dust = level.effects.CreateDustEffect(self.X + 16 - Utility.Randomize(32), self.Y + Utility.Randomize(8), 0, self.Layer);
                if (dust != null)
                {
                    dust.zOrder = int.MaxValue;
                }
            }

            // Lifts the sprite one pixel at a time while grav.CheckBottom reports true, by at most
            // 32 pixels.
            int limit = 32;
            while(limit > 0 && grav.CheckBottom(null)) {
                limit--;
                self.Y--;
            }

            fruitPickup.active = true;
            fruitPickup.AdjustAngleOnGrab = true;
            fruitPickup.CanBeShot = true;
            // The fruit is marked as already picked up and popped up at 270 degrees with speed
            // 0.5.
            fruitPickup.SetHasBeenPickedUp();
            fruitPickup.Launch(Geometry.Rad(270), 0.5f);

            self.Animator.setAnimation(0);
            self.Animator.active = true;

            active = false;
            IsInteractable = false;

            switch (self.Texture)
            {
                case "pickups\\fruit\\spr_veggiewhite_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 29);
                    break;
                case "pickups\\fruit\\spr_veggiecarrot_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 29);
                    break;
                case "pickups\\fruit\\spr_veggiepurple_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 26);
                    break;
                case "pickups\\fruit\\spr_fruityellow_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 27);
                    break;
                default:
                    self.SetCollisionDefinition(-8, -8, 16, 24);
                    break;
            }
            grav.RecalculateDetectors(self, 0);

            self.SpriteAnimators.Remove(this);
            grav.MaxFallSpeed = 8f;
            grav.MaxPull = 0.5f;
            grav.PullDelay = 0.5f;

            self.SetDestinationRectBounds(self.Width, self.Height);
            self.SetSourceRectBounds(self.Width, self.Height);

            // Unlike Pop, this moves the fruit to the level's sprite layer and leaves the camera
            // untouched.
            self.Layer = level.spriteLayer;
        }

        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Only non-projectile bullets other than AlphonseLighter count. Each one shakes and
            // flashes the fruit, destroys the bullet and costs one hp, so the second such hit
            // drops the fruit through PopNoPickup. Anything else passes through.
            if (bullet != null && !isProjectile) {
                if(bullet.GetBulletType != BulletType.AlphonseLighter) {
                    Point center = self.collisionRect.Center;
                    level.effects.CreateHitSteamEffect(center.X, center.Y, Geometry.Rad(90f), 90f, 2, 4, self.Layer);

                    fruitPickup.Shake(3, 0);
                    fruitPickup.Flash();
                    bulletCollision = BulletCollisionType.Destroy;

                    AudioManager.PlaySound("FruitPulleyHit", "sndHit");

                    hp--;
                    if (hp <= 0)
                    {
                        PopNoPickup();
                    }
                }
                else {
                    bulletCollision = BulletCollisionType.Nothing;
                }

            }
            else {
                bulletCollision = BulletCollisionType.Nothing;
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // A spectre attack counts as one bullet hit, and every other action is ignored. The
            // method always returns false.
            if (action == "spectreAttack")
            {
                Point center = self.collisionRect.Center;
                level.effects.CreateHitSteamEffect(center.X, center.Y, Geometry.Rad(90f), 90f, 2, 4, self.Layer);

                fruitPickup.Shake(3, 0);
                fruitPickup.Flash();
                bulletCollision = BulletCollisionType.Destroy;

                AudioManager.PlaySound("FruitPulleyHit", "sndHit");

                hp--;
                if (hp <= 0)
                {
                    PopNoPickup();
                }
            }
            return false;
        }
	}
}
