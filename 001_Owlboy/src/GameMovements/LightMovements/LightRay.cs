/*
 * Makes a hidden sprite into a light source and adds it to the level's NPC list when it has a
 * sprite ID. Update is overridden to do nothing, so no per-frame work happens here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GamedevUtility;

using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightSystem;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.LightMovements
{
	public class LightRay : LightSource
    {
        float brightnessFactor = 0;

        public LightRay(Level level, TextureSprite self)
            : base(level, self, false, 0)
        {
            self.Visible = false;

            if (Utility.IsNotNull(self.spriteID))
            {
                level.AddToNpcList(self);
            }
        }

        public override void Update(Sprite parent)
        {
        }
    }
}
