/*
 * Runs a named EffectCreator method chosen by reflection, with arguments taken from the event
 * script. A public instance method is preferred and is called on level.effects. If there is none,
 * a public static method of that name is called with no target. PositionExpression arguments are
 * evaluated when the event runs, and the event finishes at once.
 */
using GamedevUtility;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Reflection;

namespace Owlboy.GameEvents.EventClasses
{
    public class CreateEffectEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string functionName;
        object[] parameterList;

        public CreateEffectEvent(EventQueue thisQueue, string functionName, object[] parameterList) : base(thisQueue)
        {
            this.functionName = functionName;
            this.parameterList = parameterList;
        }

        public override void createEvent()
        {
            base.createEvent();

            Type type = typeof(EffectCreator);
            bool isStatic = false;
            // Looking the method up by name alone means an overloaded name makes GetMethod throw
            // AmbiguousMatchException.
            var method = type.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public);
            if(method == null)
            {
                method = type.GetMethod(functionName, BindingFlags.Static | BindingFlags.Public);
                isStatic = true;
            }
            // parameterList must not be null here, since its Length is read, and its count must
            // match the chosen method's parameters.
            var evaluatedParams = new object[parameterList.Length];
            for (int i = 0; i < parameterList.Length; i++)
            {
                var current = parameterList[i];
                if (current is PositionExpression)
                {
                    var pos = (PositionExpression)current;
                    evaluatedParams[i] = EvaluatePosition(pos);
                }
                else
                {
                    evaluatedParams[i] = parameterList[i];
                }
            }

            if(isStatic)
            {
                method.Invoke(null, evaluatedParams);
            }
            else
            {
                method.Invoke(level.effects, evaluatedParams);
            }
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
