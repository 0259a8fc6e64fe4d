/*
 * Builds a web strung between two anchors. Each TwigWebAnchor moves to its spot, draws a stretched
 * strand from a target sprite to itself, and can drag a pickup item to the hero. TwigWebController
 * holds the state the two anchors share: fire, completion and the tangled enemy.
 * BendyTwigWebController draws the web as a cubic Bezier curve of ten segment sprites between the
 * anchor sprites. Each frame it springs a midpoint toward the point halfway between the anchors,
 * rebuilds the curve and lays the segments on it. Once both anchors have zero speed, it searches
 * those segments for fire bullets and enemies to tangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.BulletMovements
{
    public class TwigWebAnchor : SpriteAnimator
    {
        /// <summary>
        /// Anchor position that Update writes to the sprite at the end of every frame, whatever the
        /// status.
        /// </summary>
        public Vector2 pos;
        public float speed;
        public float angle;
        int life = 60;

        private Status m_status;

        public TwigWebController webController;

        public TextureSprite sprWeb;
        public TextureSprite target;

        /// <summary>
        /// Gravity movement with zero pull, created by the first constructor only; the second
        /// constructor leaves it null.
        /// </summary>
        private Gravity grav;

        private Vector2 startPos;
        private Vector2 endPos;

        public TwigTorch twigTorch;

        public SpriteAnimator attachedObject;
        public TwigWebAnchor SisterAnchor;
        private PickUpItem pickupItem;
        private GunnerSpiderguyMovement twigMovement;
        private Option<Sprite> pullingItem;

        private IPulledByWeb pulledMovement;

        /// <summary>
        /// Progress of the current tween from 0 to 1, raised by 0.1 each frame, so a tween lasts
        /// about ten frames.
        /// </summary>
        private float tweenFactor;

        /// <summary>
        /// Entering MoveToSurface or PullItem restarts the tween. PullItem also takes the item's
        /// position as the start and the hero's centre as the end, so pickupItem must already be
        /// set, as Pickup does before switching.
        /// </summary>
        private Status status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;

                switch (value)
                {
                    case Status.MoveToSurface:
                        this.tweenFactor = 0;
                        break;
                    case Status.PullItem:
                        this.tweenFactor = 0;
                        this.startPos = this.pickupItem.self.Pos;
                        this.endPos = this.level.hero.CenterPos;
                        break;
                }
            }
        }

        public bool AttachedToTwig
        {
            get
            {
                return this.twigMovement.IsCarried;
            }
        }

        /// <summary>
        /// Speed is set to zero when the anchor catches an interactive object, and the controller
        /// treats zero speed on both anchors as a finished web.
        /// </summary>
        public bool AttachedToSomething
        {
            get
            {
                return this.speed == 0;
            }
        }

        public bool PullingItem
        {
            get
            {
                return this.status == Status.PullItem;
            }
        }

        public TwigWebAnchor(Level level, TextureSprite self, float speed, float angle, 
                             TextureSprite sprWeb, GunnerSpiderguyMovement twigMovement, TextureSprite target):base(level,self)
        {
            // The status is set before pickupItem exists, which works because the MoveToSurface
            // branch of the setter does not touch the item.
            this.status = Status.MoveToSurface;
            this.speed = speed;
            this.angle = angle;
            this.pos = self.Pos;

            this.grav = MovementCreator.CreateGravityMovement(level, self, 0);
            this.grav.active = true;
            this.grav.MaxPull = 0;
            this.grav.IgnorePlatforms = false;
            self.AddAnimator(this.grav);

            // Collision box of 16 by 16 pixels centred on the sprite's origin.
            self.SetCollisionDefinition(new Rectangle(-8, -8, 16, 16));

            this.twigMovement = twigMovement;
            this.sprWeb = sprWeb;
            this.target = target;
        }

        /// <summary>
        /// Anchor without gravity. Status keeps its default of MoveToSurface, the first enum
        /// member, and tweenFactor starts at zero.
        /// </summary>
        public TwigWebAnchor(Level level, TextureSprite self, TextureSprite sprWeb, GunnerSpiderguyMovement twigMovement, TextureSprite target):base(level, self)
        {
            this.pos = new Vector2(self.X, self.Y);
            this.grav = null;
            this.twigMovement = twigMovement;
            this.sprWeb = sprWeb;
            this.target = target;
        }

        public void SetSisterBullet(TwigWebAnchor SisterAnchor)
        {
            this.SisterAnchor = SisterAnchor;
        }

        /// <summary>
        /// Puts the sprite at startPos and restarts a ten-frame linear tween toward endPos through
        /// the status setter.
        /// </summary>
        public void SetTweenPosition(Vector2 startPos, Vector2 endPos)
        {
            this.self.SetPosition(startPos);
            this.startPos = startPos;
            this.endPos = endPos;
            this.status = Status.MoveToSurface;
        }

        /// <summary>
        /// Takes the item out of the obstacle list so it stops blocking movement, then moves the
        /// anchor onto the item's centre. The status setter then replaces startPos with the item's
        /// Pos, which is the start Update tweens from.
        /// </summary>
        public void Pickup(PickUpItem item)
        {
            item.self.ObstacleEnabled = false;
            this.level.RemoveFromObstacleList(item.self);

            this.pulledMovement = this.pickupItem = item;
            item.WebPull(this);

            startPos = item.self.CenterPos;
            this.pos = startPos;
            this.self.SetPosition(this.pos);

            this.status = Status.PullItem;
        }

        public void Tangle()
        {
            this.status = Status.Tangled;
        }

        public override void Update(Sprite parent)
        {
            // The base animators run first; the anchor and strand are positioned afterwards from
            // this frame's state.
            base.Update(parent);

            // While the hero is not carrying the gunner, teleport is enabled again every frame.
            // Any item the hero carries from this pull is dropped.
            if (!this.level.heroMove.IsCarryingGunner())
            {
                this.level.heroMove.canTeleport = true;
                this.DropItem();

            }

            switch (this.status)
            {
                case Status.MoveToSurface:
                    // Once the tween reaches 1, pos snaps exactly to endPos and endPos is zeroed.
                    // tweenFactor then stays at 1 or above, so this branch stops moving the
                    // anchor.
                    if (this.tweenFactor < 1)
                    {
                        this.tweenFactor += 0.1f;
                        this.pos = Tween.ByFunction(this.startPos, this.endPos, this.tweenFactor, Tween.LinearTween);
                        if (this.tweenFactor >= 1)
                        {
                            this.pos = this.endPos;
                            this.endPos = Vector2.Zero;
                        }
                    }
                    break;

                case Status.PullItem:
                    // The target follows the hero every frame, so the pulled item homes in on a
                    // moving hero.
                    this.endPos = this.level.hero.CenterPos;

                    // The item moves only after its WebPullHp falls to zero or below. Then it
                    // rides the tween for about ten frames, and at the end it is handed to the
                    // hero and the webs are destroyed. By then tweenFactor is 1 or above, so
                    // DestroyWebs takes its full path.
                    if (this.pickupItem.WebPullHp <= 0 && this.tweenFactor < 1)
                    {
                        this.tweenFactor += 0.1f;

                        this.pos = Tween.ByFunction(this.startPos, this.endPos, this.tweenFactor, Tween.LinearTween);
                        this.pickupItem.self.SetPosition(this.pos);

                        if (this.tweenFactor >= 1)
                        {
                            this.PickUp();
                            DestroyWebs();
                        }
                    }
                    break;
                default:
                    break;
            }
            this.self.SetPosition(this.pos);

            // The strand sits at the target, points toward the anchor, and gets the floored
            // distance as its source and destination width. For example, an anchor 30 px right of
            // and 40 px below the target gives a 50 px strand.
            Vector2 secondPoint = this.target.Pos;
            this.sprWeb.SetPosition(secondPoint);
            var deltaPosition = this.self.Pos - secondPoint;
            float sprWebBulletAngle = Geometry.GetAngle(deltaPosition);
            int distance = Utility.Floor(Geometry.PointDistance(this.self.Pos, secondPoint));
            this.sprWeb.angle = sprWebBulletAngle;
            this.sprWeb.SetDestinationRectWidth(distance);
            this.sprWeb.TexRenderer.SetSourceRectWidth(distance);
        }

        /// <summary>
        /// Tries to give the item to the hero's four gravity detectors. Only on success is the
        /// gunner teleported out, but teleport is enabled again either way.
        /// </summary>
        private void PickUp()
        {
            var heroGrav = this.level.heroMove.PlayerGravity;
            bool isPickedUp = this.pickupItem.PickUpByHero(new[] { heroGrav.detectorBottom, 
                                                                   heroGrav.detectorLeft, 
                                                                   heroGrav.detectorRight, 
                                                                   heroGrav.detectorTop },
                                                                   this.level.heroMove.isCarrying);
            if (isPickedUp)
            {
                this.twigMovement.pickUpNPC.TeleportOutGunner(this.twigMovement.self);
            }

            this.level.heroMove.canTeleport = true;
        }

        /// <summary>
        /// Links the pulled object and this anchor in both directions and blocks hero teleport
        /// until ReleasePulling or a later re-enable.
        /// </summary>
        private void StartPulling(IPulledByWeb sa)
        {
            sa.WebPull(this);
            sa.WebAnchor = this;
            this.pulledMovement = sa;
            this.level.heroMove.canTeleport = false;
        }

        public void ReleasePulling()
        {
            this.pulledMovement = null;
            this.level.heroMove.canTeleport = true;
        }

        /// <summary>
        /// The first interactive object whose box meets checkRect and can be tangled is caught. The
        /// anchor's speed drops to zero, which makes AttachedToSomething true. Non-tangleable hits
        /// are skipped.
        /// </summary>
        private bool CheckForInteractiveObject(Rectangle checkRect)
        {
            foreach (SpriteAnimator sa in this.level.interactiveObjectList)
            {
                if (checkRect.Intersects(sa.self.collisionRect))
                {
                    var iwa = sa as IWebAttachable;
                    if (iwa != null && iwa.Tangleable)
                    {
                        iwa.TangleInWeb(this);
                        this.speed = 0;
                        return true;
                    }
                }
            }

            return false;
        }

        public void DestroyWebs()
        {
            // While an item is still mid-tween, only the anchor is hidden, so the pull can finish.
            // Update calls this again when the tween completes.
            if (this.status == Status.PullItem && this.tweenFactor < 1)
            {
                this.self.Visible = false;
                return;
            }

            this.level.heroMove.canTeleport = true;
            this.self.destroy();
            if(this.sprWeb != null) this.sprWeb.destroy();
        }

        private void DropItem()
        {
            // pickupItem is non-null here because only Pickup sets PullItem, and it assigns the
            // item first.
            if (this.status == Status.PullItem && this.level.heroMove.CarryingSprite == this.pickupItem.self)
            {
                // The item is dropped in the direction from the target to the anchor.
                var dir = Geometry.PointDirection(this.target.Pos, this.self.Pos);
                this.pickupItem.Drop(dir, false);
            }
        }

        enum Status
        {
            MoveToSurface,
            PullItem,
            Tangled,
        }
    }

    /// <summary>
    /// Shared state and helpers for a web. bullet1 and bullet2 must be set before SetFire runs, as
    /// the derived constructor does.
    /// </summary>
    public abstract class TwigWebController : SpriteAnimator
    {
        public TextureSprite sprAnchor1;
        public TextureSprite sprAnchor2;
        public TextureSprite sprWeb1;
        public TextureSprite sprWeb2;
        public TextureSprite targetEnemy;

        public TwigWebAnchor bullet1;
        public TwigWebAnchor bullet2;

        /// <summary>
        /// Set once both anchors have stopped and the enemy search first runs.
        /// </summary>
        public bool webIsComplete;

        public int webBreakTimer = 300;

        public List<TwigTorch> twigTorchList;
        public bool onFire;

        protected Vector2 webMidPoint;
        /// <summary>
        /// Starts true. Finding fire clears it, and a tangled enemy may rewrite it through
        /// TangleInWeb; while it is false, no further enemy search runs.
        /// </summary>
        protected bool webTangled = true;
        protected BaseEnemyMovement tangledEnemy;

        protected TwigWebController(Level level, TextureSprite self) : base(level, self) { }

        public abstract void TangleEnemy(TextureSprite sprEnemy, BaseEnemyMovement enemyMove);
        public abstract void Wiggle(float speed, float angle);
        public abstract void DestroyThisWeb();
        public abstract void ApplyPullForce(float force = 2.5f);

        /// <summary>
        /// The references are cleared before DestroyThisWeb, so that method skips its own untangle
        /// call on the enemy.
        /// </summary>
        public virtual void UntangleEnemy()
        {
            this.targetEnemy = null;
            this.tangledEnemy = null;
            DestroyThisWeb();
        }

        /// <summary>
        /// For every visible sprite whose collision box meets rectTangle, the non-stunned enemy
        /// movements are scanned and the first one that can be tangled is tangled. The break leaves
        /// only the inner loop, so later sprites are still checked in the same call; tangledEnemy
        /// ends as the last enemy tangled, and endSearch is read only by the caller.
        /// </summary>
        protected void CheckEnemyTangle(FastClearList<Sprite> spritesToCheck, Rectangle rectTangle, ref bool endSearch)
        {
            var spriteList = spritesToCheck;
            foreach (TextureSprite sprite in spriteList)
            {
                if (sprite.Visible && rectTangle.Intersects(sprite.collisionRect))
                {
                    var enemiesInThese = from baseEnemy in sprite.SpriteAnimators.OfType<BaseEnemyMovement>()
                                         where !baseEnemy.stunned
                                         select baseEnemy;
                    foreach (var eMove in enemiesInThese)
                    {
                        if (eMove.canBeTangled)
                        {
                            eMove.TangleInWeb(this, sprite, out endSearch, ref webMidPoint, out webTangled);
                            this.tangledEnemy = eMove;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any live bullet whose collision box meets rectTangle and whose BulletMovement has
        /// positive fireDamage sets the web on fire. The method returns true on the first such
        /// bullet.
        /// </summary>
        protected bool LookForFire(Rectangle rectTangle)
        {
            Rectangle rectTangleInflated = rectTangle;
            rectTangleInflated.Inflate(16, 16);
            foreach (Sprite s in this.level.bulletList.Values)
            {
                if (s.collisionRect.Intersects(rectTangle))
                {
                    var bulletMovement = s.GetAnimator<BulletMovement>();
                    if (bulletMovement != null && bulletMovement.fireDamage > 0 && !bulletMovement.Destroyed)
                    {
                        SetFire();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tints both strands red and ignites any torch attached to either anchor.
        /// </summary>
        protected void SetFire()
        {
            this.onFire = true;
            this.bullet1.sprWeb.Tint = Color.Red;
            this.bullet2.sprWeb.Tint = Color.Red;

            if (this.bullet1.twigTorch != null) this.bullet1.twigTorch.SetFire();
            if (this.bullet2.twigTorch != null) this.bullet2.twigTorch.SetFire();
        }
    }

    public class BendyTwigWebController : TwigWebController
    {
        /// <summary>
        /// Ten points on the curve give nine visible segments, because each part stretches to the
        /// next point and the last part is hidden.
        /// </summary>
        private const int NumberOfParts = 10;
        readonly List<TextureSprite> webParts;

        /// <summary>
        /// Cubic Bezier control points: q1 and q4 are the two ends, q2 and q3 shape the bend.
        /// </summary>
        struct Bezier
        {
            public Vector2 q1, q2, q3, q4;

            public Bezier(Vector2 q1, Vector2 q2, Vector2 q3, Vector2 q4)
            {
                this.q1 = q1;
                this.q2 = q2;
                this.q3 = q3;
                this.q4 = q4;
            }
        }

        /// <summary>
        /// Velocity of the web midpoint, changed by GetAcceleration, wiggles and squiggle kicks.
        /// </summary>
        Vector2 velocity;
        Vector2 left;
        Vector2 right;
        Bezier bezier;
        /// <summary>
        /// Frames until the tangled enemy's next random kick.
        /// </summary>
        int squiggleCooldown;
        /// <summary>
        /// Null means spring mode. Once ApplyPullForce sets it, the midpoint is pulled by
        /// remainingPullForce instead. Only ApplyPullForce assigns it, so it is never cleared.
        /// </summary>
        float? pullForce;
        float? remainingPullForce;

        public BendyTwigWebController(Level level, TextureSprite self,
                                      TextureSprite sprAnchor1, TextureSprite sprAnchor2, TextureSprite sprWeb1, TextureSprite sprWeb2,
                                      TwigWebAnchor bullet1, TwigWebAnchor bullet2) : base(level, self)
        {
            this.sprAnchor1 = sprAnchor1;
            this.sprAnchor2 = sprAnchor2;
            this.sprWeb1 = sprWeb1;
            this.sprWeb2 = sprWeb2;

            this.bullet1 = bullet1;
            this.bullet2 = bullet2;
            bullet1.SetSisterBullet(bullet2);
            bullet2.SetSisterBullet(bullet1);

            webParts = new List<TextureSprite>(NumberOfParts);

            webMidPoint = self.Pos;

            // The anchor sprites and single strands are hidden; the segment parts draw the web
            // instead.
            sprAnchor1.Visible = false;
            sprAnchor2.Visible = false;
            if (sprWeb1 != null) sprWeb1.Visible = false;
            if (sprWeb2 != null) sprWeb2.Visible = false;

            for (int i = 0; i < NumberOfParts; i++)
            {
                var webPart = TextureSprite.CreateSprite(level, @"Characters\Twig\web_128x8",
                    32, 8, 0, 0);
                // The origin sits at the left edge, halfway down the 8 px strip, so each part
                // rotates around its own start point.
                webPart.origin = new Vector2(0, 4);
                webPart.TexRenderer.Repeat = true;
                webParts.Add(webPart);
            }
        }

        /// <summary>
        /// The order matters: MoveMidPoint sets left, right and webMidPoint for CreateBezier, whose
        /// curve places the parts, and whose bounding box and part collision boxes CheckForEnemies
        /// uses.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            MoveMidPoint();
            CreateBezier();
            PositionAlongBezier();
            CheckForEnemies();
            CheckWiggle();
        }

        /// <summary>
        /// Replaces the midpoint velocity outright and, in pull mode, refills the remaining pull.
        /// </summary>
        public override void Wiggle(float speed, float angle)
        {
            this.velocity = Geometry.ToVector(speed, angle);
            if (this.pullForce.HasValue) this.remainingPullForce = this.pullForce;
        }

        private void CheckWiggle()
        {
            if (this.targetEnemy != null)
            {
                // The enemy sprite is placed so that its centre lands on the web midpoint. For
                // example, a 32-pixel-wide sprite with origin X 0 gets X = self.X - 16.
                float xDistance = this.targetEnemy.origin.X - this.targetEnemy.Width / 2;
                float yDistance = this.targetEnemy.origin.Y - this.targetEnemy.Height / 2;

                this.targetEnemy.X = (int)(this.self.X + xDistance);
                this.targetEnemy.Y = (int)(this.self.Y + yDistance);

                if (this.tangledEnemy.wiggleWhenTrappedInWeb && this.tangledEnemy.health > 0)
                {
                    this.squiggleCooldown--;
                    if (this.squiggleCooldown <= 0)
                    {
                        // The kick has magnitude 6 in a random direction. The next one comes after
                        // a base of 15 frames plus a random amount when on fire, or 45 frames plus
                        // a random amount otherwise; in pull mode it also resets the remaining
                        // pull to 1.5.
                        float randAngle = Geometry.Rad(Utility.Randomize(360));
                        int randMag = 6;

                        if (this.onFire)
                        {
                            this.squiggleCooldown = 15 + Utility.Randomize(15);
                        }
                        else
                        {
                            this.squiggleCooldown = 45 + Utility.Randomize(15);
                        }

                        if (this.pullForce.HasValue) this.remainingPullForce = 1.5f;

                        AudioManager.PlayRandomSound("squawk1", "squawk2");

                        this.velocity.X += randMag * Geometry.Cos(randAngle);
                        this.velocity.Y += randMag * Geometry.Sin(randAngle);
                    }
                }

                // The web is destroyed once the tangled enemy's sprite is due for deletion.
                if (this.targetEnemy.ShouldDelete())
                {
                    DestroyThisWeb();
                }
            }
        }

        private void CheckForEnemies()
        {
            if (this.tangledEnemy == null)
            {
                // The broad search uses the curve's control-point box, which contains the whole
                // curve.
                var spritesToCheck = level.enemySearcher.GetCloseSprites(GetBoundingBox(bezier));

                // Searching waits until both anchors have stopped and the web is still
                // tangle-capable.
                if (this.webTangled && this.bullet1.speed == 0 && this.bullet2.speed == 0)
                {
                    if (!this.webIsComplete) this.webIsComplete = true;

                    bool endSearch = false;

                    foreach (TextureSprite webPart in this.webParts)
                    {
                        Rectangle rectTangle = webPart.collisionRect;

                        // Fire is checked on each part before enemies, unless the web already
                        // burns. Finding fire clears webTangled and stops the search this frame
                        // and in later frames.
                        if (!this.onFire)
                        {
                            bool result = LookForFire(rectTangle);
                            if (result)
                            {
                                this.webTangled = false;
                                return;
                            }
                        }

                        CheckEnemyTangle(spritesToCheck, rectTangle, ref endSearch);
                        if (endSearch)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Part i sits at ratio i/9, so the ratios run 0, 0.111 and so on up to 1. From the second
        /// point on, the previous part is stretched with a ceiling to reach the new point and
        /// rotated toward it. Its collision box is its destination rectangle, made relative to the
        /// sprite and rotated about the origin.
        /// </summary>
        private void PositionAlongBezier()
        {
            Vector2 lastPoint = Vector2.Zero;
            for (int i = 0; i < this.webParts.Count; i++)
            {
                float ratio = (float)i / (this.webParts.Count - 1);
                var webPart = this.webParts[i];
                Vector2 newPoint = GetPointOnBezier(ratio, ref bezier);
                webPart.SetPosition(newPoint);

                if (i != 0)
                {
                    var prevPart = this.webParts[i - 1];
                    float webPartDistance = Geometry.PointDistance(lastPoint, newPoint);
                    float webPartAngle = Geometry.PointDirection(lastPoint, newPoint);
                    prevPart.SetDestinationRectWidth(Utility.Ceil(webPartDistance));
                    prevPart.TexRenderer.SetSourceRectWidth(Utility.Ceil(webPartDistance));
                    prevPart.angle = webPartAngle;
                    Rectangle collisionBounds = prevPart.DestinationRect;
                    TextureSprite t = prevPart;
                    Rectangle relativeBounds = new Rectangle(collisionBounds.X - t.X, collisionBounds.Y - t.Y,
                        collisionBounds.Width, collisionBounds.Height);
                    Rectangle rotatedCollisionBounds = Geometry.RotateRectangle(relativeBounds, prevPart.origin, webPartAngle);
                    prevPart.SetCollisionDefinition(rotatedCollisionBounds);
                }

                lastPoint = newPoint;

            }

            // The last part marks only the curve's end point and has no next point to stretch to.
            this.webParts[this.webParts.Count - 1].Visible = false;
        }

        /// <summary>
        /// De Casteljau evaluation through three rounds of interpolation. For example, with q1
        /// (0,0), q2 (0,10), q3 (10,10), q4 (10,0) and ratio 0.5, A, B and C are (0,5), (5,10) and
        /// (10,5), D and E are (2.5,7.5) and (7.5,7.5), and the result is (5,7.5).
        /// </summary>
        private Vector2 GetPointOnBezier(float ratio, ref Bezier bez)
        {
            Vector2 point1 = bez.q1;
            Vector2 point2 = bez.q2;
            Vector2 point3 = bez.q3;
            Vector2 point4 = bez.q4;

            var A = Geometry.Lerp(point1, point2, ratio);
            var B = Geometry.Lerp(point2, point3, ratio);
            var C = Geometry.Lerp(point3, point4, ratio);

            var D = Geometry.Lerp(A, B, ratio);
            var E = Geometry.Lerp(B, C, ratio);

            return Geometry.Lerp(D, E, ratio);
        }

        /// <summary>
        /// A Bezier curve stays inside the box around its four control points, so this floored and
        /// ceilinged box covers every segment.
        /// </summary>
        private Rectangle GetBoundingBox(Bezier bezier)
        {
            Vector2 point1 = bezier.q1;
            Vector2 point2 = bezier.q2;
            Vector2 point3 = bezier.q3;
            Vector2 point4 = bezier.q4;

            float x1 = Math.Min(Math.Min(point1.X, point2.X), Math.Min(point3.X, point4.X));
            float y1 = Math.Min(Math.Min(point1.Y, point2.Y), Math.Min(point3.Y, point4.Y));
            float x2 = Math.Max(Math.Max(point1.X, point2.X), Math.Max(point3.X, point4.X));
            float y2 = Math.Max(Math.Max(point1.Y, point2.Y), Math.Max(point3.Y, point4.Y));

            return new Rectangle(Utility.Floor(x1), Utility.Floor(y1),
                                 Utility.Ceil(x2 - x1), Utility.Ceil(y2 - y1));
        }

        /// <summary>
        /// q2 starts at the left anchor, reaches as far as the midpoint does, and points along the
        /// left-to-right line turned by 1.2 times the angle between that line and the midpoint. A
        /// midpoint below the line therefore bows the curve past it; a midpoint on the line gives
        /// zero turn and a straight curve. q3 mirrors this from the right anchor.
        /// </summary>
        private void CreateBezier()
        {
            float distanceFromWebLeft = Geometry.PointDistance(this.left, this.webMidPoint);
            float distanceFromWebRight = Geometry.PointDistance(this.right, this.webMidPoint);

            float angleFromLeftToRight = Geometry.PointDirection(this.left, this.right);
            float angleFromRightToLeft = Geometry.PointDirection(this.right, this.left);
            float angleFromLeftToWeb = Geometry.PointDirection(this.left, this.webMidPoint);
            float angleFromRightToWeb = Geometry.PointDirection(this.right, this.webMidPoint);
            float xTurnAngleLeft = Geometry.TurnDistance(angleFromLeftToRight, angleFromLeftToWeb);
            float xTurnAngleRight = Geometry.TurnDistance(angleFromRightToLeft, angleFromRightToWeb);

            xTurnAngleLeft *= 1.2f;
            xTurnAngleRight *= 1.2f;

            var q1 = this.left;
            var q4 = this.right;
            var q2 = q1 + Geometry.ToVector(distanceFromWebLeft, angleFromLeftToRight + xTurnAngleLeft);
            var q3 = q4 + Geometry.ToVector(distanceFromWebRight, angleFromRightToLeft + xTurnAngleRight);

            this.bezier = new Bezier(q1, q2, q3, q4);
        }

        /// <summary>
        /// Spring mode pulls by distance/100 toward the centre and brakes by speed/20; a 50 px
        /// offset gives a 0.5 pull. Pull mode pulls by remainingPullForce and brakes harder, by
        /// speed/5. Either result is clamped to ±2 per axis.
        /// </summary>
        private Vector2 GetAcceleration(float distance, float angle)
        {
            Vector2 calc;

            if (this.pullForce.HasValue)
            {
                calc = Geometry.ToVector(this.remainingPullForce.Value, angle);
                calc += Geometry.ToVector(this.velocity.Length() / 5, Geometry.GetAngle(this.velocity) + Geometry.Rad(180));
                calc = Vector2.Clamp(calc, -new Vector2(2, 2), new Vector2(2, 2));

                // Within 10 px of the centre, the pull fades by 0.05 per frame until it reaches
                // zero.
                if (distance < 10)
                {
                    this.remainingPullForce = Utility.StepTowards(this.remainingPullForce.Value, 0.05f, 0);
                }
            }
            else
            {
                calc = Geometry.ToVector(distance / 100, angle);
                calc += Geometry.ToVector(this.velocity.Length() / 20, Geometry.GetAngle(this.velocity) + Geometry.Rad(180));
                calc = Vector2.Clamp(calc, -new Vector2(2, 2), new Vector2(2, 2));
            }

            return calc;
        }

        private void MoveMidPoint()
        {
            // x,y coordinates are the center of the source sprite, so these are the left and right most points on the web
            this.left = this.sprAnchor1.Pos;
            this.right = this.sprAnchor2.Pos;

            // The point halfway between the anchors: left (0,0) and right (100,20) give (50,10).
            Vector2 midPoint = (this.right - this.left) / 2 + this.left;

            float distFromMid = Geometry.PointDistance(this.webMidPoint, midPoint);
            float angleFromMid = Geometry.PointDirection(this.webMidPoint, midPoint);

            var dampen = GetAcceleration(distFromMid, angleFromMid);
            this.velocity += dampen;

            // The midpoint integrates its velocity and the controller sprite follows it, so
            // self.Pos is the web centre used by CheckWiggle.
            this.webMidPoint += this.velocity;
            this.self.SetPosition(this.webMidPoint);
            self.spriteID = "web";
        }

        /// <summary>
        /// Switches permanently to pull mode, with a full remaining pull.
        /// </summary>
        public override void ApplyPullForce(float force = 2.5f)
        {
            this.pullForce = force;
            this.remainingPullForce = pullForce;
        }

        public override void TangleEnemy(TextureSprite sprEnemy, BaseEnemyMovement enemyMove)
        {
            bool dummy;
            // The enemy may move webMidPoint and set webTangled through the ref and out arguments;
            // endSearch is not needed here.
            enemyMove.TangleInWeb(this, sprEnemy, out dummy, ref this.webMidPoint, out this.webTangled);
            this.tangledEnemy = enemyMove;
        }

        public override void DestroyThisWeb()
        {
            float angle1 = Geometry.PointDirection(this.sprAnchor1.X, this.sprAnchor1.Y, this.webMidPoint.X, this.webMidPoint.Y);
            Vector2 pos = new Vector2(this.sprAnchor1.X, this.sprAnchor1.Y);
            // Particles are laid every 8 px from anchor 1 until within 32 px of the midpoint, then
            // from the midpoint until within 32 px of anchor 2. Because the step is smaller than
            // the stop distance, each walk stops short of its target. They are red when the web
            // burns.
            while (Vector2.Distance(pos, webMidPoint) > 32)
            {
                Geometry.MoveInDirection(ref pos, 8, angle1);
                level.effects.CreatePixelParticle(pos.X + 8 - Utility.Randomize(16), pos.Y + 8 - Utility.Randomize(16),
                    0, this.onFire ? Color.Red : Color.White, 0.025f);
            }

            float angle2 = Geometry.PointDirection(this.webMidPoint.X, this.webMidPoint.Y, this.sprAnchor2.X, this.sprAnchor2.Y);
            pos = new Vector2(this.webMidPoint.X, this.webMidPoint.Y);
            while (Vector2.Distance(pos, new Vector2(this.sprAnchor2.X, this.sprAnchor2.Y)) > 32)
            {
                Geometry.MoveInDirection(ref pos, 8, angle2);
                level.effects.CreatePixelParticle(pos.X + 8 - Utility.Randomize(16), pos.Y + 8 - Utility.Randomize(16),
                    0, this.onFire ? Color.Red : Color.White, 0.025f);
            }

            // The enemy is made tangle-capable again before being released.
            if (this.tangledEnemy != null)
            {
                this.tangledEnemy.canBeTangled = true;
                this.tangledEnemy.UntangleFromWeb();
            }

            this.sprAnchor1.destroy();
            this.sprAnchor2.destroy();
            if(this.sprWeb1 != null) this.sprWeb1.destroy();
            if(this.sprWeb2 != null) this.sprWeb2.destroy();
            foreach (var webPart in this.webParts) webPart.destroy();
            if (this.level.twigWebList.Contains(this)) this.level.twigWebList.Remove(this);
            this.self.destroy();
        }

    }

}
