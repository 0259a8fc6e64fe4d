/*
 * A pressure button that drives the airlock doors named in its constructor arguments. Stepping on
 * it runs one action and stepping off runs the opposite one; either the hero or the gunner sprite
 * can press it. The constructor reads optional leading flags from the argument array, then looks
 * up each remaining argument in the level's obstacle list and collects the DoorAirlock animators
 * found on those sprites. Update uses _pushed so an action fires only on the frame contact starts
 * or ends. The open, close and reverse helpers also switch the button's own two-slot animation,
 * and reverse also sets the level's flight state.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    [Obsolete]
    public class AirLockButton : SpriteAnimator
    {
        /// <summary>
        /// True while something overlaps the button. Door actions fire when this flag changes, not
        /// on every frame of overlap.
        /// </summary>
        private bool _pushed;
        private TextureSprite _self;
        private TextureSpriteAnimator anims;
        private List<DoorAirlock> _doorList;

        private bool opens;
        private bool reverses;
        private bool causesFlying;

        /// <summary>
        /// Arguments are read in order: an optional "true"/"false" that sets opens, then an
        /// optional "reverseFlying" or "reverseNoFlying", then obstacle names. Each flag that is
        /// read is dropped with Skip(1), so the next check sees the new first element; for example,
        /// ["false","reverseFlying","doorA"] leaves ["doorA"].
        /// </summary>
        public AirLockButton(SpriteHandler sprHandler, TextureSprite self, string[] arguments) 
            : base(sprHandler.level, self)
        {
            _self = self;
            _doorList = new List<DoorAirlock>();
            self.SetCollisionDefinition(new Rectangle(-16, -32, 32, 32));
            // Two animation slots: OpenAirlocks shows slot 1 and CloseAirlocks shows slot 0.
            anims = new TextureSpriteAnimator(sprHandler, 2);
            anims.setAnimationDetails(0, 1, 0, 0, 0.0f, -1, "", 0, null);
            anims.setAnimationDetails(1, 1, 0, 0, 0.0f, -1, "", 0, null);
            anims.active = true;
            _self.AddAnimator(anims);

            if(arguments[0] == "true" || arguments[0] == "false")
            {
                opens = bool.Parse(arguments[0]);
                arguments = arguments.Skip(1).ToArray();
            } 
            if(arguments[0] == "reverseFlying")
            {
                reverses = true;
                causesFlying = true;
                arguments = arguments.Skip(1).ToArray();
            }
            else if (arguments[0] == "reverseNoFlying")
            {
                reverses = true;
                causesFlying = false;
                arguments = arguments.Skip(1).ToArray();
            }

            foreach (var s in arguments)
            {
                // Obstacles that are not TextureSprites are skipped. A sprite may carry several
                // animators, so only the DoorAirlock ones are kept.
                var doors = level.obstacleList[s] as TextureSprite;
                if (doors == null)
                    continue;
                foreach (var a in doors.SpriteAnimators)
                {
                    var door = a as DoorAirlock;
                    if (door != null)
                        _doorList.Add(door);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            bool canTrigger = level.hero.collisionRect.Intersects(parent.collisionRect);
            if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                canTrigger = true;
            if (canTrigger)
            {
                if (!_pushed)
                {
                    _pushed = true;
                    // opens takes priority over reverses. With neither set, the button closes the
                    // doors on press and opens them on release.
                    if (opens)
                        OpenAirlocks();
                    else if (reverses)
                        ReverseAirlocks();
                    else
                        CloseAirlocks();
                }
            }
            else
            {
                if (_pushed)
                {
                    _pushed = false;
                    if (opens)
                        CloseAirlocks();
                    else if (reverses)
                        ReverseAirlocks();
                    else
                        OpenAirlocks();
                }
            }
        }

        private void OpenAirlocks()
        {
            foreach (var door in _doorList)
            {
                door.Open();
                anims.setAnimation(1, false, 0);
            }
        }

        private void CloseAirlocks()
        {
            foreach (var door in _doorList)
            {
                door.Close();
                anims.setAnimation(0, false, 0);
            }
        }

        /// <summary>
        /// Reverse undoes itself, so it runs on both press and release. The animation flips between
        /// slots 0 and 1, while the flight flags are set from causesFlying rather than toggled.
        /// </summary>
        private void ReverseAirlocks()
        {
            foreach (var door in _doorList)
                door.Reverse();

            if (anims.CurrentAnimation == 1)
                anims.setAnimation(0);
            else if (anims.CurrentAnimation == 0)
                anims.setAnimation(1);

            if (causesFlying)
            {
                level.heroMove.flightEnabled = true;
                level.airlocked = true;
            }
            else
            {
                level.heroMove.flightEnabled = false;
                level.airlocked = false;
            }
        }
    }
}
