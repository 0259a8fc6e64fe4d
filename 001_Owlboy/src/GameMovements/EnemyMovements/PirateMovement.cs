/*
 * Scripts a pirate through a fixed set of moves. The control methods trigger animations, sounds,
 * dust and jumps, and Update checks the current Status each frame to end a jump once a position or
 * landing condition is met. Three fields carry motion between the two: velocityX is added to pos
 * every frame and stepped toward zero by deaccelX. Because Update writes pos.X back into self.X,
 * pos must be copied from self.Pos before velocityX is set. The cannon and flee paths rely on
 * hatchAnims and sprTwig, which LoadAdditionalContent takes from the level's NPC list.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateMovement : RastaPirateBase, IAnimationController
    {
        /// <summary>
        /// Phases read by Update. Only JumpToFlee, Flee, JumpToCannon and ExitCannon have per-frame
        /// handling; in the other phases the pirate waits until a control method changes the
        /// status.
        /// </summary>
        private enum Status
        {
            Idle,
            JumpToCannon,
            InsideCannon,
            OperatingCannon,
            ExitCannon,
            JumpToFlee,
            Flee,
        }

        private float velocityX;
        private TextureSprite sprTwig;
        private Vector2 pos;
        private StretchTweenEffect stretchMove;
        private TextureSpriteAnimator hatchAnims;
        private ShakerMovement shakeMove;
        private Status status;
        private float gawkFlySpeed = 3.0f;
        private float gawkPositionY = 1300f;
        /// <summary>
        /// Per-frame step that shrinks velocityX toward zero. The jumps set it to 0 so horizontal
        /// speed stays constant in the air, and ExitCannon sets it back to 0.15.
        /// </summary>
        private float deaccelX = 0.15f;

        public PirateMovement(Level level, TextureSprite self) : base(level, self)
        {
            active = true;
            health = 300;
            enemyDamage = 20;
            heroCollisionSoundEffect = "strike2";
            AlwaysPush = false;
            InvulnerableToPunch = true;

            anims.setAnimationDetails((int)PirateAnimations.SHAKEFIST, 3, 0, 0, 0.12f, -1, "landStyle");
            anims.setAnimationDetails((int)PirateAnimations.LAND, 4, 0, 0, 0.15f, 5, "land");
            anims.setAnimationDetails((int)PirateAnimations.WIELD_KNIVES, 10, 0, 0, 0.12f, -1, "wieldKnives");
            anims.setAnimation("idle", false, 0);

            gravity.MaxPull = gravity.PullDelay = 0.5f;
            gravity.MaxFallSpeed = 12;
            movementType = "PirateMovement";
            stretchMove = new StretchTweenEffect(level, self);
            stretchMove.AddTo(self);

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            status = Status.Idle;
            self.zOrder = int.MaxValue; // Appear in front.
        }

        /// <summary>
        /// Empty and does not call the base, so bullet hits have no effect through this method.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile 
            ,LightweightBullet newBullet = null)
        {
        }

        public override void LoadAdditionalContent()
        {
            // hatchAnims and sprTwig are only assigned when the level holds a PirateTurret entry.
            // TwigD1 must then exist too, since it is indexed directly. PlaceInsideCannon, the
            // cannon landing and the Flee phase all use these two fields.
            if (level.npcList.ContainsKey("PirateTurret"))
            {
                hatchAnims = level.npcList["PirateTurret"].MustGetAnimator<TextureSpriteAnimator>();
                sprTwig = level.npcList["TwigD1"] as TextureSprite;
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            switch (status)
            {
                case Status.JumpToFlee:
                    // Once the flee jump carries X past 8658, gravity and collisions are switched
                    // off and all motion is zeroed, so the Flee case can pin the pirate to the
                    // twig.
                    if (self.X > 8658)
                    {
                        status = Status.Flee;
                        gravity.active = false;
                        gravity.IgnoreCollisions = true;

                        self.IsFlipped = true;
                        anims.setAnimation((int)PirateAnimations.IDLE_END, false, 0);
                        shakeMove.SetShake(3, 3);
                        AudioManager.PlaySound("PirateJumpToFlee", "sndHit");

                        velocityX = 0;
                        gravity.force = 0;
                    }
                    break;
                case Status.Flee:
                    // The pirate is pinned 40 pixels below sprTwig every frame. pos is copied back
                    // so the drift step below never pulls it away.
                    self.SetPosition(sprTwig.X, sprTwig.Y + 40);
                    pos = self.Pos;
                    break;
                case Status.JumpToCannon:
                    // Positive force means the landing is only accepted while falling, not on the
                    // way up. The result matches PlaceInsideCannon. Setting active to false makes
                    // Update return early until ExitCannon sets it back.
                    if (gravity.force > 0 && self.Y >= 1465)
                    {
                        active = false;
                        self.Visible = false;
                        gravity.active = false;

                        hatchAnims.setAnimation(6);
                        AudioManager.PlaySound("closehatch", "hatchClose");
                        status = Status.InsideCannon;
                    }
                    break;
                case Status.ExitCannon:
                    // When gravity reports ground below, the pirate returns to Idle with landing
                    // dust and a camera shake.
                    if (gravity.CheckBottom(self))
                    {
                        anims.setAnimation("landStyle", false, 0);
                        AudioManager.PlaySound("PirateExitCannon", "crush2");
                        level.cam.SetShakeAmount(3, 0.5f);
                        CreateLandingDust(self.X, self.Y, 0);
                        status = Status.Idle;
                    }
                    break;
            }

            // Horizontal drift shared by all phases. Example from PointTowardsOtus: velocityX 8
            // with deaccelX 0.5 gives 7.5, 7, ... 0.5 over 15 frames, moving pos.X 60 pixels
            // before it stops.
            if (Utility.Abs(velocityX) >0 )
            {
                velocityX = velocityX.StepTowards(deaccelX, 0);
                pos.X += velocityX;
                self.X = (int)pos.X;
            }

            // Switches animation slot 0 to slot 1 once gravity pulls downward, so a falling pirate
            // leaves slot 0.
            if (anims.CurrentAnimation == 0 && gravity.active && gravity.force > 0)
            {
                anims.setAnimation(1, false, 0);
            }

            // Frame cues for slot 6. ChangedFrameTo ties the click and the impact shake to
            // reaching frames 2 and 7, not to every update spent on them.
            if (anims.CurrentAnimation == 6)
            {
                if (anims.ChangedFrameTo(2))
                    AudioManager.PlaySound("PirateClickSoundDontKnow", "click");

                if (anims.ChangedFrameTo(7))
                {
                    shakeMove.SetShake(3, 0);
                    level.cam.SetWildShake(12, 0.5f, 3);
                    AudioManager.PlaySound("PirateImpactSoundDontKnow", "impact");
                }
            }
        }

        /// <summary>
        /// Gives the same end state as the cannon jump without the flight: Y 1465, hidden, inactive
        /// and hatch slot 6 playing, but without the hatch sound.
        /// </summary>
        public void PlaceInsideCannon()
        {
            self.Y = 1465;
            active = false;
            self.Visible = false;
            gravity.active = false;

            hatchAnims.setAnimation(6);
            status = Status.InsideCannon;
        }

        /// <summary>
        /// Jumps with upward force 15 and a constant 3 pixels per frame toward positive X, since
        /// deaccelX is 0. Update's JumpToFlee case ends the jump once X passes 8658. pos is synced
        /// last so the drift starts from the current spot.
        /// </summary>
        public void StartFlee()
        {
            status = Status.JumpToFlee;
            gravity.force = -15;
            velocityX = 3;
            deaccelX = 0;

            AudioManager.PlaySound("PirateStartFlee", "jumpHard");
            anims.setAnimation("jumpUp", true, 3);
            CreateLandingDust(self.X, self.Y, 0);
            pos = self.Pos;
        }

        #region Controlling interface
        public void RestoreAnimation()
        {
            anims.PlayAnimation((int)PirateAnimations.IDLE);
        }

        public void PlayWalkingAnimation()
        {
            anims.PlayAnimation((int)PirateAnimations.WIELD_KNIVES + 1);
        }

        /// <summary>
        /// Brings the pirate back after the cannon: it is placed at a fixed spot, pushed up with
        /// force 4 and sent left at 6 pixels per frame. deaccelX 0.15 brings that to rest after 40
        /// frames. pos is synced after SetPosition so the drift starts from the new spot.
        /// </summary>
        public void ExitCannon()
        {
            anims.setAnimation("jumpUp", true, 3);
            gravity.force = -4;
            gravity.active = true;
            deaccelX = 0.15f;
            active = true;

            AudioManager.PlaySound("PirateJumpUpOutOfCannon", "jumpHard");
            self.IsFlipped = true;
            self.Visible = true;
            self.SetPosition(8694, 1464);
            CreateLandingDust(self.X, self.Y, -15);
            level.cam.SetShakeAmountNoDelay(6, 0.5f);
            velocityX = -6;
            pos = self.Pos;
            status = Status.ExitCannon;
        }

        /// <summary>
        /// Plays the wind-up, then a DelayedAction of 30 calls JumpToCannon, so the jump starts
        /// from wherever the pirate is at that point.
        /// </summary>
        public void ChargeJumpToCannon()
        {
            anims.setAnimation("landStyle", false, 0);
            SetShakeAmount(3, 0, false);
            AudioManager.PlaySound("PirateChargeJumpToCannon", "kickoff");

            self.AddAnimator(
                new DelayedAction(level, self, 30, this.JumpToCannon));
        }

        /// <summary>
        /// Jumps with upward force 16 and a constant horizontal speed of 1.2. The JumpToCannon case
        /// in Update hides the pirate once it falls back to Y 1465.
        /// </summary>
        public void JumpToCannon()
        {
            gravity.force = -16;
            velocityX = 1.2f;
            deaccelX = 0;

            AudioManager.PlaySound("PirateJumpToCannon", "jumpHard");
            anims.setAnimation("jumpUp", true, 3);
            CreateLandingDust(self.X, self.Y, 0);
            pos = self.Pos;
            status = Status.JumpToCannon;
        }

        public override void TurnDramatically()
        {
            anims.setAnimation((int)PirateAnimations.TURN_DRAMATICALLY, true, 0);
            AudioManager.PlaySound("PirateTurnDramatically", "hitWall1");
            level.cam.SetWildShake(3, 0.5f, 3);
            CreateLandingDust(self.X + 50, self.Y - 50, 270);
        }

        /// <summary>
        /// Recoil push: velocityX 8 decays by 0.5 per frame through the drift step in Update.
        /// FreezeFrame holds the pointing animation on frame 7.
        /// </summary>
        public void PointTowardsOtus()
        {
            velocityX = 8;
            deaccelX = 0.5f;
            CreateLandingDust(self.X - 20, self.Y - 50, 90);
            level.cam.SetWildShake(3, 0.5f, 3);

            AudioManager.PlaySound("PiratePointTowardsOtus", "jumpHard");
            anims.setAnimation((int)PirateAnimations.POINT_TO_OTUS, true, 7);
            anims.FreezeFrame = 7;
            stretchMove.PerformStretch(0.05f);
        }

        /// <summary>
        /// Given a world coordinate with an angle, spawn a landing 
        /// effect that has landing dust.
        /// </summary>
        /// <param name="x">World x coordinate.</param>
        /// <param name="y">World y coordinate.</param>
        /// <param name="rotation">Rotation of the effect in degrees.</param>
        void CreateLandingDust(int x, int y, float rotation)
        {
            // The dust has a bottom origin, so x and y mark where it rests. FadeOutAndDestroy
            // removes it after fading, so callers keep no reference to it.
            var spr = TextureSprite.CreateSprite(level, "sprLandingDust_79x50_strip8", 79, 50, x, y, self.Layer, true);
            spr.setOriginBottom();
            spr.angle = MathHelper.ToRadians(rotation);

            spr.CreateAnimations(level, 1, true, this._spriteHandler);
            spr.DefineAnimation((int)LandingDustAnimations.LANDING_DUST, 0, 0, 0.12f, -1);

            spr.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.015f, spr));
        }

        public void WieldKnives()
        {
            anims.setAnimation("wieldKnives", false, 0);
        }

        public void PullDownKnives()
        {
            AudioManager.PlaySound("PullDownKnives", "knifeHit");
            shakeMove.SetShake(3, 0);
            anims.setAnimation("pullDownKnives", false, 0);
        }
        #endregion
    }
}
