/*
 * Drives a throwable plug that the hero can carry and throw, and that can sit jammed in place,
 * where it grows a 40 by 40 hit box, ignores gravity, shakes on a timer and flashes white when
 * shot. SetPlug switches between the jammed and free states, and PickUpByHero swaps the hit box
 * back to the original for the pickup attempt. LoadAdditionalContent collects the level's
 * waterfalls, and each Update checks them: touching one splashes the plug back to the position it
 * had when it was built.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class PickupPlug : PickUpItem, IShootable
    {
        /// <summary>
        /// Collision box captured at construction, restored whenever the plug is unplugged or the
        /// hero tries to pick it up.
        /// </summary>
        private Rectangle origColDef;
        /// <summary>
        /// Updates left to show the white shader flash; a value of 7 keeps the effect on for 6
        /// updates.
        /// </summary>
        private int flashDelay;
        /// <summary>
        /// Updates until the next idle shake while plugged.
        /// </summary>
        private int shakeDelay;

        private bool isPlugged;
        private ShakerMovement shakeMove;
        /// <summary>
        /// Stays null until LoadAdditionalContent runs, which is why Update checks it before use.
        /// </summary>
        private List<WaterfallRepeatable> waterfallList; //Reference to Level waterfall animators. Used to create splash effect & reset position. 
        private Vector2 origPos; //Position the plug returns to after a splash. 

        public bool IgnoreAim => false;

        public PickupPlug(Level level, TextureSprite self, Gravity grav): base(level, self, grav, 4, -16, 0, false, 0)
        {
            origPos = self.Pos;
            origColDef = self.collisionDefinition;

            self.CreateAnimations(level, 2, true);
            self.DefineAnimation(1, 0, 0, 0.12f, -1);
            self.DefineAnimation(6, -1, 0, 0.08f, -1);
            self.SetOrigin(20, 20);
            IsThrowable = true;
            CanEnemyPickUp = false;
            SpeedMax = 7;
            HeroDamage = 0;
            EnemyDamage = 0;
            ignorePlayerMustBeAbove = true;
            heroCollisionSoundEffect = "strike2";
            if (self.spriteID.IsNull())
            {
                self.spriteID = "plug" + self.spriteID;
            }
            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
            level.AddToEnemyList(self);
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();
        }

        public override void LoadAdditionalContent()
        {
            // Collected here rather than in the constructor, so the lookup happens at the
            // content-loading stage of the level.
            waterfallList = level.GetInteractiveAnimators<WaterfallRepeatable>();
            base.LoadAdditionalContent();
        }

        public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null)
        {

            // The pickup test runs against the normal hit box, not the enlarged plugged one, and
            // the detectors are rebuilt to match it.
            self.SetCollisionDefinition(origColDef);
            grav.RecalculateDetectors(self);
            bool wasPickedUp = base.PickUpByHero(origCollisions, origIsCarrying);
            // A failed pickup while plugged puts the enlarged box back, so the plug keeps its
            // plugged size.
            if (!wasPickedUp && isPlugged)
            {
                self.SetCollisionDefinition(-20, -20, 40, 40);
                grav.RecalculateDetectors(self);
            }

            return wasPickedUp;
        }

        public void SetPlug(bool wasPlugged)
        {
            isPlugged = wasPlugged;
            if (isPlugged)
            {
                self.SetCollisionDefinition(-20, -20, 40, 40);
                // The first idle shake comes after 180 updates, and later ones every 120 (see
                // Update).
                shakeDelay = 180;
                shakeMove.SetShakeAmount(5, 5, true);
                AdjustAngle(self.angle);
                ResetThrow();
                // Gravity is switched off so the plugged sprite stays where it was set.
                grav.active = false;
                self.Animator.setAnimation(1);

                if (self.IsInsideView(level))
                    AudioManager.PlaySound("PickupPlugSetPlug", "knifeHit");
            }
            else
            {
                self.SetCollisionDefinition(origColDef);
                AdjustAngle(0);
                self.Animator.setAnimation(0);
            }
        }

        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Shots are ignored while the plug is being carried.
            if (!IsPickedUp)
            {
                if (isPlugged)
                {
                    flashDelay = 7;
                    shakeMove.SetShakeAmount(3, 3, true);
                    shakeDelay = 120;
                    AudioManager.PlaySound("PickupPlugShotWhenPlugged", "jumpHard");
                }
                else
                {
                    level.effects.CreateHitSteamEffect(self.X, self.Y, 0, 180, 3, 8, self.Layer);
                    shakeMove.SetShakeAmount(3, 3, true);
                    // The launch angle is 225 degrees by default and 315 degrees when the bullet
                    // is to the right of the hero.
                    int direction = 225;
                    if (bullet.self.X > level.hero.X)
                        direction = 315;
                    self.Y--;
                    Launch(Geometry.Rad(direction), 0.5f);
                    AudioManager.PlaySound("PickupPlugHit", "sndHit");
                    PlayerThrown = true;
                }
            }
        }

        /// <summary>
        /// Always reports that no damage was taken.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }
        public override void Update(Sprite parent)
        {
            if(flashDelay > 0)
            {
                flashDelay--;
                // The effect stays on while the counter is above zero: starting from 7 it is on
                // for 6 updates and goes off when the counter reaches 0.
                self.UseEffect = flashDelay > 0;
            }

            if (isPlugged)
            {
                shakeDelay--;
                // The timer resets to 120 even when the plug is off screen, so shakes stay
                // periodic without playing sound out of view.
                if (shakeDelay <= 0)
                {
                    if (self.IsInsideView(level))//To avoid sound when it is not on screen
                    {
                        AudioManager.PlaySound("PickupPlugShake", "jumpHard");
                        shakeMove.SetShakeAmount(2, 2, true);
                    }
                    shakeDelay = 120;
                }
            }

            if (waterfallList != null)
            {
                foreach (WaterfallRepeatable waterfall in waterfallList)
                {
                    // Waterfalls already marked for deletion are skipped.
                    if (!waterfall.self.ShouldDelete() && waterfall.Overlaps(self.collisionRect))
                    {   
                        AudioManager.PlaySound("PlugSplash", "splashShort");
                        level.effects.CreateSmallExplosion(self.Pos, self.Layer);
                        // Clearing gravity force and velocity along with the position stops the
                        // plug from carrying its fall speed into the reset spot.
                        grav.force = 0;
                        self.SetPosition(origPos);
                        SetVelocity(0, 0);                        
                    }
                }
            }
            // Runs after the waterfall reset, so the base update works from the restored position
            // and zero velocity.
            base.Update(parent);
        }

        public void AdjustAngle(float angle)
        {
            self.angle = angle;
            // Detectors are rebuilt after each angle change so they match the new rotation.
            grav.RecalculateDetectors(self);
        }
    }
}
