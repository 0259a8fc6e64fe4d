/*
 * A vent snake that repeats a jump on a fixed period. The args give the first delay, the period
 * and an animation cooldown, and any further args become a ScriptedMovement. Each time the timer
 * runs out, the script restarts, the tail is pulled back to origPos and moving is set until the
 * script reports it is finished.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using System;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class VentSnakeJumperScripted : VentSnakeJumper
    {
        protected ScriptedMovement scriptMovement;
        public VentSnakeJumperScripted(Level level, TextureSprite self, string[] args) : base(level, self, args)
        {
            // Int32.Parse throws on fewer than three args or on non-numeric text. Example: 30,
            // 120, 5 gives the first jump after 30 active updates and then one every 120.
            jumpTimer = Int32.Parse(args[0]);
            frequencyTimer = Int32.Parse(args[1]);
            animCooldown = Int32.Parse(args[2]);
            origAnimCooldown = animCooldown;
            if (args.Length > 3)
            {
                scriptMovement = new ScriptedMovement(level, self, args.Skip(3).ToArray());
                scriptMovement.Directional = false;
            }
       }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                jumpTimer -= 1;
                if (jumpTimer <= 0)
                {
                    jumpTimer = frequencyTimer;
                    //Re-Script
                    if (scriptMovement != null)
                        scriptMovement.Reset();

                    moving = true;

                    self.Animator.setAnimation(0);
                    animCooldown = origAnimCooldown;
                    effectTimer = 5;
                    foreach (TextureSprite piece in tailList)
                    {
                        piece.SetPosition(origPos);
                    }
                }

                // Without script args, moving is never cleared here.
                if(moving && scriptMovement != null)
                {
                    scriptMovement.Tick();
                    if (scriptMovement.ScriptFinished)
                    {
                        self.Animator.setAnimation(0);
                        moving = false;
                    }
                }
            }
            base.Update(parent);
        }

    }
}
