/*
 * Turns a sprite into a floor button. The button counts as pressed while the hero, the gunner
 * sprite or any presser sprite collected at construction overlaps a 32x32 area just above it.
 * Update detects press and release edges through _pressed and calls PushButton or ReleaseButton,
 * which switch the animation frame and queue the configured event. In press-once mode Update never
 * releases the button, so it stays down after the first press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class ButtonMovement : SpriteAnimator
    {
        private Rectangle _checkRect;
        private TextureSprite _self;
        private bool _pressed;
        private TextureSpriteAnimator _anims;
        private string _pushEvent;
        private List<TextureSprite> _buttonPressers;
        private bool _pressOnlyOnce;
        private bool _hasBeenPressed;
        private string _releaseEvent = "";
        private bool _hasBeenReleased;

        public ButtonMovement(SpriteHandler sprHandler, TextureSprite self, string[] args) : base(sprHandler)
        {
            _self = self;
            _anims = MovementCreator.currentAnim;
            // args[0] is the push event and args[1] the optional release event; an args[2] equal
            // to "true" makes the button press-once.
            _pushEvent = args[0];

            if (args[0] != null)
            {
                _pushEvent = args[0];
                _spriteHandler.AddCustomEvent(args[0]);
            }

            if (args.Length > 1)
            {
                _releaseEvent = args[1];
                _spriteHandler.AddCustomEvent(args[1]);
            }

            if(args.Length > 2 && args[2] == "true")
            {
                _pressOnlyOnce = true;
            }
            // The area is centred on the sprite's X and extends 32 px above its Y; a button at
            // (100, 200) checks x 84..116, y 168..200.
            _checkRect = new Rectangle(_self.X-(32/2), _self.Y-(32 / 1), 32, 32);
            self.UpdateOffscreen = true;

            _buttonPressers = new List<TextureSprite>();

            // The presser list is built once, so only sprites present at construction can hold the
            // button down: NPCs whose ID starts with "Seism", and enemies carrying an EnemyStatue
            // animator.
            foreach (var npc in level.npcList.Values.OfType<TextureSprite>().Where(ts => ts.spriteID.StartsWith("Seism")))
            {
                _buttonPressers.Add(npc);
            }

            foreach (var enemy in level.enemyList.Values.SelectMany(s => s.SpriteAnimators.OfType<EnemyStatue>(), (s, statueMove) => s as TextureSprite))
            {
                _buttonPressers.Add(enemy);
            }
        }

        public void PushButton()
        {
            _anims.setAnimation(1, false, 0);
            if (!PressDeactivated)
            {
                if (_pushEvent != null)
                {
                    // The event is queued only when no game event is running; otherwise the press
                    // is not recorded as done.
                    if (level.gameEvents.isEmpty())
                    {
                        level.availableEvents[_pushEvent].AddNextEvent(null, null);
                        _hasBeenPressed = true;
                    }
                }
            }
        }

        public void ReleaseButton()
        {
            _anims.setAnimation(0, false, 0);
            if(!ReleaseDeactivated)
            {
                // An empty string means no release event was given.
                if(_releaseEvent != "")
                {
                    if(level.gameEvents.isEmpty())
                    {
                        level.availableEvents[_releaseEvent].AddNextEvent(null, null);
                        _hasBeenReleased = true;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the button into its pressed, press-once, already-pressed state without queuing the
        /// event, so later presses never fire it.
        /// </summary>
        public void FakePress()
        {
            _anims.setAnimation(1, false, 0);
            _pressed = true;
            _pressOnlyOnce = true;
            _hasBeenPressed = true;

        }

        private bool PressDeactivated{get
        {
            return _pressOnlyOnce && _hasBeenPressed;
        }}

        private bool ReleaseDeactivated { get
        {
            return _pressOnlyOnce && _hasBeenReleased;
        } }
 
        public override void Update(Sprite parent)
        {
            base.Update(parent);    

            //Check if something is on the button
            bool somethingOnButton = level.hero.collisionRect.Intersects(_checkRect) || level.sprGunner.collisionRect.Intersects(_checkRect);

            //Do it again for buttonpushers
            foreach (TextureSprite buttonpusher in _buttonPressers)
            {
                somethingOnButton |= buttonpusher.collisionRect.Intersects(_checkRect);
            }

            //Update button animation
            if(somethingOnButton)
            {
                if(!_pressed)
                {
                    _pressed = true;
                    PushButton();
                }
            }else
            {
                // In press-once mode the button never returns to the up frame or calls
                // ReleaseButton.
                if(!_pressOnlyOnce)
                {
                    _anims.setAnimation(0, false, 0);
                    if(_pressed)
                    {
                        _pressed = false;
                        ReleaseButton();
                    }

                }
            }
        }
    }
}
