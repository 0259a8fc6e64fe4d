/*
 * Drives a small black ground enemy that patrols back and forth under gravity and, on touching the
 * hero, either bites or creeps along the hero's edge. A bite is started through the CurrentState
 * setter. It stops the hero, disables its input and opens a SelectiveUpdateScreen for 60 updates
 * that updates only the enemy and the hero. When that screen closes, ReactivateInput hurts the
 * hero, releases the input request and returns to Moving with a 120-update cooldown. While Moving,
 * the field pos holds the position and is written back to the sprite each update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Creeper : BaseEnemyMovement
    {
        Gravity gravity;
        Vector2 pos;
        enum Action
        {
            Biting,
            Moving
        };

        float sinStep;
        float scale;
        public float speed;

        /// <summary>
        /// Counts down once per Moving update and has no floor, so it goes negative while no bite
        /// happens; a bite needs it at zero or below.
        /// </summary>
        int biteCooldown;

        Action m_state;
        /// <summary>
        /// The entry actions in the setter run on every assignment, even when the value does not
        /// change.
        /// </summary>
        Action CurrentState
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case Action.Biting:
                        {
                            // Zeroes both speed and momentum so the hero stays in place while its
                            // input is off.
                            heroMovement.horizontalSpeed = 0;
                            heroMovement.GiveMomentum(0);
                            heroMovement.InputDisabled.AddRequest("grabber");
                            sinStep = 0;
                            // Only the enemy and the hero are handed to the screen; after 60 of
                            // its updates it closes and its OnClose fires ReactivateInput.
                            SelectiveUpdateScreen screen = new SelectiveUpdateScreen(level, 60, self, hero);
                            screen.OnClose += ReactivateInput;
                            GameInfo.ScreenManager.AddScreen(screen);
                            break;
                        }
                    case Action.Moving:
                        {
                            self.UseEffect = false;
                            break;
                        }
                }
            }
        }
        public Creeper(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // A plain 16x16 white texture tinted black; the blend shader starts at alpha 0 and its
            // effect is switched on only while Biting.
            self.SetNewTexture(16, 16, "white");
            self.Tint = Color.Black;
            self.Visible = true;
            self.setOriginBottom();
            self.Shader = new Shaders.BlendColorShader(_spriteHandler, Color.White, 0);
            self.UseEffect = false;
            
            self.SetCollisionDefinition(-8, -16, 16, 17);
            self.zOrder = 1000;
            scale = 1;
            gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            // Assigning through the property runs the Moving entry, which turns the shader effect
            // off.
            CurrentState = Action.Moving;
            pos = self.Pos;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            switch (CurrentState)
            {
                case Action.Biting:
                    {
                        // sinStep rises by 0.06 per update and is clamped at 3.14, so the alpha
                        // sin(sinStep) climbs to 1 around the 26th update, falls back to about 0
                        // by the 53rd and then holds; each new bite resets the step to 0.
                        sinStep += 0.06f;
                        var shader = (Shaders.BlendColorShader)self.Shader;
                        sinStep = sinStep.Clamp(0, 3.14f);
                        shader.Alpha = GamedevUtility.Geometry.Sin(sinStep);
                        self.UseEffect = true;
                        break;
                    }
                case Action.Moving:
                    {
                        biteCooldown--;
                        if (self.CollidesWith(hero))
                        {
                            // The bite only starts when the hero's current animation is none of
                            // the listed indices.
                            bool heroAnimation = !heroMovement.animator.CurrentAnimation.Is(0, 8, 9, 10, 11, 12, 13);
                            if (biteCooldown <= 0 && heroAnimation)
                            {
                                CurrentState = Action.Biting;
                                return;
                            }

                            float moveSpeed = speed * 0.6f;
                            // colFromRight is true when the hero's left edge is at or right of the
                            // creeper, and it picks which hero edges both distances are measured
                            // to.
                            bool colFromRight = hero.collisionRect.Left >= pos.X;
                            float horizontalDist = GamedevUtility.Geometry.Distance(pos.X,
                                                        colFromRight ? hero.collisionRect.Left : hero.collisionRect.Right);
                            float verticalDist = GamedevUtility.Geometry.Distance(pos.Y,
                                                        colFromRight ? hero.collisionRect.Top : hero.collisionRect.Bottom);

                            float xMovement = GamedevUtility.Utility.Max(moveSpeed, horizontalDist);
                            // The vertical step is the leftover between moveSpeed and xMovement,
                            // negated when the hero is on the right, then clamped so it never
                            // passes the chosen hero edge vertically.
                            float yMovement = colFromRight ? -(moveSpeed - xMovement) : moveSpeed - xMovement;
                            yMovement = yMovement.Clamp(-verticalDist, verticalDist);
                            gravity.active = false;
                            // A downward step is cancelled when gravity reports something below.
                            if (yMovement > 0 && gravity.CheckBottom())
                            {
                                yMovement = 0;
                            }
                            // Once neither axis moves, the creeper stops, steps the hero's tint
                            // towards black and shrinks by 0.005 per update; from scale 1 that is
                            // 200 updates before it destroys itself.
                            if (xMovement == 0 && yMovement == 0)
                            {
                                speed = 0;
                                hero.Tint = GamedevUtility.Utility.StepTowards(hero.Tint, 1, Color.Black);
                                scale -= 0.005f;
                                self.SetScale(scale);
                                if (scale <= 0)
                                {
                                    self.destroy();
                                }
                            }

                            pos.X += xMovement;

                            // pos.Y comes from the gravity update only when gravity is active;
                            // otherwise it takes yMovement.
                            if (gravity.active)
                            {
                                gravity.Update(self);
                                pos.Y = self.Y;
                            }
                            else
                            {
                                pos.Y += yMovement;
                            }
                            self.SetPosition(pos);
                            return;
                        }
                        else
                        {
                            // Patrol: gravity moves the sprite vertically, so pos.Y is read back
                            // from it after the update while pos.X advances by speed.
                            gravity.active = true;
                            gravity.Update(self);
                            pos.X += speed;
                            pos.Y = self.Y;
                            self.SetPosition(pos);
                            // Only the wall on the side of travel is checked, and a speed of zero
                            // checks the left. On a hit the step is undone before reversing, e.g.
                            // speed 1 at a right wall moves back 1 and becomes -1.
                            bool didHitWall = speed > 0
                                                ? gravity.CheckRight()
                                                : gravity.CheckLeft();
                            if (didHitWall)
                            {
                                pos.X -= speed;
                                self.SetPosition(pos);
                                speed = -speed;
                            }
                            return;
                        }
                    }
            }
        }

        void ReactivateInput()
        {
            // Runs when the bite screen closes: hurts the hero, releases the "grabber" input
            // request, sets a 120-update cooldown and returns to Moving.
            heroMovement.HurtPlayer(20, true, true, false, 30, other: self, 30);
            heroMovement.InputDisabled.CancelRequest("grabber");
            biteCooldown = 120;
            CurrentState = Action.Moving;
        }
    }
}
