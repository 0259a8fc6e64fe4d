/*
 * Drives one enemy arm built from a chain of sprites: it idles, reaches toward the hero, plays a
 * keyframed swing, eases back onto its chain, and can be burned away from the part that was hit
 * down to its base. Each Update runs ControlRetraction to step the Retracted, Extending, Attacking
 * cycle, AdjustAngle to turn the positioner, CheckCollisions to hurt the hero with the last part,
 * and then the base Arm update; after that come the swing posing and the flashing. The
 * CurrentState setter zeroes qb and resets widths, the flash delay or the animation on every
 * transition, and the overrides UpdateGrowth, UpdateChain and UpdatePositions each branch on that
 * state. Attack only loads a 30-update countdown, which the Retracted state turns into Extending
 * when it runs out. VineArmPart, attached to every part, starts a VineBurner on the first fire
 * hit, and that burner walks toward index 0, cutting and destroying parts until it destroys the
 * arm.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;  
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements.ArmMonsterParts
{
    /// <summary>
    /// Arm subclass that uses members it does not declare (parts, self, chain, positioner, qb,
    /// dist, amplitude, sinOffset, active, AdjustPart, CutOffPart). It adds its own three-phase
    /// cycle that decides, on each update, which of them places the parts.
    /// </summary>
    public class VineArm : Arm
    {
        /// <summary>
        /// The attack cycle runs in one loop. Retracted becomes Extending when attackTimer counts
        /// down to 0 in ControlRetraction. Extending becomes Attacking in UpdatePositions once qb
        /// reaches 1. Attacking returns to Retracted in ControlRetraction after the animation has
        /// finished and the ease-back is complete. Apart from the constructor, no other code sets
        /// the state.
        /// </summary>
        enum State
        {
            Retracted, 
			Extending,
            Attacking
        }
        /// <summary>
        /// The sprites armAnims poses, in the order the keyframes index them: every entry of parts
        /// in order, then self in the last slot.
        /// </summary>
        TextureSprite[] armAnimParts;
        /// <summary>
        /// Holds two animations. Index 0 plays when Monster.IsArmMonster is true and index 1 when
        /// it is false. In Attacking its Angle rotates the whole pose.
        /// </summary>
        RotatableKeyframeAnimator armAnims;
        /// <summary>
        /// Returned by GetMaxWidth and used as the end value of the Retracted growth tween that
        /// writes dist.
        /// </summary>
        int maxWidth;
        /// <summary>
        /// Start value of the Retracted growth tween. ControlRetraction copies maxWidth into it
        /// just before extending.
        /// </summary>
        int previousWidth;
        /// <summary>
        /// Ramps up in AdjustAngle and caps how far the positioner's OrigAngle may turn in one
        /// update.
        /// </summary>
        float turnSpeed;
        /// <summary>
        /// Set on every Extending update from AngleToHero. In Attacking it is no longer updated, so
        /// the swing keeps the aim from the last Extending update.
        /// </summary>
        float attackAngle;        
        /// <summary>
        /// Set to 6 when Attacking begins. CheckFlashing keeps the effect on every part while it is
        /// positive and lowers it by one per call.
        /// </summary>
        int flashingDelay;
        /// <summary>
        /// Countdown that only ControlRetraction's Retracted branch decrements. The very large
        /// values keep it from reaching 0 until Attack loads 30.
        /// </summary>
        int attackTimer;
        /// <summary>
        /// Stepped toward 1 during Attacking and reset to 0 by SwingBaseJoint when the animation
        /// leaves frame 4.
        /// </summary>
        float swingRatio;
        /// <summary>
        /// Position of self captured when the swing animation passes frame 4. SwingBaseJoint holds
        /// self there for the remaining frames.
        /// </summary>
        Vector2 startPos;
        /// <summary>
        /// Value of armAnims.AnimationFinished at the end of the previous Update. It lets the code
        /// spot the first finished update, and ControlRetraction uses it to require two finished
        /// updates in a row.
        /// </summary>
        bool finishedLastFrame;
        /// <summary>
        /// One ArmPart animator per part sprite, built in the same loop and order as parts, so an
        /// index into parts also indexes this list in CheckFlashing.
        /// </summary>
        List<ArmPart> armParts;

        /// <summary>
        /// Assigned by VineArmPart when the first fire hit starts a burn; stays null until then.
        /// </summary>
        public VineBurner vineBurner;

        private State m_state;
        /// <summary>
        /// Setting this property always runs the switch, even when assigning the state already
        /// held. Each phase therefore starts with qb at 0 and with its own widths, flash delay or
        /// animation.
        /// </summary>
        private State CurrentState
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
                // Reset on every transition. Extending tweens qb up from here, and the Retracted
                // growth tween also restarts from its start value.
                qb = 0;

                switch (m_state)
                {
                    case State.Retracted:
                        // Both widths become 140, so after any later return to Retracted the
                        // growth tween starts and ends at the same value. The constructor
                        // overwrites both right after its own first assignment.
                        previousWidth = 140;
                        maxWidth = 140;
                        break;
                    case State.Extending:
                        qb = 0;
                        break;
                    case State.Attacking:
                        // Gives six updates of full-arm flashing as the swing starts; see
                        // CheckFlashing.
                        flashingDelay = 6;
                        // Starts the swing animation for this monster kind. This branch
                        // dereferences armAnims, so it must not run before the constructor creates
                        // armAnims.
                        armAnims.ShowAndPlayAnimation(Monster.IsArmMonster ? 0 : 1, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the two animations of armAnims with fixed poses. key1 to key14 go into animation 0
        /// and key15 to key23 into animation 1, the same counts the constructor passes to
        /// setAnimationDetails. Each keyframe is created with armAnimParts.Length entries, and
        /// entries 0 to 16 are written, so at least 17 animated sprites are needed: 16 parts plus
        /// self. armAnims must already exist when this runs.
        /// </summary>
        void InitArmAnims()
        {
            var xAnim = armAnims.Animations[0];
            // posAndAngle stays at (0,0), so every X and Y below equals its literal offset.
            // UpdateGrowth and Update rotate these offsets by the aim angle and add them to
            // self.Pos.
            Sprite posAndAngle = new Sprite();
            posAndAngle.SetPosition(0, 0);

            // Keyframes[0] of animation 0. Extending tweens every part into this pose, rotated
            // toward the hero, when Monster.IsArmMonster is true.
            var key1 = xAnim.AddKeyframe(armAnimParts.Length);
            key1[0].X = posAndAngle.X + 9;
            key1[0].Y = posAndAngle.Y + 1;
            key1[0].angle = 3.030936f;
            key1[1].X = posAndAngle.X + 27;
            key1[1].Y = posAndAngle.Y + 3;
            key1[1].angle = 3.030936f;
            key1[2].X = posAndAngle.X + 46;
            key1[2].Y = posAndAngle.Y + 10;
            key1[2].angle = 2.788602f;
            key1[3].X = posAndAngle.X + 59;
            key1[3].Y = posAndAngle.Y + 22;
            key1[3].angle = 2.396173f;
            key1[4].X = posAndAngle.X + 63;
            key1[4].Y = posAndAngle.Y + 36;
            key1[4].angle = 1.849096f;
            key1[5].X = posAndAngle.X + 56;
            key1[5].Y = posAndAngle.Y + 49;
            key1[5].angle = 1.076855f;
            key1[6].X = posAndAngle.X + 47;
            key1[6].Y = posAndAngle.Y + 53;
            key1[6].angle = 0.4182243f;
            key1[7].X = posAndAngle.X + 38;
            key1[7].Y = posAndAngle.Y + 53;
            key1[7].angle = 0;
            key1[8].X = posAndAngle.X + 29;
            key1[8].Y = posAndAngle.Y + 56;
            key1[8].angle = 0.3217506f;
            key1[9].X = posAndAngle.X + 17;
            key1[9].Y = posAndAngle.Y + 56;
            key1[9].angle = 0;
            key1[10].X = posAndAngle.X + 3;
            key1[10].Y = posAndAngle.Y + 54;
            key1[10].angle = -0.1418971f;
            key1[11].X = posAndAngle.X + -4;
            key1[11].Y = posAndAngle.Y + 62;
            key1[11].angle = 0.8519663f;
            key1[12].X = posAndAngle.X + -6;
            key1[12].Y = posAndAngle.Y + 71;
            key1[12].angle = 1.352127f;
            key1[13].X = posAndAngle.X + 2;
            key1[13].Y = posAndAngle.Y + 81;
            key1[13].angle = 2.245537f;
            key1[14].X = posAndAngle.X + 17;
            key1[14].Y = posAndAngle.Y + 90;
            key1[14].angle = 2.601173f;
            key1[15].X = posAndAngle.X + 29;
            key1[15].Y = posAndAngle.Y + 94;
            key1[15].angle = 2.819842f;
            // Entry 16 is the self slot of armAnimParts and stays at zero offset and angle in
            // every keyframe. The per-part loops in UpdateGrowth and Update only read entries
            // below parts.Count.
            key1[16].X = posAndAngle.X;
            key1[16].Y = posAndAngle.Y;
            key1[16].angle = 0;

            // The keyframes that follow share the same layout: one AddKeyframe per pose, and every
            // entry gets X, Y and angle. The animator runs through them in the order they are
            // added and tweens between them because the constructor enables TweeningEnabled.
            var key2 = xAnim.AddKeyframe(armAnimParts.Length);
            key2[0].X = posAndAngle.X + 9;
            key2[0].Y = posAndAngle.Y + 1;
            key2[0].angle = -2.855541f;
            key2[1].X = posAndAngle.X + 26;
            key2[1].Y = posAndAngle.Y + -4;
            key2[1].angle = -2.855541f;
            key2[2].X = posAndAngle.X + 44;
            key2[2].Y = posAndAngle.Y + -4;
            key2[2].angle = -3.141593f;
            key2[3].X = posAndAngle.X + 63;
            key2[3].Y = posAndAngle.Y + 0;
            key2[3].angle = 2.934096f;
            key2[4].X = posAndAngle.X + 77;
            key2[4].Y = posAndAngle.Y + 4;
            key2[4].angle = 2.863293f;
            key2[5].X = posAndAngle.X + 86;
            key2[5].Y = posAndAngle.Y + 16;
            key2[5].angle = 2.214298f;
            key2[6].X = posAndAngle.X + 87;
            key2[6].Y = posAndAngle.Y + 26;
            key2[6].angle = 1.670465f;
            key2[7].X = posAndAngle.X + 82;
            key2[7].Y = posAndAngle.Y + 37;
            key2[7].angle = 1.144169f;
            key2[8].X = posAndAngle.X + 69;
            key2[8].Y = posAndAngle.Y + 44;
            key2[8].angle = 0.4939414f;
            key2[9].X = posAndAngle.X + 54;
            key2[9].Y = posAndAngle.Y + 42;
            key2[9].angle = -0.1325515f;
            key2[10].X = posAndAngle.X + 36;
            key2[10].Y = posAndAngle.Y + 35;
            key2[10].angle = -0.3708913f;
            key2[11].X = posAndAngle.X + 17;
            key2[11].Y = posAndAngle.Y + 34;
            key2[11].angle = -0.05258306f;
            key2[12].X = posAndAngle.X + 0;
            key2[12].Y = posAndAngle.Y + 38;
            key2[12].angle = 0.2310907f;
            key2[13].X = posAndAngle.X + -12;
            key2[13].Y = posAndAngle.Y + 50;
            key2[13].angle = 0.7853982f;
            key2[14].X = posAndAngle.X + -18;
            key2[14].Y = posAndAngle.Y + 64;
            key2[14].angle = 1.165905f;
            key2[15].X = posAndAngle.X + -13;
            key2[15].Y = posAndAngle.Y + 75;
            key2[15].angle = 1.997424f;
            key2[16].X = posAndAngle.X;
            key2[16].Y = posAndAngle.Y;
            key2[16].angle = 0;

            var key3 = xAnim.AddKeyframe(armAnimParts.Length);
            key3[0].X = posAndAngle.X + 9;
            key3[0].Y = posAndAngle.Y + -0;
            key3[0].angle = -2.855541f;
            key3[1].X = posAndAngle.X + 26;
            key3[1].Y = posAndAngle.Y + -5;
            key3[1].angle = -2.855541f;
            key3[2].X = posAndAngle.X + 44;
            key3[2].Y = posAndAngle.Y + -8;
            key3[2].angle = -2.976444f;
            key3[3].X = posAndAngle.X + 63;
            key3[3].Y = posAndAngle.Y + -8;
            key3[3].angle = -3.141593f;
            key3[4].X = posAndAngle.X + 78;
            key3[4].Y = posAndAngle.Y + -6;
            key3[4].angle = 3.009041f;
            key3[5].X = posAndAngle.X + 92;
            key3[5].Y = posAndAngle.Y + -5;
            key3[5].angle = 3.070285f;
            key3[6].X = posAndAngle.X + 106;
            key3[6].Y = posAndAngle.Y + -3;
            key3[6].angle = 2.999696f;
            key3[7].X = posAndAngle.X + 125;
            key3[7].Y = posAndAngle.Y + 3;
            key3[7].angle = 2.835714f;
            key3[8].X = posAndAngle.X + 139;
            key3[8].Y = posAndAngle.Y + 13;
            key3[8].angle = 2.521343f;
            key3[9].X = posAndAngle.X + 141;
            key3[9].Y = posAndAngle.Y + 29;
            key3[9].angle = 1.695151f;
            key3[10].X = posAndAngle.X + 133;
            key3[10].Y = posAndAngle.Y + 36;
            key3[10].angle = 0.71883f;
            key3[11].X = posAndAngle.X + 116;
            key3[11].Y = posAndAngle.Y + 37;
            key3[11].angle = 0.05875582f;
            key3[12].X = posAndAngle.X + 97;
            key3[12].Y = posAndAngle.Y + 35;
            key3[12].angle = -0.1048769f;
            key3[13].X = posAndAngle.X + 77;
            key3[13].Y = posAndAngle.Y + 34;
            key3[13].angle = -0.0499584f;
            key3[14].X = posAndAngle.X + 56;
            key3[14].Y = posAndAngle.Y + 31;
            key3[14].angle = -0.1418971f;
            key3[15].X = posAndAngle.X + 36;
            key3[15].Y = posAndAngle.Y + 31;
            key3[15].angle = 0;
            key3[16].X = posAndAngle.X;
            key3[16].Y = posAndAngle.Y;
            key3[16].angle = 0;

            var key4 = xAnim.AddKeyframe(armAnimParts.Length);
            key4[0].X = posAndAngle.X + 6;
            key4[0].Y = posAndAngle.Y + -0;
            key4[0].angle = -2.838708f;
            key4[1].X = posAndAngle.X + 22;
            key4[1].Y = posAndAngle.Y + -5;
            key4[1].angle = -2.838708f;
            key4[2].X = posAndAngle.X + 40;
            key4[2].Y = posAndAngle.Y + -10;
            key4[2].angle = -2.870646f;
            key4[3].X = posAndAngle.X + 59;
            key4[3].Y = posAndAngle.Y + -12;
            key4[3].angle = -3.036716f;
            key4[4].X = posAndAngle.X + 78;
            key4[4].Y = posAndAngle.Y + -13;
            key4[4].angle = -3.08901f;
            key4[5].X = posAndAngle.X + 95;
            key4[5].Y = posAndAngle.Y + -13;
            key4[5].angle = -3.141593f;
            key4[6].X = posAndAngle.X + 111;
            key4[6].Y = posAndAngle.Y + -12;
            key4[6].angle = 3.079174f;
            key4[7].X = posAndAngle.X + 128;
            key4[7].Y = posAndAngle.Y + -10;
            key4[7].angle = 3.024484f;
            key4[8].X = posAndAngle.X + 145;
            key4[8].Y = posAndAngle.Y + -6;
            key4[8].angle = 2.910502f;
            key4[9].X = posAndAngle.X + 162;
            key4[9].Y = posAndAngle.Y + -3;
            key4[9].angle = 2.96692f;
            key4[10].X = posAndAngle.X + 181;
            key4[10].Y = posAndAngle.Y + 4;
            key4[10].angle = 2.788602f;
            key4[11].X = posAndAngle.X + 190;
            key4[11].Y = posAndAngle.Y + 13;
            key4[11].angle = 2.356194f;
            key4[12].X = posAndAngle.X + 189;
            key4[12].Y = posAndAngle.Y + 22;
            key4[12].angle = 1.460139f;
            key4[13].X = posAndAngle.X + 186;
            key4[13].Y = posAndAngle.Y + 28;
            key4[13].angle = 1.107149f;
            key4[14].X = posAndAngle.X + 175;
            key4[14].Y = posAndAngle.Y + 33;
            key4[14].angle = 0.4266275f;
            key4[15].X = posAndAngle.X + 160;
            key4[15].Y = posAndAngle.Y + 35;
            key4[15].angle = 0.1325515f;
            key4[16].X = posAndAngle.X;
            key4[16].Y = posAndAngle.Y;
            key4[16].angle = 0;

            var key5 = xAnim.AddKeyframe(armAnimParts.Length);
            key5[0].X = posAndAngle.X + 4;
            key5[0].Y = posAndAngle.Y + 0;
            key5[0].angle = -2.446854f;
            key5[1].X = posAndAngle.X + 10;
            key5[1].Y = posAndAngle.Y + -5;
            key5[1].angle = -2.446854f;
            key5[2].X = posAndAngle.X + 21;
            key5[2].Y = posAndAngle.Y + -10;
            key5[2].angle = -2.714965f;
            key5[3].X = posAndAngle.X + 31;
            key5[3].Y = posAndAngle.Y + -13;
            key5[3].angle = -2.850136f;
            key5[4].X = posAndAngle.X + 46;
            key5[4].Y = posAndAngle.Y + -14;
            key5[4].angle = -3.075025f;
            key5[5].X = posAndAngle.X + 60;
            key5[5].Y = posAndAngle.Y + -15;
            key5[5].angle = -3.070285f;
            key5[6].X = posAndAngle.X + 76;
            key5[6].Y = posAndAngle.Y + -15;
            key5[6].angle = -3.141593f;
            key5[7].X = posAndAngle.X + 91;
            key5[7].Y = posAndAngle.Y + -15;
            key5[7].angle = -3.141593f;
            key5[8].X = posAndAngle.X + 105;
            key5[8].Y = posAndAngle.Y + -14;
            key5[8].angle = 3.070285f;
            key5[9].X = posAndAngle.X + 124;
            key5[9].Y = posAndAngle.Y + -12;
            key5[9].angle = 3.036716f;
            key5[10].X = posAndAngle.X + 145;
            key5[10].Y = posAndAngle.Y + -10;
            key5[10].angle = 3.046641f;
            key5[11].X = posAndAngle.X + 165;
            key5[11].Y = posAndAngle.Y + -7;
            key5[11].angle = 2.992703f;
            key5[12].X = posAndAngle.X + 184;
            key5[12].Y = posAndAngle.Y + -4;
            key5[12].angle = 2.984991f;
            key5[13].X = posAndAngle.X + 201;
            key5[13].Y = posAndAngle.Y + -0;
            key5[13].angle = 2.910502f;
            key5[14].X = posAndAngle.X + 216;
            key5[14].Y = posAndAngle.Y + 2;
            key5[14].angle = 3.009041f;
            key5[15].X = posAndAngle.X + 232;
            key5[15].Y = posAndAngle.Y + 9;
            key5[15].angle = 2.729182f;
            key5[16].X = posAndAngle.X;
            key5[16].Y = posAndAngle.Y;
            key5[16].angle = 0;

            var key6 = xAnim.AddKeyframe(armAnimParts.Length);
            key6[0].X = posAndAngle.X + 4;
            key6[0].Y = posAndAngle.Y + 0;
            key6[0].angle = 0;
            key6[1].X = posAndAngle.X + -4;
            key6[1].Y = posAndAngle.Y + 0;
            key6[1].angle = 0;
            key6[2].X = posAndAngle.X + -19;
            key6[2].Y = posAndAngle.Y + -2;
            key6[2].angle = -0.1325515f;
            key6[3].X = posAndAngle.X + -31;
            key6[3].Y = posAndAngle.Y + -5;
            key6[3].angle = -0.2449787f;
            key6[4].X = posAndAngle.X + -36;
            key6[4].Y = posAndAngle.Y + -10;
            key6[4].angle = -0.7853982f;
            key6[5].X = posAndAngle.X + -27;
            key6[5].Y = posAndAngle.Y + -12;
            key6[5].angle = -2.922924f;
            key6[6].X = posAndAngle.X + -11;
            key6[6].Y = posAndAngle.Y + -14;
            key6[6].angle = -3.017238f;
            key6[7].X = posAndAngle.X + 6;
            key6[7].Y = posAndAngle.Y + -16;
            key6[7].angle = -3.024484f;
            key6[8].X = posAndAngle.X + 25;
            key6[8].Y = posAndAngle.Y + -16;
            key6[8].angle = -3.141593f;
            key6[9].X = posAndAngle.X + 47;
            key6[9].Y = posAndAngle.Y + -16;
            key6[9].angle = -3.141593f;
            key6[10].X = posAndAngle.X + 69;
            key6[10].Y = posAndAngle.Y + -16;
            key6[10].angle = -3.141593f;
            key6[11].X = posAndAngle.X + 91;
            key6[11].Y = posAndAngle.Y + -16;
            key6[11].angle = -3.141593f;
            key6[12].X = posAndAngle.X + 115;
            key6[12].Y = posAndAngle.Y + -16;
            key6[12].angle = -3.141593f;
            key6[13].X = posAndAngle.X + 140;
            key6[13].Y = posAndAngle.Y + -16;
            key6[13].angle = -3.141593f;
            key6[14].X = posAndAngle.X + 164;
            key6[14].Y = posAndAngle.Y + -16;
            key6[14].angle = -3.141593f;
            key6[15].X = posAndAngle.X + 187;
            key6[15].Y = posAndAngle.Y + -16;
            key6[15].angle = -3.141593f;
            key6[16].X = posAndAngle.X;
            key6[16].Y = posAndAngle.Y;
            key6[16].angle = 0;

            var key7 = xAnim.AddKeyframe(armAnimParts.Length);
            key7[0].X = posAndAngle.X + 4;
            key7[0].Y = posAndAngle.Y + 0;
            key7[0].angle = 0;
            key7[1].X = posAndAngle.X + -17;
            key7[1].Y = posAndAngle.Y + 0;
            key7[1].angle = 0;
            key7[2].X = posAndAngle.X + -37;
            key7[2].Y = posAndAngle.Y + 0;
            key7[2].angle = 0;
            key7[3].X = posAndAngle.X + -54;
            key7[3].Y = posAndAngle.Y + 1;
            key7[3].angle = 0.05875582f;
            key7[4].X = posAndAngle.X + -76;
            key7[4].Y = posAndAngle.Y + -1;
            key7[4].angle = -0.09065989f;
            key7[5].X = posAndAngle.X + -95;
            key7[5].Y = posAndAngle.Y + 0;
            key7[5].angle = 0.05258306f;
            key7[6].X = posAndAngle.X + -114;
            key7[6].Y = posAndAngle.Y + 0;
            key7[6].angle = 0;
            key7[7].X = posAndAngle.X + -132;
            key7[7].Y = posAndAngle.Y + -2;
            key7[7].angle = -0.1106572f;
            key7[8].X = posAndAngle.X + -142;
            key7[8].Y = posAndAngle.Y + -8;
            key7[8].angle = -0.5404195f;
            key7[9].X = posAndAngle.X + -140;
            key7[9].Y = posAndAngle.Y + -12;
            key7[9].angle = -2.034444f;
            key7[10].X = posAndAngle.X + -128;
            key7[10].Y = posAndAngle.Y + -14;
            key7[10].angle = -2.976444f;
            key7[11].X = posAndAngle.X + -106;
            key7[11].Y = posAndAngle.Y + -14;
            key7[11].angle = -3.141593f;
            key7[12].X = posAndAngle.X + -82;
            key7[12].Y = posAndAngle.Y + -14;
            key7[12].angle = -3.141593f;
            key7[13].X = posAndAngle.X + -57;
            key7[13].Y = posAndAngle.Y + -14;
            key7[13].angle = -3.141593f;
            key7[14].X = posAndAngle.X + -33;
            key7[14].Y = posAndAngle.Y + -14;
            key7[14].angle = -3.141593f;
            key7[15].X = posAndAngle.X + -10;
            key7[15].Y = posAndAngle.Y + -14;
            key7[15].angle = -3.141593f;
            key7[16].X = posAndAngle.X;
            key7[16].Y = posAndAngle.Y;
            key7[16].angle = 0;

            var key8 = xAnim.AddKeyframe(armAnimParts.Length);
            key8[0].X = posAndAngle.X + 2;
            key8[0].Y = posAndAngle.Y + 0;
            key8[0].angle = 0;
            key8[1].X = posAndAngle.X + -21;
            key8[1].Y = posAndAngle.Y + 0;
            key8[1].angle = 0;
            key8[2].X = posAndAngle.X + -42;
            key8[2].Y = posAndAngle.Y + 0;
            key8[2].angle = 0;
            key8[3].X = posAndAngle.X + -60;
            key8[3].Y = posAndAngle.Y + 1;
            key8[3].angle = 0.05549851f;
            key8[4].X = posAndAngle.X + -83;
            key8[4].Y = posAndAngle.Y + -1;
            key8[4].angle = -0.08673834f;
            key8[5].X = posAndAngle.X + -103;
            key8[5].Y = posAndAngle.Y + 0;
            key8[5].angle = 0.0499584f;
            key8[6].X = posAndAngle.X + -122;
            key8[6].Y = posAndAngle.Y + 0;
            key8[6].angle = 0;
            key8[7].X = posAndAngle.X + -141;
            key8[7].Y = posAndAngle.Y + -1;
            key8[7].angle = -0.05258306f;
            key8[8].X = posAndAngle.X + -162;
            key8[8].Y = posAndAngle.Y + 0;
            key8[8].angle = 0.0475831f;
            key8[9].X = posAndAngle.X + -184;
            key8[9].Y = posAndAngle.Y + -1;
            key8[9].angle = -0.04542328f;
            key8[10].X = posAndAngle.X + -206;
            key8[10].Y = posAndAngle.Y + -1;
            key8[10].angle = 0;
            key8[11].X = posAndAngle.X + -227;
            key8[11].Y = posAndAngle.Y + -1;
            key8[11].angle = 0;
            key8[12].X = posAndAngle.X + -249;
            key8[12].Y = posAndAngle.Y + 0;
            key8[12].angle = 0.04542328f;
            key8[13].X = posAndAngle.X + -269;
            key8[13].Y = posAndAngle.Y + -4;
            key8[13].angle = -0.1973956f;
            key8[14].X = posAndAngle.X + -280;
            key8[14].Y = posAndAngle.Y + -12;
            key8[14].angle = -0.6287963f;
            key8[15].X = posAndAngle.X + -272;
            key8[15].Y = posAndAngle.Y + -19;
            key8[15].angle = -2.422763f;
            key8[16].X = posAndAngle.X;
            key8[16].Y = posAndAngle.Y;
            key8[16].angle = 0;

            var key9 = xAnim.AddKeyframe(armAnimParts.Length);
            key9[0].X = posAndAngle.X + 1;
            key9[0].Y = posAndAngle.Y + 0;
            key9[0].angle = 0;
            key9[1].X = posAndAngle.X + -23;
            key9[1].Y = posAndAngle.Y + 0;
            key9[1].angle = 0;
            key9[2].X = posAndAngle.X + -45;
            key9[2].Y = posAndAngle.Y + 0;
            key9[2].angle = 0;
            key9[3].X = posAndAngle.X + -68;
            key9[3].Y = posAndAngle.Y + 1;
            key9[3].angle = 0.0434509f;
            key9[4].X = posAndAngle.X + -92;
            key9[4].Y = posAndAngle.Y + -1;
            key9[4].angle = -0.08314123f;
            key9[5].X = posAndAngle.X + -115;
            key9[5].Y = posAndAngle.Y + 0;
            key9[5].angle = 0.0434509f;
            key9[6].X = posAndAngle.X + -137;
            key9[6].Y = posAndAngle.Y + 0;
            key9[6].angle = 0;
            key9[7].X = posAndAngle.X + -159;
            key9[7].Y = posAndAngle.Y + -1;
            key9[7].angle = -0.04542328f;
            key9[8].X = posAndAngle.X + -180;
            key9[8].Y = posAndAngle.Y + 0;
            key9[8].angle = 0.0475831f;
            key9[9].X = posAndAngle.X + -203;
            key9[9].Y = posAndAngle.Y + -1;
            key9[9].angle = -0.0434509f;
            key9[10].X = posAndAngle.X + -226;
            key9[10].Y = posAndAngle.Y + -1;
            key9[10].angle = 0;
            key9[11].X = posAndAngle.X + -248;
            key9[11].Y = posAndAngle.Y + -1;
            key9[11].angle = 0;
            key9[12].X = posAndAngle.X + -272;
            key9[12].Y = posAndAngle.Y + -1;
            key9[12].angle = 0;
            key9[13].X = posAndAngle.X + -295;
            key9[13].Y = posAndAngle.Y + -1;
            key9[13].angle = 0;
            key9[14].X = posAndAngle.X + -318;
            key9[14].Y = posAndAngle.Y + -1;
            key9[14].angle = 0;
            key9[15].X = posAndAngle.X + -340;
            key9[15].Y = posAndAngle.Y + -1;
            key9[15].angle = 0;
            key9[16].X = posAndAngle.X;
            key9[16].Y = posAndAngle.Y;
            key9[16].angle = 0;

            var key10 = xAnim.AddKeyframe(armAnimParts.Length);
            key10[0].X = posAndAngle.X + 3;
            key10[0].Y = posAndAngle.Y + 0;
            key10[0].angle = 0;
            key10[1].X = posAndAngle.X + -11;
            key10[1].Y = posAndAngle.Y + 0;
            key10[1].angle = 0;
            key10[2].X = posAndAngle.X + -30;
            key10[2].Y = posAndAngle.Y + 0;
            key10[2].angle = 0;
            key10[3].X = posAndAngle.X + -51;
            key10[3].Y = posAndAngle.Y + 0;
            key10[3].angle = 0;
            key10[4].X = posAndAngle.X + -74;
            key10[4].Y = posAndAngle.Y + -1;
            key10[4].angle = -0.0434509f;
            key10[5].X = posAndAngle.X + -98;
            key10[5].Y = posAndAngle.Y + -1;
            key10[5].angle = 0;
            key10[6].X = posAndAngle.X + -123;
            key10[6].Y = posAndAngle.Y + -1;
            key10[6].angle = 0;
            key10[7].X = posAndAngle.X + -149;
            key10[7].Y = posAndAngle.Y + -1;
            key10[7].angle = 0;
            key10[8].X = posAndAngle.X + -175;
            key10[8].Y = posAndAngle.Y + -1;
            key10[8].angle = 0;
            key10[9].X = posAndAngle.X + -202;
            key10[9].Y = posAndAngle.Y + -1;
            key10[9].angle = 0;
            key10[10].X = posAndAngle.X + -226;
            key10[10].Y = posAndAngle.Y + -1;
            key10[10].angle = 0;
            key10[11].X = posAndAngle.X + -250;
            key10[11].Y = posAndAngle.Y + -1;
            key10[11].angle = 0;
            key10[12].X = posAndAngle.X + -275;
            key10[12].Y = posAndAngle.Y + -1;
            key10[12].angle = 0;
            key10[13].X = posAndAngle.X + -299;
            key10[13].Y = posAndAngle.Y + -1;
            key10[13].angle = 0;
            key10[14].X = posAndAngle.X + -324;
            key10[14].Y = posAndAngle.Y + -1;
            key10[14].angle = 0;
            key10[15].X = posAndAngle.X + -348;
            key10[15].Y = posAndAngle.Y + -1;
            key10[15].angle = 0;
            key10[16].X = posAndAngle.X;
            key10[16].Y = posAndAngle.Y;
            key10[16].angle = 0;

            var key11 = xAnim.AddKeyframe(armAnimParts.Length);
            key11[0].X = posAndAngle.X + 5;
            key11[0].Y = posAndAngle.Y + 0;
            key11[0].angle = -1.107149f;
            key11[1].X = posAndAngle.X + 4;
            key11[1].Y = posAndAngle.Y + -2;
            key11[1].angle = -1.107149f;
            key11[2].X = posAndAngle.X + 0;
            key11[2].Y = posAndAngle.Y + -5;
            key11[2].angle = -0.6435011f;
            key11[3].X = posAndAngle.X + -13;
            key11[3].Y = posAndAngle.Y + -5;
            key11[3].angle = 0;
            key11[4].X = posAndAngle.X + -25;
            key11[4].Y = posAndAngle.Y + 0;
            key11[4].angle = 0.3947911f;
            key11[5].X = posAndAngle.X + -44;
            key11[5].Y = posAndAngle.Y + 7;
            key11[5].angle = 0.3529904f;
            key11[6].X = posAndAngle.X + -64;
            key11[6].Y = posAndAngle.Y + 10;
            key11[6].angle = 0.1488899f;
            key11[7].X = posAndAngle.X + -84;
            key11[7].Y = posAndAngle.Y + 5;
            key11[7].angle = -0.2449787f;
            key11[8].X = posAndAngle.X + -105;
            key11[8].Y = posAndAngle.Y + -1;
            key11[8].angle = -0.2782997f;
            key11[9].X = posAndAngle.X + -128;
            key11[9].Y = posAndAngle.Y + -2;
            key11[9].angle = -0.0434509f;
            key11[10].X = posAndAngle.X + -152;
            key11[10].Y = posAndAngle.Y + -2;
            key11[10].angle = 0;
            key11[11].X = posAndAngle.X + -176;
            key11[11].Y = posAndAngle.Y + -2;
            key11[11].angle = 0;
            key11[12].X = posAndAngle.X + -201;
            key11[12].Y = posAndAngle.Y + -2;
            key11[12].angle = 0;
            key11[13].X = posAndAngle.X + -226;
            key11[13].Y = posAndAngle.Y + -2;
            key11[13].angle = 0;
            key11[14].X = posAndAngle.X + -254;
            key11[14].Y = posAndAngle.Y + -2;
            key11[14].angle = 0;
            key11[15].X = posAndAngle.X + -288;
            key11[15].Y = posAndAngle.Y + -1;
            key11[15].angle = 0.02940329f;
            key11[16].X = posAndAngle.X;
            key11[16].Y = posAndAngle.Y;
            key11[16].angle = 0;

            var key12 = xAnim.AddKeyframe(armAnimParts.Length);
            key12[0].X = posAndAngle.X + 5;
            key12[0].Y = posAndAngle.Y + 0;
            key12[0].angle = 3.036716f;
            key12[1].X = posAndAngle.X + 24;
            key12[1].Y = posAndAngle.Y + 2;
            key12[1].angle = 3.036716f;
            key12[2].X = posAndAngle.X + 40;
            key12[2].Y = posAndAngle.Y + -1;
            key12[2].angle = -2.956245f;
            key12[3].X = posAndAngle.X + 47;
            key12[3].Y = posAndAngle.Y + -9;
            key12[3].angle = -2.289626f;
            key12[4].X = posAndAngle.X + 44;
            key12[4].Y = posAndAngle.Y + -13;
            key12[4].angle = -0.9272952f;
            key12[5].X = posAndAngle.X + 34;
            key12[5].Y = posAndAngle.Y + -13;
            key12[5].angle = 0;
            key12[6].X = posAndAngle.X + 23;
            key12[6].Y = posAndAngle.Y + 1;
            key12[6].angle = 0.9048271f;
            key12[7].X = posAndAngle.X + 8;
            key12[7].Y = posAndAngle.Y + 14;
            key12[7].angle = 0.7140907f;
            key12[8].X = posAndAngle.X + -12;
            key12[8].Y = posAndAngle.Y + 21;
            key12[8].angle = 0.3366748f;
            key12[9].X = posAndAngle.X + -27;
            key12[9].Y = posAndAngle.Y + 19;
            key12[9].angle = -0.1325515f;
            key12[10].X = posAndAngle.X + -44;
            key12[10].Y = posAndAngle.Y + 12;
            key12[10].angle = -0.390607f;
            key12[11].X = posAndAngle.X + -61;
            key12[11].Y = posAndAngle.Y + 2;
            key12[11].angle = -0.5317241f;
            key12[12].X = posAndAngle.X + -81;
            key12[12].Y = posAndAngle.Y + -3;
            key12[12].angle = -0.2449787f;
            key12[13].X = posAndAngle.X + -97;
            key12[13].Y = posAndAngle.Y + -6;
            key12[13].angle = -0.1853479f;
            key12[14].X = posAndAngle.X + -116;
            key12[14].Y = posAndAngle.Y + -6;
            key12[14].angle = 0;
            key12[15].X = posAndAngle.X + -135;
            key12[15].Y = posAndAngle.Y + -5;
            key12[15].angle = 0.05258306f;
            key12[16].X = posAndAngle.X;
            key12[16].Y = posAndAngle.Y;
            key12[16].angle = 0;

            var key13 = xAnim.AddKeyframe(armAnimParts.Length);
            key13[0].X = posAndAngle.X + 8;
            key13[0].Y = posAndAngle.Y + 3;
            key13[0].angle = 2.750986f;
            key13[1].X = posAndAngle.X + 25;
            key13[1].Y = posAndAngle.Y + 10;
            key13[1].angle = 2.750986f;
            key13[2].X = posAndAngle.X + 44;
            key13[2].Y = posAndAngle.Y + 4;
            key13[2].angle = -2.835714f;
            key13[3].X = posAndAngle.X + 53;
            key13[3].Y = posAndAngle.Y + -14;
            key13[3].angle = -2.034444f;
            key13[4].X = posAndAngle.X + 63;
            key13[4].Y = posAndAngle.Y + -23;
            key13[4].angle = -2.408777f;
            key13[5].X = posAndAngle.X + 81;
            key13[5].Y = posAndAngle.Y + -21;
            key13[5].angle = 3.030936f;
            key13[6].X = posAndAngle.X + 95;
            key13[6].Y = posAndAngle.Y + -13;
            key13[6].angle = 2.622447f;
            key13[7].X = posAndAngle.X + 99;
            key13[7].Y = posAndAngle.Y + 3;
            key13[7].angle = 1.815775f;
            key13[8].X = posAndAngle.X + 92;
            key13[8].Y = posAndAngle.Y + 19;
            key13[8].angle = 1.158386f;
            key13[9].X = posAndAngle.X + 77;
            key13[9].Y = posAndAngle.Y + 28;
            key13[9].angle = 0.5404195f;
            key13[10].X = posAndAngle.X + 59;
            key13[10].Y = posAndAngle.Y + 31;
            key13[10].angle = 0.1651487f;
            key13[11].X = posAndAngle.X + 40;
            key13[11].Y = posAndAngle.Y + 30;
            key13[11].angle = -0.05258306f;
            key13[12].X = posAndAngle.X + 20;
            key13[12].Y = posAndAngle.Y + 25;
            key13[12].angle = -0.2449787f;
            key13[13].X = posAndAngle.X + 4;
            key13[13].Y = posAndAngle.Y + 22;
            key13[13].angle = -0.1853479f;
            key13[14].X = posAndAngle.X + -7;
            key13[14].Y = posAndAngle.Y + 12;
            key13[14].angle = -0.7378151f;
            key13[15].X = posAndAngle.X + -20;
            key13[15].Y = posAndAngle.Y + 4;
            key13[15].angle = -0.551655f;
            key13[16].X = posAndAngle.X;
            key13[16].Y = posAndAngle.Y;
            key13[16].angle = 0;

            // Last keyframe of animation 0. Once the animation finishes, Update reads
            // Keyframes[Count - 1] of animation 0 as the pose the parts ease away from.
            var key14 = xAnim.AddKeyframe(armAnimParts.Length);
            key14[0].X = posAndAngle.X + 13;
            key14[0].Y = posAndAngle.Y + 9;
            key14[0].angle = 2.236766f;
            key14[1].X = posAndAngle.X + 24;
            key14[1].Y = posAndAngle.Y + 23;
            key14[1].angle = 2.236766f;
            key14[2].X = posAndAngle.X + 41;
            key14[2].Y = posAndAngle.Y + 34;
            key14[2].angle = 2.567288f;
            key14[3].X = posAndAngle.X + 60;
            key14[3].Y = posAndAngle.Y + 36;
            key14[3].angle = 3.036716f;
            key14[4].X = posAndAngle.X + 78;
            key14[4].Y = posAndAngle.Y + 25;
            key14[4].angle = -2.593043f;
            key14[5].X = posAndAngle.X + 89;
            key14[5].Y = posAndAngle.Y + 9;
            key14[5].angle = -2.173084f;
            key14[6].X = posAndAngle.X + 99;
            key14[6].Y = posAndAngle.Y + -7;
            key14[6].angle = -2.129396f;
            key14[7].X = posAndAngle.X + 117;
            key14[7].Y = posAndAngle.Y + -16;
            key14[7].angle = -2.677945f;
            key14[8].X = posAndAngle.X + 136;
            key14[8].Y = posAndAngle.Y + -16;
            key14[8].angle = -3.141593f;
            key14[9].X = posAndAngle.X + 153;
            key14[9].Y = posAndAngle.Y + -8;
            key14[9].angle = 2.70175f;
            key14[10].X = posAndAngle.X + 161;
            key14[10].Y = posAndAngle.Y + 7;
            key14[10].angle = 2.060754f;
            key14[11].X = posAndAngle.X + 160;
            key14[11].Y = posAndAngle.Y + 21;
            key14[11].angle = 1.499489f;
            key14[12].X = posAndAngle.X + 155;
            key14[12].Y = posAndAngle.Y + 29;
            key14[12].angle = 1.012197f;
            key14[13].X = posAndAngle.X + 142;
            key14[13].Y = posAndAngle.Y + 36;
            key14[13].angle = 0.4939414f;
            key14[14].X = posAndAngle.X + 128;
            key14[14].Y = posAndAngle.Y + 40;
            key14[14].angle = 0.2782997f;
            key14[15].X = posAndAngle.X + 110;
            key14[15].Y = posAndAngle.Y + 41;
            key14[15].angle = 0.05549851f;
            key14[16].X = posAndAngle.X;
            key14[16].Y = posAndAngle.Y;
            key14[16].angle = 0;

            // From here on the keyframes go into animation 1, the one the setter plays when
            // Monster.IsArmMonster is false.
            xAnim = armAnims.Animations[1];
            // Keyframes[0] of animation 1: the pose Extending tweens the parts into when
            // Monster.IsArmMonster is false.
            var key15 = xAnim.AddKeyframe(armAnimParts.Length);
            key15[0].X = posAndAngle.X + 10;
            key15[0].Y = posAndAngle.Y + -3;
            key15[0].angle = -2.677945f;
            key15[1].X = posAndAngle.X + 28;
            key15[1].Y = posAndAngle.Y + -12;
            key15[1].angle = -2.855541f;
            key15[2].X = posAndAngle.X + 14;
            key15[2].Y = posAndAngle.Y + -10;
            key15[2].angle = 0.1418971f;
            key15[3].X = posAndAngle.X + 28;
            key15[3].Y = posAndAngle.Y + -15;
            key15[3].angle = -2.798569f;
            key15[4].X = posAndAngle.X + 42;
            key15[4].Y = posAndAngle.Y + -18;
            key15[4].angle = -2.930499f;
            key15[5].X = posAndAngle.X + 56;
            key15[5].Y = posAndAngle.Y + -19;
            key15[5].angle = -3.070285f;
            key15[6].X = posAndAngle.X + 69;
            key15[6].Y = posAndAngle.Y + -12;
            key15[6].angle = 2.647651f;
            key15[7].X = posAndAngle.X + 76;
            key15[7].Y = posAndAngle.Y + 1;
            key15[7].angle = 2.064738f;
            key15[8].X = posAndAngle.X + 76;
            key15[8].Y = posAndAngle.Y + 16;
            key15[8].angle = 1.570796f;
            key15[9].X = posAndAngle.X + 71;
            key15[9].Y = posAndAngle.Y + 30;
            key15[9].angle = 1.227772f;
            key15[10].X = posAndAngle.X + 64;
            key15[10].Y = posAndAngle.Y + 43;
            key15[10].angle = 1.076855f;
            key15[11].X = posAndAngle.X + 53;
            key15[11].Y = posAndAngle.Y + 53;
            key15[11].angle = 0.7378151f;
            key15[12].X = posAndAngle.X + 41;
            key15[12].Y = posAndAngle.Y + 61;
            key15[12].angle = 0.5880026f;
            key15[13].X = posAndAngle.X + 27;
            key15[13].Y = posAndAngle.Y + 66;
            key15[13].angle = 0.3430239f;
            key15[14].X = posAndAngle.X + 13;
            key15[14].Y = posAndAngle.Y + 69;
            key15[14].angle = 0.2110933f;
            key15[15].X = posAndAngle.X + -1;
            key15[15].Y = posAndAngle.Y + 70;
            key15[15].angle = 0.07130747f;
            key15[16].X = posAndAngle.X;
            key15[16].Y = posAndAngle.Y;
            key15[16].angle = 0;

            var key16 = xAnim.AddKeyframe(armAnimParts.Length);
            key16[0].X = posAndAngle.X + 2;
            key16[0].Y = posAndAngle.Y + -3;
            key16[0].angle = -2.704966f;
            key16[1].X = posAndAngle.X + 17;
            key16[1].Y = posAndAngle.Y + -10;
            key16[1].angle = -2.855541f;
            key16[2].X = posAndAngle.X + 25;
            key16[2].Y = posAndAngle.Y + -12;
            key16[2].angle = -2.896614f;
            key16[3].X = posAndAngle.X + 39;
            key16[3].Y = posAndAngle.Y + -15;
            key16[3].angle = -2.930499f;
            key16[4].X = posAndAngle.X + 42;
            key16[4].Y = posAndAngle.Y + -16;
            key16[4].angle = -2.819842f;
            key16[5].X = posAndAngle.X + 51;
            key16[5].Y = posAndAngle.Y + -14;
            key16[5].angle = 2.922924f;
            key16[6].X = posAndAngle.X + 57;
            key16[6].Y = posAndAngle.Y + -2;
            key16[6].angle = 2.034444f;
            key16[7].X = posAndAngle.X + 52;
            key16[7].Y = posAndAngle.Y + 12;
            key16[7].angle = 1.227772f;
            key16[8].X = posAndAngle.X + 42;
            key16[8].Y = posAndAngle.Y + 23;
            key16[8].angle = 0.8329813f;
            key16[9].X = posAndAngle.X + 30;
            key16[9].Y = posAndAngle.Y + 31;
            key16[9].angle = 0.5880026f;
            key16[10].X = posAndAngle.X + 17;
            key16[10].Y = posAndAngle.Y + 38;
            key16[10].angle = 0.4939414f;
            key16[11].X = posAndAngle.X + 3;
            key16[11].Y = posAndAngle.Y + 42;
            key16[11].angle = 0.2782997f;
            key16[12].X = posAndAngle.X + -11;
            key16[12].Y = posAndAngle.Y + 45;
            key16[12].angle = 0.2110933f;
            key16[13].X = posAndAngle.X + -25;
            key16[13].Y = posAndAngle.Y + 40;
            key16[13].angle = -0.3430239f;
            key16[14].X = posAndAngle.X + -38;
            key16[14].Y = posAndAngle.Y + 34;
            key16[14].angle = -0.4324078f;
            key16[15].X = posAndAngle.X + -52;
            key16[15].Y = posAndAngle.Y + 39;
            key16[15].angle = 0.3430239f;
            key16[16].X = posAndAngle.X;
            key16[16].Y = posAndAngle.Y;
            key16[16].angle = 0;

            var key17 = xAnim.AddKeyframe(armAnimParts.Length);
            key17[0].X = posAndAngle.X + 12;
            key17[0].Y = posAndAngle.Y + 1;
            key17[0].angle = -2.884269f;
            key17[1].X = posAndAngle.X + 31;
            key17[1].Y = posAndAngle.Y + -4;
            key17[1].angle = -2.855541f;
            key17[2].X = posAndAngle.X + 23;
            key17[2].Y = posAndAngle.Y + 4;
            key17[2].angle = 0.7853982f;
            key17[3].X = posAndAngle.X + 30;
            key17[3].Y = posAndAngle.Y + 9;
            key17[3].angle = 2.521343f;
            key17[4].X = posAndAngle.X + 43;
            key17[4].Y = posAndAngle.Y + 15;
            key17[4].angle = 2.709185f;
            key17[5].X = posAndAngle.X + 31;
            key17[5].Y = posAndAngle.Y + 24;
            key17[5].angle = 0.6435011f;
            key17[6].X = posAndAngle.X + 17;
            key17[6].Y = posAndAngle.Y + 26;
            key17[6].angle = 0.1418971f;
            key17[7].X = posAndAngle.X + 4;
            key17[7].Y = posAndAngle.Y + 27;
            key17[7].angle = 0.07677189f;
            key17[8].X = posAndAngle.X + -10;
            key17[8].Y = posAndAngle.Y + 31;
            key17[8].angle = 0.2782997f;
            key17[9].X = posAndAngle.X + -24;
            key17[9].Y = posAndAngle.Y + 33;
            key17[9].angle = 0.1418971f;
            key17[10].X = posAndAngle.X + -38;
            key17[10].Y = posAndAngle.Y + 28;
            key17[10].angle = -0.3430239f;
            key17[11].X = posAndAngle.X + -46;
            key17[11].Y = posAndAngle.Y + 32;
            key17[11].angle = 0.4636476f;
            key17[12].X = posAndAngle.X + -60;
            key17[12].Y = posAndAngle.Y + 27;
            key17[12].angle = -0.3430239f;
            key17[13].X = posAndAngle.X + -74;
            key17[13].Y = posAndAngle.Y + 22;
            key17[13].angle = -0.3430239f;
            key17[14].X = posAndAngle.X + -88;
            key17[14].Y = posAndAngle.Y + 20;
            key17[14].angle = -0.1418971f;
            key17[15].X = posAndAngle.X + -103;
            key17[15].Y = posAndAngle.Y + 20;
            key17[15].angle = 0;
            key17[16].X = posAndAngle.X;
            key17[16].Y = posAndAngle.Y;
            key17[16].angle = 0;

            var key18 = xAnim.AddKeyframe(armAnimParts.Length);
            key18[0].X = posAndAngle.X + 9;
            key18[0].Y = posAndAngle.Y + -3;
            key18[0].angle = -2.867425f;
            key18[1].X = posAndAngle.X + 41;
            key18[1].Y = posAndAngle.Y + -12;
            key18[1].angle = -2.855541f;
            key18[2].X = posAndAngle.X + 27;
            key18[2].Y = posAndAngle.Y + -7;
            key18[2].angle = 0.3430239f;
            key18[3].X = posAndAngle.X + 28;
            key18[3].Y = posAndAngle.Y + -17;
            key18[3].angle = -1.670465f;
            key18[4].X = posAndAngle.X + 42;
            key18[4].Y = posAndAngle.Y + -18;
            key18[4].angle = -3.070285f;
            key18[5].X = posAndAngle.X + 55;
            key18[5].Y = posAndAngle.Y + -11;
            key18[5].angle = 2.647651f;
            key18[6].X = posAndAngle.X + 62;
            key18[6].Y = posAndAngle.Y + 2;
            key18[6].angle = 2.064738f;
            key18[7].X = posAndAngle.X + 58;
            key18[7].Y = posAndAngle.Y + 6;
            key18[7].angle = 0.7853982f;
            key18[8].X = posAndAngle.X + 53;
            key18[8].Y = posAndAngle.Y + 20;
            key18[8].angle = 1.227772f;
            key18[9].X = posAndAngle.X + 44;
            key18[9].Y = posAndAngle.Y + 32;
            key18[9].angle = 0.9272952f;
            key18[10].X = posAndAngle.X + 32;
            key18[10].Y = posAndAngle.Y + 41;
            key18[10].angle = 0.6435011f;
            key18[11].X = posAndAngle.X + 19;
            key18[11].Y = posAndAngle.Y + 47;
            key18[11].angle = 0.4324078f;
            key18[12].X = posAndAngle.X + 5;
            key18[12].Y = posAndAngle.Y + 52;
            key18[12].angle = 0.3430239f;
            key18[13].X = posAndAngle.X + -9;
            key18[13].Y = posAndAngle.Y + 55;
            key18[13].angle = 0.2110933f;
            key18[14].X = posAndAngle.X + -23;
            key18[14].Y = posAndAngle.Y + 58;
            key18[14].angle = 0.2110933f;
            key18[15].X = posAndAngle.X + -37;
            key18[15].Y = posAndAngle.Y + 61;
            key18[15].angle = 0.2110933f;
            key18[16].X = posAndAngle.X;
            key18[16].Y = posAndAngle.Y;
            key18[16].angle = 0;

            var key19 = xAnim.AddKeyframe(armAnimParts.Length);
            key19[0].X = posAndAngle.X + 13;
            key19[0].Y = posAndAngle.Y + -1;
            key19[0].angle = 3.01189f;
            key19[1].X = posAndAngle.X + 36;
            key19[1].Y = posAndAngle.Y + 2;
            key19[1].angle = -2.855541f;
            key19[2].X = posAndAngle.X + 35;
            key19[2].Y = posAndAngle.Y + -6;
            key19[2].angle = -1.446441f;
            key19[3].X = posAndAngle.X + 50;
            key19[3].Y = posAndAngle.Y + -6;
            key19[3].angle = -3.141593f;
            key19[4].X = posAndAngle.X + 63;
            key19[4].Y = posAndAngle.Y + -13;
            key19[4].angle = -2.647651f;
            key19[5].X = posAndAngle.X + 77;
            key19[5].Y = posAndAngle.Y + -18;
            key19[5].angle = -2.798569f;
            key19[6].X = posAndAngle.X + 91;
            key19[6].Y = posAndAngle.Y + -22;
            key19[6].angle = -2.863293f;
            key19[7].X = posAndAngle.X + 105;
            key19[7].Y = posAndAngle.Y + -26;
            key19[7].angle = -2.863293f;
            key19[8].X = posAndAngle.X + 120;
            key19[8].Y = posAndAngle.Y + -26;
            key19[8].angle = -3.141593f;
            key19[9].X = posAndAngle.X + 132;
            key19[9].Y = posAndAngle.Y + -18;
            key19[9].angle = 2.55359f;
            key19[10].X = posAndAngle.X + 136;
            key19[10].Y = posAndAngle.Y + -6;
            key19[10].angle = 1.892547f;
            key19[11].X = posAndAngle.X + 135;
            key19[11].Y = posAndAngle.Y + 8;
            key19[11].angle = 1.499489f;
            key19[12].X = posAndAngle.X + 121;
            key19[12].Y = posAndAngle.Y + 17;
            key19[12].angle = 0.5713375f;
            key19[13].X = posAndAngle.X + 111;
            key19[13].Y = posAndAngle.Y + 16;
            key19[13].angle = -0.09966865f;
            key19[14].X = posAndAngle.X + 99;
            key19[14].Y = posAndAngle.Y + 11;
            key19[14].angle = -0.3947911f;
            key19[15].X = posAndAngle.X + 91;
            key19[15].Y = posAndAngle.Y + 7;
            key19[15].angle = -0.4636476f;
            key19[16].X = posAndAngle.X;
            key19[16].Y = posAndAngle.Y;
            key19[16].angle = 0;

            var key20 = xAnim.AddKeyframe(armAnimParts.Length);
            key20[0].X = posAndAngle.X + 9;
            key20[0].Y = posAndAngle.Y + -1;
            key20[0].angle = -3.125969f;
            key20[1].X = posAndAngle.X + 73;
            key20[1].Y = posAndAngle.Y + -2;
            key20[1].angle = -2.855541f;
            key20[2].X = posAndAngle.X + 59;
            key20[2].Y = posAndAngle.Y + -1;
            key20[2].angle = -0.07130747f;
            key20[3].X = posAndAngle.X + 88;
            key20[3].Y = posAndAngle.Y + -1;
            key20[3].angle = 3.107124f;
            key20[4].X = posAndAngle.X + 117;
            key20[4].Y = posAndAngle.Y + -1;
            key20[4].angle = 3.072736f;
            key20[5].X = posAndAngle.X + 146;
            key20[5].Y = posAndAngle.Y + -1;
            key20[5].angle = 3.072736f;
            key20[6].X = posAndAngle.X + 175;
            key20[6].Y = posAndAngle.Y + -1;
            key20[6].angle = 3.107124f;
            key20[7].X = posAndAngle.X + 204;
            key20[7].Y = posAndAngle.Y + -1;
            key20[7].angle = 3.107124f;
            key20[8].X = posAndAngle.X + 233;
            key20[8].Y = posAndAngle.Y + -1;
            key20[8].angle = 3.107124f;
            key20[9].X = posAndAngle.X + 262;
            key20[9].Y = posAndAngle.Y + -1;
            key20[9].angle = 3.107124f;
            key20[10].X = posAndAngle.X + 291;
            key20[10].Y = posAndAngle.Y + -1;
            key20[10].angle = 3.107124f;
            key20[11].X = posAndAngle.X + 320;
            key20[11].Y = posAndAngle.Y + -1;
            key20[11].angle = 3.107124f;
            key20[12].X = posAndAngle.X + 349;
            key20[12].Y = posAndAngle.Y + -1;
            key20[12].angle = 3.107124f;
            key20[13].X = posAndAngle.X + 378;
            key20[13].Y = posAndAngle.Y + -1;
            key20[13].angle = 3.072736f;
            key20[14].X = posAndAngle.X + 407;
            key20[14].Y = posAndAngle.Y + -1;
            key20[14].angle = 3.072736f;
            key20[15].X = posAndAngle.X + 436;
            key20[15].Y = posAndAngle.Y + -1;
            key20[15].angle = 3.038511f;
            key20[16].X = posAndAngle.X;
            key20[16].Y = posAndAngle.Y;
            key20[16].angle = 0;

            var key21 = xAnim.AddKeyframe(armAnimParts.Length);
            key21[0].X = posAndAngle.X + 9;
            key21[0].Y = posAndAngle.Y + 1;
            key21[0].angle = -3.058451f;
            key21[1].X = posAndAngle.X + 45;
            key21[1].Y = posAndAngle.Y + -2;
            key21[1].angle = -2.855541f;
            key21[2].X = posAndAngle.X + 26;
            key21[2].Y = posAndAngle.Y + 0;
            key21[2].angle = 0.1048769f;
            key21[3].X = posAndAngle.X + 45;
            key21[3].Y = posAndAngle.Y + 0;
            key21[3].angle = 3.08901f;
            key21[4].X = posAndAngle.X + 64;
            key21[4].Y = posAndAngle.Y + 0;
            key21[4].angle = 3.036716f;
            key21[5].X = posAndAngle.X + 83;
            key21[5].Y = posAndAngle.Y + 0;
            key21[5].angle = 3.036716f;
            key21[6].X = posAndAngle.X + 102;
            key21[6].Y = posAndAngle.Y + 0;
            key21[6].angle = 3.08901f;
            key21[7].X = posAndAngle.X + 122;
            key21[7].Y = posAndAngle.Y + 0;
            key21[7].angle = 3.091634f;
            key21[8].X = posAndAngle.X + 141;
            key21[8].Y = posAndAngle.Y + 0;
            key21[8].angle = 3.08901f;
            key21[9].X = posAndAngle.X + 160;
            key21[9].Y = posAndAngle.Y + 0;
            key21[9].angle = 3.08901f;
            key21[10].X = posAndAngle.X + 179;
            key21[10].Y = posAndAngle.Y + 0;
            key21[10].angle = 3.08901f;
            key21[11].X = posAndAngle.X + 198;
            key21[11].Y = posAndAngle.Y + 0;
            key21[11].angle = 3.08901f;
            key21[12].X = posAndAngle.X + 217;
            key21[12].Y = posAndAngle.Y + 0;
            key21[12].angle = 3.08901f;
            key21[13].X = posAndAngle.X + 236;
            key21[13].Y = posAndAngle.Y + 0;
            key21[13].angle = 3.036716f;
            key21[14].X = posAndAngle.X + 255;
            key21[14].Y = posAndAngle.Y + 0;
            key21[14].angle = 3.036716f;
            key21[15].X = posAndAngle.X + 274;
            key21[15].Y = posAndAngle.Y + 0;
            key21[15].angle = 2.984991f;
            key21[16].X = posAndAngle.X;
            key21[16].Y = posAndAngle.Y;
            key21[16].angle = 0;

            var key22 = xAnim.AddKeyframe(armAnimParts.Length);
            key22[0].X = posAndAngle.X + 8;
            key22[0].Y = posAndAngle.Y + 0;
            key22[0].angle = 2.922924f;
            key22[1].X = posAndAngle.X + 44;
            key22[1].Y = posAndAngle.Y + 8;
            key22[1].angle = -2.855541f;
            key22[2].X = posAndAngle.X + 31;
            key22[2].Y = posAndAngle.Y + 1;
            key22[2].angle = -0.4939414f;
            key22[3].X = posAndAngle.X + 44;
            key22[3].Y = posAndAngle.Y + -5;
            key22[3].angle = -2.709185f;
            key22[4].X = posAndAngle.X + 58;
            key22[4].Y = posAndAngle.Y + -9;
            key22[4].angle = -2.863293f;
            key22[5].X = posAndAngle.X + 72;
            key22[5].Y = posAndAngle.Y + -12;
            key22[5].angle = -2.930499f;
            key22[6].X = posAndAngle.X + 86;
            key22[6].Y = posAndAngle.Y + -15;
            key22[6].angle = -2.930499f;
            key22[7].X = posAndAngle.X + 100;
            key22[7].Y = posAndAngle.Y + -17;
            key22[7].angle = -2.999696f;
            key22[8].X = posAndAngle.X + 114;
            key22[8].Y = posAndAngle.Y + -13;
            key22[8].angle = 2.863293f;
            key22[9].X = posAndAngle.X + 128;
            key22[9].Y = posAndAngle.Y + -8;
            key22[9].angle = 2.798569f;
            key22[10].X = posAndAngle.X + 141;
            key22[10].Y = posAndAngle.Y + -2;
            key22[10].angle = 2.709185f;
            key22[11].X = posAndAngle.X + 153;
            key22[11].Y = posAndAngle.Y + 6;
            key22[11].angle = 2.55359f;
            key22[12].X = posAndAngle.X + 162;
            key22[12].Y = posAndAngle.Y + 18;
            key22[12].angle = 2.214298f;
            key22[13].X = posAndAngle.X + 163;
            key22[13].Y = posAndAngle.Y + 32;
            key22[13].angle = 1.642104f;
            key22[14].X = posAndAngle.X + 162;
            key22[14].Y = posAndAngle.Y + 47;
            key22[14].angle = 1.504228f;
            key22[15].X = posAndAngle.X + 152;
            key22[15].Y = posAndAngle.Y + 58;
            key22[15].angle = 0.8329813f;
            key22[16].X = posAndAngle.X;
            key22[16].Y = posAndAngle.Y;
            key22[16].angle = 0;

            // Ninth and final keyframe of animation 1, matching the count of 9 given in the
            // constructor.
            var key23 = xAnim.AddKeyframe(armAnimParts.Length);
            key23[0].X = posAndAngle.X + 5;
            key23[0].Y = posAndAngle.Y + -1;
            key23[0].angle = -2.956245f;
            key23[1].X = posAndAngle.X + 37;
            key23[1].Y = posAndAngle.Y + -7;
            key23[1].angle = -2.855541f;
            key23[2].X = posAndAngle.X + 23;
            key23[2].Y = posAndAngle.Y + -8;
            key23[2].angle = -0.07130747f;
            key23[3].X = posAndAngle.X + 37;
            key23[3].Y = posAndAngle.Y + -13;
            key23[3].angle = -2.798569f;
            key23[4].X = posAndAngle.X + 51;
            key23[4].Y = posAndAngle.Y + -17;
            key23[4].angle = -2.863293f;
            key23[5].X = posAndAngle.X + 65;
            key23[5].Y = posAndAngle.Y + -15;
            key23[5].angle = 2.999696f;
            key23[6].X = posAndAngle.X + 66;
            key23[6].Y = posAndAngle.Y + -0;
            key23[6].angle = 1.637365f;
            key23[7].X = posAndAngle.X + 57;
            key23[7].Y = posAndAngle.Y + 12;
            key23[7].angle = 0.9272952f;
            key23[8].X = posAndAngle.X + 47;
            key23[8].Y = posAndAngle.Y + 23;
            key23[8].angle = 0.8329813f;
            key23[9].X = posAndAngle.X + 37;
            key23[9].Y = posAndAngle.Y + 34;
            key23[9].angle = 0.8329813f;
            key23[10].X = posAndAngle.X + 33;
            key23[10].Y = posAndAngle.Y + 48;
            key23[10].angle = 1.292497f;
            key23[11].X = posAndAngle.X + 38;
            key23[11].Y = posAndAngle.Y + 62;
            key23[11].angle = 1.91382f;
            key23[12].X = posAndAngle.X + 50;
            key23[12].Y = posAndAngle.Y + 70;
            key23[12].angle = 2.55359f;
            key23[13].X = posAndAngle.X + 64;
            key23[13].Y = posAndAngle.Y + 74;
            key23[13].angle = 2.863293f;
            key23[14].X = posAndAngle.X + 78;
            key23[14].Y = posAndAngle.Y + 73;
            key23[14].angle = -3.070285f;
            key23[15].X = posAndAngle.X + 92;
            key23[15].Y = posAndAngle.Y + 69;
            key23[15].angle = -2.863293f;
            key23[16].X = posAndAngle.X;
            key23[16].Y = posAndAngle.Y;
            key23[16].angle = 0;
        }

        /// <summary>
        /// Sets up in a fixed order: counters and state first, then movement, damage and collision
        /// for each part, then the animator that poses the parts plus self. parts must already be
        /// non-empty here, because parts[parts.Count - 1] is read below.
        /// </summary>
        public VineArm(Level level, TextureSprite self, RelativePositioner positioner,
            IMonsterArmBase monster) : base(level, self, positioner, monster)
        {
            // Keeps the Retracted countdown far from 0, so no attack begins until Attack loads 30.
            attackTimer = 9000000;
            // Safe before armAnims exists, because only the Attacking branch of the setter touches
            // it. The setter also zeroes qb and sets both widths to 140, which the next two lines
            // override.
            CurrentState = State.Retracted;
            // With previousWidth at 0, the first Retracted growth tween takes dist from 0 up to
            // 80. qb rises 0.02 per update, so it reaches 1 after 50 updates.
            maxWidth = 80;
            previousWidth = 0;
            // Starting amplitude. ControlRetraction, UpdateChain and UpdatePositions then step it
            // toward 50 or 0 depending on state.
            amplitude = 10f;

            ((ChainMovement)chain).MaxDistance = 16;

            List<Gravity> parts2 = new List<Gravity>();

            // Gives each part a gravity movement, a VineArmPart that reacts to bullets, a 32 by 32
            // collision box offset by -16 on both axes, a unique spriteID, and a place in the
            // level's enemy list so bullets can reach it.
            foreach (TextureSprite part in parts)
            {
                parts2.Add(MovementCreator.CreateGravityMovement(part, level));
                part.AddAnimator(new VineArmPart(level, part, this));
                part.SetCollisionDefinition(-16, -16, 32, 32);
                // Each id joins self's id, the literal "VinePart" and GameInfo.UniqueSpriteId.
                part.spriteID = self.spriteID + "VinePart" + GameInfo.UniqueSpriteId;
                level.AddToEnemyList(part);
            }
            // Lays out parts in order followed by self. With 16 parts the array has 17 slots: the
            // loop copies parts[0] to parts[14], slot 15 holds parts[15], and slot 16 holds self,
            // the zero-offset entry in every keyframe.
            armAnimParts = new TextureSprite[parts.Count + 1];
            armAnimParts[armAnimParts.Length - 1] = self;
            armAnimParts[armAnimParts.Length - 2] = parts[parts.Count - 1];
            for (int i = 0; i < parts.Count - 1; i++)
            {
                armAnimParts[i] = parts[i];
            }
            // Two animations, with parts.Count passed as the size. Tweening blends between
            // keyframes instead of snapping.
            armAnims = new RotatableKeyframeAnimator(2, parts.Count) { TweeningEnabled = true };
            // Animation 0 gets 14 keyframes at rate 0.1f and animation 1 gets 9 at rate 0.12f.
            // Both counts equal the keyframes InitArmAnims adds to each.
            armAnims.setAnimationDetails(0, 14, 0, 0, 0.1f);
            armAnims.setAnimationDetails(1, 9, 0, 0, 0.12f);
            armAnims.SetParts(armAnimParts);
            // Attached to self, so the animator runs as part of self's animator updates.
            self.AddAnimator(armAnims);
            // Runs last, because it fills armAnims.Animations[0] and [1], which only exist after
            // the constructor above.
            InitArmAnims();
        }

        /// <summary>
        /// Creates amount part sprites in order from the start sprite to the end sprite. It
        /// replaces armParts with a fresh list and appends to parts, pairing each sprite with one
        /// ArmPart. For 16 parts: index 0 uses the start image, 15 the end image, and 1 to 14
        /// alternate, with even indices on the first middle image and odd indices on the second.
        /// </summary>
        protected override void CreateArmPart(int amount)
        {
            armParts = new List<ArmPart>();
            for (int i = 0; i < amount; i++)
            {
                string path = "Enemies\\ArmMonster\\ArmParts\\";
                // width, height and yOrigin start at 0, and each branch below fills all three
                // before use.
                int yOrigin = 0;
                int width = yOrigin;
                int height = yOrigin;
                bool useEndImg = false;

                // Start piece. useEndImg also covers this first index, so the middle branch below
                // skips it.
                if (i == 0) //Is start
                {
                    useEndImg = true;
                    path += "vineArmStart_17x24";
                    width = 17;
                    height = 24;
                    yOrigin = 11;
                }
                // End piece, the tip that CheckCollisions tests against the hero.
                if (i == amount - 1) //Is end
                {
                    useEndImg = true;
                    path += "vineArmEnd_56x74";
                    width = 56;
                    height = 74;
                    yOrigin = 37;
                }
                if (!useEndImg) //Everything else
                {
                    // Parity test on the index: even indices take the first middle image and odd
                    // ones the second, so neighbouring pieces alternate.
                    if ((i & 1) == 0) //Is even
                    {
                        path += "vineArmMiddle1_27x36";
                        width = 27;
                        height = 36;
                        yOrigin = 13;
                    }
                    else //Is odd
                    {
                        path += "vineArmMiddle2_25x33";
                        width = 25;
                        height = 33;
                        yOrigin = 18;
                    }
                }
                // Every part starts at self's position and layer. Later updates move it into
                // place.
                var partSprite = TextureSprite.CreateSprite(level, path, width, height, self.X, self.Y,
                    self.Layer, true);
                // Centred horizontally. Vertically the origin sits at the per-image yOrigin chosen
                // above.
                partSprite.origin = new Vector2(partSprite.Width / 2f, yOrigin);
                parts.Add(partSprite);
                // Only the last part receives an ArmWebPoint, which is given this arm and its
                // positioner.
                if (i == amount - 1)
                {
                    partSprite.AddAnimator(new ArmWebPoint(level, partSprite, this, positioner));
                }
                // The same ArmPart goes both into armParts, for CheckFlashing's Stir, and onto the
                // sprite as an animator.
                ArmPart p = new ArmPart(level, partSprite, this);
                armParts.Add(p);
                partSprite.AddAnimator(p);
            }
        }
        /// <summary>
        /// True while attackTimer is positive. ControlRetraction resets it to 900000 in the same
        /// call in which it reaches 0.
        /// </summary>
        public bool AttackTimerStarted
        {
            get
            {
                return attackTimer > 0;
            }
        }
        /// <summary>
        /// Requires both the Attacking state and active. CheckCollisions and Update's swing block
        /// depend on this, so an inactive arm neither swings nor hurts.
        /// </summary>
        public override bool Attacking
        {
            get
            {
                return CurrentState == State.Attacking && active;
            }
        }

        /// <summary>
        /// Set true by VineArmPart on the first fire hit and never cleared in this class. While
        /// true, UpdateChain speeds the wave and ramps amplitude, and later fire hits start no new
        /// burner.
        /// </summary>
        public bool Burning { get; set; }

        /// <summary>
        /// Direction from the first part to the hero, turned by 180 degrees. When
        /// Monster.IsArmMonster is false another 180 degrees is added, giving a full turn. If
        /// PointDirection gives 0.5, the arm-monster result is 0.5 plus pi, and the other result is
        /// 0.5 plus 2 pi, the same heading as 0.5.
        /// </summary>
        private float AngleToHero
        {
            get
            {
                float a = parts.First().PointDirection(level.hero) + Geometry.Rad(180);
                if (!Monster.IsArmMonster)
                {
                    return (a + (float)new Deg(180).Rad);
                }
                return a;
            }
        }

        /// <summary>
        /// Destroys only self. VineBurner calls this once the burn has consumed part 0 and cleared
        /// parts.
        /// </summary>
        public void Destroy()
        {
            self.destroy();
        }

        /// <summary>
        /// Fixed count reported to the Arm base class.
        /// </summary>
        protected override int GetNumParts()
        {
            return 15;
        }

        /// <summary>
        /// Reports the current maxWidth: 80 after construction and 140 once the setter has run for
        /// a later Retracted state.
        /// </summary>
        protected override int GetMaxWidth()
        {
            return maxWidth;
        }
        /// <summary>
        /// Sets how the arm reaches out in each state. Retracted tweens dist between the two
        /// widths. Extending places every part directly, easing it toward its keyframe-0 pose
        /// rotated toward the hero. Attacking does nothing here.
        /// </summary>
        protected override void UpdateGrowth()
        {
            switch (CurrentState)
            {
                case State.Retracted:
                    // qb rises without a cap in this state. With previousWidth 0 and maxWidth 80
                    // it reaches 1 after 50 updates, when dist reaches 80.
                    qb += 0.02f;
                    dist = Tween.ByFunction(previousWidth, maxWidth, qb, Tween.EaseOutSine);
                    break;
                case State.Extending: //Extend-rotate selected arm
                    // Caps qb at 1. At 0.05 per update, Extending lasts about 20 updates before
                    // UpdatePositions switches to Attacking.
                    qb = qb.StepTowards(0.05f, 1f);
                    for (int i = 0; i < parts.Count; ++i)
                    {
                        TextureSprite s = parts[i];
                        // Lets the base class place the part first. The tween below then pulls
                        // that position toward the keyframe pose.
                        AdjustPart(i);
                        var hero = level.hero;
                        // Skews the aim by 10 degrees depending on whether the hero is right or
                        // left of the monster. Only the arm-monster kind applies it.
                        float xAngleOffset = (hero.X > Monster.Pos.X) ? -Geometry.Rad(10) : Geometry.Rad(10);
                        // Recomputed for every part with the same inputs. The value left after the
                        // loop is the aim that Attacking keeps.
                        attackAngle = AngleToHero;
                        if (Monster.IsArmMonster)
                            attackAngle += xAngleOffset;

                        // Uses Keyframes[0] of the animation the setter will play, so the
                        // reach-out ends on the pose the swing starts from.
                        var xAnim = armAnims.GetAnimation(Monster.IsArmMonster ? 0 : 1);
                        var key = xAnim.Keyframes[0];
                        var point = key[i];
                        var posOff = new Vector2(point.X, point.Y);
                        var pointAngle = point.angle;
                        Vector2 rotatedPosOff = armAnims.RotateOffsetAroundAnchor(posOff, attackAngle);
                        // Tweens from the part's current position, which has already moved on
                        // earlier updates, with a growing qb. The approach speeds up, and at qb 1
                        // the part sits exactly on self.Pos plus the rotated offset.
                        var pos = Tween.ByFunction(s.Pos, self.Pos + rotatedPosOff, qb, Tween.EaseOutSine);
                        s.SetPosition(pos);

                        // The target is written as the current angle plus TurnDistance, so the
                        // tween runs from s.angle by that distance rather than between the raw
                        // angle values. The keyframe angle is measured from positioner.OrigAngle.
                        var angle = s.angle + Geometry.TurnDistance(s.angle, pointAngle + positioner.OrigAngle);
                        angle = Tween.ByFunction(s.angle, angle, qb, Tween.EaseOutSine);
                        s.angle = angle;
                    }
                    break;
            }
        }
        /// <summary>
        /// In Retracted and Extending the chain simulation runs, the wave offset advances and the
        /// positioner is active. In Attacking the chain is left alone, and both the first part and
        /// the animator are turned to the aim frozen in attackAngle.
        /// </summary>
        protected override void UpdateChain()
        {
            switch (CurrentState)
            {
                case State.Retracted:
                case State.Extending:
                    // Attacking requires the Attacking state, so in these two states this check
                    // always passes and the chain ticks.
                    if (!Attacking)
                        chain.Tick();
                    sinOffset += 2;
                    // A burning arm advances sinOffset by 7 per update instead of 2 and raises
                    // amplitude toward 50 by 0.02 per update.
                    if (Burning)
                    {
                        sinOffset += 5;
                        amplitude = amplitude.StepTowards(0.02f, 50);
                    }
                    positioner.active = true;
                    break;
                case State.Attacking:
                    // Turned by 180 degrees to match the extra half turn that Update adds to every
                    // part during the swing.
                    parts.First().angle = attackAngle + Geometry.Rad(180);
                    armAnims.Angle = attackAngle;
                    break;
            }
        }
        /// <summary>
        /// Runs the per-update logic in a fixed order: state change, turning, the damage check,
        /// then the base update. After that come the swing posing, the record of the finished flag,
        /// vertical clamping and flashing. ControlRetraction runs first, so a state change it makes
        /// is already seen by the rest of the same call.
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Skips everything only when the arm is inactive and the level also reports this enemy
            // as disabled.
            if (!active && !level.CheckEnemyEnabled(self)) return;
            ControlRetraction();
            AdjustAngle();
            CheckCollisions();
            base.Update(parent);

            if (Attacking)
            {
                // Moves swingRatio toward 1 by 0.02 per update. SwingBaseJoint puts it back to 0
                // when the animation passes frame 4.
                swingRatio = swingRatio.StepTowards(0.02f, 1f);
                SwingBaseJoint();
                // Adds a half turn to every part after the base update. UpdateChain's first-part
                // angle and the ease-back angle below both include the same 180 degrees.
                foreach (var p in parts)
                    p.angle += Geometry.Rad(180);
                foreach (var p in parts)
                    p.zOrder = int.MaxValue;
                // After the swing animation ends, each update re-runs the positioner, AdjustPart
                // and the chain. Each part is then blended from the last keyframe pose toward that
                // chain-driven spot, so the arm hands control back to its chain over about 20
                // updates.
                if (armAnims.AnimationFinished)
                {
                    // On the first finished update qb is reset, so it reads 0.05 after the
                    // increment. ControlRetraction reads it at the start of later updates and
                    // leaves Attacking once it has reached 1.
                    if (!finishedLastFrame)
                        qb = 0f;
                    qb += 0.05f;
                    // The positioner, AdjustPart and chain.Tick give each part its chain position,
                    // which becomes the end of the blend below.
                    positioner.Update(positioner.self);
                    for (int i = 0; i < parts.Count; ++i)
                    {
                        AdjustPart(i);
                    }
                    chain.Tick();

                    // Always reads the last keyframe of animation 0 and re-aims it at the hero
                    // each update, adding the 10-degree skew for the arm-monster kind. Unlike
                    // Extending, it uses a local angle and leaves attackAngle unchanged.
                    for (int i = 0; i < parts.Count; ++i)
                    {
                        TextureSprite s = parts[i];
                        var xAnim = armAnims.GetAnimation(0);
                        var key = xAnim.Keyframes[xAnim.Keyframes.Count - 1];  //last frame
                        var point = key[i];
                        var posOff = new Vector2(point.X, point.Y);
                        var pointAngle = point.angle;
                        var hero = level.hero;
                        float xAngleOffset = (hero.X > Monster.Pos.X) ? -Geometry.Rad(10) : Geometry.Rad(10);
                        var angle = AngleToHero;
                        if (Monster.IsArmMonster)
                            angle += xAngleOffset;

                        Vector2 rotatedPosOff = armAnims.RotateOffsetAroundAnchor(posOff, angle);
                        // The blend runs from the rotated pose toward the chain position. At qb
                        // 0.05 the part is almost on the pose, and at qb 1 it is fully on the
                        // chain position.
                        var pos = Tween.ByFunction(self.Pos + rotatedPosOff, s.Pos, qb, Tween.EaseOutSine);
                        s.SetPosition(pos);

                        // newangle is a TurnDistance value, and the tween goes from it to s.angle.
                        // At qb 1 the part keeps the angle the chain gave it.
                        var newangle = Geometry.TurnDistance(s.angle, armAnims.Angle-pointAngle+Geometry.Rad(180));
                        var tweenedAngle = Tween.ByFunction(newangle, s.angle, qb, Tween.EaseOutSine);
                        s.angle = tweenedAngle;
                    }
                }
            }
            // Recorded after the swing block, so on the next update the block and
            // ControlRetraction compare against this update's result.
            finishedLastFrame = armAnims.AnimationFinished;

            UpdateVerticalClamp();
            CheckFlashing();
        }
        /// <summary>
        /// Sets the texture effect on every part while flashingDelay is positive. During the last
        /// 30 updates of the attack countdown it also lights and stirs one part, and that part
        /// moves from the first part toward the tip as the countdown runs.
        /// </summary>
        private void CheckFlashing()
        {
            bool val = flashingDelay > 0;
            foreach (var part in parts)
            {
                part.TexRenderer.SetUseEffect(val);
            }
            // With 16 parts, attackTimer 29 gives difference 1/30 and index 0, attackTimer 15
            // gives 0.5 and index 7, and attackTimer 1 gives 29/30 and index 14. attackTimer is
            // reset before it could reach 0 here, so the tip index is never lit this way.
            if (attackTimer < 30)
            {
                float difference = (30 - attackTimer) / 30.0f;
                int index = (int)((parts.Count - 1) * difference);
                parts[index].TexRenderer.SetUseEffect(true);
                armParts[index].Stir();
            }
            // Counts down only while positive, so the six-update flash stops at 0.
            if (val)
                flashingDelay--;
            
        }
        /// <summary>
        /// From the first animation frame past 4 onward, self is held where it stood at that
        /// moment. startPos is captured only when LastFrame reads 4, which is also when swingRatio
        /// is reset to 0.
        /// </summary>
        private void SwingBaseJoint()
        {

            if (armAnims.CurrentFrame > 4)
            {
                if (armAnims.LastFrame == 4)
                {
                    swingRatio = 0f;
                    startPos = self.Pos;
                }
                var pos = startPos;
                self.SetPosition(pos);
            }
        }

        /// <summary>
        /// Only the last part, the tip, is tested against the hero, and only while Attacking is in
        /// effect. The remaining HurtPlayer arguments are passed unchanged.
        /// </summary>
        private void CheckCollisions()
        {
            if (CurrentState == State.Attacking && active)
            {
                var last = parts[parts.Count - 1];
                if (last.CollidesWith(level.hero))
                {
                    level.heroMove.HurtPlayer(20, true, false, true, 30, last, 30, 0, 0, 0, false, "sndHit", false);
                }
            }
        }

        /// <summary>
        /// The Dying state of the Arm base class overrides the vine's own cycle: each update it
        /// steps amplitude toward 50 by 1, advances sinOffset by 10 and uses base placement.
        /// Otherwise Retracted uses base placement, Extending leaves placement to UpdateGrowth, and
        /// Attacking adjusts only the first part.
        /// </summary>
        protected override void UpdatePositions()
        {
            if(ArmState == Arm.State.Dying)
            {
                amplitude = amplitude.StepTowards(1, 50f);
                sinOffset += 10;
                base.UpdatePositions();
                return;
            }
            switch (CurrentState)
            {
                case State.Retracted:
                    base.UpdatePositions();
                    break;
                case State.Extending:
                    // This is the only transition into Attacking. Its setter zeroes qb again and
                    // starts the swing animation.
                    if (qb >= 1f)
                    {
                        CurrentState = State.Attacking;
                    }
                    break;
                case State.Attacking:
                    // Only the first part is placed by the base logic. The rest come from the
                    // animator until it finishes.
                    AdjustPart(0);
                    break;
            }
        }

        /// <summary>
        /// Loads a 30-update countdown that only the Retracted state decrements. After 30 Retracted
        /// updates the arm extends, and calling this again restarts the count.
        /// </summary>
        public override void Attack()
        {
            attackTimer = 30;
        }

        /// <summary>
        /// Moves through the attack cycle and sets amplitude. Retracted counts attackTimer down and
        /// switches to Extending at 0. Extending lowers amplitude toward 0. Attacking returns to
        /// Retracted once the animation and the ease-back are done.
        /// </summary>
        private void ControlRetraction()
        {
            switch (CurrentState)
            {
                case State.Retracted:
                    attackTimer--;
                    // At 0 the timer is reloaded with a large value so the countdown stays
                    // dormant. previousWidth takes the current maxWidth, and the setter zeroes qb
                    // for the reach-out.
                    if (attackTimer == 0)
                    {
                        attackTimer = 900000;
                        previousWidth = maxWidth;
                        CurrentState = State.Extending;
                    }

                    // Checked after any reload above, so on the update that starts Extending the
                    // timer reads 900000 and this branch is not taken.
                    if (attackTimer < 30)//times out before attack
                    {
                        // During the last 30 updates before the reach-out, amplitude drops to 0 by
                        // steps of 1. The rest of the time it climbs toward 50 by 0.5 per update.
                        amplitude = amplitude.StepTowards(1, 0);

                    }
                    else
                    {
                        amplitude = amplitude.StepTowards(0.5f, 50);
                    }
                    break;
                case State.Extending:
                    // Lowers amplitude to 0 in steps of 0.5 while the arm reaches out.
                    amplitude = amplitude.StepTowards(0.5f, 0);
                    break;
                case State.Attacking:
                    // All three conditions use values from earlier updates: the animation has
                    // ended, it had also ended at the end of the previous Update, and qb from the
                    // ease-back has reached 1.
                    if (armAnims.AnimationFinished && finishedLastFrame && qb >= 1f)
                    {
                        CurrentState = State.Retracted;
                    }
                    break;
            }
        }

        /// <summary>
        /// In Retracted and Extending, turns the positioner's OrigAngle toward TargetAngle at a
        /// capped rate. In Attacking the angle is left where it stood.
        /// </summary>
        private void AdjustAngle()
        {
            var p = positioner;
            var origAngle = p.OrigAngle;
            switch (CurrentState)
            {
                case State.Retracted:
                case State.Extending:      //Turn towards hero normally until ready
                    // Rises by 0.02 per call up to 0.04, so from 0 the cap is 0.02 on the first
                    // call and 0.04 from the second call on. turnSpeed is never reset in this
                    // class.
                    turnSpeed = turnSpeed.StepTowards(0.02f, 0.04f); //Takes some time for the hand to turn
                    MoveTowardTarget(TargetAngle, origAngle, p, turnSpeed);
                    break;
                case State.Attacking:                        //Swing attack
                    break;
            }
        }

        /// <summary>
        /// Turns p.OrigAngle toward targetAngle along the shorter way round, moving at most
        /// turnSpeed per call and landing exactly on the target once it is within that step.
        /// </summary>
        private void MoveTowardTarget(float targetAngle, float currentAngle, RelativePositioner p, float turnSpeed)
        {
            var diff = (targetAngle - currentAngle);
            // One correction in each direction brings any difference between -3 pi and 3 pi into
            // the range -pi to pi. With target 3.0 and current -3.0, the difference is 6.0, which
            // becomes about -0.283, so the angle turns by -0.04 instead of spinning the long way.
            if (diff < -Geometry.Rad(180))
            {
                diff += Geometry.Rad(360);
            }
            if (diff > Geometry.Rad(180))
            {
                diff -= Geometry.Rad(360);
            }
            float turnSpeed2 = turnSpeed;
            // If the remaining difference is larger than one step, only the sign of the difference
            // is used, so each call moves exactly turnSpeed.
            if (diff.Abs() > turnSpeed2)
            {
                //need the sign
                float turnStep = turnSpeed2;
                if (diff < 0)
                    turnStep = -turnSpeed2;
                p.OrigAngle += turnStep;
            }
            else
            {
                p.OrigAngle += diff;
            }
        }


        /// <summary>
        /// Animator put on every vine part. The base class handles the bullet's damage, and the
        /// first bullet carrying fire damage starts a burn at the part that was struck.
        /// </summary>
        private class VineArmPart : BaseEnemyMovement
        {
            private VineArm arm;
            public VineArmPart(Level level, TextureSprite self, VineArm arm) : base(level, self)
            {
                this.arm = arm;
            }

            public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, 
                LightweightBullet newBullet = null)
            {
                // Runs first, so the normal damage handling still happens when the hit also starts
                // a burn.
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

                // The Burning check keeps a second fire hit from creating another burner while one
                // is running.
                if (!arm.Burning  && bullet.fireDamage > 0)
                {
                    TextureSprite burner = TextureSprite.CreateSprite(level,
                        "Levels\\Dungeon2\\sprFireBreath_30x31_strip9", 30, 31,
                        self.X, self.Y, self.Layer, true);
                    // Plays the 9-frame fire strip at 0.06f per frame. The burner sprite is
                    // centred and drawn at zOrder 500.
                    burner.AddAnimator(new LightweightAnimator(level, burner, 9, 0.06f, false, true));
                    burner.setOriginMiddle();
                    burner.zOrder = 500;
                    // The burner starts at the struck part. Its constructor immediately calls
                    // CutOffPart on the next index of arm.parts.
                    arm.vineBurner = new VineBurner(level, burner, arm, self);
                    // Set before the burner is attached, in the same call, so a later hit already
                    // sees the arm as burning.
                    arm.Burning = true;
                    burner.AddAnimator(arm.vineBurner);
                }
            }
        }

        /// <summary>
        /// Fire that travels one part at a time from the struck part down to index 0. At 2 units
        /// per update it shrinks the current part, sheds black particles and destroys each part it
        /// leaves behind. Reaching the end of part 0 destroys itself and the arm.
        /// </summary>
        public class VineBurner : SpriteAnimator
        {
            private VineArm arm;
            /// <summary>
            /// The part the fire is consuming. MoveAlongChain replaces it with the next lower
            /// index.
            /// </summary>
            private TextureSprite currentPart;
            /// <summary>
            /// Index of currentPart in arm.parts. It only decreases, and the burn ends when
            /// overflow happens at 0.
            /// </summary>
            private int currentPartIndex;
            /// <summary>
            /// Distance already burned into currentPart. It is reset to 0 each time the fire moves
            /// to a new part.
            /// </summary>
            private float alongPart;
            /// <summary>
            /// Distance per update. An overflow past the end of a part carries into the next part
            /// in the same update.
            /// </summary>
            private float velocity;
            /// <summary>
            /// Where the fire sprite is drawn, recomputed by MoveAlongChain on each update.
            /// </summary>
            private Vector2 pos;

            /// <summary>
            /// Finds startPart's index by searching from the end of arm.parts. If any part lies
            /// past it, CutOffPart is called on the next index before burning starts.
            /// </summary>
            public VineBurner(Level level, TextureSprite self, VineArm arm, TextureSprite startPart) : base(level, self)
            {
                this.arm = arm;
                currentPart = startPart;
                alongPart = 0;
                velocity = 2f;
                currentPartIndex = GetPartIndex(currentPart);
                if (currentPartIndex + 1 < arm.parts.Count)
                {
                    arm.CutOffPart(currentPartIndex + 1);
                }
                pos = startPart.Pos;
            }

            /// <summary>
            /// Skips the work once MoveAlongChain has set active to false after burning through
            /// part 0. The sprite then takes the current part's angle and the computed position.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                    return;
                MoveAlongChain(velocity);
                AdjustPartWidth();
                CreateBurnParticle();
                self.angle = currentPart.angle;
                self.SetPosition(pos);
            }

            /// <summary>
            /// Advances the fire by velocity. Inner parts count as half their width and part 0
            /// counts as its full width. Any excess moves on to the next lower part through
            /// recursion, bounded by currentPartIndex. Example: a part of width 25 counts as 12;
            /// with alongPart 11 and velocity 2, 1 unit is used here, the part is destroyed, and
            /// the remaining 1 is applied to the part below.
            /// </summary>
            private void MoveAlongChain(float velocity)
            {
                // Integer division: a width of 25 gives 12 and a width of 27 gives 13.
                int partLength = (currentPartIndex == 0) ? currentPart.Width : (currentPart.Width/2);
                float remainingPart = (partLength)-alongPart;
                //The amount the particle can travel in the current part
                float amountInPart = Math.Min(remainingPart, velocity);
                //The amount the particle will travel in the next parts
                float amountInNextPart = velocity - amountInPart;
                alongPart += amountInPart;

                // Overflow past this part's length either moves the fire down one index or, at
                // index 0, ends the burn.
                if (amountInNextPart > 0)
                {
                    if (currentPartIndex > 0 && arm.parts.Count > 0)
                    {
                        alongPart = 0;
                        DestroyPart(currentPartIndex, currentPart);
                        //Prepare next part
                        currentPartIndex--;
                        currentPart = arm.parts[currentPartIndex];
                        // The recursion consumes the leftover amount in the new part. It can cross
                        // more than one part if the leftover exceeds a part's length.
                        MoveAlongChain(amountInNextPart);
                    }
                    else
                    {
                        // At index 0 the whole chain is gone: the fire sprite is destroyed and
                        // deactivated, arm.parts is emptied, and the arm's self sprite is
                        // destroyed.
                        DestroyPart(0, currentPart);
                        self.destroy();
                        active = false;
                        arm.parts.Clear();
                        arm.Destroy();
                    }
                }

                // Uses the fire sprite's angle from the previous update, turned by 180 degrees.
                // After a recursive call returns, these lines run again in the outer call and
                // overwrite pos using the new currentPart and the outer call's amountInPart.
                var angle = self.angle + Geometry.Rad(180);
                pos = currentPart.Pos;
                pos += Geometry.ToVector(currentPart.Width/2f, currentPart.angle + Geometry.Rad(180));

                Vector2 off = Geometry.ToVector(amountInPart, angle);
                pos += off;
            }

            /// <summary>
            /// Calls CutOffPart at index, then marks every sprite from that index to the end of
            /// arm.parts with zOrder -20. Each of those sprites also gets particle, fade and
            /// zoom-out animators, the last of which destroys the sprite.
            /// </summary>
            private void DestroyPart(int index, TextureSprite part)
            {
                arm.CutOffPart(index);
                for (int i = index; i < arm.parts.Count; i++)
                {
                    TextureSprite sprite = arm.parts[i];
                    sprite.zOrder = -20;
                    sprite.AddAnimator(new ParticleMovement(level, part, false, 0, 0, 0, 0.06f));
                    sprite.AddAnimator(new FadeToColor(level, part, 3));
                    sprite.AddAnimator(new OldZoomOutAndDestroy(level, sprite, 0.1f));
                }
            }

            /// <summary>
            /// Shrinks the current part's drawn and source width by the distance burned, then
            /// scales the height from that width. With Width 27, Height 36 and alongPart 5: width
            /// 22, ratio 0.75, height floor(16.5) = 16.
            /// </summary>
            private void AdjustPartWidth()
            {
                int width = currentPart.Width - Utility.Floor(alongPart);
                currentPart.SetDestinationRectWidth(width);
                currentPart.TexRenderer.SetSourceRectWidth(width);

                // Width and Height are read again at this point, after the width has been set
                // above.
                float ratio = (float)currentPart.Width / currentPart.Height;
                int height = Utility.Floor(width * ratio);
                currentPart.SetDestinationRectHeight(height);
                currentPart.TexRenderer.SetSourceRectHeight(height);
            }

            /// <summary>
            /// One black pixel particle per update at the fire position, sent along the current
            /// part's angle; the remaining arguments are passed as given.
            /// </summary>
            private void CreateBurnParticle()
            {
                level.effects.CreatePixelParticleEffect(pos.X, pos.Y, 1, currentPart.angle, 20f, 3, Color.Black, 0f,
                    1f, 0.02f, 0.025f, -0.06f, 40);
            }

            /// <summary>
            /// Searches arm.parts from the end using ==, and returns the first match from that end
            /// or -1 when the sprite is not in the list.
            /// </summary>
            private int GetPartIndex(TextureSprite part)
            {
                int i = arm.parts.Count;
                while (i > 0)
                {
                    i--;
                    if (arm.parts[i] == part)
                        return i;
                }
                return -1;
            }
        }
    }
}
