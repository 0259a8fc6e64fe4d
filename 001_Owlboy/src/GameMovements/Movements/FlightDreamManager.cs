/*
 * Teaches flying in a dream area by limiting how much lift the hero gets. While the hero is inside
 * the first defined rectangle, it shows control prompts and plays an explanation event on first
 * flight. It also raises the minimum allowed gravity force as the hero climbs, so hovering slowly
 * weakens. When that limit nears zero, or the hero rises above the second rectangle, for more than
 * 90 updates, the insult event starts and the limit keeps climbing until the hero sinks. The
 * training music is two cues played together, and the flying layer is faded in only while flying.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Shaders;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class FlightDreamManager : SpriteAnimator
    {
        const string ExplainMovementEvent = "Dream/explainMovement";
        const string InsultOtus = "Dream/asioLessonFlightFailed";

        bool asioExplainedMovement = false;
        bool sneerSceneStarted = false;

        /// <summary>
        /// Lower bound on the hero's gravity force. Negative force is lift, so -3 allows the most
        /// and values near 0 allow almost none.
        /// </summary>
        float minimumFlightForce;

        int timer;

        GameCue trainingTheme;
        GameCue trainingFlyingTheme;

        public FlightDreamManager(Level level, TextureSprite self) : base(level, self)
        {
            LevelCreator.AddEvent(level, ExplainMovementEvent);
            LevelCreator.AddEvent(level, InsultOtus);
            minimumFlightForce = -3;
            level.heroMove.PlayerGravity.FloatingPointPrecision = true;
            self.UpdateOffscreen = true;

            trainingTheme = new GameCue("Training");
            trainingFlyingTheme = new GameCue("Training_flying");
            GameInfo.ForceTutorialPrompts = true;
        }
        public void PlayTrainingTheme()
        {
            trainingTheme.Play(); 
            trainingFlyingTheme.Play(); 
            // Both cues start together so they stay in step, with the flying layer muted at -96
            // until flight raises it.
            trainingFlyingTheme.SetVolume(-96f);
        }
        public void StopTrainingTheme()
        {
            trainingTheme.Stop(); 
            trainingFlyingTheme.Stop();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            PlatformMovement hmove = level.heroMove;
            // Reapplied every update, even outside the area, so these gravity settings stay in
            // force.
            hmove.JumpGravPull = 0.14f;
            hmove.PlayerGravity.FloatingPointPrecision = true;

            // Everything below runs only while the hero's collision box lies fully inside the
            // first rectangle.
            if (!active || !self.definedRectangles[0].Contains(level.hero.collisionRect))
                return;

            hmove.JumpSustainGravPull = 0.14f;
            hmove.JumpStrength = 4f;
            if (!level.CutsceneIsPlaying && hmove.self.Intersects(self.definedRectangles[0]))
            {
                if (!hmove.gravity.BottomCollision)
                {
                    if (Input.mouseControl)
                        level.guiRender.SetTutorial("fly", "key", "w", true);
                    else if (level.heroMove.IsFlying)
                        level.guiRender.SetTutorial("move", "thumbstick", "", true);
                    else
                        level.guiRender.SetTutorial("fly", "Up", "", true);
                }
                else
                {
                    if (Input.mouseControl)
                        level.guiRender.SetTutorial("jump", "key", "w", true);
                    else
                        level.guiRender.SetTutorial("jump", "A", "", true);
                }
            }

            var otusGravity = hmove.PlayerGravity;

            if (hmove.IsFlying)
            {
                if(trainingFlyingTheme.IsPlaying())
                {
                    trainingFlyingTheme.IncreaseVolume(1f, 0f);
                }

                if (!asioExplainedMovement)
                {
                    StartEvent(ExplainMovementEvent);
                    asioExplainedMovement = true;
                }
                // Once the insult scene has started, force is pinned to the limit on every flying
                // update.
                if (otusGravity.force < minimumFlightForce || (sneerSceneStarted && hmove.IsFlying))
                    otusGravity.force = minimumFlightForce;

                if (!sneerSceneStarted)
                {
                    if (otusGravity.force < 0 || otusGravity.force < minimumFlightForce)
                    {
                        // Climbing costs lift: with a force of -3 the limit rises by 0.046 per
                        // update, and by at least 0.001 even when the hero is barely rising.
                        minimumFlightForce += Math.Max(otusGravity.force / -65, 0.001f);
                    }
                    else if (otusGravity.force > 0 && minimumFlightForce > -3)
                    {
                        // Falling restores lift back down toward -3, by at least 0.0007 per
                        // update.
                        minimumFlightForce -= Math.Max(Utility.Abs(otusGravity.force / -90), 0.0007f);
                    }

                    if (level.heroMove.Animator.CurrentAnimation == 2)
                    {
                        // Flap speed follows the limit: -3 gives 0.05 and -0.1 gives 0.021.
                        float speed = Utility.Abs(minimumFlightForce - 2) / 100;
                        level.heroMove.Animator.setCustomSpeed(speed);
                    }
                }

                // If we become completely still while floating, prepare to load the "UR SOOOO FUCKING WEAK U CANT HOVER" scene
                if (minimumFlightForce >= -0.1f || level.hero.Y < self.definedRectangles[1].Y)
                {
                    // Keeps at least a little lift while the count toward the insult scene runs;
                    // timer only counts up here, so the scene begins after 91 such updates in
                    // total.
                    minimumFlightForce = Utility.Min(minimumFlightForce, -0.1f);
                    timer++;

                    if (timer > 90)
                    {
                        StartEvent(InsultOtus);
                        sneerSceneStarted = true;
                    }
                }

                if (sneerSceneStarted && hmove.IsFlying)
                {
                    hmove.PlayFlyingAnimation();
                    // Lift drains by 0.01 per update up to 0.5, so the hero ends up falling.
                    if (minimumFlightForce < 0.5f)
                        minimumFlightForce += 0.01f;
                }

                // Using the force itself as the upper bound means only the lower limit is applied.
                otusGravity.force = Utility.Clamp(otusGravity.force, minimumFlightForce, otusGravity.force);
            }
            else
            {
                trainingFlyingTheme.DecreaseVolume(0.5f, -96f);
            }

            // Leaves the fly pose once the hero lands.
            if (hmove.animator.AnimationPlaying == "fly" && hmove.gravity.CheckBottom(level.hero))
                hmove.RestoreAnimation();

        }
        
    }
}
