/*
 * Runs a three-pane gamepad tutorial from one animator. The constructor draws a back pane and
 * small gamepad indicators, each stored by name in padBtnList, then builds pane 0. Each Update
 * reads the input state and sets every indicator's frame from its button, stick or D-pad. The
 * TutorialButton sprites on the current pane copy those frames. Pressing Back, or Space under
 * mouse control, cross-fades to the next pane through UpdateFadePane; on the last pane the same
 * press exits the TutorialScreen.
 */
using System.Collections.Generic;

using GamedevUtility;

using Owlboy.GameMovements;
using Owlboy.ScreenManagement.Animators;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace Owlboy.Screens
{
    public class TutorialButtonManager : SpriteAnimator
    {
        /// <summary>
        /// Pane on screen, 0 to 2; raised only in UpdateFadePane, and a fade is started only while
        /// this is below 2.
        /// </summary>
        int currentPane;
        TextureSprite sprPane;
        /// <summary>
        /// True from a press until the new pane has fully faded in; covers both the fade-out and
        /// the fade-in half.
        /// </summary>
        bool fadePane;
        /// <summary>
        /// Alpha of the outgoing pane, counting down from 1 by 0.1; once it reaches 0 or less the
        /// pane is swapped.
        /// </summary>
        float fadeOut = 1f;
        /// <summary>
        /// Alpha of the incoming pane, set to 0 at the swap and stepped back to 1, which ends the
        /// fade.
        /// </summary>
        float fadeIn = 1f;
        TutorialScreen screen;

        /// <summary>
        /// The indicators' frame animators keyed by name. Panes look up their sources here, so
        /// every key they use has to exist first; adding a name twice makes Dictionary.Add throw.
        /// </summary>
        Dictionary<string, TextureSpriteAnimator> padBtnList;

        /// <summary>
        /// Sprites of the current pane, hidden when a fade-out starts and destroyed at the swap.
        /// </summary>
        List<TextureSprite> currentButtons;

        SpriteList layer;
        SpriteHandler handler;

        public TutorialButtonManager(Level level, SpriteHandler spriteHandler, TextureSprite self, SpriteList layer, TutorialScreen screen) : base(level, self)
        {
            handler = spriteHandler;
            this.screen = screen;
            this.layer = layer;

            // Shared offset that shifts the whole layout; CreatePane applies the same 48 and 32.
            int sprOffsX = 48;
            int sprOffsY = 32;
            // The back pane stays for the whole screen; only the pane drawn over it is replaced.
            TextureSprite.CreateSprite(level, "Tutorial\\backPane", 355, 287, (90 + sprOffsX), (16 + sprOffsY), layer);

            // Indicators are made before the first pane because CreatePane looks them up by name.
            padBtnList = new Dictionary<string, TextureSpriteAnimator>();
            AddPadButton("A", 281 + sprOffsX, 254 + sprOffsY);
            AddPadButton("B", 287 + sprOffsX, 248 + sprOffsY);
            AddPadButton("X", 275 + sprOffsX, 248 + sprOffsY);
            AddPadButton("Y", 281 + sprOffsX, 242 + sprOffsY);
            AddPadButton("Start", 265 + sprOffsX, 248 + sprOffsY);
            AddPadButton("Back", 252 + sprOffsX, 248 + sprOffsY);

            AddPadTrigger("LT", 234 + sprOffsX, 220 + sprOffsY);
            TextureSprite rt = AddPadTrigger("RT", 291 + sprOffsX, 220 + sprOffsY);
            // The right trigger reuses the left-trigger image, mirrored; the right bumper below is
            // handled the same way.
            rt.IsFlipped = true;

            AddPadBumper("LB", 232 + sprOffsX, 231 + sprOffsY);
            TextureSprite rb = AddPadBumper("RB", 293 + sprOffsX, 231 + sprOffsY);
            rb.IsFlipped = true;

            AddPadThumbstick("LThumb", 231 + sprOffsX, 243 + sprOffsY);
            AddPadThumbstick("RThumb", 266 + sprOffsX, 258 + sprOffsY);
            AddPadDPad("DPad", 241 + sprOffsX, 258 + sprOffsY);

            // The list has to exist before CreatePane, because pane 0 adds to it rather than
            // replacing it.
            currentButtons = new List<TextureSprite>();

            currentPane = 0;
            CreatePane(handler, currentPane);
        }

        /// <summary>
        /// First it fades out: while fadeOut is above 0 it drops by 0.1 per call (about ten calls),
        /// with the old pane's alpha following. The call that takes it to 0 or below advances the
        /// pane, destroys the old sprites, builds the next pane and restarts fadeIn at 0.
        /// </summary>
        private void UpdateFadePane()
        {
            if (fadePane)
            {
                if(fadeOut > 0)
                {
                    fadeOut -= 0.1f;
                    if(fadeOut <= 0)
                    {
                        // Raised before CreatePane so the next pane is built; since a fade starts
                        // only below 2, this tops out at 2.
                        currentPane++;

                        // The old sprites are destroyed rather than hidden; the new pane makes
                        // fresh ones and its own list.
                        sprPane.destroy();
                        foreach(TextureSprite spr in currentButtons)
                        {
                            spr.destroy();
                        }

                        CreatePane(handler, currentPane);

                        fadeIn = 0f;
                        //fadePane stays true, since the fadeIn process must finish
                    }
                    else
                    {
                        sprPane.Alpha = fadeOut;
                    }
                }
                else
                {
                    // Fade-in: fadeIn steps 0.1 toward 1 per call, about ten calls, with the new
                    // pane's alpha following. Buttons are shown on every step, and fadePane clears
                    // once fadeIn reaches 1.
                    if(fadeIn < 1)
                    {
                        fadeIn = Utility.StepTowards(fadeIn, 0.1f, 1);
                        if(fadeIn >= 1)
                        {
                            fadePane = false;
                        }
                        // Visible only lets them draw; each TutorialButton still holds its alpha
                        // at 0 until its indicator frame is non-zero.
                        foreach (TextureSprite spr in currentButtons)
                        {
                            spr.Visible = true;
                        }

                        sprPane.Alpha = fadeIn;
                    }
                }
            }
        }

        /// <summary>
        /// Builds pane 0, 1 or 2: a pane image plus TutorialButton sprites, each tied to a named
        /// indicator so it lights up while that input is active. Any other number builds nothing.
        /// </summary>
        private void CreatePane(SpriteHandler handler, int pane)
        {
            int sprOffsX = 48;
            int sprOffsY = 32;

            switch(pane)
            {
                // Pane 0 keeps the pane alpha as created and leaves its buttons visible, since it
                // appears at once rather than fading in.
                case 0:

                    sprPane = TextureSprite.CreateSprite(level, "Tutorial\\pane1", 331, 197, (102 + sprOffsX), (25 + sprOffsY), layer);
                    TextureSprite spr1 = TextureSprite.CreateSprite(level, "Tutorial\\btnA_29x29_strip2", 29, 29, (132 + sprOffsX), (65 + sprOffsY), layer);
                    spr1.CreateAnimations(level, 1, false, handler);
                    spr1.DefineAnimation(2, -1, 0, 0.12f);
                    // The picture follows the A indicator's animator, so it shows while A is held.
                    spr1.AddAnimator(new TutorialButton(handler, spr1, padBtnList["A"]));

                    TextureSprite spr2 = TextureSprite.CreateSprite(level, "Tutorial\\btnRT_18x29_strip2", 18, 29, (185 + sprOffsX), (65 + sprOffsY), layer);
                    spr2.CreateAnimations(level, 1, false, handler);
                    spr2.DefineAnimation(2, -1, 0, 0.12f);
                    spr2.AddAnimator(new TutorialButton(handler, spr2, padBtnList["RT"]));

                    TextureSprite spr3 = TextureSprite.CreateSprite(level, "Tutorial\\btnX_35x35_strip2", 35, 35, (259 + sprOffsX), (69 + sprOffsY), layer);
                    spr3.CreateAnimations(level, 1, false, handler);
                    spr3.DefineAnimation(2, -1, 0, 0.12f);
                    spr3.AddAnimator(new TutorialButton(handler, spr3, padBtnList["X"]));

                    TextureSprite spr4 = TextureSprite.CreateSprite(level, "Tutorial\\btnB_35x35_strip2", 35, 35, (259 + sprOffsX), (151 + sprOffsY), layer);
                    spr4.CreateAnimations(level, 1, false, handler);
                    spr4.DefineAnimation(2, -1, 0, 0.12f);
                    spr4.AddAnimator(new TutorialButton(handler, spr4, padBtnList["B"]));

                    currentButtons.Add(spr1);
                    currentButtons.Add(spr2);
                    currentButtons.Add(spr3);
                    currentButtons.Add(spr4);
                    break;

                case 1:

                    // Panes 1 and 2 start a fresh list, since the previous pane's sprites were
                    // destroyed.
                    currentButtons = new List<TextureSprite>();

                    sprPane = TextureSprite.CreateSprite(level, "Tutorial\\pane2", 331, 197, (102 + sprOffsX), (25 + sprOffsY), layer);
                    // Starts transparent, with hidden buttons, so UpdateFadePane can fade it in.
                    sprPane.Alpha = 0;

                    TextureSprite pane2_spr1 = TextureSprite.CreateSprite(level, "Tutorial\\btnLT_23x33_strip2", 23, 33, (145 + sprOffsX), (66 + sprOffsY), layer);
                    pane2_spr1.CreateAnimations(level, 1, false, handler);
                    pane2_spr1.DefineAnimation(2, -1, 0, 0.12f);
                    pane2_spr1.AddAnimator(new TutorialButton(handler, pane2_spr1, padBtnList["LT"]));

                    // The same left-trigger image appears a second time on this pane, and both
                    // follow LT.
                    TextureSprite pane2_spr2 = TextureSprite.CreateSprite(level, "Tutorial\\btnLT_23x33_strip2", 23, 33, (395 + sprOffsX), (162 + sprOffsY), layer);
                    pane2_spr2.CreateAnimations(level, 1, false, handler);
                    pane2_spr2.DefineAnimation(2, -1, 0, 0.12f);
                    pane2_spr2.AddAnimator(new TutorialButton(handler, pane2_spr2, padBtnList["LT"]));

                    TextureSprite pane2_spr3 = TextureSprite.CreateSprite(level, "Tutorial\\btnRT_18x29_strip2", 18, 29, (331 + sprOffsX), (67 + sprOffsY), layer);
                    pane2_spr3.CreateAnimations(level, 1, false, handler);
                    pane2_spr3.DefineAnimation(2, -1, 0, 0.12f);
                    pane2_spr3.AddAnimator(new TutorialButton(handler, pane2_spr3, padBtnList["RT"]));

                    TextureSprite pane2_spr4 = TextureSprite.CreateSprite(level, "Tutorial\\thumbR_47x40_strip5", 47, 40, (216 + sprOffsX), (63 + sprOffsY), layer);
                    pane2_spr4.CreateAnimations(level, 1, false, handler);
                    // Five frames, matching the stick frames 0 to 4 that Update sets on RThumb.
                    pane2_spr4.DefineAnimation(5, -1, 0, 0.12f);
                    pane2_spr4.AddAnimator(new TutorialButton(handler, pane2_spr4, padBtnList["RThumb"]));

                    currentButtons.Add(pane2_spr1);
                    currentButtons.Add(pane2_spr2);
                    currentButtons.Add(pane2_spr3);
                    currentButtons.Add(pane2_spr4);

                    foreach (TextureSprite spr in currentButtons)
                    {
                        spr.Visible = false;
                    }
                    break;

                case 2:

                    currentButtons = new List<TextureSprite>();

                    sprPane = TextureSprite.CreateSprite(level, "Tutorial\\pane3", 331, 197, (102 + sprOffsX), (25 + sprOffsY), layer);
                    sprPane.Alpha = 0;

                    TextureSprite pane3_spr1 = TextureSprite.CreateSprite(level, "Tutorial\\btnY_32x32_strip2", 32, 32, (147 + sprOffsX), (66 + sprOffsY), layer);
                    pane3_spr1.CreateAnimations(level, 1, false, handler);
                    pane3_spr1.DefineAnimation(2, -1, 0, 0.12f);
                    pane3_spr1.AddAnimator(new TutorialButton(handler, pane3_spr1, padBtnList["Y"]));

                    TextureSprite pane3_spr2 = TextureSprite.CreateSprite(level, "Tutorial\\dPad_29x29_strip5", 29, 29, (225 + sprOffsX), (68 + sprOffsY), layer);
                    pane3_spr2.CreateAnimations(level, 1, false, handler);
                    // Five frames, matching the D-pad frames 0 to 4 that Update sets.
                    pane3_spr2.DefineAnimation(5, -1, 0, 0.12f);
                    pane3_spr2.AddAnimator(new TutorialButton(handler, pane3_spr2, padBtnList["DPad"]));

                    TextureSprite pane3_spr3 = TextureSprite.CreateSprite(level, "Tutorial\\btnRB_32x16_strip2", 32, 16, (276 + sprOffsX), (83 + sprOffsY), layer);
                    pane3_spr3.CreateAnimations(level, 1, false, handler);
                    pane3_spr3.DefineAnimation(2, -1, 0, 0.12f);
                    pane3_spr3.AddAnimator(new TutorialButton(handler, pane3_spr3, padBtnList["RB"]));

                    TextureSprite pane3_spr4 = TextureSprite.CreateSprite(level, "Tutorial\\btnLB_32x16_strip2", 32, 16, (276 + sprOffsX), (65 + sprOffsY), layer);
                    pane3_spr4.CreateAnimations(level, 1, false, handler);
                    pane3_spr4.DefineAnimation(2, -1, 0, 0.12f);
                    pane3_spr4.AddAnimator(new TutorialButton(handler, pane3_spr4, padBtnList["LB"]));

                    TextureSprite pane3_spr5 = TextureSprite.CreateSprite(level, "Tutorial\\btnStart_38x31_strip2", 38, 31, (359 + sprOffsX), (66 + sprOffsY), layer);
                    pane3_spr5.CreateAnimations(level, 1, false, handler);
                    pane3_spr5.DefineAnimation(2, -1, 0, 0.12f);
                    pane3_spr5.AddAnimator(new TutorialButton(handler, pane3_spr5, padBtnList["Start"]));

                    currentButtons.Add(pane3_spr1);
                    currentButtons.Add(pane3_spr2);
                    currentButtons.Add(pane3_spr3);
                    currentButtons.Add(pane3_spr4);
                    currentButtons.Add(pane3_spr5);

                    foreach (TextureSprite spr in currentButtons)
                    {
                        spr.Visible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores the sprite's frame animator from CreateAnimations, not the TutorialPadButton, so
        /// Update can set its frame directly.
        /// </summary>
        private void AddPadButton(string btnName, int x, int y)
        {
            TextureSprite spr = TextureSprite.CreateSprite(level, "Tutorial\\Pad\\selection_8x8_strip2", 8, 8, x, y, layer);
            spr.CreateAnimations(level, 1, false);
            spr.DefineAnimation(2, -1, 0, 0.12f);
            spr.AddAnimator(new TutorialPadButton(handler, spr));
            padBtnList.Add(btnName, spr.Animator);
        }

        /// <summary>
        /// Like AddPadButton, but returns the sprite so the caller can mirror the right-hand copy.
        /// </summary>
        private TextureSprite AddPadTrigger(string btnName, int x, int y)
        {
            TextureSprite spr = TextureSprite.CreateSprite(level, "Tutorial\\Pad\\trigger_strip2", 10, 10, x, y, layer);
            spr.CreateAnimations(level, 1, false);
            spr.DefineAnimation(2, -1, 0, 0.12f);
            spr.AddAnimator(new TutorialPadButton(handler, spr));
            padBtnList.Add(btnName, spr.Animator);

            return spr;
        }

        private TextureSprite AddPadBumper(string btnName, int x, int y)
        {
            TextureSprite spr = TextureSprite.CreateSprite(level, "Tutorial\\Pad\\bumper_15x10_strip2", 15, 10, x, y, layer);
            spr.CreateAnimations(level, 1, false);
            spr.DefineAnimation(2, -1, 0, 0.12f);
            spr.AddAnimator(new TutorialPadButton(handler, spr));
            padBtnList.Add(btnName, spr.Animator);

            return spr;
        }

        private void AddPadDPad(string btnName, int x, int y)
        {
            // Five-frame strip: frame 0 at rest and 1 to 4 for the directions Update picks.
            TextureSprite spr = TextureSprite.CreateSprite(level, "Tutorial\\Pad\\dpad_17x17_strip5", 17, 17, x, y, layer);
            spr.CreateAnimations(level, 1, false);
            spr.DefineAnimation(5, -1, 0, 0.12f);
            spr.AddAnimator(new TutorialPadButton(handler, spr));
            padBtnList.Add(btnName, spr.Animator);
        }

        private void AddPadThumbstick(string btnName, int x, int y)
        {
            TextureSprite spr = TextureSprite.CreateSprite(level, "Tutorial\\Pad\\thumbstick_strip5", 19, 18, x, y, layer);
            spr.CreateAnimations(level, 1, false);
            spr.DefineAnimation(5, -1, 0, 0.12f);
            spr.AddAnimator(new TutorialPadButton(handler, spr));
            padBtnList.Add(btnName, spr.Animator);
        }

        public override void Update(Sprite parent)
        {
            Input state = Input.State;
            Vector2 leftVec = state.LeftThumbstick;
            int leftFrame = 0;
            // Threshold is 0.5 per axis. X picks 4 or 1, then a Y past its threshold overrides it
            // with 3 or 2, so (0.7, -0.8) gives 1 and then 3.
            if (leftVec.X <= -0.5f)
                leftFrame = 4;
            else if (leftVec.X >= 0.5f)
                leftFrame = 1;
            if (leftVec.Y <= -0.5f)
                leftFrame = 3;
            else if (leftVec.Y >= 0.5f)
                leftFrame = 2;

            // Same mapping for the right stick.
            Vector2 rightVec = state.RightThumbstick;
            int rightFrame = 0;
            if (rightVec.X <= -0.5f)
                rightFrame = 4;
            else if (rightVec.X >= 0.5f)
                rightFrame = 1;
            if (rightVec.Y <= -0.5f)
                rightFrame = 3;
            else if (rightVec.Y >= 0.5f)
                rightFrame = 2;

            // Fixed priority of right, left, up, down, so a diagonal shows the first match; right
            // and left use the same numbers as the sticks.
            int dPadFrame = 0;
            if (state.DPadRight)
                dPadFrame = 1;
            else if (state.DPadLeft)
                dPadFrame = 4;
            else if (state.DPadUp)
                dPadFrame = 2;
            else if (state.DPadDown)
                dPadFrame = 3;


            // The fade runs before the press check below, so a fade started this update first
            // advances on the next call.
            UpdateFadePane();

            //Update buttons on sprites so when pane switches the button states remain the same
            padBtnList["A"].CurrentFrame = state.A ? 1 : 0;
            padBtnList["B"].CurrentFrame = state.B ? 1 : 0;
            padBtnList["X"].CurrentFrame = state.X ? 1 : 0;
            padBtnList["Y"].CurrentFrame = state.Y ? 1 : 0;

            padBtnList["RB"].CurrentFrame = state.RB ? 1 : 0;
            padBtnList["LB"].CurrentFrame = state.LB ? 1 : 0;

            padBtnList["RT"].CurrentFrame = state.RT ? 1 : 0;
            padBtnList["LT"].CurrentFrame = state.LT ? 1 : 0;

            padBtnList["Start"].CurrentFrame = state.Start ? 1 : 0;
            padBtnList["Back"].CurrentFrame = state.Back ? 1 : 0;

            padBtnList["LThumb"].CurrentFrame = leftFrame;
            padBtnList["RThumb"].CurrentFrame = rightFrame;
            padBtnList["DPad"].CurrentFrame = dPadFrame;
            
            bool shouldExit = state.BackPressed;
            if (Input.mouseControl)
                shouldExit = shouldExit || state.KeyPressed(Keys.Space);

            // Below the last pane, a press starts the fade-out at 1 and hides the current buttons
            // at once; pressing mid-fade restarts the fade-out from 1. On pane 2 a press exits
            // straight away.
            if (shouldExit)
            {
                if (currentPane < 2)
                {
                    fadePane = true;
                    fadeOut = 1f;

                    foreach(TextureSprite spr in currentButtons)
                    {
                        spr.Visible = false;
                    }
                }
                else
                {
                    screen.ExitScreen();
                }
            }

            base.Update(parent);
        }
    }
}
