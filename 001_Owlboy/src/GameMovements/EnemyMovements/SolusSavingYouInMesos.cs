/*
 * Drives a flying character through the cutscene in which it catches three falling sprites: the
 * hero, "Mechanic" and "Spiderguy". SetUpFall has to run once those sprites exist, because until
 * then Update returns early. States change through the CurrentState setter, which plays animations
 * and sets up values as side effects. Dive, PutDownAt and EscapeTo trigger the changes from
 * outside, and GetState reports the state name in lower case. While waiting or diving, the camera
 * stays locked on the hero until "Spiderguy" is carried. In Diving the flyer moves left and picks
 * up each FallingGuy it passes.
 */
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// specialized movement for the mesos animation flyby
    /// </summary>
    public class SolusSavingYouInMesos : BaseOwlboyMovement
    {
        TextureSprite narration;
        FallingGuy heroFalling;
        FallingGuy geddyFalling;
        FallingGuy twigFalling;
        /// <summary>
        /// Holds the three FallingGuy movements, which the Diving branch checks for pickup on every
        /// frame.
        /// </summary>
        List<FallingGuy> toCarry;

        Vector2 velocity, pos, target;
        enum State
        {
            Waiting,
            Diving,
            PuttingDown,
            Flying,
            Idle,
            Escaping
        }

        State m_state;
        /// <summary>
        /// Assigning any state runs the setter's side effects again, so a repeated Dive restarts
        /// the dive 400 units right of the hero.
        /// </summary>
        State CurrentState
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
                switch (value)
                {
                    case State.Diving:
                        self.Animator.PlayAnimation("fly", false, 0);
                        // At -10 per frame the flyer starts 400 right of the hero and reaches the
                        // hero's X in about 40 frames.
                        velocity = new Vector2(-10, 0);
                        pos = level.hero.Pos.WithOffset(400, 0);
                        break;
                    case State.PuttingDown:
                        // From here only the hero stays visible; the other two are hidden and no
                        // longer moved.
                        geddyFalling.Disappear();
                        twigFalling.Disappear();
                        break;
                    case State.Idle:
                        self.Animator.PlayAnimation("idle", false, 0);
                        break;
                    case State.Escaping:
                        self.Animator.CurrentFrame = 5;
                        self.Animator.PlayAnimation("fly", false, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// need to set this far later in construction than sprites exist
        /// </summary>
        public void SetUpFall()
        {
            TextureSprite hero = level.hero;
            TextureSprite geddy = (TextureSprite)level.storedSprites["Mechanic"];
            TextureSprite twig = (TextureSprite)level.storedSprites["Spiderguy"];

            level.heroMove.DisableOnlyMovement = true;

            // Every sprite gets the same offset, so each carried sprite rides 28 units above this
            // flyer's position.
            heroFalling = new FallingGuy(level, hero, new Vector2(0, -28));
            geddyFalling = new FallingGuy(level, geddy, new Vector2(0, -28));
            twigFalling = new FallingGuy(level, twig, new Vector2(0, -28));

            // Added as animators, so each FallingGuy's Update runs with its own sprite.
            hero.AddAnimator(heroFalling);
            geddy.AddAnimator(geddyFalling);
            twig.AddAnimator(twigFalling);

            toCarry = new List<FallingGuy>(3);
            toCarry.Add(heroFalling);
            toCarry.Add(geddyFalling);
            toCarry.Add(twigFalling);

            narration = (TextureSprite)level.storedSprites["Narration"];
        }

        public SolusSavingYouInMesos(Level level, TextureSprite self)
            : base(level, self)
        {
            pos = self.Pos;
            self.UpdateOffscreen = true;

            self.SetCollisionDefinition(self.collisionDefinition.WithOffset(0, 9));
            // The setter has no case for Waiting, so this only stores the state.
            CurrentState = State.Waiting;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // twigFalling is the last field SetUpFall assigns, so a non-null value means the setup
            // has run.
            if (twigFalling == null) //hasn't been set up since cutscene hasn't revealed yet
                return;

            switch (CurrentState)
            {
                case State.Waiting:
                case State.Diving:
                    if (!twigFalling.carried)
                    {
                        level.cam.lockX = true;
                        level.cam.lockY = true;
                        level.cam.x = level.hero.X;
                        level.cam.y = level.hero.Y;
                    }
                    break;
            }

            switch (CurrentState)
            {
                case State.Diving:
                    if (!heroFalling.carried)
                        pos.Y = heroFalling.self.Y; //watch fall
                    
                    pos += velocity;
                    self.SetPosition(pos);
                    self.IsFlipped = velocity.X < 0;
                    foreach (var other in toCarry)
                    {
                        // Pickup happens when the flyer's X passes left of the sprite, which suits
                        // the leftward dive. If the camera was following the hero sprite, it
                        // switches to a fixed point at the hero's position at that moment.
                        if (self.X < other.self.X && !other.carried)
                        {
                            level.cam.SetWildShake(6, 0.2f, 3);
                            other.PickUp(this.self);
                            if (other.self == level.hero && level.cam.getTarget() == level.hero)
                                level.cam.setTarget(level.hero.Pos);
                        }
                    }
                    self.X = self.X.Min(100);
                    break;
                case State.PuttingDown:
                    // The direction is recomputed from the sprite's current position each frame,
                    // and the step is 3 units; a target 30 away is reached in about 10 frames.
                    float dir = Geometry.PointDirection(self.Pos, target);
                    Vector2 step = Geometry.ToVector(3, dir);
                    self.IsFlipped = step.X < 0;
                    pos += step;
                    self.SetPosition(pos);
                    float dist = Geometry.PointDistance(self.Pos, target);
                    if (dist < 1.5f)
                    {
                        // After arriving, the hero is dropped and the next target is 50 right and
                        // 150 below the narration sprite.
                        target = new Vector2(pos.X + 50, narration.Y + 150);
                        heroFalling.Drop();
                        CurrentState = State.Flying;
                    }
                    break;
                case State.Flying:
                    // The axes step on their own, 2 horizontally and 1 vertically per frame; the
                    // flyer goes idle once the bottom of its collision box touches an obstacle.
                    pos.X = Utility.StepTowards(pos.X, 2, target.X);
                    pos.Y = Utility.StepTowards(pos.Y, 1, target.Y);
                    self.SetPosition(pos);
                    self.IsFlipped = pos.X > target.X;
                    if (level.col.IsObstacle(self.X, self.collisionRect.Bottom))
                        CurrentState = State.Idle;
                    break;
                case State.Escaping:
                    // Horizontal speed eases to -3 by 0.2 per frame, and gravity adds 0.16 per
                    // frame.
                    velocity.X = Utility.StepTowards(velocity.X, 0.2f, -3f);
                    velocity.Y += 0.16f;
                    
                    if (self.Animator.ChangedFrameTo(2))
                    {
                        // Each time the animation enters frame 2 there is an upward kick of 6 + 2
                        // × the loop count: 6 on loop 0 and 12 on loop 3. The flap sound plays
                        // only above -96.
                        velocity.Y -= 6 + 2 * self.Animator.CurrentLoop;
                        float vol = GetVolume(0f);
                        if (vol > -96f)
                        {                            
                            AudioManager.PlaySoundPitched("SolusFlap", "flap" + (1 + Utility.Randomize(3)), vol);
                        }
                    }

                    pos += velocity;

                    self.SetPosition(pos);
                    self.IsFlipped = velocity.X < 0;
                    break;
            }
        }
        /// <summary>
        /// Volume follows the distance to the camera, clamped with Min(200). With a clamped
        /// distance of 350, volPercent is 1 - 150/300 = 0.5, and the linear tween gives -48. At 500
        /// the result is -96, which the caller's check rejects.
        /// </summary>
        float GetVolume(float maxVol = 0)
        {
            int disappearDist = 500;
            int minDist = 200;
            float minVol = -96f;
            float playbackVolume = maxVol;
            float dist = Geometry.PointDistance(self.Pos, level.cam.Pos);
            dist = dist.Min(minDist);
            float volPercent = 1f - (dist - minDist) / (disappearDist - minDist);
            return Tween.ByFunction(minVol, playbackVolume, volPercent, Tween.LinearTween);
        }
        public string GetState()
        {
            // Lower-cased enum name, for example "puttingdown".
            return Enum.GetName(typeof(State), CurrentState).ToLowerInvariant();
        }
        public void Dive()
        {
            CurrentState = State.Diving;
        }
        public void EscapeTo(float x, float y)
        {
            // The escape starts with an upward velocity of 4.
            velocity = new Vector2(0, -4);
            target = new Vector2(x, y);
            CurrentState = State.Escaping;
        }
        public void PutDownAt(float startX, float startY, float targetX, float targetY)
        {
            // Teleports to the start point, and the target then steers the PuttingDown branch.
            pos = new Vector2(startX, startY);
            target = new Vector2(targetX, targetY);
            CurrentState = State.PuttingDown;
        }

    }
}
