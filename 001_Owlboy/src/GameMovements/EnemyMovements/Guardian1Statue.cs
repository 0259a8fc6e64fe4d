/*
 * Drives the stone form of the Guardian1 boss before the fight. The constructor swaps in the
 * Guardian texture, defines seven animations with the animator left inactive, adds a
 * ShakerMovement and fetches the shared owlRubble pool. Public calls advance it: StartShake plays
 * animation 0; Shake and Transform add steam, camera shake, sound or explosions and start the
 * rubble timer; ReplaceWithBoss destroys the statue and places the Guardian1 found in
 * LoadAdditionalContent. While the timer runs, Update drops a breaking rubble piece each tick from
 * a random defined rectangle in view. When transform3 reaches frame 2, Update fires the finishing
 * sound, shake and explosions.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using System.Collections.Generic;

    public class Guardian1Statue : SpriteAnimator
    {
        private Guardian1 guardian;
        private ShakerMovement shakeMove;

        /// <summary>
        /// Ticks left in which Update drops rubble. ShakeArea sets it, and each Update lowers it by
        /// one.
        /// </summary>
        private int rubbleTimer;

        private readonly Pool<ReuseSprite> rubblePool;

        public Guardian1Statue(Level level, TextureSprite self)
            : base(level, self)
        {
            self.SetNewTexture("Levels\\Dungeon1\\Guardian\\sprGuardian", 277, 277,
                "TransformPart01_277x277",
                "TransPart1_strip4",
                "TransPart2_strip4",
                "TransPart3_strip6");

            self.setOriginBottom();
            self.Visible = true;
            self.UpdateOffscreen = true;

            self.CreateAnimations(level, 7, true);
            self.DefineAnimation(2, 32, 0, 0.05f, -1, "statueShake", null);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "roar", null);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "roarToIdle", null);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "popHead", null);
            self.DefineAnimation(4, 0, 0, 0.08f, -1, "transform", null);
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "transform2", null);
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "transform3", null);
            // Starts inactive, so the statue holds still until StartShake turns the animator on.
            self.Animator.active = false;

            this.shakeMove = new ShakerMovement(this.level, self);
            self.AddAnimator(this.shakeMove);

            this.rubblePool = level.sharedPools.GetNamedPool("owlRubble");
        }

        public void StartShake()
        {
            this.self.Animator.active = true;
            this.self.Animator.setAnimation(0, true);
        }

        public void Shake(int rumbleRect = -1)
        {
            // Steam rises from 100 pixels below the centre of the drawn rectangle.
            this.level.effects.CreateHitSteamEffect(self.RealDestRect.Center.X, self.RealDestRect.Center.Y + 100, 0f, 360f, 5, 32);

            this.level.cam.SetWildShake(6, .25f, 3);
            this.shakeMove.SetShakeAmount(3f, 0f, true);

            AudioManager.PlaySound("Guardian1StatueShake", "sndExplosionSmall2");

            this.ShakeArea(30);
        }

        /// <summary>
        /// Restarts the rubble timer. Update picks the in-view rectangles anew on each tick it
        /// runs.
        /// </summary>
        public void ShakeArea(int timer)
        {
            this.rubbleTimer = timer;

            var rects = new List<Rectangle>();
            foreach (var rect in this.self.definedRectangles)
            {
                if (rect.Intersects(this.level.cam.ViewRect))
                {
                    rects.Add(rect);
                }
            }
        }

        public void Transform()
        {
            this.ShakeArea(30);

            AudioManager.PlaySound("Guardian1StatueTransform", "sndGuardianJump");

            this.level.cam.SetWildShake(24, .5f, 3);

            for (int i = 0; i < 15; i++)
            {
                // Explosions spread from 90 pixels left of the destination rectangle across its
                // width, and up to 150 pixels above its top.
                int xPosPos = self.DestinationRect.X - 90 + Utility.Randomize(self.DestinationRect.Width);
                int yPosPos = self.DestinationRect.Y - 150 + Utility.Randomize(150);

                var pos = new Vector2(xPosPos, yPosPos);

                this.level.effects.CreateSmallExplosion(pos, self.Layer, 0f, -1);
            }
        }

        public override void Update(Sprite parent)
        {
            if (this.rubbleTimer > 0)
            {
                --this.rubbleTimer;

                // Rectangles are re-tested against the camera view every tick, so rubble only
                // falls from areas on screen. A tick with none in view drops nothing but still
                // counts down.
                var rects = new List<Rectangle>();
                foreach (var rect in this.self.definedRectangles)
                {
                    if (rect.Intersects(this.level.cam.ViewRect))
                    {
                        rects.Add(rect);
                    }
                }

                if (rects.Count > 0)
                {
                    var rect = rects.GetRandomItem();

                    // x is the rectangle's left edge plus up to its width. For example, Left 100
                    // and Width 64 give 100 to 164.
                    var startx = MathHelper.Max(rect.Left, rect.Left);
                    var endx = MathHelper.Min(rect.Right, rect.Right);
                    var x = startx + Utility.Randomize(endx - startx);

                    var sprite = this.rubblePool.PlaceParticle(x, rect.Y, this.self.Layer);
                    if (sprite.HasValue)
                    {
                        var rubble = sprite.Value.MustGetAnimator<Guardian1Rubble>();

                        // Moves at 90 degrees with speed up to 3. It shatters on first floor
                        // contact, and its floor probe sits 16 pixels below it.
                        rubble.SetVelocity(Utility.Randomize(3f), Rad.FromDeg(90f));
                        rubble.BreakOnImpact = true;
                        rubble.YOffset = -16;
                    }  
                }
            }

            if (this.self.Animator.IsAnimationPlaying("transform3"))
            {
                // Fires once, as transform3 changes to frame 2.
                if (this.self.Animator.ChangedFrameTo(2))
                {
                    AudioManager.PlaySound("Guardian1StatueFinishTransform", "guardianPullAway");

                    this.level.cam.SetWildShake(32, .3f, 3);

                    for (int i = 0; i < 20; i++)
                    {
                        int xPosPos = self.DestinationRect.X - 150 + Utility.Randomize(self.DestinationRect.Width);
                        int yPosPos = self.DestinationRect.Y - 32 + Utility.Randomize(32);

                        var pos = new Vector2(xPosPos, yPosPos);

                        this.level.effects.CreateSmallExplosion(pos, self.Layer, 0f, -1);
                    }
                }
            }

            base.Update(parent);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Must run before ReplaceWithBoss, which uses the Guardian1 found here among the
            // level's interactors.
            this.guardian = this.level.Interactors.Is<Guardian1>();
        }

        public void ReplaceWithBoss(int x, int y)
        {
            // The statue sprite is destroyed before the stored boss is placed at x, y.
            this.self.destroy();
            this.guardian.Place(x, y);
        }
    }
}
