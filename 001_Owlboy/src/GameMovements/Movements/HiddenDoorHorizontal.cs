/*
 * Slides the door sideways, between origPos.X when open and one width further right when closed,
 * following openFactor with an ease-out sine. The instant versions set X before the base updates
 * the state and the collision.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class HiddenDoorHorizontal : HiddenDoorBase
    {
        public HiddenDoorHorizontal(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
        }

        public override void OpenInstantly()
        {
            self.X = (int)this.origPos.X;
            base.OpenInstantly();
        }

        public override void CloseInstantly()
        {
            self.X = (int)this.origPos.X + self.Width;
            base.CloseInstantly();
        }

        protected override void UpdatePos()
        {
            // With width 60 and origPos.X at 100, openFactor 1 puts X at 160, the placed position,
            // and openFactor 0 puts it at 100.
            self.X = (int)Tween.ByFunction(this.origPos.X, this.origPos.X + self.Width, this.openFactor, Tween.EaseOutSine);
            base.UpdatePos();
        }

        public override void CloseEffect()
        {
            // Five extra explosions scattered around the middle of the right edge, before the base
            // sound and shake.
            for (int i = 0; i < 5; i++)
            {
                var point = new Vector2(self.RealDestRect.Right + 16 - 32.Randomize(), self.RealDestRect.Center.Y + 16 - 32.Randomize());
                level.effects.CreateSmallExplosion(point, self.Layer);
            }
            
            base.CloseEffect();
        }
    }
}
