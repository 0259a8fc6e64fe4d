/*
 * Drives a web-hanging enemy strung between two solid tiles: it sleeps until the hero comes into
 * view, then aims, charges and spits web bullets on a frame countdown. The constructor finds both
 * anchor points and builds the two web strands, a hidden fire overlay and a small eye light. Each
 * Update then does one of two things: it springs the body back toward the midpoint of its anchors
 * and restretches the webs, or, once a fireball or explosion death has switched gravity on, it
 * flies the body as a burning projectile until it collides. Hits arrive through bulletDamage and
 * HurtEnemy, which share health, flashDelay, velocity and spitCooldown with Update. Death arms
 * deathTimer, and the final explosion and web teardown happen in Update when that timer runs out
 * while gravity is off.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyWilk : BaseEnemyMovement
    {
        public bool HasSeenPlayer;

        /// <summary>
        /// Off while the body hangs; only fireball and explosion deaths switch it on, and Update
        /// switches it off again when the flying body collides.
        /// </summary>
        private Gravity gravity;
        /// <summary>
        /// Frames left in the hit flash; while above zero, Update keeps the shader effect on, and
        /// spin attacks, rolling hits and fruit hits are ignored.
        /// </summary>
        private int flashDelay;
        /// <summary>
        /// Solid-tile points the two webs are tied to; their midpoint is the rest position that
        /// UpdatePos pulls toward.
        /// </summary>
        private Vector2 anchor1;
        private Vector2 anchor2;
        private TextureSprite sprWeb1;
        private TextureSprite sprWeb2;
        /// <summary>
        /// Sub-pixel position integrated by the spring and flight code; self's position is taken
        /// from it.
        /// </summary>
        private Vector2 pos;
        private Vector2 origPos;
        /// <summary>
        /// Shared motion state: hits and spit recoil add to it or replace it, UpdatePos adds the
        /// spring force, and in flight its X component drives horizontal movement.
        /// </summary>
        private Vector2 velocity;
        /// <summary>
        /// Frame countdown for the spit cycle: above 30 the body aims, at 30 it starts charging,
        /// and at zero or below it spits; values at or below zero run no cycle unless the hero is
        /// in sight.
        /// </summary>
        private int spitCooldown;
        private float origAngle;
        private float angleSpeed;
        private int currentSpitId;
        /// <summary>
        /// Sight range in pixels, used only when the sprite has no defined rectangles.
        /// </summary>
        private int dangerZoneRadius = 256;
        /// <summary>
        /// Frames until the final explosion; Update counts it down only while gravity is off.
        /// </summary>
        private int deathTimer;
        private EnemyIgniteEffect igniteEffect;
        private OverlaySpriteMovement overlayMove;
        private TextureSprite sprLight;
        private LightSource light;
        public EnemyWilk(Level level, TextureSprite self) : base(level, self)
        {
            self.SetNewTexture("Enemies\\Wilk\\", 64, 64, new string[]
            {
                "spr_Wilk_64x64",
                "wake_strip4",
                "wakeIdle",
                "charge_strip9",
                "spit_strip3",
                "hurt",
                "webbed"
            });
            // 24x24 hit box centred on the middle origin set next.
            self.collisionDefinition = new Rectangle(-12, -12, 24, 24);
            self.setOriginMiddle();
            self.CreateAnimations(level, 7, true, null);
            self.DefineAnimation(1, "idleSleep", -1, 0, 0.12f, -1, null);
            self.DefineAnimation(4, "wake", 0, 0, 0.12f, 2, null);
            self.DefineAnimation(1, "idleWake", -1, 0, 0.12f, -1, null);
            self.DefineAnimation(9, "charge", -1, 5, 0.1f, -1, null);
            self.DefineAnimation(3, "spit", 0, 0, 0.12f, 2, null);
            self.DefineAnimation(1, "hurt", -1, 0, 0.12f, -1, null);
            self.DefineAnimation(1, "webbed", -1, 0, 0.12f, -1, null);
            // Solid white shader that Update switches on for the hit flash; DeathEffect recolours
            // it red.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            gravity = MovementCreator.CreateGravityMovement(level.sprites, self, level.collisions, level.obstacleList);
            // The body must hang still, so gravity is created inactive and only the fireball and
            // explosion deaths activate it.
            gravity.active = false;
            self.AddAnimator(gravity);
            movementType = "EnemyWilk";
            KnockOutHero = true;
            health = 6;
            bulletCollision = BulletCollisionType.Destroy;
            this.DamageResistance = Owlboy.GameMovements.EnemyMovements.DamageResistance.None;
            enemyDamage = 15;
            itemName = "GREEN_ISH";
            dropChance = 25;
            Tile[,] col = level.collisions;
            Vector2 a = new Vector2(self.X, self.Y);
            // Walks from the body in 2-pixel steps along its facing until a solid tile is reached;
            // this is the loop's only exit, so a solid tile must lie in that direction. Example: a
            // wall 50 px away stops the walk after 25 steps.
            while (!level.col.IsObstacleTile((int)a.X, (int)a.Y))
            {
                a.X += Geometry.LengthDirX(2, self.angle);
                a.Y -= Geometry.LengthDirY(2, self.angle); // going y-- is going from the bottom to the top
            }
            // The second anchor is searched in the opposite direction, so the body hangs on a
            // straight line between two walls.
            float angle = self.angle + MathHelper.ToRadians(180);
            Vector2 b = new Vector2(self.X, self.Y);
            while (!level.col.IsObstacleTile((int)b.X, (int)b.Y))
            {
                b.X += Geometry.LengthDirX(2, angle);
                b.Y -= Geometry.LengthDirY(2, angle); // going y-- is going from the bottom to the top
            }
            origPos = Utility.AsVector2(self.Position);
            pos = origPos;
            anchor1 = a;
            float web1Angle = Geometry.PointDirection(self.X, self.Y, anchor1.X, anchor1.Y);
            SpriteList layerDictionary = level.layerDictionary["webLayer"];
            sprWeb1 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, self.X, self.Y, layerDictionary);
            // The origin at the left middle of the 128x8 strip makes the strand start at the body
            // and extend toward the anchor once rotated. Its width is set to the distance, and
            // Repeat tiles the texture instead of stretching it. Example: an anchor 100 px away
            // gives a strand 100 px wide that uses 100 px of source.
            sprWeb1.origin = new Vector2(0f, 4f);
            sprWeb1.angle = web1Angle;
            sprWeb1.SetDestinationRectWidth((int)Geometry.PointDistance(self.X, self.Y, anchor1.X, anchor1.Y));
            sprWeb1.TexRenderer.Repeat = true;
            sprWeb1.TexRenderer.SetSourceRectWidth(sprWeb1.DestinationRect.Width);
            anchor2 = b;
            // Same setup for the second strand, with its angle taken from Atan2 and its length
            // from the Euclidean distance.
            float lenX2 = anchor2.X - self.X;
            float lenY2 = anchor2.Y - self.Y;
            float angle2 = (float)Math.Atan2(lenY2, lenX2);
            sprWeb2 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, self.X, self.Y, layerDictionary);
            sprWeb2.origin = new Vector2(0f, 4f);
            sprWeb2.angle = angle2;
            sprWeb2.SetDestinationRectWidth((int)Math.Sqrt(Math.Pow(self.X - anchor2.X, 2.0) + Math.Pow(self.Y - anchor2.Y, 2.0)));
            sprWeb2.TexRenderer.Repeat = true;
            sprWeb2.TexRenderer.Width = sprWeb2.DestinationRect.Width;
            origAngle = self.angle;

            // Burning sprite that overlayMove shows while the body flies as a fireball; it stays
            // hidden until then.
            TextureSprite fireSprite = TextureSprite.CreateSprite(level, "Enemies\\Wilk\\wilkFlaming_81x62_strip5", 81, 62, self.X, self.Y, self.Layer);
            fireSprite.CreateAnimations(level, 1);
            fireSprite.DefineAnimation(5, -1, 0, 0.1f);
            fireSprite.setOriginMiddle();

            overlayMove = new OverlaySpriteMovement(level, self, fireSprite);
            overlayMove.Hide();
            self.AddAnimator(overlayMove);

            // Eye light: the sprite is invisible and the radius starts at 0. Update places it 11
            // px ahead of the body and sets its radius each frame.
            sprLight = TextureSprite.CreateSprite(level, "Enemies\\HoleGnasher\\eyeLight_8x8", 8, 8, self.X, self.Y, self.Layer);
            sprLight.setOriginMiddle();
            sprLight.Visible = false;
            light = new LightSource(level, sprLight, false);
            light.SetRadius(0);
            sprLight.AddAnimator(light);
            sprLight.angle = self.angle + Utility.ToRadians(180);
        }
        /// <summary>
        /// Spin attacks land only once the previous flash has ended. Hero-hurting bullets, lighter
        /// bullets and hits on a dead body are ignored. Each accepted hit subtracts GetDamage and
        /// restarts a 12-frame flash. A surviving hit adds knockback and wakes the enemy, while a
        /// killing hit picks how the body leaves by bullet type.
        /// </summary>
        public override void bulletDamage(Owlboy.GameMovements.BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, Owlboy.GameMovements.BulletMovements.LightweightBullet newBullet = null)
        {
            bool canHit = true;
            if (bullet.self != null && bullet.bulletType == BulletType.HeroSpinAttack)
            {
                canHit = (flashDelay <= 0);
            }
            if (canHit && !bullet.HurtHero && bullet.GetBulletType != BulletType.AlphonseLighter && health > 0)
            {
                bulletCollision = BulletCollisionType.Destroy;
                float angle = bullet.Angle;
                if (health > 0)
                {
                    // Example: with health 6 and bullets doing 2 each, the third hit brings health
                    // to 0 and takes the death branch.
                    health -= bullet.GetDamage(this);
                    flashDelay = 12;
                    if (health <= 0)
                    {
                        sprLight.destroy();
                        // DeathEffect runs for every killing bullet before the type-specific
                        // branch below.
                        DeathEffect(bullet.Angle);
                        switch (bullet.GetBulletType)
                        {
                            case BulletType.AlphonseShotgunBlast:
                                ExplodeInDirection(angle);
                                break;
                            case BulletType.WilkFireball:
                                // died without explosion
                                gravity.active = true;
                                self.SetCollisionDefinition(-32, -32, 64, 64);
                                // The body itself becomes a WilkFireball bullet with a 64x64 box
                                // and joins the bullet list, so it can hit other things while it
                                // flies.
                                BulletMovement bulletMovement = new BulletMovement(level, self, BulletType.WilkFireball);
                                bulletMovement.powerValue = 9;
                                self.AddAnimator(bulletMovement);
                                level.AddToBulletList(self);
                                float flingSpeed = 8f + Utility.Randomize(2f);
                                // Aims away from the shooter, turned by 45 degrees minus
                                // Utility.Randomize(90f) so the direction scatters around straight
                                // away.
                                float flingAngle = Geometry.PointDirection(bullet.self.Center, self.Center) + Geometry.Rad(45f - Utility.Randomize(90f));
                                velocity = Geometry.ToVector(flingSpeed, flingAngle);
                                // Update advances only X itself; the vertical part of the launch
                                // is handed to gravity.force.
                                gravity.force = velocity.Y;
                                igniteEffect = new EnemyIgniteEffect(level, self, true);
                                self.AddAnimator(igniteEffect);
                                overlayMove.Show();
                                // The body stays hidden while the flame overlay stands in for it;
                                // Update shows it again on impact.
                                self.Visible = false;
                                // These webs vanish without the web-piece burst, which only the
                                // deathTimer path creates.
                                if (sprWeb1 != null)
                                {
                                    sprWeb1.destroy();
                                    sprWeb2.destroy();
                                    sprWeb1 = null;
                                    sprWeb2 = null;
                                }
                                break;
                            default:
                                // Default deaths keep the webs attached, so UpdatePos pulls this
                                // 12-speed fling back with the stronger dead spring (distance / 5)
                                // until deathTimer's 60 frames run out.
                                velocity = Geometry.ToVector(12f, angle);
                                break;
                        }
                    }
                    else
                    {
                        // Knockback of 5 is added along the bullet angle on top of the current
                        // motion.
                        velocity += Geometry.ToVector(5f, angle);
                        AudioManager.PlaySound("EnemyWilkHit", "sndHit");
                        SetShakeAmount(3f, 0f, true);
                        CreateHitSteamEffect(self.X, self.CenterY, bullet.Angle, 180f, 2, 8, null);
                        // Wakes a sleeping Wilk, which starts its 70-frame spit countdown.
                        CheckSpot();
                    }
                }
                // Base handling runs for every accepted hit, killing or not.
                base.bulletDamage(bullet, parent, damage, isProjectile, null);
            }
        }
        /// <summary>
        /// Applies DeathEffect only while the enemy is still alive, so rolling into a corpse does
        /// not replay the death.
        /// </summary>
        private void FinalPunch(float angle)
        {
            if (health > 0)
            {
                DeathEffect(angle);
            }
        }
        /// <summary>
        /// Shared death setup: it stops bullet collisions and contact damage, zeroes health, turns
        /// the flash red through the shader, and arms the 60-frame deathTimer that ends in the
        /// explosion in Update.
        /// </summary>
        private void DeathEffect(float angle)
        {
            bulletCollision = BulletCollisionType.Nothing;
            AudioManager.PlaySound("EnemyWilkDeath", "sndEnemyDeath");
            deathTimer = 60;
            enemyDamage = 0;
            health = 0;
            flashDelay = 12;
            this.self.Animator.setAnimation("hurt", false, 0);
            CreateWhiteCircleEffect(self.X, self.CenterY, 1f);
            CreateHitSteamEffect(self.X, self.CenterY, angle, 180f, 5, 8, null);
            FullColorShader fullColorShader = this.self.TexRenderer.shader as FullColorShader;
            fullColorShader.SetColor(Color.Red);
            sprLight.destroy();
        }
        /// <summary>
        /// Turns the body into a falling WilkFireball bullet flung along angle at 8 plus
        /// Utility.Randomize(2f). A shotgun kill reaches it after DeathEffect. HurtEnemy's
        /// "explode" action reaches it directly, which skips DeathEffect, so deathTimer is set only
        /// when the body lands (75 frames).
        /// </summary>
        private void ExplodeInDirection(float angle)
        {
            // died with explosion (wilk bomb)
            health = 0;
            enemyDamage = 0;
            sprLight.destroy();

            velocity = Vector2.Zero;
            gravity.active = true;
            self.SetCollisionDefinition(-32, -32, 64, 64);
            BulletMovement bulletMovement = new BulletMovement(level, self, BulletType.WilkFireball);
            bulletMovement.powerValue = 9;
            self.AddAnimator(bulletMovement);
            level.AddToBulletList(self);
            float flingSpeed = 8f + Utility.Randomize(2f);
            velocity = Geometry.ToVector(flingSpeed, angle);
            // As in the fireball death, Update moves only X, so the vertical component goes into
            // gravity.force.
            gravity.force = velocity.Y;
            igniteEffect = new EnemyIgniteEffect(level, self, true);
            self.AddAnimator(igniteEffect);
            overlayMove.Show();
            self.Visible = false;
            if (sprWeb1 != null)
            {
                sprWeb1.destroy();
                sprWeb2.destroy();
                sprWeb1 = null;
                sprWeb2 = null;
            }
        }
        /// <summary>
        /// Handles non-bullet hits by action name and returns true when one takes effect. A null
        /// action or mover, a rolling or fruit hit during a flash, and any other action all return
        /// false. hitAngle points from the other mover to this body.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (otherMovement != null && action != null)
            {
                float hitAngle = Geometry.PointDirection(otherMovement.self.Pos, self.Pos);
                if (action == "twigWeb" || action == "twigSwish")
                {
                    // A web hit stuns the body: it plays webbed, is pushed 6 away from the
                    // attacker, flashes for 7 frames and loses its contact damage. spitCooldown -1
                    // means no countdown runs while stunned.
                    self.Animator.setAnimation("webbed", false, 0);
                    float pushAngle = otherMovement.self.PointDirection(self);
                    velocity += Geometry.ToVector(6f, pushAngle);
                    AudioManager.PlaySound("EnemyWilkWebbed", "sndHit");
                    SetShakeAmount(3f, 0f, true);
                    CreateHitSteamEffect(self.X, self.CenterY, pushAngle, 180f, 2, 8, null);
                    flashDelay = 7;
                    CheckSpot();
                    spitCooldown = -1;
                    enemyDamage = 0;
                    return true;
                }
                if (action == "explode")
                {
                    ExplodeInDirection(hitAngle);
                    return true;
                }
                if (action == "rolledOver" || action == "breakablerock")
                {
                    // Rolling objects and breakable rocks kill outright through FinalPunch; the
                    // knockback of 8 replaces the current velocity instead of adding to it.
                    if (flashDelay <= 0)
                    {
                        FinalPunch(hitAngle);
                        velocity = Geometry.ToVector(8f, hitAngle);
                        return true;
                    }
                }
                // Matches any action containing "fruit". The result of the as-cast below is
                // dereferenced, so otherMovement must be a PickUpItem here.
                if (action.Contains("fruit"))
                {
                    if (flashDelay <= 0)
                    {
                        float pushAngle = otherMovement.self.PointDirection(self);
                        velocity += Geometry.ToVector(6f, pushAngle);
                        AudioManager.PlaySound("EnemyWilkHitByFruit", "sndHit");
                        SetShakeAmount(3f, 0f, true);
                        CreateHitSteamEffect(self.X, self.CenterY, pushAngle, 180f, 2, 8, null);
                        flashDelay = 7;
                        CheckSpot();
                        self.Animator.setAnimation("hurt", false, 0);
                        // Update counts spitCooldown down while it treats the animation as stunned
                        // (index 5 or webbed). Starting from 120, the countdown ends with
                        // spitCooldown reset to 60 and animation 0. The normal aim, charge and
                        // spit cycle then runs from 60.
                        spitCooldown = 120;
                        (otherMovement as PickUpItem).SetVelocity(4f, pushAngle + Geometry.Rad(180f));
                        return true;
                    }
                }
            }
            return false;
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Hanging: while the webs exist, the spring moves the body, and both strands are
                // re-aimed and resized from the new position each frame.
                if (!gravity.active)
                {
                    if (sprWeb1 != null)
                    {
                        UpdatePos();
                        sprWeb1.SetPosition(self.Position);
                        sprWeb2.SetPosition(self.Position);
                        float lenX = anchor1.X - self.X;
                        float lenY = anchor1.Y - self.Y;
                        float web1Angle = (float)Math.Atan2(lenY, lenX);
                        sprWeb1.angle = web1Angle;
                        int web1Length = (int)Math.Sqrt(Math.Pow(self.X - anchor1.X, 2.0) + Math.Pow(self.Y - anchor1.Y, 2.0));
                        sprWeb1.SetDestinationRectWidth(web1Length);
                        sprWeb1.TexRenderer.SetSourceRectWidth(sprWeb1.DestinationRect.Width);
                        float lenX2 = anchor2.X - self.X;
                        float lenY2 = anchor2.Y - self.Y;
                        float web2Angle = (float)Math.Atan2(lenY2, lenX2);
                        sprWeb2.angle = web2Angle;
                        int web2Length = (int)Math.Sqrt(Math.Pow(self.X - anchor2.X, 2.0) + Math.Pow(self.Y - anchor2.Y, 2.0));
                        sprWeb2.SetDestinationRectWidth(web2Length);
                        sprWeb2.TexRenderer.SetSourceRectWidth(sprWeb2.DestinationRect.Width);
                    }
                }
                else
                {
                    // Flying: only X is integrated here, and the angle is turned 180 degrees from
                    // (velocity.X, gravity.force).
                    pos.X = pos.X + velocity.X;
                    self.X = (int)pos.X;
                    self.angle = Geometry.GetAngle(new Vector2(velocity.X, gravity.force)) + Utility.ToRadians(180);
                    // On impact the body stops, gravity switches off, the flames go out, and the
                    // body reappears in its hurt animation. deathTimer is set to 75, which the
                    // section below now counts down because gravity is off.
                    if (gravity.CheckAll(self))
                    {
                        // Flip must be read before velocity is zeroed on the next line.
                        self.IsFlipped = velocity.X > 0f;
                        velocity = Vector2.Zero;
                        gravity.active = false;
                        angleSpeed = 0f;
                        base.SetShakeAmount(0f, 6f, true);
                        deathTimer = 75;
                        AudioManager.PlaySound("EnemyWilkHitWall", "hitWall2");
                        overlayMove.Hide();
                        self.Visible = true;
                        self.Animator.setAnimation("hurt", false, 0);
                        if (igniteEffect != null)
                        {
                            igniteEffect.ExtinguishFlames();
                        }
                        self.angle = 0f;
                    }
                }

                // While asleep or webbed the light shrinks by 0.5 per frame, going from 4 to 0 in
                // 8 frames; at any other time it is set back to 4.
                if (self.Animator.IsAnimationPlaying("idleSleep") || self.Animator.IsAnimationPlaying("webbed"))
                {
                    float radius = light.GetRadius();
                    if (radius > 0)
                    {
                        radius -= 0.5f;
                        light.SetRadius(radius);
                    }
                }
                else
                {
                    light.SetRadius(4);
                }
                int length = 11;
                float angle = self.angle;
                Vector2 position = self.Pos + Geometry.ToVector(length, angle);
                sprLight.SetPosition(position);
                sprLight.angle = self.angle;

                // The effect stays on only while the decremented value is above zero. Example: 12
                // keeps it on for 11 frames and turns it off on the 12th.
                if (flashDelay > 0)
                {
                    flashDelay--;
                    bool useEffect = flashDelay > 0;
                    parent.SpriteRenderer.SetUseEffect(useEffect);
                }
                if (health > 0)
                {
                    TextureSprite hero = level.hero;
                    bool heroInSight = false;
                    // The hero counts as seen only if within 90 degrees of the facing (by
                    // AngleDistance). The hero must then also be inside one of the sprite's
                    // defined rectangles if it has any, or else within dangerZoneRadius.
                    if (!level.CutsceneIsPlaying)
                    {
                        float heroAngle = Geometry.PointDirection(self.Pos, hero.Pos);
                        float angleFromFacing = Geometry.AngleDistance(heroAngle, self.angle);
                        if (angleFromFacing < Geometry.Rad(90f))
                        {
                            if (self.definedRectangles != null)
                            {
                                foreach (Rectangle rectangle in self.definedRectangles)
                                {
                                    if (hero.collisionRect.Intersects(rectangle))
                                    {
                                        heroInSight = true;
                                        CheckSpot();
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (Geometry.PointDistance(hero.X, hero.Y, self.X, self.Y) < dangerZoneRadius)
                                {
                                    heroInSight = true;
                                    CheckSpot();
                                }
                            }
                        }
                    }
                    // Stunned means animation index 5 or webbed. In that state a positive
                    // spitCooldown counts down and, on reaching zero, becomes 60 with animation 0;
                    // a zero or negative value is left alone.
                    bool isStunned = self.Animator.CurrentAnimation == 5 || self.Animator.IsAnimationPlaying("webbed");
                    if (isStunned)
                    {
                        if (spitCooldown > 0)
                        {
                            spitCooldown--;
                            if (spitCooldown <= 0)
                            {
                                spitCooldown = 60;
                                self.Animator.setAnimation(0);
                            }
                        }
                    }
                    // The cycle continues while the countdown is positive, even after the hero
                    // leaves sight; with the hero in sight it also runs from zero or below.
                    bool isSpitting = heroInSight || spitCooldown > 0;
                    if (isSpitting)
                    {
                        if (!isStunned)
                        {
                            // Worked trace from CheckSpot's 70. The body aims while the value goes
                            // 69 to 31 (39 frames). At 30 it starts charging. It spits when the
                            // value reaches 0, on the 70th update.
                            spitCooldown--;
                            if (spitCooldown > 30)
                            {
                                // Aims at the centre of the hero's collision rect. The Atan2
                                // result is shifted into [0, 2π): for a hero straight above (lenX
                                // 0, lenY negative) Atan2 gives -π/2, which is stored as about
                                // 4.712.
                                float lenX = hero.collisionRect.X + (hero.collisionRect.Width / 2) - self.X;
                                float lenY = hero.collisionRect.Y + (hero.collisionRect.Height / 2) - self.Y;
                                float aimAngle = (float)Math.Atan2(lenY, lenX) % 6.28318548f;
                                while (aimAngle < 0f)
                                {
                                    aimAngle += 6.28318548f;
                                }
                                self.angle = aimAngle;
                            }
                            else
                            {
                                // During the charge, velocity is set (not added) to a unit vector
                                // along the facing each frame. This replaces the spring pull
                                // UpdatePos added, so the body leans forward against its webs.
                                velocity.X = (float)(1.0 * Math.Cos(self.angle));
                                velocity.Y = (float)(1.0 * Math.Sin(self.angle));
                            }
                            if (spitCooldown == 30)
                            {
                                AudioManager.PlaySound("EnemyWilkReadyWeb", "readyWeb");
                                
                                velocity.X = (float)(1.0 * Math.Cos(self.angle));
                                velocity.Y = (float)(1.0 * Math.Sin(self.angle));
                                self.Animator.setAnimation("charge", false, 0);
                            }


                            bool hasCooldownLeft = spitCooldown > 0;
                            if (!hasCooldownLeft)
                            {
                                // With the hero out of sight, spitCooldown is not reset and stays
                                // at zero or below, so the cycle stops on the next frame.
                                self.Animator.setAnimation("spit", false, 0);

                                if (heroInSight)
                                {
                                    spitCooldown = 120; // shoot spit every 2 seconds
                                }
                                AudioManager.PlaySound("EnemyWilkSpit", "sndWebSwish");
                                TextureSprite spitSprite = TextureSprite.CreateSprite(level, "Bullets\\webBullet_17x14", 17, 14, self.X, self.Y, level.spriteLayer);
                                spitSprite.setOriginMiddle();
                                spitSprite.SetCollisionDefinition(-8, -8, 16, 16);
                                // The spit counter keeps every bullet's ID distinct for this
                                // enemy.
                                spitSprite.spriteID = self.spriteID + "Spit" + currentSpitId;
                                spitSprite.angle = self.angle;
                                currentSpitId++;
                                Vector2 flairPosition = Utility.AsVector2(self.Position);
                                // The muzzle flair appears 24 px ahead of the body along its
                                // facing.
                                Geometry.MoveInDirection(ref flairPosition, 24f, self.angle);
                                TextureSprite flairSprite = TextureSprite.CreateSprite(level, "Effects\\flair_35x37_strip13", 35, 37, Utility.Floor(flairPosition.X), Utility.Floor(flairPosition.Y), level.spriteLayer);
                                flairSprite.setOriginMiddle();
                                LightweightAnimator animator = new LightweightAnimator(level, flairSprite, 13, 0.05f, true, false);
                                flairSprite.AddAnimator(animator);
                                flairSprite.zOrder = 10000000;
                                EnemyBulletMovement enemyBulletMovement = new EnemyBulletMovement(level, spitSprite, 8f, spitSprite.angle, 15);
                                enemyBulletMovement.leaveTrail = false;
                                enemyBulletMovement.IgnoreWallCollisions = false;
                                enemyBulletMovement.InvulnerableToPunch = true;
                                enemyBulletMovement.SetCollisionEffect(BulletCollisionEffect.Web);
                                spitSprite.AddAnimator(enemyBulletMovement);
                                level.AddToEnemyList(spitSprite);
                                spitSprite.AddAnimator(new DestroyOutsideView(level, spitSprite, 128));
                                // Recoil of 4 backward along the facing, which UpdatePos then
                                // springs back toward the anchor midpoint.
                                velocity.X = (float)(-4.0 * Math.Cos(self.angle));
                                velocity.Y = (float)(-4.0 * Math.Sin(self.angle));
                            }
                        }
                    }
                    // Drops from idleWake back to idleSleep when no cycle runs or while stunned.
                    // CheckSpot reacts only in idleSleep, so this is what lets the enemy be woken
                    // again.
                    if ((!isSpitting || isStunned) && self.Animator.AnimationPlaying == "idleWake")
                    {
                        self.Animator.setAnimation("idleSleep", false, 0);
                    }
                }
                // The timer waits while the body is flying. At zero it triggers an explosion
                // centred on the body, hides the flame, and bursts any remaining webs into pieces.
                if (deathTimer > 0 && !gravity.active)
                {
                    deathTimer--;
                    if (deathTimer <= 0)
                    {
                        level.effects.CreateExplosionCentered(Utility.AsVector2(self.Center), self.Layer, new Color?(new Color(211, 118, 78)), self, true);

                        overlayMove.Hide();

                        if (sprWeb1 != null)
                        {
                            CreateWebDestroyEffect();
                            sprWeb1.destroy();
                            sprWeb2.destroy();
                            sprWeb1 = null;
                            sprWeb2 = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks from pos toward each anchor in 8 px steps, spawning a piece after every step taken
        /// while more than 32 px away. Example: an anchor 100 px away gets pieces at distances 92,
        /// 84 and so on down to 28, which makes 9 pieces.
        /// </summary>
        private void CreateWebDestroyEffect()
        {
            float angle = Geometry.PointDirection(pos, anchor1);
            Vector2 a = pos;
            while (Vector2.Distance(a, anchor1) > 32f)
            {
                Geometry.MoveInDirection(ref a, 8f, angle);
                CreateWebEffect(a);
            }
            angle = Geometry.PointDirection(pos, anchor2);
            a = pos;
            while (Vector2.Distance(a, anchor2) > 32f)
            {
                Geometry.MoveInDirection(ref a, 8f, angle);
                CreateWebEffect(a);
            }
        }
        /// <summary>
        /// Each piece gets a texture index of 1 + Utility.Randomize(5), a random rotation and
        /// direction, and speed 3 + Utility.Randomize(1f). It moves with no gravity and friction
        /// 0.25, then fades through FadeOutAndDestroy with delaySteps 15.
        /// </summary>
        private void CreateWebEffect(Vector2 point)
        {
            int pieceIndex = 1 + Utility.Randomize(5);
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\Webpieces\\webPiece" + pieceIndex, 4, 6, point, self.Layer);
            textureSprite.setOriginMiddle();
            textureSprite.angle = Utility.ToRadians(Utility.Randomize(360));
            float speed = 3f + Utility.Randomize(1f);
            float moveAngle = Utility.ToRadians(Utility.Randomize(360));
            Vector2 v = Geometry.ToVector(speed, moveAngle);
            ParticleMovement particleMovement = new ParticleMovement(level, textureSprite, false, v.X, v.Y, 0f, 0.12f);
            particleMovement.gravity = 0f;
            particleMovement.frictionX = 0.25f;
            particleMovement.frictionY = 0.25f;
            particleMovement.PlaySound = false;
            textureSprite.AddAnimator(particleMovement);
            textureSprite.AddAnimator(new FadeOutAndDestroy(level, textureSprite, 0.05f, 0, false)
            {
                delaySteps = 15
            });
        }
        /// <summary>
        /// Acts only from idleSleep, so repeated sightings while awake do not restart spitCooldown.
        /// The 70 it sets gives 40 updates before the charge and a spit on the 70th.
        /// </summary>
        private void CheckSpot()
        {
            if (self.Animator.AnimationPlaying == "idleSleep")
            {
                AudioManager.PlaySound("EnemyWilkCheckSpot", "spot2");
                self.Animator.setAnimation("wake", false, 0);
                base.SetShakeAmount(0f, 3f, true);
                spitCooldown = 70;
                // wake up
            }
        }
        /// <summary>
        /// Damped spring toward the midpoint of the two anchors. The pull grows with distance, a
        /// damping term of a quarter of the pull's length opposes the current velocity, and both
        /// are added to velocity before pos moves.
        /// </summary>
        public void UpdatePos()
        {
            Vector2 zero = Vector2.Zero;
            Vector2 b = new Vector2((anchor1.X + anchor2.X) / 2f, (anchor1.Y + anchor2.Y) / 2f);
            float distanceToRest = Geometry.PointDistance(pos, b);
            float dir = Geometry.PointDirection(pos, b);
            // Example: 50 px from the midpoint gives a pull of 2 while alive or 10 when dead, and
            // a damping of 0.5 or 2.5 against the current velocity.
            float length = distanceToRest / 25f;
            if (health <= 0)
            {
                length = distanceToRest / 5f;
            }
            Vector2 vector = Geometry.ToVector(length, dir);
            float angle = Geometry.ToAngle(velocity) + Geometry.Rad(180f);
            zero = Geometry.ToVector(vector.Length() * 0.25f, angle);
            vector += zero;
            velocity += vector;
            pos += velocity;
            float distanceAfterMove = Geometry.PointDistance(pos.X, pos.Y, b.X, b.Y);
            // Snaps to the midpoint once both velocity components are under 0.1 and the body is
            // within 1 px, so tiny oscillations stop.
            if (Utility.Abs(velocity.X) < 0.1f && Utility.Abs(velocity.Y) < 0.1f && distanceAfterMove < 1f)
            {
                velocity = new Vector2(0f, 0f);
                pos = b;
            }
            self.SetPosition(pos);
        }
    }
}
