/*
 * Applies scripted changes to the Level passed to the constructor: it toggles backdrop visibility,
 * removes or copies collision, triggers stored sprites, shakes the camera and sets cloud
 * velocities. Every method finds its targets by hard-coded string keys into the level's layer
 * dictionary and stored sprites, so these names must match the loaded map. BreakRightWall runs the
 * longest sequence and ends by calling ActivateDebris and PlaceLedge, and PlaceLedge reaches the
 * collision grid through CopyCols. HideForegroundLayers and ShowForegroundLayers are a matched
 * pair over the same three layers.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements {
    public class PortedLuaFunctions {
        /// <summary>
        /// The level that every method edits; it is set once in the constructor and never replaced.
        /// </summary>
        Level level;
        public PortedLuaFunctions(Level level) {
            this.level = level;
        }

        /// <summary>
        /// Sets HideBackdrops on the same three layers that ShowForegroundLayers clears, so a layer
        /// added to one method must also be added to the other to keep them symmetric.
        /// </summary>
        public void HideForegroundLayers() {
            level.layerDictionary["aboveLayer"].HideBackdrops = true;
            level.layerDictionary["abovePara1"].HideBackdrops = true;
            level.layerDictionary["walls"].HideBackdrops = true;
        }

        public void ShowForegroundLayers() {
            level.layerDictionary["aboveLayer"].HideBackdrops = false;
            level.layerDictionary["abovePara1"].HideBackdrops = false;
            level.layerDictionary["walls"].HideBackdrops = false;
        }

        public void CreateHoleUnderPirateShip() {
            // Passes the coordinate pair 534,106 and 538,106 to RemoveCollision, then hides the
            // three break-wall backdrops on the walls layer.
            level.RemoveCollision(534, 106, 538, 106);
            level.HideBackdrop("walls", "alphonseBreakWall");
            level.HideBackdrop("walls", "alphonseBreakWall2");
            level.HideBackdrop("walls", "alphonseBreakWall3");
        }

        public void BreakRightWall(bool shouldCreateDebris) {
            // Only the debris explosion depends on the flag; the backdrop swaps, totem, shake,
            // room and collision changes below run either way.
            if (shouldCreateDebris) 
                level.storedSprites["RightWallCollapse"].MustGetAnimator<OBLibCollapseRight>().Explode();

            // Replaces the intact wall and crash backdrops with broken-wall and broken-floor ones
            // across the parallax, above and floor layers.
            level.SetBackdropVisible("parallaxWalls", "brokenrightwall", true);
            level.SetBackdropVisible("parallaxWalls", "rightwall-notcrashed", false);
            level.SetBackdropVisible("parallaxBackground", "crash-5", false);
            level.SetBackdropVisible("abovePara1", "front-1", false);
            level.SetBackdropVisible("abovePara1", "front-2", false);
            level.SetBackdropVisible("aboveLayer", "weirdRock", true);
            level.SetBackdropVisible("parallaxWalls", "brokenFloor-1", true);
            level.SetBackdropVisible("floorPara1", "brokenFloor-2", true);
            level.SetBackdropVisible("floorPara2", "brokenFloor-3", true);
            level.SetBackdropVisible("floorPara3", "brokenFloor-4", true);

            level.storedSprites["RelicTotem"].MustGetAnimator<RelicTotem>().Show();

            level.cam.SetWildShake(10, 0.2f, 3, null);

            // Room index 7 is activated and collision between 136,10 and 136,29 is removed after
            // the visual changes and before the debris and ledge steps.
            level.SetRoomActive(7, true);
            level.RemoveCollision(136, 10, 136, 29);

            // These run last: ActivateDebris flags seven sprites to update offscreen, and
            // PlaceLedge copies a block of collision cells.
            ActivateDebris();                
            PlaceLedge();
        }

        void PlaceLedge() {
            // Through CopyCols this becomes a 111 by 64 rectangle at grid 2313,760, copied to
            // 2136,425.
            CopyCols(2313, 760,        //minX, minY
                     2424, 824,        //maxX, maxY
                     2136, 425);       //toX, toY
        }

        void ActivateDebris() {
            // Sets UpdateOffscreen on three debris sprites and four foreground debris sprites, so
            // they keep updating while not on screen.
            level.storedSprites["debris-1"].UpdateOffscreen = true;
            level.storedSprites["debris-2"].UpdateOffscreen = true;
            level.storedSprites["debris-3"].UpdateOffscreen = true;
            level.storedSprites["foregrounddebris-1"].UpdateOffscreen = true;
            level.storedSprites["foregrounddebris-2"].UpdateOffscreen = true;
            level.storedSprites["foregrounddebris-3"].UpdateOffscreen = true;
            level.storedSprites["foregrounddebris-4"].UpdateOffscreen = true;
        }

        /// <summary>
        /// Turns corner coordinates into a Rectangle and a destination Point for CopyCollisions.
        /// Width and height are max minus min with no +1; for example, 2424 - 2313 = 111 and 824 -
        /// 760 = 64.
        /// </summary>
        void CopyCols(int minGridX, int minGridY, int maxGridX, int maxGridY, int toX, int toY) {
            int w = maxGridX - minGridX,
                h = maxGridY - minGridY;

            var srcGrid = new Rectangle(minGridX, minGridY, w, h);
            var destPoint = new Point(toX, toY);

            level.col.CopyCollisions(srcGrid, destPoint);
        }

        public void PartClouds() {
            // The base speed is scaled per cloud: 0.75 gives 0.225, 0.5 gives 0.15 and 0.20 gives
            // 0.06. Clouds 1 to 3 share 0.225 at 180 degrees, clouds 6 and 11 use 0 degrees, and
            // cloud 5 uses -90 degrees; clouds 4 and 7 to 10 are left alone.
            float speed = 0.3f;

            GetCloud(1).SetVelocityWithDeg(speed * 0.75f, 180f);
            GetCloud(2).SetVelocityWithDeg(speed * 0.75f, 180f);
            GetCloud(3).SetVelocityWithDeg(speed * 0.75f, 180f);
            GetCloud(5).SetVelocityWithDeg(speed * 0.20f, -90f);
            GetCloud(6).SetVelocityWithDeg(speed * 0.75f, 0f);
            GetCloud(11).SetVelocityWithDeg(speed * 0.5f, 0f);
        }

        /// <summary>
        /// Builds the stored-sprite key by appending the number, so 5 gives "cloud-5", then takes
        /// that sprite's EOWCloudPiece animator through MustGetAnimator.
        /// </summary>
        EOWCloudPiece GetCloud(int cloudNumber) {
            return level.storedSprites["cloud-" + cloudNumber].MustGetAnimator<EOWCloudPiece>();
        }

        public void DestroyHangarWall() {
            // Destroys the two layer-1 hangar sprites, then hides sixteen hangar backdrops spread
            // over walllayer, aboveLayer and darkBackLayer.
            level.storedSprites["hangarlayer1-1"].destroy();
            level.storedSprites["hangarlayer1-2"].destroy();

            level.SetBackdropVisible("walllayer", "hangarlayer1-3", false);
            level.SetBackdropVisible("walllayer", "hangarlayer2-3", false);
            level.SetBackdropVisible("walllayer", "hangarlayer3-3", false);
            level.SetBackdropVisible("walllayer", "hangarlayer3-6", false);
            level.SetBackdropVisible("aboveLayer", "hangarlayer2-1", false);
            level.SetBackdropVisible("aboveLayer", "hangarlayer2-2", false);
            level.SetBackdropVisible("aboveLayer", "hangarlayer3-1", false);
            level.SetBackdropVisible("aboveLayer", "hangarlayer3-2", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer1-4", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer1-5", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer2-4", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer2-5", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer3-4", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer3-5", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer3-7", false);
            level.SetBackdropVisible("darkBackLayer", "hangarlayer3-8", false);
        }
    }
}
