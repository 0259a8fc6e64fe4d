/*
 * Each method here turns one script command into a single game event on the queue being built. It
 * reads that command's arguments from the reader line by line, in a fixed order that the script
 * text must match. It then builds one event, subscribes the queue's AddNextEvent to the event's
 * onFinish, and enqueues it, so that finishing an event calls back into the queue. CreateEnd is
 * the exception: it reads nothing and enqueues nothing. ThrowErrorMessage is the error path: it
 * always throws instead of building an event.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents.EventClasses;

namespace Owlboy.GameEvents {
  public partial class GameEventCreator {
    #region Lighting, Tinting

    void CreateFadeToBlackSlow(EventCreationCache create, EventStringReader re)
    {
      // The frame count is passed on without clamping, unlike the step-based fades below, so any
      // parsed integer reaches FadeToBlackEvent.
      int frames = re.ReadLine().AsInt();
      GameEvent fadeToBlackSlow = new FadeToBlackEvent(create.CurrentEventQueue, frames, true);
      // Without this subscription, nothing calls back into the queue when this event finishes.
      // Every creator below repeats the same three steps.
      fadeToBlackSlow.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(fadeToBlackSlow);
    }

    void CreateFadeInSkipOverlay(EventCreationCache create, EventStringReader re) {
      // Reads no script line, so the next command's text is left unread; the step count 7 and the
      // flag true are fixed.
      GameEvent fadeTransitionIn = new FadeInSkipOverlay(create.CurrentEventQueue, 7, true);
      fadeTransitionIn.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(fadeTransitionIn);
    }

    void CreateFadeIn(EventCreationCache create, EventStringReader re) {
      // Same fixed 7 steps and true flag as the skip-overlay fade, but builds a plain FadeInEvent.
      GameEvent fadeTransitionIn = new FadeInEvent(create.CurrentEventQueue, 7, true);
      fadeTransitionIn.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(fadeTransitionIn);
    }

    void CreateFadeInSteps(EventCreationCache create, EventStringReader re) {
      // Out-of-range step counts are pinned to 0..255, so "300" becomes 255 and "-5" becomes 0.
      int steps = re.ReadLine().AsInt().Clamp(0, 255);
      GameEvent fadeTransitionIn = new FadeInEvent(create.CurrentEventQueue, steps, true);
      fadeTransitionIn.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(fadeTransitionIn);
    }

    void CreateFadeInStepsNoWait(EventCreationCache create, EventStringReader re) {
      int steps = re.ReadLine().AsInt().Clamp(0, 255);
      // Differs from CreateFadeInSteps only in passing false as the third argument.
      GameEvent fadeTransitionIn = new FadeInEvent(create.CurrentEventQueue, steps, false);
      fadeTransitionIn.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(fadeTransitionIn);
    }

    void CreateFadeOutStepsNoWait(EventCreationCache create, EventStringReader re) {
      int steps = re.ReadLine().AsInt();
      // Clamped to the same 0..255 range as the fade-in step counts.
      steps = steps.Clamp(0, 255);
      GameEvent fadeToBlackNoWait = new FadeToBlackEvent(create.CurrentEventQueue, steps, false);
      fadeToBlackNoWait.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(fadeToBlackNoWait);
    }

    void CreateSetBackbufferColor(EventCreationCache create, EventStringReader re) {
      // Expects "r,g,b" on one line. Fewer than three comma fields throws
      // IndexOutOfRangeException, and any fields after the third are ignored.
      var split = re.ReadLine().Split(',');
      var red = split[0].AsInt();
      var green = split[1].AsInt();
      var blue = split[2].AsInt();
      var col = new Color(red, green, blue);
      GameEvent setBBcol = new SetBackBufferColorEvent(create.CurrentEventQueue, col);
      setBBcol.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(setBBcol);
    }

    void CreateSetBackbufferFade(EventCreationCache create, EventStringReader re) {
      var alpha = re.ReadLine().AsInt();
      GameEvent setBBfade = new SetBackbufferAlpha(create.CurrentEventQueue, alpha);
      setBBfade.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(setBBfade);
    }

    void CreateFadeToColor(EventCreationCache create, EventStringReader re) {
      var split = re.ReadLine().Split(',');
      var red = split[0].AsInt();
      var green = split[1].AsInt();
      var blue = split[2].AsInt();
      var updateEvery = 0;
      // The fourth comma field is optional. "255,0,0,2" followed by lines "5" and "60" gives
      // updateEvery 2, updateBy 5 and frames 60. "255,0,0" instead needs three more lines, "2",
      // "5" and "60", so the number of lines consumed differs between the two forms.
      if (split.Length > 3) {
        updateEvery = split[3].AsInt();
      }
      else {
        updateEvery = re.ReadLine().AsInt();
      }

      // updateBy is read before frames, and the constructor takes frames first, so the script
      // order and the argument order differ.
      var updateBy = re.ReadLine().AsInt();
      var frames = re.ReadLine().AsInt();

      var col = new Color(red, green, blue);
      GameEvent fadeEvent = new FadeScreenToColorEvent(create.CurrentEventQueue, frames, col, updateEvery, updateBy);
      fadeEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(fadeEvent);
    }

    void CreateFlashScreen(EventCreationCache create, EventStringReader re) {
      // Duration and interval are parsed as floats, not as frame counts. The colour is fixed to
      // white here.
      var duration = re.ReadLine().AsFloat();
      var interval = re.ReadLine().AsFloat();
      GameEvent flashEvent = new FlashScreenEvent(create.CurrentEventQueue, duration, interval, Color.White);
      flashEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(flashEvent);
    }

    void CreateFlashScreenColor(EventCreationCache create, EventStringReader re) {
      var duration = re.ReadLine().AsFloat();
      var interval = re.ReadLine().AsFloat();
      // The colour comes on a third line in the same "r,g,b" form as the backbuffer colour, with
      // the same three-field requirement.
      var colorSplit = re.ReadLine().Split(',');
      var red = colorSplit[0].AsInt();
      var green = colorSplit[1].AsInt();
      var blue = colorSplit[2].AsInt();
      Color color = new Color(red, green, blue);
      GameEvent flashEvent = new FlashScreenEvent(create.CurrentEventQueue, duration, interval, color);
      flashEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(flashEvent);
    }
    #endregion

    #region Game

    /// <summary>
    /// Consumes no line and adds no event, so an End command leaves the queue unchanged.
    /// </summary>
    void CreateEnd(EventCreationCache create, EventStringReader re) {
    }

    #endregion

    #region Visuals

    void CreateCreateEffect(EventCreationCache create, EventStringReader re) {
      var line = re.ReadLine();
      // The whole line goes to GetParameters, and its two out values are passed unchanged to
      // CreateEffectEvent.
      GetParameters(line, out var name, out var parameters);
      GameEvent createEffectEvent = new CreateEffectEvent(create.CurrentEventQueue, name, parameters);
      createEffectEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(createEffectEvent);
    }

    #endregion

    #region Misc

    void CreateSetCheckpoint(EventCreationCache create, EventStringReader re) {
      // Takes no arguments and uses the queue-only constructor, unlike CreateCheckpointPos, which
      // supplies coordinates.
      GameEvent setCheckpoint = new SetCheckPointEvent(create.CurrentEventQueue);
      setCheckpoint.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(setCheckpoint);
    }

    void CreateBackupCheckpoint(EventCreationCache create, EventStringReader re) {
      var location = re.ReadLine();
      // Only the object name is trimmed; the location line is passed with any surrounding
      // whitespace intact.
      var objectName = re.ReadLine().Trim();
      var xOffset = re.ReadLine().AsInt();
      var yOffset = re.ReadLine().AsInt();
      GameEvent backup = new SetBackupCheckpointEvent(create.CurrentEventQueue, location, objectName, xOffset, yOffset);
      backup.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(backup);
    }

    void CreateCheckpointPos(EventCreationCache create, EventStringReader re) {
      // x is parsed before y, and each ParsePosition call takes whatever lines it needs from the
      // reader, so the y expression starts right after the x expression's lines.
      PositionExpression x = ParsePosition(re);
      PositionExpression y = ParsePosition(re);
      GameEvent checkpointPos = new SetCheckPointEvent(create.CurrentEventQueue, x, y);
      checkpointPos.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(checkpointPos);
    }

    void CreateEnableP2Movement(EventCreationCache create, EventStringReader re) {
      // The true/false flag is the only difference between the enable and disable creators.
      GameEvent p2Enabled = new ControlSecondPlayerMovement(create.CurrentEventQueue, true);
      p2Enabled.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(p2Enabled);
    }

    void CreateDisableP2Movement(EventCreationCache create, EventStringReader re) {
      GameEvent p2Disable = new ControlSecondPlayerMovement(create.CurrentEventQueue, false);
      p2Disable.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(p2Disable);
    }

    void CreatePlaceNpc(EventCreationCache create, EventStringReader re) {
      // The sprite name is read raw, without trimming, before the two position expressions.
      string name = re.ReadLine();
      var npcx = ParsePosition(re);
      var npcy = ParsePosition(re);
      GameEvent placeNPC = new PlaceSprite(create.CurrentEventQueue, name, npcx, npcy);
      placeNPC.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(placeNPC);
    }

    void CreateResizeRoom(EventCreationCache create, EventStringReader re) {
      var steps = re.ReadLine().AsInt();
      // The four comma fields are taken in the order top, bottom, left, right; a line with fewer
      // than four fields throws IndexOutOfRangeException.
      var split = re.ReadLine().Split(',');
      int top = split[0].AsInt();
      int bottom = split[1].AsInt();
      int left = split[2].AsInt();
      int right = split[3].AsInt();
      GameEvent resizeRoom = new ResizeRoomEvent(create.CurrentEventQueue, steps, top, bottom, left, right);
      resizeRoom.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(resizeRoom);
    }

    void CreateSetRoomZoom(EventCreationCache create, EventStringReader re) {
      int steps = re.ReadLine().AsInt();
      // The script gives zoom as a whole percentage, so "150" becomes 1.5f and "100" becomes 1.0f.
      float zoom = re.ReadLine().AsInt() / 100f;
      GameEvent sRZoom = new SetRoomZoomEvent(create.CurrentEventQueue, steps, zoom);
      sRZoom.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(sRZoom);
    }

    void CreateSetRoomPriority(EventCreationCache create, EventStringReader re) {
      int steps = re.ReadLine().AsInt();
      // Steps come before priority in the script, matching the constructor order.
      int priority = re.ReadLine().AsInt();
      GameEvent sRPriority = new SetRoomPriorityEvent(create.CurrentEventQueue, steps, priority);
      sRPriority.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(sRPriority);
    }

    void CreateEmoteSelector(EventCreationCache create, EventStringReader re) {
      var speakerName = re.ReadLine();
      // Both the speaker and the emote lines are passed untrimmed.
      var emote = re.ReadLine();

      GameEvent eE = new CreateEmoteEvent(create.CurrentEventQueue, speakerName, emote);
      eE.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(eE);
    }

    void CreateAbyssDeath(EventCreationCache create, EventStringReader re) {
      GameEvent aB = new AbyssDeathEvent(create.CurrentEventQueue);
      aB.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(aB);
    }

    void CreateMusicVolumeTarget(EventCreationCache create, EventStringReader re) {
      // The target volume is read first, then the time, both as floats.
      float musicVolumeTarget = re.ReadLine().AsFloat();
      float time = re.ReadLine().AsFloat();
      GameEvent musicEvent = new MusicVolumeTargetEvent(create.CurrentEventQueue, musicVolumeTarget, time);
      musicEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(musicEvent);
    }
    #endregion

    #region Skipping

    void CreateFastForwardDisableEvent(EventCreationCache create, EventStringReader re) {
      // Passes false here and true in the enable variant; no script line is read by either.
      GameEvent forwardEvent = new FastForwardEvent(create.CurrentEventQueue, false);
      forwardEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(forwardEvent);
    }

    void CreateFastForwardEnableEvent(EventCreationCache create, EventStringReader re) {
      GameEvent forwardEvent = new FastForwardEvent(create.CurrentEventQueue, true);
      forwardEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(forwardEvent);
    }

    void CreateShowSkipPrompts(EventCreationCache create, EventStringReader re) {
      string title = re.ReadLine();
      GameEvent showPromptEvent = new ShowSkipPromptEvent(create.CurrentEventQueue, title);
      showPromptEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(showPromptEvent);
    }

    void CreateSkipCheck(EventCreationCache create, EventStringReader re) {
      // The flag line comes before the label line; both are passed as raw strings.
      string skipFlag = re.ReadLine();
      string skipLabel = re.ReadLine();
      GameEvent skipCheckEvent = new CheckSkipFlagEvent(create.CurrentEventQueue, skipFlag, skipLabel);
      skipCheckEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(skipCheckEvent);
    }

    #endregion



    void LoseHatEvent(EventCreationCache create, EventStringReader re)
    {
      // The type is qualified with its namespace because the unqualified name LoseHatEvent inside
      // this class resolves to this method rather than the event class.
      GameEvent eventLoseHat = new EventClasses.LoseHatEvent(create.CurrentEventQueue);
      eventLoseHat.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(eventLoseHat);
    }

    void CreateShortVersionEvent(EventCreationCache create, EventStringReader re)
    {
      // Enqueues a label event under the fixed name "short version label".
      GameEvent gotoLabel = new EventLabel(create.CurrentEventQueue, "short version label");
      gotoLabel.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(gotoLabel);

      // The flag is set on the queue while it is being built, not when the label event runs.
      create.CurrentEventQueue.HasShortVersion = true;
    }

    void CreateIfHappenedThisSession(EventCreationCache create, EventStringReader re) {
      // The event name line is read before the target label line.
      string eventName = re.ReadLine();
      string targetLabel = re.ReadLine();
      GameEvent eventCheckShowFriend = new CheckHappenedThisSession(create.CurrentEventQueue, eventName, targetLabel);
      eventCheckShowFriend.onFinish += create.CurrentEventQueue.AddNextEvent;
      create.CurrentEventQueue.Enqueue(eventCheckShowFriend);
    }

    void ThrowErrorMessage(EventStringReader re, string currentLine, string currentEvent) {
      // The reader's OldIncorrectLineNumber is put into the message as it stands, with no
      // adjustment.
      var lineNumber = re.OldIncorrectLineNumber;
      // This method never returns normally. For example, currentLine "Foo" in event "Intro" yields
      // "The event Foo at line number N in the event Intro does not exist".
      throw new ArgumentException("The event " + currentLine + " at line number " + lineNumber + " in the event " + currentEvent + " does not exist");
    }
  }
}
