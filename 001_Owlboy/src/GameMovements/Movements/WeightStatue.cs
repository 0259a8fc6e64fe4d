/*
 * A breakable statue that breaks only when a heavy weight is thrown into it or after three hero
 * spin attacks; Geddy's bullets bounce off it. Breaking it switches to the broken animation and
 * spawns debris, explosions, and copper and silver coins. It also sets a level flag keyed by the
 * sprite id plus the level file name. The constructor reads that flag, so a statue broken earlier
 * is built already broken and inactive. Hit handling runs only while the intact animation 0 is
 * showing, and DestroyStatue checks active so its rewards are given once.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using ItemMovements = Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
    public class WeightStatue : ShootableObject, ItemMovements.ICoinSpawner
    {
        #region Fields

        /// <summary>
        /// Copied from the NumCopper, NumSilver and NumBlue properties in the constructor; they
        /// serve as loop counts when coins drop.
        /// </summary>
        private int copperCoins, silverCoins, blueCoins;

        /// <summary>
        /// Spin attack hits left before the statue breaks.
        /// </summary>
        private int hp = 3;

        #endregion


        #region Constructor

        public WeightStatue(Level level, TextureSprite self)
            : base(level, self)
        {
            hp = 3;
            // A sprite without an id gets a unique one, because FlagId is built from it.
            if (self.spriteID.IsNull())
                self.spriteID = "weightStatue" + GameInfo.UniqueSpriteId;
            self.AddTextures(level, @"Levels\DungeonVellie\_WeightStatue\", "statueStump");
            // Animation 0 is the intact statue and 1 is the broken stump; the constructor and
            // DestroyStatue select 1.
            self.CreateAnimations(level, 2);
            self.DefineAnimation(1, -1, 0, 0.12f);
            self.DefineAnimation(1, -1, 0, 0.12f);

            // The hit box reaches 8 px left of and 5 px above the sprite, and measures 80 by 64.
            self.SetCollisionDefinition(-8, -5, 80, 64);


            // Registered with the level as an obstacle until the statue is destroyed.
            self.ObstacleCollisionList = new Microsoft.Xna.Framework.Rectangle[1] { new Microsoft.Xna.Framework.Rectangle(1, 15, 62, 58) };
            level.AddToObstacleList(self);


            self.ObstacleEnabled = true;

            this.flashEffect = new FullColorShader(this._spriteHandler);
            this.flashEffect.LoadEffect();

            this.reflectShader = new ReflectShader(this._spriteHandler, self, 0.05f, 0.05f);
            // The reflect shader's tick count is lowered by four from the value it started with.
            reflectShader.Ticks = reflectShader.Ticks.Value - 4;

            ScareGeddy = false;
            copperCoins = NumCopper;
            silverCoins = NumSilver;
            blueCoins = NumBlue;
            knockBackAmount = 0.25f;


            // check if flag is set to clear
            if (level.Flags[FlagId] > 0)
            {
                // The statue was already destroyed, so it shows the stump, ignores bullets, stops
                // being an obstacle and stops acting.
                self.Animator.setAnimation(1);
                bulletCollision = BulletCollisionType.Nothing;
                self.ObstacleEnabled = false;
                active = false;
            }
        }
        #endregion
       

        #region Properties

        /// <summary>
        /// The saved coin value counts copper as 1, silver as 2 and blue as 5: 3 + 2*2 + 0*5 = 7.
        /// </summary>
        public int NumCopper => 3;

        public int NumSilver => 2;

        public int NumBlue => 0;

        /// <summary>
        /// Combines the sprite id and the level file name, so each statue in each level has its own
        /// flag.
        /// </summary>
        public string FlagId => this.self.spriteID + this.level.fileName;
        #endregion

        #region Methods

        public override void Update(Sprite parent)
        {
            UpdateFlashEffect();
            base.Update(parent);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null)
        {
            // Once the broken animation is showing, hits go straight to the base class.
            if (self.Animator.CurrentAnimation == 0)
            {
                if (isProjectile)
                {
                    if (bullet != null)
                    {
                        // Only a projectile whose sprite carries WeightBigMovement breaks the
                        // statue; other projectiles do nothing here.
                        var weightMove = bullet.self.GetAnimator<WeightBigMovement>();
                        if (weightMove != null)
                        {
                            DestroyStatue();
                        }
                    }
                }
                else
                {
                    // Non-projectile hits default to no bullet collision unless one of the cases
                    // below changes it.
                    this.bulletCollision = BulletCollisionType.Nothing;
                    var bulletType = bullet.GetBulletType;
                    if (bulletType == BulletType.HeroSpinAttack)
                    {
                        // Spin attacks take hp from 3 to 2 and 1 with a shake and flash; the third
                        // hit reaches 0 and destroys the statue.
                        hp -= 1;
                        if (hp <= 0)
                        {
                            DestroyStatue();
                        }
                        else
                        {

                            bulletCollision = BulletCollisionType.Destroy;

                            SetShakeAmount(3f, 0f, true);

                            AudioManager.PlaySound("TortoiseStatueBreakableHit", "sndHit");
                            CreateHitSteamEffect(self.CenterX, self.CenterY, 0, Utility.Randomize(360f), 3,
                                8 + Utility.Randomize(8));
                            flashDelay = 12;
                        }
                    }

                    if (bulletType == BulletType.GeddyBullet)
                    {
                        reflectShader.Offset = 0.05f;
                        // Starts the reflect effect for the shader's tick count.
                        this.reflectDelay = reflectShader.Ticks.Value;

                        // Geddy's shots are reflected instead of being destroyed.
                        bulletCollision = BulletCollisionType.Reflect;
                        SetShakeAmount(3f, 0f, true);
                    }

                    if (newBullet != null)
                    {
                        newBullet.noEffect = false;
                    }

                }
            }

            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        /// <summary>
        /// Always refuses damage through this path; the statue only breaks through bulletDamage.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            return false;
        }

        private void DestroyStatue()
        {
            // active is set to false at the end, so a second call does nothing.
            if (active)
            {
                hp = 0;

                CreateDestroyEffect();
                for (int i = 0; i < 3; i++)
                {
                    // Three small explosions at random points from 16 px left of and above the
                    // centre to 16 px right of and 32 px below it.
                    level.effects.CreateSmallExplosion(
                        new Vector2(self.CenterX - 16 + Utility.Randomize(32),
                            self.CenterY - 16 + Utility.Randomize(48)),
                        self.Layer, 0,
                        -1);
                }
                level.CoinMaker.SaveCoinValue(NumCopper + NumSilver * 2 + NumBlue * 5);
                level.Flags[FlagId] = 1;
                // Coins burst from the centre onto the level's sprite layer, using the counts
                // copied in the constructor.
                for (int i = 0; i < copperCoins; i++)
                {
                    level.CoinMaker.PlaceCopperCoin(this, self.CenterX, self.CenterY, level.spriteLayer, true, 3f, 2f);
                }
                for (int i = 0; i < silverCoins; i++)
                {
                    level.CoinMaker.PlaceSilverCoin(this, self.CenterX, self.CenterY, level.spriteLayer, true, 3f, 2f);
                }
                self.Animator.setAnimation(1);
                AudioManager.PlaySound("WeightStatueDestroyedByWeight", "sndEnemyDeath");
                AudioManager.PlaySound("WeightStatueDestroyedByWeight", "sndExplosionSmall2");
                bulletCollision = BulletCollisionType.Nothing;
                this.self.ObstacleEnabled = false;
                active = false;
                level.Flags[FlagId] = 1;
            }
        }

        private void CreateDestroyEffect()
        {
            for (int i = 0; i < 10; i++)
            {
                // Ten pieces spread across the collision rectangle's full width and its upper
                // half.
                int xpos = self.collisionRect.Left +
                           Utility.Randomize(self.collisionRect.Width);
                int ypos = self.collisionRect.Top +
                           Utility.Randomize(self.collisionRect.Height / 2);
                TextureSprite spr = TextureSprite.CreateSprite(level, @"Effects\statueDebris_29x21_strip2", 29, 21, xpos, ypos,
                    self.Layer);

                spr.setOriginMiddle();
                spr.SetCollisionDefinition(-8, -8, 16, 16);
                // Each piece moves along the direction from the bottom centre to its spawn point,
                // so pieces fly outward and upward.
                var direction = Geometry.PointDirection(self.CenterX, self.collisionRect.Bottom, xpos, ypos);
                var spd = Geometry.ToVector(3f + Utility.Randomize(1f), direction);

                var movement = new ParticleMovement(level, spr, true, spd.X, spd.Y,
                    Utility.Randomize(0.5f), 0.12f);

                movement.bounceFromGround = true;

                movement.grav.active = true;

                movement.grav.PullDelay =
                movement.grav.MaxPull = 0.3f;
                movement.grav.force = movement.vspeed;
                movement.grav.FloatingPointPrecision = true;


                movement.grav.Bounce = true;
                movement.grav.RecalculateDetectors(spr);



                movement.IgnoreObstacles = true;

                movement.rotateSpeed = -10 + Utility.Randomize(20f);


                movement.frictionX = 0.02f;
                movement.PlaySound = false;

                movement.grav.DisableShadow = true;

                spr.AddAnimator(movement);
                var destroyMovement = new FadeOutAndDestroy(level, spr, 0.05f, 0);
                // Pieces wait 60 steps before they start fading.
                destroyMovement.delaySteps = 60;
                spr.AddAnimator(destroyMovement);
            }
        }
        #endregion
    }
}
