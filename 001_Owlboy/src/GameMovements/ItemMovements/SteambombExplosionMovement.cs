/*
 * Plays a pooled steambomb blast and applies its damage once per use. Explode resets the instance
 * and records whether time should stop. Update waits for animation frame 2, then damages nearby
 * shootable sprites and the hero, shakes the camera, plays the sound and may open a time-stop
 * screen. It destroys the sprite on the second-to-last frame. The subclass keeps all of that
 * except the time stop.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.ItemMovements
{
    public class NonTimeStoppingSteambombExplosion : SteambombExplosionMovement
    {
        public NonTimeStoppingSteambombExplosion(Level level, TextureSprite self) : base(level, self)
        {
        }

        /// <summary>
        /// Left empty so this variant never pauses the game, even when willStopTime is true.
        /// </summary>
        protected override void TryStopTime()
        {
        }
    }

    public class SteambombExplosionMovement : SpriteAnimator, IResettable
    {
        /// <summary>
        /// Enemies within 120 px are hit; the hero only within 64 px (120 minus 56).
        /// </summary>
        const    int                         ExplosionRadius = 120;
        readonly LightweightAnimator         anims;
        readonly int                         originalDamage;
        bool                                 exploded;
        bool                                 hitStuff;
        public   bool                        willStopTime;

        public SteambombExplosionMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.spriteID = "Explosion" + GameInfo.UniqueSpriteId;
            self.origin = new Vector2(52, 78);
            self.zOrder = 10000000;
            self.SetCollisionDefinition(-50, -50, 100, 100);
            // 19 frames at 0.06 per update; damage comes on frame 2 and the sprite is removed on
            // frame MaxFrame - 1.
            anims = new LightweightAnimator(level, self, 19, 0.06f, false, true);
            self.AddAnimator(anims);
            level.AddToNpcList(self);
            willStopTime = true;
        }

        /// <summary>
        /// Clears the one-shot flags so a pooled instance can deal damage and play effects again.
        /// </summary>
        public void Reset()
        {
            exploded = false;
            hitStuff = false;
            anims.CurrentFrame = 0;
            self.Alpha = 1;
            self.Visible = true;
        }

        /// <summary>
        /// Sets willStopTime before Reset, which leaves that flag untouched, so the choice holds
        /// for this use.
        /// </summary>
        public void Explode(bool stopTime = true, bool damageHero = true)
        {
            willStopTime = stopTime;
            level.effects.CreateHitLines(self.X, self.Y, 4);
            Reset();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // exploded makes the shake, sound and time stop happen once per use, starting at frame
            // 2.
            if (anims.CurrentFrame >= 2 && !exploded)
            {
                // Damage is dealt only when frame 2 itself is seen; hitStuff stops repeats while
                // the frame stays at 2.
                if (anims.CurrentFrame == 2 && !hitStuff)
                {
                    hitStuff = true;
                    Rectangle rect = self.Pos.WithInflate(ExplosionRadius, ExplosionRadius);
                    // A square search inflated by the radius first, then the exact distance check
                    // trims its corners to a circle.
                    FastClearList<Sprite> sprs = level.enemySearcher.GetCloseSprites(rect);
                    foreach (var spr in sprs)
                    {
                        if (GeometryExtensions.DistanceTo(self, spr) < ExplosionRadius)
                        {
                            if (spr.TryGetAnimator<IShootable>() is Option<IShootable> shootable && shootable.HasValue)
                                shootable.Value.HurtEnemy(20, "explode", this);
                        }
                    }

                    if (GeometryExtensions.DistanceTo(self, level.hero) < ExplosionRadius - 56)
                    {
                        level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30);
                    }
                }

                level.cam.SetShakeAmount(3, 0.5f);

                AudioManager.PlaySound("SteambombExplosionExplode", "sndExplodeBig");

                if (willStopTime)
                {
                    TryStopTime();
                }

                exploded = true;
            }

            // Alpha is zeroed together with destroy so nothing of the last frame stays visible.
            if (anims.CurrentFrame == anims.MaxFrame - 1)
            {
                self.Alpha = 0;
                self.destroy();
            }
        }

        protected virtual void TryStopTime()
        {
            // Only one StopTimeScreen at a time; if one is already open, this blast adds no second
            // flash or pause.
            if (!GameInfo.ScreenManager.ContainsScreen(typeof(StopTimeScreen)))
            {
                level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.025f);
                GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 7));
            }
        }
    }
}
