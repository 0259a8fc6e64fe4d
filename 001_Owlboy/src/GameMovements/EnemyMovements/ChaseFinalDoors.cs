/*
 * Drives a door that, once switched to Closing, slides a fixed distance while its two joint cogs
 * spin, then stops shut with a screen shake and landing dust. LoadAdditionalContent takes the look
 * of the FinalDoorSetPieceBack set piece and moves the FinalDoorSetPieceFront sprite onto the
 * cageFront layer. It also sets the door's collision and obstacle rectangle. It must run before
 * Update, which reads frontPart on every call. Outside code changes the state by name through
 * SetState and can test IsClosed.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseFinalDoors : BaseEnemyMovement
    {
        private readonly TextureSprite cogFront;
        private readonly TextureSprite cogBack;
        private readonly Vector2 frontPartOffset;

        private TextureSprite frontPart;
        private Vector2 pos;
        private float remaining;
        private State m_state;

        public ChaseFinalDoors(Level level, TextureSprite self) : base(level, self)
        {
            pos = self.Pos;
            frontPartOffset = new Vector2(-200, -106);

            var frontLayer = level.layerDictionary["frontLayer"];
            var backLayer = level.layerDictionary["backLayer"];
            cogFront = TextureSprite.CreateSprite(level, @"Levels\DungeonPirate\swingDoorJoint", 69, 79, self.X, self.Y, frontLayer);
            cogFront.setOriginMiddle();
            cogBack = TextureSprite.CreateSprite(level, @"Levels\DungeonPirate\swingDoorJoint", 69, 79, self.X, self.Y, backLayer);
            cogBack.setOriginMiddle();

            CurrentState = State.Open;
        }

        public override void LoadAdditionalContent()
        {
            var existingPos = pos;
            var backPart = level.Interactors.Is<FinalDoorSetPieceBack>();
            // CopyTo can overwrite the sprite's position, so the position saved above is restored
            // straight after.
            backPart.CopyTo(self);
            pos = existingPos;
            self.SetPosition(pos);
            
            var frontPartSetPiece = level.Interactors.Is<FinalDoorSetPieceFront>();
            frontPart = frontPartSetPiece.GetSprite();
            frontPart.Layer = level.layerDictionary["cageFront"];
            frontPart.SetPosition(self.Pos + frontPartOffset);

            cogFront.SetPosition(self.Pos.WithOffset(-160, 80));
            cogBack.SetPosition(self.Pos.WithOffset(-30, 70));

            // Builds the collision box relative to the sprite. The drawn rectangle is moved into
            // sprite-local space, inflated by (-80, 60), then shifted by (-260, 40).
            Rectangle rect = self.RealDestRect.WithOffset(-self.Pos).WithInflate(-80, 60).WithOffset(-260, 40);
            self.SetCollisionDefinition(rect);
            self.SetObstacleRect(rect);
            self.ObstacleEnabled = true;
            self.angle = 0;
            level.AddToObstacleList(self);
        }

        private State CurrentState
        {
            get { return m_state; }
            // Only Closing and Closed have entry actions; setting Open just records the state.
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Closing:
                        self.UpdateOffscreen = true;
                        // This is the distance left to slide. At 40/60 per update, closing takes
                        // 240 updates.
                        remaining = 160;
                        break;

                    case State.Closed:
                        SetShakeAmount(2, 2);
                        self.UpdateOffscreen = false;
                        level.effects.CreateLandingDust(self.X, self.collisionRect.Bottom);
                        break;
                }
            }
        }

        public bool IsClosed
        {
            get { return CurrentState == State.Closed; }
        }

        /// <summary>
        /// The string must match an enum name exactly: Closing, Open or Closed. Enum.Parse throws
        /// for anything else.
        /// </summary>
        public void SetState(string stateString)
        {
            var parsed = (State)Enum.Parse(typeof(State), stateString);
            CurrentState = parsed;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            switch (CurrentState)
            {
                case State.Closing:
                    cogFront.angle += 0.04f;
                    cogBack.angle += 0.04f;

                    const float SPEED = 40.0f/60;
                    Vector2 offset = Geometry.ToVector(SPEED, Rad.PiOverTwo);

                    remaining -= SPEED;
                    pos += offset;
                    self.SetPosition(pos);
                    self.offsetX = Utility.Randomize(2) - 1;
                    self.offsetY = Utility.Randomize(4) - 2;

                    var gravity = level.heroMove.PlayerGravity;
                    // Touching ground below and ceiling above at once means the sliding door has
                    // squeezed the hero, which is treated as fatal.
                    var hitCeiling = gravity.CheckBottom() && gravity.CheckTop();

                    frontPart.SetPosition(self.Pos + frontPartOffset);

                    if (hitCeiling)
                        level.heroMove.HurtPlayer(10000, true, false);

                    if (remaining <= 0)
                        CurrentState = State.Closed;

                    break;
                case State.Open:
                case State.Closed:
                    break;
            }

            // Copied every update so the front part shakes together with the door.
            frontPart.offsetX = self.offsetX;
            frontPart.offsetY = self.offsetY;
        }

        enum State { Closing, Open, Closed }
    }
}
