/*
 * Turns script commands into GameEvent objects on the current event queue: speech bubbles, bubble
 * configuration, player and enemy movement, gravity, teleporting and camera focus. Each Create
 * method reads its arguments line by line from the EventStringReader in a fixed order and builds
 * one event, or a short run of them. Before enqueueing an event, it subscribes the queue's
 * AddNextEvent to that event's onFinish. Speech text usually goes through ReplaceText and then
 * ParseSpeech, which can rewrite the text by ref and fills the pause dictionary and index list
 * handed to ShowSpeechBubble. The configuration commands enqueue nothing; they store a
 * SpeechBubbleConfigOverride on create.configOverride, on the cache shared with later commands,
 * while bubble builders take their settings from create.GetConfig().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Owlboy.GameEvents.EventClasses;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;

namespace Owlboy.GameEvents
{
    public partial class GameEventCreator
    {

        /// <summary>
        /// Expects four lines in this order: sprite name, speech text, talk speed as an integer,
        /// and a colour name. Int32.Parse throws FormatException if the third line is not a whole
        /// number.
        /// </summary>
        [DialogueEvent(0, 1, 1, ">> narration following sprite")]
        private void CreateNarrationFollowingSprite(EventCreationCache create, EventStringReader re)
        {
            var sprite = re.ReadLine();
            var speech     = re.ReadLine();
            var talkSpeed  = Int32.Parse(re.ReadLine());
            string color = re.ReadLine();
            speech        = ReplaceText(speech);
            
            var speechColor = Color.White;

            // Matching ignores case through ToUpperInvariant, so "red", "Red" and "RED" all give
            // Color.Red. Any other name, such as "yellow", falls to the default branch and keeps
            // the White set above.
            switch (color.ToUpperInvariant())
            {
                case "WHITE":
                    speechColor = Color.White;
                    break;
                case "BLACK":
                    speechColor = Color.Black;
                    break;
                case "RED":
                    speechColor = Color.Red;
                    break;
                case "BLUE":
                    speechColor = Color.Blue;
                    break;
                case "GREEN":
                    speechColor = Color.Green;
                    break;
                default:
                    break;
            }

            
            
            Dictionary<int, int> pauseLocations   = new Dictionary<int, int>();
            List<int> pauseIndices                = new List<int>();
            Dictionary<int, int> eventLocations = new Dictionary<int, int>();
            // ParseSpeech takes the text by ref, so the bubble receives the text as ParseSpeech
            // leaves it, together with the pause dictionary and index list it fills.
            ParseSpeech(ref speech, pauseLocations, pauseIndices);

            // Narration differs from ordinary speech only through these overrides on the GetConfig
            // result. The empty-narration command below sets StaticPlacement = false where this
            // one sets JustFollowSprite = true.
            var configOverride = create.GetConfig();
            configOverride.hideArrow = true;
            configOverride.JustFollowSprite = true;
            configOverride.hideContinueArrow = true;

            configOverride.SetNoBackgroundAndTextColor(speechColor);
            
            // The final false is passed through unchanged; the gunner variants below pass true in
            // the same place with an empty sprite name.
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, sprite, speech, pauseLocations,
                eventLocations, pauseIndices.ToArray(), talkSpeed, false)
            {
                config = configOverride
            };
            
            // Subscribing before Enqueue ties the queue's AddNextEvent to this bubble's onFinish;
            // almost every builder here repeats this pair of lines.
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// Takes the same four-line input and colour handling as the narration command above; only
        /// the placement override differs in the result.
        /// </summary>
        [DialogueEvent(0, 1, 1, ">> empty narration bubble sprite")]
        private void CreateEmptyNarrationBubbleSprite(EventCreationCache create, EventStringReader re)
        {

            var sprite = re.ReadLine();
            var speech     = re.ReadLine();
            var talkSpeed  = Int32.Parse(re.ReadLine());
            string color = re.ReadLine();
            speech        = ReplaceText(speech);
            
            var speechColor = Color.White;

            // Uses the same case-insensitive lookup as above; unknown names leave White.
            switch (color.ToUpperInvariant())
            {
                case "WHITE":
                    speechColor = Color.White;
                    break;
                case "BLACK":
                    speechColor = Color.Black;
                    break;
                case "RED":
                    speechColor = Color.Red;
                    break;
                case "BLUE":
                    speechColor = Color.Blue;
                    break;
                case "GREEN":
                    speechColor = Color.Green;
                    break;
                default:
                    break;
            }

            
            
            Dictionary<int, int> pauseLocations   = new Dictionary<int, int>();
            List<int> pauseIndices                = new List<int>();
            Dictionary<int, int> eventLocations = new Dictionary<int, int>();
            ParseSpeech(ref speech, pauseLocations, pauseIndices);

            var configOverride = create.GetConfig();
            configOverride.hideArrow = true;
            // StaticPlacement = false, instead of JustFollowSprite = true, is the single setting
            // that separates this command from the narration one above.
            configOverride.StaticPlacement = false;
            configOverride.hideContinueArrow = true;

            configOverride.SetNoBackgroundAndTextColor(speechColor);
            
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, sprite, speech, pauseLocations,
                eventLocations, pauseIndices.ToArray(), talkSpeed, false)
            {
                config = configOverride
            };
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }
        
        
        /// <summary>
        /// Reads three lines: sprite, speech and integer talk speed. There is no colour line, and
        /// only the continue arrow is hidden.
        /// </summary>
        [DialogueEvent(0, 1, 1, ">> timed speech delegate control", "speech timed delegate control")]
        private void CreateTimedSpeechDelegateControl(EventCreationCache create, EventStringReader re)
        {
            var sprite     = re.ReadLine();
            var speech     = re.ReadLine();
            var talkSpeed  = Int32.Parse(re.ReadLine());
            speech        = ReplaceText(speech);
            
            Dictionary<int, int> pauseLocations   = new Dictionary<int, int>();
            List<int> pauseIndices                = new List<int>();
            Dictionary<int, int> eventLocations = new Dictionary<int, int>();
            ParseSpeech(ref speech, pauseLocations, pauseIndices);

            var configOverride = create.GetConfig();
            configOverride.hideContinueArrow = true;
            
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, sprite, speech, pauseLocations,
                eventLocations, pauseIndices.ToArray(), talkSpeed, false)
            {
                config = configOverride
            };
            
            // Subscribes doNothing rather than AddNextEvent, so this bubble's finish does not
            // itself call the queue's AddNextEvent, unlike the other bubble builders here.
            bubble.onFinish += doNothing;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// Reads only two lines, speech and integer talk speed, because there is no sprite line;
        /// the bubble gets an empty sprite name and true as its final argument.
        /// </summary>
        [DialogueEvent(-1, 0, 1, ">> timed speech gunner", ">> gunner speech timed")]
        private void CreateTimedSpeechGunner(EventCreationCache create, EventStringReader re)
        {
            var speech     = re.ReadLine();
            var talkSpeed  = int.Parse(re.ReadLine());
            speech        = ReplaceText(speech);
            
            Dictionary<int, int> pauseLocations   = new Dictionary<int, int>();
            List<int> pauseIndices                = new List<int>();
            Dictionary<int, int> eventLocations = new Dictionary<int, int>();
            ParseSpeech(ref speech, pauseLocations, pauseIndices);

            var configOverride = create.GetConfig();
            configOverride.hideContinueArrow = true;
            
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, "", speech, pauseLocations,
                eventLocations, pauseIndices.ToArray(), talkSpeed, true)
            {
                config = configOverride
            };
            
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent; ;
            create.CurrentEventQueue.Enqueue(bubble);
        }
        
        /// <summary>
        /// Reads exactly four sprite names, one per line, then the integer talk speed, five lines
        /// in all. The bubble is built from the name array through a ShowSpeechBubble constructor
        /// that takes no speech string.
        /// </summary>
        [DialogueEvent(-1, 0, 4, ">> current gunner timed speech")]
        private void CreateCurrentGunnerTimedSpeech(EventCreationCache create, EventStringReader re)
        {
            var spriteNames = new string[4];
            spriteNames[0]  = re.ReadLine();
            spriteNames[1]  = re.ReadLine();
            spriteNames[2]  = re.ReadLine();
            spriteNames[3]  = re.ReadLine();
            
            var talkSpeed  = int.Parse(re.ReadLine());
            var speech     = "";
            speech        = ReplaceText(speech);
            Dictionary<int, int> pauseLocations   = new Dictionary<int, int>();
            List<int> pauseIndices                = new List<int>();
            Dictionary<int, int> eventLocations = new Dictionary<int, int>();
            ParseSpeech(ref speech, pauseLocations, pauseIndices);

            var configOverride = create.GetConfig();
            configOverride.hideContinueArrow = true;
            
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, spriteNames, pauseLocations,
                eventLocations, pauseIndices.ToArray(), talkSpeed, true)
            {
                config = configOverride
            };
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent; ;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// The input is the sprite name, an option count N, then N speech lines, then the talk
        /// speed, so the speed comes after the options. With N = 2 the command consumes five lines:
        /// sprite, "2", option A, option B, speed.
        /// </summary>
        [DialogueEvent(0, 2, -1, ">> timed random speech")]
        private void CreateTimedRandomSpeech(EventCreationCache create, EventStringReader re)
        {
            var spriteName  = re.ReadLine();
            var option_count = int.Parse(re.ReadLine());
            // All four arrays are sized by the parsed count and filled by the same index, so
            // option i's text, pauses and indices stay aligned. A count of 0 yields empty arrays,
            // and the next line read is the speed; a negative count makes the array creation throw
            // OverflowException.
            string[] speech = new string[option_count];
            Dictionary<int, int>[] pauseLocations = new Dictionary<int, int>[option_count];
            Dictionary<int, int>[] eventLocations = new Dictionary<int, int>[option_count];
            List<int>[] pauseIndices  = new List<int>[option_count];

            for (int i = 0; i < option_count; i++)
            {
                speech[i] = re.ReadLine();
                speech[i]  = ReplaceText(speech[i]);
                // Each option gets its own new dictionaries and list, so pauses parsed from one
                // line never mix into another's.
                pauseLocations[i] = new Dictionary<int, int>();
                eventLocations[i] = new Dictionary<int, int>();
                pauseIndices[i]   = new List<int>();
                ParseSpeech(ref speech[i], pauseLocations[i], pauseIndices[i]);
            }
            
            // Converts each option's List<int> into an int[], giving one jagged row per option in
            // the same order as speech. For example, indices {3, 7} for option 0 and none for
            // option 1 become [[3, 7], []].
            int[][]     optionalLines = pauseIndices.Select(list => list.ToArray()).ToArray();
            var talkSpeed = int.Parse(re.ReadLine());

            var configOverride = create.GetConfig();
            configOverride.hideContinueArrow = true;
            
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, spriteName, speech, pauseLocations,
                eventLocations, optionalLines, talkSpeed, false)
            {
                config = configOverride
            };
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }
        
        /// <summary>
        /// Uses the same layout as the random-speech command minus the sprite line: count, N speech
        /// lines, then speed. Like the other gunner command, it passes an empty sprite name and
        /// true.
        /// </summary>
        [DialogueEvent(-1, 1, -1, ">> timed random speech gunner")]
        private void CreateTimedRandomSpeechGunner(EventCreationCache create, EventStringReader re)
        {
            var option_count = int.Parse(re.ReadLine());
            string[] speech = new string[option_count];
            Dictionary<int, int>[] pauseLocations = new Dictionary<int, int>[option_count];
            Dictionary<int, int>[] eventLocations = new Dictionary<int, int>[option_count];
            List<int>[] pauseIndices  = new List<int>[option_count];

            for (int i = 0; i < option_count; i++)
            {
                speech[i] = re.ReadLine();
                speech[i]  = ReplaceText(speech[i]);
                pauseLocations[i] = new Dictionary<int, int>();
                eventLocations[i] = new Dictionary<int, int>();
                pauseIndices[i]   = new List<int>();
                ParseSpeech(ref speech[i], pauseLocations[i], pauseIndices[i]);
            }
            
            int[][]     optionalLines = pauseIndices.Select(list => list.ToArray()).ToArray();
            var talkSpeed = int.Parse(re.ReadLine());

            var configOverride = create.GetConfig();
            configOverride.hideContinueArrow = true;
            
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, "", speech, pauseLocations,
                              eventLocations, optionalLines, talkSpeed, true)
            {
                config = configOverride
            };
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }
        /// <summary>
        /// Reads one comma-separated line of integers for red, green and blue. Alpha is fixed at
        /// 255, so "40,20,10" gives an opaque colour with those channels unchanged. Fewer than
        /// three values throws IndexOutOfRangeException on args, and values past the third are
        /// ignored.
        /// </summary>
        void CreateSetLoadScreenColor(EventCreationCache create, EventStringReader re) {
            var args  = re.ReadLine().Split(',').Select((str) => GamedevUtility.Parse.AsInt(str)).ToArray();
            int r = args[0];
            int g = args[1];
            int b = args[2];
            create.LoadScreenColor = Color.FromNonPremultiplied(r, g, b, 255);
        }
        
        /// <summary>
        /// Reads one integer x and stores a new config with SetStaticPlacement(0, x) as
        /// create.configOverride. It replaces any earlier override rather than merging into it, and
        /// enqueues no event.
        /// </summary>
        void CreateStaticPlacementBubble(EventCreationCache create, EventStringReader re) {
            int x = re.ReadLine().AsInt();
            var conf = new SpeechBubbleConfigOverride();
            conf.SetStaticPlacement(0, x);
            create.configOverride = conf;
        }

        void CreateConfigureNoSkipBubble(EventCreationCache create, EventStringReader re) {
            
        }

        /// <summary>
        /// Reads an integer x, then optionally a highlight colour line of four comma-separated
        /// values: red, green, blue, alpha. The result is a black-based, statically placed config
        /// stored on create.configOverride.
        /// </summary>
        void CreateBubbleConfigNarration(EventCreationCache create, EventStringReader re) {
            int x = re.ReadLine().AsInt();
            Color? highlightColor = null;
            // Peeking instead of reading leaves the next command untouched. The colour line is
            // consumed only when the next line is non-empty and does not start with ">>", which
            // marks the header of another command.
            var colorLine = re.PeekLine();
            
            if (!string.IsNullOrEmpty(colorLine) && !colorLine.StartsWith(">>")) {
                var line = re.ReadLine();
                // A whitespace-only line is consumed but leaves highlightColor null. A non-blank
                // line needs at least four comma-separated parts, or the indexing throws
                // IndexOutOfRangeException.
                if (!string.IsNullOrWhiteSpace(line)) {
                    var color = line.Split(',');
                    var red = color[0].AsInt();
                    var green = color[1].AsInt();
                    var blue = color[2].AsInt();
                    var alpha = color[3].AsInt();
                    
                    // FromNonPremultiplied scales red, green and blue by alpha/255, so
                    // "255,255,255,128" becomes about (128,128,128,128) rather than full-strength
                    // white at half opacity.
                    highlightColor = Color.FromNonPremultiplied(red, green, blue, alpha); 
                }
            }
          
            var config = new SpeechBubbleConfigOverride();
            config.SetBaseColor(Color.Black);
            config.SetStaticPlacement(0, x);
            // SetHighlightColor is called only when a colour line was parsed; otherwise it is
            // never called on this config.
            if (highlightColor.HasValue) {
                config.SetHighlightColor(highlightColor.Value);
            }
            create.configOverride = config;
        }

        /// <summary>
        /// Stores a new config after calling Reset on it, so create.configOverride still holds a
        /// value. The reset command further down instead stores the default Option.
        /// </summary>
        void CreateBubbleConfigReset(EventCreationCache create, EventStringReader re) {
            var config = new SpeechBubbleConfigOverride();
            config.Reset();
            create.configOverride = config;
                        
        }
        
        /// <summary>
        /// Expects one line of the form "-&gt; config:MethodName(args)". It calls that public
        /// method of SpeechBubbleConfigOverride by reflection on a new config, which then replaces
        /// create.configOverride.
        /// </summary>
        void CreateConfigureSpeechBubble(EventCreationCache create, EventStringReader re) {
            var config = new SpeechBubbleConfigOverride();
            var commands = re.ReadLine();
            if (!commands.Contains("->")) {
                throw new ArgumentException("Call a function on a config object, starting with ->, like -> config:SetNoSkip(true)");
            }
            // "->".ToCharArray() makes Split cut at every '-' and every '>' character separately,
            // not at the two-character pair. With RemoveEmptyEntries, "-> config:SetNoSkip(true)"
            // yields " config:SetNoSkip(true)" as fns[0], and only that first piece is used.
            var fns = commands.Split("->".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var fnCall = fns[0];
            // The text after the first ':' is the call, e.g. "SetNoSkip(true)"; a piece without
            // ':' has no details[1] and throws IndexOutOfRangeException. GetParameters then splits
            // that call text into the method name and the argument array.
            var details = fnCall.Split(':');
            var cmdText = details[1];
            GetParameters(cmdText, out var methodString, out var args);

            // GetMethod looks up a public method by name alone. It returns null when nothing
            // matches and throws AmbiguousMatchException when the name is overloaded, and Invoke
            // needs args to match the method's parameter count and types.
            MethodInfo fnToCall = typeof(SpeechBubbleConfigOverride).GetMethod(methodString);
            fnToCall.Invoke(config, args);
            create.configOverride = config;
        }

        /// <summary>
        /// Sets configOverride to default(Option&lt;SpeechBubbleConfigOverride&gt;), which differs
        /// from the reset command above that stores a freshly reset config.
        /// </summary>
        void CreateResetSpeechBubbleConfig(EventCreationCache create, EventStringReader re) {
            create.configOverride = default(Option<SpeechBubbleConfigOverride>);
        }
        
        
        /// <summary>
        /// Reads a sprite and a speech line, and turns each "&lt;nl&gt;" marker into a line break.
        /// The text skips ReplaceText and ParseSpeech, and the bubble uses the short constructor
        /// with no config assigned.
        /// </summary>
        [DialogueEvent(0, 1, 1, ">> speech bubble noarrow")]
        private void CreateSpeechBubbleNoarrow(EventCreationCache create, EventStringReader re)
        {
            var sprite = re.ReadLine();
            var speech = re.ReadLine();
            speech       = speech.Replace("<nl>", "\n");
            

            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, sprite, speech);
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }
        
        /// <summary>
        /// Takes the same two-line input as above, but uses the GetConfig settings with the arrow
        /// hidden and calls SetBlue(true) on the bubble after construction.
        /// </summary>
        [DialogueEvent(0, 1, 1, ">> speech bubble noarrow blue")]
        private void CreateSpeechBubbleNoarrowBlue(EventCreationCache create, EventStringReader re)
        {
            var sprite = re.ReadLine();
            var speech = re.ReadLine();
            speech       = speech.Replace("<nl>", "\n");

            var config = create.GetConfig();
            config.hideArrow = true;
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, sprite, speech)
            {
                config = config
            };
            bubble.SetBlue(true);
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }
        
        /// <summary>
        /// Reads one sprite line, then turns each following line into its own bubble until the
        /// peeked line counts as a new event. So three speech lines followed by another command
        /// queue three bubbles, in order, all for the same sprite.
        /// </summary>
        [DialogueEvent(0, 1, 1, ">> speech hide arrow")]
        private void CreateSpeechHideArrow(EventCreationCache create, EventStringReader re)
        {
            var sprite          = re.ReadLine();

            var peekLine = re.PeekLine();
            // Peeking before each read keeps the next command's header in the reader when the loop
            // stops; reading it instead would consume that header.
            while (!IsNewEvent(peekLine))
            {
                var speech = re.ReadLine();
                speech       = ReplaceText(speech);
                var pauseLocations = new Dictionary<int, int>();
                var pauseIndices   = new List<int>();
                var eventLocations = new Dictionary<int, int>();
                var eventValues    = new Dictionary<int, int>();
                // This overload also fills eventValues, which the bubble receives through
                // EventValues alongside the pause data.
                ParseSpeech(ref speech, pauseLocations, pauseIndices, eventValues);

                // Fetches the config inside the loop, once per bubble, and sets hideArrow on each
                // one.
                var config = create.GetConfig();
                config.hideArrow = true;
                
                var bubble = new ShowSpeechBubble(create.CurrentEventQueue,
                                                  sprite,
                                                  speech,
                                                  pauseLocations,
                                                  eventLocations,
                                                  pauseIndices.ToArray())
                {
                    EventValues = eventValues,
                    config = config
                };
                bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
                create.CurrentEventQueue.Enqueue(bubble);
                peekLine = re.PeekLine();
            }

        }

        /// <summary>
        /// Reads nothing from the reader: it parses an empty string and passes the results to a
        /// BuccanarySpeechRings bubble with the fixed sprite name "Buccanary". The next two
        /// builders follow the same pattern with the fixed sprites "Mechanic" and
        /// "signShootingRange1".
        /// </summary>
        private void CreateBuccanaryCheckRings(EventCreationCache create, EventStringReader re)
        {
            var speech = "";
            var pauseLocations = new Dictionary<int, int>();
            var pauseIndices = new List<int>();
            var eventLocations = new Dictionary<int, int>();
            
            ParseSpeech(ref speech, pauseLocations, pauseIndices);
            var bubble = new BuccanarySpeechRings(create.CurrentEventQueue,
                                                  "Buccanary",
                                                  speech,
                                                  pauseLocations,
                                                  eventLocations,
                                                  pauseIndices.ToArray());
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }
        
        /// <summary>
        /// Reads no input; uses the fixed sprite "Mechanic" and a GeddyCheckRings bubble built from
        /// an empty parsed string.
        /// </summary>
        private void CreateGeddyCheckRecord(EventCreationCache create, EventStringReader re)
        {
            var speech = "";
            var sprite = "Mechanic";
            var pauseLocations = new Dictionary<int, int>();
            var pauseIndices = new List<int>();
            var eventLocations = new Dictionary<int, int>();
            
            ParseSpeech(ref speech, pauseLocations, pauseIndices);
            var bubble = new GeddyCheckRings(create.CurrentEventQueue,
                                                  sprite,
                                                  speech,
                                                  pauseLocations,
                                                  eventLocations,
                                                  pauseIndices.ToArray());
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// Reads no input; uses the fixed sprite "signShootingRange1" and a SignStateRecord built
        /// from an empty parsed string.
        /// </summary>
        private void CreateSignStateRecord(EventCreationCache create, EventStringReader re)
        {
            var speech = "";
            var sprite = "signShootingRange1";
            var pauseLocations = new Dictionary<int, int>();
            var pauseIndices = new List<int>();
            var eventLocations = new Dictionary<int, int>();
            
            ParseSpeech(ref speech, pauseLocations, pauseIndices);
            var bubble = new SignStateRecord(create.CurrentEventQueue,
                                                  sprite,
                                                  speech,
                                                  pauseLocations,
                                                  eventLocations,
                                                  pauseIndices.ToArray());
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        
        /// <summary>
        /// Reads one speech line for the fixed "hero" sprite. Unlike most builders here, it does
        /// not call ReplaceText and passes no pause index array to the bubble.
        /// </summary>
        [DialogueEvent(-1, 0, 1, ">> hero speech bubble")]
        private void CreateHeroSpeechBubble(EventCreationCache create, EventStringReader re)
        {
            var speech = re.ReadLine();
            
            var pauseLocations = new Dictionary<int, int>();
            var pauseIndices = new List<int>();
            var eventLocations = new Dictionary<int, int>();

            ParseSpeech(ref speech, pauseLocations, pauseIndices);
            
            var bubble = new ShowSpeechBubble(create.CurrentEventQueue, "hero", speech, pauseLocations,
                                              eventLocations);
            
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// ControlPlayerMovement gets false in the disable builders and true in
        /// CreateEnableMovement, always for the "hero" sprite; none of them read input.
        /// </summary>
        private void CreateDisableMovement(EventCreationCache create, EventStringReader re)
        {
            var bubble = new ControlPlayerMovement(create.CurrentEventQueue, "hero", false);
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// Same as CreateDisableMovement, with LeaveAnimsAlone = true set on the event.
        /// </summary>
        private void CreateDisableMovementKeepAnim(EventCreationCache create, EventStringReader re)
        {
            var bubble = new ControlPlayerMovement(create.CurrentEventQueue, "hero", false)
            {
                LeaveAnimsAlone = true
            };
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// Passes an extra false as a fourth constructor argument; otherwise identical to
        /// CreateDisableMovement.
        /// </summary>
        private void CreateDisableMovementNoBlackbars(EventCreationCache create, EventStringReader re)
        {
            var bubble = new ControlPlayerMovement(create.CurrentEventQueue, "hero", false, false);
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        private void CreateEnableMovement(EventCreationCache create, EventStringReader re)
        {
            var bubble = new ControlPlayerMovement(create.CurrentEventQueue, "hero", true);
            bubble.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(bubble);
        }

        /// <summary>
        /// Only the exact text "true" or "1" turns the bars on. The comparison is case-sensitive,
        /// so "True", "yes" or an empty line all give false.
        /// </summary>
        private void CreateCutsceneBarEvent(EventCreationCache create, EventStringReader re) {
            var isOn = re.ReadLine();
            bool on = isOn == "true" || isOn == "1";
            var evt = new CutsceneBarsEvent(create.CurrentEventQueue, on);
            evt.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(evt);
        }

        /// <summary>
        /// Enqueues two events in order: player movement off for "hero", then enemy movement off,
        /// each with AddNextEvent on its onFinish. Each event is enqueued before the variable is
        /// reassigned, so both remain in the queue.
        /// </summary>
        private void CreateStartSafeCutscene(EventCreationCache create, EventStringReader re)
        {
            GameEvent canceler = new ControlPlayerMovement(create.CurrentEventQueue, "hero", false);
            canceler.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(canceler);
            
            canceler = new ControlEnemyMovement(create.CurrentEventQueue, false);
            canceler.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(canceler);
        }

        /// <summary>
        /// Mirrors the start command with true in both constructors, player first and then enemies.
        /// </summary>
        private void CreateExitSafeCutscene(EventCreationCache create, EventStringReader re)
        {
            GameEvent returner = new ControlPlayerMovement(create.CurrentEventQueue, "hero", true);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
            
            returner = new ControlEnemyMovement(create.CurrentEventQueue, true);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }

        /// <summary>
        /// Queues ControlEnemyMovement with false and reads no input; the enable builder below
        /// passes true.
        /// </summary>
        private void CreateDisableEnemyMovements(EventCreationCache create, EventStringReader re)
        {
            var canceler = new ControlEnemyMovement(create.CurrentEventQueue, false);
            canceler.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(canceler);
        }
        
        private void CreateEnableEnemyMovements(EventCreationCache create, EventStringReader re)
        {
            var returner = new ControlEnemyMovement(create.CurrentEventQueue, true);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }

        /// <summary>
        /// ChangeGravityEnabled gets true here and false in the deactivate builder below; neither
        /// reads input.
        /// </summary>
        private void CreateActivateGravity(EventCreationCache create, EventStringReader re)
        {
            var returner = new ChangeGravityEnabled(create.CurrentEventQueue, true);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }
        private void CreateDeactivateGravity(EventCreationCache create, EventStringReader re)
        {
            var returner = new ChangeGravityEnabled(create.CurrentEventQueue, false);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }

        /// <summary>
        /// Splits one line on commas with no trimming, so "a, b" yields "a" and " b", keeping the
        /// leading space. The array goes to EnableEnemiesForCutscene as is.
        /// </summary>
        private void CreateenableEnemiesForCutscene(EventCreationCache create, EventStringReader re)
        {
            var enemies = re.ReadLine().Split(',');
            var returner = new EnableEnemiesForCutscene(create.CurrentEventQueue, enemies);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }

        /// <summary>
        /// The teleport builders differ only in the bool, true here and false in the disable
        /// builder. The in-cutscene pair further down follows the same pattern with
        /// EnableTeleportInCutscene.
        /// </summary>
        private void CreateEnableTeleporting (EventCreationCache create, EventStringReader re) {
            var returner = new EnableTeleport(create.CurrentEventQueue, true);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }
        
        private void CreateDisableTeleporting (EventCreationCache create, EventStringReader re) {
            var returner = new EnableTeleport(create.CurrentEventQueue, false);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }
        
        
        
        /// <summary>
        /// Takes no arguments and queues a WaitForTeleportButtonEvent; the skip-button builder
        /// below does the same with WaitForSkipButtonEvent.
        /// </summary>
        private void CreateWaitForTeleportButton (EventCreationCache create, EventStringReader re) {
            GameEvent evt = new WaitForTeleportButtonEvent(create.CurrentEventQueue);
            evt.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(evt);
        }

        private void CreateWaitForSkipButton(EventCreationCache create, EventStringReader re) {
            GameEvent evt = new WaitForSkipButtonEvent(create.CurrentEventQueue);
            evt.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(evt);
        }
        
        private void CreateEnableTeleportInCutscene (EventCreationCache create, EventStringReader re) {
            var returner = new EnableTeleportInCutscene(create.CurrentEventQueue, true);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }
        
        private void CreateDisableTeleportInCutscene (EventCreationCache create, EventStringReader re) {
            var returner = new EnableTeleportInCutscene(create.CurrentEventQueue, false);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }


        /// <summary>
        /// Focuses on the fixed name "hero", whereas CreateFocusCameraOnNpc reads the sprite name
        /// from the next line.
        /// </summary>
        private void CreateFocusCameraOnHero(EventCreationCache create, EventStringReader re)
        {
            var returner = new FocusCameraOnSprite(create.CurrentEventQueue, "hero");
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }

        /// <summary>
        /// Reads three lines: a sprite name, then x and y offsets parsed as integers by
        /// GamedevUtility.Parse.AsInt.
        /// </summary>
        private void CreateFocusCameraOnNpcWithOffset(EventCreationCache create, EventStringReader re)
        {
            var name   = re.ReadLine();
            var x = GamedevUtility.Parse.AsInt(re.ReadLine());
            var y = GamedevUtility.Parse.AsInt(re.ReadLine());
            var returner = new FocusCameraOnSpriteWithOffset(create.CurrentEventQueue, name,x, y);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }
        
        private void CreateFocusCameraOnNpc(EventCreationCache create, EventStringReader re) {
            var name   = re.ReadLine();
            var returner = new FocusCameraOnSprite(create.CurrentEventQueue, name);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }
        
        /// <summary>
        /// Reads a sprite name and a camera speed parsed as a float by
        /// GamedevUtility.Parse.AsFloat.
        /// </summary>
        private void CreateFocusCameraOnNpcWithSpeed(EventCreationCache create, EventStringReader re) {
            var name   = re.ReadLine();
            var cameraSpeed = GamedevUtility.Parse.AsFloat(re.ReadLine());
            var returner = new FocusCameraWithSpeed(create.CurrentEventQueue, name, cameraSpeed);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }
        
        /// <summary>
        /// Reads x then y, each on its own line and each passed through ParsePosition, before
        /// building the FixCameraOnPosEvent.
        /// </summary>
        private void CreateFixCameraOnPoint(EventCreationCache create, EventStringReader re) {
            var x = ParsePosition(re.ReadLine());
            var y = ParsePosition(re.ReadLine());
            
            var returner = new FixCameraOnPosEvent(create.CurrentEventQueue, x, y);
            returner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(returner);
        }

    }

}
