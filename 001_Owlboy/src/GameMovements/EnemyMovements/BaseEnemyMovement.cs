/*
 * Provides the shared base for enemy animators. It holds damage, drop, resistance and collision
 * settings, and each frame it resets the tint and steps the sprite shake. A shake starts in
 * SetShakeAmount, which stores the magnitudes and sets a first offset; Update then calls
 * UpdateShake to flip and shrink that offset until it reaches zero. UpdateFlashEffect plays the
 * flash shader countdown first and the reflect shader countdown otherwise, and HitWall and
 * CreateReflection start those counters. Permanent death is saved as a level flag in OnDestroy and
 * read back in LoadAdditionalContent, which destroys the sprite when the flag is set. The
 * remaining helpers spawn smoke, white circle, steam and pixel particles around the enemy.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BaseEnemyMovement : SpriteAnimator, IShootable
    {
        // Animation slots and the frame delay shared by enemies that number their animations.
        protected const int ANIM_IDLE = 0;
        protected const int ANIM_RANGED = 2;
        protected const int ANIM_ATTACK = 3;
        protected const int ANIM_DIE = 4;
        protected const float ANIM_TIME_GENERAL = 0.12f;

        protected int enemyDamage;
        public string heroCollisionSoundEffect = "";

        public bool AlwaysPush = true;
        public string itemName = "BLUE_ISH";
        /// <summary>
        /// DropItem compares this with GameInfo.random.Next(100), which yields 0 to 99, using
        /// &lt;=, so 99 and 100 pass every roll and 0 still passes one roll in 100.
        /// </summary>
        public int dropChance = 100;

        public DamageResistance DamageResistance;

        public int fireDamage = 0;
        public int lightningDamage = 0;

        /// <summary>
        /// When set, OnDestroy stores flag 1 for this sprite in the level, and
        /// LoadAdditionalContent checks that flag to call OnPermanentDeath.
        /// </summary>
        public bool PermanentDeath { get; set; }

        public bool ScareGeddy = true;
        public bool KnockOutHero { get; set; }
        public bool KnockOutGeddy = false;

        public int health;

        public bool IgnoreCollision = false;
        public bool CollideWithGunner = false;

        public BulletCollisionType bulletCollision { get; set; }

        public bool IgnoreThrownItems { get; protected set; }

        public bool IgnoreLockOn { get; set; }
        /// <summary>
        /// Read-only alias; setting IgnoreLockOn changes both.
        /// </summary>
        public bool IgnoreAim => IgnoreLockOn;
        public bool IgnoredByHammer = false;
        public bool InvulnerableToPunch = false;

        public bool canBeTangled = false;

        public bool stunned = false;

        /// <summary>
        /// Frames left before Update sets self.Tint back to white; 0 or less means no reset is
        /// pending.
        /// </summary>
        public int tintTimer = 0;

        /// <summary>
        /// Frames of the full-colour flash left; UpdateFlashEffect counts it down and it takes
        /// priority over reflectDelay.
        /// </summary>
        public int flashDelay = 0;
        /// <summary>
        /// Frames of the reflect shader left, started by CreateReflection from the shader's Ticks,
        /// or 10 when Ticks is unset.
        /// </summary>
        public int reflectDelay = 0;

        /// <summary>
        /// Sound name that bulletDamage passes to CreateReflection.
        /// </summary>
        protected string sndReflect = "jumpHard";

        public bool wiggleWhenTrappedInWeb = true;

        protected TextureSprite hero;

        protected PlatformMovement heroMovement;

        protected FullColorShader flashEffect;
        protected ReflectShader reflectShader;

        protected TwigWebController webController;

        public float knockBackAmount = 3;

        /// <summary>
        /// Shrunk reports true while this is above zero.
        /// </summary>
        protected int ShrinkTimer;

        protected Rectangle OrigColDef;
        protected Rectangle OrigDestRect;

        protected bool Squashed;

        /// <summary>
        /// The small threshold lets tiny leftover magnitudes count as no shake.
        /// </summary>
        public bool Shaking => shakeX > 0.001f || shakeY > 0.001f;
        public float shakeX = 0f;
        public float shakeY = 0f;

        /// <summary>
        /// Counts frames since SetShakeAmount; UpdateShake changes offsets only when this is a
        /// multiple of 4.
        /// </summary>
        private int shakeTimer;
        /// <summary>
        /// Subtracted from each shaking axis per step: a shake of 3 with 0.5 takes 6 steps, which
        /// is 24 frames, to stop.
        /// </summary>
        public float shakeDecay = 0.5f;

        protected string deathEventName;

        /// <summary>
        /// The name is stored even when null, which replaces any earlier one; only a name that
        /// passes Utility.IsNotNull is added to the level and then loaded.
        /// </summary>
        public void SetEventOnDeath(string eventName)
        {
            deathEventName = eventName;

            if (Utility.IsNotNull(eventName))
            {
                LevelCreator.AddEvent(level, eventName);
                LevelCreator.LoadEvent(level, eventName);
            }
        }

        //Put the things you want to happen when this boyt collides with Geddy here
        public virtual void OnHurtHero()
        {
        }

        /// <summary>
        /// Shakes the sprite, plays sndDeath under the "enemyDeathEffect" key, and spawns a white
        /// circle and steam, all at the centre of the collision rectangle; the steam gets a
        /// 360-degree angle with an angle offset of 180.
        /// </summary>
        public void CreateDeathEffect(string sndDeath, int steamAmount, int steamOffset, Vector2 shakeAmount)
        {
            SetShakeAmount(shakeAmount.X, shakeAmount.Y);
            AudioManager.PlaySound("enemyDeathEffect", sndDeath);
            CreateWhiteCircleEffect(self.collisionRect.Center.X, self.collisionRect.Center.Y);
            CreateHitSteamEffect(self.collisionRect.Center.X, self.collisionRect.Center.Y, Utility.ToRadians(360), 180, steamAmount, steamOffset);
        }

        /// <summary>
        /// Stores absolute magnitudes and resets the step counter, then sets a starting offset.
        /// With randomOffset, each nonzero axis starts at plus or minus its value, with the sign
        /// picked by Utility.Randomize(2). Otherwise the signed values are used as given: shakeX -2
        /// starts offsetX at -2 while the stored magnitude is 2.
        /// </summary>
        public void SetShakeAmount(float shakeX, float shakeY = 0, bool randomOffset = true)
        {
            this.shakeX = Utility.Abs(shakeX);
            this.shakeY = Utility.Abs(shakeY);

            shakeTimer = 0;

            if (randomOffset)
            {
                // A zero axis keeps whatever offset the sprite already has.
                if (shakeX != 0)
                {
                    int sPoz = Utility.Randomize(2);

                    if (sPoz == 0)
                    {
                        self.offsetX = (int)(-shakeX);
                    }
                    else
                    {
                        self.offsetX = (int)shakeX;
                    }
                }

                if (shakeY != 0)
                {
                    int sPoz = Utility.Randomize(2);

                    if (sPoz == 0)
                    {
                        self.offsetY = (int)(-shakeY);
                    }
                    else
                    {
                        self.offsetY = (int)shakeY;
                    }
                }
            }
            else
            {
                self.offsetX = (int)shakeX;
                self.offsetY = (int)shakeY;
                this.shakeX = Utility.Abs(shakeX);
                this.shakeY = Utility.Abs(shakeY);
            }
        }

        /// <summary>
        /// Every constructor sets movementType to "Enemy" and defaults bullet hits to Destroy; a
        /// subclass such as BrickMovement can overwrite bulletCollision after this.
        /// </summary>
        public BaseEnemyMovement(Level level)
            : base(level)
        {
            movementType = "Enemy";

            bulletCollision = BulletCollisionType.Destroy;
        }

        public BaseEnemyMovement(Level level, TextureSprite self)
            : base(level, self)
        {
            movementType = "Enemy";

            bulletCollision = BulletCollisionType.Destroy;
        }

        public BaseEnemyMovement(SpriteHandler spriteHandler)
            : base(spriteHandler)
        {
            movementType = "Enemy";

            bulletCollision = BulletCollisionType.Destroy;
        }

        public BaseEnemyMovement(SpriteHandler spriteHandler, TextureSprite self)
            : base(spriteHandler, self)
        {
            movementType = "Enemy";

            bulletCollision = BulletCollisionType.Destroy;
        }

        /// <summary>
        /// Caches the level's hero sprite and movement for subclasses. Then, for a permanent-death
        /// enemy whose level flag is 1, it calls OnPermanentDeath and returns.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            hero = level.hero;
            heroMovement = level.heroMove;

            if (PermanentDeath)
            {
                if (level.GetFlag(self) == 1)
                {
                    OnPermanentDeath();
                    return;
                }
            }
        }

        /// <summary>
        /// By default the sprite is destroyed; overrides can handle an enemy that has already died
        /// differently.
        /// </summary>
        protected virtual void OnPermanentDeath()
        {
            self.destroy();
        }

        public int EnemyDamage
        {
            get
            { return enemyDamage; }
            set
            { enemyDamage = value; }
        }

        public bool Shrunk => ShrinkTimer > 0;

        public void DropItem(Sprite enemySprite)
        {
            int r = GameInfo.random.Next(100);
            if (r <= dropChance)
            {
                if (itemName != "")
                {
                }
            }
        }

        /// <summary>
        /// Does nothing when self is null. Otherwise it spawns a 16x16 seed at the enemy centre on
        /// its layer and launches it at the given angle with speed 3 plus Utility.Randomize(1).
        /// </summary>
        public void DropSeed(Owlboy.GameMovements.Movements.SeedType seedType, float angle)
        {
            if (self != null)
            {
                TextureSprite seed = TextureSprite.CreateSprite(level, "Items\\Seeds\\yellow", 16, 16, self.CenterX, self.CenterY, self.Layer, true);
                DroppedSeed ds = new DroppedSeed(level, seed, seedType);
                ds.SetVelocity(3 + Utility.Randomize(1), angle);
                seed.AddAnimator(ds);
            }
        }

        public virtual void CollisionWithPlayer(TextureSprite sprHero)
        {
        }

        /// <summary>
        /// After the base cleanup, a permanent-death enemy records flag 1, and
        /// LoadAdditionalContent checks that flag on later loads.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);

            if (PermanentDeath)
            {
                level.Flag(self, 1);
            }
        }

        public void DropItem(int x, int y)
        {
            int r = GameInfo.random.Next(100);
            if (r <= dropChance)
            {
                if (itemName != "")
                {
                }
            }
        }

        /// <summary>
        /// Returns true on each frame a counter was running. Each counter switches the effect off
        /// on the frame it reaches 0: flashDelay 7 gives six frames with the effect on, and on the
        /// seventh call SetUseEffect(false) is made.
        /// </summary>
        public virtual bool UpdateFlashEffect()
        {
            if (flashDelay > 0)
            {
                // With no flash shader assigned, only the counter and the renderer toggle advance.
                if (flashEffect != null)
                    self.Shader = flashEffect;

                flashDelay--;
                self.TexRenderer.SetUseEffect(flashDelay > 0);

                return true;
            }
            else if (reflectDelay > 0 && reflectShader != null)
            {
                self.Shader = reflectShader;
                // Speed falls back to 0.01923077 per frame when unset.
                reflectShader.Offset += reflectShader.Speed.OrElse(0.01923077f);
                reflectDelay--;
                self.TexRenderer.SetUseEffect(reflectDelay > 0);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The base version acts only on the Reflect type: a bullet that has not been reflected and
        /// does not pierce triggers CreateReflection. Every other type, and the damage value, are
        /// ignored here, so changes to health are left to overrides.
        /// </summary>
        public virtual void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile = false, LightweightBullet newBullet = null)
        {
            if (bullet != null)
            {
                switch (bulletCollision)
                {
                    case BulletCollisionType.Reflect:
                    {
                        if (bullet.reflected == false)
                        {
                            if (bullet.pierce == false)
                            {
                                CreateReflection(sndReflect, this, bullet);
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Plays the sound, lets the bullet draw its reflect effect unless it is an
        /// AlphonseLighter, and restarts the enemy's reflect shader from StartOffset (default 0)
        /// for Ticks (default 10) frames, which UpdateFlashEffect then plays.
        /// </summary>
        public static void CreateReflection(string sndReflect, BaseEnemyMovement enemyMove, BulletMovement bullet = null)
        {
            AudioManager.PlaySound("enemyReflect", sndReflect);

            if (bullet != null && bullet.bulletType != BulletType.AlphonseLighter)
                bullet.CreateReflectEffect(enemyMove.self);

            if (enemyMove.reflectShader != null)
            {
                enemyMove.reflectDelay = enemyMove.reflectShader.Ticks.OrElse(10);
                enemyMove.reflectShader.Offset = enemyMove.reflectShader.StartOffset.OrElse(0);
            }
        }
        
		/// <summary>
		/// Default wall impact: a vertical shake of 3, a 7-frame flash, three steam puffs spread
		/// over 360 degrees 8 pixels from the centre, and a hit sound.
		/// </summary>
		public virtual void HitWall()
		{
            SetShakeAmount(0, 3);
            flashDelay = 7;

			CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 360, 3, 8);
			AudioManager.PlaySound("hitWallSound", "sndHit");
		}

        /// <summary>
        /// Stuns the enemy, links it to the web, snaps self to the integer centre of parent's
        /// collision rectangle and copies that position into pos, then sets endSearch to true and
        /// searchForEnemy to false.
        /// </summary>
        public virtual void TangleInWeb(TwigWebController webControl, TextureSprite parent, out bool endSearch, ref Vector2 pos, out bool searchForEnemy)
        {
            stunned = true;

            webController = webControl;

            webController.targetEnemy = parent;

            self.X = webController.targetEnemy.collisionRect.X + webController.targetEnemy.collisionRect.Width / 2;
            self.Y = webController.targetEnemy.collisionRect.Y + webController.targetEnemy.collisionRect.Height / 2;

            pos.X = self.X;
            pos.Y = self.Y;

            searchForEnemy = false;
            endSearch = true;

            AudioManager.PlaySound("enemyTangleInWeb", "sndWebWiggle");
        }

        /// <summary>
        /// Reverses TangleInWeb's stun and web link.
        /// </summary>
        public virtual void UntangleFromWeb()
        {
            stunned = false;
            webController = null;
        }

        /// <summary>
        /// Base enemies report false; subclasses override this to allow stealing.
        /// </summary>
        public virtual bool StealFromEnemy(ref TextureSprite sprItemLatchedOnto, ref PickUpItem movementItemLatched)
        {
            return false;
        }

		/// <summary>
		/// Base enemies return false for every hit unless a subclass overrides this.
		/// </summary>
		public virtual bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			return false;
		}

		/// <summary>
		/// Runs the base animation, counts down tintTimer and resets the tint when it expires, then
		/// steps the shake; an override that skips base.Update also skips the tint reset and the
		/// shake.
		/// </summary>
		public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (tintTimer > 0)
            {
                tintTimer--;

                if (tintTimer <= 0)
                {
                    self.Tint = Color.White;
                }
            }

            UpdateShake(parent);
        }

        /// <summary>
        /// On every fourth frame, each active axis loses shakeDecay and its offset flips to the
        /// opposite side at the new size, truncated to int. For example, shakeX 3 with offsetX +3
        /// becomes offsetX -2, since -2.5 truncates to -2. An axis that reaches zero or below is
        /// cleared along with its offset.
        /// </summary>
        protected void UpdateShake(Sprite parent)
        {
            if (shakeX > 0 || shakeY > 0)
            {
                shakeTimer++;

                if (shakeTimer % 4 == 0)
                {
                    if (shakeX > 0)
                    {
                        shakeX -= shakeDecay;

                        // An offset of 0 counts as not positive, so it moves to the positive side.
                        if (parent.offsetX > 0)
                        {
                            parent.offsetX = (int)(-shakeX);
                        }
                        else
                        {
                            parent.offsetX = (int)shakeX;
                        }

                        if (shakeX <= 0)
                        {
                            shakeX = 0;
                            parent.offsetX = 0;
                        }
                    }

                    if (shakeY > 0)
                    {
                        shakeY -= shakeDecay;

                        if (parent.offsetY > 0)
                        {
                            parent.offsetY = (int)(-shakeY);
                        }
                        else
                        {
                            parent.offsetY = (int)shakeY;
                        }

                        if (shakeY <= 0)
                        {
                            shakeY = 0;
                            parent.offsetY = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to CreateHitSteamEffect, with offsetX used as the steam position offset.
        /// </summary>
        public void CreateHurtEffect(int x, int y, int amount, int radius, float angle, float angleOffset = 0, int offsetX = 0)
        {
            CreateHitSteamEffect(x, y, angle, angleOffset, amount, offsetX);
        }

        /// <summary>
        /// Spawns amount separate puffs; zero or a negative value spawns none.
        /// </summary>
        public void CreateSmokeEffect(int x, int y, int amount, int maxRadius)
        {
            for (int i = 0; i < amount; i++)
            {
                CreateSmokeEffect(x, y, maxRadius);
            }
        }

        /// <summary>
        /// Places one puff at a random point within about maxRadius of (x,y), starts it on a random
        /// frame of its 7-frame loop and fades it at a slightly random rate. It moves upward at 6
        /// to 8 and sideways at between -2 and 2, and friction slows both.
        /// </summary>
        public ParticleMovement CreateSmokeEffect(int x, int y, int maxRadius)
        {
            int posX = x + maxRadius - Utility.Randomize(maxRadius * 2);
            int posY = y + maxRadius - Utility.Randomize(maxRadius * 2);

            TextureSprite smoke = TextureSprite.CreateSprite(level, "sprSmoke_37x25", 37, 25, posX, posY, level.spriteLayer, true);
            smoke.setOriginMiddle();
            smoke.CreateAnimations(level, 1);
            smoke.DefineAnimation(7, -1, 0, 0.12f);
            smoke.Animator.CurrentFrame = Utility.Randomize(7);

            FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, 0.03f + Utility.Randomize(0.02f), smoke);
            smoke.AddAnimator(fade);

            ParticleMovement move = new ParticleMovement(level, smoke);
            move.vspeed = -(float)(6 + GameInfo.random.NextDouble() * 2);
            move.frictionX = 0.05f;
            move.frictionY = 0.3f;
            move.hspeed = (float)(2 - GameInfo.random.NextDouble() * 4);
            smoke.AddAnimator(move);

            return move;
        }

        /// <summary>
        /// Adds a 64x64 white circle to the level sprite layer, centred on (x,y) at the given
        /// scale, with a fade rate of 0.05.
        /// </summary>
        public void CreateWhiteCircleEffect(int x, int y, float scale = 1)
        {
            TextureSprite circle = new TextureSprite(_spriteHandler, 64, 64, "sprWhiteCircle_64x64");
            circle.SpriteRenderer.loadTexture();
            circle.setOriginMiddle();
            circle.X = x;
            circle.Y = y;
            circle.SetScale(scale);

            FadeOutAndDestroy fade = new FadeOutAndDestroy(level.sprites, 0.05f, circle, false);
            circle.AddAnimator(fade);

            level.spriteLayer.AddSprite(circle);
            circle.zOrder = 200000; //2000 * 100
        }

        /// <summary>
        /// Delegates to the level's shared effects object, passing every argument through.
        /// </summary>
        public void CreateHitSteamEffect(int x, int y, float angle = 0, float angleOffset = 0, int amount = 1, int posOffset = 0, SpriteList layer = null, int zOrder = 99999, float animSpeed = -1)
        {
            this.level.effects.CreateHitSteamEffect(x, y, angle, angleOffset, amount, posOffset, layer, zOrder, animSpeed);
        }

        /// <summary>
        /// Nothing spawns when colorList is null. Each 2x2 pixel gets a random colour from the list
        /// and is aimed along angle (in radians) plus or minus angleOffset (in degrees). It starts
        /// offset pixels out along that direction and flies outward at speed 2 to 5 with friction
        /// 0.2. Its zOrder of 200001 places it just above the white circle.
        /// </summary>
        public void CreatePixelParticle(int x, int y, float angle, float angleOffset, int amount, int offset, List<Color> colorList)
        {
            if (colorList != null)
            {
                for (int i = 0; i < amount; i++)
                {
                    TextureSprite particle = new TextureSprite(_spriteHandler, 2, 2, "spr_whitePixel_2x2");
                    particle.SpriteRenderer.loadTexture();
                    particle.setOriginMiddle();
                    particle.SetScale(1 + Utility.Random(1));

                    int colRand = (int)Math.Floor(Utility.Random(colorList.Count));
                    particle.Tint = colorList[colRand];

                    float ang = angle + (Utility.ToRadians(angleOffset) - (Utility.Random(Utility.ToRadians(angleOffset) * 2)));
                    particle.X = (int)(x + offset * Math.Cos(ang));
                    particle.Y = (int)(y + offset * Math.Sin(ang));

                    FadeOutAndDestroy fade = new FadeOutAndDestroy(level.sprites, 0.025f, particle, false);
                    particle.AddAnimator(fade);

                    level.spriteLayer.AddSprite(particle);
                    particle.zOrder = 200001;

                    ParticleMovement move = new ParticleMovement(_spriteHandler, particle);
                    float speed = 2 + Utility.Random(3);
                    move.hspeed = speed * (float)Math.Cos(ang);
                    move.vspeed = speed * (float)Math.Sin(ang);
                    move.frictionX = 0.2f;
                    move.frictionY = 0.2f;
                    particle.AddAnimator(move);
                }
            }
        }

        /// <summary>
        /// When a gunner sprite exists, is not picked up and overlaps this enemy's collision
        /// rectangle, the level's current gunner movement teleports out of danger.
        /// </summary>
        public void CheckGunnerCollision()
        {
            TextureSprite sprGunner = level.sprGunner;

            if (sprGunner != null)
            {
                PickUpNPC gunnerMove = sprGunner.GetAnimator<PickUpNPC>();

                if (!gunnerMove.IsPickedUp && self.collisionRect.Intersects(sprGunner.collisionRect))
                {
                    level.CurrentGunnerMovement.TeleportOutOfDanger();
                }
            }
        }
    }
}
