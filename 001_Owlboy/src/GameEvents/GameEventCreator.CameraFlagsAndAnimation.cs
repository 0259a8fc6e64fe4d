/*
 * Builds queued game events from a line-based script, one private Create method per kind of
 * instruction, covering camera moves, jumps and flag checks, party and stat changes, sprite
 * movement and animation, emotion-selector dialogue, waits, save and load, and layer tints. Each
 * method reads its argument lines from the EventStringReader in a fixed order, converts them with
 * int.Parse, Parse.AsInt, Parse.AsFloat or ParsePosition, constructs the event against
 * create.CurrentEventQueue, subscribes that queue's AddNextEvent to the event's onFinish, and
 * enqueues it. The shared state is the cache's current queue and the pause and number regexes it
 * holds. Since reads are purely positional, a missing or extra argument line shifts every later
 * value and usually ends in a parse exception.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GamedevUtility;

using Owlboy.GameEvents.EventClasses;

using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Translates a string of event instructions into a series of event objects. 
/// </summary>
namespace Owlboy.GameEvents
{
    public partial class GameEventCreator
    {
		//Overhead event funtions.

        #region CameraStuff

        private void CreateFixCamera(EventCreationCache create, EventStringReader re)
        {
            // Takes a single argument line and passes it to the event as read, with no trimming or
            // checks.
            string target = re.ReadLine();
            GameEvent eventObject = new FixCameraEvent(create.CurrentEventQueue, target);
            // The handler is attached before the event is queued; without this subscription
            // nothing in this file would call AddNextEvent when the event finishes.
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateFocusPos(EventCreationCache create, EventStringReader re)
        {
            // X and Y come from two consecutive lines, each given to the string overload of
            // ParsePosition, so this form always consumes exactly two lines, unlike the reader
            // overload used by the sprite-position methods further down.
            PositionExpression x = GameEventCreator.ParsePosition(re.ReadLine());
            PositionExpression y = GameEventCreator.ParsePosition(re.ReadLine());
            GameEvent eventObject = new FocusCameraPosEvent(create.CurrentEventQueue, x, y);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateFocusPosSprite(EventCreationCache create, EventStringReader re)
        {
            // Sprite name first, then x and y on the next two lines, read with Parse.AsInt rather
            // than ParsePosition, so these are plain integers handed to the event.
            string s = re.ReadLine();
            int x = Parse.AsInt(re.ReadLine());
            int y = Parse.AsInt(re.ReadLine());
            GameEvent eventObject = new FocusCameraSpritePosEvent(create.CurrentEventQueue, s, x, y);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateLockCameraX(EventCreationCache create, EventStringReader re)
        {
            // Reads no lines; both flags are true here, and the Y variant below differs only in
            // its first argument being false.
            GameEvent eventObject = new LockCamera(create.CurrentEventQueue, true, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateLockCameraY(EventCreationCache create, EventStringReader re)
        {
            // Reads no lines; same event type as the X variant with false as its first argument.
            GameEvent eventObject = new LockCamera(create.CurrentEventQueue, false, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateEaseCamera(EventCreationCache create, EventStringReader re)
        {
            // Target name, then an ease value read as a float; swapping the two lines would feed
            // the name to the float parser.
            string target = re.ReadLine();
            float easeValue = Parse.AsFloat(re.ReadLine());
            GameEvent eventObject = new EaseCameraToSprite(create.CurrentEventQueue, target, easeValue);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateIgnoreRooms(EventCreationCache create, EventStringReader re)
        {
            // Only the exact integer 1 turns tape mode on: "0", "2" or "-1" all give false, while
            // text that is not an integer makes int.Parse throw FormatException and aborts
            // creating this event.
            bool tapeMode = int.Parse(re.ReadLine()) == 1;
            GameEvent eventObject = new CameraIgnoreRoomEvent(create.CurrentEventQueue, tapeMode);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        #endregion

        //Control event funtions.
        #region JumpStuff

        private void CreateGoto(EventCreationCache create, EventStringReader re)
        {
            // The label name is stored as read; this method does not look for a matching label.
            string label = re.ReadLine();
            GameEvent eventObject = new GoToLine(create.CurrentEventQueue, label);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);			
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateLabel(EventCreationCache create, EventStringReader re)
        {
            // The name is passed as read; the goto, flag-check, switch and bottom and gunner
            // checks in this file all refer to labels by such strings.
            string name = re.ReadLine();
            GameEvent eventObject = new EventLabel(create.CurrentEventQueue, name);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateQuitGame(EventCreationCache create, EventStringReader re)
        {
            // Takes no argument lines.
            GameEvent eventObject = new QuitGameEvent(create.CurrentEventQueue);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateEndEvent(EventCreationCache create, EventStringReader re)
        {
            // Takes no argument lines, but like every other event here it still gets the
            // AddNextEvent handler.
            GameEvent eventObject = new EndEvent(create.CurrentEventQueue);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateCheckFlag(EventCreationCache create, EventStringReader re)
        {

            // Three lines in order: flag name, integer value, label. The final false is the only
            // difference from CreateIfFlag, which reads the same three lines and passes true.
            string target = re.ReadLine();
            int value = int.Parse(re.ReadLine());
            string label = re.ReadLine();
            GameEvent eventObject = new CheckFlag(create.CurrentEventQueue, target, value, label, false);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateQuitIfFlag(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            // Flag name, then an integer value; int.Parse throws on anything that is not an
            // integer, a blank line included.
            int value = int.Parse(re.ReadLine());

            GameEvent eventObject = new QuitOnFlagEvent(create.CurrentEventQueue, target, value);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateContinueOnFlag(EventCreationCache create, EventStringReader re)
        {
            string flag = re.ReadLine();
            // Same two-line layout as CreateQuitIfFlag, handed to a different event type.
            int val = int.Parse(re.ReadLine());

            GameEvent eventObject = new ContinueOnFlagEvent(create.CurrentEventQueue, flag, val);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateIfFlag(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            int value = int.Parse(re.ReadLine());
            string label = re.ReadLine();
            // Identical reads to CreateCheckFlag; the true passed last is all that selects
            // CheckFlag's other mode.
            GameEvent eventObject = new CheckFlag(create.CurrentEventQueue, target, value, label, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateSwitchFlag(EventCreationCache create, EventStringReader re)
        {
            // The first line is the flag name; every following line up to the start of the next
            // event is one case of the form value,label.
            string flag = re.ReadLine();

            Dictionary<int, string> labels = new Dictionary<int, string>();
         
            
            // Peeking instead of reading leaves the line that ends the cases unconsumed, so the
            // next event's own line stays in the reader for whatever reads after this method.
            string currentLine = re.PeekLine();
            while (!IsNewEvent(currentLine))
            {
                // Example: the line "2,afterFight" adds key 2 with label "afterFight". A line
                // without a comma makes condition[1] throw IndexOutOfRangeException, and anything
                // after a second comma is dropped because only the first two parts are used.
                string[] condition = re.ReadLine().Split(',');
                int val = Parse.AsInt(condition[0]);
                string label = condition[1];
                // Dictionary.Add throws ArgumentException on a repeated value, so each flag value
                // may appear in only one case; if the first peeked line already starts a new
                // event, the dictionary stays empty.
                labels.Add(val, label);
                currentLine = re.PeekLine();
            }
             
              
            
            
            GameEvent eventObject = new SwitchFlagEvent(create.CurrentEventQueue, flag, labels);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateCheckBottom(EventCreationCache create, EventStringReader re)
        {
            // Target, then label; CreateCheckHeroHoldsGunner below reads the same two-line layout
            // for a different event.
            string target = re.ReadLine();
            string label = re.ReadLine();
            GameEvent eventObject = new CheckBottomEvent(create.CurrentEventQueue, target, label);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateCheckHeroHoldsGunner(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            string label = re.ReadLine();
            GameEvent eventObject = new CheckGunnerHeld(create.CurrentEventQueue, target, label);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateGunnerCheck(EventCreationCache create, EventStringReader re)
        {
   

            string[] lines = new string[3 + 1];//enough space for 3 options plus one bool.

            //The bool.
            lines[0] = re.ReadLine();
            //And 3 options
            lines[1] = re.ReadLine();
            lines[2] = re.ReadLine();
            lines[3] = re.ReadLine();



            // The four lines go to the event as raw strings in the order read, so the bool line
            // stays at index 0 and the options at 1 to 3; nothing is parsed here.
            GameEvent eventObject = new CheckGunner(create.CurrentEventQueue, lines);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        #endregion

        //Party-system functions

        #region GunnerStuff

        private void CreateChangeGunner(EventCreationCache create, EventStringReader re)
        {
            // Turns the gunner name on this line into the integer the event takes.
            string targetName = re.ReadLine();
            int targetVal = 0;    //Defaults to Mechanic.
            // The switch compares strings exactly and case-sensitively, so "mechanic" or a name
            // with a trailing space matches no case and keeps the default 0, the same value the
            // first case sets; "Spiderguy", for example, gives 2.
            switch (targetName)
            {
                case "Mechanic":
                    targetVal = 0;
                    break;
                case "Alphonse":
                    targetVal = 1;
                    break;
                case "Spiderguy":
                    targetVal = 2;
                    break;
                case "Kernelle":
                    targetVal = 3;
                    break;
            }
            GameEvent eventObject = new ChangeGunnerEvent(create.CurrentEventQueue, targetVal);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateSetSteamStat(EventCreationCache create, EventStringReader re)
        {
            // Stat name, achievement name, then an integer target on the third line; the trailing
            // false is the only difference from CreateSetSteamStatNoIndicator, which passes true.
            string statName = re.ReadLine();
            string achievementName = re.ReadLine();
            int statTarget = Parse.AsInt(re.ReadLine());
            GameEvent eventObject = new SetSteamStat(create.CurrentEventQueue, statName, achievementName, statTarget, false);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateSetSteamStatNoIndicator(EventCreationCache create, EventStringReader re)
        {
            string statName = re.ReadLine();
            string achievementName = re.ReadLine();
            int statTarget = Parse.AsInt(re.ReadLine());
            GameEvent eventObject = new SetSteamStat(create.CurrentEventQueue, statName, achievementName, statTarget, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateUnlockSteamAchievement(EventCreationCache create, EventStringReader re)
        {
            // One line, the achievement name, passed as read.
            string achievementName = re.ReadLine();
            GameEvent eventObject = new UnlockSteamAchievement(create.CurrentEventQueue, achievementName);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        #endregion

      
        //Flag-setting functions

        private void CreateTemporaryFlag(EventCreationCache create, EventStringReader re)
        {
            // One instruction queues two events: a SetFlag with the value read, then a
            // DeferSetFlag with -1 on the same flag.
            string target = re.ReadLine();
            int val = Parse.AsInt(re.ReadLine());
            GameEvent eventObject = new SetFlag(create.CurrentEventQueue, target, val);
            GameEvent eventObject2 = new DeferSetFlag(create.CurrentEventQueue, target, -1);
            // Both events get the AddNextEvent handler and are enqueued in this order, so the
            // queue reaches the SetFlag first and the DeferSetFlag after it. Example: lines
            // "doorOpen" and "1" queue SetFlag(doorOpen, 1) then DeferSetFlag(doorOpen, -1).
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
            eventObject2.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject2);
        }

        private void CreateDeferSetFlag(EventCreationCache create, EventStringReader re)
        {
            // Same two-line layout as CreateSetFlag, but read through Parse.AsInt and wrapped in a
            // DeferSetFlag.
            string target = re.ReadLine();
            int val = Parse.AsInt(re.ReadLine());
            GameEvent eventObject = new DeferSetFlag(create.CurrentEventQueue, target, val);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateSetFlag(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            // Uses int.Parse, unlike the Parse.AsInt of the temporary and deferred variants, so
            // non-integer text throws FormatException.
            int value = int.Parse(re.ReadLine());
            GameEvent eventObject = new SetFlag(create.CurrentEventQueue, target, value);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateAddToFlag(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            int value = int.Parse(re.ReadLine());
            // Reads the same two lines as CreateSetFlag; the extra true is the only thing that
            // separates adding to a flag from setting it.
            GameEvent eventObject = new SetFlag(create.CurrentEventQueue, target, value, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        #region SpriteManipulation

        private void CreateSetNpcPosition(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            // Unlike CreateFocusPos, the coordinates come from the reader overload of
            // ParsePosition, which is handed the reader itself, so how many lines each coordinate
            // consumes is decided there.
            PositionExpression x = GameEventCreator.ParsePosition(re);
            PositionExpression y = GameEventCreator.ParsePosition(re);
            GameEvent eventObject = new MoveSprite(create.CurrentEventQueue, target, x, y);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateSetNpcDimensions(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            // Width, then height, both through int.Parse.
            int w = int.Parse(re.ReadLine());
            int h = int.Parse(re.ReadLine());
            GameEvent eventObject = new SetDimensions(create.CurrentEventQueue, target, w, h);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }
        private void CreateSetHeroPosition(EventCreationCache create, EventStringReader re)
        {
            PositionExpression x = GameEventCreator.ParsePosition(re);
            PositionExpression y = GameEventCreator.ParsePosition(re);
            // Same coordinate parsing as CreateSetNpcPosition, with the sprite fixed to "hero" so
            // no name line is read.
            GameEvent eventObject = new MoveSprite(create.CurrentEventQueue, "hero", x, y);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);

        }


        private void CreateSetAnimation(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            string value = re.ReadLine();

            // The second line may be an animation number or a name. Any text int.TryParse accepts,
            // "-2" included, goes to the integer constructor; anything else, such as "walk", goes
            // to the name constructor with an extra -1. Both branches enqueue the same way.
            if (int.TryParse(value, out int val)) {

                
                GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, target, val, true);
                eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(eventObject);
            }
            else  {
                
                GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, target, value, true, -1);
                eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(eventObject);
            }

           
        }

        private void CreatePlayAnimation(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            int animVal = int.Parse(re.ReadLine());
            // Only an integer animation is accepted here, since int.Parse throws on a name; the
            // remaining arguments 0, true and -1 are fixed by this method.
            GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, target, animVal, true, 0, true, -1);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreatePlayAnimationFromFrame(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            string val = re.ReadLine();
            // Three lines: target, animation as number or name, then frame number. The frame line
            // is read before the branch, so it is consumed whichever constructor is chosen.
            int frameNum = Parse.AsInt(re.ReadLine());

            
            if (int.TryParse(val, out int animVal))
            {
                GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, target, animVal, true, frameNum, true, -1);
                eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(eventObject);
            }
            else
            {
                
                GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, target, val, true, frameNum, true, -1);
                eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(eventObject);
            }

            
        }

        private void CreateHeroAnimation(EventCreationCache create, EventStringReader re)
        {
            string val = re.ReadLine();

            
            // Same number-or-name split as CreateSetAnimation, with the target fixed to "hero".
            if (int.TryParse(val, out int intVal))
            {
                GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, "hero", intVal, true);
                eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(eventObject);
            }
            else
            {
                GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, "hero", val, true, -1);
                eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(eventObject);
            }


        }
        private void CreateHeroAnimationAndWait(EventCreationCache create, EventStringReader re)
        {
            string val = re.ReadLine();

            
            if (int.TryParse(val, out int intVal))
            {
                // Passes false where CreateHeroAnimation passes true, then sets Wait; the variable
                // is typed as ChangeSpriteAnimation rather than GameEvent so Wait can be set
                // before the event is subscribed and enqueued.
                ChangeSpriteAnimation cSA = new ChangeSpriteAnimation(create.CurrentEventQueue, "hero", intVal, false);
                cSA.Wait = true;
                cSA.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(cSA);
            }
            else
            {
                ChangeSpriteAnimation cSA = new ChangeSpriteAnimation(create.CurrentEventQueue, "hero", val, false, -1);
                cSA.Wait = true;
                cSA.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
                create.CurrentEventQueue.Enqueue(cSA);
            }


        }

        private void CreateSetShadow(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            // Only the exact string "1" turns the shadow on; unlike the int.Parse checks
            // elsewhere, any other text, "01" or " 1" included, gives false without throwing.
            bool val = re.ReadLine() == "1";
            CrateSetShadowEvent css = new CrateSetShadowEvent(create.CurrentEventQueue, target, val);
            css.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(css);
        }

        private void CreateHeroIdle(EventCreationCache create, EventStringReader re)
        {
            // Reads no lines; every argument is fixed here.
            GameEvent eventObject = new ChangeSpriteAnimation(create.CurrentEventQueue, "hero", 0, false, 2, false, -1);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateGunnerIdle(EventCreationCache create, EventStringReader re)
        {
            GameEvent eventObject = new GunnerIdle(create.CurrentEventQueue);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateHeroGainItem(EventCreationCache create, EventStringReader re)
        {
            // One line, the item name, passed as read; the Buccanary variant below reads the same
            // line for a different event.
            string itemName = re.ReadLine();
            GameEvent eventObject = new HeroGainItem(create.CurrentEventQueue, itemName);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateHeroGainItemFromBuccanary(EventCreationCache create, EventStringReader re)
        {
            string itemName = re.ReadLine();
            GameEvent eventObject = new HeroGainItemFromBuccanary(create.CurrentEventQueue, itemName);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateEmotionSelector(EventCreationCache create, EventStringReader re)
        {
            // Five lines in this order: image handle, text, two voice lines and a font.
            string imageHandle = re.ReadLine();
            string text = re.ReadLine();
            string voice1 = re.ReadLine();
            string voice2 = re.ReadLine();
            string font = re.ReadLine();
            // Line breaks are written as <nl> in the script and become real newlines before the
            // pause tags are located, so each newline counts as one character in the pause indices
            // below.
            text = text.Replace("<nl>", "\n");

            Dictionary<int, int> pauses = new Dictionary<int, int>();

            {
                // Each pass finds the first pause tag, records its start index and the number in
                // it, then removes only that tag, since Replace is given a count of 1. Each index
                // is therefore a position in the text with earlier tags already gone, so two tags
                // standing right next to each other report the same index and Add throws on the
                // duplicate key.
                while (create.PauseRegEx.IsMatch(text))
                {
                    Match match = create.PauseRegEx.Match(text);
                    int index = match.Index;
                    // The delay is the digits NumRegEx finds inside the matched tag; if it finds
                    // none, int.Parse fails on the match value.
                    int time = int.Parse(create.NumRegEx.Match(match.Value).Value);
                    pauses.Add(index, time);
                    text = create.PauseRegEx.Replace(text, "", 1);
                }
            }
            // Long pauses are pulled out only after all short-pause tags are gone, using the same
            // one-at-a-time removal, so their indices count neither kind of removed tag, while the
            // short-pause indices were taken with the long-pause tags still in the text.
            Dictionary<int, int> longPauses = new Dictionary<int, int>();
            {
                while (create.LongPauseRegEx.IsMatch(text))
                {
                    Match match = create.LongPauseRegEx.Match(text);
                    int index = match.Index;
                    int time = int.Parse(create.NumRegEx.Match(match.Value).Value);
                    longPauses.Add(index, time);
                    text = create.LongPauseRegEx.Replace(text, "", 1);
                }

            }
            // The cleaned text, both index-to-time maps and the five lines read go to the
            // voice-and-font constructor of EmotionSelectorEvent.
            GameEvent eventObject = new EmotionSelectorEvent(create.CurrentEventQueue, imageHandle, text, pauses, longPauses, voice1, voice2, font);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        /// <summary>
        /// Reads the handle, the text and an option count N, then N option texts followed by N
        /// animation lines, all texts before all animations. With N = 2 the lines text1, text2,
        /// anim1, anim2 give optionsText {text1, text2} and optionsAnims {anim1, anim2}. N = 0
        /// reads no option lines; a negative N makes the array allocation throw.
        /// </summary>
        [DialogueEvent(-1, 1, 1, new string[] { ">> custom emotion selector" })]
        private void CreateCustomEmotionSelector(EventCreationCache create, EventStringReader re)
        {
            string imageHandle = re.ReadLine();
            string text = re.ReadLine();
            int numOptions = int.Parse(re.ReadLine());

            String[] optionsText = new String[numOptions];
            String[] optionsAnims = new String[numOptions];
            for (int n = 0; n < numOptions; n++)
                optionsText[n] = re.ReadLine();

            for (int n = 0; n < numOptions; n++)
                optionsAnims[n] = re.ReadLine();

            // Newline and pause handling repeats CreateEmotionSelector step for step, so the same
            // index rules apply; only the options-array constructor at the end differs.
            text = text.Replace("<nl>", "\n");

            Dictionary<int, int> pauses = new Dictionary<int, int>();

            {
                while (create.PauseRegEx.IsMatch(text))
                {
                    Match match = create.PauseRegEx.Match(text);
                    int index = match.Index;
                    int time = int.Parse(create.NumRegEx.Match(match.Value).Value);
                    pauses.Add(index, time);
                    text = create.PauseRegEx.Replace(text, "", 1);
                }
            }
            Dictionary<int, int> longPauses = new Dictionary<int, int>();
            {
                while (create.LongPauseRegEx.IsMatch(text))
                {
                    Match match = create.LongPauseRegEx.Match(text);
                    int index = match.Index;
                    int time = int.Parse(create.NumRegEx.Match(match.Value).Value);
                    longPauses.Add(index, time);
                    text = create.LongPauseRegEx.Replace(text, "", 1);
                }

            }

            GameEvent eventObject = new EmotionSelectorEvent(create.CurrentEventQueue, imageHandle, text, pauses, longPauses, optionsText, optionsAnims);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreatePlayerHover(EventCreationCache create, EventStringReader re)
        {
            // Reads no lines; CreateHeroStartFlight below builds the same event with true instead
            // of false.
            GameEvent eventObject = new HeroHoverEvent(create.CurrentEventQueue, false);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }
        private void CreateHeroStartFlight(EventCreationCache create, EventStringReader re)
        {
            GameEvent eventObject = new HeroHoverEvent(create.CurrentEventQueue, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateHeroJump(EventCreationCache create, EventStringReader re)
        {
            // Height is read as a float and passed with false; CreateHeroJumpAndFly passes true.
            float height = Parse.AsFloat(re.ReadLine());
            GameEvent eventObject = new HeroJumpEvent(create.CurrentEventQueue, "hero", height, false);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateHeroJumpAndFly(EventCreationCache create, EventStringReader re)
        {
            // Height here goes through int.Parse, so a decimal such as "2.5" throws
            // FormatException, though the plain jump reads its height as a float.
            int height = int.Parse(re.ReadLine());
            GameEvent eventObject = new HeroJumpEvent(create.CurrentEventQueue, "hero", height, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }




        #endregion

        #region WaitForFunctions


        private void CreateWait(EventCreationCache create, EventStringReader re)
        {
            // Frame count through int.Parse; false here and true in CreateWaitCanSkip is the only
            // difference between the two.
            int frames = int.Parse(re.ReadLine());
            GameEvent eventObject = new WaitForTicksEvent(create.CurrentEventQueue, frames, false);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateWaitCanSkip(EventCreationCache create, EventStringReader re)
        {
            int frames = int.Parse(re.ReadLine());
            GameEvent eventObject = new WaitForTicksEvent(create.CurrentEventQueue, frames, true);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateWaitCanSkipAnyButton(EventCreationCache create, EventStringReader re)
        {
            // One integer line through int.Parse, handed to WaitForTicksAnyPress.
            int val = int.Parse(re.ReadLine());
            GameEvent eventObject = new WaitForTicksAnyPress(create.CurrentEventQueue, val);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }
        #endregion

        private void CreateSaveGame(EventCreationCache create, EventStringReader re)
        {
           
            // One line naming a label, passed as read to the save event.
            string loadLabel = re.ReadLine();

            GameEvent eventObject = new SaveGameEvent(create.CurrentEventQueue, loadLabel);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateLoadGame(EventCreationCache create, EventStringReader re)
        {
          
            // Reads no lines.
            GameEvent eventObject = new LoadGameEvent(create.CurrentEventQueue);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        // Visuals

        private void CreateSetLayerShader(EventCreationCache create, EventStringReader re)
        {
            string target = re.ReadLine();
            // Target first, then an integer through Parse.AsInt.
            int val = Parse.AsInt(re.ReadLine());
           
            GameEvent eventObject = new SetLayerShader(create.CurrentEventQueue, target, val);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateSetDayTime(EventCreationCache create, EventStringReader re)
        {
            // One integer line through int.Parse.
            int val = int.Parse(re.ReadLine());
            GameEvent eventObject = new SetDayTime(create.CurrentEventQueue, val);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateTintLayers(EventCreationCache create, EventStringReader re)
        {
            // Layer indices come either as one range line or as a run of single-index lines, and
            // the list ends at the first line that holds a comma, which is read as the R,G,B
            // colour.
            List<int> targets = new List<int>();
            string layerConcerningLine = re.ReadLine();
            bool rangeMode = false;
            // A line with exactly one colon is a range: "2:5" adds 2, 3, 4 and 5, inclusive at
            // both ends, while "5:2" adds nothing because the loop never runs. After a range the
            // next line is taken straight as the colour.
            if (layerConcerningLine.Split(":".ToCharArray()).Length == 2)
            {
                rangeMode = true;
                string[] bounds = layerConcerningLine.Split(":".ToCharArray());
                int start = int.Parse(bounds[0]);
                int stop = int.Parse(bounds[1]);
                for (int n = start; n <= stop; n++)
                {
                    targets.Add(n);
                    
                }

                layerConcerningLine = re.ReadLine();
            }

            // Skipped in range mode. Otherwise each line without a comma is parsed as one layer
            // index and the next line read, so "3", "7", "255,128,0" gives targets 3 and 7; a
            // non-numeric line without a comma makes int.Parse throw.
            while (layerConcerningLine.Split(",".ToCharArray()).Length == 1 && !rangeMode)
            {
                targets.Add(int.Parse(layerConcerningLine));
                layerConcerningLine = re.ReadLine();
            }

            // If the first line already held a comma, no layers were collected and an empty array
            // is passed. Only the first three parts are used; fewer than three makes the indexing
            // throw IndexOutOfRangeException.
            string[] colories = layerConcerningLine.Split(",".ToCharArray());
            Microsoft.Xna.Framework.Color color = new Microsoft.Xna.Framework.Color(int.Parse(colories[0]), int.Parse(colories[1]), int.Parse(colories[2]));

            GameEvent eventObject = new ChangeLayerTint(create.CurrentEventQueue, color, targets.ToArray());
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateTintLayersSlow(EventCreationCache create, EventStringReader re)
        {
            // Parsing is the same as in CreateTintLayers step for step; the only difference is the
            // extra true passed to ChangeLayerTint.
            List<int> targets = new List<int>();
            string layerConcerningLine = re.ReadLine();
            bool rangeMode = false;
            if (layerConcerningLine.Split(":".ToCharArray()).Length == 2)
            {
                rangeMode = true;
                string[] bounds = layerConcerningLine.Split(":".ToCharArray());
                int start = int.Parse(bounds[0]);
                int stop = int.Parse(bounds[1]);
                for (int n = start; n <= stop; n++)
                {
                    targets.Add(n);

                }

                layerConcerningLine = re.ReadLine();
            }
            while (layerConcerningLine.Split(",".ToCharArray()).Length == 1 && !rangeMode)
            {
                targets.Add(int.Parse(layerConcerningLine));
                layerConcerningLine = re.ReadLine();
            }
            string[] colories = layerConcerningLine.Split(",".ToCharArray());
            Microsoft.Xna.Framework.Color color = new Microsoft.Xna.Framework.Color(int.Parse(colories[0]), int.Parse(colories[1]), int.Parse(colories[2]));

            GameEvent eventObject = new ChangeLayerTint(create.CurrentEventQueue, color, true, targets.ToArray());
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }

        private void CreateTintAllLayersSlow(EventCreationCache create, EventStringReader re)
        {
            List<Microsoft.Xna.Framework.Color> tints = new List<Microsoft.Xna.Framework.Color>();


            // Collects one colour per line for as long as lines split into exactly three
            // comma-separated parts.
            string[] colories = re.ReadLine().Split(",".ToCharArray());
    
            
            // The first line must be a colour, so anything else throws at once instead of yielding
            // an empty list.
            if (colories.Length != 3) throw new Exception("Colors come in three components, separated by a comma.");

            // The line that ends the loop is read with ReadLine, not peeked, so it is consumed
            // here and never reaches whatever reads next. Example: "10,20,30", "40,50,60", "end"
            // yields two tints and consumes "end"; a four-part line ends the loop the same way.
            while(colories.Length == 3)
            {
                tints.Add(new Microsoft.Xna.Framework.Color(int.Parse(colories[0]), int.Parse(colories[1]), int.Parse(colories[2])));
                colories = re.ReadLine().Split(",".ToCharArray());
            }

            // Colours are passed in the order their lines appeared; no layer indices are read,
            // since this form names no layers at all.
            GameEvent eventObject = new ChangeLayerTint(create.CurrentEventQueue, tints.ToArray(), false);
            eventObject.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(eventObject);
        }
    }
}
