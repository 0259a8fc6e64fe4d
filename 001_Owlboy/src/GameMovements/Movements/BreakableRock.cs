/*
 * Builds a rock block that hangs as an obstacle until nothing supports it, then falls under
 * gravity, and breaks from hits, explosions, named actions or lava. While gravity is off, each
 * Update calls CheckFall. CheckFall probes above, below and to both sides, following chains of
 * neighbouring rocks down to a solid tile, and turns gravity on only when all four probes come up
 * empty. While the rock falls, Update crushes the hero, handles the landing, reports overlapping
 * enemies through their HurtEnemy and checks for lava. The break paths combine DropItem,
 * DestroyEffect, LastHitEffect and self.destroy in different subsets. HitEffect, DestroyEffect and
 * AlphonseFireBlastEffect build their rubble particles the same way.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class BreakableRock : ShootableObject, NPCMovements.IGravityCrusher
    {
        private Gravity grav;
        /// <summary>
        /// Set only for the two rock-top textures and null for every other rock, which then gets no
        /// broken frame or falling effects in CheckFall.
        /// </summary>
        private TextureSpriteAnimator anim;
        /// <summary>
        /// Saved so CheckFall can restore the original collision and obstacle boxes when the rock
        /// starts falling.
        /// </summary>
        private Rectangle origColRect;
        private Rectangle origObstacleRect;

        public BreakableRock(Level level, TextureSprite self)
            : base(level, self)
        {
            health = 3;
            enemyDamage = 0;

            // Moving the origin to the middle and adding it to X and Y keeps the sprite drawn
            // where it was placed, while the collision boxes below are laid out around that
            // centre.
            self.setOriginMiddle();
            self.X += (int)self.origin.X;
            self.Y += (int)self.origin.Y;

            // Only these two textures get a broken second frame and a solid-colour shader;
            // DestroyEffect tints red only when the shader is a FullColorShader, so other rocks
            // skip the tint.
            if (self.Texture == @"levels\misc\_breakablerocks\rocktop1")
            {
                self.AddTextures(level, "Levels\\Misc\\_BreakableRocks\\", "rockTop1Broke");
                this.anim = self.CreateAnimations(level, 2, false, null);
                self.SpriteRenderer.shader = new Shaders.FullColorShader(this._spriteHandler, "solidColor", Color.White);
                self.SpriteRenderer.shader.LoadEffect();
            }
            else if (self.Texture == @"levels\misc\_breakablerocks\rocktop2")
            {
                self.AddTextures(level, "Levels\\Misc\\_BreakableRocks\\", "rockTop2Broke");
                this.anim = self.CreateAnimations(level, 2, false, null);
                self.SpriteRenderer.shader = new Shaders.FullColorShader(this._spriteHandler, "solidColor", Color.White);
                self.SpriteRenderer.shader.LoadEffect();
            }


            int width = self.DestinationRect.Width;
            int height = self.DestinationRect.Height;

            // The collision box is a fixed 43x42 around the centre whatever the texture size.
            // Inflate(0, 0) leaves it unchanged, while the obstacle box shrinks by 6 per side to
            // (-15, -15, 31, 30).
            origColRect = new Rectangle(-21, -21, 43, 42);
            origObstacleRect = origColRect;
            origColRect.Inflate(0, 0);
            origObstacleRect.Inflate(-6, -6);

            self.SetCollisionDefinition(origColRect);
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = origObstacleRect;
            self.ObstacleEnabled = true;

            // Gravity starts off, so the rock hangs in place until CheckFall finds it unsupported.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.active = false;
            self.AddAnimator(grav);

            InvulnerableToPunch = false;
            PushesAway = true;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (health > 0)
            {
                // Handled here only while the rock has health and the hit carries damage or more
                // than 1 fire damage. Anything else falls through to the explosive and spin checks
                // below.
                if (damage > 0 || bullet.fireDamage > 1)
                {
                    // A damaging spin attack costs no health. It only tints, shakes and plays a
                    // sound, and does nothing while tintTimer is above zero.
                    if (bullet.bulletType == BulletType.HeroSpinAttack)
                    {
                        if (tintTimer <= 0)
                        {
                            tintTimer = 7;
                            self.Tint = new Color(173, 230, 255);
                            AudioManager.PlaySound("breakableRockSpun", "jumpHard");
                            SetShakeAmount(0f, 2f, true);
                        }
                    }
                    else if (bullet.bulletType == BulletType.AlphonseShotgunBlast)
                    {
                        // A shotgun blast breaks the rock at once whatever its health, without
                        // DropItem or the base bulletDamage call.
                        AlphonseFireBlastEffect(bullet.self.angle);
                        DestroyEffect();
                        self.destroy();
                        return;
                    }
                    else if (!bullet.self.TryGetAnimator<BreakableRock>().HasValue)
                    {
                        bulletCollision = BulletCollisionType.Destroy;
                        health -= damage;
                        flashDelay = 7;
                        // Starting from 3, 1-damage hits leave 2 and then 1, and the third breaks
                        // the rock with an item drop, destruction burst and rubble.
                        if (health <= 0)
                        {
                            DropItem(self);
                            DestroyEffect();

                            LastHitEffect(bullet.self);

                            self.destroy();
                        }
                        else
                        {
                            SetShakeAmount(3f, 0f, true);
                            CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2, 8, null, 99999, -1);
                            AudioManager.PlaySound("breakableRockHit", "sndHit");
                            HitEffect(bullet.self);
                        }
                    }
                    else
                    {
                        SetShakeAmount(3f, 0f, true);
                        flashDelay = 7;
                    }

                    // Every damaging path except the shotgun blast ends here, so none of them
                    // reach the explosive check below.
                    base.bulletDamage(bullet, parent, damage, isProjectile);
                    return;
                }
            }

            // Reached when health is already 0 or the hit was not damaging, and any explosive
            // damage breaks the rock regardless. HitEffect runs here and again inside
            // LastHitEffect, so two rubble bursts spawn.
            if (bullet.explosiveDamage > 0)
            {
                SetShakeAmount(3f, 0f, true);
                CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2, 8, null, 99999, -1);
                AudioManager.PlaySound("breakableRockHit", "sndHit");
                HitEffect(bullet.self);

                DropItem(self);
                DestroyEffect();
                LastHitEffect(bullet.self);
                self.destroy();
                return;
            }

            // A non-damaging spin still gives the tint, sound and shake, throttled by tintTimer.
            if (bullet.bulletType == BulletType.HeroSpinAttack && tintTimer <= 0)
            {
                tintTimer = 7;
                self.Tint = new Color(173, 230, 255);
                AudioManager.PlaySound("breakableRockSpun", "jumpHard");
                SetShakeAmount(0f, 2f, true);
            }
        }
        public override bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // Named actions only act while the rock still has health, and the base HurtEnemy runs
            // in every case.
            if (action != null)
            {
                if (health > 0)
                {
                    // A ward or an explosion breaks the rock with an item drop and sets health to
                    // 0.
                    if (action == "ward" && otherMovement != null)
                    {
                        health = 0;
                        DropItem(self);
                        DestroyEffect();
                        LastHitEffect(otherMovement.self);

                        self.destroy();
                    }
                    if (action == "explode" && otherMovement != null)
                    {
                        health = 0;
                        DropItem(self);
                        DestroyEffect();
                        LastHitEffect(otherMovement.self);
                        self.destroy();
                    }

                    // A molt flame that touches the rock is stopped by setting its speed to 0; the
                    // rock itself is unharmed.
                    if (action == "moltFlame" && otherMovement != null)
                    {
                        var move = otherMovement as EnemyMovements.MoltParticleMovement;
                        if (move != null)
                        {
                            move.SetSpeed(0f);
                        }
                    }

                    // Guardian1 breaks the rock without dropping an item and leaves health as it
                    // was.
                    if (action == "Guardian1")
                    {
                        DestroyEffect();
                        LastHitEffect(otherMovement.self);
                        self.destroy();
                    }
                }
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Returns whether something solid lies at the horizontal centre of the collision box, y
        /// pixels below its top, so negative y looks above. If another BreakableRock's box holds
        /// that point, that rock answers with the same y, so the probe follows a chain of rocks
        /// until it ends at a tile query. Only the first matching rock is followed, and obstacle
        /// sprites that are not rocks are never counted, only tiles.
        /// </summary>
        public bool CheckForAdjecentRocks(int y)
        {
            FastClearList<Sprite> sprites = level.col.GetObstacles(self);

            Point p = new Point(self.collisionRect.Center.X, self.collisionRect.Y + y);

            foreach (Sprite sprite in sprites)
            {
                bool collides = sprite.collisionRect.Contains(p);

                if (sprite != self && collides)
                {
                    BreakableRock br = sprite.GetAnimator<BreakableRock>();

                    if (br != null)
                    {
                        return br.CheckForAdjecentRocks(y);
                    }
                }
            }

            return level.col.IsObstacleTile(p.X, p.Y);
        }

        /// <summary>
        /// The sideways twin of CheckForAdjecentRocks: the probe sits at the vertical centre, x
        /// pixels right of the box's left edge, and chains through neighbouring rocks the same way.
        /// </summary>
        public bool CheckForAdjecentRocksSide(int x)
        {
            FastClearList<Sprite> sprites = level.col.GetObstacles(self);

            Point p = new Point(self.collisionRect.X + x, self.collisionRect.Center.Y);

            foreach (Sprite sprite in sprites)
            {
                bool collides = sprite.collisionRect.Contains(p);

                if (sprite != self && collides)
                {
                    BreakableRock br = sprite.GetAnimator<BreakableRock>();

                    if (br != null)
                    {
                        return br.CheckForAdjecentRocksSide(x);
                    }
                }
            }

            return level.col.IsObstacleTile(p.X, p.Y);
        }

        void CheckFall()
        {
            // The four probes sit one pixel above the top, one past Height below, one left of the
            // box and one past Width to the right. The rock falls only when all four find nothing,
            // so a single solid tile or supported rock on any side keeps it hanging.
            bool adj = CheckForAdjecentRocks(-1);
            bool adj2 = CheckForAdjecentRocks(self.Height + 1);

            bool rotAdj = CheckForAdjecentRocksSide(-1);
            bool rotAdj2 = CheckForAdjecentRocksSide(self.Width + 1);

            if (!adj2 && !adj && !rotAdj && !rotAdj2)
            {
                grav.active = true;
                // While it falls the rock is not an obstacle; Update re-enables it on landing.
                self.ObstacleEnabled = false;

                self.SetCollisionDefinition(origColRect);
                self.ObstacleCollisionList = new Rectangle[1];
                self.ObstacleCollisionList[0] = origObstacleRect;

                if (anim != null)
                {
                    // Rock tops switch to the broken frame with a flash, rubble and a crack sound;
                    // other rocks start falling silently.
                    anim.setAnimation(1);
                    flashDelay = 7;
                    HitEffect(self);
                    AudioManager.PlaySound("breakableRockFall", "sndCrack");
                }
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (grav.active)
                {
                    // The hero is tested against gravity's bottom detector, narrowed by 2 pixels
                    // on each side and moved to the rock's position, so only something underneath
                    // the rock is crushed.
                    Rectangle detectorRect = grav.detectorBottom.WithInflate(-2, 0).WithOffset(this.self.Pos);
                    // While airborne, touching the hero hurts them for 15 and breaks the rock with
                    // an item drop.
                    if (!grav.CheckBottom(this.self) && level.hero.collisionRect.Intersects(detectorRect))
                    {
                        level.heroMove.HurtPlayer(15, true, false, true, 30, this.self, 30, 0, 0, 0, false, "sndHit");
                        this.DropItem(self);
                        this.DestroyEffect();
                        this.LastHitEffect(this.level.hero);
                        this.self.destroy();
                    }

                    //Landed
                    if (!self.ObstacleEnabled && grav.CheckBottom(self))
                    {
                        // CheckFall turned the obstacle off, so this block runs once per landing.
                        // Nothing in this class turns gravity off again, so the falling branch
                        // keeps running on every later update.
                        self.ObstacleEnabled = true;
                        SetShakeAmount(0f, 2f, true);
                        flashDelay = 7;

                        if (self.IsInsideView(level))
                        {
                            AudioManager.PlaySound("breakableRockHit", "sndCrack");
                        }

                        // Clears any rotation picked up while falling.
                        self.angle = 0;

                        // A rock whose health is gone breaks on landing without LastHitEffect;
                        // otherwise it throws a burst of rubble.
                        if (health <= 0)
                        {
                            DropItem(self);
                            DestroyEffect();
                            self.destroy();
                        }
                        else
                        {
                            HitEffect(self);
                        }
                    }

                    // Each nearby sprite that collides with the rock and has a BaseEnemyMovement
                    // gets HurtEnemy with 0 damage and the action breakablerock, on every update
                    // while gravity is on.
                    FastClearList<Sprite> sprites = level.enemySearcher.GetCloseSprites(self.collisionRect);

                    foreach (Sprite g in sprites)
                    {
                        if (g != self && self.CollidesWith(g))
                        {
                            var baseEnemy = g.TryGetAnimator<BaseEnemyMovement>();

                            if (baseEnemy.HasValue)
                            {
                                baseEnemy.Value.HurtEnemy(0, "breakablerock", this);
                            }
                        }
                    }

                    CheckForLava();
                }
                else
                {
                    CheckFall();
                }
            }

            base.Update(parent);
        }

        /// <summary>
        /// Each enemy-list sprite overlapping the rock is checked for a lava animator, and the
        /// first one found sinks the rock. The rock splashes, is hidden, moves 32 down, is removed
        /// as an obstacle and is destroyed, with no item drop. A LavaMovement splash sits 2 pixels
        /// above the lava sprite's Y, a LavaFillerMovement splash 8 below.
        /// </summary>
        private void CheckForLava()
        {
            foreach (Sprite n in level.enemyList.Values)
            {
                if (self.collisionRect.Intersects(n.collisionRect))
                {
                    foreach (SpriteAnimator sa in n.SpriteAnimators)
                    {
                        var lava = sa as LavaMovement;

                        if (lava != null)
                        {
                            SplashIntoLava(n as TextureSprite, -2);

                            this.self.ObstacleEnabled = false;
                            this.self.Alpha = 0f;
                            this.self.Y += 32;
                            this.level.RemoveFromObstacleList(this.self);
                            this.self.destroy();
                            break;
                        }
                        var lavaFiller = sa as LavaFillerMovement;

                        if (lavaFiller != null)
                        {
                            SplashIntoLava(n as TextureSprite, 8);

                            this.self.ObstacleEnabled = false;
                            this.self.Alpha = 0f;
                            this.self.Y += 32;
                            this.level.RemoveFromObstacleList(this.self);
                            this.self.destroy();
                            break;
                        }
                    }
                }
            }
        }

        private void SplashIntoLava(TextureSprite sprLava, int offsetY)
        {
            AudioManager.PlaySound("breakableRockSplashIntoLava", "Flame");
            AudioManager.PlaySound("breakableRockSplashIntoLava", "splash");
            // The splash goes at the rock's X and the lava sprite's Y plus the offset, on the
            // lava's layer.
            level.effects.CreateLavaSplash(new Vector2(self.X, sprLava.Y + offsetY), sprLava.Layer);
        }

        protected override void HitEffect(TextureSprite other)
        {
            // i runs from 1 to 4, giving one piece of each rubble texture.
            for (int i = 1; i < 5; i++)
            {
                int x = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
                int y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);
                TextureSprite sprone = TextureSprite.CreateSprite(level, "Levels\\Misc\\_BreakableRocks\\Rubble\\" + i, 12, 11, x, y, self.Layer);
                sprone.setOriginMiddle();
                sprone.SetCollisionDefinition(-4, -4, 8, 8);

                // Pieces fly in 190-235 degrees, or in 305-350 when the other sprite's X is left
                // of the rock's; this compares X positions, not centres as the pillar does.
                float angle = Utility.ToRadians(190 + Utility.Randomize(45));

                if (other.X < self.X)
                {
                    angle = Utility.ToRadians(305 + Utility.Randomize(45));
                }

                Vector2 vec = Geometry.ToVector(3f + Utility.Randomize(1f), angle);

                ParticleMovement particle = new ParticleMovement(level, sprone, true, vec.X, vec.Y, Utility.Randomize(0.5f));
                particle.bounceFromGround = true;
                particle.grav.active = true;
                particle.grav.PullDelay = (particle.grav.MaxPull = 0.3f);
                // force starts at the particle's own vertical speed so gravity continues the
                // launch arc; PullDelay and MaxPull share 0.3.
                particle.grav.force = particle.vspeed;
                particle.grav.FloatingPointPrecision = true;
                particle.grav.Bounce = true;
                particle.grav.RecalculateDetectors(sprone);
                particle.IgnoreObstacles = true;

                particle.rotateSpeed = -10f + Utility.Randomize(20f);

                particle.frictionX = 0.02f;
                particle.PlaySound = false;

                sprone.AddAnimator(particle);

                sprone.AddAnimator(new FadeOutAndDestroy(level, sprone, 0.05f, 0, false)
                {
                    delaySteps = 30
                });
            }

            base.HitEffect(other);
        }

        protected override void LastHitEffect(TextureSprite other)
        {
            // On the final hit only the normal rubble burst plays here; the destruction burst
            // comes from DestroyEffect, which callers run separately.
            HitEffect(other);
        }

        /// <summary>
        /// The red tint applies only when the sprite's shader is a FullColorShader. After this the rock
        /// blocks neither bullets nor movement.
        /// </summary>
        protected override void DestroyEffect()
        {
            AudioManager.PlaySound("breakableRockDestroy", "sndCrack");

            Shaders.FullColorShader shader = self.SpriteRenderer.shader as Shaders.FullColorShader;

            if (shader != null)
            {
                shader.SetColor(Color.Red);
            }

            bulletCollision = BulletCollisionType.Nothing;
            self.ObstacleEnabled = false;
            level.RemoveFromObstacleList(self);
            level.effects.CreateSmallExplosion(self.Pos, self.Layer);

            // t cycles through 1-4 over the nine pieces, giving textures 1, 2, 3, 4, 1, 2, 3, 4,
            // 1.
            int t = 0;

            for (int i = 1; i < 10; i++)
            {
                t++;

                if (t > 4)
                {
                    t = 1;
                }
                int x = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
                int y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);
                TextureSprite sprone = TextureSprite.CreateSprite(level, "Levels\\Misc\\_BreakableRocks\\Rubble\\" + t, 12, 11, x, y, self.Layer);
                sprone.setOriginMiddle();
                sprone.SetCollisionDefinition(-4, -4, 8, 8);

                // Destruction rubble flies in a random direction at a speed of 3 to 4.
                Vector2 vec = Geometry.ToVector(3f + Utility.Randomize(1f), Utility.ToRadians(Utility.Randomize(360)));

                ParticleMovement particle = new ParticleMovement(level, sprone, true, vec.X, vec.Y, Utility.Randomize(0.5f));
                particle.bounceFromGround = true;
                particle.grav.active = true;
                particle.grav.PullDelay = (particle.grav.MaxPull = 0.3f);
                particle.grav.force = particle.vspeed;
                particle.grav.FloatingPointPrecision = true;
                particle.grav.Bounce = true;
                particle.grav.RecalculateDetectors(sprone);
                particle.IgnoreObstacles = true;

                particle.rotateSpeed = -10f + Utility.Randomize(20f);

                particle.frictionX = 0.02f;
                particle.PlaySound = false;

                sprone.AddAnimator(particle);

                sprone.AddAnimator(new FadeOutAndDestroy(level, sprone, 0.05f, 0, false)
                {
                    delaySteps = 30
                });
            }

            base.DestroyEffect();
        }

        /// <summary>
        /// Blows nine rubble pieces along the blast at a speed of 6 to 10, in the bullet's angle
        /// plus 170 to 190 degrees; for example, angle 0 with Randomize returning 5 gives 185
        /// degrees. Health, item drop and obstacle state are not touched here.
        /// </summary>
        private void AlphonseFireBlastEffect(float angle)
        {
            int t = 0;

            for (int i = 1; i < 10; i++)
            {
                t++;

                if (t > 4)
                {
                    t = 1;
                }
                int x = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
                int y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);
                TextureSprite sprone = TextureSprite.CreateSprite(level, "Levels\\Misc\\_BreakableRocks\\Rubble\\" + t, 12, 11, x, y, self.Layer);
                sprone.setOriginMiddle();
                sprone.SetCollisionDefinition(-4, -4, 8, 8);

                float magnitude = 6f + Utility.Randomize(4f);
                float angleOffset = angle + Geometry.Rad(190f - Utility.Randomize(20f));
                Vector2 vec = Geometry.ToVector(magnitude, angleOffset);


                ParticleMovement particle = new ParticleMovement(level, sprone, true, vec.X, vec.Y, Utility.Randomize(0.5f));
                particle.bounceFromGround = true;
                particle.grav.active = true;
                particle.grav.PullDelay = (particle.grav.MaxPull = 0.3f);
                particle.grav.force = particle.vspeed;
                particle.grav.FloatingPointPrecision = true;
                particle.grav.Bounce = true;
                particle.grav.RecalculateDetectors(sprone);
                particle.IgnoreObstacles = true;

                particle.rotateSpeed = -10f + Utility.Randomize(20f);

                particle.frictionX = 0.02f;
                particle.PlaySound = false;

                sprone.AddAnimator(particle);

                sprone.AddAnimator(new FadeOutAndDestroy(level, sprone, 0.05f, 0, false)
                {
                    delaySteps = 30
                });
            }
        }

        public int GetCrushDamage(SpriteAnimator sa)
        {
            // Unlike BreakablePillar's version, each call destroys the rock and plays its
            // destruction effect before returning 20 damage.
            self.destroy();
            DestroyEffect();
            return 20;
        }

        /// <summary>
        /// Set true in the constructor and never changed elsewhere in this class.
        /// </summary>
        public bool PushesAway
        {
            get;
            private set;
        }
    }
}
