/*
 * Shows up to two button-prompt tooltips above the hero, each made of a button sprite, a small
 * caption and a large key label. The right pair uses the animated sprite itself, and the left pair
 * uses a second sprite created here. Callers invoke UpdateTooltip or UpdateTooltipLeft in each
 * step they want a prompt, and those calls refresh short cooldowns. Update turns the cooldowns
 * into a visibility mode, which drives three 0-to-1 factors for the rise and the sideways spread;
 * positions and alphas are derived from these factors. Per-level counters can suppress a prompt
 * once it has been shown often enough.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
namespace Owlboy.ScreenManagement.Renderers
{
    public class TooltipUpdaterHero : SpriteAnimator
    {
        readonly private GuiRenderer guiRender;

        readonly private TextureSprite highlight;

        /// <summary>
        /// Set by the first UpdateTooltip or UpdateTooltipLeft call in a step and cleared at the
        /// start of Update, so later calls in the same step are ignored.
        /// </summary>
        bool tooltipSetThisStep;
        bool tooltipSetThisStepL;
        
        bool showLeftTooltip;
        bool isController;
        /// <summary>
        /// Marks a side as suppressed. In the two-prompt mode that side fades back to centre while
        /// the other side stays.
        /// </summary>
        bool disableLeft;
        bool disableRight;

        /// <summary>
        /// Steps left in which both button sprites use their white shader effect.
        /// </summary>
        int flashDelay;
        /// <summary>
        /// Each accepted request sets its cooldown to 2, and Update decrements it. A positive value
        /// keeps the prompt visible, so a prompt lingers for two steps after its requests stop.
        /// </summary>
        int fadeCooldown1st;
        int fadeCooldown2nd;

        /// <summary>
        /// Each factor moves between 0 and 1 by 0.05 per Update. The X factors push the buttons up
        /// to 40 pixels sideways, and the Y factor lifts both up to 42 pixels.
        /// </summary>
        float offsetFactorXLeft;
        float offsetFactorXRight;
        float offsetFactorY;

        TextureSprite sprLeftBtn;
        TextureSprite sprRightBtn;

        BitmapFontSprite textTutR;
        BitmapFontSprite textKeyR;
        BitmapFontSprite textTutL;
        BitmapFontSprite textKeyL;

        /// <summary>
        /// Steps until the current button animation is replayed; 0 means no replay is pending.
        /// </summary>
        int animDelayR;
        int animDelayL;


        /// <summary>
        /// The given sprite becomes the right button. A second sprite from the same 25x24 sheet is
        /// created off screen for the left one. Both start invisible, with a white FullColorShader
        /// whose effect is only switched on during the flash.
        /// </summary>
        public TooltipUpdaterHero(Level level, TextureSprite self, GuiRenderer guiRender, IFont fontSmall, IFont fontBig)
            : base(level, self)
        {
            this.guiRender = guiRender;

            self.setOriginBottom();

            self.UpdateOffscreen = true;
            self.Alpha = 0f;

            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();

            CreateAnims(self);

            sprRightBtn = self;
            sprLeftBtn = TextureSprite.CreateSprite(level, "Buttons\\controllerSheet_25x24", 25, 24, -10000, -10000, level.topmostLayer, true);
            sprLeftBtn.setOriginBottom();

            sprLeftBtn.UpdateOffscreen = true;
            sprLeftBtn.Alpha = 0f;

            sprLeftBtn.Shader = new FullColorShader(_spriteHandler, Color.White);
            sprLeftBtn.Shader.LoadEffect();

            CreateAnims(sprLeftBtn);

            CreateTextsRight(fontSmall, fontBig);
            CreateTextsLeft(fontSmall, fontBig);
        }
        /// <summary>
        /// Registers the same animation suffixes under each controller prefix, plus the mouse and
        /// key animations, so SetTooltip can build a name from Input.controllerName and a suffix.
        /// The sprite starts on "key".
        /// </summary>
        void CreateAnims(TextureSprite sprite)
        {
            sprite.CreateAnimations(level, 70, true);
            // XBOX
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxA", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxX", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxY", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxRT", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxLT", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxRB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxLB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxRight", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxLeft", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxUp", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxDown", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 13, "xboxthumbstick", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 12, "xboxthumbstick2", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxRRight", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxRLeft", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxRUp", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxRDown", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 19, "xboxRthumbstick", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 18, "xboxRthumbstick2", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxStart", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "xboxSelect", null);



            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psA", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psX", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psY", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psRT", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psLT", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psRB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psLB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psRight", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psLeft", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psUp", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psDown", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 35, "psthumbstick", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 34, "psthumbstick2", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psRRight", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psRLeft", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psRUp", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psRDown", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 41, "psRthumbstick", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 40, "psRthumbstick2", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psStart", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "psSelect", null);

            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamA", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamX", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamY", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamRT", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamLT", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamRB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamLB", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamRight", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamLeft", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamUp", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamDown", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 57, "steamthumbstick", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 56, "steamthumbstick2", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamRRight", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamRLeft", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamRUp", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamRDown", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 63, "steamRthumbstick", null);
            sprite.DefineAnimation(4, 0, 0, 0.12f, 62, "steamRthumbstick2", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamStart", null);
            sprite.DefineAnimation(4, 0, 0, 0.10f, -1, "steamSelect", null);

            sprite.DefineAnimation(2, -1, 0, 0.5f, -1, "mouseLeft", null);
            sprite.DefineAnimation(2, -1, 0, 0.5f, -1, "mouseRight", null);
            sprite.DefineAnimation(2, -1, 0, 0.5f, -1, "mouseMiddle", null);
            sprite.DefineAnimation(2, -1, 0, 0.5f, -1, "key", null);

            sprite.Animator.setAnimation("key", false, 0);
        }

        /// <summary>
        /// The caption and key label start far off screen at alpha 0 until Update places them. The
        /// caption's origin is half its text width so it centres on X, and it is recomputed
        /// whenever the text changes.
        /// </summary>
        void CreateTextsRight(IFont fontSmall, IFont fontBig)
        {
            var b = self.Y - 26;
            textTutR = new BitmapFontSprite(_spriteHandler, fontSmall);
            textTutR.displayText = "tutorial".ToLowerInvariant();
            textTutR.X = 100000;
            textTutR.Y = 28 + b;
            textTutR.Alpha = 0f;
            var l = textTutR.getTextWidth() / 2;
            textTutR.origin = new Vector2(l, 0);
            level.topmostLayer.AddSprite(textTutR);

            textKeyR = new BitmapFontSprite(_spriteHandler, fontBig);
            textKeyR.displayText = "v".ToLowerInvariant();
            textKeyR.X = 100000;
            textKeyR.Y = 8 + b;
            textKeyR.Alpha = 0f;
            level.topmostLayer.AddSprite(textKeyR);
        }

        void CreateTextsLeft(IFont fontSmall, IFont fontBig)
        {
            var b = self.Y - 26;
            textTutL = new BitmapFontSprite(_spriteHandler, fontSmall);
            textTutL.displayText = "tutorial".ToLowerInvariant();
            textTutL.X = 100000;
            textTutL.Y = 28 + b;
            textTutL.Alpha = 0f;
            var l = textTutL.getTextWidth() / 2;
            textTutL.origin = new Vector2(l, 0);
            level.topmostLayer.AddSprite(textTutL);

            textKeyL = new BitmapFontSprite(_spriteHandler, fontBig);
            textKeyL.displayText = "v".ToLowerInvariant();
            textKeyL.X = 100000;
            textKeyL.Y = 8 + b;
            textKeyL.Alpha = 0f;
            level.topmostLayer.AddSprite(textKeyL);
        }

        public override void Update(Sprite parent)
        {          
            // Clearing these flags lets this step's first right and left requests through.
            tooltipSetThisStep = false;
            tooltipSetThisStepL = false;

            // Visibility 0 hides both prompts, 1 shows the right prompt alone centred on the hero,
            // and 2 shows both spread apart. A live left request takes precedence. If the right
            // cooldown has run out while the left prompt is shown, the right side is marked
            // disabled so it fades.
            var visibility = 0;
            if(fadeCooldown2nd > 0)
            {
                fadeCooldown2nd--;
                visibility = 2;
                if(fadeCooldown1st <= 0)
                {
                    disableRight = true;
                }
            } else
            {
                if (fadeCooldown1st > 0)
                {
                    fadeCooldown1st--;
                    visibility = 1;
                }
                // An active GUI tutorial keeps the right prompt up without any requests, unless
                // the tutorial asks to hide the hero tooltip.
                if(guiRender.TutorialActive)
                {
                    if(!guiRender.HideHeroTooltipTutorial)
                        visibility = 1;
                }
            }

            // Once armed by SetTooltip, the current button animation is replayed every 80 steps,
            // but only when its jumpToAnimation is -1.
            if (animDelayR > 0)
            {
                animDelayR--;
                if(animDelayR <= 0)
                {
                    animDelayR = 80;
                    if (self.Animator.GetAnimationDetails(self.Animator.CurrentAnimation).jumpToAnimation == -1)
                    {
                        self.Animator.setAnimation(self.Animator.CurrentAnimation, true, 0);
                    }
                }
            }

            if (animDelayL > 0)
            {
                animDelayL--;
                if (animDelayL <= 0)
                {
                    animDelayL = 80;
                    if (sprLeftBtn.Animator.GetAnimationDetails(sprLeftBtn.Animator.CurrentAnimation).jumpToAnimation == -1)
                    {
                        sprLeftBtn.Animator.setAnimation(sprLeftBtn.Animator.CurrentAnimation, true, 0);
                    }
                }
            }



            var alphaR = 0f;
            var alphaL = 0f;

            switch (visibility)
            {
                // Mode 1 raises the right prompt with its alpha following the Y factor. From 0
                // this takes about 20 steps, and reaching 1 starts a 7-step flash. The left alpha
                // follows its X factor back to 0.
                case 1:

                    if (offsetFactorY < 1f)
                    {
                        offsetFactorY += 0.05f;
                        if (offsetFactorY >= 1f)
                        {
                            offsetFactorY = 1f;
                            flashDelay = 7;
                        }
                    }
                    offsetFactorXRight = Utility.StepTowards(offsetFactorXRight, 0.05f, 0);
                    offsetFactorXLeft = Utility.StepTowards(offsetFactorXLeft, 0.05f, 0);

                    alphaR = offsetFactorY;
                    alphaL = offsetFactorXLeft;
                    break;
                // With neither side disabled, both buttons spread out to 40 pixels and fade in
                // with their X factors. Otherwise both slide back to centre: a disabled side fades
                // with its shrinking X factor, and the other side keeps the Y alpha.
                case 2:
                    offsetFactorY = Utility.StepTowards(offsetFactorY, 0.05f, 1);

                    if (disableRight || disableLeft)
                    {
                        offsetFactorXRight = Utility.StepTowards(offsetFactorXRight, 0.05f, 0);
                        offsetFactorXLeft = Utility.StepTowards(offsetFactorXLeft, 0.05f, 0);
                        alphaR = offsetFactorY;
                        alphaL = offsetFactorY;
                        if (disableRight)
                            alphaR = offsetFactorXRight;
                        if (disableLeft)
                            alphaL = offsetFactorXLeft;
                    }
                    else
                    {
                        offsetFactorXRight = Utility.StepTowards(offsetFactorXRight, 0.05f, 1);
                        offsetFactorXLeft = Utility.StepTowards(offsetFactorXLeft, 0.05f, 1);
                        alphaL = offsetFactorXLeft;
                        alphaR = offsetFactorXRight;
                    }
                    break;
                // Every factor returns to 0. The right alpha follows its X factor if that side was
                // disabled while spread, and the Y factor otherwise, so it fades along the path it
                // appeared by.
                default:
                    offsetFactorXLeft = Utility.StepTowards(offsetFactorXLeft, 0.05f, 0);
                    offsetFactorXRight = Utility.StepTowards(offsetFactorXRight, 0.05f, 0);
                    offsetFactorY = Utility.StepTowards(offsetFactorY, 0.05f, 0);

                    alphaL = offsetFactorXLeft;

                    if (disableRight)
                    {
                        alphaR = offsetFactorXRight;
                    }
                    else
                    {
                        alphaR = offsetFactorY;
                    }
                    break;
            }

            int xR = level.hero.X;
            int xL = level.hero.X;
            var y = level.hero.Y - 74;

            var heroOffsetL = (int)Tween.ByFunction(0, 40, offsetFactorXLeft, Tween.EaseOutSine);
            var heroOffsetR = (int)Tween.ByFunction(0, 40, offsetFactorXRight, Tween.EaseOutSine);

            xR = level.hero.X + heroOffsetR;
            xL = level.hero.X - heroOffsetL;

            // The button sits 38 pixels above the hero when lowered and 80 when fully raised.
            y = (int)(level.hero.Y - 38 - Tween.ByFunction(0, 42, offsetFactorY, Tween.EaseOutSine));

            sprRightBtn.SetPosition(xR, y);
            textTutR.SetPosition(xR, y + 1);

            sprLeftBtn.SetPosition(xL, y);
            textTutL.SetPosition(xL, y + 1);


            // The count is decremented in the same step that sets it to 7, so the effect stays on
            // for 6 steps, from 6 down to 1.
            if (flashDelay > 0)
            {
                flashDelay--;
                sprRightBtn.UseEffect = flashDelay > 0;
                sprLeftBtn.UseEffect = flashDelay > 0;
            }

            sprRightBtn.Alpha = alphaR;
            textKeyR.Alpha = alphaR;
            textTutR.Alpha = alphaR;
            textTutR.spriteID = "KongTUT";

            sprLeftBtn.Alpha = alphaL;
            textKeyL.Alpha = alphaL;
            textTutL.Alpha = alphaL;

            // On frame 1 of the "key" animation the key label moves up one pixel.
            int yOffset = -18;
            if (self.Animator.AnimationPlaying == "key")
            {
                if (self.Animator.CurrentFrame == 1)
                    yOffset = -19;
            }
            
            textKeyR.X = sprRightBtn.X - 5;
            textKeyR.Y = sprRightBtn.Y + yOffset;

            textKeyL.X = sprLeftBtn.X - 5;
            textKeyL.Y = sprLeftBtn.Y + yOffset;


            base.Update(parent);
        }

        /// <summary>
        /// Sets the right caption and recentres it. A non-empty animName gets the controller
        /// prefix; for example, "xbox" plus "A" gives "xboxA". It is played only if that animation
        /// exists, and the replay timer is rearmed to 80. The key label shows keyName only under
        /// mouse control and is cleared otherwise.
        /// </summary>
        public void SetTooltip(string text, string animName, string keyName = null)
        {
            textTutR.displayText = text;
            var xg = textTutR.getTextWidth() / 2;
            textTutR.origin = new Vector2(xg, 0f);


            if(animName != "")
            {
                animDelayR = 80;
                var animNameC = Input.controllerName + animName;
                if(self.Animator.HasAnimation(animNameC))
                    self.Animator.setAnimation(animNameC, true, 0);
            }

            if (!Utility.IsNull(keyName))
            {
                if (Input.mouseControl)
                {
                    textKeyR.displayText = keyName;
                }
                else
                {
                    textKeyR.displayText = "";
                }

            }
            else
            {
                textKeyR.displayText = "";
            }
        }

        /// <summary>
        /// Left counterpart of SetTooltip. Its first replay comes after 90 steps, and keyName is
        /// shown whenever it is set, whatever the input mode.
        /// </summary>
        public void SetTooltipLeft(string text, string animName, string keyName = null)
        {
            textTutL.displayText = text;
            var xg = textTutL.getTextWidth() / 2;
            textTutL.origin = new Vector2(xg, 0f);


            if (animName != "")
            {
                animDelayL = 90;
                var animNameC = Input.controllerName + animName;
                if (sprLeftBtn.Animator.HasAnimation(animNameC))
                    sprLeftBtn.Animator.setAnimation(animNameC, true, 0);
            }
                
            if (!Utility.IsNull(keyName))
            {
                    textKeyL.displayText = keyName;
            }
            else
            {
                textKeyL.displayText = "";
            }
        }

        /// <summary>
        /// The text is a localization key: it is looked up for display and also checked in
        /// level.tooltipCheckList against tooltipCheckMaxList. Unless forceTooltip is set, a count
        /// at or above the maximum disables the right side and zeroes its cooldown, so the prompt
        /// fades.
        /// </summary>
        public void UpdateTooltip(string text, string animName, string keyName = null, bool forceTooltip = false, bool ignoreHeroTooltip = false)
        {
            if (!DebugInfo.TooltipsEnabled || ignoreHeroTooltip)
                return;
            if (!tooltipSetThisStep)
            {
                tooltipSetThisStep = true;
                disableRight = false;
                var textN = Localizer.Lang.GetString(text);
                if (!forceTooltip)
                {
                    if (level.tooltipCheckMaxList.ContainsKey(text) && level.tooltipCheckList.ContainsKey(text))
                    {
                        if (level.tooltipCheckList[text] >= level.tooltipCheckMaxList[text])
                        {
                            disableRight = true;
                            fadeCooldown1st = 0;
                        }
                    }
                }

                if (!disableRight)
                {
                    fadeCooldown1st = 2;
                    // Once the same text is fully shown, SetTooltip is skipped, so steady requests
                    // stop resetting the animation and its timer.
                    if (textTutR.displayText != textN || textTutR.Alpha < 1)
                        SetTooltip(textN, animName, keyName);
                }
            }
        }

        /// <summary>
        /// Left counterpart of UpdateTooltip; here the text is only localized when the prompt is
        /// not suppressed.
        /// </summary>
        public void UpdateTooltipLeft(string text, string animName, string keyName = null, bool forceTooltip = false, bool ignoreHeroTooltip = false)
        {
            if (!DebugInfo.TooltipsEnabled || ignoreHeroTooltip)
                return;
            if (!tooltipSetThisStepL)
            {
                tooltipSetThisStepL = true;
                disableLeft = false;

                if (!forceTooltip)
                {
                    if (level.tooltipCheckMaxList.ContainsKey(text) && level.tooltipCheckList.ContainsKey(text))
                    {
                        if (level.tooltipCheckList[text] >= level.tooltipCheckMaxList[text])
                        {
                            disableLeft = true;
                            fadeCooldown2nd = 0;
                        }
                    }
                }

                if (!disableLeft)
                {
                    fadeCooldown2nd = 2;
                    var textN = Localizer.Lang.GetString(text);
                    if (textTutL.displayText != textN || textTutL.Alpha < 1)
                        SetTooltipLeft(textN, animName, keyName);
                }
            }
        }

        /// <summary>
        /// Clears all texts and both caption alphas. The next Update sets every alpha again from
        /// the factors.
        /// </summary>
        public void Hide()
        {
            textTutR.Alpha = 0f;
            textTutR.displayText = "";
            textKeyR.displayText = "";
            textTutL.Alpha = 0f;
            textTutL.displayText = "";
            textKeyL.displayText = "";
        }
    }
}
