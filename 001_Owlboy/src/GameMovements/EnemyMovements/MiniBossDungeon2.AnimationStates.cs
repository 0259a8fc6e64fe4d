/*
 * Runs the miniboss's behaviour according to which body animation is playing, and chains body
 * animations together when one finishes. CheckCurrentAnimation is the main dispatcher on
 * BossAnims.CurrentAnimation. In idle it uses stepAfterIdle to choose the next action (jump,
 * shockball or punch). It also drives the jump arc, landing effects, the punch arm, hat recovery
 * and spark spawning, and then reacts to impact frames of the arm animation.
 * CheckAnimationFinished moves the body to a follow-up animation once the current one ends, and it
 * advances the hub animation too. The two methods share fields such as timer, stepAfterIdle,
 * remainingPunches, diagonalPunchNext, notAimedShocks, ActiveShocks, lostHat and SecondStage, so
 * one method's choice is often finished by the other.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public partial class MiniBossDungeon2 : BaseEnemyMovement, IRastaDaggerHitable
    {
        /// <summary>
        /// Handles the body animation first, then the arm animation's impact frames, then the rise
        /// sound for animation 24, in that order on each call.
        /// </summary>
        private void CheckCurrentAnimation()
        {
            switch (BossAnims.CurrentAnimation)
            {
                case 0: //GO IDLE
                    // Idle does nothing until startMoving is set. After that it branches on
                    // whether the hat is worn or the second stage has begun.
                    if (startMoving)
                    {
                        if (hatMovement.IsWorn || SecondStage)
                        {
                            hatMovement.IsLoose = true;
                            hasShocked = false;
                            // A new action is chosen only when both timer and disabledTimer read
                            // zero, so any delay set by an earlier action must run out first.
                            if (timer == 0 && disabledTimer == 0)
                            {
                                switch (stepAfterIdle)
                                {
                                    case ActionAfterIdle.Jump:

                                        // Keeps the current direction and resets its size to
                                        // CurrentSpeed. For example, xSpeed -2 with CurrentSpeed 3
                                        // becomes -3. Only a standing boss (xSpeed 0) picks its
                                        // direction from the hero's side.
                                        if (xSpeed < 0)
                                            xSpeed = -CurrentSpeed;
                                        else if (xSpeed > 0)
                                            xSpeed = CurrentSpeed;
                                        else if (level.hero.X > Boss.X)
                                            xSpeed = CurrentSpeed;
                                        else
                                            xSpeed = -CurrentSpeed;
                                        BossAnims.setAnimation((int)Dungeon2Miniboss.Jumping, false);

                                        // jumpBottom stores the takeoff height. The second-stage
                                        // ascent and descent in animations 1 and 2 tween between
                                        // it and jumpTop.
                                        jumpBottom = Boss.Y;
                                        AudioManager.PlaySound("MinibossDungeon2Jump", "Flame", 3);
                                        // The negative force launches the boss upward, and the
                                        // second stage launches harder (-13 against -10).
                                        if (SecondStage == false)
                                            gravity.force = -10;
                                        else
                                            gravity.force = -13;

                                        if (Boss.X > self.X + 30 || Boss.X < self.X - 30) //está casi en el borde y no puede saltar mucho para atrás
                                            xSpeed = -xSpeed;

                                        // Must come after the possible reversal above, because
                                        // FindJumpTarget reads the final sign and size of xSpeed.
                                        FindJumpTarget();

                                        // Sets how long jumpTimer must run before a punch replaces
                                        // the jumps. The first stage uses ShockDelay. The second
                                        // stage uses 320 when the last shockball was the aimed one
                                        // (notAimedShocks false) and 300 otherwise.
                                        int shockDelayToUse = SecondStage == false ? ShockDelay : 320 - 20;

                                        if (SecondStage)
                                        {
                                            if (notAimedShocks == false)
                                                shockDelayToUse = 320;
                                            else
                                                shockDelayToUse = 320 - 20;

                                        }

                                        // Passing the threshold resets jumpTimer and makes the
                                        // next idle action a punch. Under heavy damage in the
                                        // second stage it also queues a three-punch diagonal
                                        // series.
                                        if (jumpTimer > shockDelayToUse)
                                        {
                                            jumpTimer = 0;
                                            if (SecondStage && damageMove.TakenHeavyDamage)
                                            {
                                                diagonalPunchNext = true;
                                                remainingPunches = 3;
                                            }
                                            stepAfterIdle = ActionAfterIdle.Punch;
                                        }
                                        break;

                                    case ActionAfterIdle.Shockball:
                                        // The shockball is started only when JumpToMiddle returns
                                        // false. Otherwise this idle step ends with nothing more
                                        // done.
                                        if (!JumpToMiddle())
                                        {
                                            if (SecondStage == false)
                                            {
                                                // First stage: animation 11 leads to 12 in
                                                // CheckAnimationFinished, and 12 spawns the sparks.
                                                // ActiveShocks restarts at 0 so nine more can spawn,
                                                // and flipShockPattern swaps the side the pattern
                                                // starts from. timer is left at 40.
                                                BossAnims.setAnimation(11, false);
                                                timer = 60;
                                                ActiveShocks = 0;
                                                flipShockPattern = !flipShockPattern;

                                                xSpeed = CurrentSpeed;

                                                timer = 40;
                                                stepAfterIdle = ActionAfterIdle.Jump;
                                            }
                                            else
                                            {
                                                // The second stage alternates. It first fires the
                                                // aimed shot (animation 7) and sets notAimedShocks,
                                                // and the next shockball then takes the unaimed path
                                                // (animation 17, then 18).
                                                if (notAimedShocks == false)
                                                {
                                                    BossAnims.setAnimation(7, false);
                                                    hatMovement.IsLoose = false;
                                                    timer = 0;
                                                    xSpeed = CurrentSpeed;
                                                    notAimedShocks = true;
                                                    // After the aimed shot, heavy damage goes straight
                                                    // to a punch. Otherwise the boss does another
                                                    // shockball, which will now be the unaimed one.
                                                    stepAfterIdle = damageMove.TakenHeavyDamage ? ActionAfterIdle.Punch : ActionAfterIdle.Shockball;
                                                }
                                                else
                                                {
                                                    BossAnims.PlayAnimation(17, false);
                                                    timer = 60;
                                                    ActiveShocks = 0;
                                                    timer = 40;
                                                    stepAfterIdle = ActionAfterIdle.Jump;
                                                }

                                                // Heavy damage in the second stage arms the diagonal
                                                // series whichever shockball was just chosen.
                                                if (damageMove.TakenHeavyDamage)
                                                {
                                                    diagonalPunchNext = true;
                                                    remainingPunches = 3;
                                                }
                                            }
                                        }
                                        break;

                                    case ActionAfterIdle.Punch:

                                        if (!JumpToMiddle())
                                        {
                                            // The straight upward punch is used only when no
                                            // diagonal is queued and no punches remain. Every
                                            // other case plays the diagonal punch.
                                            if (!diagonalPunchNext && remainingPunches <= 0)
                                            {
                                                AudioManager.PlaySound("MinibossDungeon2StraightPunch", "electricSwing");
                                                ArmAnims.ShowAndPlayAnimation((int)ArmAnimations.StretchUp, true);
                                            }
                                            else
                                            {
                                                AudioManager.PlaySound("MinibossDungeon2DiagonalPunch", "electricSwing");
                                                ArmAnims.ShowAndPlayAnimation((int)ArmAnimations.StiffToOpen, true);
                                            }

                                            // Animation 5 hands control to the arm logic below.
                                            // notAimedShocks is cleared so the next second-stage
                                            // shockball starts with the aimed version.
                                            FaceSprite(level.hero);
                                            BossAnims.setAnimation(5, false);
                                            timer = ShockDelay;
                                            notAimedShocks = false;

                                            // Each punch in a series decrements remainingPunches.
                                            // Starting from 3 with TakenHeavyDamage false by then,
                                            // the counter goes 2, 1, 0, and the fourth punch sends
                                            // the boss to Shockball. While heavy damage stays
                                            // true, the punches keep coming and the counter goes
                                            // negative.
                                            if (remainingPunches > 0 || damageMove.TakenHeavyDamage)
                                            {
                                                remainingPunches--;
                                                diagonalPunchNext = true;
                                                stepAfterIdle = ActionAfterIdle.Punch;
                                            }
                                            else
                                                stepAfterIdle = ActionAfterIdle.Shockball;
                                        }
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Without the hat in the first stage, the first entry plays the
                            // lost-hat animation 26. Later entries return to the middle, and once
                            // the hat stops spinning the boss faces it and starts the retrieval
                            // animation 8.
                            if (lostHat == false)
                            {
                                AudioManager.PlaySound("MinibossDungeon2LostHat", "disturbance");
                                BossAnims.setAnimation(26, false);
                                lostHat = true;
                            }
                            else
                            {
                                if (!JumpToMiddle() && !hatMovement.Spinning)
                                {
                                    FaceSprite(hatMovement.self);
                                    BossAnims.setAnimation(8, false);
                                }
                            }
                        }
                    }
                    break;

                // In the second stage the ascent is tweened, not physical. jumpRatio rises by
                // ratioSpeed and is clamped to 0..1, and Y eases out from jumpBottom to jumpTop.
                // With ratioSpeed 0.05 it takes 20 calls to reach the top.
                case 1:
                    if (SecondStage)
                    {
                        if (jumpRatio < 1)
                            jumpRatio += ratioSpeed;

                        jumpRatio = GamedevUtility.Utility.Clamp(jumpRatio, 0, 1);

                        Boss.Y = (int)Tween.ByFunction(jumpBottom, jumpTop, jumpRatio, Tween.EaseOutSine);

                        // True once jumpRatio is within ratioSpeed of 1. The boss then hangs at
                        // the top for 15 calls before the descend animation plays.
                        if (jumpRatio > 1 - ratioSpeed)
                        {
                            jumpTopDelay++;
                            if (jumpTopDelay >= 15)
                            {
                                BossAnims.PlayAnimation("descend", false);
                                jumpTopDelay = 0;
                            }
                        }
                    }
                    else
                    {
                        // The first stage uses the gravity force. The descent starts once the
                        // force rises past -0.12, which is near the top of the arc.
                        if (gravity.force > -0.12f)
                        {
                            BossAnims.setAnimation("descend", false);
                        }
                    }
                    break;

                // The second-stage descent runs the same tween backwards toward jumpBottom. It
                // still calls CheckBottom so that touching the floor ends the fall.
                case 2:

                    if (SecondStage)
                    {
                        if (jumpRatio > 0)
                            jumpRatio -= ratioSpeed;

                        jumpRatio = GamedevUtility.Utility.Clamp(jumpRatio, 0, 1);


                        Boss.Y = (int)Tween.ByFunction(jumpBottom, jumpTop, jumpRatio, Tween.EaseOutSine);

                        level.col.CheckBottom(Boss, gravity);

                        // Landing is read from gravity.collision[3] right after CheckBottom. It
                        // plays animation 3, which CheckAnimationFinished turns back into idle,
                        // and shows six small explosions above the boss, debris and camera shake.
                        if (gravity.collision[3])
                        {
                            BossAnims.setAnimation(3, false);

                            if (SecondStage)
                            {
                                // Jumps to the last frame so the landing animation ends at once
                                // and the second stage goes back to idle without a pause.
                                BossAnims.CurrentFrame = BossAnims.CurrentMaxFrame;
                            }

                            for (int j = 0; j < 6; j++)
                            {
                                Vector2 pos = new Vector2(Boss.X + 48 - GamedevUtility.Utility.Randomize(96), Boss.Y - (32 + GamedevUtility.Utility.Randomize(16)));
                                level.effects.CreateSmallExplosion(pos, Boss.Layer);
                            }
                            ceilingDebris.Shake(60, 1);
                            level.cam.SetWildShake(12, 0.5f, 3);
                            AudioManager.PlaySound("MinibossDungeon2Land", "sndBoulderLand");
                        }

                    }
                    else
                    {
                        level.col.CheckBottom(Boss, gravity);

                        if (gravity.collision[3])
                        {
                            BossAnims.setAnimation(3, false);

                            if (SecondStage)
                            {
                                BossAnims.CurrentFrame = BossAnims.CurrentMaxFrame;
                            }

                            for (int j = 0; j < 6; j++)
                            {
                                Vector2 pos = new Vector2(Boss.X + 48 - GamedevUtility.Utility.Randomize(96), Boss.Y - (32 + GamedevUtility.Utility.Randomize(16)));
                                level.effects.CreateSmallExplosion(pos, Boss.Layer);
                            }
                            ceilingDebris.Shake(60, 1);
                            level.cam.SetWildShake(12, 0.5f, 3);
                            AudioManager.PlaySound("MinibossDungeon2Land", "sndBoulderLand");
                        }

                        // Runs on every descending call, not only on landing. It gives the first
                        // stage a 10-step wait before its next idle action, and the second stage
                        // none.
                        timer = SecondStage == false ? 10 : 0;
                    }
                    break;

                case 4://DESCENDING
                    // This fall follows the wake-up. The hat is no longer loose, and touching the
                    // floor plays animation 22 from frame 2 with a 60-step timer and impact
                    // effects.
                    hatMovement.IsLoose = false;

                    level.col.CheckBottom(Boss, gravity);

                    if (gravity.collision[3])
                    {
                        BossAnims.setAnimation(22, false);
                        BossAnims.CurrentFrame = 2;
                        timer = 60;
                        AudioManager.PlaySound("MinibossDungeon2FallFromHub", "impact");
                        AudioManager.PlaySound("MinibossDungeon2FallFromHub2", "splash");
                        level.cam.SetWildShake(12, 0.5f, 3);
                    }

                    break;

                case 5:

                    // The body switches to the hat pose (8) in three cases: the arm plays neither
                    // punch, the straight punch is between frames 5 and 15, or the diagonal is
                    // past frame 13. When the straight punch has finished instead, the arm is
                    // hidden and switched off and the body goes idle.
                    bool isntAtTheBeginning = (ArmAnims.CurrentAnimation != (int)ArmAnimations.StretchUp && ArmAnims.CurrentAnimation != (int)ArmAnimations.StiffToOpen);
                    bool isBeforePunchEnd = ArmAnims.CurrentAnimation == (int)ArmAnimations.StretchUp && ArmAnims.CurrentFrame > 4 && ArmAnims.CurrentFrame < 16;
                    bool isBeforeDiagonalEnd = ArmAnims.CurrentAnimation == (int)ArmAnimations.StiffToOpen && ArmAnims.CurrentFrame > 13;

                    if (isntAtTheBeginning || isBeforePunchEnd || isBeforeDiagonalEnd)
                    {

                        BossAnims.setAnimation(8, false);
                    }
                    else if (ArmAnims.CurrentAnimation == (int)ArmAnimations.StretchUp && ArmAnims.AnimationFinished)
                    {
                        ArmAnims.SetPartsAlpha(0);
                        BossAnims.setAnimation(0, false);
                        ArmAnims.active = false;
                    }

                    // Outside a diagonal series, a grabbed hat is put back on once the arm
                    // finishes. Until then a finished body animation is stepped back one frame so
                    // it holds its last pose.
                    if (diagonalPunchNext == false)
                    {
                        if (hatMovement.Grabbed && ArmAnims.AnimationFinished)
                        {
                            hatMovement.IsWorn = true;
                            hatMovement.Grabbed = false;
                        }
                        else if (BossAnims.AnimationFinished)
                        {
                            BossAnims.CurrentFrame--;
                        }

                        // In the arm's last two frames CheckWitherArms runs. Idle is replayed only
                        // once the first arm fade-out is no longer active.
                        if (ArmAnims.CurrentFrame >= ArmAnims.CurrentMaxFrame - 2)
                        {
                            CheckWitherArms();

                            if (!armFadeOuts[0].active)
                            {
                                BossAnims.PlayAnimation(0);
                            }
                        }
                    }

                    // True only when remainingPunches is 2, which is right after the first punch
                    // of a series that started from 3.
                    bool notLastPosition = remainingPunches == 2;

                    // During that diagonal punch, arm frames 8 and 9 play at the fixed 0.3 speed.
                    // Outside that range the normal speed comes back, but only if the current
                    // delay is still close to 0.3, so other custom speeds are left alone.
                    if (ArmAnims.CurrentAnimation == (int)ArmAnimations.StiffToOpen && notLastPosition)
                    {
                        float automaticSpeed = 0.3f;
                        int currentFrameStart = 7;
                        int length = 2;

                        if (ArmAnims.CurrentFrame > currentFrameStart && ArmAnims.CurrentFrame <= currentFrameStart + length)
                            ArmAnims.setCustomSpeed(automaticSpeed);
                        else
                        {
                            float currentSpeedSeconds = (float)ArmAnims.DelaySeconds;

                            if (GamedevUtility.Utility.IsCloseTo(currentSpeedSeconds, automaticSpeed))
                                ArmAnims.restoreAnimationSpeed();
                        }
                    }
                    break;

                case 6:

                    // Animation 6 keeps the hat loose for as long as it plays.
                    hatMovement.IsLoose = true;
                    break;

                case 7://GO SHOCKBALL

                    // The aimed shot fires when timer is below 2 and the body reaches frame 5.
                    // hasShocked makes sure the three sparks spawn only once, even though the
                    // shake and the 10-step timer repeat while frame 5 lasts. Idle clears
                    // hasShocked again.
                    if (timer < 2)
                    {
                        int frame = BossAnims.CurrentFrame;

                        if (frame == 5)
                        {
                            if (hasShocked == false)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                    TextureSprite spark = TextureSprite.CreateSprite(level, "Bullets\\sprLightningBall_36x36_strip9", 36, 36, Boss.X, Boss.Y - 155);
                                    spark.setOriginMiddle();

                                    AudioManager.PlaySound("MinibossDungeon2FireAimedSpark", "sndLaser01");

                                    spark.AddAnimator(new LightweightAnimator(level, spark, 9, 0.06f));
                                    // Sparks start 155 px above the boss, and j gives them the
                                    // values -0.2, 0 and 0.2 for MinibossAimedSpark.
                                    spark.AddAnimator(new MinibossAimedSpark(level, spark, this, 0.2f * j - 0.2f, poolSpark));
                                    spark.AddAnimator(new DeleteOffScreen(level, spark));

                                }
                            }
                            level.cam.SetWildShake(6, 0.5f, 3);
                            timer = 10;
                            hasShocked = true;
                        }

                    }
                    break;

                case 8://GO HAT COME BACK

                    // While the hat still has health, the first entry after losing it starts the
                    // hat event and reaches the arm toward the hat. Clearing lostHat keeps that
                    // setup from running again.
                    TextureSprite hat = hatMovement.self;

                    if (hatMovement.Health > 0)
                    {
                        if (lostHat)
                        {
                            StartEvent("Dungeon2Lava/hatAttacked");

                            ArmAnims.ShowAndPlayAnimation((int)ArmAnimations.OpenToStiff, true);
                            ArmAnims.active = true;
                            ArmAnims.SetPartsAlpha(1);
                            FaceSprite(hat);

                            lostHat = false;
                            timer = ShockDelay;
                        }
                        if (ArmAnims.active)
                        {

                            if (ArmAnims.CurrentAnimation == (int)ArmAnimations.OpenToStiff || ArmAnims.CurrentAnimation == (int)ArmAnimations.Stretch)
                            {
                                // Past the arm's first frames the hero is made to fly. The hat
                                // counts as grabbed once its X lies between Boss.X and Hand.X, or
                                // when the arm reaches frame 5 whatever the positions.
                                if (ArmAnims.CurrentFrame > 1)
                                {
                                    level.heroMove.IsFlying = true;

                                    if (((Boss.X <= hat.X && Hand.X >= hat.X) || (Boss.X >= hat.X && Hand.X <= hat.X)) || ArmAnims.CurrentFrame == 5)
                                    {
                                        hatMovement.Grabbed = true;
                                    }

                                    // At arm frame 23 the grabbed hat is put back on and the
                                    // health bar resets to 30 of 30.
                                    if (hatMovement.Grabbed && ArmAnims.CurrentFrame == 23)
                                    {
                                        HPBar.SetMaxHealth(30, 30);
                                        AudioManager.PlaySound("MinibossDungeon2PlaceHatOnHead", "barsLock");
                                        hatMovement.IsWorn = true;
                                        hatMovement.Grabbed = false;
                                    }

                                    // Once the arm has finished and faded, the body goes idle and
                                    // waits 60 steps.
                                    if (ArmAnims.AnimationFinished && !armFadeOuts[0].active)
                                    {
                                        BossAnims.setAnimation(0, false);
                                        ArmAnims.SetPartsAlpha(0);
                                        timer = 60;
                                    }

                                }
                            }
                        }
                    }
                    // A finished diagonal punch ends the series. The body goes idle,
                    // diagonalPunchNext is cleared, and the next action is a straight punch.
                    if (ArmAnims.active && ArmAnims.CurrentAnimation == (int)ArmAnimations.StiffToOpen && ArmAnims.AnimationFinished && !armFadeOuts[0].active)
                    {
                        BossAnims.setAnimation(0, false);
                        ArmAnims.SetPartsAlpha(0);

                        diagonalPunchNext = false;
                        stepAfterIdle = ActionAfterIdle.Punch;
                    }
                    // Keeps the body one frame short of its end while the arm is still playing, so
                    // the body never finishes before the arm.
                    if (BossAnims.CurrentFrame == BossAnims.CurrentMaxFrame && ArmAnims.active && !ArmAnims.AnimationFinished)
                    {
                        BossAnims.CurrentFrame -= 1;
                    }

                    if (ArmAnims.CurrentFrame >= ArmAnims.CurrentMaxFrame - 2)
                    {
                        CheckWitherArms();

                        if (!armFadeOuts[0].active)
                        {
                            // When the hat sprite reports ShouldDelete after the arm fades, the
                            // fight moves to the second stage and the boss goes idle for 60 steps.
                            if (hatMovement.self.ShouldDelete())
                            {
                                SecondStage = true;
                                BossAnims.setAnimation(0, false);
                                ArmAnims.SetPartsAlpha(0);
                                timer = 60;
                            }
                        }
                    }
                    break;

                case 10:
                    // This setup runs only when animation 10 has just begun (lastAnim differs). It
                    // hides the arm and restarts the stun count.
                    if (lastAnim != 10)
                    {

                        ArmAnims.SetPartsAlpha(0);
                        stunnedTimer = 0;
                    }
                    break;

                case 11:
                case 17:
                    hatMovement.IsLoose = false;
                    // Both shockball wind-ups raise a shield when timer reads exactly 20, unless
                    // one is still alive. The shield is created with true and 190.
                    if (timer == 20)
                    {
                        if (lightningShield == null || lightningShield.ShouldDelete())
                        {
                            CreateLightningShield(true, 190);
                        }
                    }
                    break;

                case 12:
                case 18:

                    // Frame 1 spawns a burst of sparks whenever timer reads 0 and then sets timer
                    // to 30. Frame 3 loops back to frame 1 until nine shocks exist, so the
                    // animation repeats until the volley is complete.
                    int currentFrameInCase = BossAnims.CurrentFrame;

                    switch (currentFrameInCase)
                    {

                        case 1:
                            // Slows the body animation so the loop between frames 1 and 3 matches
                            // the bursts.
                            BossAnims.setCustomSpeed(0.06f);

                            if (timer == 0)
                            {
                                if (ActiveShocks < 9)
                                {
                                    timer = 30;

                                    // First stage: up to two sparks per burst, stopping at nine in
                                    // total, so the fifth burst has one. Each spark starts at
                                    // ActiveShocks/9 + 0.05, for example 4/9 + 0.05 ≈ 0.494. The
                                    // value is mirrored to 1 minus itself depending on which side
                                    // of self the boss stands and on flipShockPattern.
                                    for (int j = 0; SecondStage == false && ActiveShocks < 9 && j <= 1; j++)
                                    {
                                        TextureSprite spark = TextureSprite.CreateSprite(level, "Bullets\\sprLightningBall_36x36_strip9", 36, 36, 0, 0);
                                        spark.AddAnimator(new LightweightAnimator(level, spark, 9, 0.06f));
                                        float initialValue = ActiveShocks / 9f + 0.05f;

                                        if ((self.X < Boss.X && !flipShockPattern) || (flipShockPattern && self.X >= Boss.X))
                                            initialValue = 1 - initialValue;

                                        spark.AddAnimator(new MinibossFirstStageSpark(level, spark, this, self.definedRectangles[0], initialValue, j == 0, poolSpark));
                                        spark.AddAnimator(new DeleteOffScreen(level, spark));

                                        ActiveShocks++;
                                    }

                                    // Second stage: each spark gets an angle of Count/9 ×
                                    // Rad(BaseDarkness) + Rad(225), so the first one sits at 225°.
                                    // Sparks are kept in chaseSparks, and ActiveShocks still
                                    // counts them so the frame 3 loop ends.
                                    for (int j = 0; SecondStage && chaseSparks.Count <= 9 && j <= 1; j++) //2 per spin
                                    {

                                        TextureSprite spark = TextureSprite.CreateSprite(level, "Bullets\\sprLightningBall_36x36_strip9", 36, 36, 0, 0);
                                        spark.AddAnimator(new LightweightAnimator(level, spark, 9, 0.06f));

                                        float initialValue = chaseSparks.Count / 9f;
                                        float angle = initialValue * GamedevUtility.Geometry.Rad(BaseDarkness) + GamedevUtility.Geometry.Rad(225);

                                        MinibossSecondStageSpark movement = new MinibossSecondStageSpark(level, spark, self.definedRectangles[0], angle, poolSpark);
                                        spark.AddAnimator(movement);
                                        chaseSparks.Add(movement);
                                        ActiveShocks++;
                                    }

                                    for (int j = 0; j < 10; j++)
                                    {
                                        level.effects.CreateDustEffect(Boss.X, Boss.Y - 20, 30, level.spriteLayer, 0.005f, -1f, -3f, -2, 2f, 1f, 1f);
                                    }
                                    level.cam.SetWildShake(6, 0.5f, 3);
                                }
                            }
                            break;

                        case 3:
                            // While fewer than nine shocks have spawned, the body goes back to
                            // frame 1 for another burst.
                            if (ActiveShocks < 9 && SecondStage == false || SecondStage && ActiveShocks < 9)
                            {
                                BossAnims.CurrentFrame = 1;
                            }
                            break;
                    }

                    break;
                case 20:

                    // The boss sleeps until the game flag minibossWake appears. Removing the flag
                    // makes the wake-up run once. The eye-opening animation 21 then waits out the
                    // 180-step timer in CheckAnimationFinished.
                    if (level.CurrentPlayerInfo.gameFlags.ContainsKey("minibossWake"))
                    {

                        level.CurrentPlayerInfo.gameFlags.Remove("minibossWake");
                        BossAnims.setAnimation(21, false);
                        AudioManager.PlaySound("MinibossDungeon2OpenEyes", "flash");
                        HubAnims.active = true;
                        timer = 180;
                    }

                    break;
            }

            switch (ArmAnims.CurrentAnimation)
            {
                case (int)ArmAnimations.StretchUp:
                    // Effects fire only on the call that first reaches frame 9. Twenty explosions
                    // spread up to 220 px from self.X on the side the boss faces, plus a strong
                    // shake.
                    if (ArmAnims.CurrentFrame == 9 && ArmAnims.LastFrame != 9)
                    {
                        for (int j = 0; j < 20; j++)
                        {
                            int xPos = self.X - GamedevUtility.Utility.Randomize(220);
                            if (Boss.IsFlipped)
                                xPos = self.X + GamedevUtility.Utility.Randomize(220);

                            Vector2 pos = new Vector2(xPos, 3460 - GamedevUtility.Utility.Randomize(32));
                            level.effects.CreateSmallExplosion(pos, level.spriteLayer);
                        }
                        level.cam.SetWildShake(16, 0.5f, 3);
                        AudioManager.PlaySound("MinibossDungeon2StraightPunchImpact", "impact");
                    }
                    break;

                case (int)ArmAnimations.StiffToOpen:
                    // The diagonal impact sound plays once, on the call that first reaches frame
                    // 16.
                    if (ArmAnims.CurrentFrame == 16 && ArmAnims.LastFrame != 16)
                    {
                        AudioManager.PlaySound("MinibossDungeon2DiagonalPunchImpact", "hitWall2");
                    }
                    break;
            }

            // ChangedFrameTo(1) limits the rise sound to the moment animation 24 enters frame 1.
            if (BossAnims.CurrentAnimation == 24 && BossAnims.ChangedFrameTo(1))
            {
                AudioManager.PlaySound("MinibossDungeon2Rise", "minibossRise");
            }
        }

        /// <summary>
        /// Updates JumpTarget from xSpeed. From Left, a rightward speed close to CurrentSpeed aims
        /// at Middle, while one close to twice that keeps Left. From Middle, the sign picks the
        /// side. Right mirrors Left. Any other speed leaves the target unchanged.
        /// </summary>
        private void FindJumpTarget()
        {
            switch (JumpTarget)
            {
                case RoomPosition.Left:
                    if (GamedevUtility.Utility.IsCloseTo(xSpeed, CurrentSpeed))
                        JumpTarget = RoomPosition.Middle;

                    if (GamedevUtility.Utility.IsCloseTo(xSpeed, CurrentSpeed * 2))
                        JumpTarget = RoomPosition.Left;

                    break;
                case RoomPosition.Middle:
                    if (xSpeed > 0)
                        JumpTarget = RoomPosition.Right;
                    if (xSpeed < 0)
                        JumpTarget = RoomPosition.Left;
                    break;
                case RoomPosition.Right:
                    if (GamedevUtility.Utility.IsCloseTo(xSpeed, -CurrentSpeed))
                        JumpTarget = RoomPosition.Middle;

                    if (GamedevUtility.Utility.IsCloseTo(xSpeed, -CurrentSpeed * 2))
                        JumpTarget = RoomPosition.Right;

                    break;
            }
        }

        /// <summary>
        /// Spawns the shield sprite 50 px above the boss on the foreground layer, and passes both
        /// arguments on to its LightningShield animator. The charge loop sound is started only if
        /// it is not already playing, so two shields don't stack it.
        /// </summary>
        private void CreateLightningShield(bool goToNextAnimation, int ticksBeforeFade)
        {
            string[] spriteRoute = { "Levels\\Dungeon2\\Miniboss\\sprMinibossShield_188x157" };
            lightningShield = TextureSprite.CreateSprite(level, spriteRoute, 188, 157, Boss.X, Boss.Y - 50, level.layerDictionary["foreground"]);
            lightningShield.AddAnimator(new LightningShield(level, lightningShield, this, goToNextAnimation, ticksBeforeFade));

            if (!AudioManager.isSoundPlaying("sndBulletChargeLoop"))
            {
                AudioManager.PlaySound("MinibossDungeon2CreateLightningShield", "sndBulletChargeLoop");
            }
        }

        /// <summary>
        /// Chains body animations only after the current one has finished. It handles the shockball
        /// sequences 11→12 and 17→18, the stun cycle 13→14, and the fall after waking, then
        /// advances the hub.
        /// </summary>
        private void CheckAnimationFinished()
        {
            if (BossAnims.AnimationFinished)
            {
                switch (BossAnims.CurrentAnimation)
                {
                    case 5://HAND ANIMATION

                        // Applies the same arm checks as animation 5 in CheckCurrentAnimation when
                        // the body animation itself ends, so the hand-off still happens at that
                        // point.
                        bool isntAtTheBeginning = (ArmAnims.CurrentAnimation != (int)ArmAnimations.StretchUp && ArmAnims.CurrentAnimation != (int)ArmAnimations.StiffToOpen);
                        bool isBeforePunchEnd = ArmAnims.CurrentAnimation == (int)ArmAnimations.StretchUp && ArmAnims.CurrentFrame > 4 && ArmAnims.CurrentFrame < 16;
                        bool isBeforeDiagonalEnd = ArmAnims.CurrentAnimation == (int)ArmAnimations.StiffToOpen && ArmAnims.CurrentFrame > 13;

                        if (isntAtTheBeginning || isBeforePunchEnd || isBeforeDiagonalEnd)
                        {
                            BossAnims.setAnimation(8, false);
                        }
                        else if (ArmAnims.CurrentAnimation == (int)ArmAnimations.StretchUp && ArmAnims.AnimationFinished)
                        {
                            ArmAnims.SetPartsAlpha(0);
                            BossAnims.setAnimation(0, false);
                            ArmAnims.active = false;
                        }

                        break;

                    // The aimed shot returns to idle. A later shockball then takes the unaimed
                    // path, because notAimedShocks was set.
                    case 7:
                        BossAnims.setAnimation(0, false);
                        break;

                    case 8://HAT ANIMATION

                        // The hat pose ends only after a finished straight punch. That hides and
                        // switches off the arm and returns to idle.
                        if (ArmAnims.CurrentAnimation == (int)ArmAnimations.StretchUp && ArmAnims.AnimationFinished)
                        {
                            ArmAnims.SetPartsAlpha(0);
                            BossAnims.setAnimation(0, false);
                            ArmAnims.active = false;
                        }

                        break;

                    case 3:
                    case 6:
                    case 9:

                        BossAnims.setAnimation(0, false);
                        break;

                    case 11:
                        BossAnims.setAnimation(12, false);

                        break;

                    // A finished first-stage volley returns to idle with Jump next and an 80-step
                    // wait.
                    case 12:
                        BossAnims.setAnimation(0, false);
                        stepAfterIdle = ActionAfterIdle.Jump;
                        timer = 80;
                        break;

                    case 13:
                        BossAnims.setAnimation(14, false);
                        break;

                    case 14:
                        // Each stun cycle refills HitsLeftBeforeStun. Stunned replays until
                        // stunnedTimer reaches 3. Then recovery animation 9 plays (and goes back
                        // to idle), both hands fade, and the next action is a punch.
                        HitsLeftBeforeStun = HitsPerStage;

                        if (stunnedTimer < 3)
                        {
                            BossAnims.setAnimation((int)Dungeon2Miniboss.Stunned, false);
                            stunnedTimer++;
                        }
                        else
                        {
                            BossAnims.setAnimation(9, false);

                            stunnedTimer = 0;
                            hand1Move.TimeToFade = true;
                            hand2Move.TimeToFade = true;
                            stepAfterIdle = ActionAfterIdle.Punch;
                        }
                        break;

                    case 17:

                        BossAnims.setAnimation(18, false);
                        break;

                    case 18:
                        BossAnims.setAnimation(0, false);
                        break;

                    case 21:
                        // The fall starts only once the wake timer reads 0. Gravity turns on, the
                        // body plays animation 4, and hub animation 3 runs, which in turn settles
                        // into hub animation 1 below.
                        if (timer == 0)
                        {
                            BossAnims.setAnimation(4, false);
                            HubAnims.setAnimation(3, false);
                            gravity.active = true;
                        }
                        break;
                }
            }
            if (HubAnims.AnimationFinished)
            {
                switch (HubAnims.CurrentAnimation)
                {
                    case 3:
                        HubAnims.setAnimation(1, false);
                        break;
                }
            }
        }
    }
}
