/*
 * Drives a lever that the hero can throw with a button, or that a web can drag over as the gunner
 * moves away. The constructor builds a separate handle sprite above the base sprite, registers the
 * pull event and attaches this animator to the handle. In Update, a web pull started by WebPull
 * rotates the handle. Crossing MinAngle then releases the web and fires the pull event once. A
 * button press while the hero overlaps the base sets a target angle at one end and fires the pull
 * or reverse event; the handle then eases toward that target by 0.1 per update.
 */
namespace Owlboy.GameMovements.Movements
{
    using System;
    using EnemyMovements;
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using BulletMovements;

    public class Lever : SpriteAnimator, IPulledByWeb
    {
        /// <summary>
        /// MaxAngle is the resting angle set in the constructor and MinAngle the pulled end; a web
        /// pull counts only once the angle drops below MinAngle.
        /// </summary>
        private const float MinAngle = -2.35f;
        private const float MaxAngle = -0.78f;
        /// <summary>
        /// Gunner distance at the last handle update during a web pull; it holds int.MinValue until
        /// WebPull records a real one.
        /// </summary>
        private float startPullDistance;
        /// <summary>
        /// Handle tip relative to LeverSprite's position, recomputed only by the web-drag path;
        /// WebHit reports it in world space.
        /// </summary>
        private Vector2 attachPoint;
        private Point basePoint;
        private string pullEvent;
        private bool pulled;
        private bool startedPulling;
        private string reverseEvent;
        /// <summary>
        /// Angle the handle eases toward after a button press; null when no easing is in progress.
        /// </summary>
        private float? targetAngle;
        /// <summary>
        /// Anchor passed to WebPull, kept so that WebRelease can call ReleasePulling on it.
        /// </summary>
        private TwigWebAnchor web;

        public int WebPullHp { get; set; }

        public Lever(Level level, TextureSprite self, string pullEvent) :
            base(level, self)
        {
            this.pullEvent = pullEvent;
            _spriteHandler.AddCustomEvent(pullEvent);
            // The handle is its own sprite with its own layer entry, drawn at z-order 100 against
            // the base's 99.
            LeverSprite = new TextureSprite(_spriteHandler, @"Levels\Dungeon3\sprLever_46x66", 46, 33);
            LeverSprite.SpriteRenderer.loadTexture();
            LeverSprite.spriteID = self.spriteID + "Lever";
            // The pivot sits 7 pixels above the base's position, and the origin (5, 16) set below
            // is the point of the handle texture placed on it.
            basePoint = new Point(self.X, self.Y - 7);
            LeverSprite.SetPosition(basePoint);
            LeverSprite.CreateAnimations(level, 2, true, null);
            LeverSprite.DefineAnimation(1, -1, 0, 0.12f, -1, "");
            LeverSprite.DefineAnimation(1, -1, 0, 0.12f, -1, "");
            LeverSprite.origin = new Vector2(5, 16);
            LeverSprite.AddToLayer(level);
            LeverSprite.zOrder = 100;
            self.zOrder = 99;
            LeverSprite.angle = MaxAngle;
            var leverCollRect = new Rectangle(-5, -40, 10, 40);
            LeverSprite.SetCollisionDefinition(leverCollRect);
            self.SetCollisionDefinition(-15, -15, 30, 15);
            level.pickUpObjectList.Add(LeverSprite.spriteID, LeverSprite);
            // The tip lies Width - 2 pixels out along the starting angle.
            attachPoint = Geometry.ToVector(LeverSprite.Width - 2, LeverSprite.angle);
            LeverSprite.AddAnimator(this);
            startPullDistance = int.MinValue;
        }

        public TextureSprite LeverSprite { get; set; }
        public TwigWebAnchor WebAnchor { get; set; }

        /// <summary>
        /// Setting a reverse event also registers it with the level; until one is non-empty, a
        /// button press can't push the lever back.
        /// </summary>
        public string ReverseEvent
        {
            get
            {
                return reverseEvent;
            }
            set
            {
                reverseEvent = value;
                LevelCreator.AddEvent(level, reverseEvent);
            }
        }

        public SpriteAnimator Movement
        {
            get
            {
                return this;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            // Measured on every update but used only while a web pull is active.
            float webDist = Geometry.PointDistance(LeverSprite.X, LeverSprite.Y, level.sprGunner.X, level.sprGunner.Y);
            if (startedPulling)
            {
                // The handle only follows the gunner moving farther away; moving closer changes
                // nothing. For example, a start distance of 100 and a current one of 110 give
                // diffDist -10, so the tip is shifted 10 pixels toward negative x. The angle from
                // the pivot is then re-measured, and 110 becomes the new reference.
                if (webDist > startPullDistance)
                {
                    float diffDist = startPullDistance - webDist;
                    float pullingAngle = Geometry.PointDirection(basePoint.X, basePoint.Y, LeverSprite.X + attachPoint.X + diffDist, LeverSprite.Y + attachPoint.Y);
                    LeverSprite.angle = pullingAngle;
                    attachPoint = Geometry.ToVector(LeverSprite.Width - 2, LeverSprite.angle);
                    startPullDistance = webDist;
                }
                // The pulled flag makes this fire at most once per throw; WebRelease needs both
                // WebAnchor and the stored web to be non-null.
                if (LeverSprite.angle < MinAngle && !pulled)
                {
                    WebRelease();
                    StartEvent(pullEvent);
                    pulled = true;
                }
            }
            // Button presses count only while the hero's box overlaps the base sprite, not the
            // handle.
            if (level.hero.collisionRect.Intersects(self.collisionRect))
            {
                bool pressedButton = PressedButton();
                if (pressedButton)
                {
                    // A first press throws the lever; a later press resets it only when
                    // ReverseEvent is set, otherwise the lever stays pulled.
                    if (!pulled)
                    {
                        targetAngle = MinAngle;
                        StartEvent(pullEvent);
                        pulled = true;
                    }
                    else if (!String.IsNullOrEmpty(ReverseEvent))
                    {
                        targetAngle = MaxAngle;
                        StartEvent(ReverseEvent);
                        pulled = false;
                    }
                }
            }
            else
                LeverSprite.IsInsideView(level);
            // The handle moves 0.1 per update and stops once within 0.1 of the target: from -0.78
            // toward -2.35 that takes 15 steps, ending at -2.28. At that point, or when there is
            // no target, the target is cleared.
            if (targetAngle != null && Utility.Abs(LeverSprite.angle - targetAngle.Value) > 0.1f)
            {
                if (LeverSprite.angle < targetAngle)
                    LeverSprite.angle += 0.1f;
                else if (LeverSprite.angle > targetAngle)
                    LeverSprite.angle -= 0.1f;
            }
            else
                targetAngle = null;
        }

        /// <summary>
        /// Called when a web attaches; records the starting gunner distance that Update compares
        /// against and switches to animation 1.
        /// </summary>
        public void WebPull(TwigWebAnchor web)
        {
            this.web = web;
            startedPulling = true;
            startPullDistance = Geometry.PointDistance(LeverSprite.X, LeverSprite.Y, level.sprGunner.X, level.sprGunner.Y);
            LeverSprite.Animator.PlayAnimation(1);
        }

        /// <summary>
        /// Undoes WebPull by destroying the webs through the WebAnchor property rather than the
        /// stored web. It then returns to animation 0 and tells the stored web to stop pulling.
        /// </summary>
        public void WebRelease()
        {
            WebAnchor.DestroyWebs();
            LeverSprite.Animator.PlayAnimation(0);
            startedPulling = false;
            web.ReleasePulling();
            web = null;
        }

        /// <summary>
        /// Always reports the lever as pullable; assignments are ignored.
        /// </summary>
        public bool CanPull
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Writes the handle tip, in world coordinates, into pos as the point the web hit.
        /// </summary>
        public void WebHit(ref Vector2 pos)
        {
            pos = new Vector2(LeverSprite.X + attachPoint.X, LeverSprite.Y + attachPoint.Y);
        }

        public Option<Vector2> GrapplePoint
        {
            get
            {
                return Option<Vector2>.None;
            }
        }

        /// <summary>
        /// Returns false while level.gameEvents is non-empty, so presses are ignored while any
        /// event is queued; otherwise an X, A or Y press counts.
        /// </summary>
        private bool PressedButton()
        {
            bool pressedButton = false;
            if (!level.gameEvents.isEmpty())
            {
                return false;
            }
            var input = Input.State;
            pressedButton |= input.XPressed;
            pressedButton |= input.APressed;
            pressedButton |= input.YPressed;
            return pressedButton;
        }
    }
}
