/*
 * Blue chest built on the hidden chest, but LoadAdditionalContent makes it visible, opaque and
 * under gravity before the base runs. As a result it skips the hidden fade-in and is opened like
 * any landed hidden chest. Update adds nothing to the base behaviour.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements
{
    public class ChestTapped : ChestHidden
    {
        public ChestTapped(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            self.SetNewTexture(64, 64, "Misc//spr_TreasureChestBlue_64x64");

            anim.setAnimationDetails(1, 3, 0, 0, .12f, 2);
            anim.setAnimationDetails(2, 5, -1, 1, .12f, -1);
            anim.setAnimationDetails(3, 4, 0, 0, .12f, 4);

            self.zOrder = int.MinValue;
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();

            SetCoinSpeed(3, 1);
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            isAppear = true;

            self.UpdateOffscreen = true;
            self.Visible = true;
            self.Alpha = 1;

            grav.active = true;
            grav.force = 0;
            grav.ActiveOffScreen = true;
            isAppear = true;
            base.LoadAdditionalContent();
        }  
        
        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }
}
