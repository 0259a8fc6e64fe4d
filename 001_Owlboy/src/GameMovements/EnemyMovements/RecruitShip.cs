/*
 * Moves recruit ships between docking slots along a horizontal bay, like a queue. The manager's
 * level sprite supplies X positions through its defined rectangles: index 0 is the leave point,
 * index 1 the respawn point, and the rest are the slots in order. On load the manager collects
 * every RecruitShip registered as an interactor and makes itself their Manager. It then updates
 * those ships itself each frame, wrapping each Update in a temporary active flag. When a ship
 * fills to capacity, AdvanceShipQueue moves every ship on by one slot. A ship sent past the last
 * slot is put back at the respawn X and aimed at slot 0.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BayManager : SpriteAnimator
    {
        private readonly float leavePoint;
        private readonly float respawnPoint;
        private readonly float[] targets;
        private List<RecruitShip> ships;
        private int boardIndex;

        public BayManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            boardIndex = args.Get<int>("boardindex");

            leavePoint = self.definedRectangles[0].X;
            respawnPoint = self.definedRectangles[1].X;
            // Example: five defined rectangles give three slots, taken from rectangles 2, 3 and 4.
            // There must be at least two rectangles for the leave and respawn points.
            targets = new float[self.definedRectangles.Count-2];
            for (var i = 2; i < self.definedRectangles.Count; i++)
            {
                targets[i-2] = self.definedRectangles[i].X;
            }

            level.AddToNpcList(self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Ships must already be registered with the interactors by their constructors before
            // this runs. Otherwise the list is empty and no ship has a Manager for its Crewmen
            // setter.
            ships = level.Interactors.Equals<RecruitShip>();
            foreach (var ship in ships)
            {
                ship.Manager = this;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            foreach (var ship in ships)
            {
                // Each ship is active only inside this call. Its own Update returns early at any
                // other time, so only the manager drives ship movement.
                ship.active = true;
                ship.Update(ship.self);
                ship.active = false;
            }

            foreach (var ship in ships)
            {
                // A ship past the last slot (TargetIndex at or beyond the slot count) has reached the
                // leave point; it is moved to the respawn X and sent back to slot 0.
                if (ship.TargetIndex < targets.Length || !ship.Arrived) continue;

                var index = 0;
                ship.TargetIndex = index;
                ship.Target = TargetPosition(index);
                // Jumping the ship's X makes RecruitShip.Update see a gap of more than 1 pixel, so
                // the ship resyncs its float position to the respawn X.
                ship.self.X = respawnPoint.Floor();
            }
        }

        /// <summary>
        /// The ship currently docked at the boarding slot, if any. A ship counts only when it has
        /// reached boardIndex and is flagged as Arrived.
        /// </summary>
        public Option<RecruitShip> CurrentShip { get { return ships.FirstOrDefault(ship => ship.TargetIndex == boardIndex && ship.Arrived); } }

        public float TargetPosition(int index)
        {
            // Any index past the last slot maps to the leave point. This is how ships pushed off
            // the end are sent away.
            if (index >= targets.Length)
            {
                return leavePoint;
            }

            return targets[index];
        }

        public void AdvanceShipQueue()
        {
            // Every ship moves up by one slot, not just the full one. Assigning Target also clears
            // Arrived, so no ship counts as docked until it closes in again.
            foreach (var ship in ships)
            {
                var index = ship.TargetIndex;

                index++;
                ship.TargetIndex = index;
                ship.Target = TargetPosition(index);
            }
        }
    }

    /// <summary>
    /// A ship that eases horizontally towards a target X while bobbing on a vertical sine wave. It
    /// holds a float position so that sub-pixel velocity builds up between integer sprite
    /// positions.
    /// </summary>
    public class RecruitShip : SpriteAnimator
    {
        private readonly int capacity;

        private float xpos;
        private float velx;

        private int crewmen;

        private Option<float> m_target;

        public RecruitShip(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            TargetIndex = args.Get<int>("startindex");
            // Three crewmen fill a ship and trigger a queue advance.
            capacity = 3;

            // Starts docked at its start slot with no target, so it reads as Arrived until it is
            // first given a target.
            Arrived = true;
            xpos = self.X;

            self.AddAnimator(new VerticalSinWaveMovement(level.sprites, self, 0.02f, 20, true));

            level.AddToInteractors(this);
        }

        public bool Arrived { get; private set; }

        public Option<float> Target
        {
            get { return m_target; }
            set
            {
                m_target = value;
                // Any assignment, including Option.None on reaching the target, resets Arrived.
                // Accel sets it again once the ship is within range.
                Arrived = false;
            }
        }

        public int Crewmen
        {
            get { return crewmen; }
            set
            {
                crewmen = value;
                // Reaching capacity empties the ship and advances the whole queue. Manager must
                // already be set, which BayManager.LoadAdditionalContent does.
                if (crewmen >= capacity)
                {
                    crewmen = 0;
                    Manager.AdvanceShipQueue();
                }
            }
        }

        public BayManager Manager { get; set; }

        public int TargetIndex { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // Example: the manager sets X to the respawn point while xpos still holds the leave
            // point. The gap is larger than 1, so xpos is reset and motion continues from the new
            // spot.
            if ((self.X - xpos).Abs() > 1) // External change to ship's horizontal position
            {
                xpos = self.X;
            }

            if (Target.HasValue)
            {
                var target = Target.Value;

                Accel(ref velx, target);

                // Within 5 pixels the target is dropped, so Accel stops running. Any remaining
                // velocity still carries on through the lines below.
                if (CheckArrived())
                {
                    Target = Option<float>.None;
                }
            }

            xpos += velx;
            self.X = (int) xpos;
        }

        private bool CheckArrived()
        {
            return (Target.Value - self.X).Abs() < 5;
        }

        private void Accel(ref float vel, float target)
        {
            // Within 60 pixels the ship brakes towards zero by 0.08 per frame and counts as
            // Arrived. Farther out it accelerates by 0.02 per frame towards a top speed of 2 in
            // the target's direction. Example: from rest it reaches full speed after 100 frames.
            if ((xpos - target).Abs() < 60)
            {
                vel = vel.StepTowards(0.08f, 0);
                Arrived = true;
            }
            else
            {
                vel = vel.StepTowards(0.02f, xpos < target ? 2 : -2);
            }
        }
    }
}
