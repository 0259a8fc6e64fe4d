/*
 * Takes over the position of a cutscene sprite and moves it through a small state machine: a
 * steady diagonal fall, riding along with a carrier sprite, a gravity fall that ends on the first
 * obstacle, and hidden. The constructor starts it in FallingToDeath with a random tilt and a
 * starting animation chosen by sprite ID. PickUp, Drop, DropFrom and Disappear switch state from
 * outside, and Update then writes the position for the current state back to the sprite each
 * frame. PickUp has to run before the Carried state, because only PickUp assigns the carrier.
 */
using System;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// control movement for characters in the Mesos intro cutscene by Solus.
    /// disables control from ControlMovement but still has animations go,
    /// and so will disable the right animations on pick-up/falling
    /// </summary>
    class FallingGuy : Particle
    {
        /// <summary>
        /// Added to the carrier's position on each Carried update, so a (0, -28) offset keeps this
        /// sprite 28 units above the carrier.
        /// </summary>
        Vector2 pickupOffset;
        TextureSprite carrier;

        /// <summary>
        /// Set by PickUp and never cleared in this class, so a second PickUp is ignored; the
        /// carrier's controller also reads it to skip sprites already taken.
        /// </summary>
        public bool carried;
        enum State
        {
            FallingToDeath,
            Carried,
            Disappear,
            Falling,
            Landed
        }
        State currentState;
        
        public FallingGuy(Level level, TextureSprite self, Vector2 carryOffset)
            : base(level, self)
        {
            this.pickupOffset = carryOffset;
            // Random starting tilt, which the FallingToDeath branch of Update replaces on its
            // first frame for the three known sprite IDs.
            self.angle = (float)Rad.Random;
            self.UpdateOffscreen = true;
            // pos is the working position that Update moves and writes back; seeding it from the
            // sprite keeps the first update from jumping.
            pos = self.Pos; 
            // Any sprite ID other than these three keeps whatever animation it already had.
            switch (self.spriteID)
            {
                case "hero":
                    self.Animator.PlayAnimation("fall", false, 0);
                    break;
                case "Mechanic":
                    self.Animator.PlayAnimation("fall", false, 0);
                    break;
                case "Spiderguy":
                    self.Animator.PlayAnimation("cower", false, 0);
                    break;
            }
            this.currentState = State.FallingToDeath;
            self.UpdateOffscreen = true;
            // Moves the collision box by (0, 46); the Falling branch tests its bottom edge for
            // ground.
            self.SetCollisionDefinition(self.collisionDefinition.WithOffset(0, 46));
        }
        /// <summary>
        /// Velocity is left alone because the FallingToDeath branch overwrites it every frame.
        /// </summary>
        public void DropFrom(float x, float y)
        {
            pos = new Vector2(x, y);
            this.currentState = State.FallingToDeath;
        }
        /// <summary>
        /// Starts a fall from rest at the sprite's current place; gravity then builds velocity in
        /// Update.
        /// </summary>
        public void Drop()
        {
            velocity = Vector2.Zero;
            pos = self.Pos;
            currentState = State.Falling;
        }
        public void PickUp(TextureSprite carrier)
        {
            if (!carried)
            {
                this.carrier = carrier;
                this.carried = true;
                self.angle = 0;
                velocity = Vector2.Zero;
                // Snaps to the carrier at once, so the sprite never shows for a frame at its old
                // place.
                pos = carrier.Pos + pickupOffset;
                self.SetPosition(pos);
                currentState = State.Carried;
                switch (self.spriteID)
                {
                    case "hero":
                    case "Mechanic":
                        self.Animator.PlayAnimation("fall", false, 0);
                        break;
                    case "Spiderguy":
                        self.Animator.PlayAnimation("jumpUp", false, 0);
                        break;
                }
            }
            
        }
        public void Disappear()
        {
            // Hiding is done only through alpha; the Disappear state then stops moving the sprite.
            self.Alpha = 0;
            currentState = State.Disappear;
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            switch (currentState)
            {
                case State.FallingToDeath:
                    // Constant speed with no acceleration: after 10 updates the sprite has moved
                    // 10 right and 50 down.
                    velocity = new Vector2(1, 5);
                    pos += velocity;
                    // Angle is reset every frame: the hero upright, the other two turned by pi.
                    switch (self.spriteID)
                    {
                        case "hero":
                            self.angle = 0;
                            break;
                        case "Mechanic":
                        case "Spiderguy":
                            self.angle = (float)Rad.Pi;
                            break;
                    }
                    
                    self.SetPosition(pos);
                    break;
                case State.Carried:
                    // Follows the carrier on every frame, so the carried sprite tracks it with no
                    // lag.
                    pos = carrier.Pos + pickupOffset;
                    self.SetPosition(pos);
                    break;
                case State.Falling:
                    // Gravity of 0.16 per frame: starting from rest, velocity.Y is 1.6 after 10
                    // frames, and the sprite has dropped 0.16 × (1 + … + 10) = 8.8.
                    velocity.Y += 0.16f;
                    pos += velocity;
                    self.SetPosition(pos);
                    // Checked after moving, at the sprite's X and the bottom of its collision box;
                    // a hit freezes a fixed animation frame and enters Landed.
                    if (level.col.IsObstacle(self.X, self.collisionRect.Bottom))
                    {
                        self.Animator.setAnimation(38);
                        self.Animator.CurrentFrame = 9;
                        currentState = State.Landed;
                    }
                    break;
                case State.Landed:
                    // Keeps the sprite pinned to its last position.
                    self.SetPosition(pos);
                    break;
                case State.Disappear:
                    break;
            }
        }

        public override void Requeue()
        {
        }
    }
}
