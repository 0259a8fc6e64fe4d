/*
 * Nut fruit that must lose its shell before it can be eaten. While shelled, the carry tooltip
 * offers only a throw. After being carried and coming to rest un-thrown, DestroyShell splits off
 * two falling shell halves and the nut pops up; later rests use the third animation. A resting nut
 * near the hero during an attack swing is sent flying. While flying, it is offered to overlapping
 * enemies as a "fruit" hit.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
	public class FruitNut : Consumable
	{
		/// <summary>
		/// True until DestroyShell runs. It picks the tooltip and animation, and decides whether a
		/// resting nut cracks.
		/// </summary>
		private bool hasShell;
		/// <summary>
		/// Set on first pickup. A resting nut cracks, and has its angle reset, only after this is
		/// set.
		/// </summary>
		bool hasBeenPickedUp;
        ShakerMovement shakeMove;

		public FruitNut(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			Init();

			hasShell = true;
            // Animation 0 is the shelled nut and 1 the unshelled nut (same definition). Animation
            // 2 has 4 frames and shows when an unshelled nut rests after a pickup.
            self.CreateAnimations(level, 3, true, null);
            self.DefineAnimation(10, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(10, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(4, 0, 0, 0.08f, -1, "");

            if (Utility.IsNull(self.spriteID)) {
                self.spriteID = "fruitNut" + GameInfo.UniqueSpriteId;
            }

			// HP restored defaults to 25 and is overridden by args[0] when given. The two-argument
			// constructor passes null args.
			HpToRecover = 25;
			if (args != null && args.Length > 0) {
				HpToRecover = Parse.AsInt(args[0]);
			}

			HpToAdd = 6;

			level.AddToPickupList(self);
		}

		public FruitNut(Level level, TextureSprite self) : this(level, self, null)
		{
		}

		void Init()
		{
            ResizeCollisions = true;
            // The origin is recentred below, and Y is shifted by the same amount the origin moved.
            // For example, an origin Y going from 0 to 12 adds 12 to Y.
            float tempOriginY = self.origin.Y;
            grav.active = false;
            self.setOriginMiddle();
            self.SetCollisionDefinition(-8, -8, 16, 22);
            grav.RecalculateDetectors(self, 0);
            grav.ShadowRender = level.shadowRender;
            grav.MaxPull = grav.PullDelay = 0.25f;
            IsThrowable = true;
            SpeedMax = 8f;
            AdjustAngleOnGrab = true;
            self.Y += (int)self.origin.Y - (int)tempOriginY;

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
        }

		public override void Update(Sprite parent)
		{
			// The base update runs first; the early returns below skip only the nut's own checks.
			base.Update(parent);
			if (active) {
				if (IsHeroPickedUp) {
					if (hasShell) {
						level.guiUpdater.SetSpecialActionTooltip("throw");
                    }else{
                        level.guiUpdater.SetSpecialActionTooltip("consume");
                    }
				}
				if (isPickedUp) {
                    if (hasShell) {
                        self.Animator.setAnimation(0);
                    }
                    else {
                        self.Animator.setAnimation(1);
                    }
                    self.Animator.active = true;
					if (!hasBeenPickedUp) {
						hasBeenPickedUp = true;
						self.Layer = level.heroMove.self.Layer;
					}
					grav.active = true;
                    // Carried nuts skip the attack and enemy checks.
                    return;
				}
				else if (hasBeenPickedUp && !EnemyThrown && !PlayerThrown) {
                    // First rest after being carried: crack the shell, shake, and pop up at 270
                    // degrees with speed 0.5.
                    if (hasShell) {
                        DestroyShell();
                        shakeMove.SetShakeAmount(0f, 3f, true);
                        self.Animator.setAnimation(1);
                        Launch(Geometry.Rad(270f), 0.5f);
                    }
                    else {
                        self.Animator.setAnimation(2);
                    }
                }
				else if (hasShell) {
                    self.Animator.setAnimation(0);
                }
				else {
                    self.Animator.setAnimation(1);
                }

                if (!EnemyThrown && !PlayerThrown) {

                    if (hasBeenPickedUp) {
                        self.angle = 0f;
                    }

                    Rectangle rectToCheck = hero.collisionRect;
                    // The hero's box is widened by 24 pixels on each side, so an attack swing
                    // reaches a nut just beside the hero.
                    rectToCheck.Inflate(24, 0);

                    if (self.collisionRect.Intersects(rectToCheck))
                    {
                        if (level.heroMove.attackAnimationActive)
                        {
                            // The nut is lifted one pixel, then launched at 315 degrees, or at 225
                            // when the hero is to its right, with speed 0.75. The return skips
                            // further checks this update.
                            PlayerThrown = true;
                            self.Y--;
                            float dirToLaunch = Geometry.Rad(315);
                            if (hero.X > self.X)
                            {
                                dirToLaunch = Geometry.Rad(225);
                            }
                            Launch(dirToLaunch, 0.75f);

                            level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0f, 180f, 3, 8, self.Layer, 99999, -1f);

                            shakeMove.SetShakeAmount(3f, 0f, true);
                            AudioManager.PlaySound("FruitNutSpun", "sndHit");

                            return;
                        }
                    }
                }
                else
                {
                    FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
                    foreach (Sprite sprite in closeSprites)
                    {
                        if (sprite.CollidesWith(self))
                        {
                            Option<BaseEnemyMovement> baseMove = sprite.TryGetAnimator<BaseEnemyMovement>();
                            if (baseMove.HasValue)
                            {
                                bool hurtEnemy = baseMove.Value.HurtEnemy(0, "fruit", this);

                                if (hurtEnemy)
                                {
                                    // The rebound follows the direction from the enemy to the nut,
                                    // with speed 0.5 plus Utility.Randomize(0.25). Each accepting
                                    // enemy relaunches it.
                                    float dir = Geometry.PointDirection(sprite.Pos, self.Pos);
                                    float speed = 0.5f + Utility.Randomize(0.25f);

                                    Launch(dir, speed);
                                }
                            }
                        }
                    }
                }

			}
		}

        /// <summary>
        /// hasShell is cleared before spawning effects, so tooltips and animations switch on the
        /// next update. Two 27x25 shell sprites appear 8 pixels to the left and right. The second
        /// reads the texture region starting at x 27. They fly off with velocities (-2,-3) and
        /// (2,-3) while fading out.
        /// </summary>
        void DestroyShell()
        {
            hasShell = false;
            AudioManager.PlaySound("FruitNutDestroyShell", "jumpHard");
            AudioManager.PlaySound("FruitNutDestroyShell2", "sndPickupItem", 0f);

            string texture = "Pickups\\Fruit\\spr_FruitNutShell_27x25";

            TextureSprite shellPart = TextureSprite.CreateSprite(level, texture, 27, 25, self.X - 8, self.Y, self.Layer, true);
            FallingParticle anim = new FallingParticle(level, shellPart);
            anim.Reset();
            anim.SetVelocity(new Vector2(-2f, -3f));
            shellPart.AddAnimator(anim);
            shellPart.AddAnimator(new FadeOutAndDestroy(level, shellPart, 0.05f, 5, false));

            TextureSprite shellPart2 = TextureSprite.CreateSprite(level, texture, 27, 25, self.X + 8, self.Y, self.Layer, true);
            shellPart2.SetSourceRect(27, 0, 27, 25);
            FallingParticle anim2 = new FallingParticle(level, shellPart2);
            anim2.Reset();
            anim2.SetVelocity(new Vector2(2f, -3f));
            shellPart2.AddAnimator(anim2);
            shellPart2.AddAnimator(new FadeOutAndDestroy(level, shellPart2, 0.05f, 5, false));
        }

	}
}
