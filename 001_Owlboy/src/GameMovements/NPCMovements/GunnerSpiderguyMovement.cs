/*
 * Drives a gunner NPC that the hero carries and aims. Each frame, Update reads the charge input,
 * poses the body and two arm sprites, and on release either fires a web bullet or, after a long
 * enough hold, launches a grapple. Both the grapple launch and the TwigReticule preview call
 * GrapplePointFrom, which marches a 16x16 collider along the aim angle and lets CheckCollision
 * classify the first hit. A hit that can hold the hero spawns a GrappleWebMovement, which drags
 * the hero toward the hit point pixel by pixel and clears currentWebGrapple when it ends; a pickup
 * or robbable enemy gets a TwigWebAnchor instead. When the NPC is not carried, Update only drives
 * its falling, thrown and landing animations, and LoadAdditionalContent must run before grappling
 * so grapple points and excluded areas are registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// State shared between members: chargeFactor, shotAngle and lastAimAngle for aiming;
    /// currentWebGrapple, movementWebBullet and sprWeb for active webs; webBullets for the shot
    /// limit.
    /// </summary>
    public class GunnerSpiderguyMovement : AnimationController, IGunner
    {
        /// <summary>
        /// Outcome of one grapple probe. CheckCollision tests these in a fixed priority: grapple
        /// point, pickup item, enemy, tile, obstacle sprite, then Free. NonStickySurface replaces
        /// Tiles or Obstacles inside an excluded area, and None means nothing was hit.
        /// </summary>
        private enum GrappleCollision
        {
            NonStickySurface,
            Tiles,
            Obstacles,
            GrapplePoint,
            PickupItem,
            Enemy,
            Free,
            None
        }

        /// <summary>
        /// Set by SetMood. It picks the idle animation in RestoreAnimation and the fall animations
        /// when not carried, and Crying also makes Update spawn tear pixels.
        /// </summary>
        private enum Mood
        {
            Normal,
            Dejected,
            Worried,
            Crying
        }

        /// <summary>
        /// Result of one grapple probe. pos is the attach point, which may be a target's own
        /// grapple point rather than the probe position; screenEdge is set by GrapplePointFrom only
        /// when the probe's path left the camera view.
        /// </summary>
        private struct GrappleResult
        {
            public GrappleCollision collisionType;
            public Option<ITwigGrapplePoint> grapplePoint;
            public Option<PickUpItem> pickupItem;
            public Option<IRobbable> enemy;
            public Option<Vector2> pos, screenEdge;


            public GrappleResult(GrappleCollision collisionType, Vector2? pos = null, ITwigGrapplePoint grapplePoint = null, PickUpItem pickupItem = null, IRobbable enemy = null)
            {
                this.collisionType = collisionType;
                this.grapplePoint = new Option<ITwigGrapplePoint>(grapplePoint);
                this.pickupItem = pickupItem;
                this.enemy = new Option<IRobbable>(enemy);
                this.pos = Option.ToOption(pos);
                // screenEdge starts empty because CheckCollision cannot know whether the path left
                // the view; GrapplePointFrom fills it in afterwards.
                this.screenEdge = Option<Vector2>.None;
            }
        }

        /// <summary>
        /// Aiming preview shown while the fire input is held past the charge point: a projected
        /// target marker, a rotating arrow cursor, and up to 16 dots spaced 40 pixels apart from
        /// the grapple start point toward the target. It reruns the probe the real grapple uses
        /// every frame, so the preview matches what releasing the input would do.
        /// </summary>
        private class TwigReticule : SpriteAnimator
        {
            private readonly GunnerSpiderguyMovement twigMove;
            private readonly TextureSprite projectedTarget;
            private readonly TextureSprite cursor;
            private readonly TextureSprite[] dots;

            private enum ReticuleState
            {
                None,
                CanGrapple,
                CannotGrapple
            }

            private bool show;
            /// <summary>
            /// Progress of the pop-out scale tween from 0 to 1; it rises by 0.01 per visible frame,
            /// so one pop takes about 100 frames.
            /// </summary>
            private float showRatio = 0f;

            private ReticuleState m_state;

            /// <summary>
            /// Changing state swaps the marker and dot source rectangles between the grappable and
            /// non-grappable looks in the strip texture. The setter returns early when the value is
            /// unchanged, so the per-frame assignment in Update does not restart the tween. Setting
            /// None changes no sprites.
            /// </summary>
            private ReticuleState CurrentState
            {
                get => m_state;
                set
                {
                    if (m_state == value) return;
                    m_state = value;

                    const float cursorAlpha = 1f;

                    switch (m_state)
                    {
                        case ReticuleState.CanGrapple:
                            projectedTarget.angle = 0;
                            projectedTarget.Alpha = 1;
                            projectedTarget.SetSourceRectX(32);
                            cursor.Alpha = cursorAlpha;
                            foreach (var dot in dots)
                            {
                                dot.SetSourceRectX(96);
                            }

                            // Each switch into CanGrapple restarts the pop-out, so the marker pops
                            // again whenever the aim moves from an invalid target to a valid one.
                            showRatio = 0;
                            break;
                        case ReticuleState.CannotGrapple:
                            projectedTarget.SetSourceRectX(16);
                            projectedTarget.Alpha = 1;
                            // While the target cannot be grappled the cursor is hidden; only the
                            // marker shows, and Update spins it.
                            cursor.Alpha = 0;
                            foreach (var dot in dots)
                            {
                                dot.SetSourceRectX(128);
                            }

                            break;
                    }
                }
            }

            private const string Texture = @"Hud\TwigReticule\twigWebBits_16x16_strip9";

            /// <summary>
            /// Upper bound on the dots drawn; also used as the 16x16 frame size of the reticule
            /// texture.
            /// </summary>
            private const int MaxDots = 16;

            public TwigReticule(Level level, TextureSprite self, GunnerSpiderguyMovement twigMove) : base(level, self)
            {
                this.twigMove = twigMove;
                cursor = TextureSprite.CreateSprite(level, "arrow", 36, 36, self.Layer, false);
                cursor.SetSourceRectPos(0, 36);
                cursor.setOriginMiddle();
                cursor.zOrder = int.MaxValue;

                projectedTarget = TextureSprite.CreateSprite(level, Texture, MaxDots, MaxDots, self.Layer, false);
                projectedTarget.SetSourceRectX(16);
                projectedTarget.setOriginMiddle();
                projectedTarget.zOrder = int.MaxValue;

                dots = new TextureSprite[MaxDots];
                for (var i = 0; i < MaxDots; i++)
                {
                    var dot = TextureSprite.CreateSprite(level, Texture, MaxDots, MaxDots, self.Layer, false);
                    dot.setOriginMiddle();
                    dot.SetSourceRectX(112);
                    dot.SetScale(0.8f);
                    dot.Alpha = 0.6f;
                    dot.zOrder = int.MaxValue;
                    dots[i] = dot;
                }

                // m_state already defaults to None, so this assignment hits the early return and
                // leaves the sprites as set up above.
                CurrentState = ReticuleState.None;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Nothing is positioned while hidden; the outer Update calls Show once the charge
                // reaches the grapple point.
                if (!show) return;

                var twigPos = twigMove.GrappleStartPoint;
                // The probe is recomputed every frame so the preview follows the current aim and
                // any moving grapple points or enemies.
                var projectedHit = FindProjectedTargetPos(twigPos);
                float angle = twigMove.pickUpNPC.AimAngle;
                const float dist = 40f;
                var totalDots = 0;

                // All hittable cases put marker and cursor on the attach point. PositionFrom may
                // snap it to a grapple point's own position, which is why the dot angle is
                // recomputed toward that position instead of using the raw aim angle.
                switch (projectedHit.collisionType)
                {
                    case GrappleCollision.Tiles:
                    case GrappleCollision.Obstacles:
                    case GrappleCollision.GrapplePoint:
                    case GrappleCollision.PickupItem:
                    case GrappleCollision.Enemy:
                    case GrappleCollision.Free:
                        CurrentState = ReticuleState.CanGrapple;

                        var projPos = twigMove.PositionFrom(projectedHit).Value;
                        angle = (float)Rad.Direction(twigPos, projPos);

                        projectedTarget.SetPosition(projPos);
                        cursor.angle += 0.04f;
                        cursor.SetPosition(projPos);

                        var diff = projPos - twigPos;
                        var len = (int)diff.Length();
                        // One dot per full 40 pixels, plus one at the start. For a target 130
                        // pixels away, integer division gives 130 / 40 = 3, so 4 dots sit at 0,
                        // 40, 80 and 120 pixels.
                        totalDots = (len / (int)dist) + 1;

                        break;
                    case GrappleCollision.NonStickySurface:
                        CurrentState = ReticuleState.CannotGrapple;
                        
                        var projPosNonStick = twigMove.PositionFrom(projectedHit).Value;
                        angle = (float)Rad.Direction(twigPos, projPosNonStick);

                        projectedTarget.SetPosition(projPosNonStick);
                        // On a non-sticky surface the marker spins instead of the cursor, which
                        // this state hides.
                        projectedTarget.angle += 0.04f;
                        cursor.SetPosition(projPosNonStick);

                        var diff2 = projPosNonStick - twigPos;
                        var len2 = (int)diff2.Length();
                        totalDots = (len2 / (int)dist) + 1;

                        break;
                    case GrappleCollision.None:
                        CurrentState = ReticuleState.CannotGrapple;

                        // With no hit, the marker goes to the point where the aim line leaves the
                        // camera view if GrapplePointFrom recorded one. Otherwise it goes to the
                        // full 640-pixel grapple range along the aim.
                        var projPosNone = projectedHit.screenEdge.HasValue
                            ? projectedHit.screenEdge.Value
                            : twigPos + Geometry.ToVector(MaxGrappleDistance, angle);

                        angle = (float)Rad.Direction(twigPos, projPosNone);

                        projectedTarget.SetPosition(projPosNone);
                        projectedTarget.angle += 0.04f;
                        cursor.SetPosition(projPosNone);

                        var diff3 = projPosNone - twigPos;
                        var len3 = (int)diff3.Length();
                        totalDots = (len3 / (int)dist) + 1;

                        break;
                }

                var dir = Geometry.ToVector(dist, angle);
                var dotPos = twigPos;
                // Max(MaxDots) bounds the count used to index the 16-element dots array. Dots past
                // it are made transparent by the second loop rather than removed, so they can be
                // reused next frame.
                totalDots = totalDots.Max(MaxDots);

                var dot = 0;
                // Visible dots run from the start point along the recomputed angle, 40 pixels
                // apart.
                for (; dot < totalDots; dot++)
                {
                    var d = dots[dot];
                    {
                        d.Alpha = 0.8f;
                    }
                    d.SetPosition(dotPos);
                    dotPos += dir;
                }

                for (; dot < MaxDots; dot++)
                {
                    var d = dots[dot];
                    {
                        d.Alpha = 0;
                    }
                }

                // Clamped at 1 so the tween holds its final scale once the pop-out has finished.
                showRatio += 0.01f;
                showRatio = showRatio.Max(1);

                var scale = Tween.ByFunction(0, 1, showRatio, Tween.PopOut);
                projectedTarget.SetScale(scale);
                cursor.SetScale(scale);
            }

            /// <summary>
            /// Idempotent: a second call while shown does not reset the tween. It assigns the
            /// marker, cursor and dots to the owner's current layer and swaps the camera crosshair
            /// out for the reticule.
            /// </summary>
            public void Show()
            {
                if (show) return;
                show = true;
                showRatio = 0;

                projectedTarget.Layer = self.Layer;
                cursor.Layer = self.Layer;

                foreach (var dot in dots)
                {
                    dot.Layer = self.Layer;
                }

                level.cam.HideCrosshair();
            }

            /// <summary>
            /// Idempotent counterpart of Show: removes each reticule sprite from its layer,
            /// skipping sprites that have none, and brings the crosshair back.
            /// </summary>
            public void Hide()
            {
                if (!show) return;
                show = false;

                if (projectedTarget.Layer != null) projectedTarget.Layer.Remove(projectedTarget);
                if (cursor.Layer != null) cursor.Layer.Remove(cursor);

                foreach (var dot in dots)
                {
                    if (dot.Layer != null) dot.Layer.Remove(dot);
                }

                level.cam.ShowCrosshair();
            }

            /// <summary>
            /// Builds a throwaway sprite with a 16x16 collision box centred on the start point,
            /// matching the collider UseWebGrapple builds, so the preview and the real shot
            /// classify hits the same way.
            /// </summary>
            private GrappleResult FindProjectedTargetPos(Vector2 startPoint)
            {
                var collisionSprite = new TextureSprite(_spriteHandler);
                collisionSprite.SetPosition(startPoint);
                collisionSprite.SetCollisionDefinition(-8, -8, 16, 16);
                collisionSprite.setOriginMiddle();

                return twigMove.GrapplePointFrom(startPoint, new Rad(twigMove.pickUpNPC.AimAngle), collisionSprite);
            }

            /// <summary>
            /// Last marker position set by Update; UseWebGrapple uses it as the target when
            /// GrappleAnywhere lets the hero grapple to nothing.
            /// </summary>
            public Vector2 GetTargetPos()
            {
                return projectedTarget.Pos;
            }
        }

        /// <summary>
        /// Animator on the grapple web sprite that carries the hero toward endPos. Each frame it
        /// moves the hero one pixel at a time with collision checks and stretches the web from its
        /// moving end back to anchorPos. It also brushes nearby enemies and ends itself when close,
        /// when blocked on both axes, or 20 frames after slowing down. A chain of 15 afterimages
        /// trails behind and fades once the pull slows.
        /// </summary>
        public class GrappleWebMovement : SpriteAnimator
        {
            private readonly List<TextureSprite> afterImages;
            private readonly GunnerSpiderguyMovement twigMove;
            /// <summary>
            /// When set, the camera is locked on both axes every carrying frame and unlocked in
            /// Destroy.
            /// </summary>
            private readonly bool lockCamera;

            private readonly Vector2 anchorPos;
            private readonly Vector2 endPos;
            /// <summary>
            /// Hero position at the end of the previous Update; used to carry the web end along
            /// with any movement of the hero made elsewhere.
            /// </summary>
            private Point lastHero;

            /// <summary>
            /// Stays 0 until the web first comes within 150 pixels of endPos; after that it counts
            /// frames, and reaching 20 ends the grapple.
            /// </summary>
            private int timeSinceSlowdown;
            private float angle;
            private float speed;
            private float distance;
            public bool currentlyCarryingHero;
            /// <summary>
            /// Set on the first slowdown frame so the afterimage fade is switched on only once.
            /// </summary>
            private bool stopping;

            private Vector2 pos;
            /// <summary>
            /// Grapple point object hit by the shot, if any; checked every carrying frame for
            /// contact with the hero.
            /// </summary>
            public Option<ITwigGrapplePoint> grappleMovement;

            public GrappleWebMovement(Level level, TextureSprite self, Vector2 endPos, Vector2 anchorPos, GunnerSpiderguyMovement twigMove, bool lockCamera = false) : base(level, self)
            {
                this.twigMove = twigMove;
                this.lockCamera = lockCamera;
                this.anchorPos = anchorPos;
                this.endPos = endPos;
                afterImages = new List<TextureSprite>();

                // Each afterimage follows the previous one, starting from the gunner sprite, so
                // the 15 copies form a trail.
                var last = twigMove.self;
                var blendShader = new BlendColorShader(_spriteHandler, Color.LightBlue, 0.2f);

                //afterimage setup
                for (var i = 0; i < 15; i++)
                {
                    // factor falls from 1 at i = 0 to 1/15 at i = 14. Even copies are transparent
                    // and odd ones get 0.7 * factor: i = 1 gives 0.7 * 14/15, about 0.65.
                    var factor = (15 - i) / 15f;

                    var thisAfter = TextureSprite.FromSameTexturedSprite(level, last, true);
                    var afterMove = new AfterimageLightWeight(level, thisAfter, last);
                    thisAfter.UpdateOffscreen = true;
                    thisAfter.Alpha = i % 2 == 0 ? 0 : 0.7f * factor;
                    thisAfter.Shader = blendShader;
                    thisAfter.UseEffect = true;

                    // The fade-out destroyer is created inactive; Update switches it on for every
                    // afterimage once the pull starts slowing.
                    var destroyer = new FadeOutAndDestroy(level, thisAfter, 0.02f, 0, true);
                    destroyer.active = false;

                    thisAfter.AddAnimators(afterMove, destroyer);
                    last = thisAfter;
                    afterImages.Add(thisAfter);
                }

                // pos is the web's moving end, starting at the sprite's spawn point; angle and
                // distance are recomputed from it each frame.
                pos = self.Pos;
                angle = Geometry.PointDirection(pos, endPos);
                distance = Geometry.PointDistance(pos, endPos);

                speed = 24;
                // The hero's flashing delay is 120 for the start of the pull; it is overwritten
                // when the current grapple ends.
                level.heroMove.flashingDelay = 120;
                level.heroMove.GrappleSpin();

                // lastHero is captured here so the first Update sees no hero displacement.
                currentlyCarryingHero = true;
                lastHero = level.hero.Position;
            }

            /// <summary>
            /// Called by StopGrapple and DestroyGrapple. Clearing the flag before Destroy stops any
            /// later Update from moving the hero.
            /// </summary>
            public void DetachFromHero()
            {
                currentlyCarryingHero = false;
                Destroy();
            }
            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // fade out the sprite
                if (self.Alpha > 0) self.Alpha -= 0.1f;
                
                var destroyIt = false;

                if (currentlyCarryingHero)
                {
                    //#1: Move with the player first
                    var diffX = level.hero.X - lastHero.X;
                    var diffY = level.hero.Y - lastHero.Y;

                    // Shifting the web end by the hero's displacement since last frame keeps the
                    // end and the hero in step, so the pixel stepping below starts from where the
                    // hero actually is.
                    pos.X += diffX;
                    pos.Y += diffY;
                                        
                    angle = Geometry.PointDirection(pos, endPos);
                    var dir = Geometry.ToVector(speed, angle);
                    var hgrav = level.heroMove.PlayerGravity;

                    var distX = (int)pos.X;
                    var distY = (int)pos.Y;

                    // Only whole-pixel movement is stepped: xDif and yDif are the differences
                    // between the truncated start and the truncated destination. Example: pos.X
                    // 10.0 and dir.X 5.6 give destX 15 and xDif 5.
                    var destX = (int)(pos.X + dir.X);
                    var destY = (int)(pos.Y + dir.Y);
                    var xDif = destX - distX;
                    var yDif = destY - distY;

                    // movedX and movedY start at the full step and lose one per pixel moved,
                    // leaving the fractional remainder. In the example, five steps leave movedX at
                    // 0.6, which is added back after the loop so pos.X ends at 15.6.
                    var movedX = dir.X;
                    var movedY = dir.Y;

                    // A component smaller than one pixel counts as no movement on that axis; if
                    // both are, the grapple ends below.
                    var xZero = dir.X.Abs() < 1;
                    var yZero = dir.Y.Abs() < 1;

                    //#2: Move towards the end point
                    while (xDif != 0)
                    {
                        // The hero moves one pixel, then the hero's gravity checks the side it
                        // moved toward. On contact, hero and web end are put back, the axis is
                        // marked blocked and stepping stops, so the hero is not left inside a
                        // wall.
                        var isRight = xDif > 0;
                        var signX = isRight ? 1 : -1;

                        var sx = level.hero.Position.X + signX;
                        var sy = level.hero.Position.Y;

                        var movePrev = pos;
                        var heroPrev = level.hero.Position;

                        level.hero.SetPosition(sx, sy);
                        pos.X += signX;
                        movedX -= signX;

                        var xCollide = isRight ? hgrav.CheckRight() : hgrav.CheckLeft();
                        if (xCollide)
                        {
                            level.hero.SetPosition(heroPrev);
                            pos = movePrev;
                            movedX -= signX;
                            xZero = true;
                            break;
                        }

                        // The loop runs until xDif reaches zero or the hero collides.
                        xDif = xDif.StepTowards(1);
                    }

                    // The fractional remainder is applied only when the axis was not blocked and
                    // was moving by at least a pixel.
                    if (!xZero) pos.X += movedX;


                    // The same stepping on the vertical axis, using the bottom or top check.
                    while (yDif != 0)
                    {
                        var isDown = yDif > 0;
                        var signY = isDown ? 1 : -1;

                        var sx = level.hero.Position.X;
                        var sy = level.hero.Position.Y + signY;

                        var movePrev = pos;
                        var heroPrev = level.hero.Position;

                        level.hero.SetPosition(sx, sy);
                        pos.Y += signY;
                        movedY -= signY;

                        var yCollide = isDown ? hgrav.CheckBottom() : hgrav.CheckTop();
                        if (yCollide)
                        {
                            level.hero.SetPosition(heroPrev);
                            pos = movePrev;
                            movedY += signY;
                            yZero = true;
                            break;
                        }

                        yDif = yDif.StepTowards(1);
                    }

                    // While the hero's box, widened 16 pixels on each side, touches the hit
                    // grapple point, its IntersectAction is called on each such frame. Points
                    // flagged DropGunnerOnIntersect also end the grapple and send the current
                    // gunner away.
                    if (grappleMovement.HasValue)
                    {
                        var grapple = grappleMovement.Value;
                        if(grapple.self.Intersects(level.hero.collisionRect.WithInflate(16, 0)))
                        {
                            if(grapple.DropGunnerOnIntersect)
                            {
                                destroyIt = true;
                                level.callGunners.TeleportAwayCurrentGunner();
                            }
                            grapple.IntersectAction();
                        }
                    }

                    if (!yZero) pos.Y += movedY;

                    self.SetPosition(pos);

                    // When both axes are blocked or sub-pixel the hero cannot move further, so the
                    // grapple ends this frame.
                    if (xZero & yZero)
                        destroyIt = true;

                    if(lockCamera)
                    {
                        level.cam.lockX = true;
                        level.cam.lockY = true;
                    }

                    // Enemies near the hero whose box meets the hero's box widened by 32 on every
                    // side take a zero-damage hit tagged twigSwish, dealt by the hero.
                    var enemies = level.enemySearcher.GetCloseSprites(level.hero.collisionRect);
                    var swishRect = level.hero.collisionRect.WithInflate(32, 32);
                    foreach (var s in enemies)
                    {
                        if (s.collisionRect.Intersects(swishRect))
                        {
                            var robbable = s.TryGetAnimator<IShootable>();
                            if (robbable.HasValue)
                            {
                                robbable.Value.HurtEnemy(0, "twigSwish", level.heroMove);
                            }
                        }
                    }
                }
                else
                {
                    // Once detached, the movement block above is skipped, so pos stays where it
                    // is; only the speed is set.
                    speed = 16;
                }

                distance = Geometry.PointDistance(pos, endPos);

                // slow down webs go smoothly
                if (distance < 150)
                {
                    // On the first frame within 150 pixels, timeSinceSlowdown becomes 1 here and 2
                    // below. It therefore reaches 20 on the 19th frame within range, and the
                    // grapple ends then.
                    if (timeSinceSlowdown == 0)
                        timeSinceSlowdown++;
                    
                    // Speed falls by 0.5 per frame but not below 2; starting from 24, 19 frames
                    // bring it to 14.5.
                    if (speed > 2)
                        speed -= 0.5f;
                    
                    if (!stopping)
                    {
                        stopping = true;

                        foreach (var after in afterImages)
                        {
                            var fd = after.MustGetAnimator<FadeOutAndDestroy>();
                            fd.active = true;
                        }
                    }
                }

                if (timeSinceSlowdown > 0)
                    timeSinceSlowdown++;

                // Any of three conditions ends the grapple: the end is within 12 pixels of its
                // target, a blocked move or a dropping grapple point set destroyIt, or the
                // slowdown timer ran out.
                if (distance <= 12 || destroyIt || timeSinceSlowdown >= 20)
                {
                    //Destroy ourselves
                    {
                        // Only the grapple the gunner still tracks resets the hero's state. An
                        // older web that a newer shot replaced just destroys itself without
                        // touching the new grapple's flags.
                        if (twigMove.currentWebGrapple == this)
                        {
                            level.heroMove.IsGrappling = false;
                            // After the grapple ends, mouse players get a one-frame flashing delay
                            // and others get 60 frames.
                            if (Input.mouseControl)
                            {
                                level.heroMove.flashingDelay = 1;
                            } 
                            else
                            {
                                level.heroMove.flashingDelay = 60;
                            }
                            twigMove.currentWebGrapple = null;
                        }


                        Destroy();
                    }

                }
                {
                    // This still runs on the frame the web is destroyed. The web sprite is turned
                    // from its end toward anchorPos and its width set to their distance. The
                    // source width is set too, and since the texture repeats, the web tiles
                    // instead of stretching.
                    var web_angle = Geometry.PointDirection(self.Pos, anchorPos);
                    var web_dist = (int)Geometry.PointDistance(self.Pos, anchorPos);
                    {
                        self.angle = web_angle;
                        self.SetDestinationRectWidth(web_dist);
                        self.TexRenderer.SetSourceRectWidth(web_dist);
                        // Saved last so the next Update's displacement covers everything the hero
                        // did in between.
                        lastHero = level.hero.Position;
                    }
                }
            }
            /// <summary>
            /// The shake, sound, camera unlock and afterimage removal run only while the sprite is
            /// not yet marked for deletion, so repeated calls perform them once. The sprite itself
            /// is destroyed on every call.
            /// </summary>
            public void Destroy()
            {
                if (!self.ShouldDelete())
                {
                    twigMove.shakeMove.SetShake(0, 3);
                    AudioManager.PlaySound("GrappleEnd", "click");

                    if (lockCamera)
                    {
                        level.cam.lockX = false;
                        level.cam.lockY = false;
                    }

                    foreach (var img in afterImages)
                    {
                        img.destroy();
                    }
                }

                self.destroy();
            }
        }

        private const string BulletTexture = "alphonseBullet_strip4";
        /// <summary>
        /// About the sine of 45 degrees. The sine of the aim angle is compared against it to pick
        /// top, middle or bottom poses; top and bottom each cover 90 degrees of aim and middle
        /// covers the rest.
        /// </summary>
        private const float TurnThreshold = 0.707106f;

        public PickUpNPC pickUpNPC;
        /// <summary>
        /// Spatial index of every ITwigGrapplePoint sprite in the level, filled by
        /// LoadAdditionalContent and queried by the grapple probe.
        /// </summary>
        private readonly BucketSpriteSearcherImpl grapplePointSearcher;
        private readonly TextureSpriteAnimator anims;
        private readonly PlatformMovement playerMovement;
        private readonly Gravity gravity;
        /// <summary>
        /// Live web bullets. Deleted ones are pruned each carried frame, and a new shot is allowed
        /// only while fewer than 3 remain.
        /// </summary>
        private readonly List<TwigWebBullet> webBullets;
        /// <summary>
        /// Areas where hits on tiles or obstacles count as NonStickySurface; gathered in
        /// LoadAdditionalContent.
        /// </summary>
        private readonly List<Area> nonWebbableWallAreas;
        private readonly TextureSprite sprArm;
        private readonly TextureSprite sprArmBack;
        private readonly TextureSpriteAnimator armAnimations;
        private readonly TextureSpriteAnimator armBackAnimations;
        private readonly TwigReticule reticule;

        private TextureSprite sprWeb;
        private TextureSprite sprWebBullet;
        private TextureSprite sprWebGrapple;
        /// <summary>
        /// Driver of the web anchor created for pickups and robbable enemies; IsGrapplingItem tests
        /// whether it is set.
        /// </summary>
        private TwigWebAnchor movementWebBullet;
        private ShakerMovement shakeMove;

        /// <summary>
        /// Aim angle from the end of the previous Update, compared each frame to detect aim
        /// changes.
        /// </summary>
        private float lastAimAngle;
        /// <summary>
        /// Angle used for the next shot and for GrappleStartPoint. It is updated from the aim when
        /// the aim changes and on release, and UseWebGrapple redirects it toward the actual hit.
        /// </summary>
        private float shotAngle;
        private Mood mood;

        /// <summary>
        /// Frames until the next tear while Crying; laughDelay below holds the frames left of the
        /// laugh loop.
        /// </summary>
        private int tearDelay;
        private int laughDelay;


        /// <summary>
        /// Set by UseWebGrapple and cleared by the active GrappleWebMovement when it ends;
        /// IsGrappling and StopGrapple read it.
        /// </summary>
        public GrappleWebMovement currentWebGrapple
        {
            get => m_currentWebGrapple;
            set => m_currentWebGrapple = value;
        }

        /// <summary>
        /// Charge level at or below which releasing the input grapples instead of shooting.
        /// chargeFactor starts at 1 and drops 0.01 per held frame, so about 20 frames of holding
        /// are needed.
        /// </summary>
        private const float GrappleThreshold = 0.8f;
        private const int MaxWebDistance = 480;
        /// <summary>
        /// Range of the grapple probe in pixels: 40 coarse steps of 16.
        /// </summary>
        private const int MaxGrappleDistance = 640;

        /// <summary>
        /// Frames of white flash left. While it is still above zero after being decremented, the
        /// solid-color shaders on body and arms are enabled.
        /// </summary>
        private int flashDelay;
        private string currentWebTooltip = "web";
        private float chargeFactor = 1f;
        public bool isUsingCustomFallAnimation = false;
        /// <summary>
        /// Cleared in the constructor for two levels, matched by name prefix, so grappling there
        /// does not lock the camera.
        /// </summary>
        private readonly bool lockCameraWhenGrappling = true;
        private GrappleWebMovement m_currentWebGrapple;

        /// <summary>
        /// Sets up the two arm sprites as gunner parts with their own frame animators, and a solid
        /// white shader on body and arms for the charge flash. It also builds the grapple point
        /// index over the map size, the reticule and the shaker. The body animator is taken from
        /// the sprite and left inactive, because Update drives its frames by hand while the NPC is
        /// carried.
        /// </summary>
        public GunnerSpiderguyMovement(SpriteHandler spriteHandler, Gravity gravity, TextureSpriteAnimator animations, PlatformMovement playerMove, PickUpNPC npcMov, SpriteList currentLayer, TextureSprite self) :
            base(spriteHandler, gravity, animations)
        {
            this.self = self;
            this.gravity = gravity;

            _spriteHandler.AddCustomTexture(BulletTexture);
            _spriteHandler.AddCustomTexture(@"Characters\Twig\web_128x8");

            playerMovement = playerMove;
            pickUpNPC = npcMov;

            active = true;
            movementType = "GunnerMovement";
            shotAngle = 0;

            sprArm = TextureSprite.CreateSprite(level, @"Characters\Twig\armFront_76x68_strip6", 76, 68, self.X, self.Y, currentLayer, true);
            sprArm.origin = new Vector2(14, 22);
            pickUpNPC.AddGunnerPart(sprArm);

            sprArmBack = TextureSprite.CreateSprite(level, @"Characters\Twig\armBack_76x68_strip6", 76, 68, self.X, self.Y, currentLayer, true);
            sprArmBack.SetNewTexture(@"Characters\Twig\",76, 68, "armBack_76x68_strip6", "armBackMiss_strip6");
            sprArmBack.origin = new Vector2(7, 31);
            pickUpNPC.AddGunnerPart(sprArmBack);

            self.addLinkedSprite(sprArm);
            self.addLinkedSprite(sprArmBack);

            armAnimations = new TextureSpriteAnimator(level, sprArm, 1);
            armAnimations.setAnimationDetails(0, 6, 0, 0, 0.12f);
            armAnimations.active = false;
            sprArm.AddAnimator(armAnimations);

            armBackAnimations = new TextureSpriteAnimator(level, sprArmBack, 2);
            armBackAnimations.active = false;
            armBackAnimations.setAnimationDetails(0, 6, 0, 0, 0.12f, "normal");
            armBackAnimations.setAnimationDetails(1, 6, 0, 0, 0.12f, "miss");
            sprArmBack.AddAnimator(armBackAnimations);

            anims = self.MustGetAnimator<TextureSpriteAnimator>();
            anims.active = false;
            self.TalkOffMap = false;

            var mapSize = GameInfo.mapSize.AsPoint();
            // Buckets of 400x400 pixels over the whole map.
            grapplePointSearcher = new BucketSpriteSearcherImpl(level, self, new List<Sprite>(), 400, 400, mapSize.X, mapSize.Y);

            var chargeEffect = TextureSprite.CreateSprite(level, "sprChargeEffect_Alphonse_64x64", 64, 64, self.X, self.Y, level.spriteLayer, true);
            chargeEffect.setOriginMiddle();
            chargeEffect.Alpha = 0;

            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            sprArm.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            sprArmBack.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);

            self.SpriteRenderer.shader.LoadEffect();
            sprArm.SpriteRenderer.shader.LoadEffect();
            sprArmBack.SpriteRenderer.shader.LoadEffect();

            if (level.fileName.StartsWith("DungeonPirate_RastaBattle") ||
                level.fileName.StartsWith("DungeonPirate_Captain"))
            {
                lockCameraWhenGrappling = false;
            }

            // Origin used while the NPC is carried; the original origin and collision box are kept
            // on the PickUpNPC.
            pickUpNPC.PickupOrigin = new Vector2(66, 80);
            pickUpNPC.OrigOrigin = self.origin;
            pickUpNPC.OrigCollisionDefinition = self.collisionDefinition;

            webBullets = new List<TwigWebBullet>();
            nonWebbableWallAreas = new List<Area>();

            reticule = new TwigReticule(level, self, this);
            self.AddAnimator(reticule);

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            // Updated offscreen so charging, grappling and landing keep running when the NPC
            // leaves the view.
            self.UpdateOffscreen = true;
        }

        /// <summary>
        /// Must run after the level's interactors exist. It copies every grapple point sprite into
        /// grapplePointSearcher and every excluded area into nonWebbableWallAreas, and the probe
        /// and CheckCollision depend on both.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var grappleSprites = level.Interactors.Are<ITwigGrapplePoint>().Select(p => p.self);
            
            foreach (var sprite in grappleSprites)
            {
                grapplePointSearcher.AddSprite(sprite);
            }

            var excluders = level.Interactors.Are<ITwigWebbableExcluder>();
            foreach (var excluder in excluders)
            {
                foreach (var area in excluder.GetExcludedRects())
                {
                    nonWebbableWallAreas.Add(area);
                }
            }
        }

        /// <summary>
        /// Ends the grapple only while it still carries the hero; DestroyGrapple detaches any
        /// current grapple.
        /// </summary>
        public void StopGrapple()
        {
            if (currentWebGrapple != null)
            {
                if (currentWebGrapple.currentlyCarryingHero)
                    currentWebGrapple.DetachFromHero();
            }
        }
        
        public bool IsGrapplingItem => movementWebBullet != null;

        /// <summary>
        /// Requires a web anchor, as checked by IsGrapplingItem; the anchor is not null-checked
        /// here.
        /// </summary>
        public void ReleaseGrapplingItem()
        {
            movementWebBullet.ReleasePulling();
        }

        /// <summary>
        /// True only while a grapple exists and still carries the hero, so a detached web that is
        /// still referenced does not count.
        /// </summary>
        public bool IsGrappling => currentWebGrapple != null && currentWebGrapple.currentlyCarryingHero;

        private bool HasWeb => sprWeb != null;

        /// <summary>
        /// Start of every grapple probe: 16 pixels from the front arm along shotAngle, with each
        /// offset truncated to whole pixels. For shotAngle 0 it is (sprArm.X + 16, sprArm.Y).
        /// </summary>
        private Vector2 GrappleStartPoint => new Vector2(sprArm.X + (int)(16d * Math.Cos(shotAngle)), sprArm.Y + (int)(16d * Math.Sin(shotAngle)));

        public void SetGrappleTooltip()
        {
            currentWebTooltip = "grapple(hold)";
        }

        public void SetWebTooltip()
        {
            currentWebTooltip = "web";
        }

        /// <summary>
        /// Matches case-insensitively; unknown strings leave the mood unchanged. Crying schedules
        /// the first tear 15 frames later.
        /// </summary>
        public void SetMood(string md)
        {
            switch (md.ToLowerInvariant())
            {
                case "normal":
                    mood = Mood.Normal;
                    break;
                case "dejected":
                    mood = Mood.Dejected;
                    break;
                case "worried":
                    mood = Mood.Worried;
                    break;
                case "crying":
                    mood = Mood.Crying;
                    tearDelay = 15;
                    break;
            }
        }

        /// <summary>
        /// Laughs only while the sprite is inside the view. The loop runs 60 frames, after which
        /// Update switches to the end animation if the loop is still playing.
        /// </summary>
        public void PlayLaughAnim()
        {
            if (!self.IsInsideView(level)) return;
            anims.setAnimation("laughLoop");
            laughDelay = 60;
            AudioManager.PlaySound("GunnerSpiderguyLaugh", "sndSpiderguyLaugh");
        }

        public override void PlayWalkingAnimation()
        {
            base.PlayWalkingAnimation();
            anims.PlayAnimation("running");
        }

        /// <summary>
        /// Normal uses animation index 4; each other mood has its own named idle.
        /// </summary>
        public override void RestoreAnimation()
        {
            base.RestoreAnimation();
            switch (mood)
            {
                case Mood.Normal:
                    anims.setAnimation(4);
                    break;
                case Mood.Dejected:
                    anims.setAnimation("dejected");
                    break;
                case Mood.Worried:
                    anims.setAnimation("worried");
                    break;
                case Mood.Crying:
                    anims.setAnimation("sad");
                    break;
            }
        }
        
        /// <summary>
        /// Everything runs only when the parent is a TextureSprite and this movement is active,
        /// except the flash countdown and the lastAimAngle update at the end, which run every
        /// frame.
        /// </summary>
        public override void Update(Sprite parent)
        {
            var s = parent as TextureSprite;
            if (s != null && active)
            {
                if (laughDelay > 0)
                {
                    laughDelay--;
                    if (laughDelay <= 0 && anims.AnimationPlaying == "laughLoop")
                    {
                        anims.setAnimation("laughLoopEnd");
                    }
                }

                if (mood == Mood.Crying)
                {
                    tearDelay--;
                    if (tearDelay <= 0)
                    {
                        // A tear falls from 70 pixels above the sprite, at one of two horizontal
                        // offsets picked by a coin flip; a flipped sprite uses a different pair of
                        // offsets.
                        var sx = self.X - 4;
                        if (Utility.Randomize(100) < 50)
                        {
                            sx = self.X + 6;
                        }

                        if (self.IsFlipped)
                        {
                            sx = self.X;
                            if (Utility.Randomize(100) < 50)
                            {
                                sx = self.X - 7;
                            }
                        }

                        var water = TextureSprite.CreateSprite(level, "whitePixel", 1, 1, sx, self.Y - 70, self.Layer);
                        water.zOrder = self.zOrder + 1;
                        water.setOriginMiddle();
                        water.AddAnimator(new WaterDropPixel(level, water, self.Y - 25));
                        // The next tear comes after 180 frames plus Utility.Randomize(60).
                        tearDelay = 180 + Utility.Randomize(60);

                    }
                }

                // Carried branch: aiming, posing, tooltips, bullet pruning and charge input.
                if (pickUpNPC.IsPickedUp && pickUpNPC.active)
                {
                    var input = Input.State;

                    // The stick counts as aiming when its squared length exceeds 0.6, a length of
                    // about 0.77.
                    var aimedWithStick = input.RightThumbstick.X * input.RightThumbstick.X + input.RightThumbstick.Y * input.RightThumbstick.Y > 0.6;
                    var sinAngle = (float)Math.Sin(pickUpNPC.AimAngle);
                    // Exact float comparison with last frame's aim, so any change at all counts.
                    var anyAngleChange = pickUpNPC.AimAngle != lastAimAngle;

                    // Tooltips are set again every carried frame for the current control scheme,
                    // mouse buttons or triggers.
                    if (Input.mouseControl)
                    {
                        level.guiUpdater.SetTooltipRight("throw", "mouseRight");
                        level.guiUpdater.SetTooltipLeftTop("grapple-(hold)", "mouseLeft");
                        level.guiUpdater.SetTooltipLeft("web", "mouseLeft");
                    }
                    else
                    {
                        level.guiUpdater.SetTooltipRight("web", "RT", "", false, false, false);
                        level.guiUpdater.SetTooltipRightTop("grapple-(hold)", "RT", "", false, false, false);
                        level.guiUpdater.SetTooltipLeft("throw", "LT", "", false, false, false);
                    }

                    // With the mouse, a strong stick or a changed aim, the pose follows the aim.
                    // shotAngle follows only when the aim changed, so a shot uses the last angle
                    // aimed at.
                    if (Input.mouseControl || aimedWithStick || anyAngleChange)
                    {
                        if (anyAngleChange)
                            shotAngle = pickUpNPC.AimAngle;

                        if (anims.AnimationFinished || (!anims.active))
                        {
                            SetAimAnimation(sinAngle);
                            anims.CurrentFrame = 0;
                            anims.active = false;
                        }

                        // An aim in the right half, between -π/2 and π/2, faces right and uses the
                        // aim angle directly. Otherwise the sprite is flipped and π is added so
                        // the flipped arm art points the same way; aiming at π gives an arm angle
                        // of 2π with the sprite flipped.
                        if (pickUpNPC.AimAngle < Math.PI / 2.0 && pickUpNPC.AimAngle > -Math.PI / 2.0)
                        {
                            parent.flipped = SpriteEffects.None;
                            sprArm.angle = pickUpNPC.AimAngle;
                            sprArmBack.angle = pickUpNPC.AimAngle;
                        }
                        else
                        {
                            parent.flipped = SpriteEffects.FlipHorizontally;
                            sprArm.angle = pickUpNPC.AimAngle + (float)Math.PI;
                            sprArmBack.angle = pickUpNPC.AimAngle + (float)Math.PI;
                        }

                        // Indexes 10 to 12 are the aim poses and 14 to 16 the miss poses. If none
                        // of them is playing, an aim pose is forced from frame 0.
                        if (!anims.IsAnimationPlaying(10, 11, 12, 14, 15, 16))
                        {
                            anims.active = false;
                            anims.CurrentFrame = 0;
                            SetAimAnimation(sinAngle);
                        }
                    }
                    else if (anyAngleChange)
                    {
                        SetAimAnimation(sinAngle);
                    }
                    else
                    {
                        if (!anims.IsAnimationPlaying(10, 11, 12, 14, 15, 16))
                            SetAimAnimation(sinAngle);
                    }
                    
                    // The back arm shows its miss animation only while a body miss pose is still
                    // playing. Both arms then copy the body's current frame so all three stay in
                    // sync.
                    if (anims.IsAnimationPlaying(14, 15, 16) && !anims.AnimationFinished)
                    {
                        armBackAnimations.setAnimation(1, true);
                    }
                    else
                    {
                        armBackAnimations.setAnimation(0, true);
                    }
                    
                    armAnimations.setAnimation(0, true);
                    armAnimations.CurrentFrame = anims.CurrentFrame;
                    armBackAnimations.CurrentFrame = anims.CurrentFrame;

                    // Arm anchor offsets: off is -10 along the direction perpendicular to the body
                    // angle, and hoff is 5 along the body angle with its sign set by facing.
                    var hintz = self.IsFlipped ? 5 : -5;
                    var off = Geometry.ToVector(-10, self.angle + (float)Rad.PiOverTwo);
                    var hoff = Geometry.ToVector(hintz, self.angle);

                    // move the arms with the player, and update depth
                    sprArm.flipped = parent.flipped;
                    sprArm.SetPosition(self.Pos + off + hoff);
                    sprArm.zOrder = int.MaxValue;

                    sprArmBack.flipped = parent.flipped;
                    sprArmBack.SetPosition(self.Pos + off + hoff);
                    // Draw order while carried: front arm on top, body just below it, back arm
                    // below the body.
                    sprArmBack.zOrder = int.MaxValue - 2;

                    parent.zOrder = int.MaxValue - 1;
                    sprArm.Visible = parent.Visible;
                    sprArmBack.Visible = parent.Visible;

                    if (anims.AnimationFinished && anims.active)
                    {
                        // must reset frame right away
                        anims.CurrentFrame = 0;
                        anims.active = false;
                    }

                    // Deleted bullets are removed in place; i is stepped back so the element moved
                    // into slot i is checked as well.
                    for (var i = 0; i < webBullets.Count; i++)
                    {
                        var wb = webBullets[i];
                        if (wb.self.ShouldDelete())
                        {
                            webBullets.RemoveAt(i);
                            i--;
                        }
                    }

                    if (!playerMovement.InputDisabled)
                    {
                        // While fire is held, chargeFactor drops 0.01 per frame until it reaches
                        // 0. When it passes close to 0.8, about 20 frames in, the ready sound
                        // plays, a 7-frame flash starts and the reticule appears.
                        if ((input.X || input.RT) && chargeFactor > 0)
                        {
                            chargeFactor -= 0.01f;
                            if (Utility.IsCloseTo(chargeFactor, 0.8f))
                            {
                                AudioManager.PlaySound("GunnerSpiderguyChargeWeb", "readyWeb");

                                flashDelay = 7;
                                reticule.Show();
                            }
                        }

                        // Release decides the action: hide the reticule, take the current aim,
                        // then grapple if charged to GrappleThreshold. Otherwise it shoots if
                        // fewer than 3 web bullets remain, or plays a miss. Charge sounds stop and
                        // chargeFactor resets to 1 whatever happened.
                        if (input.XReleased || input.RTReleased)
                        {
                            reticule.Hide();
                            shotAngle = pickUpNPC.AimAngle;

                            if (chargeFactor <= GrappleThreshold)
                            {
                                UseWebGrapple();
                            }
                            else
                            {
                                var canWeb = webBullets.Count < 3;
                                if (canWeb)
                                {
                                    ShootBullet();
                                }
                                else
                                {
                                    SetMissAnimation();
                                    anims.active = true;
                                    AudioManager.PlaySoundPitched("GunnerSpiderguyGrappleFail1", "twigPull", 0.25f + Utility.Randomize(0.1f));
                                
                                }
                            }
                            AudioManager.stopSound("sndGunCharge02");
                            AudioManager.stopSound("sndBulletChargeLoop");
                            chargeFactor = 1;
                        }
                    }
                    else
                    {
                        // While input is disabled the reticule is hidden, and chargeFactor keeps
                        // its value until the next release.
                        reticule.Hide();
                    }

                }
                else
                {
                    // When not carried, any web anchor and grapple are torn down and the reticule
                    // hidden each frame. The body is drawn behind other sprites and the arms are
                    // hidden.
                    if (HasWeb) DestroyWeb();
                    DestroyGrapple();
                    reticule.Hide();

                    self.zOrder = -1;
                    sprArm.Visible = false;
                    sprArmBack.Visible = false;

                    anims.active = true;

                    // Outside a throw, while gravity.collision[3] is false, the fall animation is
                    // chosen by the sign of gravity.force and the mood, unless
                    // isUsingCustomFallAnimation is set. Once it is true, a fall animation still
                    // playing is swapped for the mood's idle or for animation 0.
                    if (!pickUpNPC.isBeingThrown)
                    {
                        if (!gravity.collision[3])
                        {
                            if (!isUsingCustomFallAnimation)
                            {
                                if (gravity.force > 0)
                                {
                                    if (mood == Mood.Dejected ||
                                        mood == Mood.Worried)
                                    {
                                        anims.setAnimation("dejectedDown");
                                    }
                                    else
                                    {
                                        anims.setAnimation("jumpDown");
                                    }
                                }
                                else
                                {
                                    if (mood == Mood.Dejected ||
                                        mood == Mood.Worried)
                                    {
                                        anims.setAnimation("dejectedUp");
                                    }
                                    else
                                    {
                                        anims.setAnimation("jumpUp");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (mood == Mood.Dejected)
                            {
                                if (anims.AnimationPlaying == "dejectedDown")
                                {
                                    anims.setAnimation("dejected", true);
                                }
                            }
                            else if (mood == Mood.Worried)
                            {
                                if (anims.AnimationPlaying == "dejectedDown")
                                {
                                    anims.setAnimation("worried", true);
                                }
                            }
                            else if (anims.AnimationPlaying == "jumpDown" || anims.AnimationPlaying == "jumpUp")
                            {
                                anims.setAnimation(0, true);
                            }
                        }
                    }
                    else
                    {
                        // During a throw, the thrown-up or falling animation plays until
                        // CheckBottom reports contact. That first frame stops horizontal velocity,
                        // plays the landing animation, ends the throw, plays a sound and spawns
                        // dust.
                        if (!gravity.CheckBottom())
                        {
                            var isUp = gravity.force < 0;
                            if (!isUsingCustomFallAnimation)
                            {
                                anims.PlayAnimation(isUp ? "thrownUp" : "thrownFalling");
                            }
                        }
                        else
                        {
                            pickUpNPC.velocityX = 0;
                            anims.PlayAnimation("thrownLand");
                            pickUpNPC.isBeingThrown = false;
                            AudioManager.PlaySound("GunnerSpiderguyThrownLand", "jumpHard");

                            level.effects.CreateLandingDust(self.X, self.Y - 12, self.Layer);
                        }

                    }

                }
                // While carried, the carried origin is applied and the action point is placed 40
                // pixels from the body along the arm angle, with π added when the arm is not
                // flipped.
                if (pickUpNPC.IsPickedUp && pickUpNPC.active)
                {
                    self.origin = pickUpNPC.PickupOrigin;

                    var itemangle = sprArm.IsFlipped ? sprArm.angle : sprArm.angle + (float)Rad.Pi;
                    var ac = 40;
                    var thrownPoint = Geometry.ToVector(ac, itemangle);

                    pickUpNPC.SetActionPoint(self.Pos + thrownPoint);
                    sprArmBack.zOrder = self.zOrder - 1;
                }
            }

            // Runs even when inactive. Starting from 7, the effect is on for the six frames in
            // which the decremented delay is still above zero.
            if (flashDelay > 0)
            {
                flashDelay--;
                self.TexRenderer.SetUseEffect(flashDelay > 0);
                sprArm.TexRenderer.SetUseEffect(flashDelay > 0);
                sprArmBack.TexRenderer.SetUseEffect(flashDelay > 0);
            }

            // Stored for the anyAngleChange test on the next frame.
            lastAimAngle = pickUpNPC.AimAngle;
        }

        /// <summary>
        /// Starts a hop that uses the throw path in Update: isBeingThrown makes Update play thrown
        /// animations and handle landing, with hspeed as horizontal velocity and vspeed as the
        /// gravity force.
        /// </summary>
        public void Jump(float hspeed, float vspeed)
        {
            gravity.active = true;
            self.angle = 0;
            self.offsetX = 0;
            self.offsetY = 0;
            pickUpNPC.velocityX = hspeed;
            AudioManager.PlaySound("GunnerSpiderguyJump", "click");
            pickUpNPC.isBeingThrown = true;
            gravity.force = vspeed;
            level.effects.CreateLandingDust(self.X, self.Y - 12, self.Layer);
        }

        /// <summary>
        /// Teleports the gunner out and starts a 0.12 gunner cooldown only when the level flags
        /// contain the completed-dungeon key; otherwise it does nothing.
        /// </summary>
        public override void TeleportOutOfDanger()
        {
            var isDungeonIncomplete = !level.Flags.ContainsKey("DungeonVellie/completedDungeon");
            if (!isDungeonIncomplete)
            {
                pickUpNPC.TeleportOutGunner(self);
                level.guiUpdater.StartGunnerCooldown(0.12f);
            }
        }

        /// <summary>
        /// Precondition: sprWeb is set, which Update checks through HasWeb. Hides the web, lets the
        /// anchor destroy its webs and forgets both sprites.
        /// </summary>
        private void DestroyWeb()
        {
            sprWeb.Visible = false;
            if (movementWebBullet != null)
                movementWebBullet.DestroyWebs();
            sprWeb = null;
            sprWebBullet = null;
        }

        /// <summary>
        /// Fires the real grapple on release. A web sprite and a hidden collision sprite are
        /// created at GrappleStartPoint, and the shared probe runs along the aim. The result type
        /// decides what follows: attach and pull the hero, web a pickup, or rob an enemy. On a miss
        /// it grapples to the reticule target if GrappleAnywhere is unlocked, and otherwise plays a
        /// miss.
        /// </summary>
        private void UseWebGrapple()
        {
            var webStartPos = GrappleStartPoint;
            
            AudioManager.PlaySound("GunnerSpiderguyUseWebGrapple", "sndWebshotFast");
            sprWebGrapple = TextureSprite.CreateSprite(level, @"Characters\Twig\web_128x8", 128, 8, (int)webStartPos.X, (int)webStartPos.Y, level.spriteLayer, true);
            // The origin sits at the left middle of the 8-pixel-tall strip, so the web extends
            // from the start point along its angle; Repeat lets GrappleWebMovement tile it to any
            // width.
            sprWebGrapple.origin = new Vector2(0, 4);
            sprWebGrapple.TexRenderer.Repeat = true;
            sprWebGrapple.angle = shotAngle;

            var collisionSprite = TextureSprite.CreateSprite(level, "sprite", 32, 32, (int)webStartPos.X, (int)webStartPos.Y, level.spriteLayer, true);
            collisionSprite.setOriginMiddle();
            collisionSprite.UpdateOffscreen = true;
            collisionSprite.Visible = false;
            collisionSprite.SetCollisionDefinition(-8, -8, 16, 16);

            GrappleResult result = GrapplePointFrom(webStartPos, new Rad(pickUpNPC.AimAngle), collisionSprite);
            
            switch (result.collisionType)
            {
                case GrappleCollision.Tiles:
                case GrappleCollision.Obstacles:
                case GrappleCollision.GrapplePoint:
                case GrappleCollision.Free:
                    // CheckCollision passes a position for each of these types; the anchor and the
                    // end are the same point.
                    Vector2 pos = result.pos.Value;
                    Vector2 anchorPos = pos;

                    collisionSprite.SetPosition(pos);
                    // shotAngle is pointed at the actual attach point, which for a grapple point
                    // can differ from the aim line.
                    shotAngle = (float)Rad.Direction(webStartPos, pos);

                    // Any previous grapple is detached before the new one is stored, so only one
                    // GrappleWebMovement carries the hero.
                    DestroyGrapple();

                    level.heroMove.IsGrappling = true;
                    currentWebGrapple = new GrappleWebMovement(level, sprWebGrapple, pos, anchorPos, this, lockCameraWhenGrappling);
                    currentWebGrapple.grappleMovement = result.grapplePoint;
                    sprWebGrapple.AddAnimator(currentWebGrapple);
                    collisionSprite.destroy();

                    level.TooltipCheck("grapple(hold)");
                    AudioManager.PlaySound("TwigHooked", "twigShotHit");

                    {
                        var dust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        if (dust != null)
                        {
                            if (self.IsFlipped)
                            {
                                dust.angle = Geometry.Rad(90);
                            }
                            else
                            {
                                dust.angle = Geometry.Rad(270);
                            }
                        }
                    }

                    level.cam.SetWildShake(8, 0.5f, 3);
                    AudioManager.PlaySound("TwigSwishAttack", "chaintimer01");
                    break;
                // For pickups and enemies the hero is not pulled. A TwigWebAnchor pulls the item
                // instead, the grapple web sprite is discarded, and hero teleporting is turned
                // off.
                case GrappleCollision.PickupItem:
                    AudioManager.PlaySound("GunnerSpiderguyPickupItem", "sndWebshotFast");
                    CreateWebAnchor(webStartPos);
                    movementWebBullet.Pickup(result.pickupItem.Value);
                    level.heroMove.canTeleport = false;

                    collisionSprite.destroy();
                    sprWebGrapple.Visible = false;
                    sprWebGrapple.destroy();

                    AudioManager.PlaySound("TwigHooked", "twigShotHit");
                    break;
                case GrappleCollision.Enemy:
                    // TwigSteal may yield no item; then only the sounds play and the temporary
                    // sprites are removed.
                    var item = result.enemy.Value.TwigSteal();
                    if (item != null)
                    {
                        AudioManager.PlaySound("GunnerSpiderguyPickupEnemy", "sndWebshotFast");
                        CreateWebAnchor(webStartPos);
                        movementWebBullet.Pickup(item);
                        level.heroMove.canTeleport = false;
                    }

                    collisionSprite.destroy();
                    sprWebGrapple.Visible = false;
                    sprWebGrapple.destroy();
                    AudioManager.PlaySound("TwigHooked", "twigShotHit");
                    break;
                case GrappleCollision.NonStickySurface:
                case GrappleCollision.None:
                {
                    // With the GrappleAnywhere unlock, a miss grapples to the reticule's last
                    // target position. result.grapplePoint is empty here, so no grapple point
                    // action runs.
                    if (level.Unlocks.GrappleAnywhere)
                    {
                        var targetPos = reticule.GetTargetPos();
                        var targetAnchorPos = targetPos;

                        collisionSprite.SetPosition(targetPos);
                        shotAngle = (float)Rad.Direction(webStartPos, targetPos);

                        DestroyGrapple();

                        level.heroMove.IsGrappling = true;
                        currentWebGrapple = new GrappleWebMovement(level, sprWebGrapple, targetPos, targetAnchorPos, this, lockCameraWhenGrappling);
                        currentWebGrapple.grappleMovement = result.grapplePoint;
                        sprWebGrapple.AddAnimator(currentWebGrapple);
                        collisionSprite.destroy();
                    }
                    else
                    {
                        SetMissAnimation();
                        anims.active = true;
                        AudioManager.PlaySound("GunnerSpiderguyGrappleFail", "sndError");

                        collisionSprite.destroy();
                        sprWebGrapple.Visible = false;
                        sprWebGrapple.destroy();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the visible web strip and a hidden 32x32 sprite with a centred 16x16 collision
        /// box. The TwigWebAnchor on the hidden sprite drives both and is stored in
        /// movementWebBullet.
        /// </summary>
        private void CreateWebAnchor(Vector2 webPos)
        {
            sprWeb = TextureSprite.CreateSprite(level, @"Characters\Twig\web_128x8", 128, 8, webPos, level.spriteLayer);
            sprWeb.origin = new Vector2(0, 4);
            sprWeb.TexRenderer.Repeat = true;

            sprWebBullet = TextureSprite.CreateSprite(level, "sprite", 32, 32, sprWeb.X, sprWeb.Y, level.spriteLayer, true);
            sprWebBullet.setOriginMiddle();
            sprWebBullet.UpdateOffscreen = true;
            sprWebBullet.Visible = false;
            sprWebBullet.SetCollisionDefinition(-8, -8, 16, 16);

            movementWebBullet = new TwigWebAnchor(level, sprWebBullet, sprWeb, this, self);
            sprWebBullet.AddAnimator(movementWebBullet);
        }

        private void DestroyGrapple()
        {
            if (currentWebGrapple != null)
            {
                currentWebGrapple.DetachFromHero();
            }
        }

        /// <summary>
        /// Marches a collider from startPos along angle in 16-pixel steps up to MaxGrappleDistance,
        /// then refines the first hit with 1-pixel steps. Candidates are gathered once from a
        /// rectangle covering the collider swept along the full range, so CheckCollision tests only
        /// nearby sprites. It also records where the path leaves the camera view so callers can aim
        /// the preview there.
        /// </summary>
        private GrappleResult GrapplePointFrom(Vector2 startPos, Rad angle, TextureSprite collider)
        {
            var pos = startPos;
            var distance = 0;
            var directionForCollider = Geometry.ToVector(MaxGrappleDistance, angle);
            
            var shift = Geometry.ToVector(16f, angle);
            var fine = Geometry.ToVector(1f, angle);
            // Example: a 16x16 box at (92, 92) aimed straight left gives the vector (-640, 0) and
            // the rectangle (-548, 92, 656, 16).
            var bounding = GetBoundingRect(collider.collisionRect, directionForCollider);
            var obstaclesCloseBy = level.col.GetObstacles(bounding);
            var grapplePointsCloseBy = grapplePointSearcher.GetCloseSprites(bounding);
            var pickupsCloseBy = level.pickupSearcher.GetCloseSprites(bounding);
            var enemiesCloseBy = level.enemySearcher.GetCloseSprites(bounding);
            var viewRect = level.cam.ViewRect;
            var viewRectIntersectPosFarAway = Vector2.Zero;
            var screenPosCalculated = false;

            for (; distance < MaxGrappleDistance; distance += 16)
            {
                var pp = (pos + shift).AsPoint();
                // Computed once, the first time the next coarse point lies outside the view. A
                // 1-pixel walk finds the first point outside the view, then one 16-pixel step is
                // taken back.
                if (!screenPosCalculated && !viewRect.Contains(pp))
                {
                    // once the grapple has gone outside of view,
                    // create a position far far away at the point in which
                    // if the player were to have grappled, it would end
                    // outside of the view
                    var v = pos;
                    v += fine;
                    while (viewRect.Contains(v.AsPoint()))
                    {
                        v += fine;
                    }

                    screenPosCalculated = true;
                    v -= shift;
                    viewRectIntersectPosFarAway = v;
                }

                pos += shift;
                collider.SetPosition(pos);
                var result = CheckCollision(startPos, collider, pos, grapplePointsCloseBy,
                                                     obstaclesCloseBy, pickupsCloseBy, enemiesCloseBy).collisionType;
                // A coarse hit backs up one step and retests each of the next 16 pixels, returning
                // the first pixel that hits. Example from (100, 100) aiming right with tiles from
                // x = 150: coarse points 116, 132 and 148 miss and 164 hits, so the fine pass
                // tests 149, then 150, and returns Tiles at x = 150.
                if (result != GrappleCollision.None)
                {
                    // give back some distance, some accuracy lost :(
                    pos -= shift;
                    distance = 0;

                    for (; distance < 16; distance++)
                    {
                        pos += fine;
                        collider.SetPosition(pos);
                        GrappleResult checkDone = CheckCollision(startPos, collider, pos, grapplePointsCloseBy,
                                                                          obstaclesCloseBy, pickupsCloseBy, enemiesCloseBy);
                        if (checkDone.collisionType != GrappleCollision.None)
                        {
                            // The screen edge is attached only if it was found before the hit.
                            if (screenPosCalculated)
                            {
                                checkDone.screenEdge = viewRectIntersectPosFarAway;
                            }

                            return checkDone;
                        }
                    }
                }
            }

            // No hit within range gives None, carrying the screen edge if the path left the view.
            var grappleResult = new GrappleResult(GrappleCollision.None);
            if (screenPosCalculated)
            {
                grappleResult.screenEdge = viewRectIntersectPosFarAway;
            }
            return grappleResult;
        }

        /// <summary>
        /// Attach point of a result. GrapplePoint asks the point for its own position and falls
        /// back to the probe position; None has no position.
        /// </summary>
        private Option<Vector2> PositionFrom(GrappleResult result)
        {
            switch (result.collisionType)
            {
                case GrappleCollision.NonStickySurface:
                case GrappleCollision.Tiles:
                case GrappleCollision.Obstacles:
                case GrappleCollision.PickupItem:
                case GrappleCollision.Enemy:
                case GrappleCollision.Free:
                    return result.pos.Value;
                case GrappleCollision.GrapplePoint:
                    var grapplePoint = result.grapplePoint;
                    if (grapplePoint.HasValue)
                    {
                        var it = grapplePoint.Value;
                        return it.GetGrapplePoint().OrElse(result.pos.Value);
                    }
                    break;
                case GrappleCollision.None:
                    return Option<Vector2>.None;
            }

            return Option<Vector2>.None;
        }

        /// <summary>
        /// True when the point lies in any excluded area, found by a linear scan of
        /// nonWebbableWallAreas.
        /// </summary>
        private bool IsExcludedArea(Vector2 pos)
        {
            foreach (var r in nonWebbableWallAreas)
            {
                if (r.Contains(pos.X, pos.Y))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The order sets precedence when several things overlap the collider: grapple points,
        /// pickups and enemies win over terrain. A tile under the exact probe point is checked
        /// before obstacle sprites touching the collider box. Free applies only with
        /// GameInfo.GrappleFree and only outside the camera view.
        /// </summary>
        private GrappleResult CheckCollision(Vector2 startPos,
            Sprite collider,
            Vector2 pos,
            FastClearList<Sprite> grapplePoints,
            FastClearList<Sprite> obstacles,
            FastClearList<Sprite> pickupItems,
            FastClearList<Sprite> enemies)
        {
            var grapplePoint = GrapplePointIntersection(startPos, collider, grapplePoints);
            if (grapplePoint.HasValue)
            {
                var point = grapplePoint.Value;
                return new GrappleResult(GrappleCollision.GrapplePoint,
                    point.GetGrapplePoint().OrElse(pos),
                    point);
            }

            var pickup = PickupIntersection(collider, pickupItems);
            if (pickup.HasValue)
            {
                var item = pickup.Value;
                return new GrappleResult(GrappleCollision.PickupItem,
                    item.GrapplePoint.OrElse(pos),
                    pickupItem: pickup.Value);
            }

            // The enemy's own grapple point is used as the attach position.
            var enemy = EnemyIntersection(collider, enemies);
            if (enemy.HasValue)
            {
                var en = enemy.Value;
                return new GrappleResult(GrappleCollision.Enemy, en.GetGrapplePoint(), enemy: en);
            }

            if (level.col.IsObstacle((int)pos.X, (int)pos.Y))
            {
                if (IsExcludedArea(pos))
                {
                    return new GrappleResult(GrappleCollision.NonStickySurface, pos);
                }
                
                return new GrappleResult(GrappleCollision.Tiles, pos);
            }

            if (ObstacleIntersection(collider, obstacles))
            {    
                if (IsExcludedArea(pos))
                {
                    return new GrappleResult(GrappleCollision.NonStickySurface, pos);
                }

                return new GrappleResult(GrappleCollision.Obstacles, pos);
            }

            if (GameInfo.GrappleFree)
            {
                if (!level.cam.ViewRect.Contains(pos.AsPoint()))
                {
                    return new GrappleResult(GrappleCollision.Free, pos);
                }
            }

            return new GrappleResult(GrappleCollision.None);
        }

        /// <summary>
        /// Returns the first overlapping pickup that can be pulled, can be picked up or grappled,
        /// and is not already held; null when none qualifies.
        /// </summary>
        private Option<PickUpItem> PickupIntersection(Sprite collider, FastClearList<Sprite> pickups)
        {
            foreach (var p in pickups)
            {
                if (collider.CollidesWith(p))
                {
                    var pickupOption = p.TryGetAnimator<PickUpItem>();
                    if (pickupOption.HasValue)
                    {
                        var pickup = pickupOption.Value;
                        var testCond = pickup.CanPull &&
                                       (pickup.CanBePickedUp || pickup.CanBeGrappled);
                        if (testCond && !pickup.IsPickedUp)
                        {
                            return pickup;
                        }
                    }
                }
            }

            return (PickUpItem)null;
        }

        /// <summary>
        /// Returns the first overlapping enemy whose IRobbable reports CheckRobbable; null
        /// otherwise.
        /// </summary>
        private Option<IRobbable> EnemyIntersection(Sprite collider, FastClearList<Sprite> enemies)
        {
            foreach (var e in enemies)
            {
                if (collider.CollidesWith(e))
                {
                    var robbable = e.TryGetAnimator<IRobbable>();
                    if (robbable.HasValue && robbable.Value.CheckRobbable())
                    {
                        return robbable;
                    }
                }
            }

            return null;
        }

        private bool ObstacleIntersection(Sprite collider, FastClearList<Sprite> obstacles)
        {
            return Collisions.ObstacleSpriteAt(collider, obstacles);
        }

        /// <summary>
        /// Grapple points count only when more than 90 pixels from the start of the probe, so a
        /// point right beside the gunner cannot be grappled. The first ITwigGrapplePoint animator
        /// on an overlapping sprite is used.
        /// </summary>
        private Option<ITwigGrapplePoint> GrapplePointIntersection(Vector2 startPos, Sprite collider, FastClearList<Sprite> grapplePoints)
        {
            foreach (var p in grapplePoints)
            {
                if (p.CollidesWith(collider))
                {
                    foreach (var animator in p.SpriteAnimators)
                    {
                        var openable = animator as ITwigGrapplePoint;
                        if (openable != null)
                        {
                            if (Geometry.DistanceTo(startPos, p.Pos) > 90)
                                return new Option<ITwigGrapplePoint>(openable);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Grows r toward v so it also covers r moved by v. For a negative component the edge moves
        /// back and the size grows by the same amount; for a positive one only the size grows. r is
        /// a struct copy, so the caller's rectangle is unchanged.
        /// </summary>
        private Rectangle GetBoundingRect(Rectangle r, Vector2 v)
        {
            var vPoint = v.AsPoint();
            if (v.X < 0)
            {
                r.X += vPoint.X;
                r.Width -= vPoint.X;
            }
            else if (v.X > 0)
            {
                r.Width += vPoint.X;
            }

            if (vPoint.Y < 0)
            {
                r.Y += vPoint.Y;
                r.Height -= vPoint.Y;
            }
            else if (vPoint.Y > 0)
            {
                r.Height += vPoint.Y;
            }

            return r;
        }

        /// <summary>
        /// Fires a web bullet at shotAngle, plays the back arm's normal animation and starts the
        /// body's shot pose from frame 2.
        /// </summary>
        private void ShootBullet()
        {
            var target = sprArm.IsFlipped ? 1 : -1;

            CreateWebBulletSingleTweened(target);
            level.TooltipCheck("web");
            armBackAnimations.PlayAnimation(0);
            SetAimAnimation(sprArm.angle);
            anims.CurrentFrame = 2;
            anims.active = true;

            // One of the numbered twigShot sounds, picked with Utility.Randomize(3), at a pitch
            // from Utility.Randomize(0.5f).
            AudioManager.PlaySoundPitched("TwigShot", "twigShot" + (1 + Utility.Randomize(3)), Utility.Randomize(0.5f));

        }

        /// <summary>
        /// Chooses the aim pose from a sine value: above TurnThreshold is the bottom pose (12),
        /// below its negative the top pose (10), otherwise the middle pose (11). Example: an aim of
        /// π/2 has sine 1 and gives 12.
        /// </summary>
        public void SetAimAnimation(float sinAngle)
        {
            if (sinAngle > TurnThreshold)
            {
                // bottom
                anims.setAnimation(12, true);
            }
            else if (sinAngle < -TurnThreshold)
            {
                // top
                anims.setAnimation(10, true);
            }
            else
            {
                // middle
                anims.setAnimation(11, true);
            }
        }

        /// <summary>
        /// Uses the same bands as SetAimAnimation, taken from the current aim, but with miss poses
        /// 15, 16 and 14; the caller activates the animator.
        /// </summary>
        private void SetMissAnimation()
        {
            var angle = (float)Math.Sin(pickUpNPC.AimAngle);
            if (angle > TurnThreshold)
            {
                // bottom
                anims.setAnimation(15, true);
            }
            else if (angle < -TurnThreshold)
            {
                // top
                anims.setAnimation(16, true);
            }
            else
            {
                // middle
                anims.setAnimation(14, true);
            }
        }

        public override void MoveParts(int x, int y)
        {
            sprArm.SetPosition(x, y);
            sprArmBack.SetPosition(x, y);
        }

        /// <summary>
        /// The bullet starts at the body position, travels along shotAngle, and is tracked in
        /// webBullets for the three-bullet limit.
        /// </summary>
        private void CreateWebBulletSingleTweened(int xoffset)
        {
            var sprWebBullet = TextureSprite.CreateSprite(level, @"Bullets\webBullet_17x14", 17, 14, self.Pos, level.spriteLayer);
            sprWebBullet.angle = shotAngle;
            var webBulletAnim = new TwigWebBullet(level, sprWebBullet);

            sprWebBullet.AddAnimator(webBulletAnim);
            webBullets.Add(webBulletAnim);
        }

        /// <summary>
        /// True when the hero's carried sprite is this NPC's sprite.
        /// </summary>
        public bool IsCarried => level.heroMove.CarryingSprite == self;
        /// <summary>
        /// Handles no enemy collisions and returns false for every action.
        /// </summary>
        public bool EnemyCollisionAction(string action, TextureSprite other)
        {
            return false;
        }

        /// <summary>
        /// Reports no bullets as just fired; the iterator yields nothing.
        /// </summary>
        public IEnumerable<Sprite> JustFiredBullets
        {
            get
            {
                yield break;
            }
        }
    }
}
