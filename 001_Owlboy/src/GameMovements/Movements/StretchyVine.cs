/*
 * Animates a vine that slowly stretches taller and relaxes, and burns away when hit by a lighter
 * or a fire blast. Before burning, Update alternates between stretching and shrinking phases
 * separated by random pauses, and PerformStretch turns the phase ratio into a draw height. Burn
 * starts a one-time dust burst and a red screen flash. After that, each update darkens the tint
 * and periodically emits flames and smoke and shakes the vine. Once the tint is black, the vine
 * fades and is destroyed with a final dust burst.
 */
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements {
    public class StretchyVine : SpriteAnimator, IShootable
    {
        /// <summary>
        /// True while the ratio is rising; flipped whenever the ratio reaches 1 or 0.
        /// </summary>
        private bool stretch = false;
        private bool isBurning = false;
        /// <summary>
        /// Phase between 0 and 1, which PerformStretch eases into extra pixels of height.
        /// </summary>
        private float ratio = 0f;
        /// <summary>
        /// Grey level of the tint, lowered by 5 per update while burning, so from 255 it reaches 0
        /// after 51 updates.
        /// </summary>
        private float tintValue = 255;
        /// <summary>
        /// Updates to wait before the stretch cycle moves again; starts at a random value so vines
        /// are out of step.
        /// </summary>
        private float delay = 0;
        /// <summary>
        /// Extra pixels at full stretch, picked again each time a new stretch phase begins.
        /// </summary>
        private int maxAddHeight = 0;
        private Vector2 centerPos;
        private SpriteList flameLayer;
        private Pool<ReuseSprite> flameParticles;
        private ShakerMovement shakeMove;
        public bool IgnoreAim
        {
            get
            {
                return true;
            }
        }

        public StretchyVine(Level level, TextureSprite self) : base(level, self)
        {
            delay = Utility.Randomize(90);
            maxAddHeight = 6 + Utility.Randomize(4);
            Vector2 prevOrigin = self.origin;
            // A bottom origin keeps the base fixed while the height changes. X and Y are shifted
            // by the origin change so the sprite stays where it was placed.
            self.setOriginBottom();
            self.X += (int)(self.origin.X - prevOrigin.X);
            self.Y += (int)(self.origin.Y - prevOrigin.Y);

            if (Utility.IsNull(self.spriteID))
            {
                self.spriteID = "purpleVine" + GameInfo.UniqueSpriteId;
            }

            level.AddToEnemyList(self);

            // The collision box is the drawn rectangle made relative to the sprite position. It is
            // taken once here, so later stretching does not change it.
            Rectangle myRect = self.RealDestRect;
            myRect.Offset(-self.X, -self.Y);
            self.SetCollisionDefinition(myRect);

            // Centre of that box, used as the origin for every burn effect.
            centerPos = Utility.AsVector2(self.collisionRect.Center);

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            // Flames go on the sprite's own layer unless LoadAdditionalContent finds an
            // above-darkness layer.
            flameLayer = self.Layer;
            // Flame bursts come from the level's shared pools under this key, sized 50 and built
            // by PremakeFlameBurst.
            flameParticles = level.sharedPools.Get("flameBurst", 50, level.effects.PremakeFlameBurst);
            bulletCollision = BulletCollisionType.Nothing;
        }

        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {

        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // Both lighter and fire blast start burning and report a hit. Any other action returns
            // false and leaves the vine alone.
            if (action == "lighter")
            {
                Burn();
                return true;
            }
            else if (action == "fireBlast")
            {
                Burn();
                return true;
            }

            return false;
        }

        public override void LoadAdditionalContent()
        {
            if (level.layerDictionary.ContainsKey("aboveDarknessLayer"))
            {
                flameLayer = level.layerDictionary["aboveDarknessLayer"];
            }
            base.LoadAdditionalContent();
        }
        /// <summary>
        /// Guarded by isBurning, so repeated hits do not replay the dust burst or the screen flash.
        /// </summary>
        private void Burn()
        {
            if (!isBurning)
            {
                isBurning = true;
                var centerPoint = Utility.AsPoint(centerPos);
                for (int i = 0; i < 10; ++i)
                {
                    float addAngle = Geometry.Rad(Utility.Randomize(360f));
                    float addSpeed = 8 + Utility.Randomize(16f);
                    float gravAdd = 0.25f + Utility.Randomize(1.25f);
                    level.effects.CreateDustEffectInDirection(centerPoint.X, centerPoint.Y, addAngle, addSpeed, gravAdd, level.spriteLayer, -0.05f, 0.75f);
                }
                level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, 0.025f);
            }
        }
        public override void Update(Sprite parent)
        {
            if (isBurning)
            {
                if (tintValue > 0)
                {
                    tintValue -= 5;
                    if (tintValue <= 0)
                    {
                        AudioManager.PlaySound("StretchyVineBurned", "flameSpark", -6);
                        tintValue = 0;
                    }
                    int tintVal = (int)tintValue;
                    self.Tint = new Color(tintVal, tintVal, tintVal);
                }

                // Every 5 ticks, one flame and one smoke puff appear up to 24 pixels off the
                // centre on each axis, and the vine shakes.
                if ((level.ticks % 5) == 0)
                {
                    Vector2 addPoint = centerPos + new Vector2(24 - Utility.Randomize(48), 24 - Utility.Randomize(48));
                    flameParticles.PlaceParticle(addPoint, flameLayer);
                    addPoint = centerPos + new Vector2(24 - Utility.Randomize(48), 24 - Utility.Randomize(48));
                    level.effects.CreateSmallSmoke(addPoint, self.Layer);
                    shakeMove.SetShakeAmount(2, 2, true);
                }

                if ((level.ticks % 10) == 0)
                {
                    AudioManager.PlaySound("StretchyVinetick", "kickoff");
                    level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, 0.025f);
                }

                // Fading starts only once the tint is black. When alpha drops to 0.5 or below, a
                // final dust burst is spawned and the vine is destroyed.
                if (tintValue <= 0)
                {
                    self.Alpha -= 0.05f;

                    if (self.Alpha <= 0.5f)
                    {
                        var centerPoint = Utility.AsPoint(centerPos);
                        for (int i = 0; i < 10; ++i)
                        {
                            float addAngle = Geometry.Rad(Utility.Randomize(360f));
                            float addSpeed = 8 + Utility.Randomize(16f);
                            float gravAdd = 0.25f + Utility.Randomize(1.25f);
                            level.effects.CreateDustEffectInDirection(centerPoint.X, centerPoint.Y, addAngle, addSpeed, gravAdd, self.Layer, -0.05f, 0.75f);
                        }
                        self.destroy();
                    }
                }
            }
            else if (delay <= 0)
            {
                // Stretching adds 0.02 per update, taking 50 updates from 0 to 1. Shrinking
                // removes 0.01, taking 100 updates. Each turn is followed by a pause of 15 plus a
                // random amount, and a new stretch height is picked after shrinking.
                if (stretch)
                {
                    ratio += 0.02f;

                    if (ratio >= 1f)
                    {
                        ratio = 1f;
                        stretch = false;
                        delay = 15 + Utility.Randomize(15);
                    }
                }
                else
                {
                    ratio -= 0.01f;

                    if (ratio <= 0f)
                    {
                        ratio = 0f;
                        stretch = true;
                        delay = 15 + Utility.Randomize(15);
                        maxAddHeight = 8 + Utility.Randomize(4);
                    }
                }
                PerformStretch();
            }
            else
            {
                --delay;
            }
            base.Update(parent);
        }

        /// <summary>
        /// The new height is the source height plus 1 plus the eased extra, cut to an int. With
        /// maxAddHeight 10, ratio 0 adds 1, ratio 0.5 adds 6 (the ease gives 5), and ratio 1 adds
        /// 11.
        /// </summary>
        private void PerformStretch()
        {
            Rectangle currRect = self.TexRenderer.SourceRect;
            float addHeight = Tween.ByFunction(0, maxAddHeight, ratio, Tween.EaseInOutSine);
            int totalAddHeight = (int)(1 + addHeight);

            int newHeight = currRect.Height + totalAddHeight;

            self.SetDestinationRectHeight(newHeight);

        }
    }
}
