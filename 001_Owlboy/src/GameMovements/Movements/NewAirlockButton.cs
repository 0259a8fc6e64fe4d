/*
 * Turns a floor button into the airlock switch. While the hero or any gunner touches it, it closes
 * the airlocks through the AirlockManager and shows the pressed animation. When nothing touches
 * it, a non-permanent button opens the airlocks if it was pressed on the previous update and fires
 * the optional release event; a permanent button leaves things as they are. The press and release
 * event names are optional arguments, registered with the level at construction.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class NewAirlockButton : SpriteAnimator
    {
        private bool permanent = false;
        private bool onButtonLastStep;
        private GamedevUtility.Option<string> onPress;
        private GamedevUtility.Option<string> onLeave;
        
        private AirlockManager manager;

        public NewAirlockButton(Level level, TextureSprite self) : this(level, self, "") { }

        public NewAirlockButton(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // permanent defaults to false, and either event may be absent, in which case the Try
            // calls do nothing.
            permanent = args.GetMaybe<bool>("permanent").OrElse(false);
            onPress = args.GetMaybe<string>("pressEvent");
            onLeave = args.GetMaybe<string>("releaseEvent");
            
            onPress.Try(str => LevelCreator.AddEvent(level, str));
            onLeave.Try(str => LevelCreator.AddEvent(level, str));

            self.CreateAnimations(level, 2, true);

            self.DefineAnimation(1, 0, 0, 0, -1, "unpressed");
            self.DefineAnimation(1, 0, 0, 0, -1, "pressed");

            // A small 20×10 touch area starting 10 pixels left of and above the origin.
            self.SetCollisionDefinition(-10, -10, 20, 10);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // This lookup relies on the AirlockManager constructor having already registered under
            // this key.
            manager = level.npcList["AirlockManager"].GetAnimator<AirlockManager>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            var activators = Activators();
            if (self.CollidesWith(activators))
            {
                // Runs on every update while touched, not just on the first contact.
                manager.CloseAirlocks();
                onPress.Try(str => LevelCreator.StartEvent(level, str));

                self.Animator.PlayAnimation("pressed");
                onButtonLastStep = true;
            }
            else if (!permanent)
            {
                // onButtonLastStep limits reopening to the first update after contact ends.
                if (onButtonLastStep)
                {
                    manager.OpenAirlocks();
                }

                onLeave.Try(str => LevelCreator.StartEvent(level, str));

                self.Animator.PlayAnimation("unpressed");
                onButtonLastStep = false;
            }
        }

        IEnumerable<Sprite> Activators()
        {
            // The hero counts alongside every gunner as something that can press the button.
            return level.gunnerList.Append(level.hero);
        }
    }
}
