/*
 * Calls a named public method, through reflection, on a movement animator of one or more sprites.
 * The constructor splits a comma-separated sprite name into a list. createEvent resolves each
 * sprite from the queue or, failing that, from level.storedSprites, and finds the first animator
 * whose movement name matches. It then evaluates any PositionExpression arguments and invokes the
 * method. The event finishes at once, raising onFinish before destroy.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Owlboy.GameEvents.EventClasses
{
    public class CallFunctionEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string movementName;
        [EventDebuggerDisplay]
        string functionName;
        object[] parameterList;
        List<string> spriteList;

        public CallFunctionEvent(EventQueue thisQueue, string spriteName, string movementName, string functionName, object[] parameterList) : base(thisQueue)
        {
            this.movementName = movementName;
            this.functionName = functionName;
            this.parameterList = parameterList;

            // "crate1,crate2" becomes two entries; spaces are not trimmed, so "a, b" yields " b".
            // A name without commas is kept as a single entry.
            var split = spriteName.Split(new char[] { ',' });
            if(split.Length > 1)
            {
                spriteList = split.ToList();
            }
            else
            {
                spriteList = new List<string>();
                spriteList.Add(spriteName);
            }
        }

        public override void createEvent()
        {
            base.createEvent();
            bool found = false;
            foreach(var item in spriteList)
            {
                Sprite sprite = thisQueue.GetSprite(item);

                if (sprite == null)
                {
                    sprite = level.storedSprites[item];
                }

                for (int i = 0; i < sprite.SpriteAnimators.Count; i++)
                {
                    var currentAnimator = sprite.SpriteAnimators[i];
                    var movementTypeName = currentAnimator.GetMovementName().ToLowerInvariant();
                    // Either GetMovementName() or movementType may match, both compared in lower
                    // case, so "Gravity" and "gravity" select the same animator.
                    if (movementTypeName == movementName.ToLowerInvariant() || movementName.ToLowerInvariant() == currentAnimator.movementType.ToLowerInvariant())
                    {
                        var type = currentAnimator.GetType();
                        // GetMethod with only a name finds public methods, and the number of
                        // supplied arguments must fit that method's parameters.
                        var method = type.GetMethod(functionName);
                        // A null parameterList calls the method with no arguments;
                        // PositionExpression entries are evaluated now, so they reflect positions
                        // at the moment the event runs.
                        var parms = parameterList == null ? new object[0] : new object[parameterList.Length];
                        for (int j = 0; j < parms.Length; j++)
                        {
                            var current = parameterList[j];
                            if(current is PositionExpression)
                            {
                                var pos = (PositionExpression)current;
                                var val = EvaluatePosition(pos);
                                parms[j] = val;
                            }
                            else
                            {
                                parms[j] = current;
                            }
                        }

                        try
                        {
                            method.Invoke(currentAnimator, parms);
                        }
                        catch(Exception exc)
                        {
                            var text = "Calling a function in " + thisQueue.EventFileName + " failed with the following message:";
                            // Reflection wraps the called method's exception, so its
                            // InnerException message is what gets reported, prefixed with the
                            // event file name.
                            throw new Exception(text + exc.InnerException.Message);
                        }

                        found = true;
                        // Only the first matching animator on each sprite is called.
                        break;
                    }
                }

                if (!found)
                {
                    GameInfo.AddLog("Movement(" + movementName + ") not found in sprite(" + item + ") in " + thisQueue.EventFileName + " event");
                }
            }
            
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
