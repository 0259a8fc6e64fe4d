/*
 * Implements a rotating screw puzzle piece that steps through four orientation animations when the
 * hero hits it with a spin attack or a roll. A hit on an unlocked screw calls Spin on it and on
 * each screw named in its arguments, while a locked screw only shakes; connected screws spin
 * directly and do not pass the spin on. Screw ids are stored by the constructor and turned into
 * references in LoadAdditionalContent, so every id must name an enemy with this animator by then.
 * The screw also registers as an interactor and as an obstacle, and flashes white for a few ticks
 * after each hit.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class PuzzleScrewConnected : BaseEnemyMovement
    {
        protected int cooldown;
        protected bool screwHitThisTick;
        protected bool isLocked;
        protected List<PuzzleScrewConnected> connectedScrews;
        protected List<string> connectedIds;

        /// <summary>
        /// Arguments are the initial animation index in args[0], followed by any number of
        /// connected screw ids.
        /// </summary>
        public PuzzleScrewConnected(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            // [0] First we have the rotation.
            var rot = 0;
            if (args.Count > 0)
            {
                // With no arguments, the screw starts on animation 0.
                rot = GamedevUtility.Parse.AsInt(args[0]);
            }

            // [1] Optionally, we have connected screws to rotate/activate:
            //  PuzzleScrewConnected <rand_initial_rotation> <screw_id1> <screw_id2> ...
            if (args.Count > 1)
            {
                connectedIds = new List<string>();
                for (var i = 1; i < args.Count; ++i)
                {
                    connectedIds.Add(args[i]);
                }
            }

            // Ready to go.
            self.Animator.setAnimation(rot, true, 4);
        }

        public PuzzleScrewConnected(Level level, TextureSprite self) : base(level, self)
        {
            Init();
        }
        
        protected void Init()
        {
            #region Create new texture through code
            // Eight strips of five 69x38 frames each, four orientation strips and four named as
            // reverse, all at 0.08 s per frame.
            self.SetNewTexture("Misc\\ScrewPuzzle\\", 69, 38, new string[] { "spr_screwPuzzle1_69x38_strip5",
                "sprScrewPuzzle2_69x38_strip5", "sprScrewPuzzle3_69x38_strip5", "sprScrewPuzzle4_69x38_strip5",
            "screw1Reverse_strip5", "screw2Reverse_strip5", "screw3Reverse_strip5", "screw4Reverse_strip5"});
            self.LoadTexture();
            self.CreateAnimations(level, 8, false);
            self.DefineAnimation(5, 0, 0, 0.08f);
            self.DefineAnimation(5, 0, 0, 0.08f);
            self.DefineAnimation(5, 0, 0, 0.08f);
            self.DefineAnimation(5, 0, 0, 0.08f);

            self.DefineAnimation(5, 0, 0, 0.08f);
            self.DefineAnimation(5, 0, 0, 0.08f);
            self.DefineAnimation(5, 0, 0, 0.08f);
            self.DefineAnimation(5, 0, 0, 0.08f);
            #endregion

            knockBackAmount = 0.0f;
            // Solid white shader; Update turns it on only while flashDelay is above zero, which
            // gives the hit flash.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();

            level.AddToInteractors(this);
            // The collision box is 69x22, starting 34 left and 30 above the origin; it is added as
            // an obstacle only if no obstacle with this spriteID is registered yet, so duplicates
            // are skipped.
            self.SetCollisionDefinition(-34, -30, 69, 22);
            if (!level.obstacleList.ContainsKey(self.spriteID))
            {
                self.ObstacleCollisionList = new[] { self.collisionDefinition };
                level.AddToObstacleList(self);
            }
        }

        public override void LoadAdditionalContent()
        {
            if (connectedIds != null)
            {
                connectedScrews = new List<PuzzleScrewConnected>();
                foreach (var connectedId in connectedIds)
                {
                    // Each id is looked up in level.enemyList, so connected screws must be
                    // registered there before this runs.
                    var screw = level.enemyList[connectedId].MustGetAnimator<PuzzleScrewConnected>();
                    connectedScrews.Add(screw);
                }
            }

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Locking makes hits shake the screw instead of spinning it.
        /// </summary>
        public void SetLocked(bool locked)
        {
            isLocked = locked;
        }

        #region bulletDamage
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Counts only hero spin attacks, on the tick the hero's animation changes to frame 1,
            // and only when flashDelay is 0, so one spin gives one hit; flashDelay = 7 then blocks
            // further hits for seven ticks.
            if (bullet.bulletType == BulletType.HeroSpinAttack && level.heroMove.animator.ChangedFrameTo(1) && !screwHitThisTick && cooldown <= 0 && flashDelay <= 0)
            {
                flashDelay = 7;
                if (!isLocked)
                {
                    Spin();
                    if (connectedScrews != null)
                        foreach (var screw in connectedScrews)
                            screw.Spin();
                }
                else
                {
                    SetShakeAmount(0, 3, true);
                }                
            }
            // The base handling runs for every bullet, whether or not it spun the screw.
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }
        #endregion

        #region HurtEnemy
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // A roll returns true whenever flashDelay is 0, even if cooldown blocks the spin;
            // while the flash runs, the roll falls through to the base handling.
            if (action == "heroRoll" && flashDelay <= 0)
            {
                if (cooldown <= 0)
                {
                    flashDelay = 7;
                    if (!isLocked)
                    {
                        Spin();
                        if (connectedScrews != null)
                            foreach (var screw in connectedScrews)
                                screw.Spin();
                    }
                    else
                    {
                        SetShakeAmount(0, 3, true);
                    }                   
                }
                return true;
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }
        #endregion

        public void Spin()
        {
            SetShakeAmount(3, 0, true);
            TextureSpriteAnimator ani = self.Animator;
            ani.active = true;
            AudioManager.PlaySound("PuzzleScrewRolled", "crush");

            // Cycles 0 -> 1 -> 2 -> 3 -> 0; a screw on any animation from 4 to 7 also goes to 0.
            if (ani.CurrentAnimation < 3)
            {
                ani.setAnimation(ani.CurrentAnimation + 1, false);
                // CurrentAnimation already holds the new index here, so the speed is set on the
                // animation just selected.
                ani.setAnimationSpeed(ani.CurrentAnimation, 0.08f);
            }
            else
            {
                ani.setAnimation(0, false);
            }            
        }

        #region Update
        public override void Update(Sprite parent)
        {
            if (active)
            {
                // The flash lasts while flashDelay counts down from 7: the effect stays on for six
                // updates and switches off when the count reaches 0.
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.TexRenderer.SetUseEffect(flashDelay > 0);
                }

                if (cooldown > 0)
                    cooldown--;

                screwHitThisTick = false;
            }            
            base.Update(parent);
        }
        #endregion
    }
}
