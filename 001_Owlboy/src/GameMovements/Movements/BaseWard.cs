/*
 * Shared setup and helpers for a shooting enemy that slides along a track given by
 * definedRectangles[0] and watches the zone in definedRectangles[1]. The constructor sizes the
 * collision box, swaps one strip texture for a single texture, and defines the animations. It also
 * parks a disabled ParticleMovement for the death fling, reads the shot interval from args, and
 * builds the track sprites through the overridable CreateRopes. Subclasses drive movement and
 * firing in their own Update and then call this Update, which runs UpdateLaunch so that a launched
 * ward hurts each enemy it overlaps. Defeat, CreateBullet and CheckCollisionEffect are the effects
 * that those Update and damage paths call.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Base for code and variables shared among both enemy and level versions
    /// </summary>
    public class BaseWard : BaseEnemyMovement
    {
        /// <summary>
        /// Set when the ward reaches an end of its track, so the impact effect plays once per
        /// arrival; it is cleared as soon as the ward leaves that end.
        /// </summary>
        protected bool bangedWall = false;
        /// <summary>
        /// While true, EnemyWardMovement stops tracking and shooting, and only flashes and shakes
        /// when hit.
        /// </summary>
        protected bool isWebbed = false;

        /// <summary>
        /// Frames left of a stun or, once defeated, of the delay before the explosion; Update
        /// counts it down, and spin hits are ignored while it is above zero.
        /// </summary>
        protected int hurtDelay = 0;
        /// <summary>
        /// Frames the solid-colour shader stays on; Update switches the effect off when this
        /// reaches zero.
        /// </summary>
        protected int flashDelay = 0;
        /// <summary>
        /// Frames until the next charge. It only counts down while the hero is inside
        /// definedRectangles[1], and it stays at zero until the charge animation ends and refills
        /// it from shootTimerMax.
        /// </summary>
        protected int shootTimer = 0;
        protected int shootTimerMax = 0;

        /// <summary>
        /// Movement that we move to when we are defeated
        /// </summary>
        protected ParticleMovement particleMovement;

        /// <summary>
        /// Track end caps and a tiled middle, placed once by CreateRopes; nothing here moves them
        /// afterwards, because the ward slides along them.
        /// </summary>
        protected TextureSprite sprRopeTop;
        protected TextureSprite sprRopeMiddle;
        protected TextureSprite sprRopeBottom;

        /// <summary>
        /// Set by a fire blast; UpdateLaunch then makes the flying ward hurt any enemy it touches.
        /// </summary>
        protected bool isLaunched = false;


        /// <summary>
        /// args[0] must name a key in level.layerDictionary for the track sprites; args[1], if
        /// present, replaces the default shot interval of 90 frames.
        /// </summary>
        public BaseWard(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            // A 40 by 50 box centred on the sprite.
            self.SetCollisionDefinition(-20, -25, 40, 50);
            self.UpdateOffscreen = true;

            // The solid area is a copy of the collision box, inflated by -6 horizontally.
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition.WithInflate(-6, 0);

            // Replace texture with one Ward.
            if (self.TexRenderer.Texture[0] == "enemies\\miniaegis\\spr_aegismini_43x57_strip3")
            {
                // The exact string match only catches this lowercase strip path; any other texture
                // is left as loaded.
                self.SetNewTexture(43, 57, new string[] { "Enemies\\MiniAegis\\spr_AegisMini_43x57" });
            }

            // Animation 0 is used as a still strip: the damage code sets frame 1 while stunned,
            // and Defeat sets frame 2, which Update treats as the defeated marker.
            self.CreateAnimations(level, 4);

            self.DefineAnimation(3, 0, 0, 0, -1, "");
            self.DefineAnimation(4, 0, 0, 0.1f, -1, "charge");
            self.DefineAnimation(5, 0, 0, 0.1f, -1, "shoot");
            self.DefineAnimation(1, "webbed", -1, 0, 0.1200f, -1);

            // Solid light-blue tint; SetUseEffect toggles it for the hit flash that flashDelay
            // times.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", new Color(173, 230, 255));
            // Stays inactive until Defeat switches it on to fling the ward's body.
            particleMovement = new ParticleMovement(level, self);
            particleMovement.active = false;
            self.AddAnimator(particleMovement);

            knockBackAmount = 0.1f;

            // The first shot comes after 60 frames with the hero in the zone; later shots wait
            // shootTimerMax frames.
            shootTimer = 60;
            shootTimerMax = 90;

            if (args.Length > 1)
            {
                shootTimerMax = GamedevUtility.Parse.AsInt(args[1]);
            }

            // This is a virtual call from the constructor, so overrides run before the subclass
            // constructor body; they must read definedRectangles[0] and not subclass fields.
            CreateRopes(args[0]);

            // With health 1, the first spin that lands defeats the ward.
            health = 1;

        }

        public override void Update(Sprite parent)
        {
            // Subclasses call this at the end of their own Update, so launch hits are checked
            // after their steering and shooting.
            UpdateLaunch();
            base.Update(parent);
        }

        /// <summary>
        /// Kills the ward and hands the body to particleMovement with the given speeds. Frame 2 of
        /// animation 0 marks the ward as defeated for the subclasses' Update, and the 35-frame
        /// hurtDelay is the countdown that Update uses before it explodes the sprite.
        /// </summary>
        protected virtual void Defeat(float hspeed, float vspeed)
        {
            hurtDelay = 35;
            this.health = 0;

            self.Animator.setAnimation(0);
            self.Animator.CurrentFrame = 2;
            self.Animator.active = false;
            self.ObstacleEnabled = false;

            particleMovement.active = true;
            particleMovement.pos = new Vector2(self.X, self.Y);
            // While the body falls, bullets that hit it are destroyed rather than reflected.
            bulletCollision = BulletCollisionType.Destroy;

            AudioManager.PlaySound("BaseWardDefeat", "sndEnemyDeath");

            particleMovement.hspeed = hspeed;
            particleMovement.vspeed = vspeed;

            particleMovement.gravity = 0.15f;
            particleMovement.frictionX = 0.05f;

            level.cam.SetWildShake(6, 0.5f, 3);
        }

        /// <summary>
        /// Fires left (180 degrees) by default, while a flipped ward fires right with the spawn
        /// point moved 8 pixels. EnemyWardMovement passes X-8, so a flipped shot starts at X. The
        /// bullet is bounded by definedRectangles[1] and registered in the enemy list.
        /// </summary>
        protected virtual TextureSprite CreateBullet(int x, int y)
        {
            AudioManager.PlaySound("BaseWardCreateBullet", "sndLaser01");

            Vector2 vect = new Vector2(x, y);
            float angle = Utility.ToRadians(180);

            if (self.IsFlipped)
            {
                vect.X += 8;
                angle = 0;
            }

            TextureSprite tempBullet = TextureSprite.CreateSprite(level, "Bullets\\wardBullet_29x14_strip7", 29, 14, vect, level.spriteLayer);

            tempBullet.AddAnimator(new AegisBullet(level, tempBullet, 3, angle, self.definedRectangles[1]));

            level.AddToEnemyList(tempBullet);

            return tempBullet;
        }

        /// <summary>
        /// Builds a vertical track. The top cap hangs from definedRectangles[0].Top and the bottom
        /// cap rests on its Bottom. The 8-pixel-wide middle starts 19 pixels down, which is the top
        /// cap's height, and is Height-24 long, tiling the 64-pixel texture through Repeat; for a
        /// 200-pixel-tall rectangle it is 176 pixels.
        /// </summary>
        protected virtual void CreateRopes(string layerName)
        {
            sprRopeTop = new TextureSprite(_spriteHandler, "Enemies\\MiniAegis\\sprAegisRopeTop_20x19", 20, 19);
            sprRopeTop.LoadTexture();
            sprRopeTop.origin = new Vector2(10, 0);
            sprRopeTop.X = self.X;
            sprRopeTop.Y = self.definedRectangles[0].Top;
            sprRopeTop.AddToLayer(level.layerDictionary[layerName]);


            sprRopeBottom = new TextureSprite(_spriteHandler, "Enemies\\MiniAegis\\sprAegisRopeBottom_24x23", 24, 23);
            sprRopeBottom.LoadTexture();
            sprRopeBottom.origin = new Vector2(12, 23);
            sprRopeBottom.X = self.X;
            sprRopeBottom.Y = self.definedRectangles[0].Bottom;
            sprRopeBottom.AddToLayer(level.layerDictionary[layerName]);

            sprRopeMiddle = new TextureSprite(_spriteHandler, "Enemies\\MiniAegis\\sprAegisRopeMiddle_8x64", 8, 64);
            sprRopeMiddle.LoadTexture();
            sprRopeMiddle.origin = new Vector2(4, 0);
            sprRopeMiddle.X = self.X + 1;
            sprRopeMiddle.Y = self.definedRectangles[0].Top + 19;
            sprRopeMiddle.zOrder = -1000;

            TextureSpriteRenderer tRenderer = sprRopeMiddle.SpriteRenderer as TextureSpriteRenderer;
            tRenderer.Repeat = true;
            sprRopeMiddle.SetSourceRect(0, 0, 8, (self.definedRectangles[0].Height - 24));
            sprRopeMiddle.SetDestinationRectBounds(8, (self.definedRectangles[0].Height - 24));
            sprRopeMiddle.AddToLayer(level.layerDictionary[layerName]);
        }

        /// <summary>
        /// Dust, camera shake and sound for hitting an end of the track. The dust is placed on the
        /// matching edge and rotated to point away from it (right 270, left 90, up 180, down 0
        /// degrees), and any value outside 0 to 3 does nothing.
        /// </summary>
        protected void CheckCollisionEffect(int direction)
        {
            switch (direction)
            {
                // 0 = right, 1 = up, 2 = left, 3 = down

                case 0:
                    CreateLandingDust(self.collisionRect.Right, self.CenterY, 270);
                    level.cam.SetWildShake(9, 0.5f, 3);
                    AudioManager.PlaySound("BaseWardCollided", "sndBoulderLandWeak");
                    break;
                case 2:
                    CreateLandingDust(self.collisionRect.Left, self.CenterY, 90);
                    level.cam.SetWildShake(9, 0.5f, 3);
                    AudioManager.PlaySound("BaseWardCollided", "sndBoulderLandWeak");
                    break;
                case 1:
                    CreateLandingDust(self.CenterX, self.Y - 32, 180);
                    level.cam.SetWildShake(9, 0.5f, 3);
                    AudioManager.PlaySound("BaseWardCollided", "sndBoulderLandWeak");
                    break;
                case 3:
                    CreateLandingDust(self.CenterX, self.Y + 32, 0);
                    level.cam.SetWildShake(9, 0.5f, 3);
                    AudioManager.PlaySound("BaseWardCollided", "sndBoulderLandWeak");
                    break;
            }
        }

        /// <summary>
        /// Spawns an 8-frame dust puff at (x, y), rotated by the given degrees. The
        /// FadeOutAndDestroy animator at speed 0.015 is what ends it; nothing here removes the
        /// sprite.
        /// </summary>
        protected void CreateLandingDust(int x, int y, float rotation)
        {
            TextureSprite landingDust = new TextureSprite(_spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
            landingDust.SpriteRenderer.loadTexture();
            landingDust.setOriginBottom();
            level.spriteLayer.AddSprite(landingDust);
            landingDust.X = x;
            landingDust.Y = y;
            landingDust.angle = MathHelper.ToRadians(rotation);

            TextureSpriteAnimator animator = new TextureSpriteAnimator(_spriteHandler, 1);
            animator.setAnimationDetails(0, 8, 0, 0, 0.12f, -1, "");
            animator.active = true;
            animator.setAnimation(0, true);
            landingDust.AddAnimator(animator);
            float speed = 0.015f;
            FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, speed, landingDust);
            landingDust.AddAnimator(fade);
        }

        /// <summary>
        /// While launched, hurts every other enemy sprite overlapping this one with the action
        /// "ward", which EnemyWardMovement answers by defeating the struck ward, so one blast can
        /// knock down a chain. This runs every frame, so an enemy that stays overlapped is hit
        /// again each frame.
        /// </summary>
        protected void UpdateLaunch()
        {
            if (isLaunched)
            {
                var searcher = level.enemySearcher.GetCloseSprites(self.collisionRect);

                foreach (var sprite in searcher)
                {
                    if (sprite != self && sprite.CollidesWith(self))
                    {
                        Option<BaseEnemyMovement> AegisMovement = sprite.TryGetAnimator<BaseEnemyMovement>();
                        if (AegisMovement.HasValue)
                        {
                            AegisMovement.Value.HurtEnemy(0, "ward", this);
                        }
                    }
                }
            }
        }
    }
}
