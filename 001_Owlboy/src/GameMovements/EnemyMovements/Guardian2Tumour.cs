/*
 * Drives a damageable tumour that rides on the second guardian boss's head and copies the boss
 * sprite's angle, flip, offsets and animation timing every tick. Hits from two bullet types lower
 * its health. Once health is 60 or less, the tumour is exposed. A killing blow counts only while
 * the boss is idle, shooting or breathing fire; otherwise health stays at 1. A kill hides the
 * sprite, freezes time, then starts a spreading storm of small explosions. Explode, called from
 * elsewhere, separately bursts the tumour into pooled lava droplets. Each droplet falls under
 * gravity with a fading trail and a pulsing light until it hits a solid tile, then splashes and
 * fades.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using System;
using System.Collections.Generic;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Call LoadAdditionalContent before any damage or update: bulletDamage, Update and the
    /// flashing logic all read bossMove, which is set only there.
    /// </summary>
    public class Guardian2Tumour : BaseEnemyMovement
    {
        private readonly TextureSprite boss;
        private readonly TextureSpriteAnimator bossAnims;
        private readonly Pool<LavaDroplet> droplets;
        private readonly SpriteList aboveLayer;

        private readonly GuardianHeadShaker headShaker;

        private Guardian2Movement bossMove;
        private BulletMovement lastAlphonseBullet;

        private bool retracted;
        private bool explode;
        private bool isExploding;

        private Vector2 explodePos;
        private float explosionFactor;

        public Guardian2Tumour(Level level, TextureSprite self, TextureSprite boss, TextureSpriteAnimator bossAnims) : base(level, self)
        {
            this.boss = boss;
            this.bossAnims = bossAnims;

            // Seven animations, 0 to 6. UpdateAnimations treats 0 and 1 as the exposed idle and
            // boss-synced animations, and 3 and 4 as their retracted versions. The hit response
            // plays 2, and exposing plays 5.
            self.CreateAnimations(level, 7);
            
            self.DefineAnimation(8, -1, 0, 0.12f);
            self.DefineAnimation(6, 0, 0, 0.12f);
            self.DefineAnimation(4, 0, 0, 0.09f, 0);
            self.DefineAnimation(16, 0, 0, 0.09f);
            self.DefineAnimation(11, 0, 0, 0.12f, 3);
            self.DefineAnimation(10, 0, 0, 0.09f, 0);
            self.DefineAnimation(1, 0, 0, 0.12f);

            self.Shader = boss.Shader;

            headShaker = new GuardianHeadShaker(level, boss);

            aboveLayer = level.layerDictionary["aboveLayer"];
            // At most 100 droplets exist; when the pool is empty, PlaceParticle returns no droplet
            // and that spawn is skipped.
            droplets = new Pool<LavaDroplet>(100, CreateDroplet);

            health = 110;

            self.UpdateOffscreen = true;

            self.spriteID = "GuardianHeadTumour";

            level.AddToNpcList(self);
            level.AddToEnemyList(self);

            self.Alpha = 1;
            retracted = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            bossMove = boss.MustGetAnimator<Guardian2Movement>();
            self.Alpha = 1;
        }

        /// <summary>
        /// The incoming damage argument is ignored; the damage dealt depends only on the bullet
        /// type, and every other type deals nothing.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);

            int actualDamage = 0;

            switch (bullet.bulletType)
            {
                case BulletType.GeddyBullet:
                    actualDamage = 1;

                    break;
                case BulletType.AlphonseShotgunBlast:
                    // A shotgun blast can overlap the tumour for several ticks, so its 4 damage is
                    // applied only the first time that bullet object is seen.
                    if (!ReferenceEquals(bullet, lastAlphonseBullet))
                    {
                        lastAlphonseBullet = bullet;

                        actualDamage = 4;
                    }
                    break;
            }

            if (newBullet != null)
            {
                newBullet.WillCreateEffect = false;
            }

            if (health > 0 && actualDamage > 0)
            {
                bossMove.SetShakeAmount(2, 2, true);

                foreach (Guardian2Piece piece in bossMove.pieces)
                {
                    piece.Shake();
                }

                int prevHealth = health;
                health -= actualDamage;

                // Only these boss states count as idle, and both exposing the tumour and a killing
                // blow require one of them.
                bool bossIsIdle = bossMove.State == Guardian2Movement.Action.Idle ||
                                  bossMove.State == Guardian2Movement.Action.ShootProjectiles ||
                                  bossMove.State == Guardian2Movement.Action.BreatheFire;
                
                if (health <= 60 && bossIsIdle && Retracted)
                {
                    Retracted = false;
                }

                // A hit taken outside an idle state cannot kill: health is clamped to 1 below. For
                // example, health 3 and a 4-damage blast gives −1 while idle, which kills, but 1
                // otherwise, so the next idle hit finishes it.
                if (health <= 0 && prevHealth > 0 && bossIsIdle)
                {
                    self.Visible = false;
                    self.Alpha = 0;
                    health = 0;

                    level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
                    AudioManager.PlaySound("chargeG2Death", "sndChargeShort");

                    // StopTime is scheduled one step before ExplodeHead, so the freeze starts
                    // first; the early return skips the usual hit flash and sounds.
                    Delay(1, StopTime);
                    Delay(2, ExplodeHead);

                    AudioManager.StopMusic();

                    return;
                }

                if (health < 1)
                {
                    health = 1;
                }

                bossMove.FlashingDelay = 10;
            
                headShaker.Hit();

                CreateHitSteamEffect(headShaker.self.X, headShaker.self.Y, 0, 360, 6, 32, layer: self.Layer);

                // The hit animation plays only from the exposed idle, so it never interrupts the
                // retracted or transition animations.
                if (self.Animator.CurrentAnimation == 0)
                {
                    self.Animator.PlayAnimation(2, true);
                }

                AudioManager.PlaySound("GuardianHit", "sndHit");
                AudioManager.PlayRandomSound("guardianHurt1", "guardianHurt2");
            }
        }

        private void StopTime()
        {
            GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 30), -1);
        }

        private void ExplodeHead()
        {
            explodePos = self.Pos;
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.05f);
            level.cam.SetWildShake(32, 0.5f, 3);

            AudioManager.PlaySound("GuardianFinalHurt", "guardian3Roar");
            AudioManager.PlaySound("GuardianHeadExplode", "sndRockSmash3");

            isExploding = true;
        }


        private void SpawnLavaDroplets(int count)
        {
            // Droplets leave from 20 pixels along the boss angle plus 90 degrees. This ignores
            // flipping, unlike UpdateCollisionArea.
            Rad headAngle = new Rad(boss.angle + Geometry.Rad(90));
            Vector2 fromCenter = Geometry.ToVector(20, headAngle);

            for (int i = 0; i < count; i++)
            {
                Vector2 origin = self.Pos + fromCenter;

                Option<LavaDroplet> dropMaybe = droplets.PlaceParticle(origin, aboveLayer);

                dropMaybe.Try(drop => {
                    // Each droplet gets a speed of 3 plus a random amount and an angle of −45
                    // degrees minus a random amount, so the burst fans over a range of directions.
                    drop.SetVelocity(3 + Utility.Randomize(4), Rad.FromDeg(-45 - Utility.Randomize(90)));
                });
            }
        }

        public bool Retracted
        {
            get
            {
                return retracted;
            }
            set
            {
                // Setting the same value again does nothing, so repeated assignments cannot
                // restart an animation.
                var changed = retracted != value;
                
                retracted = value;

                if (changed)
                {
                    if (retracted)
                    {
                        // Play looping animation
                        if (self.Animator.CurrentAnimation == 0)
                        {
                            // Switches to the retracted idle only from the exposed idle, so an
                            // animation in progress is left to finish.
                            self.Animator.PlayAnimation(3);
                        }

                        bulletCollision = BulletCollisionType.Destroy;
                    }
                    else
                    {
                        if (self.Animator.CurrentAnimation == 3)
                        {
                            // Plays the exposing transition only when the retracted idle is
                            // showing.
                            self.Animator.PlayAnimation(5);
                        }

                        bulletCollision = BulletCollisionType.Destroy;
                    }
                }
            }
        }

        public bool Exploded { get; set; }

        public bool Hide { set { } }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // This runs before the active check, so the explosion storm continues even when the
            // animator is inactive.
            if (isExploding)
            {
                if (explosionFactor < 1)
                {
                    // At 0.015 per tick, the factor reaches 1 in about 67 ticks.
                    explosionFactor = Utility.StepTowards(explosionFactor, 0.015f, 1.0f);
                
                    // The ease-in curve keeps the early explosions close to the head and pushes
                    // later ones out toward 400 pixels, each in a random direction.
                    float explosionMove = Tween.ByFunction(0, 400, explosionFactor, Tween.EaseInSine);
                    Vector2 explosionPos = explodePos + Geometry.ToVector(explosionMove, Geometry.Rad(Utility.Randomize(360)));

                    level.effects.CreateSmallExplosion(explosionPos, self.Layer);

                    // Every third tick, another explosion appears at a random point in the camera
                    // view.
                    if (level.ticks % 3 == 0)
                    {
                        Vector2 backExplPos = Utility.RandomPos(level.cam.ViewRect);
                        level.effects.CreateSmallExplosion(backExplPos, self.Layer);
                    }
                }
            }

            if (!active) return;
            
            // The tumour's pose is copied before animations and collision are updated, so both use
            // this tick's boss angle and flip.
            LockToGuardian();
            UpdateAnimations();

            UpdateCollisionArea();

            UpdateFlashing();

            UpdateExplosion();

            headShaker.Update(boss);
            
            self.offsetX = boss.offsetX;
            self.offsetY = boss.offsetY;
            self.Alpha = 1;
        }

        private void UpdateExplosion()
        {
            // The flag is consumed here so the burst happens once per call to Explode, on the next
            // active update.
            if (explode)
            {
                explode = false;

                self.Visible = false;
                SpawnLavaDroplets(30);

                TextureSprite explosionSprite = TextureSprite.CreateSprite("Effects\\explosionCloud_104x128_strip18", 104, 128, self.X, self.Y, "aboveLayer", level);
                explosionSprite.setOriginBottom();

                LightweightAnimator explosionAnim = new LightweightAnimator(level, explosionSprite, 19, 0.06f, false, true);

                explosionSprite.AddAnimator(explosionAnim);
                // The destroyer removes the explosion cloud once its animation reaches frame 18.
                explosionSprite.AddAnimator(new LightweightAnimatorDestroyer(level, explosionSprite, explosionAnim, 18));
            }
        }

        public void Explode()
        {
            explode = true;
            Exploded = true;
        }

        private void UpdateFlashing()
        {
            // While the boss flashes or blinks white, the tumour turns on the same shader effect,
            // because it shares the boss's shader. Otherwise it may take the reflect tint.
            if (bossMove.FlashingDelay > 0 || bossMove.BlinkingWhite)
            {
                self.TexRenderer.SetUseEffect(true);
            }
            else
            {
                self.Tint = (bossMove.ReflectFlash > 0) ? DefinedColors.ReflectColor : Color.White;
                self.TexRenderer.SetUseEffect(false);
            }
        }

        private void UpdateCollisionArea()
        {
            // The collision box sits 30 pixels from the sprite along the boss angle minus 90
            // degrees, turned a further 180 degrees when the sprite is flipped either way.
            Rad headAngle = new Rad(boss.angle - Geometry.Rad(90));

            bool flippedX = (self.flipped.HasFlag(SpriteEffects.FlipHorizontally) || self.flipped.HasFlag(SpriteEffects.FlipVertically));
            Rad additionalAngle = new Rad(flippedX ? Geometry.Rad(180) : 0);
            headAngle += additionalAngle;

            Vector2 fromCenter = Geometry.ToVector(30, headAngle);

            // The 65×50 box starts 20 pixels up and left of that point; for example, a fromCenter
            // of (0, −30) gives a corner at (−20, −50).
            self.SetCollisionDefinition((int)(fromCenter.X - 20), (int)(fromCenter.Y - 20), 65, 50);
        }

        private void LockToGuardian()
        {
            self.flipped = boss.flipped;
            self.angle = boss.angle;
        }

        private void UpdateAnimations()
        {
            // Adding 3 maps the exposed animations 0 and 1 to their retracted versions 3 and 4.
            int retractedOffset = (Retracted ? 3 : 0);

            switch (bossAnims.CurrentAnimation)
            {
                case 4:
                    self.Animator.PlayAnimation(1 + retractedOffset);
                    self.Animator.CurrentFrame = bossAnims.CurrentFrame;

                    break;
                case 5:
                    self.Animator.PlayAnimation(1 + retractedOffset);
                    // During boss animation 5, the tumour's frame counts down from the boss's last
                    // frame, so it runs through animation 1 or 4 backwards.
                    self.Animator.CurrentFrame = bossAnims.CurrentMaxFrame - bossAnims.CurrentFrame;

                    break;
                default:
                    // The default idle does not replace animations 2, 5 or 6, so hit and
                    // transition animations can finish.
                    if(self.Animator.CurrentAnimation != 2 && self.Animator.CurrentAnimation != 5 && self.Animator.CurrentAnimation != 6)
                    {
                        self.Animator.PlayAnimation(retractedOffset);
                    }
                    break;
            }
        }

        private LavaDroplet CreateDroplet(Pool<LavaDroplet> pool)
        {
            TextureSprite dropSprite = TextureSprite.WithoutPos(_spriteHandler, "Effects\\waterdrop_12x12_strip3", 12, 12);
            dropSprite.setOriginMiddle();
            dropSprite.SetScale(1 + Utility.Randomize(0.5f));

            // The level's third colour swap recolours the droplet sprite.
            ColorSwap lavaSwap = level.ColorSwaps[2];
            dropSprite.Recolor(lavaSwap);

            LavaDroplet droplet = new LavaDroplet(level, dropSprite, pool);
            dropSprite.AddAnimator(droplet);

            return droplet;
        }

        private class LavaDroplet : SpriteAnimator, IRecycler
        {
            private readonly Pool<LavaDroplet> pool;
            private readonly TextureSpriteAnimator anim;
            private readonly PulseLight lightSource;
            private readonly LavaDropletRenderer renderer;

            private Vector2 pos;
            private Vector2 velocity;

            public LavaDroplet(Level level, TextureSprite self, Pool<LavaDroplet> pool) : base(level, self)
            {
                this.pool = pool;

                // The trail renderer takes over drawing from the sprite's own renderer, reusing
                // its texture and source rectangle.
                renderer = new LavaDropletRenderer(level.sprites, self.SpriteRenderer as TextureSpriteRenderer);
                self.SpriteRenderer = renderer;

                TextureSprite lightSprite = new TextureSprite(_spriteHandler, "spr_big_light_circle", 512, 512);
                lightSprite.LoadTexture();
                lightSprite.setOriginMiddle();
                lightSource = new PulseLight(level, lightSprite, false);
                // The light starts with zero radius; Place later sets its target radius to 30.
                lightSource.SetRadius(0);

                anim = new TextureSpriteAnimator(level, self, 1);
                anim.setAnimationDetails(0, 3, 0, 0, 0.12f, -1);
                self.AddAnimator(anim);

                pos = self.Pos;
            }

            public void SetVelocity(float speed, Rad angle)
            {
                velocity = Geometry.ToVector(speed, angle);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                lightSource.Update(lightSource.self);

                // While the splash animation is inactive, the droplet is airborne. Each tick adds
                // 0.16 downward, then damps by 0.99; for example, a velocity of (0, −3) becomes
                // (0, −2.8116).
                if (!anim.active)
                {
                    velocity.Y += 0.16f;
                    velocity *= 0.99f;

                    pos += velocity;

                    self.SetPosition(pos);
                    renderer.Add(pos);
                    lightSource.self.X = self.X;
                    lightSource.self.Y = self.Y;

                    // Touching a solid tile ends the flight, starts the splash and destroys the
                    // light sprite.
                    if (level.col.IsObstacleTile(self.X, self.Y))
                    {
                        Die();
                    }
                }
                else
                {
                    // The splash fades by 0.12 per tick, and the alpha is forced to zero once the
                    // animation finishes. The sprite itself is destroyed only when the light's
                    // radius has dropped to about zero.
                    self.Alpha -= 0.12f;
                    
                    if (anim.AnimationFinished)
                    {
                        self.Alpha = 0;
                    }

                    if (lightSource.GetRadius().IsCloseTo(0))
                    {
                        self.destroy();
                        lightSource.self.destroy();
                    }
                }
            }

            private void Die()
            {
                anim.PlayAnimation(0);

                lightSource.self.destroy();
            }

            public void Requeue()
            {
                pool.Requeue(this);
            }

            public void Place()
            {
                // Resets the splash animation and motion; the caller sets the velocity after
                // placement.
                anim.active = false;
                anim.CurrentFrame = 0;
                velocity = Vector2.Zero;

                pos = self.Pos;

                self.Alpha = 1;

                lightSource.self.Active = true;
                lightSource.self.Recover();
                MovementCreator.RegisterLightSource(lightSource, level);
                lightSource.SetTargetRadius(30);

                // Clearing the trail stops the droplet's previous flight from drawing at its new
                // spawn point.
                renderer.Clear();
            }

            private class LavaDropletRenderer : TextureSpriteRenderer
            {
                // Store x previous positions to superimpose upon each other when displaying
                private readonly Queue<Vector2> positions;

                public LavaDropletRenderer(SpriteHandler spriteHandler, TextureSpriteRenderer renderer) : base(spriteHandler)
                {
                    textureName = renderer.textureName;
                    _texture = renderer._texture;
                    Repeat = renderer.Repeat;
                    SourceRect = renderer.SourceRect;

                    positions = new Queue<Vector2>();
                }

                public void Add(Vector2 pos)
                {
                    // Removing before adding caps the trail at five positions.
                    if (positions.Count > 4)
                    {
                        positions.Dequeue();
                    }

                    positions.Enqueue(pos);
                }

                public void Clear()
                {
                    positions.Clear();
                }

                public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
                {
                    IsSpriteVisible = spriteBatch.IsSpriteVisible(parent, ref spriteBatch.Camera.LayerAdjustedViewRect);
                    if (IsSpriteVisible)
                    {
                        if (textureIndex == -1)
                        {
                            RecalculateRealSourceRect();
                        }

                        int origX = parent.X;
                        int origY = parent.Y;
                        float origScale = parent.GetScale();
                        float origAlpha = parent.Alpha;

                        float extrapolateAlpha = 0f;
                        // Older positions come first in the queue, so they are drawn fainter and
                        // smaller. With five positions at alpha 1, the copies get alpha and scale
                        // factors of 0.2, 0.4, 0.6, 0.8 and 1.0.
                        float step = origAlpha / positions.Count;

                        foreach (var pos in positions)
                        {
                            parent.X = (int)pos.X;
                            parent.Y = (int)pos.Y;

                            extrapolateAlpha += step;
                            parent.Alpha = extrapolateAlpha;
                            parent.SetScale(extrapolateAlpha * origScale);

                            DrawSprite(spriteBatch, parent);
                        }

                        // The real position, alpha and scale are restored before the normal draw,
                        // so the trail does not change the sprite's state.
                        parent.X = origX;
                        parent.Y = origY;
                        parent.Alpha = origAlpha;
                        parent.SetScale(origScale);

                        base.Draw(spriteBatch, parent);
                    }
                }

                public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
                {
                    IsSpriteVisible = spriteBatch.IsSpriteVisible(parent, ref spriteBatch.Camera.LayerAdjustedViewRect);
                    if (IsSpriteVisible)
                    {
                        if (textureIndex == -1)
                        {
                            RecalculateRealSourceRect();
                        }

                        int origX = parent.X;
                        int origY = parent.Y;

                        // The tinted pass draws every trail copy at the sprite's current alpha and
                        // scale, with no fading.
                        foreach (var pos in positions)
                        {
                            parent.X = (int)pos.X;
                            parent.Y = (int)pos.Y;

                            DrawSprite(spriteBatch, parent, tint);
                        }

                        parent.X = origX;
                        parent.Y = origY;

                        base.DrawTinted(spriteBatch, parent, tint);
                    }
                }
            }
        }
    }
}
