/*
 * Sets up an NPC Owlboy using the 13 base strips that the enemy base class also loads, all read
 * from one folder given as a prefix. A solid white color shader has its effect loaded at once.
 * CreateAnimations then reserves 13 slots, which the DefineAnimation calls fill in the same order
 * as the strips. Each first argument matches its strip's frame count (talk 10, move 8, trip 15).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class OwlboyNPCMovement : Owlboy.GameMovements.Movements.BaseNPCMovement
    {

        public OwlboyNPCMovement(Level level, TextureSprite self) : base(level, self)
        { 
            self.SetNewTexture("Characters\\Owlboy\\", 130, 130, new string[]
                {
                    "sprOwlboyTalk_130x130_strip10",
                    "sprOwlboyMove_130x130_strip8",
                    "sprOwlboyTrip_130x130_strip15",
                    "sprOwlboyGettingUp_130x130_strip7",
                    "sprOwlboyAggressivePose_130x130_strip13",
                    "sprOwlboyAggressiveTalking_130x130_strip9",
                    "sprOwlboyLifting_130x130_strip14",
                    "sprOwlboyFlying_130x130_strip7",
                    "sprOwlboyCarrying_130x130_strip7",
                    "sprOwlboyUseRelic_130x130_strip7",
                    "sprOwlboySpinAttackPart1_130x130_strip15",
                    "sprOwlboySpinAttackPart2_130x130_strip2",
                    "sprOwlboyTeleport_130x130_strip15"
                });

            self.SpriteRenderer.shader = new Owlboy.Shaders.FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();

            self.CreateAnimations(level, 13, true, null);
            self.DefineAnimation(10, -1, 0, 0.12f);
            self.DefineAnimation(8, -1, 0, 0.12f);
            self.DefineAnimation(15, 0, 0, 0.12f);
            self.DefineAnimation(7, 0, 0, 0.12f);
            self.DefineAnimation(13, 0, 0, 0.12f);
            self.DefineAnimation(9, -1, 0, 0.12f);
            self.DefineAnimation(14, 0, 0, 0.12f);
            self.DefineAnimation(7, -1, 0, 0.12f);
            self.DefineAnimation(7, -1, 0, 0.12f);
            self.DefineAnimation(7, 0, 0, 0.12f);
            // The extra 11 after the timing points the first part of the spin at slot 11, its
            // two-frame second part.
            self.DefineAnimation(15, 0, 0, 0.12f, 11);
            self.DefineAnimation(2, 0, 0, 0.12f);
            // Teleport uses the 15-frame strip with the extra value 6 and timing 0.05, the same as
            // in the enemy base class setup.
            self.DefineAnimation(15, -1, 6, 0.05f);
            
        }
    }
}
