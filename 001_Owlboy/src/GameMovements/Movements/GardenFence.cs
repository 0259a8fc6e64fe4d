/*
 * Makes a fence that breaks after three hits from GeddyBullet bullets. It registers as an enemy so
 * bullets reach bulletDamage. Each counted hit shakes the fence and turns on a white full-color
 * shader for a few updates, counted down in Update. The last hit spawns an explosion, scatters 12
 * pooled leaves and destroys the sprite, while other bullet types and melee attacks leave it
 * untouched.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class GardenFence : SpriteAnimator, IShootable
    {
        protected ShakerMovement shakeMove;
        protected Pool<ReuseSprite> leafParticles;

        public bool IgnoreAim
        {
            get { return false; }
        }
        //Start
        public GardenFence(Level level, TextureSprite self)
            : base(level, self)
        {
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            // Leaves come from the level's shared "bushLeaves" pool, which holds up to 75 sprites.
            leafParticles = level.sharedPools.Get("bushLeaves", 75, level.effects.PremakeBushLeaf);


            if (self.spriteID.IsNull())
            {
                self.spriteID = "gardenFence" + GameInfo.UniqueSpriteId;
            }

            self.AddToEnemyList(level);
            bulletCollision = BulletCollisionType.Destroy;

            // A flipped fence's box extends left of its position by its full width.
            if (self.IsFlipped)
            {
                self.SetCollisionDefinition(-self.RealDestRect.Width, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            }
            else
            {
                self.SetCollisionDefinition(0, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            }

            // The shader stays loaded, and Update only toggles UseEffect.
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();
        }

        /// <summary>
        /// Hits left; only a GeddyBullet lowers it.
        /// </summary>
        int hp = 3;

        int flashDelay;


        public override void Update(Sprite parent)
        {
            if (flashDelay > 0)
            {
                flashDelay--;
                // A hit sets the count to 7, so the flash shows for the next 6 updates and
                // switches off when the count reaches 0.
                self.UseEffect = flashDelay > 0;
            }
            base.Update(parent);
        }
        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) //override from IShootable
        {
            if (bullet != null)
            {
                switch (bullet.bulletType)
                {
                    case BulletType.GeddyBullet:
                        shakeMove.SetShakeAmount(3, 0, true);
                        flashDelay = 7;
                        hp--;
                        if (hp <= 0)
                        {
                            level.effects.CreateSmallExplosion(self.CenterPos, self.Layer, 0, -1);

                            for (int i = 0; i < 12; i++)
                            {
                                // Each leaf heads at 225 plus Randomize(90) degrees and starts up
                                // to Randomize(32) pixels from the center along that direction.
                                var dir = Utility.ToRadians(225 + Utility.Randomize(90));
                                Vector2 offset = self.CenterPos + Geometry.ToVector(Utility.Randomize(32f), dir);
                                Option<ReuseSprite> leaf = leafParticles.PlaceParticle(offset, self.Layer);

                                if (leaf.HasValue)
                                {
                                    // The leaf's BirdyFeather animator is turned to the same
                                    // direction.
                                    var br = leaf.Value.MustGetAnimator<BirdyFeather>();
                                    br.SetAngle(dir);
                                }
                            }
                            self.destroy();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returning false reports that non-bullet attacks have no effect on the fence.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null) //override from IShootable
        {
            //Enemies dont automatically shake if they're hit in this way, so use shakeMove.SetShake() if it needs to shake.
            return false;
        }
    }
}
