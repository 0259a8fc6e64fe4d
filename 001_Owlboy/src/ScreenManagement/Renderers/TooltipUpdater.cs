/*
 * Drives an on-screen input prompt: a button icon that slides and shrinks into place beside a
 * centred line of prompt text, with a small key label drawn over the icon. Callers invoke
 * UpdateTooltip on each step they want the prompt kept up. It localizes the text and, when the
 * text changed or has begun to fade, calls SetTooltip to restart the slide. Update(Sprite) then
 * advances the shared offsetFactor, fadeCooldown and flashDelay counters to move, scale, flash and
 * fade all three sprites. The parameterless Update replays the icon animation on a timer.
 */
#region USINGS
using Microsoft.Xna.Framework;
using Owlboy.Localization;
using System;
using System.Text;
using GamedevUtility;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements;
using Owlboy.Shaders;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
#endregion
namespace Owlboy.ScreenManagement.Renderers {
  public class TooltipUpdater : SpriteAnimator {
    private readonly GuiRenderer guiRender;
    /// <summary>
    /// Picks the slide direction: true moves the icon from origX+64 to origX, false from origX to
    /// origX+64.
    /// </summary>
    private readonly bool rightSide;
    /// <summary>
    /// Resting X of the icon sprite, captured at construction; every position computed in Update is
    /// an offset from it.
    /// </summary>
    private readonly int origX;
    /// <summary>
    /// Cleared at the start of each Update(Sprite) so only the first UpdateTooltip call in a step
    /// takes effect.
    /// </summary>
    private bool tooltipSetThisStep;

    private float offsetX;
    /// <summary>
    /// Slide progress from 0 (hidden, offscreen) to 1 (fully in). It rises by 0.05 per step while
    /// the prompt is requested and falls by 0.1 per step after that.
    /// </summary>
    private float offsetFactor;

    /// <summary>
    /// Steps left in the pop shown once the slide-in finishes; it starts at 7.
    /// </summary>
    private int flashDelay;
    /// <summary>
    /// Set to 12 by UpdateTooltip and counted down here, so a value above 10 means the prompt was
    /// requested this step or the one before.
    /// </summary>
    private int fadeCooldown;

    private BitmapFontSprite textTutorialPrompt, textKeyPrompt;
    private int animDelay;

    public TooltipUpdater( Level level, TextureSprite self, GuiRenderer guiRender, IFont fontSmall, IFont fontBig, bool rightSide = true ) : base( level, self ) {
      this.guiRender = guiRender;
      this.rightSide = rightSide;
      this.origX = self.X;
      offsetX = 64;
      self.setOriginBottom();
      self.Alpha = 0;
      // The white full-colour shader is only switched on through UseEffect while flashDelay is
      // counting down.
      self.Shader = new FullColorShader( _spriteHandler, Color.White );
      self.Shader.LoadEffect();
      CreateAnims();
      CreateTexts( fontSmall, fontBig );
    }
    public override void Update( Sprite parent ) {
      tooltipSetThisStep = false;
      // The tutorial text's alpha is the master value; the icon and key label copy it at the end
      // of the step.
      float targetAlpha = textTutorialPrompt.Alpha;
      if ( !guiRender.TutorialActive ) {
        if ( fadeCooldown > 0 ) {
          fadeCooldown--;
        }
        else {
          // Fading starts only once fadeCooldown reaches zero, so a prompt that stops being
          // requested stays fully visible for about 12 steps first.
          if ( targetAlpha > 0 ) {
            textTutorialPrompt.Alpha -= 0.1F;
            if ( textTutorialPrompt.Alpha <= 0 ) {
              textTutorialPrompt.Alpha = 0;
            }
          }
        }
      }
      int MARGIN = 0;
      int textLength = textTutorialPrompt.getTextWidth();
      // Slide-in branch: 20 steps of +0.05 take offsetFactor from 0 to 1, and reaching 1 starts
      // the 7-step flash.
      if ( fadeCooldown > 10 ) {
        if ( offsetFactor < 1 ) {
          offsetFactor += 0.05F;
          if ( offsetFactor >= 1 ) {
            offsetFactor = 1;
            flashDelay = 7;
          }
          int finalX = 0;
          if ( rightSide ) {
            finalX = 0 - MARGIN;
            offsetX = Tween.ByFunction( 64, finalX, offsetFactor, Tween.EaseOutSine );
          }
          else {
            finalX = 64 + MARGIN;
            offsetX = Tween.ByFunction( 0, finalX, offsetFactor, Tween.EaseOutSine );
          }
          int posX = (int)( origX + offsetX );
          float gameHalfWidth = GameInfo.GameResolution.X / 2F;
          // The text is centred on its origin, so these bounds keep it 3 pixels inside half the
          // game width. For example, a 40-pixel text has origin 20, giving a minimum X of 23.
          float minTextPosX = textTutorialPrompt.origin.X + 3;
          float maxTextPosX = gameHalfWidth - textTutorialPrompt.origin.X - 3;
          float targetTextPosX = Utility.Clamp( origX + finalX, minTextPosX, maxTextPosX );

          // Start point of the text's slide: past the right edge of the half-width for a
          // right-side prompt, or one text-width left of zero otherwise.
          float textOffscreen = rightSide ? gameHalfWidth + ( textLength / 2 ) : -textLength;

          textTutorialPrompt.PreciseX = Tween.ByFunction( textOffscreen, targetTextPosX, offsetFactor, Tween.EaseOutSine );

          if ( rightSide ) {
            self.X = posX + MARGIN;
          }
          else {
            self.X = posX - MARGIN;
          }
          // The icon starts at 1.5 times its size and eases to normal size as the slide finishes.
          float scale = Tween.ByFunction( 1.5F, 1, offsetFactor, Tween.EaseOutSine );
          self.SetScale( scale );

        }
      }
      else {
        // While a tutorial is active the factor is pinned at 1 before the step, which keeps the
        // prompt near its final position.
        if ( guiRender.TutorialActive ) {
          offsetFactor = 1;
        }
        if ( offsetFactor > 0 ) {
          offsetFactor = Utility.StepTowards( offsetFactor, 0.1F, 0 );
          int finalX = 0;
          if ( rightSide ) {
            finalX = 0 - MARGIN;
            offsetX = Tween.ByFunction( 64, finalX, offsetFactor, Tween.EaseOutSine );
          }
          else {
            finalX = 64 + MARGIN;
            offsetX = Tween.ByFunction( 0, finalX, offsetFactor, Tween.EaseOutSine );
          }
          int posX = (int)( origX + offsetX );
          float gameHalfWidth = GameInfo.GameResolution.X / 2F;
          float minTextPosX = textTutorialPrompt.origin.X + 3;
          float maxTextPosX = gameHalfWidth - textTutorialPrompt.origin.X - 3;
          float targetTextPosX = Utility.Clamp( origX + finalX, minTextPosX, maxTextPosX );

          float textOffscreen = rightSide ? gameHalfWidth + ( textLength / 2 ) : -textLength;

          textTutorialPrompt.PreciseX = Tween.ByFunction( textOffscreen, targetTextPosX, offsetFactor, Tween.EaseOutSine );

          if ( rightSide ) {
            self.X = posX + MARGIN;
          }
          else {
            self.X = posX - MARGIN;
          }
          float scale = Tween.ByFunction( 1.5F, 1, offsetFactor, Tween.EaseOutSine );
          self.SetScale( scale );

        }
      }
      if ( flashDelay > 0 ) {
        flashDelay--;
        // The flash shader is on for 6 of the 7 steps; the decrement comes before this test, so it
        // is off on the step flashDelay reaches 0.
        self.UseEffect = flashDelay > 0;
        // The progress argument runs 1/7, 2/7 … 1 as flashDelay counts 6 down to 0.
        float scale = Tween.ByFunction( 1, 1.1F, 1 - flashDelay / 7F, Tween.Hop );
        self.SetScale( scale );
      }
      textKeyPrompt.Alpha = textTutorialPrompt.Alpha;
      self.Alpha = textTutorialPrompt.Alpha;
      textKeyPrompt.X = self.X + 1;
      // Under the key icon, the label is lifted one pixel on frame 1 so it tracks the frame's bob.
      if ( self.Animator.AnimationPlaying == "key" ) {
        if ( self.Animator.CurrentFrame == 1 ) {
          textKeyPrompt.Y = self.Y - 19;
        }
        else {
          textKeyPrompt.Y = self.Y - 18;
        }
      }
      base.Update( parent );
    }

    private void CreateAnims() {
      TextureSprite s = self;
      // Each name defined below must equal Input.controllerName plus the button name passed to
      // SetTooltip, or HasAnimation fails and the icon keeps its current animation.
      s.CreateAnimations( level, 70, true );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxA", null );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxB", null );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxX", null );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxY", null );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxRT", null );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxLT", null );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxRB", null );
      s.DefineAnimation( 4, 0, 0, 0.1F, -1, "xboxLB", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxRight", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxLeft", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxUp", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxDown", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 13, "xboxthumbstick", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 12, "xboxthumbstick2", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxRRight", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxRLeft", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxRUp", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxRDown", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 19, "xboxRthumbstick", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 18, "xboxRthumbstick2", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxStart", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "xboxSelect", null );

      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psA", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psB", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psX", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psY", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psRT", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psLT", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psRB", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psLB", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psRight", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psLeft", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psUp", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psDown", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 35, "psthumbstick", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 34, "psthumbstick2", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psRRight", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psRLeft", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psRUp", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psRDown", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 41, "psRthumbstick", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 40, "psRthumbstick2", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psStart", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "psSelect", null );

      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamA", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamB", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamX", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamY", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamRT", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamLT", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamRB", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamLB", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamRight", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamLeft", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamUp", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamDown", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 57, "steamthumbstick", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 56, "steamthumbstick2", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamRRight", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamRLeft", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamRUp", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamRDown", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 63, "steamRthumbstick", null );
      s.DefineAnimation( 4, 0, 0, 0.12F, 62, "steamRthumbstick2", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamStart", null );
      s.DefineAnimation( 4, -1, 0, 0.1F, -1, "steamSelect", null );

      s.DefineAnimation( 2, -1, 0, 0.5F, -1, "mouseLeft", null );
      s.DefineAnimation( 2, -1, 0, 0.5F, -1, "mouseRight", null );
      s.DefineAnimation( 2, -1, 0, 0.5F, -1, "mouseMiddle", null );

      s.DefineAnimation( 2, -1, 0, 0.5F, -1, "key", null );

      // "key" is the starting animation, which is also the only one that moves the key label
      // vertically in Update.
      s.Animator.setAnimation( "key", false, 0 );
    }

    private void CreateTexts( IFont fontSmall, IFont fontBig ) {
      int YPos = self.Y - 26;
      textTutorialPrompt = new BitmapFontSprite( level.sprites, fontSmall );
      textTutorialPrompt.displayText = "tutorial".ToLowerInvariant();
      // Parked far offscreen until Update(Sprite) first places it.
      textTutorialPrompt.X = 100000;
      textTutorialPrompt.Y = 25 + YPos;
      textTutorialPrompt.Alpha = 0f;
      int halfSize = textTutorialPrompt.getTextWidth() / 2;
      // Origin at half the text width centres the text on its X; SetTooltip recomputes this
      // whenever the text changes.
      textTutorialPrompt.origin = new Vector2( halfSize, 0 );
      self.Layer.AddSprite( textTutorialPrompt );

      textKeyPrompt = new BitmapFontSprite( level.sprites, fontBig );
      // The key label is centred through alignment instead of an origin.
      textKeyPrompt.align = Align.Center;
      textKeyPrompt.displayText = "v".ToLowerInvariant();
      textKeyPrompt.X = 100000;
      textKeyPrompt.Y = 8 + YPos;
      textKeyPrompt.Alpha = 0f;
      halfSize = textTutorialPrompt.getTextWidth() / 2;
      textTutorialPrompt.origin = new Vector2( halfSize, 0 );
      self.Layer.AddSprite( textKeyPrompt );
    }
    public void SetTooltip( string text, string animName, string keyName = null ) {
      textTutorialPrompt.displayText = text;
      int halfSize = textTutorialPrompt.getTextWidth() / 2;
      textTutorialPrompt.origin = new Vector2( halfSize, 0 );
      if ( animName != "" ) {
        animDelay = 90;
        // The platform prefix comes from Input.controllerName, so a button name such as "A"
        // resolves to a prefixed entry like "xboxA".
        animName = Input.controllerName + animName;
        if ( self.Animator.HasAnimation( animName ) ) {
          self.Animator.setAnimation( animName, false, 0 );
        }
      }
      if ( !Utility.IsNull( keyName ) ) {
        // The key label is shown only under mouse control; with any other input, or with no
        // keyName, it is cleared.
        if ( Input.mouseControl ) {
          textKeyPrompt.displayText = keyName;
        }
        else {
          textKeyPrompt.displayText = "";
        }
      }
      else {
        textKeyPrompt.displayText = "";
      }
      // Resetting to 0 restarts the slide-in from offscreen on the next Update(Sprite).
      offsetFactor = 0;
      self.Alpha = 1;
      textTutorialPrompt.Alpha = 1;
      textKeyPrompt.Alpha = 1;
      GameSession session = GameInfo.ScreenManager.GameSession;
      // The session records the localized text, not the lookup key passed to UpdateTooltip.
      if ( !session.TooltipPreviouslyShown( text ) ) {
        session.MarkTooltipSeen( text );
      }
    }
    public void UpdateTooltip( string text, string animName, string keyName = null, bool forceTooltip = false ) {
      // Nothing happens unless the call is forced, prompts are forced globally, or side prompts
      // are enabled, except for the text "skip", which always passes.
      if ( !forceTooltip && !GameInfo.ForceTutorialPrompts && !GameInfo.Options.ShowSidePrompts && text != "skip" ) {
        return;
      }
      if ( !tooltipSetThisStep ) {
        tooltipSetThisStep = true;
        fadeCooldown = 12;
        // The argument is a localization key; the comparison is made against the translated string
        // that is being displayed.
        string textToCompare = Localizer.Lang.GetString( text );
        // A repeat request for the same text does nothing unless that text has begun fading. In
        // that case the prompt is restored to full alpha and slides in again.
        if ( textTutorialPrompt.displayText != textToCompare || textTutorialPrompt.Alpha < 1 ) {
          SetTooltip( textToCompare, animName, keyName );
        }
      }
    }

    public void Update() {
      // Counts from the 90 set in SetTooltip, then restarts the current animation from frame 0
      // every 80 steps; it runs only when a caller invokes this method.
      if ( animDelay > 0 ) {
        animDelay--;
        if ( animDelay <= 0 ) {
          animDelay = 80;
          self.Animator.setAnimation( self.Animator.CurrentAnimation, true, 0 );
        }
      }
    }

    /// <summary>
    /// Only the tutorial text alpha is zeroed here; the icon and key label follow it on the next
    /// Update(Sprite).
    /// </summary>
    public void Hide() {
      textTutorialPrompt.Alpha = 0f;
      textTutorialPrompt.displayText = "";
      textKeyPrompt.displayText = "";
    }

  }
}
