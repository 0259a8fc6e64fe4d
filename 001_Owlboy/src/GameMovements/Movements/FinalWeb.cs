/*
 * Builds a web of five strands that run from this sprite out to the nearest obstacle tiles, with
 * rings of shorter strands linking each neighbouring pair, and animates it around a guardian. The
 * constructor casts the strands and records where each one hits an obstacle. LoadAdditionalContent
 * then finds the Guardian2Movement on the npc whose spriteID is Guardian. Once TrappedSomething is
 * set and the animator is active, Update starts the level event once and runs the ScriptedMovement
 * while keeping every strand stretched from the moving centre to its fixed attach point. After the
 * script ends, Update waits out a countdown before giving the guardian its gravity back.
 * PositionAnchor glides the point the guardian reads through GuardianAnchorPoint, and DestroyWebs
 * bursts every strand into particles and removes it.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Owlboy.GameMovements.Movements {
    public class FinalWeb : SpriteAnimator {
        #region Other
        
        private const string EventName = @"Dungeon2\guardianDefeated";
        private const int GlideTime = 140;
        
        /// <summary>
        /// Radial strands in webPoints order; index j always pairs with attachPoints[j].
        /// </summary>
        private readonly List<TextureSprite> webs;
        /// <summary>
        /// Six ring strands per adjacent pair, stored pair by pair, so strand j between webs i and
        /// i+1 sits at i*6+j, which Update relies on.
        /// </summary>
        private List<WebBetweenPoints> subStrands;
        /// <summary>
        /// Obstacle point each radial strand reached in StretchToObstacle; it stays fixed while the
        /// centre moves.
        /// </summary>
        private readonly List<Point> attachPoints;
        private bool eventStarted;
        /// <summary>
        /// Offsets that only set each radial strand's direction; the length comes from the first
        /// obstacle tile along it.
        /// </summary>
        private readonly List<Point> webPoints = new List<Point> {
            new Point(x: -20, y:   -400),
            new Point(x: 210, y:   -140),
            new Point(x: 250, y:   300),
            new Point(x: -260, y:  300),
            new Point(x: -290, y:  -180)
        };
        #endregion
        public ScriptedMovement script;
        private bool scriptDone;
        private Guardian2Movement guardian2;
        private Vector2 anchorPoint;
        /// <summary>
        /// Ticks to wait after the script ends before the guardian falls; the value 160 also marks
        /// the first of those ticks, when the camera shakes.
        /// </summary>
        private int fallTimer;
        /// <summary>
        /// Ticks counted by PositionAnchor for the anchor glide, from the first tick that passes
        /// Update's guard.
        /// </summary>
        private int timer;

        public FinalWeb(Level level, TextureSprite self, string[] scriptArgs) 
            : base(level, self) {
            webs = new List<TextureSprite>();
            subStrands = new List<WebBetweenPoints>();
            attachPoints = new List<Point>();
            
            for (int i = 0; i < webPoints.Count; i++) {
                var web = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, self.X, self.Y, level.spriteLayer, true);                
                web.zOrder = 100;
                web.origin = new Vector2(8, 4);
                Point pos = webPoints[i];
                // Each strand is created at the sprite's own position, so this is the sprite
                // position plus the offset.
                var destination = new Point(web.X + pos.X, web.Y + pos.Y);
                float angle = Geometry.PointDirection(self.Position, destination);
                StretchToObstacle(web, angle);
                webs.Add(web);
            }
            
            // Each radial strand is linked to the next, with the last wrapping back to the first,
            // so the five pairs close a ring.
            for (int i = 0; i < webs.Count; i++) {
                TextureSprite startWeb = webs[i];
                TextureSprite endWeb = i == webs.Count - 1 
                    ? webs[0] 
                    : webs[i + 1];
                
                var startWebPos = startWeb.Position.AsVector2();
                var endWebPos = endWeb.Position.AsVector2();
                // The lookahead is the strand's far end, so lerping from its position toward it by
                // t picks a point t of the way out.
                var startLookahead = startWebPos + GetWebAsVector(startWeb);
                var endLookahead = endWebPos + GetWebAsVector(endWeb);
                
                // Rings sit near 0.1, 0.2 … 0.6 of each strand's length; only here is t jittered
                // with Utility.Randomize, because Update recomputes the rings at exact t.
                float t = 0.1f;
                for (int j = 0; j < 6; j++) {
                    var subStrand = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, self.X, self.Y, level.spriteLayer, true);
                    subStrand.origin = new Vector2(8, 4);
                    subStrand.zOrder = -100;
                    float offset = t - 0.01f + GamedevUtility.Utility.Randomize(0.02f);
                    var startPoint = Geometry.Lerp(startWebPos, startLookahead, offset).AsPoint();
                    var endPoint = Geometry.Lerp(endWebPos, endLookahead, offset).AsPoint();

                    var strand = new WebBetweenPoints(level, subStrand, startPoint, endPoint) {
                        
                    };
                    subStrand.AddAnimator(strand);
                    subStrands.Add(strand);
                    t += 0.1f;
                }
            }
            fallTimer = 160;

            script = new ScriptedMovement(level, self, scriptArgs);
            LevelCreator.AddEvent(level, EventName);
            level.interactiveObjectList.Add(this);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            // First throws if no npc has spriteID Guardian or that sprite has no
            // Guardian2Movement.
            Sprite guardianSprite = level.npcList.Values.First(ts => ts.spriteID == "Guardian");
            guardian2 = guardianSprite.SpriteAnimators.OfType<Guardian2Movement>().First();
        }

        public bool TrappedSomething { get; set; }

        public Point GuardianAnchorPoint => anchorPoint.AsPoint();

        public override void Update(Sprite parent) {
            base.Update(parent);
            // Nothing happens until the animator is active and something is trapped; Tick can
            // supply the active flag.
            if (!active || !TrappedSomething) return;
            if (!eventStarted) {
                StartEvent(EventName);
                eventStarted = true;
            }
            // Script speed is inverse to the guardian's SnakeAnimSpeed, e.g. 2 gives 0.48.
            script.MoveSpeed = 0.96f / (float) guardian2.SnakeAnimSpeed;
            if (!scriptDone) {
                // scriptDone latches below, so gravity is held off and the script ticks only until
                // the script finishes.
                guardian2.Gravity.active = false;
                script.Tick();
            }
            
            if (!script.ScriptFinished && !scriptDone) {
                for (int j = 0; j < webs.Count; j++) {
                    var web = webs[j];
                    // Each radial strand is re-rooted at the moved centre and re-aimed and resized
                    // to its fixed attach point; matching source width makes the texture repeat
                    // rather than stretch.
                    web.SetPosition(self.Position);
                    web.angle = Geometry.PointDirection(web.Position, attachPoints[j]);
                    web.SetDestinationRectWidth((int) Geometry.PointDistance(web.Position, attachPoints[j]));
                    web.TexRenderer.SetSourceRectWidth(web.DestinationRect.Width);
                    web.TexRenderer.Repeat = true;
                }
                

                // Ring strands are then rebuilt from the updated radial strands, so they follow
                // the centre.
                for (int i = 0; i < webs.Count; i++) {
                    TextureSprite startWeb = webs[i];
                    TextureSprite endWeb = i == webs.Count - 1 
                        ? webs[0] 
                        : webs[i + 1];
                    
                    var startWebPos = startWeb.Position.AsVector2();
                    var endWebPos = endWeb.Position.AsVector2();
                    var startLookahead = startWebPos + GetWebAsVector(startWeb);
                    var endLookahead = endWebPos + GetWebAsVector(endWeb);
                    
                    float t = 0.1f;
                    for (int j = 0; j < 6; j++) {
                        var startPoint = Geometry.Lerp(startWebPos, startLookahead, t).AsPoint();
                        var endPoint = Geometry.Lerp(endWebPos, endLookahead, t).AsPoint();
                        // Same pair-then-ring order the constructor used to fill subStrands.
                        int subStrandIndex = i * 6 + j;
                        var strand = subStrands[subStrandIndex];
                        strand.StartPoint = startPoint;
                        strand.EndPoint = endPoint;
                        t += 0.1f;
                    }
                }
                guardian2.Gravity.force = 0;
            } else {
                // From here the script no longer ticks and the strands keep their last positions.
                scriptDone = true;
                
                // On the tick where fallTimer is still 160 the camera shakes; 160 ticks later
                // gravity returns with collisions ignored, so the guardian falls through tiles.
                if (fallTimer <= 0) {
                    guardian2.Gravity.active = true;
                    guardian2.Gravity.IgnoreCollisions = true;
                } else {
                    if (fallTimer == 160) {
                        level.cam.SetShakeAmount(6, 0.2f);
                    }

                    if (fallTimer > 0) {
                        fallTimer--;
                    }
                }
            }
            // The anchor advances on every tick past the guard, both during and after the script.
            PositionAnchor();
        }
        
        private void PositionAnchor() {
            const int yPos = 20;
            // Example: timer 70 gives t = 0.5, putting the eased anchor halfway between the centre
            // and the point 50 left and 20 down; from timer 140 it stays at the end.
            float t = timer / (float) GlideTime;
            if (t > 1) t = 1;
            // The start is read from the current position each tick, so the glide follows the
            // moving centre.
            var startPos = self.Position.AsVector2();
            var endPos = new Vector2(self.X + -50, self.Y + yPos);
            anchorPoint = Tween.ByFunction(startPos, endPos, t, Tween.EaseInOutSine);
            timer++;
        }
        
        /// <summary>
        /// Runs one Update with active forced on, then off again, so another object can step the
        /// web while it otherwise stays idle.
        /// </summary>
        public void Tick() {
            active = true;
            Update(self);
            active = false;
        }

        public void DestroyWebs() {
            float i = 0;
            Vector2 pos = Vector2.Zero;
            // Walks each strand from its position in tenths of its length, spawning white pixel
            // bursts at each point, then destroys the sprite.
            foreach (TextureSprite web in webs) {
                i = 0;
                while (i < 1) {
                    int width = web.DestinationRect.Width;
                    float angle = web.angle;
                    Vector2 offset = Geometry.ToVector(width, angle) * i;
                    pos = web.Position.AsVector2() + offset;

                    var colors = new List<Color> {
                        Color.White
                    };
                    
                    level.effects.CreatePixelZoomoutEffect(pos.X.Floor(), pos.Y.Floor(), 
                        1, 0, 
                        Geometry.Rad(360).Randomize(), 
                        3, colors, 2, 3, 
                        0.02f, 0.01f, 0.05f, 
                        60, 40, 1);
                    i += 0.1f;    
                }
                web.destroy();
            }
            // Emptied lists let later Update loops run with nothing to place.
            webs.Clear();
            
            foreach (WebBetweenPoints strand in subStrands) {
                i = 0;
                while (i < 1) {
                    int width = strand.self.DestinationRect.Width;
                    float angle = strand.self.angle;
                    Vector2 offset = Geometry.ToVector(width, angle) * i;
                    pos = strand.self.Position.AsVector2() + offset;

                    var colors = new List<Color> {
                        Color.White
                    };
                    
                    // Ring strands pass 5 here where radial strands pass 1; all else matches.
                    level.effects.CreatePixelZoomoutEffect(pos.X.Floor(), pos.Y.Floor(), 
                        5, 0, 
                        Geometry.Rad(360).Randomize(), 
                        3, colors, 2, 3, 
                        0.02f, 0.01f, 0.05f, 
                        60, 40, 1);

                    i += 0.1f;      
                }
                strand.self.destroy();
            }
            subStrands.Clear();
        }

        /// <summary>
        /// Vector from a strand's origin to its far end: its drawn width along its angle.
        /// </summary>
        private Vector2 GetWebAsVector(TextureSprite web) {
            return Geometry.ToVector(web.DestinationRect.Width, web.angle);
        }
        
        private void StretchToObstacle(TextureSprite web, float angle) {
            var vec = new Vector2(web.X, web.Y);
            // Steps 16 px at a time, so the loop ends only on an obstacle tile, which must lie
            // along the ray; the hit point can be up to 16 px past the tile's edge.
            while (!level.col.IsObstacleTile((int)vec.X, (int)vec.Y)) {
                Geometry.MoveInDirection(ref vec, 16, angle);
            }

            web.angle = angle;
            web.SetDestinationRectWidth((int) Geometry.PointDistance(web.Position, vec.AsPoint()));
            web.TexRenderer.SetSourceRectWidth(web.DestinationRect.Width);
            web.TexRenderer.Repeat = true;
            // Appended in call order, which is why attachPoints lines up with webs.
            attachPoints.Add(vec.AsPoint());
        }
    }

    /// <summary>
    /// Redraws its sprite on each active update as a segment between two points that FinalWeb
    /// moves.
    /// </summary>
    public class WebBetweenPoints : SpriteAnimator {
        public WebBetweenPoints(Level level, TextureSprite self, Point startPoint, Point endPoint) : base(level, self) {
            // With an origin 4 px in and a width of distance + 8, the strip starts 4 px before
            // StartPoint and ends 4 px past EndPoint; points 100 apart give a width of 108.
            self.origin = new Vector2(4, 4);
            self.TexRenderer.Repeat = true;
            StartPoint = startPoint;
            EndPoint = endPoint;
            // This replaces any zOrder the caller set before constructing.
            self.zOrder = int.MinValue;
        }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) return;
            StretchBetweenPoints();
        }

        private void StretchBetweenPoints() {
            self.SetPosition(StartPoint);
            self.angle = Geometry.PointDirection(StartPoint, EndPoint);
            self.SetDestinationRectWidth((int) Geometry.PointDistance(StartPoint, EndPoint) + 8);
            self.TexRenderer.SetSourceRectWidth(self.DestinationRect.Width);
        }
    }
}
