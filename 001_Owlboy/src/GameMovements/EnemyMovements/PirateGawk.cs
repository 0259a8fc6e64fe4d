/*
 * Gives a gawk enemy a different set of textures, a body sheet plus six animation strips, then
 * loads them and sets a bottom-centred origin.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateGawk : EnemyGawkMovement
    {
        public PirateGawk(Level level, TextureSprite self) : base(level, self)
        {
            self.SetNewTexture(79, 68, "Characters\\Juane\\spr_GawkJuane_79x68",
            "Enemies\\Gawk\\upsideDown_strip2", //2
            "Enemies\\Gawk\\spread_strip5", //3
            "Enemies\\Gawk\\fall_strip6", //4
            "Enemies\\Gawk\\sprGawkHurt_81x70", //5
            "Enemies\\Gawk\\gawkGreenTrapped_strip2", //6
            "Enemies\\Gawk\\Mask\\fly_strip6"); // 7

            self.LoadTexture();
            self.setOriginBottom();
        }
    }
}
