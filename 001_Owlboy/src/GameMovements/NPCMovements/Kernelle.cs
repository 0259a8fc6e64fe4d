/*
 * Sets up Kernelle's animations and collision. The obsolete Kernelle takes its animator from
 * AnimationCreator and sets a 32×60 collision box. KernelleNPC defines ten animations on its
 * sprite, adds two aliases and two frame transitions, starts animation 0, and attaches a Shadow.
 * It also offers a laugh sound that can play at once or after a delay.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;
using GamedevUtility;
using Sprite = Owlboy.Sprite;

namespace Owlboy.GameMovements.NPCMovements
{
    [Obsolete]
    public class Kernelle : AnimationController
    {
        public Kernelle(Level level, TextureSprite self)
            : base(level, self)
        {
            self.Animator = AnimationCreator.CreateKernelleAnims(level.sprites, self);
            self.SetCollisionDefinition(-16, -60, 32, 60);
        }
    }

    public class KernelleNPC : SpriteAnimator
    {
        public KernelleNPC(Level level, TextureSprite self)
            : base(level, self)
        {
            // The 10 passed here matches the ten DefineAnimation calls that follow.
            self.CreateAnimations(level, 10, true, null);
            self.DefineAnimation(1, 0, 0, 0.11f, -1, "idle", null);
            self.DefineAnimation(9, -1, 0, 0.11f, -1, "talk", null);
            self.DefineAnimation(4, 0, 0, 0.11f, -1, "serious", null);
            self.DefineAnimation(10, -1, 0, 0.11f, -1, "talkSerious", null);
            self.DefineAnimation(5, 0, 0, 0.11f, 0, "seriousEnd", null);
            self.DefineAnimation(31, -1, 29, 0.11f, -1, "laugh", null);
            self.DefineAnimation(7, 0, 0, 0.11f, 0, "laughEnd", null);
            self.DefineAnimation(7, 0, 0, 0.11f, -1, "crazy", null);
            self.DefineAnimation(6, -1, 0, 0.11f, -1, "crazyTalk", null);
            self.DefineAnimation(6, 0, 0, 0.11f, 0, "crazyEnd", null);

            // The aliases and frame transitions refer to animations by number, so reordering the
            // DefineAnimation calls above would change their targets.
            self.Animator.AddAnimationAlias("talkCrazy", 8);
            self.Animator.AddAnimationAlias("seriousTalk", 3);
            self.Animator.AddFrameTransition(3, 2, 3);
            self.Animator.AddFrameTransition(8, 7, 6);

            self.Animator.PlayAnimation(0);
            self.SetCollisionDefinition(-10, -50, 20, 40);
            self.AddAnimator(new Shadow(level, self));
        }


        /// <summary>
        /// Schedules Laugh through Delay after the given number of ticks. Laugh only plays the
        /// sound and does not change the animation.
        /// </summary>
        public void LaughAfter(int ticks)
        {
            this.Delay(ticks, this.Laugh);
        }

        public void Laugh()
        {
            AudioManager.PlaySound("KernelleLaugh", "kernelleLaugh");
        }
    }
}
