/*
 * An enemy that waits at its spawn point, comes out when the hero enters a zone, then lunges along
 * a cubic Bézier curve to seize the hero and carry them back. The Action property ties each state
 * change to its animation setup. On entering Grabbing it also takes a one-time snapshot of the
 * four curve control points from the barb's and the hero's positions. Update runs the state
 * machine each tick, and CheckLocked runs after it, so once holdingOtus is set the hero is snapped
 * onto the barb's position every frame.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LurkingBarb : BaseEnemyMovement
    {
        enum State
        {
            Appear,Waiting,Grabbing
        }

        private State action;
        /// <summary>
        /// Assigning through this property is what runs the per-state setup below. The backing
        /// field starts as Appear, the enum's first member, without that setup running; the
        /// constructor prepares animation 2 directly instead.
        /// </summary>
        private State Action
        {
            get => action;
            set
            {
                action = value;

                switch(action)
                {
                    case (State.Waiting):
                        anim.PlayAnimation(2);
                        // Waiting uses the same animation 2 as Appear but plays it backwards.
                        anim.Reversed = true;
                        break;
                    case (State.Appear):
                        anim.PlayAnimation(2);
                        break;
                    case (State.Grabbing):
                        anim.PlayAnimation(0);
                        anim.active = false;
                        this.grabRatio = 0;

                        TextureSprite player = level.hero;

                        // The control points are fixed here, once per grab. q2 and q3 sit 60 and
                        // 100 units above the start (smaller Y), so the path rises before bending
                        // toward q4. q4 is where the hero was at this moment, so later hero
                        // movement does not change the path.
                        q1 = this.self.Position;
                        q2 = new Point(self.X, self.Y - 60);
                        q3 = new Point(self.X,self.Y - 100);
                        q4 = player.Position;
                        break;
                }
            }
        }
        
        private TextureSpriteAnimator anim;
        private Rectangle insideRect;
        private float grabRatio;
        private bool holdingOtus;
        /// <summary>
        /// origPos is the spawn position and is used to aim the barb while it carries the hero. q1
        /// to q4 are the Bézier control points that GetPosFromBezier consumes.
        /// </summary>
        private Point origPos,q1,q2,q3,q4;

        public LurkingBarb(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginMiddle();
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            TextureSpriteAnimator og = self.GetAnimator<TextureSpriteAnimator>();
            // The sprite's existing animator is removed and replaced by a new five-slot animator
            // configured below, which is also made the sprite's main Animator.
            self.SpriteAnimators.Remove(og);
            anim = new TextureSpriteAnimator(level, self, 5);
            anim.setAnimationDetails(0, 8, -1, 0, 0.12f, -1, "", 0, null);
            anim.setAnimationDetails(1, 1, -1, 0, 0.05f, -1, "", 0, null);
            anim.setAnimationDetails(2, 16, 0, 0, 0.02f, -1, "", 0, null);
            anim.setAnimationDetails(3, 15, 0, 0, 0.04f, -1, "", 0, null);
            anim.setAnimationDetails(4, 5, -1, 0, 0.06f, -1, "", 0, null);
            self.AddAnimator(anim);
            self.Animator = anim;
            anim.setAnimation(2, false, 0);

            anim.active = false;

            // Rectangle is a struct, so this is a fixed copy of the sprite's first defined
            // rectangle. It is the trigger zone checked while Waiting.
            this.insideRect = self.definedRectangles[0];

            origPos = this.self.Position;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // While inactive, neither the state machine nor CheckLocked runs, so a held hero is
            // not pinned during those ticks.
            if (!active) return;

            TextureSprite player = level.hero;
            PlatformMovement platformMovement = level.heroMove;

            switch (Action)
            {
                case (State.Waiting):

                    if (player.collisionRect.Intersects(this.insideRect))
                        Action = State.Appear;
                    break;
                case (State.Appear):
                    bool isInside = self.IsInsideView(level);

                    // Falling back to Waiting does not end this case. The frame and distance
                    // checks below still run this tick, so a close hero can still switch the state
                    // straight to Grabbing.
                    if (!isInside)
                        Action = State.Waiting;

                    // Reaching frame 11 stops the animator, holding the emerge animation on that
                    // frame.
                    if (anim.CurrentFrame == 11)
                        anim.active = false;

                    float distance = Geometry.PointDistance(self.Position,player.Position);

                    if (distance < 100)
                    {
                        Action = State.Grabbing;
                    }

                    break;
                case (State.Grabbing):

                    // Holding: the ratio walks back down by 0.03 per tick, carrying the hero back
                    // along the same curve toward q1. The sprite faces along the line from origPos
                    // to itself, minus 90° for sprite orientation. Going out takes 34 ticks (34 ×
                    // 0.03 = 1.02, clamped to 1), and the return takes the same number.
                    if (holdingOtus)
                    {
                        self.angle = Geometry.PointDirection(origPos,self.Position) - Geometry.Rad(90);
                        this.grabRatio -= 0.03f;
                        if (this.grabRatio < 0)
                            this.grabRatio = 0;
                    }
                    else
                    {
                        self.angle = Geometry.PointDirection(self.Position, player.Position) - Geometry.Rad(90);
                        this.grabRatio += 0.03f;

                        if (this.grabRatio >= 1)
                        {
                            this.grabRatio = 1;
                            holdingOtus = true;
                        }    
                    }
                    // Position is recomputed from the ratio each tick rather than accumulated, so
                    // the return trip retraces the outbound path exactly.
                    Point newPos = GetPosFromBezier(this.grabRatio,q1,q2,q3,q4);
                    self.SetPosition(newPos);

                    break;
            }

            // Runs after the move so the hero gets this tick's new barb position.
            CheckLocked();
        }

        private void CheckLocked()
        {
            if(holdingOtus)
            {
                TextureSprite player = level.hero;
                player.X = self.X;
                player.Y = self.Y;
            }
        }

        /// <summary>
        /// De Casteljau evaluation: three rounds of interpolation reduce four points to one. Ratio
        /// 0 yields q1 and ratio 1 yields q4. With q1=(0,0), q2=(0,-60), q3=(0,-100), q4=(80,-100)
        /// and ratio 0.5, the first round gives (0,-30), (0,-80), (40,-100), the second gives
        /// (0,-55), (20,-90), and the result is about (10,-72), before any rounding Geometry.Lerp
        /// applies to Points.
        /// </summary>
        private Point GetPosFromBezier(float ratio, Point q1, Point q2,Point q3, Point q4)
        {
            var q1A = Geometry.Lerp(q1, q2, ratio);
            var q2A = Geometry.Lerp(q2, q3, ratio);
            var q3A = Geometry.Lerp(q3, q4, ratio);

            var q1B = Geometry.Lerp(q1A, q2A, ratio);
            var q2B = Geometry.Lerp(q2A, q3A, ratio);

            return Geometry.Lerp(q1B,q2B, ratio);
        }
    }
}
