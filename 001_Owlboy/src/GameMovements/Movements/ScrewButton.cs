/*
 * Runs a screw button that the hero turns with an air punch, moving the sprite toward targetY (Y
 * rising) with animation 0 or back toward topY with animation 1. Reaching targetY starts the
 * screwed event, flashes the sprite and shakes the camera; a non-pickup button then locks and
 * plays the overlay's closing animation. Climbing back to topY either turns the button into a
 * screw pickup that is handed to the hero, or just clicks. currentY holds the fractional position
 * and self.Y its truncation. Punches are checked only while the animator is idle, and each punch
 * keeps it moving for up to 16 updates, after which screwTimer stops it again.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class ScrewButton : SpriteAnimator
    {
        public ScrewButton(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.AddTextures(level, "Misc\\", new string[]
            {
                "screwButtonReverse_strip6"
            });
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            self.ObstacleEnabled = true;
            level.col.ShiftTheUsualSuspects(self.ObstacleCollisionList[0].WithOffset(self.Pos), Shift.Up);
            // args: [0] is the screwed-in Y, [1] is the event started on reaching it, optional [2]
            // is the top Y, where "-1" or a missing entry means the spawn Y, and optional [3] is
            // the event started when the button leaves targetY.
            this.targetY = int.Parse(args[0]);
            this.eventOnScrewed = args[1];
            if (args.Length > 2 && args[2] != "-1")
            {
                this.topY = int.Parse(args[2]);
            }
            else
            {
                this.topY = self.Y;
            }
            // Events are added and loaded here, before StartEvent in Update refers to them.
            LevelCreator.AddEvent(level, this.eventOnScrewed);
            LevelCreator.LoadEvent(level, this.eventOnScrewed);
            if (args.Length > 3)
            {
                this.eventOnRelease = args[3];
                LevelCreator.AddEvent(level, this.eventOnRelease);
                LevelCreator.LoadEvent(level, this.eventOnRelease);
            }
            // Two identical 6-frame animations. Update tells them apart only by index: 0 screws in
            // and 1 screws out.
            self.CreateAnimations(level, 2, false, null);
            self.DefineAnimation(6, -1, 0, 0.08f, -1, "", null);
            self.DefineAnimation(6, -1, 0, 0.08f, -1, "", null);
            // currentY starts at the spawn Y, which differs from topY when args[2] is given.
            this.currentY = self.Y;
            self.TexRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            this.shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(this.shakeMove);
            if (!this.pickupAble)
            {
                // The overlay goes on the "aboveDarkness" layer when the level has one, and on the
                // button's own layer otherwise.
                SpriteList layer = self.Layer;
                if (level.layerDictionary.ContainsKey("aboveDarkness"))
                {
                    layer = level.layerDictionary["aboveDarkness"];
                }
                this.sprLightOverlay = TextureSprite.CreateSprite(level, "Misc\\ScrewButton\\screwLightOverlay_59x23", 59, 23, self.Pos, layer);
                // Seven overlay animations: 0 to 5 are four-frame ones chosen to match the
                // button's current frame, and 6 is a five-frame one. Update plays 6 when the
                // button locks and destroys the overlay once it finishes.
                this.lightOverlayAnim = this.sprLightOverlay.CreateAnimations(level, 7, true, null);
                this.sprLightOverlay.DefineAnimation(4, -1, 0, 0.12f, -1, "", null);
                this.sprLightOverlay.DefineAnimation(4, -1, 0, 0.12f, -1, "", null);
                this.sprLightOverlay.DefineAnimation(4, -1, 0, 0.12f, -1, "", null);
                this.sprLightOverlay.DefineAnimation(4, -1, 0, 0.12f, -1, "", null);
                this.sprLightOverlay.DefineAnimation(4, -1, 0, 0.12f, -1, "", null);
                this.sprLightOverlay.DefineAnimation(4, -1, 0, 0.12f, -1, "", null);
                this.sprLightOverlay.DefineAnimation(5, 0, 0, 0.12f, -1, "", null);
                self.addLinkedSprite(this.sprLightOverlay);
            }
        }

        public ScrewButton(Level level, TextureSprite self, string[] args, bool pickupAble) : this(level, self, args)
        {
            this.pickupAble = pickupAble;
            // Pickup variant starts with a flash of the solid-colour shader.
            this.flashDelay = 7;
        }

        public bool IsScrewedIn()
        {
            // Update snaps currentY exactly to targetY on arrival, so this holds from a completed
            // screw-in until the first step back up.
            return (int)this.currentY == this.targetY;
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                if (this.tintTimer > 0)
                {
                    // Counts down the 7-update red tint set on a refused or topped-out punch, then
                    // restores white.
                    this.tintTimer--;
                    if (this.tintTimer <= 0)
                    {
                        this.self.Tint = Color.White;
                    }
                }
                if (this.sprLightOverlay != null && this.lightOverlayAnim.CurrentAnimation == 6 && this.lightOverlayAnim.AnimationFinished)
                {
                    this.sprLightOverlay.destroy();
                    this.sprLightOverlay = null;
                }
                if (this.flashDelay > 0)
                {
                    // The shader stays on while flashDelay is above zero, so a value of 7 shows
                    // the flash for six updates.
                    this.flashDelay--;
                    this.self.TexRenderer.SetUseEffect(this.flashDelay > 0);
                }
                if (!this.screwed && this.sprLightOverlay != null)
                {
                    if (this.sprLightOverlay != null)
                    {
                        this.sprLightOverlay.SetPosition(this.self.X - 30, this.self.Y - 45);
                        this.sprLightOverlay.Offset = this.self.Offset;
                    }
                    // The overlay mirrors the button's frame. In animation 0 it uses the same
                    // index; in animation 1, frame f maps to 6 - f, so frame 2 shows overlay
                    // animation 4. Frame 0 is handled apart because 6 - 0 would select the closing
                    // animation.
                    if (this.self.Animator.CurrentAnimation == 0)
                    {
                        this.lightOverlayAnim.setAnimation(this.self.Animator.CurrentFrame);
                    }
                    else
                    {
                        if (this.self.Animator.CurrentFrame == 0)
                        {
                            this.lightOverlayAnim.setAnimation(0);
                        }
                        else
                        {
                            this.lightOverlayAnim.setAnimation(6 - this.self.Animator.CurrentFrame);
                        }
                    }
                }
                if (!this.screwed)
                {
                    TextureSprite hero = this.level.hero;
                    if (!this.self.Animator.active)
                    {
                        // Only frame 0 of hero animation 25 counts as a punch, and only while the
                        // hero gravity's collision[3] flag is set.
                        bool airPunching = this.level.heroMove.animator.CurrentAnimation == 25 && this.level.heroMove.animator.CurrentFrame == 0 && this.level.heroMove.gravity.collision[3];
                        Rectangle actualCollisionRect = parent.collisionRect;
                        // First check: the button rectangle raised by 8 pixels, for a punch from
                        // above. Direction follows the hero's facing: a flipped hero screws in (0)
                        // and an unflipped one screws out (1).
                        actualCollisionRect.Y = actualCollisionRect.Y - 8;
                        if (hero.collisionRect.Intersects(actualCollisionRect) && airPunching)
                        {
                            this.screwTimer = 16;
                            this.self.Animator.active = true;
                            this.self.Animator.setAnimation(hero.IsFlipped ? 0 : 1, false, 0);
                            // An unscrew punch at or above topY is refused: the button clicks,
                            // tints red for 7 updates, shakes, and its animator is stopped again.
                            if (this.self.Animator.CurrentAnimation == 1 && this.self.Y <= this.topY)
                            {
                                AudioManager.PlaySound("ScrewButtonAllTheWayUp", "click");
                                this.tintTimer = 7;
                                this.self.Tint = new Color(255, 120, 120);
                                this.self.Animator.active = false;
                                this.shakeMove.SetShakeAmount(2f, 0f, true);
                            }
                            else
                            {
                                // Pitch follows the fraction of travel from topY to targetY; with
                                // topY 100, targetY 132 and Y 116 it is 0.5.
                                float fromY = this.topY;
                                float toY = this.targetY;
                                float travel = toY - fromY;
                                float position = (this.self.Y - fromY) / travel;
                                AudioManager.PlaySoundPitched("ScrewButtonScrew", "crushSmall", position, 3f, true);
                            }
                        }
                        // Second check: the box is moved 8 down and widened by 8 on each side, for
                        // a side punch. Here direction comes from which side the hero stands on.
                        // Both checks run in the same update, so when both match, the side check's
                        // animation wins.
                        actualCollisionRect = parent.collisionRect;
                        actualCollisionRect.Y = actualCollisionRect.Y + 8;
                        actualCollisionRect.X = actualCollisionRect.X - 8;
                        actualCollisionRect.Width = actualCollisionRect.Width + 16;
                        if (hero.collisionRect.Intersects(actualCollisionRect) && airPunching)
                        {
                            this.screwTimer = 16;
                            this.self.Animator.active = true;
                            this.self.Animator.setAnimation(hero.X < this.self.X ? 0 : 1, false, 0);
                            if (this.self.Animator.CurrentAnimation == 1 && this.self.Y <= this.topY)
                            {
                                AudioManager.PlaySound("ScrewButtonAllTheWayUp", "click");
                                this.tintTimer = 7;
                                this.self.Tint = new Color(255, 120, 120);
                                this.self.Animator.active = false;
                                this.shakeMove.SetShakeAmount(0f, 2f, true);
                            }
                            else
                            {
                                float sideFromY = this.topY;
                                float sideToY = this.targetY;
                                float sideTravel = sideToY - sideFromY;
                                float sidePosition = (this.self.Y - sideFromY) / sideTravel;
                                AudioManager.PlaySoundPitched("ScrewButtonScrew", "crushSmall", sidePosition, 3f, true);
                                // Steam and the stronger shake are added only when no shake is
                                // already running.
                                if (!this.shakeMove.Shaking)
                                {
                                    this.shakeMove.SetShakeAmount(0f, 3f, true);
                                    this.level.effects.CreateHitSteamEffect(this.self.X, this.self.RealDestRect.Y + 8, 0f, 180f, 3, 8, this.self.Layer, 99999, -1f);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.self.Animator.CurrentAnimation == 0)
                        {
                            if (this.self.Y < this.targetY)
                            {
                                // Moves 0.3 per update and self.Y takes the truncated value. Over
                                // the 16 updates of screwTimer, one punch moves the button about
                                // 4.8 pixels.
                                this.currentY += 0.3f;
                                this.self.Y = (int)this.currentY;
                                if (this.self.Y >= this.targetY)
                                {
                                    // Snaps both values to targetY so IsScrewedIn holds exactly.
                                    this.currentY = this.targetY;
                                    this.self.Y = this.targetY;
                                    this.StartEvent(this.eventOnScrewed);
                                    this.self.Animator.active = false;
                                    AudioManager.PlaySound("ScrewButtonPressed", "barsLock");
                                    this.flashDelay = 7;
                                    this.level.cam.SetShakeAmount(3f, 0.5f);
                                    if (!this.pickupAble)
                                    {
                                        // screwed = true makes later updates skip all punch and
                                        // movement handling, leaving the button locked in place.
                                        this.screwed = true;
                                        this.self.Animator.setAnimation(0, true, 0);
                                        this.lightOverlayAnim.setAnimation(6);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Leaving targetY starts the release event once and drops currentY an
                            // extra pixel. With targetY 132, currentY becomes 130.7 and Y becomes
                            // 130, so the next update no longer sees Y == targetY.
                            if (this.self.Y == this.targetY)
                            {
                                this.StartEvent(this.eventOnRelease);
                                this.currentY -= 1f;
                            }
                            this.currentY -= 0.3f;
                            this.self.Y = (int)this.currentY;
                            // Snaps to topY and stops the animator.
                            if (this.self.Y <= this.topY)
                            {
                                this.currentY = this.topY;
                                this.self.Y = this.topY;
                                this.self.Animator.active = false;
                                if (this.pickupAble)
                                {
                                    AudioManager.PlaySound("ScrewButtonCreatePickup", "knifeHit");
                                    // Pickup variant removes the obstacle and the button sprite,
                                    // then spawns a screw pickup at the same X and Y with a unique
                                    // id and hands it straight to the hero.
                                    this.self.ObstacleEnabled = false;
                                    this.self.destroy();
                                    TextureSprite screwPickyTexture = TextureSprite.CreateSprite(this.level, "Misc\\Screw\\spr_ScrewPickup_64x54", 64, 54, this.self.X, this.self.Y, this.level.spriteLayer, true);
                                    screwPickyTexture.spriteID = "screwPicky" + GameInfo.UniqueSpriteId;
                                    screwPickyTexture.setOriginBottom();
                                    ScrewPickup screwPicky = new ScrewPickup(this.level, screwPickyTexture);
                                    screwPickyTexture.AddAnimator(screwPicky);
                                    screwPicky.flashDelay = 7;
                                    this.level.heroMove.PerformPickup(screwPicky);
                                }
                                else
                                {
                                    AudioManager.PlaySound("ScrewButtonClick", "click");
                                    this.tintTimer = 7;
                                    this.self.Tint = new Color(255, 120, 120);
                                    this.self.Animator.active = false;
                                    this.shakeMove.SetShakeAmount(2f, 0f, true);
                                }
                            }
                        }
                        // Set to 16 by each punch. When it runs out the animator stops and
                        // animationJustFinished is cleared, so the next update checks for punches
                        // again.
                        if (this.screwTimer > 0)
                        {
                            this.screwTimer--;
                            if (this.screwTimer <= 0)
                            {
                                this.self.Animator.active = false;
                                this.self.Animator.animationJustFinished = false;
                            }
                        }
                    }
                }
            }
            // Runs even while inactive or screwed.
            base.Update(parent);
        }

        private float currentY;

        private bool pickupAble;

        private bool screwed;

        private bool complete;

        private string eventOnScrewed;

        private string eventOnRelease;

        private int tintTimer;

        private int targetY;

        private int topY;

        private int flashDelay;

        private int screwTimer;

        private ShakerMovement shakeMove;

        private TextureSprite sprLightOverlay;

        private TextureSpriteAnimator lightOverlayAnim;
    }
}
