/*
 * Turns lines of event script into queued game events for music, sounds, sprite visibility, fades,
 * scripted movement, tweens, zoom and nested events. Most methods read a fixed number of lines
 * from the reader in a fixed order, build a GameEvent bound to the cache's CurrentEventQueue, hook
 * that queue's AddNextEvent to the event's finish, and enqueue it. The order of ReadLine calls in
 * each method is the line layout the script must follow, so reordering reads changes the accepted
 * format. CreateAddEvent and CreateBakeEvent enqueue nothing themselves: they parse another named
 * event through ParseEvent. CreateAddEvent also hands its line counter to and from the nested
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.GameEvents.EventClasses;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameEvents {
    /// <summary>
    /// This class is responsible for reading through an event and creating the
    /// appropriate GameEvent objects.
    /// </summary>
    public partial class GameEventCreator {

        /// <summary>
        /// Reads one or more "r,g,b" lines into a tint array and queues one ChangeLayerTint with
        /// all of them and the flag true. The first line must split into exactly three parts or an
        /// exception is thrown. The loop then stops at the first line without exactly three parts,
        /// or at the end of input. That stopping line has already been read and is not returned to
        /// the reader. For example, "255,0,0", "0,128,0", "done" gives two colors and consumes
        /// "done".
        /// </summary>
        void CreateTintAllLayers( EventCreationCache create, EventStringReader re ) {
            List<Color> colors = new List<Color>();
            string line = re.ReadLine();
            string[] strings = line.Split( ",".ToCharArray() );
            if( strings.Length != 3 ) {
                throw new Exception( "Colors come in three components, separated by a comma." );
            }
            while( strings.Length == 3 ) {
                // Each component goes through int.Parse, so a non-integer such as "0.5" throws a
                // FormatException instead of being skipped.
                colors.Add( new Color( int.Parse( strings[0] ), int.Parse( strings[1] ), int.Parse( strings[2] ) ) );
                line = re.ReadLine();
                if( line == null ) {
                    break;
                }
                strings = line.Split( ",".ToCharArray() );
            }
            GameEvent e = new ChangeLayerTint( create.CurrentEventQueue, colors.ToArray(), true );
            // Hooking AddNextEvent to onFinish is the wiring that every enqueuing method in this
            // class repeats. A new creator that leaves it out queues an event with no finish
            // handler attached.
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Reads a single line, the event name, and queues a CheckMouseInput event carrying it.
        /// </summary>
        void CreateCheckMouseInput( EventCreationCache create, EventStringReader re ) {
            string eventname = re.ReadLine();
            GameEvent e = new CheckMouseInput( create.CurrentEventQueue, eventname );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Reads a sprite name, then an integer line. Only the value 1 makes the sprite visible; 0,
        /// 2 or any other integer hides it, and a non-integer line throws.
        /// </summary>
        void CreateNpcVisibility( EventCreationCache create, EventStringReader re ) {
            string npcname = re.ReadLine();
            int val = int.Parse( re.ReadLine() );
            GameEvent spriteVis = new SpriteVisibility( create.CurrentEventQueue, npcname, val == 1 );
            spriteVis.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( spriteVis );
        }

        /// <summary>
        /// Same as CreateNpcVisibility with visibility fixed to true, so only the name line is
        /// read.
        /// </summary>
        void CreateShowNpc( EventCreationCache create, EventStringReader re ) {
            string npcname = re.ReadLine();
            GameEvent spriteVis = new SpriteVisibility( create.CurrentEventQueue, npcname, true );
            spriteVis.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( spriteVis );
        }

        /// <summary>
        /// Same as CreateShowNpc but fixed to hidden.
        /// </summary>
        void CreateHideNpc( EventCreationCache create, EventStringReader re ) {
            string npcname = re.ReadLine();
            GameEvent spriteVis = new SpriteVisibility( create.CurrentEventQueue, npcname, false );
            spriteVis.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( spriteVis );
        }

        /// <summary>
        /// Reads one plant name and queues a PlantFilledEvent for it.
        /// </summary>
        void CreatePlantFilled( EventCreationCache create, EventStringReader re ) {
            string plantname = re.ReadLine();
            GameEvent plantFillevent = new PlantFilledEvent( create.CurrentEventQueue, plantname );
            plantFillevent.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( plantFillevent );
        }

        /// <summary>
        /// Like CreateNpcVisibility, but the sprite name is fixed to "hero" and only the integer
        /// line is read.
        /// </summary>
        void CreateHeroVisibility( EventCreationCache create, EventStringReader re ) {
            int val = int.Parse( re.ReadLine() );
            GameEvent spriteVis = new SpriteVisibility( create.CurrentEventQueue, "hero", val == 1 );
            spriteVis.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( spriteVis );
        }

        /// <summary>
        /// Reads an audio name, then a music name, and plays at AudioManager.MaxVolume with the
        /// last flag true. The NoFade variants below pass false for that flag.
        /// </summary>
        void CreatePlayMusic( EventCreationCache create, EventStringReader re ) {
            string audioName = re.ReadLine();
            string musicName = re.ReadLine();
            GameEvent nev = new PlayMusicEvent( create.CurrentEventQueue, audioName, musicName, AudioManager.MaxVolume, true );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );

        }

        /// <summary>
        /// Reads a third line, an integer volume, that replaces the MaxVolume used by the other two
        /// PlayMusic creators. The fade flag is false.
        /// </summary>
        void CreatePlayMusicNoFadeVolume( EventCreationCache create, EventStringReader re ) {
            string audioName = re.ReadLine();
            string musicName = re.ReadLine();
            int volume = int.Parse(re.ReadLine());
            PlayMusicEvent nev = new PlayMusicEvent( create.CurrentEventQueue, audioName, musicName, volume, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );

        }

        /// <summary>
        /// Reads the same two lines as CreatePlayMusic, but the last flag is false.
        /// </summary>
        void CreatePlayMusicNoFade( EventCreationCache create, EventStringReader re ) {
            string audioName = re.ReadLine();
            string musicName = re.ReadLine();
            PlayMusicEvent nev = new PlayMusicEvent( create.CurrentEventQueue, audioName, musicName, AudioManager.MaxVolume, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads nothing from the script and queues a StopMusicEvent.
        /// </summary>
        void CreateStopMusic( EventCreationCache create, EventStringReader re ) {
            GameEvent nev = new StopMusicEvent( create.CurrentEventQueue );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads a music name and a float time and queues a PlayTimedMusicEvent with the flag
        /// false. CreatePlayMusicWithTiming reads the same two lines but passes true.
        /// </summary>
        void CreatePlayTimedMusicNoInterrupt( EventCreationCache create, EventStringReader re ) {
            string musicName = re.ReadLine();
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent nev = new PlayTimedMusicEvent( create.CurrentEventQueue, musicName, time, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Same two lines as CreatePlayTimedMusicNoInterrupt, with the last flag true.
        /// </summary>
        void CreatePlayMusicWithTiming( EventCreationCache create, EventStringReader re ) {
            string musicName = re.ReadLine();
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent nev = new PlayTimedMusicEvent( create.CurrentEventQueue, musicName, time, true );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads the time with Parse.AsInt rather than AsFloat, unlike the timed-music creators
        /// above, so the script must give an integer here.
        /// </summary>
        void CreateWaitForMusicTiming( EventCreationCache create, EventStringReader re ) {
            int time = Parse.AsInt( re.ReadLine() );
            GameEvent nev = new WaitForMusicTiming( create.CurrentEventQueue, time );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads one integer through Parse.AsInt and queues WaitSinceLastMusicTiming with it.
        /// </summary>
        void CreateWaitSinceLastTiming( EventCreationCache create, EventStringReader re ) {
            int time = Parse.AsInt( re.ReadLine() );
            GameEvent nev = new WaitSinceLastMusicTiming( create.CurrentEventQueue, time );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads one integer through Parse.AsInt and queues ForceMusicTimingEvent with it.
        /// </summary>
        void CreateForceMusicTiming( EventCreationCache create, EventStringReader re ) {
            int time = Parse.AsInt( re.ReadLine() );
            GameEvent nev = new ForceMusicTimingEvent( create.CurrentEventQueue, time );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads a single float time and queues FadeTimedMusic with it.
        /// </summary>
        void CreateFadeTimedMusic( EventCreationCache create, EventStringReader re ) {
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent nev = new FadeTimedMusic( create.CurrentEventQueue, time );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads nothing from the script and queues StopTimedMusic.
        /// </summary>
        void CreateStopTimedMusic( EventCreationCache create, EventStringReader re ) {
            GameEvent nev = new StopTimedMusic( create.CurrentEventQueue );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );

        }

        /// <summary>
        /// Reads nothing; CreateUnduckEvent below is its counterpart.
        /// </summary>
        void CreateDuckEvent( EventCreationCache create, EventStringReader re ) {
            GameEvent nev = new DuckMusicEvent( create.CurrentEventQueue );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        void CreateUnduckEvent( EventCreationCache create, EventStringReader re ) {
            GameEvent nev = new UnduckMusicEvent( create.CurrentEventQueue );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads only the audio name. The gain is fixed at -10000f, where CreatePlaySoundWithVolume
        /// reads the gain from the next line.
        /// </summary>
        void CreatePlaySound( EventCreationCache create, EventStringReader re ) {
            string audioName = re.ReadLine();
            GameEvent nev = new PlaySoundEvent( create.CurrentEventQueue, audioName, -10000f );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads an audio name, then a float gain for the PlaySoundEvent.
        /// </summary>
        void CreatePlaySoundWithVolume( EventCreationCache create, EventStringReader re ) {
            string audioName = re.ReadLine();
            float gain = Parse.AsFloat( re.ReadLine() );
            GameEvent nev = new PlaySoundEvent( create.CurrentEventQueue, audioName, gain );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads one audio name and queues a StopSoundEvent for it.
        /// </summary>
        void CreateStopSound( EventCreationCache create, EventStringReader re ) {
            string audioName = re.ReadLine();
            GameEvent nev = new StopSoundEvent( create.CurrentEventQueue, audioName );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads a sprite name and a float time; the third argument true is what separates this
        /// from CreateFadeOutNpc.
        /// </summary>
        void CreateFadeInNpc( EventCreationCache create, EventStringReader re ) {
            string spritename = re.ReadLine();
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent nev = new FadeSprite( create.CurrentEventQueue, spritename, true, time );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Uses the four-argument FadeSprite constructor with false. The two creators below use the
        /// five-argument form and set the last argument explicitly.
        /// </summary>
        void CreateFadeOutNpc( EventCreationCache create, EventStringReader re ) {
            string spritename = re.ReadLine();
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent nev = new FadeSprite( create.CurrentEventQueue, spritename, false, time );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Passes false as the fifth FadeSprite argument.
        /// </summary>
        void CreateFadeOutNpcAndDestroy( EventCreationCache create, EventStringReader re ) {
            string spritename = re.ReadLine();
            float time = Parse.AsFloat(re.ReadLine());
            GameEvent nev = new FadeSprite(create.CurrentEventQueue, spritename, false, time, false);
            nev.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(nev);
        }

        /// <summary>
        /// Identical to CreateFadeOutNpcAndDestroy except that the fifth FadeSprite argument is
        /// true.
        /// </summary>
        void CreateFadeOutNpcDontDestroy(EventCreationCache create, EventStringReader re) {
            string spritename = re.ReadLine();
            float time = Parse.AsFloat(re.ReadLine());
            GameEvent nev = new FadeSprite(create.CurrentEventQueue, spritename, false, time, true);
            nev.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(nev);
        }

        /// <summary>
        /// Reads a sprite name, a movement name and an integer; the integer 1 gives true, and any
        /// other integer gives false. The last argument, false, is the one CreateDestroyNpcMovement
        /// sets to true.
        /// </summary>
        void CreateChangeNpcMovement( EventCreationCache create, EventStringReader re ) {
            string spriteName = re.ReadLine();
            string movementName = re.ReadLine();
            int val = int.Parse( re.ReadLine() );
            GameEvent nev = new ChangeSpriteMovementEvent( create.CurrentEventQueue, spriteName, movementName, val == 1, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Fixed-true form of CreateChangeNpcMovement that reads no integer line.
        /// </summary>
        void CreateSetActive( EventCreationCache create, EventStringReader re ) {
            string spriteName = re.ReadLine();
            string movementName = re.ReadLine();
            GameEvent nev = new ChangeSpriteMovementEvent( create.CurrentEventQueue, spriteName, movementName, true, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Fixed-false form of CreateChangeNpcMovement that reads no integer line.
        /// </summary>
        void CreateSetUnactive( EventCreationCache create, EventStringReader re ) {
            string spriteName = re.ReadLine();
            string movementName = re.ReadLine();
            GameEvent nev = new ChangeSpriteMovementEvent( create.CurrentEventQueue, spriteName, movementName, false, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads a sprite name, then width and height as separate integer lines, in that order.
        /// </summary>
        void CreateResizeNpc( EventCreationCache create, EventStringReader re ) {
            string spriteName = re.ReadLine();
            int width = int.Parse( re.ReadLine() );
            int height = int.Parse( re.ReadLine() );
            GameEvent nev = new ResizeSpriteEvent( create.CurrentEventQueue, spriteName, width, height );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// The movement list is one comma-separated line, and empty entries are dropped. For
        /// example, "walk,,jump," yields ["walk","jump"], and an empty line yields an empty array.
        /// Both flags are false.
        /// </summary>
        void CreateSetScriptedMovement( EventCreationCache create, EventStringReader re ) {
            string spriteName = re.ReadLine();
            string[] movements = re.ReadLine().Split( ",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
            GameEvent nev = new SetScriptedMovementEvent( create.CurrentEventQueue, spriteName, movements, false, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Same parsing as CreateSetScriptedMovement, with the fourth argument true and removeOnEnd
        /// set on the created event.
        /// </summary>
        void CreateFollowScriptOnceFlipped(EventCreationCache create, EventStringReader re) {
            string spriteName = re.ReadLine();
            string[] movements = re.ReadLine().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            GameEvent nev = new SetScriptedMovementEvent(create.CurrentEventQueue, spriteName, movements, true, false) {
                removeOnEnd = true
            };
            nev.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(nev);
        }

        /// <summary>
        /// Differs from CreateFollowScriptOnceFlipped only in passing false as the fourth argument;
        /// removeOnEnd is still set.
        /// </summary>
        void CreateFollowScriptOnce(EventCreationCache create, EventStringReader re) {
            string spriteName = re.ReadLine();
            string[] movements = re.ReadLine().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            GameEvent nev = new SetScriptedMovementEvent(create.CurrentEventQueue, spriteName, movements, false, false) {
                removeOnEnd = true
            };
            nev.onFinish += new EventFinishedHandler(create.CurrentEventQueue.AddNextEvent);
            create.CurrentEventQueue.Enqueue(nev);
        }

        /// <summary>
        /// Same input as CreateSetScriptedMovement, but the fifth argument is true.
        /// </summary>
        void CreateSetScriptedMovementAndWait( EventCreationCache create, EventStringReader re ) {
            string spriteName = re.ReadLine();
            string[] movements = re.ReadLine().Split( ",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
            GameEvent nev = new SetScriptedMovementEvent( create.CurrentEventQueue, spriteName, movements, false, true );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }


        /// <summary>
        /// Reads the same two lines as CreateSetUnactive. The fifth ChangeSpriteMovementEvent
        /// argument is true here; in every other caller in this class it is false.
        /// </summary>
        void CreateDestroyNpcMovement( EventCreationCache create, EventStringReader re ) {
            string spriteName = re.ReadLine();
            string movementName = re.ReadLine();
            GameEvent nev = new ChangeSpriteMovementEvent( create.CurrentEventQueue, spriteName, movementName, false, true );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Hero version of CreateChangeNpcMovement: there is no sprite name line, only movement
        /// name and the integer flag, where 1 means true.
        /// </summary>
        void CreateChangeHeroMovement( EventCreationCache create, EventStringReader re ) {
            string movementName = re.ReadLine();
            int val = int.Parse( re.ReadLine() );
            GameEvent nev = new ChangeSpriteMovementEvent( create.CurrentEventQueue, "hero", movementName, val == 1, false );
            nev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( nev );
        }

        /// <summary>
        /// Reads a sprite name and an event name. The literal "none" skips the AddEvent call, but
        /// "none" is still passed into ChangeSpriteEvent as the event name.
        /// </summary>
        void CreateChangeNpcEvent( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            string eventName = re.ReadLine();
            if( eventName != "none" ) {
                AddEvent( eventName );
            }
            GameEvent gameEvent = new ChangeSpriteEvent( create.CurrentEventQueue, name, eventName );
            gameEvent.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( gameEvent );
        }

        [Obsolete("Use StartParallelEvent instead.")]
        void CreateStartBackgroundEvent( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            GameEvent ev = new StartBackgroundEvent( create.CurrentEventQueue, name );
            ev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( ev );
        }

        /// <summary>
        /// Reads one name. Unlike CreateStartEvent, it does not call AddEvent with that name before
        /// queuing.
        /// </summary>
        void CreateStartParallelEvent( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            GameEvent ev = new StartParallelEvent( create.CurrentEventQueue, name );
            ev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( ev );
        }

        /// <summary>
        /// Calls AddEvent with the name before the StartNewEvent is queued, so that call happens
        /// while the script is being read, not when the event runs.
        /// </summary>
        void CreateStartEvent( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            AddEvent( name );
            GameEvent gameEvent = new StartNewEvent( create.CurrentEventQueue, name );
            gameEvent.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( gameEvent );
        }

        /// <summary>
        /// Parses another named event inline and registers the result under that name; nothing is
        /// enqueued on the current queue here. The outer reader's OldIncorrectLineNumber is copied
        /// into the nested reader before parsing. It is then copied back after parsing, so the
        /// counter carries across both readers.
        /// </summary>
        void CreateAddEvent( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            int savedLineNumber = re.OldIncorrectLineNumber;
            EventStringReader nestedEventStringReader = Level.gameEventLoader.GetEventReader( name );
            nestedEventStringReader.OldIncorrectLineNumber = savedLineNumber;
            // The current queue is passed to ParseEvent along with the level's event collection.
            // The returned queue is what gets registered by AddEvent below.
            EventQueue nestedEvent = ParseEvent( create.Level.gameEvents, nestedEventStringReader, name, create.CurrentEventQueue );
            re.OldIncorrectLineNumber = nestedEventStringReader.OldIncorrectLineNumber;
            AddEvent( name, nestedEvent );
        }

        /// <summary>
        /// Reads one line of the form name(arg,arg,...), asks the loader for a baked reader with
        /// those arguments, and parses it with ParseEvent. The result is neither stored nor
        /// registered here. For example, "walkTo(12,34)" gives openIndex 6 and closeIndex 12, so
        /// the name is "walkTo" and the arguments are ["12","34"]. A line without '(' makes
        /// Remove(-1) throw.
        /// </summary>
        void CreateBakeEvent( EventCreationCache create, EventStringReader re ) {
            string line = re.ReadLine();
            int openIndex = line.IndexOf( '(' );
            int closeIndex = line.IndexOf( ')' );
            string name = line.Remove( openIndex );
            // Spaces are not trimmed, so "a(1, 2)" yields "1" and " 2". Empty parentheses yield a
            // single empty string, not an empty array.
            string[] doubleVariables = line.Substring( openIndex + 1, closeIndex - ( openIndex + 1 ) ).Split( new char[] { ',' } );
            EventStringReader bakedReader = Level.gameEventLoader.GetBakedEventReader( name, doubleVariables );
            ParseEvent( create.Level.gameEvents, bakedReader, name, create.CurrentEventQueue );
        }

        /// <summary>
        /// The false flag is what separates this from CreateNpcSurprisedAndWait, which reads the
        /// same single name line.
        /// </summary>
        void CreateNpcSurprised( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            GameEvent e = new SurprisedNpcEvent( create.CurrentEventQueue, name, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Same single name line as CreateNpcSurprised, with the flag true.
        /// </summary>
        void CreateNpcSurprisedAndWait( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            GameEvent e = new SurprisedNpcEvent( create.CurrentEventQueue, name, true );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Uses the LookAtHeroEvent flag false. CreateNpcLookAwayFromHero builds the same event
        /// with true.
        /// </summary>
        void CreateNpcLookAtHero( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            GameEvent e = new LookAtHeroEvent( create.CurrentEventQueue, name, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Same event type as CreateNpcLookAtHero with the flag inverted to true.
        /// </summary>
        void CreateNpcLookAwayFromHero( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            GameEvent e = new LookAtHeroEvent( create.CurrentEventQueue, name, true );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Reads a single name and queues HeroLookAtEvent with it.
        /// </summary>
        void CreateHeroLookAtNpc( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            GameEvent ev = new HeroLookAtEvent( create.CurrentEventQueue, name );
            ev.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( ev );
        }

        /// <summary>
        /// Reads a name, then one "x,y" line parsed through the string overload of ParsePosition,
        /// then a float time, then a wait line. The wait line is true only if it is exactly "1", so
        /// "01" or " 1" give false. The int.Parse-based creators below would accept those as 1.
        /// </summary>
        void CreateMoveTo( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            string[] pos = re.ReadLine().Split( ",".ToCharArray() );
            // Splitting on a comma means a position line without a comma has no pos[1], and the
            // next call throws.
            PositionExpression x = ParsePosition( pos[0] );
            PositionExpression y = ParsePosition( pos[1] );
            float time = Parse.AsFloat( re.ReadLine() );
            bool waitForCompletion = (re.ReadLine() == "1");
            GameEvent e = new MoveTo( create.CurrentEventQueue, name, time, x, y, waitForCompletion, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// The reader overload of ParsePosition takes its input from re itself, so it must be
        /// called between the name read and the time read.
        /// </summary>
        void CreateTweenToX( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent e = new TweenToXEvent( create.CurrentEventQueue, name, time, x, true );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Same reads as CreateTweenToX; only the last argument, false, differs.
        /// </summary>
        void CreateTweenToXNoWait( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent e = new TweenToXEvent( create.CurrentEventQueue, name, time, x, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Vertical twin of CreateTweenToX, with the same read order and the flag true.
        /// </summary>
        void CreateTweenToY( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression y = ParsePosition( re );
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent e = new TweenToYEvent( create.CurrentEventQueue, name, time, y, true );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Same as CreateTweenToY with the last argument false.
        /// </summary>
        void CreateTweenToYNoWait( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression y = ParsePosition( re );
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent e = new TweenToYEvent( create.CurrentEventQueue, name, time, y, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Reads x before y, each through the reader overload, then the time. Swapping the two
        /// calls would swap the script's expected layout.
        /// </summary>
        void CreateTweenToPos( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            PositionExpression y = ParsePosition( re );
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent e = new TweenToPosEvent( create.CurrentEventQueue, name, time, x, y, true );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Same reads as CreateTweenToPos, with the last argument false.
        /// </summary>
        void CreateTweenToPosNoWait( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            PositionExpression y = ParsePosition( re );
            float time = Parse.AsFloat( re.ReadLine() );
            GameEvent e = new TweenToPosEvent( create.CurrentEventQueue, name, time, x, y, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Speed is written as an integer in tenths: "25" becomes 2.5f. A decimal such as "2.5"
        /// throws in int.Parse. The wait line must also be an integer, where 1 means true.
        /// </summary>
        void CreateNpcMoveToX( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            float speed = int.Parse( re.ReadLine() ) / 10f;
            bool waitForCompletion = int.Parse( re.ReadLine() ) == 1;
            GameEvent e = new MoveSpriteHorizontalEvent( create.CurrentEventQueue, name, x, speed, waitForCompletion, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }


        /// <summary>
        /// Same input layout as CreateNpcMoveToX, but it builds MoveHorizontalThenTurn.
        /// </summary>
        void CreateMoveToXThenTurn( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            float speed = int.Parse( re.ReadLine() ) / 10f;
            bool waitForCompletion = int.Parse( re.ReadLine() ) == 1;
            GameEvent e = new MoveHorizontalThenTurn( create.CurrentEventQueue, name, x, speed, waitForCompletion, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Identical to CreateNpcMoveToX except that the last constructor argument is true.
        /// </summary>
        void CreateMoveToXFlipped( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            float speed = int.Parse( re.ReadLine() ) / 10f;
            bool waitForCompletion = int.Parse( re.ReadLine() ) == 1;
            GameEvent e = new MoveSpriteHorizontalEvent( create.CurrentEventQueue, name, x, speed, waitForCompletion, true );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Reads name, position, speed in tenths, animation index, then wait flag. The constructor
        /// takes the animation index before the speed, so the argument order does not match the
        /// line order.
        /// </summary>
        void CreateNpcMoveToXWithAnimation( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression x = ParsePosition( re );
            float speed = int.Parse( re.ReadLine() ) / 10f;
            int animationIndex = int.Parse( re.ReadLine() );
            bool waitForCompletion = int.Parse( re.ReadLine() ) == 1;
            GameEvent e = new MoveHorizontalWithAnimationEvent( create.CurrentEventQueue, name, x, animationIndex, speed, waitForCompletion );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Vertical form of CreateNpcMoveToX with the same line layout; the constructor takes no
        /// trailing flag argument.
        /// </summary>
        void CreateNpcMoveToY( EventCreationCache create, EventStringReader re ) {
            string name = re.ReadLine();
            PositionExpression y = ParsePosition( re );
            float speed = int.Parse( re.ReadLine() ) / 10f;
            bool waitForCompletion = int.Parse( re.ReadLine() ) == 1;
            GameEvent e = new MoveSpriteVerticalEvent( create.CurrentEventQueue, name, y, speed, waitForCompletion );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Has no name line; "hero" is fixed, so the first line read is the position.
        /// </summary>
        void CreateHeroMoveToX( EventCreationCache create, EventStringReader re ) {
            PositionExpression x = ParsePosition( re );
            float speed = int.Parse( re.ReadLine() ) / 10f;
            bool waitForCompletion = int.Parse( re.ReadLine() ) == 1;
            GameEvent e = new MoveSpriteHorizontalEvent( create.CurrentEventQueue, "hero", x, speed, waitForCompletion, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Reads nothing from the script and queues a ZoomEvent with 1f and both flags false.
        /// </summary>
        void CreateZoomIn( EventCreationCache create, EventStringReader re ) {
            GameEvent e = new ZoomEvent( create.CurrentEventQueue, 1f, false, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }

        /// <summary>
        /// Reads the new tint name first, then the old one, and passes them to SetMood in that
        /// order.
        /// </summary>
        void CreateSetMood( EventCreationCache create, EventStringReader re ) {
            string tintName = re.ReadLine();
            string oldTintName = re.ReadLine();
            GameEvent moodEvent = new SetMood( create.CurrentEventQueue, tintName, oldTintName );
            moodEvent.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( moodEvent );
        }

        /// <summary>
        /// The first line is the zoom in hundredths: "150" becomes 1.5f. The second line is
        /// comma-split with empty entries removed, and its first entry is passed as a string
        /// without parsing. An optional second entry sets the increment in thousandths: "x,5" gives
        /// 0.005f. Otherwise the increment stays 0.003f, and any further entries are ignored. An
        /// empty second line leaves no lines[0] to read, so the method throws.
        /// </summary>
        void CreateTweenZoom( EventCreationCache create, EventStringReader re ) {
            float size = int.Parse( re.ReadLine() ) / 100f;
            string line = re.ReadLine();
            string[] lines = line.Split( ",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
            string endlessly = lines[0];
            float increment = 0.003f;
            if( lines.Length > 1 ) {
                increment = Parse.AsInt( lines[1] ) / 1000f;
            }
            GameEvent e = new TweenedZoomEvent( create.CurrentEventQueue, size, endlessly, increment, false );
            e.onFinish += new EventFinishedHandler( create.CurrentEventQueue.AddNextEvent );
            create.CurrentEventQueue.Enqueue( e );
        }
    }
}
