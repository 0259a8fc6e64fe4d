/*
 * Sets up the dream scene: the constructor removes its own sprite, and LoadAdditionalContent shows
 * the health bar again. CreateCloud places a tinted mist sprite that drifts with a SaunaMist
 * animator of range 15. The mist texture is picked from the index. GetColorFromArgs turns a
 * semicolon-separated text into a color.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DreamCloudManager : SpriteAnimator
    {
        public DreamCloudManager(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.destroy();
        }

        public override void LoadAdditionalContent()
        {
            level.guiUpdater.healthBar.Hide = false;
            base.LoadAdditionalContent();
        }

        private void CreateCloud(int x, int y, Color color, int index)
        {
            // For non-negative indexes the remainder is 0 or 1, so even indexes get the 50x10 mist
            // and odd ones the 60x11 mist.
            int mod = index % 2;
            SpriteList layer = self.Layer;

            TextureSprite mist = null;

            switch (mod)
            {
                case 0:
                    mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_50x10",50,10, x, y, layer, true);
                    break;
                case 1:
                    mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_60x11",60,11, x, y, layer, true);
                    break;
                case 2:
                    mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_99x22", 99,22, x, y, layer, true);
                    break;
                default:
                    mist = TextureSprite.CreateSprite(level, @"Levels\Dream\whiteMist_50x10",50,10, x, y, layer, true);
                    break;
            }

            mist.Tint = color;
            mist.AddAnimator(new SaunaMist(level, mist) { Range = 15 });
            
        }

        private Color GetColorFromArgs(string arg)
        {
            // "255;128;0" gives Color(255, 128, 0). Empty entries are dropped, so "255;;128;0"
            // reads the same, and fewer than three numbers makes the indexing throw.
            string[] parts = arg.Split(";".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

            int r = parts[0].AsInt();
            int g = parts[1].AsInt();
            int b = parts[2].AsInt();

            return new Color(r, g, b);

        }

    }
}
