/*
 * Builds an audio mixing menu from the sound configs that the mixer's GetRecentSounds returns.
 * Each config gets a row of three parts 19 pixels apart: a volume slider, a selectable name label
 * to its left, and an orange caller label to the left of that. The controller scrolls all rows
 * together with the shoulder buttons and decides which slider takes arrow-key input. Toggling a
 * name label switches its row's slider between the sound's own config and the shared "All" config
 * for that sound. Each AudioSlider maps a volume between -96 and 6 onto a cubic 0..1 slider
 * position and back, and pushes each change into a playing cue or a preview. Closing the screen
 * hides the mouse, stops previews and saves the mixer config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
  internal class AudioConfigController : MenuController, IInputManager
  {
    /// <summary>
    /// Pixel gap between rows, and also the distance one shoulder-button press scrolls.
    /// </summary>
    private const int DistBetweenSliders = 19;
    /// <summary>
    /// These three lists are parallel and indexed by row, and SetSelected relies on row i of
    /// selectableLabels matching row i of sliderInputs.
    /// </summary>
    private readonly List<AudioSlider> sliderInputs;
    private readonly List<Label> labels;
    private readonly List<Label> selectableLabels;
    private readonly List<string> menuGroup;

    /// <summary>
    /// Current scroll, eased each frame toward targetOffset; both stay at or below zero once
    /// clamped in Update.
    /// </summary>
    private float offset;
    private float targetOffset;

    public AudioConfigController(MenuScreen screen, TextureSprite self) : base(screen, self)
    {
      // Materialised once so the count can size the lists and the sequence is enumerated only
      // once.
      var configs = GetSoundConfigs().ToList();
      this.labels = new List<Label>(configs.Count);
      this.selectableLabels = new List<Label>(configs.Count);
      sliderInputs = new List<AudioSlider>(configs.Count);
      // Group name handed to every slider; it matches the SetMenuGroup call below.
      this.menuGroup = new List<string> {"audioConfig"};

      int i = 0;
      foreach (var soundConfig in configs)
      {
        int x = self.X;
        // Row position; for example the fourth config (i = 3) sits at self.Y + 57.
        int y = self.Y + i * DistBetweenSliders;

        var sliderInput = CreateSliderInput(x, y, soundConfig, i);
        var selectableLabel = CreateSelectableLabel(x, y, soundConfig.soundName);
        // The caller label is placed relative to the name label's X, so it ends up just left of
        // the name.
        var label = CreateLabel(selectableLabel.self.X, y, soundConfig.caller);
        label.Tint = Color.Orange;

        sliderInputs.Add(sliderInput);
        labels.Add(label);
        selectableLabels.Add(selectableLabel);
        i++;
      }

      // The mouse stays visible while this menu is open; StopAllSounds hides it again.
      GameInfo.ScreenManager.Game.IsMouseVisible = true;
      // Subscribing here makes closing the screen, including through LeftShift in Update, stop
      // previews and save the mixer config.
      screen.OnClose += StopAllSounds;
      SetMenuGroup("audioConfig");
      forceMouse = true;
    }

    /// <summary>
    /// Runs when the screen closes: hides the mouse, stops previews, then writes the mixer config
    /// to its file.
    /// </summary>
    private void StopAllSounds()
    {
      GameInfo.ScreenManager.Game.IsMouseVisible = false;
      AudioManager.StopPreviews();
      AudioManager.Mixer.SaveConfigFile();
    }

    public override void LoadAdditionalContent()
    {
      base.LoadAdditionalContent();
      var camTarget = screen.MenuSprites["CamTarget"];
      screen.Camera.setTarget( camTarget);
      screen.Camera.fixTarget();

      // Syncs the music checkbox with the current pause state before the player can click it.
      var musicCheckbox = screen.MenuSprites["MusicToggle"].MustGetAnimator<CheckboxInput>();
      musicCheckbox.isChecked = AudioManager.IsMusicPaused();
    }

    private IEnumerable<SoundConfig> GetSoundConfigs()
    {
      return AudioManager.Mixer.GetRecentSounds();
    }

    private Label CreateLabel(int x, int y, string name)
    {
      // The text with its "-" suffix serves as both the sprite ID and the measured width.
      string nameWithPostfix = name + "-";
      var updateLabel = new TextureSprite(_spriteHandler, "sprite", 32, 32);
      updateLabel.spriteID = nameWithPostfix;
      updateLabel.Y = y;
      var labelInput = new Label(screen, updateLabel);

      // Shifts the label so its text ends 5 pixels left of x; a 40-pixel-wide text at x = 200 is
      // placed at 155.
      int xPositionOffset = (int)(labelInput.TextWidth(nameWithPostfix) + 5);
      x -= xPositionOffset;
      updateLabel.SetPosition(x, y);

      updateLabel.AddAnimator(labelInput);
      updateLabel.Layer = self.Layer;

      return labelInput;
    }

    private AudioSelectableLabel CreateSelectableLabel(int x, int y, string name)
    {
      // Same layout as CreateLabel, with a ":" suffix and a label type that can be clicked.
      string nameWithPostfix = name + ":";
      var updateLabel = new TextureSprite(_spriteHandler, "sprite", 32, 32);
      updateLabel.spriteID = nameWithPostfix;
      updateLabel.Y = y;
      var labelInput = new AudioSelectableLabel(screen, updateLabel);

      int xPositionOffset = (int)(labelInput.TextWidth(nameWithPostfix) + 5);
      x -= xPositionOffset;
      updateLabel.SetPosition(x, y);

      updateLabel.AddAnimator(labelInput);
      updateLabel.Layer = self.Layer;

      return labelInput;
    }

    private AudioSlider CreateSliderInput(int x, int y, SoundConfig soundConfig, int index)
    {
      var updateSlider = new TextureSprite(_spriteHandler, "sprite", 32, 32);
      updateSlider.SetPosition(x, y);
      // The AudioSlider constructor later resets the height to 15.
      updateSlider.SetDestinationRectBounds(100, 10);
      // The row index doubles as the slider's select index, and 112 is the width used for drawing
      // and nub positions.
      var sliderInput = new AudioSlider(screen, updateSlider, 112, index, menuGroup, soundConfig);
      updateSlider.AddAnimator(sliderInput);
      updateSlider.Layer = self.Layer;

      return sliderInput;
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      if (!active)
        return;

      int offsetPer = DistBetweenSliders;
      int count = sliderInputs.Count;
      var state = Input.State;
      // RB raises targetOffset toward 0, which moves rows down; LB moves them up.
      if (state.RB)
        this.targetOffset += offsetPer;

      if (state.LB)
        this.targetOffset -= offsetPer;

      // The lower bound keeps the last five rows reachable; with 8 sounds the offset ranges from
      // -57 to 0.
      targetOffset = targetOffset.Clamp(-((count - 5) * offsetPer), 0);
      // Easing toward the target spreads a scroll step over several frames.
      offset = offset.EaseTowards(0.1f, targetOffset);

      foreach (var input in sliderInputs)
      {
        // Positions are rebuilt from the stored origY each frame, so the offset is never added
        // twice.
        input.self.Y = input.origY + (int)offset;
      }

      foreach (var label in labels)
      {
        label.self.Y = label.origY + (int)offset;
      }

      foreach (var label in selectableLabels)
      {
        label.self.Y = label.origY + (int)offset;
      }

      if (Input.State.KeyPressed(Keys.LeftShift))
        screen.ExitScreen();
    }

    public void SetConfigVolume(SoundConfig config)
    {
    }

    public void RegisterInput(MenuInput input)
    {
    }

    /// <summary>
    /// Reports the music pause state as the checkbox state.
    /// </summary>
    public bool ShouldBeChecked(CheckboxInput input)
    {
      return AudioManager.IsMusicPaused();
    }

    /// <summary>
    /// Only the clicked slider stays activated and all others are cleared, so arrow keys adjust a
    /// single row.
    /// </summary>
    public void Clicked(AudioSlider clickedSlider)
    {
      foreach (var slider in sliderInputs)
      {
        slider.activated = ReferenceEquals(slider, clickedSlider);
      }
    }

    /// <summary>
    /// Labels are matched by text, not by reference. A selected label (value true) switches its
    /// row's slider to the "All" config, and deselecting switches it back to the sound's own
    /// config.
    /// </summary>
    public void SetSelected(AudioSelectableLabel label, bool value)
    {
      string labelText = label.Text;
      foreach (var matchLabel in selectableLabels)
      {
        if (matchLabel.Text != labelText) continue;
        // IndexOf returns the first label with this text, which is the row index shared with
        // sliderInputs.
        int index = selectableLabels.IndexOf(matchLabel);
        sliderInputs[index].SetAdjustingSpecificSoundCall(!value);
      }
    }

    public void StopSounds(object useless)
    {
      AudioManager.StopPreviews();
      AudioManager.StopAllSounds();
    }

    /// <summary>
    /// obj must be a CheckboxInput, otherwise the cast throws. Pause or unpause is called only when
    /// the checkbox disagrees with the current music state.
    /// </summary>
    public void TogglePauseMusic(object obj)
    {
      CheckboxInput checkbox = (CheckboxInput) obj;
      bool musicPaused = AudioManager.IsMusicPaused();
      if (checkbox.isChecked)
      {
        if (!musicPaused)
          AudioManager.PauseMusic();
      }
      else
      {
        if (musicPaused)
          AudioManager.UnpauseMusic();
      }
    }
  }

  /// <summary>
  /// Slider for one sound row. It edits either its own config or the shared "All" config for the
  /// same sound name, and draws a gradient bar, the numeric volume, and nubs for the default,
  /// original and current values.
  /// </summary>
  internal class AudioSlider : SliderInput
  {
    /// <summary>
    /// Volume range: slider position 0 maps to -96 and 1 maps to 6.
    /// </summary>
    private static float Max = 6;
    private const float Min = -96;
    /// <summary>
    /// Unscrolled Y that the controller adds its scroll offset to.
    /// </summary>
    public readonly int origY;
    private readonly SoundConfig specificConfig;
    /// <summary>
    /// The "All" config for the same sound name, fetched once in the constructor.
    /// </summary>
    private readonly SoundConfig allConfig;
    private readonly Texture2D volumeTexture;

    private bool heldLMBLast;
    /// <summary>
    /// Whichever of specificConfig or allConfig is currently being edited.
    /// </summary>
    private SoundConfig currentConfig;
    /// <summary>
    /// Slider positions of the black nub (original volume) and the green nub (All volume).
    /// </summary>
    private float origVolSliderValue;
    private float defaultVolSliderValue;
    /// <summary>
    /// True while editing the sound's own config; it also shows the green nub and the white
    /// background.
    /// </summary>
    private bool specific;

    public bool activated;

    public AudioSlider(MenuScreen screen, TextureSprite self, int width, int selectIndex, List<string> group, SoundConfig config)
      : base(screen, self, width, selectIndex, group, Option<string>.None)
    {
      this.specificConfig = config;
      this.allConfig = AudioManager.Mixer.GetSound("All", config.soundName, false);
      this.currentConfig = config;
      SetSliderFromVolume(config.volume);
      this.self.SetCollisionDefinition(0, 0, width, 25);
      this.volumeTexture = this.CreateVolumeTexture();
      this.origY = this.self.Y;
      // The green nub marks the shared All volume for this sound.
      this.defaultVolSliderValue = GetPercentageFromVolume(allConfig.volume);
      this.origVolSliderValue = GetPercentageFromVolume(config.origVolume);
      this.specific = true;
      forceMouse = true;

      // Shrinks the collision height to the 15-pixel draw height, replacing the 25 set above.
      this.self.SetDestinationRectHeight(15);
      self.SetCollisionDefinition(self.collisionDefinition.WithHeight(self.DestinationRect.Height));
    }

    public void SetAdjustingSpecificSoundCall(bool specific)
    {
      this.specific = specific;
      this.currentConfig = specific ? this.specificConfig : this.allConfig;
      // Recomputed on each switch because the All config may have been changed through another
      // slider.
      this.defaultVolSliderValue = GetPercentageFromVolume(allConfig.volume);
      this.origVolSliderValue = GetPercentageFromVolume(this.currentConfig.origVolume);
      SetSliderFromVolume(this.currentConfig.volume);
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      var state = Input.State;

      // Arrow keys step the volume by 1 and then round it, but only on the slider last clicked.
      if (activated)
      {
        if (state.LeftPressed)
        {
          currentConfig.volume--;
          currentConfig.volume = currentConfig.volume.Round();
        }

        if (state.RightPressed)
        {
          currentConfig.volume++;
          currentConfig.volume = currentConfig.volume.Round();
        }
      }

      // This screen's controller must be an AudioConfigController, otherwise the cast throws.
      var screen = (AudioConfigController) this.screen.Controller;
      // heldLMBLast comes from the previous frame, so this branch runs only on the first frame of
      // a drag.
      if (dragging && !heldLMBLast)
      {
        // we just started dragging
        screen.Clicked(this);
      }
      else if (state.LeftMousePressed && !highlighted)
      {
        // A left click outside this slider removes its arrow-key focus.
        activated = false;
      }

      // Delete restores the config's original volume.
      if (activated && state.KeyPressed(Keys.Delete))
      {
        currentConfig.volume = currentConfig.origVolume;
        SetSliderFromVolume(currentConfig.volume);
      }

      // Saved for the next frame's drag-start and preview checks.
      heldLMBLast = state.LeftMouse;

      // Resynced every frame so arrow-key and Delete changes appear on the slider.
      SetSliderFromVolume(currentConfig.volume);
    }

    private void SetSliderFromVolume(float volume)
    {
      sliderValue = GetPercentageFromVolume(volume);
    }

    /// <summary>
    /// Cubic curve: -96 gives 0, 6 gives 1, and -45 gives (51/102)^3 = 0.125.
    /// </summary>
    private static float GetPercentageFromVolume(float volume)
    {
      return (float)Math.Pow((volume - Min) / (Max - Min), 3);
    }

    /// <summary>
    /// Inverse of GetPercentageFromVolume. Slider 0.2 has a cube root of about 0.585, giving about
    /// -36.35; doubled that is -72.7, which rounds to -73 and halves to -36.5.
    /// </summary>
    private void SetVolumeFromSlider(float value)
    {
      float withCurve = (float)Math.Pow(value, 1f / 3f);
      float newVol = (Min + (Max - Min) * withCurve);

      // Snaps to the nearest 0.5; even rounding only matters at exact quarter values.
      newVol = (float)Math.Round(newVol * 2, MidpointRounding.ToEven) / 2;

      currentConfig.volume = newVol;
    }

    protected override void OnParameterChange(float ratio)
    {
      // True only on a mouse-driven change whose button was not already held last frame.
      bool playSoundNow = Input.mouseControl && !heldLMBLast;
      // Saved before SetVolumeFromSlider overwrites it, for the cue adjustment below.
      float origVol = currentConfig.volume;
      SetVolumeFromSlider(ratio);

      var cue = AudioManager.getPlayingCue(currentConfig.soundName);
      if (cue != null)
      {
        // Keeps any gap between the cue's Volume and the config. With the cue at -8 and the old
        // config at -10 the gap is 2, so a new config of -12 sets the cue to -10.
        float currentVolume = cue.GetVariable("Volume");
        float differenceDueToChangingCategory = currentVolume - origVol;
        float newVolume = differenceDueToChangingCategory + currentConfig.volume;
        cue.SetVariable("Volume", newVolume);
      }
      else
      {
        // With no cue playing for this sound, a preview plays at the new volume instead.
        AudioManager.PreviewSound(currentConfig.soundName, currentConfig.volume, playSoundNow);
      }
    }

    protected override void DrawBackground(ScaledSpriteBatch spriteBatch, Sprite parent)
    {
      var destinationRect = self.Pos
        .WithOffset(offsetX, 0)
        .WithBounds(width, self.DestinationRect.Height);

      var sourceRect = new Rectangle(0, 0, 32, 32);
      Color tint = Color.LightGray;
      // Only sliders that are unselected, not hovered and editing the All config are dimmed to
      // light gray.
      if (this.selected || this.specific)
        tint = Color.White;
      else if (this.highlighted)
        tint = Color.White;

      spriteBatch.Draw(volumeTexture, destinationRect, sourceRect, tint);
    }

    protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, Owlboy.ScreenManagement.Renderers.TextureSpriteRenderer renderer)
    {
      // Nubs come after the bar and text, and the current-value nub is drawn last so it stays on
      // top.
      DrawBackground(spriteBatch, parent);

      DrawText(spriteBatch);
      if (this.specific)
        DrawNub(spriteBatch, Color.Green, this.defaultVolSliderValue);

      DrawNub(spriteBatch, Color.Black * 0.8f, this.origVolSliderValue);
      DrawNub(spriteBatch, Color.White, sliderValue);
    }

    protected override void DrawText(ScaledSpriteBatch spriteBatch)
    {
      int halfWidth = width / 2;
      string text = GetString();
      var size = ne.Measure(text).AsPoint();

      // Centres the text; with width 112 and text 20 pixels wide it starts at self.X + 46.
      int actualX = self.X + halfWidth - size.X / 2;
      var textPos = new Vector2(actualX + offsetX, self.Y);
      ne.DrawOnMap(spriteBatch, text, textPos, TextColor);
    }

    private void DrawNub(ScaledSpriteBatch sb, Color color, float atPercentage)
    {
      // Pixel offset of a nub; 0.125 on a 112-wide slider gives 14.
      int newFastIndex = (int)(width * atPercentage);
      int actualHeight = self.DestinationRect.Height;

      // A 1-pixel vertical line with 3-by-1 caps just above and below it.
      Rectangle nub = new Rectangle(self.X + newFastIndex, self.Y, 1, actualHeight);
      Rectangle sourceRect = new Rectangle(0, 0, 32, 32);
      Rectangle roof = new Rectangle(self.X + newFastIndex - 1, self.Y - 1, 3, 1);
      Rectangle ground = new Rectangle(self.X + newFastIndex - 1, self.Y + actualHeight, 3, 1);
      sb.Draw(white, nub, sourceRect, color);
      sb.Draw(white, roof, sourceRect, color);
      sb.Draw(white, ground, sourceRect, color);
    }

    /// <summary>
    /// Invariant culture so the decimal separator is always a dot.
    /// </summary>
    protected override string GetString() =>
      currentConfig.volume.ToString(CultureInfo.InvariantCulture);

    private Texture2D CreateVolumeTexture()
    {
      // Checked before GenerateTexture, so pixels are filled only the first time this ID is used
      // under the current load handle.
      var alreadyLoaded = TextureHandler.HasTextureByID("volumeTexture", this.CurrentLoadHandle);

      var texture = TextureHandler.GenerateTexture("volumeTexture", width, 1, this.CurrentLoadHandle);
      if (alreadyLoaded)
      {
        return texture;
      }

      var pixelData = new Color[width];

      for (int x = 0; x < pixelData.Length; ++x)
      {
        // Left half: red 1, green sin(pi*t), blue 1 - sin. Right half: red 1 - sin, blue 1. So x =
        // 0 is magenta, just under the middle is yellow, the middle is cyan, and the colour
        // returns toward magenta at the end.
        float t = (float) x / width;
        float blue = Geometry.Sin(t * (float) Rad.Pi);
        float r = t < 0.5f ? 1 : 1 - blue;
        float b = t < 0.5f ? 1 - blue : 1;
        int rInt = (int) (r * 255).Clamp(0, 255);
        int gInt = (int) (blue * 255).Clamp(0, 255);
        int bInt = (int) (b * 255).Clamp(0, 255);
        pixelData[x] = Color.FromNonPremultiplied(rInt, gInt, bInt, 255);
      }

      texture.SetData(pixelData);
      return texture;
    }
  }

  /// <summary>
  /// Name label that flips its selected state when the mouse button is released over it and reports
  /// the change to the controller.
  /// </summary>
  class AudioSelectableLabel : Label
  {
    private bool highlighted;
    private bool selected;

    public AudioSelectableLabel(MenuScreen screen, TextureSprite self) : base(screen, self)
    {
      this.TextAlign = Align.Left;
    }

    private void SetSelected(bool val)
    {
      var controller = (AudioConfigController) screen.Controller;
      controller.SetSelected(this, val);
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);

      var point = Input.adjustedMousePos.AsPoint();
      // Hover is the mouse point inside the label's collision rect.
      highlighted = self.collisionRect.Contains(point);

      var state = Input.State;
      if (highlighted && state.LeftMouseReleased)
      {
        selected = !selected;
        SetSelected(selected);
      }

      // The yellow hover tint overrides the blue selected tint.
      if (this.highlighted)
        this.Tint = Color.Yellow;
      else if (selected)
        this.Tint = Color.Blue;
      else
        this.Tint = Color.White;
    }
  }
}
