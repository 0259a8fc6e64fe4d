/*
 * Runs a HUD meter that allows five shots per refill. The constructor creates separate sprites on
 * the GUI layer for the fill, its end cap, the left, centre and right frame pieces, and four
 * dividers. Update lays these out every frame from the owning sprite's position and widens or
 * retracts the frame depending on cutscenes and camera mode. It also refills the meter 90 updates
 * after the last shot. CheckShot is the firing gate: it spends one segment, or shakes the bar and
 * flashes it red when the meter is empty. Hide and Destroy apply to all of these sprites.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    /// <summary>
    /// Graphic movement styles for twig web bar.
    /// </summary>
    public class TwigWebBarMovement : SpriteAnimator {
        TextureSprite sprFrag;
        TextureSprite sprFragEnd;
        TextureSprite sprBarLeft;
        TextureSprite sprBarCenter;
        TextureSprite sprBarRight;

        /// <summary>
        /// Runs from 0 to 1 and scales both the frame width and the alpha of every piece.
        /// </summary>
        float retractFactor;

        GunnerSpiderguyMovement gunnerMove = null;
        ShakerMovement shakeMove;

        public int CooldownTimer { get; private set; }

        int numberOfShots = 5;
        int maxShots = 5;
        int shotCooldownDelay = 0;
        /// <summary>
        /// Filled fraction of the meter. CheckShot lowers it through fixed levels, and Update
        /// restores it to 1.
        /// </summary>
        float shotCooldownFactor = 1f;
        float shotCooldownFactorPerStep = 0.1f;

        private List<TextureSprite> barDividers;

        float cooldownFactor = 1f;

        public bool IsReady { get; private set; }

        Color tint;

        public TwigWebBarMovement(Level level, TextureSprite self, SpriteHandler handler, SpriteList guiLayer) : base(handler, self) {
            handler.level = level;

            // Update overwrites the positions of the fill and frame pieces each frame.
            sprFrag = TextureSprite.CreateSprite(level, "HUD\\CooldownTwig\\frag_1x4_strip3", 1, 4, self.X + 32, self.Y + 32, guiLayer);
            sprFrag.CreateAnimations(level, 1);
            sprFrag.DefineAnimation(3, 0, 0, 0.12f);
            sprFrag.Animator.setAnimation(0, true, 2);
            sprFragEnd = TextureSprite.CreateSprite(level, "HUD\\CooldownTwig\\fragEnd_1x4_strip3", 1, 4, self.X + 36, self.Y + 32, guiLayer);
            sprFragEnd.CreateAnimations(level, 1);
            sprFragEnd.DefineAnimation(3, 0, 0, 0.12f);
            sprFragEnd.Animator.setAnimation(0, true, 2);

            sprFrag.zOrder = 10000;
            sprFragEnd.zOrder = 10000;

            sprBarLeft = TextureSprite.CreateSprite(level, "HUD\\CooldownTwig\\barLeft", 3, 7, self.X + 32, self.Y + 64, guiLayer);
            sprBarCenter = TextureSprite.CreateSprite(level, "HUD\\CooldownTwig\\barCenter", 1, 7, self.X + 40, self.Y + 64, guiLayer);
            sprBarRight = TextureSprite.CreateSprite(level, "HUD\\CooldownTwig\\barRight", 3, 7, self.X + 60, self.Y + 64, guiLayer);

            IsReady = true;

            // The shaker is added to self, and Update copies self's offset to the dividers so they
            // shake along with it.
            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            barDividers = new List<TextureSprite>();

            // Four dividers 7 pixels apart, starting 20 pixels right of self.
            AddBarDivider(self.X + 20, guiLayer);
            AddBarDivider(self.X + 20 + 7, guiLayer);
            AddBarDivider(self.X + 20 + 14, guiLayer);
            AddBarDivider(self.X + 20 + 21, guiLayer);

            tint = Color.White;

            // The bar starts hidden, and setting Hide applies the visibility to every piece.
            Hide = true;
        }

        void AddBarDivider(int x, SpriteList layer) {
            TextureSprite divider = TextureSprite.CreateSprite(level, "HUD\\CooldownTwig\\barDivider", 1, 7, x, self.Y + 1, layer);
            divider.Alpha = 0.5f;
            divider.zOrder = 999999;
            barDividers.Add(divider);
        }

        private bool m_hide = false;
        public bool Hide {
            get { return m_hide; }
            set {
                m_hide = value;
                bool vis = !m_hide;
                self.Visible = vis;
                sprFrag.Visible = vis;
                sprFragEnd.Visible = vis;
                sprBarLeft.Visible = vis;
                sprBarCenter.Visible = vis;
                sprBarRight.Visible = vis;
                foreach (TextureSprite bar in barDividers) {
                    bar.Visible = vis;
                }
            }
        }

        public override void LoadAdditionalContent() {
            // Only an NPC keyed "Spiderguy" with a GunnerSpiderguyMovement is picked up; otherwise
            // gunnerMove stays null.
            if (level.npcList.ContainsKey("Spiderguy")) {
                var gunner = level.npcList["Spiderguy"].TryGetAnimator<GunnerSpiderguyMovement>();
                if (gunner.HasValue) gunnerMove = gunner.Value;
            }

            base.LoadAdditionalContent();
        }

        /// <summary>
		/// Check the state of the bar for a shot. If ready to shoot gives back true, otherwise false.
		/// </summary>
		/// <returns><c>True</c> when player can shoot.</returns>
		public bool CheckShot() {
            // Each successful call drops the fill to the next level among 0.79, 0.58, 0.37, 0.16
            // and 0, and restarts the 90-update refill delay. From full, five calls succeed and
            // the sixth fails until Update refills the meter.
            if (shotCooldownFactor > 0f) {
                shotCooldownFactorPerStep = 0f;
                shotCooldownDelay = 90;

                if (shotCooldownFactor > 0.79f) {
                    shotCooldownFactor = 0.79f;
                    return true;
                } else if (shotCooldownFactor > 0.58f) {
                    shotCooldownFactor = 0.58f;
                    return true;
                } else if (shotCooldownFactor > 0.37f) {
                    shotCooldownFactor = 0.37f;
                    return true;
                } else if (shotCooldownFactor > 0.16f) {
                    shotCooldownFactor = 0.16f;
                    return true;
                } else if (shotCooldownFactor > 0f) {
                    shotCooldownFactor = 0f;
                    return true;
                }

                return true;
            } else {
                // An empty meter shakes and turns red, and Update fades the red back out.
                ShakeBar();
                tint = Color.Red;
                return false;
            }
        }
        
        public override void Update(Sprite parent) {
            // Green steps back toward 255 by 25 per update and blue copies it, so a red flash with
            // green at 0 returns to white in 11 updates.
            tint.G = Utility.StepTowards(tint.G, (byte)25, (byte)255);
            tint.B = tint.G;
            self.Tint = tint;
            sprBarLeft.Tint = tint;
            sprBarRight.Tint = tint;
            sprBarCenter.Tint = tint;

            int x = self.X + self.offsetX + 13;
            int y = self.Y + self.offsetY + 1;

            foreach (TextureSprite bar in barDividers) {
                bar.Offset = self.Offset;
            }

            // During a cutscene, or when the camera isn't following the player, the frame retracts
            // by 0.1 per update over 10 updates. Otherwise it extends by 0.02 per update over 50
            // updates. Divider alpha switches between 0 and 0.5 only while retractFactor is above
            // 0.
            if(level.CutsceneIsPlaying || DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus){
                retractFactor = Utility.StepTowards(retractFactor, 0.1f, 0f);
                if(retractFactor > 0f){
                    foreach (TextureSprite bar in barDividers) {
                        bar.Alpha = 0f;
                    }
                }
            } else {
                retractFactor = Utility.StepTowards(retractFactor, 0.02f, 1f);
                if(retractFactor > 0f){
                    foreach (TextureSprite bar in barDividers) {
                        bar.Alpha = 0.5f;
                    }
                }
            }

            sprBarLeft.Alpha = retractFactor;
            sprBarCenter.Alpha = retractFactor;
            sprBarRight.Alpha = retractFactor;
            this.self.Alpha = retractFactor;
            sprFragEnd.Alpha = retractFactor;
            sprFrag.Alpha = retractFactor;

            // The centre is 32 pixels wide when fully extended, 16 halfway.
            int barWidth = (int)(32 * retractFactor);

            int leftBarPosX = x;

            //start of left bar pos
            sprBarLeft.SetPosition(leftBarPosX, y);

            //center bar meets left bar
            sprBarCenter.SetDestinationRectWidth(barWidth);
            sprBarCenter.SetPosition(x + 3, y);

            //right bar starts after center bar
            sprBarRight.SetPosition(x + 3 + sprBarCenter.DestinationRect.Width, y);

            // The refill delay counts down every update, but the refill also waits until no
            // cutscene is playing. It then jumps straight to full and plays the reload sounds and
            // shake.
            shotCooldownDelay = Utility.StepTowards(shotCooldownDelay, 1, 0);
            if (shotCooldownFactor < 1f) {
                if (shotCooldownDelay <= 0 && level.CutsceneIsPlaying == false) {
                    shotCooldownFactor = 1f;

                    if (shotCooldownFactor >= 1f) {
                        IsReady = true;
                        sprFrag.Animator.setAnimation(0, true, 0);
                        sprFragEnd.Animator.setAnimation(0, true, 0);
                        AudioManager.PlaySound("TwigBarReload", "shoot4", -3f);
                        AudioManager.PlaySound("TwigBarReload1", "twigShotImpact5");
                        shakeMove.SetShakeAmount(0f, 3f);
                    }
                }
            }

            if (shotCooldownFactor > 0f) {
                int fragX = sprBarLeft.X + 1;
                int fragY = sprBarLeft.Y + 1;

                sprFrag.SetPosition(fragX, fragY);
                // Fill width is (barWidth + 2) times the filled fraction; for example, 34 * 0.58 =
                // 19.72, which the cast makes 19 pixels. The 2-pixel end cap is placed right after
                // it.
                sprFrag.SetDestinationRectWidth((int)((barWidth + 2) * shotCooldownFactor));
                sprFragEnd.SetPosition(fragX + sprFrag.DestinationRect.Width, fragY);
                sprFragEnd.SetDestinationRectWidth(2);

                sprFrag.Visible = true;
                sprFragEnd.Visible = true;
            }
            else {
                sprFrag.Visible = false;
                sprFragEnd.Visible = false;
            }

            // This runs after the fill code above made the fill visible, so a hidden bar or a
            // disabled HUD option overrides that for the frame.
            if(GameInfo.Options.ShowHUD == false || Hide){
                this.self.Visible = false;

                sprFrag.Visible = false;
                sprFragEnd.Visible = false;

                sprBarLeft.Visible = false;
                sprBarCenter.Visible = false;
                sprBarRight.Visible = false;

                foreach (TextureSprite bar in barDividers) {
                    bar.Visible = false;
                }
            }

            base.Update(parent);
        }

        public void Destroy() {
            // Destroys self and every extra sprite.
            self.destroy();
            sprFrag.destroy();
            sprFragEnd.destroy();
            sprBarLeft.destroy();
            sprBarCenter.destroy();
            sprBarRight.destroy();
            foreach (TextureSprite bar in barDividers) {
                bar.destroy();
            }
        }

        public float GetChargeFactor() {
            return cooldownFactor;
        }

        public void ShakeBar() {
            // Applies a shake amount of (0, 2) through the shaker on self; the refill uses (0, 3).
            shakeMove.SetShakeAmount(0, 2);
        }

    }
}
