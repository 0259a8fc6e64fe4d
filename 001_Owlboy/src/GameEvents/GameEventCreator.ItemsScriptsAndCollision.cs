/*
 * Turns event-script commands into GameEvent objects appended to create.CurrentEventQueue. Each
 * builder reads its arguments from the EventStringReader one line at a time, in a fixed order, and
 * parses them into ints, floats, strings or position expressions. It then builds the event for the
 * current queue, subscribes the queue's AddNextEvent to the event's onFinish, and enqueues it.
 * Flag regions share create.RegionStack: CreateFlagRegion pushes a region when it opens, and
 * CreateRightCurlyBrace pops it to emit the matching closing label. Conditions for if, goto-if,
 * wait-until and terminate-when come from dotted entity paths, inline call syntax or Lua text.
 */
using System;
using System.Collections.Generic;
using Owlboy.GameEvents.EventClasses;
using Microsoft.Xna.Framework;
using System.Linq;
using GamedevUtility;

namespace Owlboy.GameEvents
{
    public partial class GameEventCreator
    {
        /// <summary>
        /// Reads no script lines; the event is built from the current queue alone.
        /// </summary>
        private void CreateTeleportGunnerAway(EventCreationCache create, EventStringReader re)
        {
            GameEvent teleportGunnerAway = new TeleportGunnerAwayEvent(create.CurrentEventQueue);
            // Hooking the queue's AddNextEvent to onFinish is how events built here are chained,
            // so the queue moves on from this event when it reports it is finished.
            teleportGunnerAway.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(teleportGunnerAway);
        }

        private void CreateTeleportGunnerIntoHands(EventCreationCache create, EventStringReader re)
        {
            string gunnername = re.ReadLine();
            // Only the gunner name comes from the script. Both coordinates are fixed as
            // PositionExpression(-1) and the trailing flag is true, so the script cannot supply a
            // position for this command.
            GameEvent teleportGunnerIntoHands = new TeleportGunnerEvent(create.CurrentEventQueue,
                gunnername, new PositionExpression(-1), new PositionExpression(-1), true);
            teleportGunnerIntoHands.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(teleportGunnerIntoHands);
        }

        private void CreateAnimationFrame(EventCreationCache create, EventStringReader re)
        {
            String spriteName = re.ReadLine();
            // int.Parse throws FormatException when the line is not a whole number, which stops
            // building the rest of the script.
            int animationFrame = int.Parse(re.ReadLine());
            GameEvent animationFrameEvent = new ChangeSpriteAnimationFrame(create.CurrentEventQueue,
                spriteName, animationFrame);
            animationFrameEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(animationFrameEvent);
        }

        private void CreateFreezeFrame(EventCreationCache create, EventStringReader re)
        {
            String spriteName = re.ReadLine();
            int animationFrame = int.Parse(re.ReadLine());
            // Same arguments and parsing as CreateAnimationFrame; the only difference is the
            // trailing true passed to ChangeSpriteAnimationFrame.
            GameEvent freezeFrameEvent = new ChangeSpriteAnimationFrame(create.CurrentEventQueue,
                spriteName, animationFrame, true);
            freezeFrameEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(freezeFrameEvent);
        }

        private void CreateAnimationAndFreeze(EventCreationCache create, EventStringReader re)
        {
            String spriteName = re.ReadLine();
            String animationName = re.ReadLine();
            // The lines must come in the order sprite, animation, frame; a missing or non-numeric
            // frame line throws.
            int frameNumber = int.Parse(re.ReadLine());
            GameEvent animationAndFreeze = new AnimationAndFreezeEvent(create.CurrentEventQueue,
                spriteName, animationName, frameNumber);
            animationAndFreeze.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(animationAndFreeze);
        }

        private void CreateApplyInertia(EventCreationCache create, EventStringReader re)
        {
            String spriteName = re.ReadLine();
            // The script gives the direction in whole degrees, converted to radians here. For
            // example, "90" becomes about 1.5708, and "45.5" throws because int.Parse rejects the
            // fraction.
            float direction = MathHelper.ToRadians(int.Parse(re.ReadLine()));
            // Speed is parsed as an int and only then widened to float, so fractional speeds such
            // as "2.5" are rejected.
            float speed = int.Parse(re.ReadLine());
            GameEvent inertiaEvent = new ApplyInertiaEvent(create.CurrentEventQueue,
                spriteName, direction, speed);
            inertiaEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(inertiaEvent);
        }

        private void CreateObstacleActivation(EventCreationCache create, EventStringReader re)
        {
            String obstacleName = re.ReadLine();
            // Only the exact value 1 enables collision. "0", "2" and "-1" all give false, and a
            // non-numeric line throws.
            bool addCollision = int.Parse(re.ReadLine()) == 1;
            GameEvent obstacleActivation = new ObstacleActivationEvent(create.CurrentEventQueue,
                obstacleName, addCollision);
            obstacleActivation.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(obstacleActivation);
        }

        private void CreateAddItem(EventCreationCache create, EventStringReader re)
        {
            string itemName = re.ReadLine();
            // The quantity line must be an integer; its sign and range are passed through
            // unchecked.
            int itemQuantity = int.Parse(re.ReadLine());
            GameEvent addItem = new AddItemEvent(create.CurrentEventQueue, itemName, itemQuantity);
            addItem.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(addItem);
        }

        private void CreateSetHint(EventCreationCache create, EventStringReader re)
        {
            String hintText = re.ReadLine();
            // A script line cannot hold a line break, so the marker "<nl>" stands in for one. For
            // example, "Press A<nl>to jump" becomes two lines of hint text.
            hintText = hintText.Replace("<nl>", "\n");
            GameEvent setHint = new SetHintEvent(create.CurrentEventQueue, hintText);
            setHint.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(setHint);
        }

        private void CreateAddGunnerProgress(EventCreationCache create, EventStringReader re)
        {
            string gunnerName = re.ReadLine();
            GameEvent gunnerProgress = new GunnerProgressEvent(create.CurrentEventQueue, gunnerName);
            gunnerProgress.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(gunnerProgress);
        }

        private void CreateUnlockGunner(EventCreationCache create, EventStringReader re)
        {
            string gunnerName = re.ReadLine();
            GameEvent unlockgunner = new UnlockGunner(create.CurrentEventQueue, gunnerName);
            unlockgunner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(unlockgunner);
        }

        private void CreateUnlockTeleporterButton(EventCreationCache create, EventStringReader re)
        {
            // Takes no arguments; the reader is left untouched.
            GameEvent unlockTeleporterButton = new UnlockTeleporterButton(create.CurrentEventQueue);
            unlockTeleporterButton.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(unlockTeleporterButton);
        }

        private void CreateSelectGunner(EventCreationCache create, EventStringReader re)
        {
            // The index is passed on as read, with no range check here.
            int index = int.Parse(re.ReadLine());
            GameEvent selectGunner = new SelectGunner(create.CurrentEventQueue, index);
            selectGunner.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(selectGunner);
        }

        private void CreateGunnerUnlockScreen(EventCreationCache create, EventStringReader re)
        {
            string gunnerName = re.ReadLine();
            GameEvent gunnerUnlockScreen = new GunnerUnlockScreen(create.CurrentEventQueue, gunnerName);
            gunnerUnlockScreen.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(gunnerUnlockScreen);
        }

        private void CreateSetTutorial(EventCreationCache create, EventStringReader re)
        {
            // The page name is lower-cased with the invariant culture so it matches
            // case-insensitively. The choice line is kept exactly as written.
            string page = re.ReadLine().ToLowerInvariant();
            string choice = re.ReadLine();
            GameEvent tutorial = new SetTutorialEvent(create.CurrentEventQueue, page, choice);
            tutorial.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(tutorial);
        }

        private void CreateSetTutorialNoHero(EventCreationCache create, EventStringReader re)
        {
            // Same parsing as CreateSetTutorial, but the result is a SetTutorialNoHeroEvent.
            string page = re.ReadLine().ToLowerInvariant();
            string choice = re.ReadLine();
            GameEvent tutorial = new SetTutorialNoHeroEvent(create.CurrentEventQueue, page, choice);
            tutorial.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(tutorial);
        }

        private void CreateDodgeTutorial(EventCreationCache create, EventStringReader re)
        {
            // Reads no lines from the script.
            GameEvent tutorial = new SetDodgeTutorialEvent(create.CurrentEventQueue);
            tutorial.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(tutorial);
        }

        private void CreateRemoveTutorial(EventCreationCache create, EventStringReader re)
        {
            // Reuses SetTutorialEvent with both page and choice empty instead of a dedicated event
            // type, and reads no lines.
            GameEvent tutorial = new SetTutorialEvent(create.CurrentEventQueue, "", "");
            tutorial.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(tutorial);
        }

        private void CreateRemoveFromEnemylist(EventCreationCache create, EventStringReader re)
        {
            string enemyName = re.ReadLine();
            GameEvent remove = new RemoveFromEnemyList(create.CurrentEventQueue, enemyName);
            remove.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(remove);
        }
        
        private void CreateSpawnItem(EventCreationCache create, EventStringReader re)
        {
            String itemName = re.ReadLine();
            // ParsePosition is handed the reader, so x must precede y in the script and both come
            // right after the item name.
            PositionExpression xPosition = ParsePosition(re);
            PositionExpression yPosition = ParsePosition(re);
            GameEvent spawn = new SpawnItemEvent(create.CurrentEventQueue, itemName, xPosition, yPosition);
            spawn.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(spawn);
        }
        
        private void CreateCheckItemQuantity(EventCreationCache create, EventStringReader re)
        {
            string itemName = re.ReadLine();
            int itemQuantity = int.Parse(re.ReadLine());
            // The third line is a label name passed on unchanged; no check is made here that such
            // a label exists.
            string label = re.ReadLine();
            GameEvent itemQuantityEvent = new CheckItemQuantityEvent(create.CurrentEventQueue,
                    itemName, itemQuantity, label);
            itemQuantityEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(itemQuantityEvent);
        }

        private void CreateShowMapTitle(EventCreationCache create, EventStringReader re)
        {
            string message = re.ReadLine();
            // Five lines follow the message, read as integers in this fixed order: position,
            // yRatio, fontSize, duration. Any non-integer throws.
            int position = int.Parse(re.ReadLine());
            int yRatio = int.Parse(re.ReadLine());
            int fontSize = int.Parse(re.ReadLine());
            int duration = int.Parse(re.ReadLine());
            GameEvent mapTitleEvent = new MapTitleEvent(create.CurrentEventQueue,
                message, position, yRatio, fontSize, duration);
            mapTitleEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(mapTitleEvent);
        }

        private void CreateDustEffect(EventCreationCache create, EventStringReader re)
        {
            PositionExpression xPosExp = ParsePosition(re);
            PositionExpression yPosExp = ParsePosition(re);
            // The velocities are whole numbers; they are read after both position expressions.
            int xVelocity = int.Parse(re.ReadLine());
            int yVelocity = int.Parse(re.ReadLine());
            GameEvent dustEffect = new CreateDustEffectEvent(create.CurrentEventQueue, xPosExp, yPosExp,
                xVelocity, yVelocity);
            dustEffect.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(dustEffect);
        }

        private void CreateCreateSpriteSpray(EventCreationCache create, EventStringReader re)
        {
            // The animation line comes second in the script but is passed last to the constructor.
            // Keep the read order and the argument order separate when editing.
            string spriteName = re.ReadLine();
            string animation = re.ReadLine();
            var xpos = ParsePosition(re);
            var ypos = ParsePosition(re);
            int amount = Parse.AsInt(re.ReadLine());
            float speed = Parse.AsFloat(re.ReadLine());
            // Only the direction goes through Geometry.Rad. angleVariation and the other tuning
            // values are passed on exactly as parsed.
            float direction = Geometry.Rad(Parse.AsFloat(re.ReadLine()));
            float angleVariation = Parse.AsFloat(re.ReadLine());
            float motionVariation = Parse.AsFloat(re.ReadLine());
            float gravity = Parse.AsFloat(re.ReadLine());
            float damping = Parse.AsFloat(re.ReadLine());
            float minimumSpeed = Parse.AsFloat(re.ReadLine());
            GameEvent spraySprites = new CreateSpriteSprayEvent(create.CurrentEventQueue,
                spriteName, xpos, ypos, amount, speed, direction, angleVariation,
                motionVariation, gravity, damping, minimumSpeed, animation);
            spraySprites.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(spraySprites);
        }

        /// <summary>
        /// Reads exactly the same twelve lines as CreateCreateSpriteSpray. The only difference is
        /// that Gravity is switched on after construction; the cast cannot fail because the object
        /// was just created as a CreateSpriteSprayEvent.
        /// </summary>
        private void CreateSpriteSprayWithGravity(EventCreationCache create, EventStringReader re)
        {
            string spriteName = re.ReadLine();
            string animation = re.ReadLine();
            var xpos = ParsePosition(re);
            var ypos = ParsePosition(re);
            int amount = Parse.AsInt(re.ReadLine());
            float speed = Parse.AsFloat(re.ReadLine());
            float direction = Geometry.Rad(Parse.AsFloat(re.ReadLine()));
            float angleVariation = Parse.AsFloat(re.ReadLine());
            float motionVariation = Parse.AsFloat(re.ReadLine());
            float gravity = Parse.AsFloat(re.ReadLine());
            float damping = Parse.AsFloat(re.ReadLine());
            float minimumSpeed = Parse.AsFloat(re.ReadLine());
            GameEvent spraySprites = new CreateSpriteSprayEvent(create.CurrentEventQueue,
                spriteName, xpos, ypos, amount, speed, direction, angleVariation,
                motionVariation, gravity, damping, minimumSpeed, animation);
            ((CreateSpriteSprayEvent)spraySprites).Gravity = true;
            spraySprites.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(spraySprites);
        }

        private void CreateOpenItemMenu(EventCreationCache create, EventStringReader re)
        {
            GameEvent menu = new OpenItemMenu(create.CurrentEventQueue);
            menu.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(menu);
        }

        private void CreateAddAlias(EventCreationCache create, EventStringReader re)
        {
            string keyCode = re.ReadLine();
            string actionName = re.ReadLine();
            // The first line is passed as the key code and the second as the action name, both
            // unparsed.
            GameEvent incrementQuantityEvent = new AddAliasEvent(create.CurrentEventQueue,
                keyCode, actionName);
            incrementQuantityEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(incrementQuantityEvent);
        }

        private void CreateCallFunction(EventCreationCache create, EventStringReader re)
        {
            string entityName = re.ReadLine();
            string goname = re.ReadLine();
            // The third line holds both the function name and its argument list; GetParameters
            // splits it into the name and the converted argument values.
            string parameterString = re.ReadLine();
            string functionName;
            object[] parameters;
            GetParameters(parameterString, out functionName, out parameters);

            GameEvent function = new CallFunctionEvent(create.CurrentEventQueue,
                entityName, goname, functionName, parameters);
            
            function.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(function);
        }

        private void CreateCallLua(EventCreationCache create, EventStringReader re)
        {
            // Reads the Lua text itself, then builds the same event as the overload below.
            string luaLine = re.ReadLine();

            GameEvent luaEvent = new CallLuaFunction(create.CurrentEventQueue,
                re, luaLine, re.LineNumber, re.OldIncorrectLineNumber);

            luaEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(luaEvent);
        }

        /// <summary>
        /// Overload for callers that have already read the Lua text; it consumes nothing further
        /// from the reader.
        /// </summary>
        private void CreateCallLua(EventCreationCache create, string luaLine, EventStringReader re)
        {
            GameEvent luaEvent = new CallLuaFunction(create.CurrentEventQueue,
                re, luaLine, re.LineNumber, re.OldIncorrectLineNumber);

            luaEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(luaEvent);
        }

        /// <summary>
        /// The line has the form name:range, for example "door:3-5&amp;!7". Only the first two
        /// colon-separated parts are used, and a line without a colon throws
        /// IndexOutOfRangeException at split[1].
        /// </summary>
        private void CreateFlagRegion(EventCreationCache create, EventStringReader re, string line)
        {
            var split = line.Split(new[] { ':' });

            string name = split[0];
            FlagRange range = ParseFlagRange(split[1]);

            // The very next script line must be exactly "{", with no surrounding whitespace, or
            // building stops with an exception.
            string leftBrace = re.ReadLine();
            if (leftBrace == "{")
            {
                FlagRegion region = new FlagRegion(name, range);
                // The region stays on the stack until the matching closing brace.
                // CreateRightCurlyBrace pops it there and emits the same label.
                create.RegionStack.Push(region);

                // The check event and the closing label both use region.ToLabel(), which ties the
                // start of the region to its end.
                string label = region.ToLabel();
                var evt = new CheckFlagRegion(create.CurrentEventQueue, name, range, label);
                evt.onFinish += create.CurrentEventQueue.AddNextEvent;
                create.CurrentEventQueue.Enqueue(evt);
            }
            else
            {
                throw new Exception("Expected a left brace to mark the startof the flag region.");
            }
        }

        /// <summary>
        /// Builds the sets of flag numbers that must be true and that must be false. Terms are
        /// joined with '&amp;', a leading '!' marks a false term, and "a-b" means every number from
        /// a to b inclusive. For example, "3-5&amp;!7" gives true {3,4,5} and false {7}.
        /// </summary>
        private FlagRange ParseFlagRange(string lineAfterColon)
        {
            var trueHashSet = new HashSet<int>();
            var falseHashSet = new HashSet<int>();

            var andSplit = lineAfterColon.Split( '&' );

            foreach(string s in andSplit)
            {
                int lowBound = 0, highBound = 0;

                // The '!' is tested before any trimming, so it counts only when it is the very
                // first character of the term.
                bool isFalse = s.StartsWith( "!" );
                string justRange = s.Trim(new char [ ] { '!' }).Trim();

                // A term with a dash is a range and anything else is a single flag number. For
                // "8", low and high are both 8, so the loop adds just 8.
                if( justRange.Contains( '-' ))
                {
                    string [ ] split = justRange.Split( '-' );
                    lowBound = Parse.AsInt( split [ 0 ] );
                    highBound = Parse.AsInt( split [ 1 ] );
                }
                else
                {
                    highBound = lowBound = Parse.AsInt( justRange );
                }

                HashSet<int> hashSet = isFalse ? falseHashSet : trueHashSet;
                // The upper bound is inclusive. When low is greater than high, as in "5-3",
                // nothing is added, and numbers repeated across terms collapse in the hash set.
                for( int i = lowBound; i < highBound + 1; i++)
                {
                    hashSet.Add( i );
                }
            }

            // The original text is kept alongside the two arrays; the arrays are in hash-set
            // enumeration order, not sorted.
            return new FlagRange(lineAfterColon, trueHashSet.ToArray(), falseHashSet.ToArray());
        }

        private void CreateSetSpriteVariable(EventCreationCache create, EventStringReader re)
        {
            string spriteName = re.ReadLine();
            string varName = re.ReadLine();
            string variable = re.ReadLine();
            // The trailing false is the only difference from CreateSetSpriteProperty, which passes
            // true with the same three lines.
            GameEvent set = new SetSpriteVariableEvent(create.CurrentEventQueue, spriteName,
                varName, variable, false);
            set.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(set);
        }

        private void CreateSetSpriteProperty(EventCreationCache create, EventStringReader re)
        {
            string spriteName = re.ReadLine();
            string varName = re.ReadLine();
            string newval = re.ReadLine();
            GameEvent set = new SetSpriteVariableEvent(create.CurrentEventQueue, spriteName,
                varName, newval, true);
            set.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(set);
        }

        private void CreateSetVariable(EventCreationCache create, EventStringReader re)
        {
            string entityName = re.ReadLine();
            string goName = re.ReadLine();
            string varName = re.ReadLine();
            string variable = re.ReadLine();
            // Reads entity, game object, variable name and value, in that order. The final false
            // separates this from CreateSetProperty, which passes true.
            GameEvent set = new SetVariableEvent(create.CurrentEventQueue, entityName,
                goName, varName, variable, false);
            set.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(set);
        }

        private void CreateSetProperty(EventCreationCache create, EventStringReader re)
        {
            string entityName = re.ReadLine();
            string goName = re.ReadLine();
            string varName = re.ReadLine();
            string newval = re.ReadLine();
            GameEvent set = new SetVariableEvent(create.CurrentEventQueue, entityName,
                goName, varName, newval, true);
            set.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(set);
        }

        private void CreateIf(EventCreationCache create, EventStringReader re)
        {
            // Two forms are accepted: a dotted variable path such as "player.stats.hasKey", or a
            // call such as "player.stats.Has('key',2)". ContainsParentheses decides which form is
            // parsed.
            string line = re.ReadLine().Trim();

            if (!ContainsParentheses(line))
            {
                string[] split = line.Split(".".ToCharArray());
                string entityName = null, variableName, goName = null;
                // Exactly three parts give entity, game object and variable. Any other count is
                // read as entity.variable with goName left null, and a line with no dot throws at
                // split[1].
                if (split.Length == 3)
                {
                    entityName = split[0];
                    goName = split[1];
                    variableName = split[2];
                }
                else
                {
                    entityName = split[0];
                    variableName = split[1];
                }
                GameEvent c = new CheckBoolean(create.CurrentEventQueue, entityName, goName, variableName);
                c.onFinish += create.CurrentEventQueue.AddNextEvent;
                create.CurrentEventQueue.Enqueue(c);
            }
            else
            {
                // The call form expects entity, game object and call as the first three
                // dot-separated parts. Only split[2] is parsed as the call.
                string[] split = line.Split(".".ToCharArray());
                string entityName = split[0];
                string goName = split[1];
                string remainder = split[2];
                int start = remainder.IndexOf('(');
                string functionName = remainder.Substring(0, start);
                string[] parameterStrings = null;
                // An empty argument list "()" leaves both parameterStrings and parameters null, so
                // the event gets null instead of an empty array.
                if (!remainder.Contains( "()" ))
                {
                    var endPass = remainder.Substring(start + 1);
                    // Splitting on both ',' and ')' leaves an empty last entry from the closing
                    // parenthesis, which the Length - 1 below drops. For example,
                    // "'door',2,3f,true)" gives five pieces and four parameters.
                    parameterStrings = endPass.Split(",)".ToCharArray());
                }
                
                object[] parameters = null;
                if (parameterStrings != null)
                {
                    parameters = new object[parameterStrings.Length - 1];
                }
                
                if (parameters != null)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // The checks run in a fixed order. A quoted value stays a string even when
                        // it ends in 'f', so "'elf'" becomes elf rather than a float. Anything
                        // that is not a quoted string, an f-suffixed float or exactly "true" or
                        // "false" must be an integer, or int.Parse throws.
                        if (parameterStrings[i].StartsWith("'"))
                        {
                            // Drops the last character and then the first, removing the two
                            // quotes: "'door'" becomes door.
                            var noStart = parameterStrings[i].Remove(parameterStrings[i].Length-1);
                            var noEnd = noStart.Remove(0, 1);
                            parameters[i] = noEnd;
                        }
                        else if (parameterStrings[i].EndsWith("f"))
                        {
                            // Strips the trailing 'f' before parsing, so "3f" becomes the float 3.
                            var noend = parameterStrings[i].Remove(parameterStrings[i].Length - 1);
                            parameters[i] = Parse.AsFloat(noend);
                        }
                        else if (parameterStrings[i] == "true" || parameterStrings[i] == "false")
                        {
                            if (parameterStrings[i] == "true")
                            {
                                parameters[i] = true;
                            }
                            else
                            {
                                parameters[i] = false;
                            }
                        }
                        else
                        {
                            parameters[i] = int.Parse(parameterStrings[i]);
                        }
                    }
                }
                GameEvent c = new CheckBooleanFunction(create.CurrentEventQueue,
                    entityName, goName, functionName, parameters);
                c.onFinish += create.CurrentEventQueue.AddNextEvent;
                create.CurrentEventQueue.Enqueue(c);
            }
        }
        
        /// <summary>
        /// Passes terminator true, so the shared helper builds an AwaitTerminateEvent; the argument
        /// parsing is identical to CreateWaitUntil.
        /// </summary>
        private void CreateTerminateWhen(EventCreationCache create, EventStringReader re)
        {
            GameEvent event2 = CreateAwaitConditionEvent(create, re, true);
            create.CurrentEventQueue.Enqueue(event2);
            event2.onFinish += create.CurrentEventQueue.AddNextEvent;
        }

        private void CreateGotoIf(EventCreationCache create, EventStringReader re)
        {
            // The first line is the condition, passed on only trimmed. The second must be a Lua
            // line starting with "->".
            string condition = re.ReadLine().Trim();
            string gotoString = re.ReadLine().Trim();
            if (!gotoString.StartsWith("->"))
            {
                throw new ArgumentException("\">> goto if\" expects a lua line starting with -> as its second argument.");
            }
            // The "->" prefix is replaced by "return ", so "-> 'ending'" becomes "return
            // 'ending'".
            gotoString = "return " + gotoString.Substring(2).Trim();

            GameEvent gotoIf = new GotoIf(create.CurrentEventQueue, re, condition, gotoString,
                re.LineNumber, re.OldIncorrectLineNumber);
            gotoIf.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(gotoIf);
        }

        private void CreateWaitUntil(EventCreationCache create, EventStringReader re)
        {
            // Passes terminator false, so the shared helper builds an AwaitConditionEvent.
            GameEvent event2 = CreateAwaitConditionEvent(create, re, false);
            event2.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(event2);
        }

        /// <summary>
        /// Parses one condition line into an await event; the terminator flag only picks which of
        /// the two event types is built from the same arguments. The caller must subscribe onFinish
        /// and enqueue the result, since this helper does neither.
        /// </summary>
        private GameEvent CreateAwaitConditionEvent(EventCreationCache create, EventStringReader re, bool terminator)
        {
            GameEvent event2;
            string line = re.ReadLine().Trim();
            // Checked first, so "lua(...)" text is treated as Lua even when it contains
            // parentheses or dots.
            if (line.StartsWith("lua(") && line.EndsWith(")"))
            {
                // Removes "lua(" and the final ")": "lua(x > 3)" has length 10, so Substring(4, 5)
                // gives "x > 3".
                line = line.Substring(4, line.Length - 5);
                if (terminator)
                    event2 = new AwaitTerminateEvent(create.CurrentEventQueue, re, line, re.LineNumber, re.OldIncorrectLineNumber);
                else
                    event2 = new AwaitConditionEvent(create.CurrentEventQueue, re, line, re.LineNumber, re.OldIncorrectLineNumber);
            }
            else if (line.StartsWith("->"))
            {
                // Same rewrite as in CreateGotoIf: "-> done" becomes "return done".
                string gotoString = "return " + line.Substring(2).Trim();
                if (terminator)
                    event2 = new AwaitTerminateEvent(create.CurrentEventQueue, re, gotoString, re.LineNumber, re.OldIncorrectLineNumber);
                else
                    event2 = new AwaitConditionEvent(create.CurrentEventQueue, re, gotoString, re.LineNumber, re.OldIncorrectLineNumber);
            }
            else if (!ContainsParentheses(line))
            {
                // Unlike CreateIf, this path needs all three parts entity.go.variable; a two-part
                // line throws at strArray[2].
                string[] strArray = line.Split(".".ToCharArray());
                string entityName = strArray[0];
                string goName = strArray[1];
                string variableName = strArray[2];
                if (terminator)
                    event2 = new AwaitTerminateEvent(create.CurrentEventQueue, entityName, goName, variableName);
                else
                    event2 = new AwaitConditionEvent(create.CurrentEventQueue, entityName, goName, variableName);
            }
            else
            {
                string[] strArray = line.Split(".".ToCharArray());
                string entityName = strArray[0];
                string goname = strArray[1];
                string remainder = strArray[2];
                // Call arguments are converted by GetParameters here, not by the inline conversion
                // loop in CreateIf.
                GetParameters(remainder, out string functionName, out object[] parameters);
                if (terminator)
                    event2 = new AwaitTerminateEvent(create.CurrentEventQueue, entityName, goname, functionName, parameters);
                else
                    event2 = new AwaitConditionEvent(create.CurrentEventQueue, entityName, goname, functionName, parameters);
            }
            return event2;
        }

        private void CreateSetFramerate(EventCreationCache create, EventStringReader re)
        {
            // The frame rate may be fractional, because it is read through Parse.AsFloat.
            float framerate = Parse.AsFloat(re.ReadLine());

            var e = new ApplyFrameRate(create.CurrentEventQueue, framerate);
            e.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(e);
        }
        private void CreateRemoveCollision(EventCreationCache create, EventStringReader re)
        {
            int x = int.Parse(re.ReadLine());
            int y = int.Parse(re.ReadLine());

            // The single-cell form takes one x and one y; the operation is chosen by the "remove"
            // or "add" string.
            var f = new ModifyCollisionEvent(create.CurrentEventQueue, "remove", x, y, false);
            f.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(f);
        }
        private void CreateRemoveCollisionArea(EventCreationCache create, EventStringReader re)
        {
            int x0 = int.Parse(re.ReadLine());
            int y0 = int.Parse(re.ReadLine());
            int x1 = int.Parse(re.ReadLine());
            int y1 = int.Parse(re.ReadLine());

            // The area form reads the corner values in the order x0, y0, x1, y1.
            var f = new ModifyCollisionEvent(create.CurrentEventQueue, "remove", x0, y0, x1, y1, false);
            f.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(f);
        }
        private void CreateAddCollision(EventCreationCache create, EventStringReader re)
        {
            int x = int.Parse(re.ReadLine());
            int y = int.Parse(re.ReadLine());

            var f = new ModifyCollisionEvent(create.CurrentEventQueue, "add", x, y, false);
            f.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(f);
        }
        private void CreateAddCollisionArea(EventCreationCache create, EventStringReader re)
        {
            int x0 = int.Parse(re.ReadLine());
            int y0 = int.Parse(re.ReadLine());
            int x1 = int.Parse(re.ReadLine());
            int y1 = int.Parse(re.ReadLine());

            var f = new ModifyCollisionEvent(create.CurrentEventQueue, "add", x0, y0, x1, y1, false);
            f.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(f);
        }
        private void CreateAddPlatformCollisions(EventCreationCache create, EventStringReader re)
        {
            int x0 = int.Parse(re.ReadLine());
            int y0 = int.Parse(re.ReadLine());
            int x1 = int.Parse(re.ReadLine());
            int y1 = int.Parse(re.ReadLine());

            // Identical to CreateAddCollisionArea except that the trailing flag is true, the only
            // call in this group that passes true.
            var f = new ModifyCollisionEvent(create.CurrentEventQueue, "add", x0, y0, x1, y1, true);
            f.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(f);
        }
        private void CreateActivateRoom(EventCreationCache create, EventStringReader re)
        {
            // Room numbers are comma-separated on one line, for example "3,4,7" gives [3, 4, 7].
            // An empty entry, such as one left by a trailing comma, makes int.Parse throw.
            string[] rooms = re.ReadLine().Split(",".ToCharArray());
            var roomList = new List<int>();

            for (int i = 0; i < rooms.Length; i++)
            {
                roomList.Add(int.Parse(rooms[i]));
            }

            var f = new ModifyRoomEvent(create.CurrentEventQueue, roomList, true);
            f.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(f);
        }
        private void CreateDeactivateRoom(EventCreationCache create, EventStringReader re)
        {
            string[] splitText = re.ReadLine().Split(",".ToCharArray());
            var roomList = new List<int>();

            for (int i = 0; i < splitText.Length; i++)
            {
                roomList.Add(int.Parse(splitText[i]));
            }

            // Same parsing as CreateActivateRoom; false selects deactivation.
            var f = new ModifyRoomEvent(create.CurrentEventQueue, roomList, false);
            f.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(f);
        }

        private void CreateLeftCurlyBrace(EventCreationCache create, EventStringReader re)
        {
            // An opening brace is enqueued as a plain label and does not touch RegionStack.
            GameEvent curlyBrace = new EventLabel(create.CurrentEventQueue, "{");
            curlyBrace.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(curlyBrace);
        }

        private void CreateRightCurlyBrace(EventCreationCache create, EventStringReader re)
        {
            // Only flag regions push onto RegionStack, so while one is open, the next closing
            // brace ends it and emits that region's label, whichever opening brace it pairs with
            // in the script.
            if (create.RegionStack.Count > 0)
            {
                FlagRegion region = create.RegionStack.Pop();
                GameEvent rightBrace = new EventLabel(create.CurrentEventQueue, region.ToLabel());
                rightBrace.onFinish += create.CurrentEventQueue.AddNextEvent;
                create.CurrentEventQueue.Enqueue(rightBrace);
            }
            else
            {
                // With no open flag region, the closing brace becomes a plain "}" label, matching
                // the "{" label from CreateLeftCurlyBrace.
                GameEvent rightBrace = new EventLabel(create.CurrentEventQueue, "}");
                rightBrace.onFinish += create.CurrentEventQueue.AddNextEvent;
                create.CurrentEventQueue.Enqueue(rightBrace);
            }
        }

        private void CreateSkip(EventCreationCache create, EventStringReader re)
        {
            // The skip point is marked by an EventLabel whose label text is ">> Skip".
            GameEvent skip = new EventLabel(create.CurrentEventQueue, ">> Skip");
            skip.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(skip);
        }

        private void CreateBlackScreen(EventCreationCache create, EventStringReader re)
        {
            GameEvent blackScreen = new BlackScreenEvent(create.CurrentEventQueue);
            blackScreen.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(blackScreen);
        }

        private void CreateFadeToBlack(EventCreationCache create, EventStringReader re)
        {
            // Uses a fixed step value of 7 with the flag true; the script supplies no arguments.
            GameEvent fadeEvent = new FadeToBlackEvent(create.CurrentEventQueue, 7, true);
            fadeEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(fadeEvent);
        }

        private void CreateFadeToBlackSteps(EventCreationCache create, EventStringReader re)
        {
            // The step count is clamped to 0..255 before use, so "300" becomes 255 and "-5"
            // becomes 0.
            var read = Parse.AsInt(re.ReadLine());
            read = Utility.Clamp(read, 0, 255);
            GameEvent fadeToBlackEvent = new FadeToBlackEvent(create.CurrentEventQueue, read, true);
            fadeToBlackEvent.onFinish += create.CurrentEventQueue.AddNextEvent;
            create.CurrentEventQueue.Enqueue(fadeToBlackEvent);
        }
    }
}
