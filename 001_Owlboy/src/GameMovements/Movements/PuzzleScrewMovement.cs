/*
 * Drives one screw of a multi-screw puzzle. A hero spin attack or roll advances the screw through
 * its first four animations, wrapping from the fourth back to the first. When a screw finishes
 * turning on animation 1 and every sibling screw also shows animation 1, the puzzle's event
 * starts, unless the player's flags already hold it. Siblings are found after loading by matching
 * the text before the first underscore of each enemy sprite ID. Each hit starts a 7-tick white
 * flash that Update counts down, and both hit paths refuse new turns until that flash and the
 * cooldown have run out.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class PuzzleScrewMovement : BaseEnemyMovement {

        /// <summary>
        /// Screws that share this screw's ID prefix. The list stays null until
        /// LoadAdditionalContent runs, and Update checks for that before testing the puzzle.
        /// </summary>
        List<PuzzleScrewMovement> otherPuzzleScrews;
        public string eventName;
        /// <summary>
        /// Ticks left before hits or finished turns are acted on again; Update counts it down by
        /// one per tick.
        /// </summary>
        public int cooldown;
        bool screwHitThisTick;
        float flashRatio;
        bool puzzleCompleted;

        public PuzzleScrewMovement(Level level, TextureSprite self, int startAnim, string eventName) : base(level, self) {
            //Create screw animations
            self.SetNewTexture("Misc\\ScrewPuzzle\\", 69, 38, new string[] { "spr_screwPuzzle1_69x38_strip5", "sprScrewPuzzle2_69x38_strip5", "sprScrewPuzzle3_69x38_strip5", "sprScrewPuzzle4_69x38_strip5", "screw1Reverse_strip5", "screw2Reverse_strip5", "screw3Reverse_strip5", "screw4Reverse_strip5" });
            self.LoadTexture();
            self.CreateAnimations(level, 8, false);
            // Eight animations of 5 frames at .08 each, one per strip above. The hit handlers only
            // cycle through indices 0 to 3.
            self.DefineAnimation(5, 0, 0, .08f);
            self.DefineAnimation(5, 0, 0, .08f);
            self.DefineAnimation(5, 0, 0, .08f);
            self.DefineAnimation(5, 0, 0, .08f);
            self.DefineAnimation(5, 0, 0, .08f);
            self.DefineAnimation(5, 0, 0, .08f);
            self.DefineAnimation(5, 0, 0, .08f);
            self.DefineAnimation(5, 0, 0, .08f);

            self.Animator.setAnimation(startAnim);
            // Frame 4 is the last of the 5 frames, so the screw sits at the end of its start
            // animation until a hit replays it.
            self.Animator.CurrentFrame = 4;
            knockBackAmount = 0f;

            // A solid white shader provides the hit flash. Update enables it only while flashDelay
            // is above zero.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            // The event name is kept and registered only when it is non-empty and the level has no
            // flag of that name yet. Otherwise the field stays null and Update never starts an
            // event.
            if(!level.Flags.ContainsKey(eventName) && !string.IsNullOrEmpty(eventName)) {
                this.eventName = eventName;
                LevelCreator.AddEvent(level, eventName);
            }
        }

        public override void LoadAdditionalContent() {
            otherPuzzleScrews = new List<PuzzleScrewMovement>();
            // Sibling grouping, for example: an ID such as screwA_2 yields screwA. Every other
            // enemy sprite with that prefix and a PuzzleScrewMovement animator then joins the
            // list.
            String[] names = self.spriteID.Split("_".ToCharArray());
            string screwName = names[0];
            foreach(Sprite sprite in level.enemyList.Values) {
                if(sprite.spriteID.Split("_".ToCharArray())[0] == screwName && sprite != self) {
                    PuzzleScrewMovement other = sprite.GetAnimator<PuzzleScrewMovement>();
                    if(other != null) {
                        otherPuzzleScrews.Add(other);
                    }
                }
            }
            base.LoadAdditionalContent();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            // Only spin attacks count, and only on the tick the hero's animator changes to frame
            // 1, so one swing turns the screw at most once.
            if(bullet.bulletType == BulletType.HeroSpinAttack) {
                if (level.heroMove.animator.ChangedFrameTo(1) && !screwHitThisTick) {
                    if (cooldown <= 0 && flashDelay <= 0) {
                        TextureSpriteAnimator animator = self.Animator;
                        animator.active = true;
                        flashDelay = 7;
                        SetShakeAmount(3, 0, true);
                        AudioManager.PlaySound("PuzzleScrewSpun", "crush");
                        // Animations 0, 1 and 2 step to the next one, and 3 or any higher start
                        // animation wraps to 0. For example, three hits from 0 reach 3 and the
                        // fourth returns to 0. The speed is reset to .08 per frame for the new
                        // turn.
                        if (animator.CurrentAnimation < 3) {
                            animator.setAnimation(animator.CurrentAnimation + 1, false, 0);
                            animator.setAnimationSpeed(animator.CurrentAnimation, .08f);
                        } else {
                            animator.setAnimation(0, false, 0);
                        }
                    }
                }
            }
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement) {
            // While no flash is running, a hero roll is reported as handled (returns true) and
            // never reaches base damage, even when cooldown blocks the turn. During a flash the
            // base handler decides.
            if(action == "heroRoll" && flashDelay <= 0) {
                if (cooldown <= 0) {
                    TextureSpriteAnimator animator = self.Animator;
                    animator.active = true;
                    flashDelay = 7;
                    SetShakeAmount(3, 0, true);
                    AudioManager.PlaySound("PuzzleScrewRolled", "crush");
                    if (animator.CurrentAnimation < 3) {
                        animator.setAnimation(animator.CurrentAnimation + 1, false, 0);
                        animator.setAnimationSpeed(animator.CurrentAnimation, .08f);
                    } else {
                        animator.setAnimation(0, false, 0);
                    }
                }
                return true;
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }

        public override void Update(Sprite parent) {
            if (active) {
                // Counting flashDelay down here means a hit's 7 flash ticks also block further
                // turns for 7 updates.
                if (flashDelay > 0) {
                    flashDelay--;
                    self.TexRenderer.SetUseEffect(flashDelay > 0);
                }
                if (cooldown > 0) {
                    cooldown--;
                } else {
                    // A turn is judged only after its animation has finished while the animator is
                    // still active.
                    if (self.Animator.AnimationFinished && self.Animator.active) {
                        if (otherPuzzleScrews != null) {
                            // Landing on animation 1 switches the animator off, so this check is
                            // not repeated until the next hit reactivates it.
                            if (self.Animator.CurrentAnimation == 1) {
                                self.Animator.active = false;
                                bool trigger = true;
                                // Every sibling must also show animation 1. With no siblings the
                                // loop never clears the flag, so this screw alone triggers.
                                foreach (PuzzleScrewMovement other in otherPuzzleScrews) {
                                    if (other.self.Animator.CurrentAnimation != 1) {
                                        trigger = false;
                                        break;
                                    }
                                }
                                if (trigger) {
                                    // A name already present in the player's game flags is
                                    // skipped, so a solved puzzle does not fire again.
                                    if (!string.IsNullOrEmpty(eventName) && !level.CurrentPlayerInfo.gameFlags.ContainsKey(eventName)) {
                                        StartEvent(eventName);
                                    }
                                }

                            }
                        }
                    }
                }
                screwHitThisTick = false;
            }
            base.Update(parent);
        }
    }

}
