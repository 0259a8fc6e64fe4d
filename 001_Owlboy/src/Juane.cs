/*
 * Two scripted Juane characters share one setup: a five-slot texture animator and a shaker
 * animator on the sprite, plus pos and velocity fields. Subclasses integrate velocity into pos and
 * push pos back to the sprite. The shop version enters spinning, opens its wings to reveal an item
 * sprite it carries, and flaps while sliding toward optional targets. The gawk version stays
 * hidden until GetAlphonse sends it down onto Alphonse and calls StartCarry on his movement. It
 * rises later when FlyAway is called.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    /// <summary>
    /// Common code for gawk juane and shop-keeper juane
    /// </summary>
    public class BaseJuane : SpriteAnimator
    {
        protected TextureSpriteAnimator anims;
        protected Vector2 pos;
        protected Vector2 velocity;
        protected ShakerMovement shakeMove;

        /// <summary>
        /// Slots 2 to 4 get names so subclasses can start them by name; slots 0 and 1 are chosen by
        /// index. pos starts at the sprite position because subclasses move the sprite from pos and
        /// never read its position back.
        /// </summary>
        public BaseJuane(Level level, TextureSprite self) : base(level, self)
        {
            self.origin = new Vector2(40, 34);
            anims = new TextureSpriteAnimator(_spriteHandler, 5);
            anims.setAnimationDetails(0, 6, -1, 0, 0.15f, -1, "", 0, null);
            anims.setAnimationDetails(1, 1, -1, 0, 0.1f, -1, "", 0, null);
            anims.setAnimationDetails(2, 4, -1, 0, 0.06f, "spin");
            anims.setAnimationDetails(3, 4, 0, 0, 0.08f, "openWings");
            anims.setAnimationDetails(4, 2, 0, 0, 0.12f, "smack");
            self.AddAnimator(anims);
            pos = self.Pos;
            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
        }
    }

    public class JuaneShop : BaseJuane
    {
        /// <summary>
        /// Marks an unset target. While targetX holds it, no horizontal movement happens.
        /// </summary>
        const int TARGET_NULL = -1;
        int flapDelay;
        int targetX = TARGET_NULL;
        /// <summary>
        /// Left at -1, the Y &gt; targetY test in Update holds for any Y of 0 or more.
        /// </summary>
        int targetY = TARGET_NULL;
        TextureSprite sprItem;

        public JuaneShop(Level level, TextureSprite self) : base(level, self)
        {
            // Starts with speed 8 at 235 degrees and a one-shot spin. flapDelay of 20 sets when
            // the wings open.
            velocity = Geometry.ToVector(8, Geometry.Rad(235));
            flapDelay = 20;
            anims.setAnimation("spin", false, 0);
            // Redefines slot 0 after the base setup, so the shop Juane flaps with different
            // timing.
            anims.setAnimationDetails(0, 6, 0, 0, 0.12f, -1, "", 0, null);
            anims.active = true;
            self.IsFlipped = true;
        }

        public void SetTargetX(int x)
        {
            targetX = x;
        }

        public void SetTargetY(int y)
        {
            targetY = y;
        }

        /// <summary>
        /// Requires the item to exist, which is true only after the wings have opened in Update.
        /// Clearing the field stops Update from moving the item.
        /// </summary>
        public void DestroyItem()
        {
            sprItem.destroy();
            sprItem = null;
        }

        /// <summary>
        /// When flapDelay runs out, the next step depends on the current animation. Spin opens the
        /// wings, open wings switch to flapping, and any other animation restarts the flap only
        /// when Y is past targetY and the last animation has finished.
        /// </summary>
        public override void Update(Sprite parent)
        {
            flapDelay--;
            if (flapDelay <= 0)
            {
                if (anims.CurrentAnimation == 2)
                {
                    anims.setAnimation("openWings", false);
                    shakeMove.SetShake(3, 3);
                    velocity = Vector2.Zero;
                    flapDelay = 60;
                    // Fixes the horizontal target at the current X so the Juane stays put until
                    // SetTargetX moves it. The item is created at the same spot, one zOrder above.
                    targetX = self.X;
                    sprItem = TextureSprite.CreateSprite(level, "Levels\\BuccanaryShop\\imgBuccanaryShopItems", 18, 23, self.X, self.Y, self.Layer, true);
                    sprItem.zOrder = self.zOrder + 1;
                    sprItem.SetSourceRectX(81);
                    AudioManager.PlaySound("JuaneFlap", "sndEnemyDeath");
                }
                else if (anims.CurrentAnimation == 3)
                {
                    if (flapDelay <= 0)
                    {
                        anims.setAnimation(0, true, 0);
                        flapDelay = 30;
                    }
                }
                else
                {
                    if (flapDelay <= 0 && self.Y > targetY && anims.AnimationFinished)
                    {
                        anims.setAnimation(0, true, 0);
                        flapDelay = 30;
                    }
                }
            }
            if (anims.CurrentAnimation == 0)
            {
                // The upward kick of -3 happens once per flap, on the update where the flap
                // reaches frame 1.
                if (anims.ChangedFrameTo(1))
                {
                    velocity.Y = -3;
                    AudioManager.PlaySound("GawkFlappingRap", "gawkFlap");
                }
            }
            // No gravity applies while the wings open, so with velocity zeroed the Juane hangs
            // still. Spin steps velocity.Y toward 12 by 0.5 per update; other animations step by
            // 0.12.
            if (anims.AnimationPlaying != "openWings")
            {
                if (anims.AnimationPlaying == "spin")
                {
                    velocity.Y = Utility.StepTowards(velocity.Y, 0.5f, 12);
                }
                else
                {
                    velocity.Y = Utility.StepTowards(velocity.Y, 0.12f, 12);
                }
            }

            if (targetX != TARGET_NULL)
            {
                // Steps 1 per update toward a target on the left and 2 toward one on the right,
                // flipping to face the direction of travel.
                if (targetX < pos.X)
                {
                    pos.X = Utility.StepTowards(pos.X, 1, targetX);
                    self.IsFlipped = true;
                }
                if (targetX > pos.X)
                {
                    pos.X = Utility.StepTowards(pos.X, 2, targetX);
                    self.IsFlipped = false;
                }
            }
            pos += velocity;
            self.SetPosition(pos);
            if (sprItem != null)
            {
                // The item hangs 16 pixels below the Juane and copies its facing.
                sprItem.SetPosition(self.X, self.Y + 16);
                sprItem.IsFlipped = self.IsFlipped;
            }
            base.Update(parent);
        }
    }

    public class GawkJuane : BaseJuane
    {
        /// <summary>
        /// Idle and CarryingAlphonse produce no movement in Update.
        /// </summary>
        private enum Status
        {
            Idle,
            GetAlphonse,
            FlyAway,
            CarryingAlphonse,
            OpenWings,
            GetAlphonseHurry
        }

        AlphonseMovement alphonseMove;
        Status status;

        public GawkJuane(Level level, TextureSprite self) : base(level, self)
        {
            self.Visible = false;
            status = Status.Idle;
        }

        /// <summary>
        /// Alphonse's movement is looked up only while the pirates_beaten flag is missing or not
        /// above zero. Otherwise alphonseMove stays null, and GetAlphonse must not be used, because
        /// Update reads alphonseMove.self.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            var prisonComplete = level.Flags.GetMaybe("pirates_beaten");
            if (!(prisonComplete.HasValue && prisonComplete.Value > 0))
            {
                var anim = level.npcList["Alphonse"].TryGetAnimator<AlphonseMovement>();
                if (anim.HasValue)
                    alphonseMove = anim.Value;
            }
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// In the GetAlphonse states, the current animation selects the phase: 2 is the spinning
        /// fall and 0 is the flapping descent. The wings-open animation matches no case, so the
        /// Juane holds still until the delayed action switches it to flapping.
        /// </summary>
        public override void Update(Sprite parent)
        {
            switch (status)
            {
                case Status.GetAlphonse:
                case Status.GetAlphonseHurry:
                    switch (anims.CurrentAnimation)
                    {
                        // Gravity adds 0.3 per update up to 3, and velocity.Y resets to -1 each
                        // time the animation changes to frame 0. The grab happens 90 pixels above
                        // Alphonse. For example, with Alphonse at Y 600, the wings open at Y 480
                        // and the grab happens at Y 510.
                        case 0:
                            if (velocity.Y < 3)
                                velocity.Y += 0.3f;
                            if (anims.ChangedFrameTo(0))
                            {
                                velocity.Y = -1;
                            }
                            pos += velocity;
                            self.SetPosition(pos);
                            if (self.Y >= alphonseMove.self.Y - 90)
                            {
                                status = Status.CarryingAlphonse;
                                alphonseMove.StartCarry();
                            }
                            break;
                        // The spin falls harder, gaining 0.15 per update up to 9.
                        case 2:
                            if (velocity.Y < 9)
                                velocity.Y += 0.15f;
                            pos += velocity;
                            self.SetPosition(pos);

                            // A hurried fetch grabs at 90 pixels above without pausing. A normal
                            // one stops at 120 above, opens its wings, and after 45 updates
                            // DelayedAction calls SetFlyAnim for the final descent.
                            if (status == Status.GetAlphonseHurry)
                            {
                                if (self.Y >= alphonseMove.self.Y - 90)
                                {
                                    status = Status.CarryingAlphonse;
                                    alphonseMove.StartCarry();
                                    shakeMove.SetShakeAmount(0, 3, false);
                                    alphonseMove.SetShakeAmount(0, 3, false);
                                    AudioManager.PlaySoundPitched("GawkJuaneCarry", "sndEnemyDeath", 0.5f, 0, true);
                                    AudioManager.PlaySound("GawkJuaneCarry2", "sndHit");
                                    anims.setAnimation(0);
                                }
                            }
                            else
                            {
                                if (self.Y >= alphonseMove.self.Y - 120)
                                {
                                    velocity.Y = 0;
                                    shakeMove.SetShakeAmount(5, 0, false);
                                    anims.setAnimation("openWings", false);
                                    self.AddAnimator(new DelayedAction(level, self, 45, SetFlyAnim));
                                    AudioManager.PlaySoundPitched("GawkJuaneOpenWings", "sndEnemyDeath", 0.5f, 0, true);
                                    AudioManager.PlaySound("GawkJuaneOpenWings2", "sndHit");
                                }
                            }
                            break;
                    }
                    break;
                case Status.FlyAway:
                    // Rises 2 per update using the flap animation until Y is 500 or less, then
                    // stops. From Y 510, for example, it takes 5 updates.
                    if (self.Y > 500)
                    {
                        if (anims.CurrentAnimation != 0)
                        {
                            anims.setAnimation(0, true, 0);
                        }
                        self.Y -= 2;
                    }
                    break;
            }
            base.Update(parent);
        }

        void SetFlyAnim()
        {
            anims.setAnimation(0);
        }

        /// <summary>
        /// Syncs the pos field with the sprite because Update integrates velocity into pos. hurry
        /// selects the state that skips the wing-opening pause.
        /// </summary>
        public void GetAlphonse(int startX = 0, int startY = 0, bool hurry = false)
        {
            Vector2 pos = new Vector2(startX, startY);
            self.SetPosition(pos);
            this.pos = self.Pos;
            self.UpdateOffscreen = true;
            self.Visible = true;
            anims.setAnimation("spin", true);
            anims.active = true;
            status = hurry ? Status.GetAlphonseHurry : Status.GetAlphonse;
        }

        /// <summary>
        /// Only shows the sprite and sets the state; CarryingAlphonse gets no movement in Update.
        /// </summary>
        public void CarryAlphonse()
        {
            self.Visible = true;
            status = Status.CarryingAlphonse;
        }

        public void FlyAway()
        {
            status = Status.FlyAway;
            self.UpdateOffscreen = true;
        }
    }
}
