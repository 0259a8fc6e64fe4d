/*
 * Moves a 2D camera after an ICameraTarget, keeps it inside level rooms and adds shake effects on
 * top. Each Update first finds the rooms around the target's point and the view (findCurrentRoom),
 * then eases the clamp bounds in resizingRoom toward them (resizeRoomStep). It then steers
 * baseX/baseY toward a clamped target, adds the offset effects into fullX/fullY, writes the
 * floored result to the parent sprite and positions the crosshair. LayerScale sets the view size
 * in world pixels, and the scroll-coefficient helpers map the camera centre into each parallax
 * layer for culling. setTarget must be called before the first Update, because the target is read
 * there without a null check.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using Steamworks;

namespace Owlboy.GameMovements.Movements {
    public class CameraMovement : SpriteAnimator {

        /// <summary>
        /// Bounds the camera is heading for, rebuilt by findCurrentRoom from the rooms that contain
        /// the target's offset point; resizingRoom is the eased copy that clamping and
        /// IsInCurrentRoom read.
        /// </summary>
        public Room currentRoom;
        public Room resizingRoom;

        public Room[] roomList;
        public Vector2 OldWindowSize;
        /// <summary>
        /// Written by both CalculateCurrentRoomBoundaries overloads and tested by IsInCurrentRooms,
        /// so those calls must run first for the current layer.
        /// </summary>
        public Rectangle currentRoomsBoundary;

        private float m_yspeed;

        public float ySpeed {
            get { return m_yspeed; }
            set { m_yspeed = value; }
        }

        /// <summary>
        /// Remaining vertical shake strength; VerticalShake lowers it by shakeFadeAmount every
        /// third tick until it reaches zero.
        /// </summary>
        public float shakeAmount;
        public float shakeY;
        public bool heroIsDead;
        public bool alwaysZoomOut;
        /// <summary>
        /// baseY as it was before this frame's movement step.
        /// </summary>
        public float orgY;
        public float hSpeedMoved;
        public float vSpeedMoved;
        /// <summary>
        /// When set, the base position snaps straight to the target on that axis instead of easing;
        /// setTarget clears both locks.
        /// </summary>
        public bool lockX;
        public bool lockY;

        /// <summary>
        /// Per-frame step of the base position; the ease-in branch reads last frame's values as the
        /// current velocity.
        /// </summary>
        public float hSpeed;
        public float vSpeed;

        public bool EnableCrosshairInCutscene;
        public bool HideCursor;

        ICameraTarget target;
        TextureSprite crossHairs;

        /// <summary>
        /// Holds target.CameraY - 20 from the last time a vertical change was seen; Update compares
        /// it against the same expression to detect movement.
        /// </summary>
        int oldY;
        Vector2 scrollingCoeff;
        List<Room> roomsInCurrentView, minimapRoomList;
        float hoverDelay;

        /// <summary>
        /// Counts frames since SetStirAmount and sets the pace at which Stir ramps the magnitude up
        /// and back down.
        /// </summary>
        int stirStep;
        int stirMagnitude;
        public float shakeFadeAmount = 0.5f;
        int targetStirMagnitude;
        bool easeIn;
        /// <summary>
        /// Speed captured when deceleration starts, so the braking distance stays fixed while
        /// slowing; null until then, and reset by the EaseIn setter.
        /// </summary>
        float? easeOutSpeed;
        float speedModifierX;
        float speedModifierY;

        /// <summary>
        /// Position in the eight-frame StirMotion cycle.
        /// </summary>
        int step;
        /// <summary>
        /// Float shadows of the resizingRoom edges, which are ints; they keep the fractional
        /// progress of each easing step that a cast would otherwise drop every frame.
        /// </summary>
        float resMinX;
        float resMinY;
        float resMaxX;
        float resMaxY;

        /// <summary>
        /// Lowest zoom allowed in the current room, recomputed by findCurrentRoom from the rooms
        /// found and the room size.
        /// </summary>
        public float maxZoom = 1;

        float m_wildShakeOffset;
        float wildshakeOffset {
            get { return m_wildShakeOffset; }
            set { m_wildShakeOffset = value; }
        }
        public float WildShakeOffset {
            get { return wildshakeOffset; }
        }
        float wildshakeDecay;
        float wildshakeAngle;
        int wildshakeCooldown;
        bool randomizeWildShake;
        /// <summary>
        /// Sign of the next vertical shake kick, flipped after each kick so the view alternates up
        /// and down.
        /// </summary>
        int shakeOffset = 1;

        /// <summary>
        /// View size in world pixels at the current LayerScale, cached by the LayerScale setter.
        /// </summary>
        int realScreenWidth;
        int realScreenHeight;

        public bool IgnoreRooms {
            get { return ignoreRooms; }
        }

        public float LayerScale
        {
            get { return layerScale; }
            set
            {
                layerScale = value;
                // A smaller scale shows more world: with originalHeight 360 and LayerScale 0.5,
                // the height becomes ceil(360 / 0.5) = 720.
                realScreenHeight = (int)Math.Ceiling(ScaledSpriteBatch.originalHeight * (1f * 1f / LayerScale));
                realScreenWidth = (int)Math.Ceiling(ScaledSpriteBatch.originalWidth * (1f * 1f / LayerScale));
            }
        }

        public Rectangle ViewRect { get { return viewRect; } }
        /// <summary>
        /// Refreshed only at the end of a non-roaming Update, so it can lag one frame behind a
        /// direct x or y assignment.
        /// </summary>
        Rectangle viewRect;

        Rectangle maxRoomsOverall;
        CameraRoomManager roomManager;
        Vector2 uneasyVelocity;

        float layerScale;

        bool ignoreRooms;

        /// <summary>
        /// Position steered toward the target and clamped to the room, before any shake or sway
        /// offset is added.
        /// </summary>
        float baseX;
        float baseY;

        /// <summary>
        /// Final camera position: base plus offsets plus CamTargetOffset, unless shake is disabled
        /// in the options.
        /// </summary>
        float m_fullY;
        float fullY
        {
            get { return m_fullY; }
            set { m_fullY = value; }
        }

        float m_fullX;
        float fullX {
            get { return m_fullX; }
            set { m_fullX = value; }
        }

        public Rectangle LayerAdjustedViewRect;
        public float BaseX { get { return baseX; } }
        public float BaseY { get { return baseY; } }

        public float x {
            get { return fullX; }
            set {
                // Moving by the same delta on both base and full keeps the current shake offset,
                // so an external jump does not cancel an effect in progress.
                var delta = value - fullX;
                fullX += delta;
                baseX += delta;
            }
        }

        public float y {
            get { return fullY; }
            set {
                var delta = value - fullY;
                fullY += delta;
                baseY += delta;
            }
        }

        public Vector2 Pos { get { return new Vector2(x, y); } }

        public float offsetX { get; set; }
        public float offsetY { get; set; }

        /// <summary>
        /// Add a vector to the camera target position (based on original dimensions)
        /// </summary>
        public Vector2 CamTargetOffset { get; private set; }

        /// <summary>
        /// setTarget resets this to zero, so the offset must be set again after each change of
        /// target.
        /// </summary>
        public void SetCamTargetOffset(int camTargetOffsetX, int camTargetOffsetY)
        {
            CamTargetOffset = new Vector2(camTargetOffsetX, camTargetOffsetY);
        }

        /// <summary>
        /// Starts with a 640x360 default room and an empty roomList, so findCurrentRoom uses that
        /// default until SetRoomList runs; LayerScale = 1 fills the cached view size.
        /// </summary>
        public CameraMovement(SpriteHandler spriteHandler) : base(spriteHandler) {
            x = ScaledSpriteBatch.originalWidth / 2;
            y = ScaledSpriteBatch.originalHeight / 2;
            scrollingCoeff = new Vector2();
            currentRoom = new Room();
            currentRoom.maxX = 640;
            currentRoom.maxY = 360;
            resizingRoom = currentRoom.CloneDimensions();
            resMinX = resizingRoom.minX;
            resMinY = resizingRoom.minY;
            resMaxX = resizingRoom.maxX;
            resMaxY = resizingRoom.maxY;
            offsetX = 0;
            offsetY = 0;
            hoverDelay = 1;
            roomList = new Room[0];
            minimapRoomList = new List<Room>();
            roomsInCurrentView = new List<Room>();
            ySpeed = 0.03f;
            LayerScale = 1;
            CamTargetOffset = Vector2.Zero;
        }

        /// <summary>
        /// roomIndex is one-based against Room.index, and only rooms that findCurrentRoom last
        /// found in view are checked; for example, passing 3 matches the room whose index is 2.
        /// </summary>
        public bool CheckHeroWithinRoom(int roomIndex)
        {
            foreach (var room in roomsInCurrentView)
            {
                if (room.index == roomIndex - 1)
                {
                    if (room.AsRect().Contains(level.hero.Position))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void SetIgnoreRooms(bool ignore) {
            ignoreRooms = ignore;
        }

        /// <summary>
        /// Replaces any running wild shake outright and uses a fixed angle, so WildShake reverses
        /// the direction by exactly a half turn on each kick.
        /// </summary>
        public void SetDirectionShake(float offset, float decay, float angle, int interval = 3) {
            randomizeWildShake = false;
            wildshakeAngle = angle;
            wildshakeOffset = offset;
            wildshakeDecay = decay;
        }

        /// <summary>
        /// Starts only if the new shake is stronger than what remains. Decay is added up front
        /// because WildShake subtracts it right after the first kick: offset 4 with decay 0.5 gives
        /// kicks of 4.5, 4, 3.5 and so on, until the value falls to 1 or below.
        /// </summary>
        public void SetWildShake(int offset, float decay = 0.5f, int interval = 3, float? angle = null) {
            if ((offset + decay) > wildshakeOffset) {
                randomizeWildShake = true;
                wildshakeOffset = offset + decay;
                wildshakeDecay = decay;
                wildshakeAngle = angle ?? Geometry.Rad(Utility.Randomize(360));
            }
        }

        public void SetShakeAmount(float shakeAmount, float shakeFadeAmount) {
            this.shakeAmount = shakeAmount;
            this.shakeFadeAmount = shakeFadeAmount;
        }

        /// <summary>
        /// Sets the same two fields as SetShakeAmount.
        /// </summary>
        public void SetShakeAmountNoDelay(float shakeAmount, float shakeFadeAmount) {
            this.shakeAmount = shakeAmount;
            this.shakeFadeAmount = shakeFadeAmount;
        }

        /// <summary>
        /// An empty list is replaced with one default room bounded on three sides so room queries
        /// still work. The room manager is built at a fixed 1280x720.
        /// </summary>
        public void SetRoomList(Room[] roomList, int mapWidth, int mapHeight) {
            if (roomList.Length == 0) {
                roomList = new Room[] { new Room() };
                roomList[0].boundedBottom = true;
                roomList[0].boundedLeft = true;
                roomList[0].boundedRight = true;
            }
            this.roomList = roomList;
            roomsInCurrentView = new List<Room>(roomList.Length);
            roomManager = new CameraRoomManager(roomList, 1280, 720, mapWidth, mapHeight);
        }

        public void addNewMinimapRoom(Room r) {
            minimapRoomList.Add(r);
        }

        public Rectangle GetViewRect() {
            return new Rectangle(getLeftScreenX(), getTopScreenY(), getRealScreenWidth(), getRealScreenHeight());
        }

        /// <summary>
        /// Centres the view on the camera position times the layer's scroll coefficients, which
        /// gives the view in that layer's coordinates; with coefficients of 1 it matches
        /// GetViewRect.
        /// </summary>
        public Rectangle GetViewRect(float scrollX, float scrollY)
        {
            var width = getRealScreenWidth();
            var height = getRealScreenHeight();
            var r = new Rectangle((int)(x * scrollX - width / 2f), (int)(y * scrollY - height / 2f), width, height);
            
            return r;
        }

        #region CameraMovementAsProperties
        public float TargetSpeed { get; set; }
        /// <summary>
        /// Setting this clears easeOutSpeed, so a new ease starts its braking calculation from
        /// scratch.
        /// </summary>
        public bool EaseIn { get { return easeIn; } set { easeIn = value; easeOutSpeed = null; } }
        public bool Uneasy { get; set; }

        public float HoverDelay { get { return hoverDelay; } set { hoverDelay = value; } }
        public TextureSprite CrossHairSprite { get { return crossHairs; } set { crossHairs = value; } }
        public CrosshairZoomin CrosshairZoomin { get; set; }
        public CrosshairFlash CrosshairFlash { get; set; }

        public void FlashCrosshairs() {
            CrosshairFlash.StartFlash();
        }

        public bool ZoomWithoutPerspective
        {
            get { return ScaledSpriteBatch.ZoomWithoutPerspective; }
            set { ScaledSpriteBatch.ZoomWithoutPerspective = value; }
        }

        /// <summary>
        /// cursorChanged is read before cursorType is overwritten at the end, so zoom control is
        /// handed over only on a real change of type.
        /// </summary>
        public void SetCursorAnimation(CrossHairType type)
        {
            if (!DebugInfo.CrosshairEnabled) { return; }

            if (crossHairs != null && level != null)
            {
                var cursorChanged = (level.heroMove.cursorType != type);

                switch (type)
                {
                    // Gunner and Speaking take cursor control for the zoom animation; the zoom
                    // runs only without mouse control, and the sprite pivots at (18,18).
                    case CrossHairType.Gunner: //no mouse
                    case CrossHairType.Speaking:
                        {
                            if (CrosshairZoomin != null && cursorChanged)
                            {
                                CrosshairZoomin.ControlsCursor = true;
                                if (!Input.mouseControl)
                                    CrosshairZoomin.StartZoom(Utility.ToRadians(270));
                            }
                            crossHairs.origin = new Vector2(18f, 18f);
                        }
                        break;
                    case CrossHairType.Normal: //mouse
                        // Mouse mode pivots at the top-left corner and hands cursor control back.
                        crossHairs.origin = new Vector2(0, 0);

                        if (CrosshairZoomin != null && cursorChanged) {
                            CrosshairZoomin.ControlsCursor = false;
                        }
                        break;
                }
                level.heroMove.cursorType = type;
            }
        }

        public void ShowCrosshair()
        {
            crossHairs.Visible = true;
            CrossHairsHidden = false;
        }

        /// <summary>
        /// CrossHairsHidden keeps the crosshair hidden in mouse mode, where UpdateCrossHairs would
        /// otherwise show it again each frame.
        /// </summary>
        public void HideCrosshair()
        {
            crossHairs.Visible = false;
            CrosshairZoomin.HideCrosshair();
            CrossHairsHidden = true;
        }

        bool CrossHairsHidden { get; set; }

        /// <summary>
        /// Gives the zoom animation control of the cursor and starts it at startAngle; does nothing
        /// when the crosshair is disabled in DebugInfo.
        /// </summary>
        public void StartZoomInCrosshair(float startAngle) {
            if (!DebugInfo.CrosshairEnabled) { return; }

            if (CrosshairZoomin != null) {
                CrosshairZoomin.ControlsCursor = true;
                CrosshairZoomin.StartZoom(startAngle);
            }
        }
        #endregion

        #region CameraMovementAsMethods
        /// <summary>
        /// Copies the layer's scroll coefficients, which xScrollCoeff and yScrollCoeff then expose.
        /// </summary>
        public void setCurrentLayer(SpriteList list) {
            scrollingCoeff.X = list.scrollingCoeff.X;
            scrollingCoeff.Y = list.scrollingCoeff.Y;
        }

        public float xScrollCoeff { get { return scrollingCoeff.X; } }
        public float yScrollCoeff { get { return scrollingCoeff.Y; } }

        /// <summary>
        /// Scale at which the view just fits the room on the tighter axis: with originalWidth 640
        /// and a room 1280 wide, the X ratio is 0.5.
        /// </summary>
        public float getMinScale() {
            float minX = (float)ScaledSpriteBatch.originalWidth / (currentRoom.maxX - currentRoom.minX);
            float minY = (float)ScaledSpriteBatch.originalHeight / (currentRoom.maxY - currentRoom.minY);
            return Math.Max(minX,minY);
        }

        public bool IsInCurrentView(int x, int y) {
            if (x <= getLeftScreenX() + getRealScreenWidth() && x >= getLeftScreenX() && y <= getTopScreenY() + getRealScreenHeight() && y >= getTopScreenY()) {
                return true;
            }
            return false;
        }

        public Vector2 GetCenterOfView() {
            return new Vector2 { X = getLeftScreenX() + getRealScreenWidth() / 2, Y = getTopScreenY() + getRealScreenHeight() / 2 };
        }

        /// <summary>
        /// Same test as IsInCurrentView, with the view grown by 128 pixels on every side.
        /// </summary>
        public bool IsCloseWithinView(int x, int y) {
            int offset = 128;
            if (x <= getLeftScreenX() + (getRealScreenWidth()+offset) && x >= getLeftScreenX() - offset && y <= getTopScreenY() + (getRealScreenHeight()+offset) && y >= getTopScreenY() - offset) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests inclusively against the eased resizingRoom, not the target room, so results shift
        /// while the bounds are still animating.
        /// </summary>
        public bool IsInCurrentRoom(int x, int y) {
            if (x <= resizingRoom.maxX && x >= resizingRoom.minX && y <= resizingRoom.maxY && y >= resizingRoom.minY) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when LayerScale lies within 0.2 of zoom.
        /// </summary>
        public bool IsZoomLevelAt(float zoom) {
            return Math.Abs(LayerScale - zoom) < .2f;
        }

        public int getRealScreenWidth()
        {
            return realScreenWidth;
        }

        public int getRealScreenHeight()
        {
            return realScreenHeight;
        }

        public int getScreenWidth() {
            return ScaledSpriteBatch.originalWidth;
        }

        public int getScreenHeight() {
            return ScaledSpriteBatch.originalHeight;
        }

        /// <summary>
        /// How far the camera centre sits right of the leftmost centre the room allows, never below
        /// 0.
        /// </summary>
        public int getDistanceFromLeft() {
            return Math.Max((int)x - (currentRoom.minX + getRealScreenWidth() / 2), 0);
        }

        public int getDistanceFromRight() {
            return (int) Math.Max(currentRoom.maxX - getRealScreenWidth() / 2 - x, 0f);
        }

        public int getLeftScreenX() {
            return (int) x - getRealScreenWidth() / 2;
        }

        public int getRightScreenX() {
            return (int) x + getRealScreenWidth() / 2;
        }

        public int getTopScreenY() {
            return (int) y - getRealScreenHeight() / 2;
        }

        public int getBottomScreenY() {
            return (int) y + getRealScreenHeight() / 2;
        }

        public int Left() {
            return (int)x - getRealScreenWidth() / 2;
        }

        /// <summary>
        /// The scroll-coefficient overloads scale only the centre, not the width, so a layer with
        /// coefficient 0.5 sees the same-sized view around half the camera's coordinate.
        /// </summary>
        public int Left(float scrollX) {
            return (int)(x * scrollX) - getRealScreenWidth() / 2;
        }

        public int Top(float scrollY) {
            return (int)(y * scrollY) - getRealScreenHeight() / 2;
        }

        public int Right(float scrollX) {
            return (int)(x * scrollX) + getRealScreenWidth() / 2;
        }

        public int Bottom(float scrollY) {
            return (int)(y * scrollY) + getRealScreenHeight() / 2;
        }


        public int Right() {
            return (int)x + getRealScreenWidth()/2;
        }

        public int Top() {
            return (int)y - getRealScreenHeight()/2;
        }

        public int Bottom() {
            return (int)y + getRealScreenHeight()/2;
        }

        public float minimumX() {
            return Utility.Min(resizingRoom.minX + getRealScreenWidth() / 2, 0);
        }

        /// <summary>
        /// Largest centre X that keeps the view's right edge inside resizingRoom: a room ending at
        /// 2000 with a 640-wide view gives 1680.
        /// </summary>
        public float maximumX() {
            return resizingRoom.maxX - getRealScreenWidth() / 2;
        }

        public float minimumY() {
            return Utility.Min(resizingRoom.minY + getRealScreenHeight() / 2, 0);
        }

        public float maximumY() {
            return resizingRoom.maxY - getRealScreenHeight() / 2;
        }

        public ICameraTarget getTarget() {
            return target;
        }

        /// <summary>
        /// Resetting locks and CamTargetOffset here means every retarget starts with free,
        /// unshifted movement.
        /// </summary>
        public void setTarget(ICameraTarget s) {
            target = s;
            // Stored in the same form Update computes, so the first Update after a retarget does
            // not count the new target as a vertical move.
            oldY = s.CameraY - 20;
            lockY = false;
            lockX = false;
            SetCamTargetOffset(0, 0);
        }

        public void setTarget(float x, float y) {
            setTarget(new CameraPoint((int)x, (int)y));
        }

        public void setTarget(Vector2 pos) {
            setTarget(new CameraPoint(pos));
        }

        /// <summary>
        /// Jumps straight to the target instead of easing. Setting x and y first lets
        /// findCurrentRoom cull around the new view.
        /// </summary>
        public void fixTarget() {
            if (target != null) {
                x = target.CameraX;
                y = target.CameraY;
                findCurrentRoom();
                // Copying the room and syncing the float shadows skips the resize animation, so
                // resizeRoomStep starts already settled.
                resizingRoom.TakeDimensions(currentRoom);
                resMinX = resizingRoom.minX;
                resMaxX = resizingRoom.maxX;
                resMinY = resizingRoom.minY;
                resMaxY = resizingRoom.maxY;
                // Clamped again once the room is known, so the snapped view does not cross the
                // room edges.
                x = Math.Min(Math.Max(minimumX(), target.CameraX), maximumX());
                y = Math.Min(Math.Max(minimumY(), target.CameraY), maximumY());
            }
        }

        public void setMap(Tile[,] colMap) {
        }

        public Rectangle GetOverallBoundingBox() {
            return maxRoomsOverall;
        }
        
        public void CalculateCurrentRoomBoundaries() {
            int x0 = currentRoom.minX;
            int x1 = currentRoom.maxX;
            int y0 = currentRoom.minY;
            int y1 = currentRoom.maxY;
            currentRoomsBoundary = new Rectangle(x0, y0, x1 - x0, y1 - y0);
        }

        public ThrowArcRenderer ThrowArcRender { get; private set; }

        /// <summary>
        /// Stores the result in LayerAdjustedViewRect as well as returning it; the two overloads
        /// and MaxCameraViewHere share that field.
        /// </summary>
        public Rectangle GetLayerAdjustedViewRect(SpriteList spriteList) {
            var sc = spriteList.scrollingCoeff;
            int left = Left(sc.X);
            int top = Top(sc.Y);
            int right = Right(sc.X);
            int bottom = Bottom(sc.Y);
            int width = right - left;
            int height = bottom - top;

            // Layers that zoom without perspective have their rectangle moved by half its size
            // toward the bottom-right.
            if (spriteList.ZoomWithoutPerspective)
            {
                left += width / 2;
                top += height / 2;
            }
            
            return LayerAdjustedViewRect = new Rectangle(left, top, width, height);
        }

        public Rectangle GetLayerAdjustedViewRect(float scrX, float scrY) {
            int left = Left(scrX);
            int top = Top(scrY);
            int right = Right(scrX);
            int bottom = Bottom(scrY);
            int width = right - left;
            int height = bottom - top;

            return LayerAdjustedViewRect = new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// Uses a fixed 1280x720 rectangle around the camera centre scaled into the layer,
        /// regardless of the current zoom.
        /// </summary>
        public Rectangle MaxCameraViewHere(SpriteList layer) {
            Vector2 coef = layer.scrollingCoeff;
            int x = (int) (this.x * coef.X);
            int y = (int) (this.y* coef.Y);
            int left = x - 640;
            int top = y - 360;
            return LayerAdjustedViewRect = new Rectangle(left, top, 1280, 720);
        }

        private bool AntiShimmeringDisabled { get { return GameInfo.Options.DisableAntiShimmering; } }

        /// <summary>
        /// Maps maxRoomsOverall into a parallax layer and joins it with the camera's view in that
        /// layer. The result goes into currentRoomsBoundary for IsInCurrentRooms.
        /// </summary>
        public void CalculateCurrentRoomBoundaries(SpriteList spriteList) {
            var sc = spriteList.scrollingCoeff;
            var maxRoom = maxRoomsOverall;
            var mMinX = maxRoom.X;
            var mMinY = maxRoom.Y;
            var mMaxX = maxRoom.Right;
            var mMaxY = maxRoom.Bottom;

            // hSc grows as the layer scrolls less. At coefficient 1 the room edges pass through
            // unchanged; at 0.5 a room edge at 1000 with a 640-wide view gives minX = 500 - 320 *
            // 0.5 = 340.
            float hSc = 1f - sc.X;
            float vSc = 1f - sc.Y;

            float minX = mMinX * sc.X - getRealScreenWidth() / 2f * hSc;
            float minY = mMinY * sc.Y - getRealScreenHeight() / 2f * vSc;
            // Only the max side uses a coefficient held at 0.0005 or above, so a static layer
            // still gets a bound a little past half a view from the origin.
            float xScrClamped = Math.Max(sc.X, 0.0005f);
            float yScrClamped = Math.Max(sc.Y, 0.0005f);

            float maxX = mMaxX * xScrClamped + getRealScreenWidth() / 2f * hSc;
            float maxY = mMaxY * yScrClamped + getRealScreenHeight() / 2f * vSc;

            // These edges come from level.cam rather than this instance.
            int lX = level.cam.Left(sc.X);
            int tY = level.cam.Top(sc.Y);
            float rX = level.cam.Right(sc.X);
            float bY = level.cam.Bottom(sc.Y);

            // Takes the outer edges of both rectangles, so the boundary covers the rooms in this
            // layer and whatever is on screen.
            var left = Math.Min(lX, Utility.Floor(minX));
            var top = Math.Min(tY, Utility.Floor(minY));
            var width = Math.Max(rX, maxX) - left;
            var height = Math.Max(bY, maxY) - top;


            currentRoomsBoundary = new Rectangle(left, top, Utility.Ceil(width), Utility.Ceil(height));
        }

        /// <param name="r">in layer pixel coordinates</param>
        public bool IsInCurrentRooms(ref Rectangle r) {
            return r.Intersects(currentRoomsBoundary);
        }

        public bool IsInCurrentRooms(Rectangle r) {
            return r.Intersects(currentRoomsBoundary);
        }

        /// <param name="r">in layer pixel coordinates</param>
        public bool IsInCurrentView(ref Rectangle r) {
            return r.Intersects(maxRoomsOverall);
        }

        /// <summary>
        /// Uses strict comparisons, so a rectangle that only touches a view edge does not count as
        /// visible.
        /// </summary>
        public bool IsInCurrentView(Rectangle r) {
            int right = getRightScreenX();
            int left = getLeftScreenX();
            int bottom = getBottomScreenY();
            int top = getTopScreenY();
            if (r.Left < right && r.Right > left && r.Top < bottom && r.Bottom > top)
                return true;
            return false;
        }

        /// <summary>
        /// Clearing the counters restarts the StirMotion cycle and the ramp timing from frame zero.
        /// </summary>
        public void SetStirAmount(int magnitude) {
            targetStirMagnitude = magnitude;
            step = 0;
            stirStep = 0;
        }
        #endregion

        /// <summary>
        /// Finds the rooms containing the target's offset point, keeping the highest-priority one
        /// or merging rooms of equal priority. In the same pass it collects every active room
        /// touching the view. If roomList is empty, the current room stands in for the whole room
        /// set.
        /// </summary>
        public void findCurrentRoom() {
            if (roomList.Length != 0) {
                bool foundRoom = false;
                alwaysZoomOut = false;
                // Inverted extremes, so the first priority-0 room merged through Min/Max takes
                // that room's own bounds.
                currentRoom.minX = int.MaxValue;
                currentRoom.maxX = 0;
                currentRoom.minY = int.MaxValue;
                currentRoom.maxY = 0;
                maxRoomsOverall = Rectangle.Empty;
                roomsInCurrentView.Clear();
                // Starts from 0.5; matching rooms can set or raise it, and the room size raises it
                // further below.
                maxZoom = 0.5f;

                int left = getLeftScreenX(), width = getRealScreenWidth();
                int top = getTopScreenY(), height = getRealScreenHeight();
                var camViewRect = new Rectangle(left, top, width, height);
                // Grown by 20 pixels so rooms just off-screen still count as in view.
                camViewRect.Inflate(20, 20);
                var list = roomManager.GetCloseRooms(camViewRect);

                // Room membership uses the target's offset point, not the camera centre, so the
                // room follows the target even while the camera lags behind it.
                int camOffX = target.CameraOffsetX;
                int camOffY = target.CameraOffsetY;

                int priority = 0;

                for (int i = 0; i < list.Count; i++) 
                {
                    var v = list[i];
                    if (!v.active) 
                        continue;
                    if (camOffX >= v.minX && camOffX <= v.maxX &&
                        camOffY >= v.minY && camOffY <= v.maxY) 
                    {
                        // A higher priority discards everything gathered so far. A room with
                        // priority 0 or below never wins this branch, because priority starts at
                        // 0.
                        if (v.priority > priority) 
                        {
                            currentRoom.TakeDimensions(v);
                            maxZoom = v.maxZoom;
                            alwaysZoomOut = v.alwaysZoomOut;
                            priority = v.priority;
                            currentRoom.SightXMin = v.SightXMin;
                            currentRoom.SightYMin = v.SightYMin;
                            currentRoom.SightXMax = v.SightXMax;
                            currentRoom.SightYMax = v.SightYMax;
                        } 
                        else if (v.priority == priority) 
                        {
                            // For equal priorities the rooms merge: the outer bounds are joined
                            // and the largest zoom and sight values are kept.
                            currentRoom.minX = Math.Min(currentRoom.minX, v.minX);
                            currentRoom.minY = Math.Min(currentRoom.minY, v.minY);
                            currentRoom.maxX = Math.Max(currentRoom.maxX, v.maxX);
                            currentRoom.maxY = Math.Max(currentRoom.maxY, v.maxY);
                            maxZoom = Math.Max(maxZoom, v.maxZoom);
                            currentRoom.SightXMin = Math.Max(currentRoom.SightXMin, v.SightXMin);
                            currentRoom.SightYMin = Math.Max(currentRoom.SightYMin, v.SightYMin);
                            currentRoom.SightXMax = Math.Max(currentRoom.SightXMax, v.SightXMax);
                            currentRoom.SightYMax = Math.Max(currentRoom.SightYMax, v.SightYMax);
                            alwaysZoomOut = alwaysZoomOut || v.alwaysZoomOut;
                        }
                        foundRoom = true;
                    }

                    // Culling does not depend on containment or priority; every active nearby room
                    // that touches the view grows maxRoomsOverall.
                    var r = v.AsRect();
                    if (camViewRect.Intersects(r)) {
                        roomsInCurrentView.Add(v);
                        // Rectangle.Empty marks the first room, which sets the box directly; later
                        // rooms grow it to the outer edges of both.
                        if (maxRoomsOverall != Rectangle.Empty) {
                            var mor = maxRoomsOverall;
                            maxRoomsOverall.X = Math.Min(v.minX, mor.X);
                            maxRoomsOverall.Y = Math.Min(v.minY, mor.Y);
                            maxRoomsOverall.Width = Math.Max(v.maxX - maxRoomsOverall.X, mor.Right - maxRoomsOverall.X);
                            maxRoomsOverall.Height = Math.Max(v.maxY - maxRoomsOverall.Y , mor.Bottom - maxRoomsOverall.Y);
                        }
                        else
                        {
                            maxRoomsOverall.X = v.minX;
                            maxRoomsOverall.Y = v.minY;
                            maxRoomsOverall.Width = v.maxX - v.minX;
                            maxRoomsOverall.Height = v.maxY - v.minY;
                        }
                    }
                }
                
                // Raises maxZoom so that half the resolution fits the room: with a 1280x720
                // resolution and a room 800 wide, maxZoom becomes at least 640 / 800 = 0.8.
                Vector2 halfRes = GameInfo.GameResolution / 2f;
                maxZoom = Math.Max(maxZoom, halfRes.X / (currentRoom.maxX - currentRoom.minX));
                maxZoom = Math.Max(maxZoom, halfRes.Y / (currentRoom.maxY - currentRoom.minY));
                currentRoom.minX = Math.Max(0, currentRoom.minX);
                currentRoom.minY = Math.Max(0, currentRoom.minY);
                currentRoom.maxX = Math.Min(Utility.Min(int.MaxValue, (int)halfRes.X), currentRoom.maxX);
                currentRoom.maxY = Math.Min(Utility.Min(int.MaxValue, (int)halfRes.Y), currentRoom.maxY);
                
                // With no room containing the target point, the camera gets an effectively
                // unbounded room from the origin.
                if (!foundRoom) {
                    currentRoom.minX = 0;
                    currentRoom.minY = 0;
                    currentRoom.maxX = int.MaxValue;
                    currentRoom.maxY = int.MaxValue;
                }
            } else if (roomList.Length == 0) {
                // Used only before SetRoomList has supplied rooms; the default currentRoom then
                // acts as the only room in view.
                maxRoomsOverall = currentRoom.AsRect();
                if (roomsInCurrentView.Count == 0)
                    roomsInCurrentView.Add(currentRoom);
            }
        }

        /// <summary>
        /// Moves each edge of resizingRoom 7.5% of its remaining gap toward currentRoom each frame,
        /// for example 15 pixels when the gap is 200. If the target edge lies beyond the visible
        /// edge, the moving edge first jumps to the view edge, since the area it would cross is
        /// off-screen.
        /// </summary>
        private void resizeRoomStep() {
            // Without a level or hero controller the bounds snap straight to the room, with no
            // easing.
            if (level == null || level.heroMove == null) {
                resMinX = resizingRoom.minX = currentRoom.minX;
                resMaxX = resizingRoom.maxX = currentRoom.maxX;
                resMinY = resizingRoom.minY = currentRoom.minY;
                resMaxY = resizingRoom.maxY = currentRoom.maxY;
                return;
            }
            // Progress builds up in the res fields, so steps smaller than a pixel are not lost
            // when cast to the int edge.
            float smooth = 0.075f;
            if (resizingRoom.minX < currentRoom.minX) {
                resMinX += Math.Abs(resizingRoom.minX - currentRoom.minX) * smooth;
                // Named max, but this is the view's left edge on the X axis; the other branches
                // use Right, Top and Bottom the same way.
                int max = Left();
                if (resMinX < max && currentRoom.minX > max) {
                    resMinX = max;
                }
                resizingRoom.minX = (int)resMinX;
            } else if (resizingRoom.minX > currentRoom.minX) {
                resMinX -= Math.Abs(resizingRoom.minX - currentRoom.minX) * smooth;
                int max = Left();
                if (resMinX > max && currentRoom.minX < max) {
                    resMinX = max;
                }
                resizingRoom.minX = (int)resMinX;
            }

            if (resizingRoom.maxX < currentRoom.maxX) {
                resMaxX += Math.Abs(resizingRoom.maxX - currentRoom.maxX) * smooth;
                int max = Right();
                if (resMaxX < max && currentRoom.maxX > max) {
                    resMaxX = max;
                }
                resizingRoom.maxX = (int)resMaxX;
            } else if (resizingRoom.maxX > currentRoom.maxX) {
                resMaxX -= Math.Abs(resizingRoom.maxX - currentRoom.maxX) * smooth;
                int max = Right();
                if (resMaxX > max && currentRoom.maxX < max) {
                    resMaxX = max;
                }
                resizingRoom.maxX = (int)resMaxX;
            }

            if (resizingRoom.minY < currentRoom.minY) {
                resMinY += Math.Abs(resizingRoom.minY - currentRoom.minY) * smooth;
                int max = Top();
                if (resMinY < max && currentRoom.minY > max) {
                    resMinY = max;
                }
                resizingRoom.minY = (int)resMinY;
            } else if (resizingRoom.minY > currentRoom.minY) {
                resMinY -= Math.Abs(resizingRoom.minY - currentRoom.minY) * smooth;
                int max = Top();
                if (resMinY > max && currentRoom.minY < max) {
                    resMinY = max;
                }
                resizingRoom.minY = (int)resMinY;
            }

            if (resizingRoom.maxY < currentRoom.maxY) {
                resMaxY += Math.Abs(resizingRoom.maxY - currentRoom.maxY) * smooth;
                int max = Bottom();
                if (resMaxY < max && currentRoom.maxY > max) {
                    resMaxY = max;
                }
                resizingRoom.maxY = (int)resMaxY;
            } else if (resizingRoom.maxY > currentRoom.maxY) {
                resMaxY -= Math.Abs(resizingRoom.maxY - currentRoom.maxY) * smooth;
                int max = Bottom();
                if (resMaxY > max && currentRoom.maxY < max) {
                    resMaxY = max;
                }
                resizingRoom.maxY = (int)resMaxY;
            }

        }

        /// <summary>
        /// The weights divide the follow speed in Update only when they are above zero; for
        /// example, a weight of 2 halves the speed on that axis.
        /// </summary>
        public float getWeightX() {
            return speedModifierX;
        }

        public float getWeightY() {
            return speedModifierY;
        }

        public void setWeightX(float weight) {
            speedModifierX = weight;
        }

        public void setWeightY(float weight) {
            speedModifierY = weight;
        }

        /// <summary>
        /// Precondition: the target is set. In roaming mode the camera only mirrors its own
        /// position to the parent; otherwise it runs room finding, resizing, steering, clamping,
        /// effects and output, in that order.
        /// </summary>
        public override void Update(Sprite parent) {
            findCurrentRoom();
            resizeRoomStep();
            int targetX;
            int targetY;
            // The same -20 form that setTarget stores in oldY, so the two values compare directly.
            float oldTargetY = target.CameraY - 20;
            if (_spriteHandler.CameraRoaming) {
                parent.X = (int) x;
                parent.Y = (int) y;
                UpdateCrossHairs();
            } else {
                // On a frame where the target moved vertically, the aim becomes the target's
                // CameraCenterY and the vertical follow rate rises from its default 0.03 to 0.075.
                if (oldY != oldTargetY) {
                    oldTargetY = target.CameraCenterY;
                    oldY = target.CameraY - 20;
                    ySpeed = 0.075f;
                }

                // Raises hoverDelay by 0.02 per frame up to 1, so recovering from 0 takes 50
                // frames.
                if (hoverDelay < 1) {
                    hoverDelay = Math.Min(hoverDelay + 0.02f, 1);
                }
                if (!heroIsDead) {
                    // Room clamping is skipped when rooms are ignored, in the FollowOtus debug
                    // mode, or while the hero is dead.
                    if (!ignoreRooms && DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus) {
                        targetX = (int) Math.Min(Math.Max(minimumX(), target.CameraX), maximumX());
                        float hmin = minimumY();
                        float hmax = maximumY();
                        // Cutscenes aim at the raw CameraY instead of the adjusted vertical aim.
                        if (level != null && level.CutsceneIsPlaying) {
                            targetY = (int) Math.Min(Math.Max(hmin, target.CameraY), hmax);
                        } else {
                            targetY = (int) Math.Min(Math.Max(hmin, oldTargetY), hmax);  
                        }
                    } else {
                        targetX = target.CameraX;
                        targetY = (int) oldTargetY;
                    }

                } else {
                    targetX = target.CameraX;
                    targetY = (int) oldTargetY;
                }

                // Proportional follow: each frame covers 5% of the horizontal gap and ySpeed of
                // the vertical one, so a target 200 pixels away gives a first step of 10.
                if (!EaseIn) {
                    if (speedModifierX > 0) {
                        hSpeed = (targetX - baseX) * 0.05f / speedModifierX;
                    } else {
                        hSpeed = (targetX - baseX) * 0.05f;
                    }
                    if (speedModifierY > 0) {
                        vSpeed = (targetY - baseY) * ySpeed / speedModifierY;
                    } else {
                        vSpeed = (targetY - baseY) * ySpeed;
                    }

                } else {
                    // Ease mode accelerates and brakes at 0.1 per frame along the line toward the
                    // target.
                    float dir = Geometry.PointDirection(parent.X, parent.Y, targetX, targetY);
                    float dist = Geometry.PointDistance(parent.X, parent.Y, targetX, targetY);
                    Vector2 vector = new Vector2(hSpeed, vSpeed);
                    float length = 1;
                    if (easeOutSpeed == null)
                        length = Math.Abs(vector.Length() / 0.1f);
                    else {
                        length = Math.Abs(easeOutSpeed.Value / 0.1f);
                    }
                    // Braking distance at 0.1 per frame: at speed 2, length is 20 frames and the
                    // distance is 0.1 * 20 * 21 / 2 = 21 pixels.
                    float startEasingCoef = 0.1f * (length * (length + 1) / 2);
                    if (dist <= startEasingCoef) {
                        if (easeOutSpeed == null) {
                            // Records the speed once, so the braking distance stays fixed instead
                            // of shrinking as the camera slows.
                            easeOutSpeed = vector.Length();
                        }
                        float resDir = Geometry.PointDirection(0, 0, vector.X, vector.Y);
                        vector -= Geometry.ToVector(0.1f, resDir);
                        // Components below 0.11 are zeroed, so the last braking step does not
                        // leave a creeping drift.
                        if (Utility.Abs(vector.X) < 0.11f) {
                            vector.X = 0;
                        }
                        if (Utility.Abs(vector.Y) < 0.11f) {
                            vector.Y = 0;
                        }
                    } else if (vector.Length() < TargetSpeed) {
                        // Accelerates by 0.1 toward the target until it reaches TargetSpeed.
                        vector += Geometry.ToVector(0.1f, dir);
                        vector = Geometry.ToVector(vector.Length(), dir);
                    }
                    // Whatever the phase, the velocity is turned to point at the target while
                    // keeping its speed.
                    vector = Geometry.ToVector(vector.Length(), dir);
                    hSpeed = vector.X;
                    vSpeed = vector.Y;
                }
                // Saved before the move so orgY holds the pre-step position.
                orgY = baseY;

                if (lockX) {
                    baseX = target.CameraX;
                } else if(AntiShimmeringDisabled) {
                    baseX += hSpeed;
                } else {
                    // With anti-shimmering, each step is rounded with Utility.Round in layer
                    // pixels: hSpeed 1.3 at LayerScale 0.5 gives 2.6 before rounding.
                    baseX += Utility.Round(hSpeed / LayerScale);
                }

                if (lockY) {
                    baseY = target.CameraY;
                } else if (AntiShimmeringDisabled) {
                    baseY += vSpeed;
                } else {
                    baseY += Utility.Round(vSpeed / LayerScale);
                }

                // Hard clamp after the move, applied only while hero input is enabled, so scripted
                // sequences can carry the camera past the room.
                if (!ignoreRooms && DebugInfo.CamSetting != DebugInfo.CameraSetting.FollowOtus && level != null && level.heroMove != null && !(bool)level.heroMove.InputDisabled) {
                    if (baseX < minimumX()) {
                        baseX = minimumX();
                    }
                    if (baseY < minimumY()) {
                        baseY = minimumY();
                    }
                    if (baseY > maximumY()) {
                        baseY = maximumY();
                    }
                    float maxX = maximumX();
                    if (baseX > maxX) {
                        baseX = maximumX();
                    }
                }
                
                // Each effect adds into offsetX and offsetY, which carry over between frames.
                VerticalShake();
                UneasyMotion();
                Stir();
                WildShake();

                // Pulls the offsets back toward zero each frame with Utility.EaseTowards, which
                // lets shakes and sway settle.
                offsetX = Utility.EaseTowards(offsetX, 0.05f, 0f);
                offsetY = Utility.EaseTowards(offsetY, 0.05f, 0f);

                //if disable camera effects was set to true, ignore shake and lock camera to original position
                if (!GameInfo.Options.DisableShake)
                {
                    fullX = baseX + offsetX + CamTargetOffset.X;
                    fullY = baseY + offsetY + CamTargetOffset.Y;
                } 
                else
                {
                    fullX = baseX;
                    fullY = baseY;
                }


                // Floored so the parent sprite sits on whole pixels.
                parent.X = Utility.Floor(x);
                parent.Y = Utility.Floor(y);
                UpdateCrossHairs();
                // Rebuilt from the new position, so ViewRect shows this frame's view.
                viewRect = new Rectangle(getLeftScreenX(), getTopScreenY(), getRealScreenWidth(), getRealScreenHeight());
            }
        }

        /// <summary>
        /// Decides visibility, position and fade of the crosshair. A debug screen forces it
        /// visible; otherwise it is hidden when disabled in DebugInfo. Mouse mode shows it unless
        /// hidden; gamepad mode shows it only while aiming as Gunner outside cutscenes.
        /// </summary>
        private void UpdateCrossHairs()
        {
            if (crossHairs != null)
            {
                var debug = GameInfo.ScreenManager.GetFirstScreen<DebugScreen>();
                if (debug.HasValue)
                    crossHairs.Visible = true;
                else if (!DebugInfo.CrosshairEnabled)
                {
                    crossHairs.Visible = false;
                    return;
                }

                if (Input.mouseControl)
                {
                    if (!CrossHairsHidden)
                    {
                        crossHairs.Visible = true;
                    }
                }
                else
                {
                    // A moved right stick or a focused enemy both count as aiming.
                    var thumbData = Input.padState.ThumbSticks;
                    bool stickData = thumbData.Right != Vector2.Zero;
                    bool focusData = Input.FocusedEnemy != null;

                    if (level != null && level.heroMove !=null &&( stickData || focusData) && level.heroMove.cursorType == CrossHairType.Gunner && !level.CutsceneIsPlaying)
                    {
                        crossHairs.Visible = true;
                    }
                    else
                    {
                        crossHairs.Visible = false;
                    }
                }

                // With a gamepad and a visible throw arc, the crosshair marks where the arc lands,
                // drawn at 0.75 alpha.
                if (ThrowArcRender != null && ThrowArcRender.IsVisible() && !Input.mouseControl)
                {
                    var finalPos = ThrowArcRender.GetFinalPos();
                    int left = getLeftScreenX();
                    int top = getTopScreenY();
                    // World to screen: an arc ending at X 500 with the view's left edge at 300 and
                    // LayerScale 2 lands at screen X 400.
                    finalPos.X = (finalPos.X - left) * LayerScale;
                    finalPos.Y = (finalPos.Y - top) * LayerScale;
                    crossHairs.X = (int)finalPos.X;
                    crossHairs.Y = (int)finalPos.Y;
                    crossHairs.Visible = true;
                    crossHairs.Alpha = 0.75f;
                }
                else
                {
                    crossHairs.X = (int) Input.mousePos.X;
                    crossHairs.Y = (int) Input.mousePos.Y;
                }
                
                // && binds tighter than ||, so HideCursor fades the crosshair even when
                // EnableCrosshairInCutscene is set; alpha moves 0.05 per frame, so a full fade
                // takes 20 frames.
                if (HideCursor || (level != null && level.CutsceneIsPlaying) && !EnableCrosshairInCutscene)
                {
                    crossHairs.Alpha = Utility.StepTowards(crossHairs.Alpha, 0.05f, 0f);
                }
                else
                {
                    crossHairs.Alpha = Utility.StepTowards(crossHairs.Alpha, 0.05f, 1f);
                }
            }
        }

        /// <summary>
        /// Raises the magnitude by 1 every 10 stir steps until it reaches the target, then lowers
        /// both every magnitude*30 steps to wind down. A target of 2 peaks at step 20, drops to 1
        /// at step 60 and stops at step 90.
        /// </summary>
        private void Stir() {
            if (targetStirMagnitude != 0) {
                StirMotion();
                if (stirMagnitude < targetStirMagnitude) {
                    if (stirStep % 10 == 0) {
                        stirMagnitude++;
                    }
                } else if (stirStep % (stirMagnitude * 30) == 0 && stirStep != 0) {
                    stirMagnitude--;
                    targetStirMagnitude--;
                }
            }
        }

        /// <summary>
        /// A new kick lands every third tick, alternating in sign and shrinking by the fade amount:
        /// amount 4 with fade 0.5 gives 4, -3.5, 3 and so on down to 1, then stops.
        /// </summary>
        private void VerticalShake() {
            if (shakeAmount > 0 && level.ticks%3==0) {
                shakeY = shakeOffset*shakeAmount;
                shakeAmount -= shakeFadeAmount;
                shakeOffset*=-1;
                if (shakeAmount <= 0) {
                    shakeAmount = 0;
                    shakeY = 0;
                }
            }
            // shakeY is added on every frame, not only on kick ticks, so the displacement builds
            // up between kicks until EaseTowards pulls it back.
            offsetY += shakeY;
        }

        /// <summary>
        /// Each active frame adds a kick whose angle turns a half turn from the last one, plus up
        /// to a random 45 when randomized, so the view bounces from side to side.
        /// </summary>
        private void WildShake() {
            if (wildshakeOffset > 0) {
                wildshakeCooldown--;
                if (wildshakeCooldown <= 0) {
                    // Decremented to zero on the next call, so a kick fires every frame.
                    wildshakeCooldown = 1;
                    if (randomizeWildShake) {
                        wildshakeAngle += Geometry.Rad(180 + Utility.Randomize(45));
                    } else {
                        wildshakeAngle += Geometry.Rad(180);
                    }
                    Vector2 vec = Geometry.ToVector(wildshakeOffset, wildshakeAngle);
                    wildshakeOffset -= wildshakeDecay;
                    offsetX += vec.X;
                    offsetY += vec.Y;
                    // Ends once strength falls to 1 or less, and resets the angle for the next
                    // shake.
                    if (wildshakeOffset <= 1) {
                        wildshakeOffset = 0;
                        wildshakeAngle = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds directly into the shared offsets, which the easing in Update pulls back toward zero
        /// each frame.
        /// </summary>
        public void UpdateSway(float swayX, float swayY) {
            offsetX += swayX;
            offsetY += swayY;
        }

        /// <summary>
        /// A damped spring around the offsets: every 20 ticks a 0.05 kick in a random direction,
        /// and each frame a pull back of 6% of the current offset.
        /// </summary>
        private void UneasyMotion() {
            if (Uneasy) {
                Vector2 currentStir = new Vector2(offsetX, offsetY);
                if (level.ticks % 20 == 0) {
                    uneasyVelocity += Geometry.ToVector(0.05f, GamedevUtility.Rad.Random);
                }
                uneasyVelocity += -currentStir * 0.06f;
                currentStir += uneasyVelocity;
                offsetX = currentStir.X;
                offsetY = currentStir.Y;
            }
        }

        /// <summary>
        /// Eight-frame nudge pattern scaled by stirMagnitude. The step is incremented before the
        /// switch, so after a reset the cycle starts at step 1 and wraps back to 0 at step 8.
        /// </summary>
        private void StirMotion() {
            int finalX = 0, finalY = 0;
            step++;
            stirStep++;
            switch (step) {
                case 0:
                case 1:
                    finalY = 0;
                    finalX = 0;
                    break;
                case 2:
                    finalX = 0;
                    finalY = -stirMagnitude;
                    break;
                case 3:
                    finalY = 0;
                    finalX = 0;
                    break;
                case 4:
                    finalX = stirMagnitude;
                    finalY = stirMagnitude;
                    break;
                case 5:
                    finalY = 0;
                    finalX = 0;
                    break;
                case 6:
                    finalX = 0;
                    finalY = -stirMagnitude;
                    break;
                case 7:
                    finalX = -stirMagnitude;
                    finalY = stirMagnitude;
                    break;
                case 8:
                    finalX = -stirMagnitude;
                    finalY = stirMagnitude;
                    step = 0;
                    break;
            }
            offsetX += finalX;
            offsetY += finalY;
        }

        /// <summary>
        /// UpdateCrossHairs reads this to pin the gamepad crosshair to the arc's landing point.
        /// </summary>
        public void SetThrowArcRender(ThrowArcRenderer throwArc)
        {
            ThrowArcRender = throwArc;
        }
    }
}
