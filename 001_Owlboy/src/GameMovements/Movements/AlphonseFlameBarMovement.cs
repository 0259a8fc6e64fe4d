/*
 * Draws the HUD cooldown bar for Alphonse's gun and tracks its charge. The constructor builds the
 * nozzle, fill and frame sprites on the GUI layer. Each Update eases the bar open or closed,
 * refills cooldownFactor once CooldownTimer reaches zero, sizes the fill to the charge and moves
 * the nozzle to the bar's right end. DepleteFully spends the extra bars stacked by AddCharge
 * first, then empties the main bar. The lighter flag and SetUsedShotgun together decide when
 * releasing the lighter calls DepleteFully, and LoadAdditionalContent must run first so the
 * lighter can be detected.
 */
using System;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class AlphonseFlameBarMovement : SpriteAnimator
    {
        /// <summary>
        /// sprFrag is the fill, stretched to match the charge, and sprFragEnd is its two-pixel cap;
        /// the three bar pieces form the frame, whose centre width follows retractFactor.
        /// </summary>
        TextureSprite sprFrag, sprFragEnd, sprBarLeft, sprBarCenter, sprBarRight, sprNozzle;
        public bool IsReady { private set; get; }
        /// <summary>
        /// Runs from 0 (bar closed and transparent) to 1 (open and opaque); it starts at 0, so the
        /// bar grows in over the first updates.
        /// </summary>
        float retractFactor;
        GunnerAlphonseMovement alphonseMove;
        ShakerMovement shakeMove;
        /// <summary>
        /// Main bar fill from 0 to 1; it starts at 1, so the gun begins ready.
        /// </summary>
        float cooldownFactor = 1f;
        /// <summary>
        /// Set by SetUsedShotgun; releasing the lighter while this is set depletes the bar.
        /// </summary>
        bool shotgunFired;
        /// <summary>
        /// Latched true while Alphonse's lighter is active, and kept until the lighter is released
        /// or the charge reaches zero.
        /// </summary>
        bool usingLighter;
        /// <summary>
        /// Extra one-use bars; DepleteFully consumes the last one before it touches the main
        /// charge.
        /// </summary>
        List<AddedCharge> addedChargeList;

        /// <summary>
        /// Counts down before charge is refilled in cooldown
        /// </summary>
        public int CooldownTimer { private set; get; }

        private bool m_hide = false;
        /// <summary>
        /// The setter toggles all seven sprites at once, but Update also reads Hide every time and
        /// sets visibility again from it and the HUD option.
        /// </summary>
        public bool Hide
        {
            get { return m_hide; }
            set
            {
                m_hide = value;
                bool visible = !m_hide;
                self.Visible = visible;
                sprFrag.Visible = visible;
                sprFragEnd.Visible = visible;
                sprNozzle.Visible = visible;
                sprBarLeft.Visible = visible;
                sprBarCenter.Visible = visible;
                sprBarRight.Visible = visible;
            }
        }

        /// <summary>
        /// These positions are only first placements; Update moves the bar pieces, fill and nozzle
        /// on every update from self's position and offset.
        /// </summary>
        public AlphonseFlameBarMovement(Level level, TextureSprite self, SpriteHandler handler, SpriteList guiLayer) :
            base(handler, self)
        {
            handler.level = level;

            //NOZZLE
            sprNozzle = TextureSprite.CreateSprite(level, "HUD\\CooldownAlphonseGun\\Nozzle\\nozzle_54x29", 54, 29, self.X, self.Y, guiLayer);
            // Three nozzle animations: index 0 has one frame, index 1 twelve and index 2 six.
            // DepleteFully picks 0, a finished refill picks 1 and construction picks 2.
            sprNozzle.CreateAnimations(level, 3, true);
            sprNozzle.DefineAnimation(1, -1, 0, 0.12f);
            sprNozzle.DefineAnimation(12, 0, 0, 0.1f, 2);
            sprNozzle.DefineAnimation(6, -1, 0, 0.12f);

            //FRAG
            sprFrag = TextureSprite.CreateSprite(level, "HUD\\CooldownAlphonseGun\\frag_1x4_strip3", 1, 4, self.X + 32, self.Y + 32, guiLayer);
            sprFrag.CreateAnimations(level, 1, false);
            sprFrag.DefineAnimation(3, -1, 0, 0.12f);

            sprFragEnd = TextureSprite.CreateSprite(level, "HUD\\CooldownAlphonseGun\\fragEnd_1x4_strip3", 1, 4, self.X + 36, self.Y + 32, guiLayer);
            sprFragEnd.CreateAnimations(level, 1, false);
            sprFragEnd.DefineAnimation(3, -1, 0, 0.12f);

            sprFrag.zOrder = 10000;
            sprFragEnd.zOrder = 10000;

            sprBarLeft = TextureSprite.CreateSprite(level, "HUD\\CooldownAlphonseGun\\barLeft", 3, 7, self.X + 32, self.Y + 64, guiLayer);
            sprBarCenter = TextureSprite.CreateSprite(level, "HUD\\CooldownAlphonseGun\\barCenter", 1, 7, self.X + 40, self.Y + 64, guiLayer);
            sprBarRight = TextureSprite.CreateSprite(level, "HUD\\CooldownAlphonseGun\\barRight", 3, 7, self.X + 60, self.Y + 64, guiLayer);

            IsReady = true;
            sprNozzle.Animator.setAnimation(2);

            // The shaker sits on self; depletion, a finished refill and ShakeBar each start a
            // shake through it.
            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            addedChargeList = new List<AddedCharge>();
        }

        /// <summary>
        /// Adds bars one at a time but stops at five, and requests past that cap are dropped.
        /// Count*7 stacks each new bar 7 pixels below the previous one, giving offsets 0, 7, 14, 21
        /// and 28.
        /// </summary>
        public void AddCharge(int numberOfChargesToAdd)
        {
            for (int i = 0; i < numberOfChargesToAdd; i++)
            {
                if (addedChargeList.Count < 5) // Max Total of 6 Charges
                {
                    addedChargeList.Add(new AddedCharge(level, addedChargeList.Count*7));
                }
            }
        }

        /// <summary>
        /// alphonseMove stays null when the level has no NPC keyed "Alphonse"; Update then never
        /// latches usingLighter and skips the release check.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            if (level.npcList.ContainsKey("Alphonse"))
            {
                alphonseMove = level.npcList["Alphonse"].GetAnimator<GunnerAlphonseMovement>();
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // Layout anchors: the left piece sits at self + 13, the centre 3 pixels to its right,
            // and the right piece just after the centre's current width.
            int barX = self.X + self.offsetX + 13;
            int barY = self.Y + self.offsetY + 1;

            // Extra bars animate their own fill, independent of the main charge.
            foreach (AddedCharge addedCharge in addedChargeList)
            {
                addedCharge.Update();
            }

            // The bar closes at 0.1 per update (ten updates) during cutscenes or a non-zero debug
            // camera, and opens at 0.02 per update (fifty updates) otherwise; the same factor
            // drives both alpha and width.
            if (level.CutsceneIsPlaying || DebugInfo.CamSetting != 0)
            {
                retractFactor = Utility.StepTowards(retractFactor, 0.1f, 0);
            }
            else
            {
                retractFactor = Utility.StepTowards(retractFactor, 0.02f, 1);
            }
            sprBarLeft.Alpha = retractFactor;
            sprBarCenter.Alpha = retractFactor;
            sprBarRight.Alpha = retractFactor;
            self.Alpha = retractFactor;
            sprNozzle.Alpha = retractFactor;
            sprFragEnd.Alpha = retractFactor;
            sprFrag.Alpha = retractFactor;

            // For example, retractFactor 0.5 gives a 16-pixel centre, which puts the right piece
            // at barX + 19.
            int barCenterDestWidth = (int)(32 * retractFactor);
            sprBarLeft.SetPosition(barX, barY);
            sprBarCenter.SetDestinationRectWidth(barCenterDestWidth);
            sprBarCenter.SetPosition(barX + 3, barY);
            sprBarRight.SetPosition(barX + 3 + sprBarCenter.DestinationRect.Width, barY);

            if (alphonseMove != null && alphonseMove.IsLighterActive)
            {
                usingLighter = true;
            }

            // While the lighter is held and charge remains, the fill animates at half the refill
            // speed (0.06 against 0.12). Releasing the lighter clears the flag and depletes the
            // bar only if the shotgun fired meanwhile; reaching zero charge clears the flag
            // without depleting.
            if (usingLighter)
            {
                if (cooldownFactor > 0)
                {
                    sprFrag.Animator.active = true;
                    sprFrag.Animator.setAnimationSpeed(0, 0.06f);
                    sprFragEnd.Animator.active = true;
                    sprFragEnd.Animator.setAnimationSpeed(0, 0.06f);

                    if (alphonseMove != null && !alphonseMove.IsLighterActive)
                    {
                        usingLighter = false;
                        if (shotgunFired)
                            DepleteFully();
                    }

                }
                else
                {
                    usingLighter = false;
                }
            }

            // Counts down by one per update, stopping at 0. Refill starts only at 0 with no
            // cutscene playing, so the 60 set by DepleteFully gives a 60-update pause.
            CooldownTimer = Utility.StepTowards(CooldownTimer, 1, 0);
            if (cooldownFactor < 1f && CooldownTimer <= 0 && !level.CutsceneIsPlaying)
            {
                sprFrag.Animator.active = true;
                sprFrag.Animator.setAnimationSpeed(0, 0.12f);
                sprFragEnd.Animator.active = true;
                sprFragEnd.Animator.setAnimationSpeed(0, 0.12f);

                // From empty, steps of 0.003 take 334 updates to reach 1.
                cooldownFactor = Utility.StepTowards(cooldownFactor, 0.003f, 1f); // Normal Charge Rate

                // A finished refill marks the gun ready, plays nozzle animation 1, stops the fill
                // animation at frame 0, plays the reload sound and shakes the bar.
                if (cooldownFactor >= 1f)
                {
                    IsReady = true;
                    sprNozzle.Animator.setAnimation(1, true);

                    sprFrag.Animator.active = false;
                    sprFrag.Animator.CurrentFrame = 0;
                    sprFragEnd.Animator.active = false;
                    sprFragEnd.Animator.CurrentFrame = 0;
                    AudioManager.PlaySound( "AlphonseFlameBarReload1", "reload1", -3f );
                    shakeMove.SetShakeAmount(0f, 3f, false);
                }
            }

            // The fill spans the centre width plus 2, scaled by charge. With the bar fully open
            // and cooldownFactor 0.5, the fill is (32 + 2) * 0.5 = 17 pixels and the cap sits
            // right after it. At zero charge both are hidden.
            if (cooldownFactor > 0)
            {
                int fragOffsetX = sprBarLeft.X + 1;
                int fragOffsetY = sprBarLeft.Y + 1;
                sprFrag.SetPosition(fragOffsetX, fragOffsetY);
                sprFrag.SetDestinationRectWidth((int)((barCenterDestWidth + 2)*cooldownFactor));
                sprFragEnd.SetPosition(fragOffsetX + sprFrag.DestinationRect.Width, fragOffsetY);
                sprFragEnd.SetDestinationRectWidth(2);

                sprFrag.Visible = true;
                sprFragEnd.Visible = true;
            }
            else
            {
                sprFrag.Visible = false;
                sprFragEnd.Visible = false;
            }

            // The nozzle follows the centre piece's width, so it slides outward as the bar opens.
            sprNozzle.X = self.X + sprBarCenter.DestinationRect.Width + 19;
            sprNozzle.Y = self.Y + self.offsetY - 15;



            // visible holds true when the bar must be hidden, that is, when the HUD is off or Hide
            // is set. These assignments run last, so they decide what is drawn for this update and
            // replace the visibility set above.
            bool visible = !GameInfo.Options.ShowHUD || Hide;

            self.Visible = !visible;
            sprFrag.Visible = !visible;
            sprFragEnd.Visible = !visible;
            sprNozzle.Visible = !visible;
            sprBarLeft.Visible = !visible;
            sprBarCenter.Visible = !visible;
            sprBarRight.Visible = !visible;

            base.Update(parent);
        }

        /// <summary>
        /// Destroys self, the six HUD sprites and every extra bar, then empties the list.
        /// </summary>
        public void Destroy()
        {
            self.destroy();
            sprFrag.destroy();
            sprFragEnd.destroy();
            sprNozzle.destroy();
            sprBarLeft.destroy();
            sprBarCenter.destroy();
            sprBarRight.destroy();
            foreach (AddedCharge addedCharge in addedChargeList)
            {
                addedCharge.Destroy();
            }
            addedChargeList.Clear();
        }

        /// <summary>
        /// Uses one charge. If extra bars exist, only the most recently added one is removed and
        /// shotgunFired is cleared, while the main charge stays as it is. With no extra bars, it
        /// empties the main bar, clears both flags, marks the gun not ready, shows nozzle animation
        /// 0, starts the 60-update cooldown and shakes the bar.
        /// </summary>
        public void DepleteFully()
        {
            if (addedChargeList.Count > 0)
            {
                int index = addedChargeList.Count - 1;
                addedChargeList[index].Destroy();
                addedChargeList.RemoveAt(index);
                shotgunFired = false;
            }
            else
            {
                usingLighter = false;
                shotgunFired = false;
                cooldownFactor = 0f;
                IsReady = false;
                sprNozzle.Animator.setAnimation(0, true);
                CooldownTimer = 60;
                shakeMove.SetShakeAmount(0f, 2f, false);
            }
        }

        /// <summary>
        /// Returns only the main bar's 0 to 1 charge; extra bars are not counted.
        /// </summary>
        public float GetChargeFactor()
        {
            return cooldownFactor;
        }

        public void ShakeBar()
        {
            shakeMove.SetShakeAmount(0f, 2f, false);
        }

        public void SetUsedShotgun()
        {
            shotgunFired = true;
        }

        /// <summary>
        /// One extra charge bar, drawn below the main one at fixed GUI coordinates. Its fill eases
        /// in once after creation and then stays full until Destroy.
        /// </summary>
        private class AddedCharge
        {
            private TextureSprite sprFragment, sprFragmentEnd, sprBarL, sprBarC, sprBarR;
            private Level level;
            /// <summary>
            /// Grows by 0.05 per update, so the fill completes in about twenty updates.
            /// </summary>
            private float chargeFactor = 0f;

            public AddedCharge(Level level, int offset)
            {
                this.level = level;

                SpriteList guiLayer = level.guiLayer;
                // With offset 0 the bar sits at x 50, y 38; each later bar sits 7 lower.
                int offsetX = 18;
                int offsetY = 6 + offset;

                String path = "HUD\\CooldownAlphonseGun\\barLeft";
                sprBarL = TextureSprite.CreateSprite(level, path, 3, 7, 32 + offsetX, 32 + offsetY, guiLayer);
                // Only the left piece carries the shaker; Update copies its Offset to the other
                // four sprites so the whole bar shakes as one.
                ShakerMovement shakerMovement = new ShakerMovement(level, sprBarL);
                shakerMovement.SetShakeAmount(0f, 3f, true);
                sprBarL.AddAnimator(shakerMovement);


                int destinationBarLength = 35;
                path = "HUD\\CooldownAlphonseGun\\barCenter";
                sprBarC = TextureSprite.CreateSprite(level, path, 1, 7, 33 + offsetX, 32 + offsetY, guiLayer);
                sprBarC.SetDestinationRectWidth(destinationBarLength);

                path = "HUD\\CooldownAlphonseGun\\barRight";
                sprBarR = TextureSprite.CreateSprite(level, path, 3, 7, 32 + offsetX + destinationBarLength, 32 + offsetY, guiLayer);

                path = "HUD\\CooldownAlphonseGun\\frag_1x4_strip3";
                sprFragment = TextureSprite.CreateSprite(level, path, 1, 4, 33 + offsetX, 33 + offsetY, guiLayer);
                sprFragment.SetDestinationRectWidth(destinationBarLength);
                // The fill starts with source X 2 and switches to 0 once fully charged (see
                // Update).
                sprFragment.SetSourceRectX(2);
                sprFragment.zOrder = int.MaxValue - 1;

                path = "HUD\\CooldownAlphonseGun\\fragEnd_1x4_strip3";
                sprFragmentEnd = TextureSprite.CreateSprite(level, path, 1, 4, 33 + offsetX + destinationBarLength - 1, 33 + offsetY, guiLayer);
                sprFragmentEnd.SetDestinationRectWidth(2);
                // The cap's zOrder is one above the fill's, and both sit at the top of the int
                // range.
                sprFragmentEnd.zOrder = int.MaxValue;
            }

            public void Update()
            {
                sprBarC.Offset = sprBarL.Offset;
                sprBarR.Offset = sprBarL.Offset;
                sprFragment.Offset = sprBarL.Offset;
                sprFragmentEnd.Offset = sprBarL.Offset;

                if (chargeFactor < 1f)
                {
                    chargeFactor += 0.05f;
                    // The width is eased: chargeFactor 0.5 gives 35 * sin(π/4) ≈ 24.7, cast to 24.
                    // The cap moves to 51 + width - 1 so it overlaps the fill's last column, since
                    // the fill starts at 33 + 18 = 51.
                    int fillLineDestWidth = (int)Tween.ByFunction(0, 35, chargeFactor, Tween.EaseOutSine);
                    sprFragment.SetDestinationRectWidth(fillLineDestWidth);
                    sprFragmentEnd.X = 51 + fillLineDestWidth - 1;
                    if (chargeFactor >= 1f)
                    {
                        sprFragment.SetSourceRectX(0);
                    }
                }
            }

            /// <summary>
            /// Destroys the five sprites only; the owning bar removes this entry from its list
            /// itself.
            /// </summary>
            public void Destroy()
            {
                sprFragment.destroy();
                sprFragmentEnd.destroy();
                sprBarL.destroy();
                sprBarC.destroy();
                sprBarR.destroy();
            }
        }
    }
}
