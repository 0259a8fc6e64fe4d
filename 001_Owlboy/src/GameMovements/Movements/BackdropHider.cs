/*
 * Hides a numbered run of backdrops on one layer, configured by four arguments: layer name, id
 * prefix, and the inclusive lowest and highest suffix. Hide also plays a sound, shakes the camera
 * and sets off 25 small explosions; HideNoExplosion only hides.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BackdropHider : SpriteAnimator
    {
        private string layer;
        private string backdropId;
        private int minId;
        private int maxId;

        public BackdropHider(Level level, TextureSprite self, string[] args) : base(level, self) {
            layer = args[0];
            backdropId = args[1];
            minId = args[2].AsInt();
            maxId = args[3].AsInt();
        }

        public void Hide() {
            AudioManager.PlaySound("hideBackdrop", "explode");
            level.cam.SetWildShake(12, 0.5f, 3);

            // Ids are prefix plus number, so prefix wall with bounds 2 and 4 hides wall2, wall3
            // and wall4.
            for (var i = minId; i <= maxId; i++) {
                level.HideBackdrop(layer, backdropId + i);
            }

            // Explosions land at random points in the first defined rectangle and are skipped when
            // no rectangles are defined.
            if (self.definedRectangles != null) {
                for (int i = 0; i < 25; i++) {
                    var pos = self.definedRectangles[0];
                    var x = pos.X + pos.Width.Randomize();
                    var y = pos.Y + pos.Height.Randomize();
                    var exPos = new Vector2(x, y);
                    level.effects.CreateSmallExplosion(exPos, self.Layer);
                }
            }
        }

        public void HideNoExplosion() {

            for (var i = minId; i <= maxId; i++) {
                level.HideBackdrop(layer, backdropId + i);
            }
        }

        
    }
}
