/*
 * Slides the door vertically, between origPos.Y when open and one height further down when closed,
 * following openFactor with an ease-out sine. With hidewhenopen set, the door becomes fully
 * transparent whenever it ends up open. Any closing or instant close makes it opaque again.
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
    public class HiddenDoorVertical : HiddenDoorBase
    {
        readonly bool hideWhenOpen;

        public HiddenDoorVertical(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            // Read after the base constructor has run, which works because the base places the
            // door only in LoadAdditionalContent.
            this.hideWhenOpen = args.GetMaybe<bool>("hidewhenopen").OrElse(false);
        }

        public override void OpenInstantly()
        {
            self.Y = (int)this.origPos.Y;
            base.OpenInstantly();

            if (this.hideWhenOpen)
            {
                self.Alpha = 0;
            }
            else
            {
                self.Alpha = 1;
            }
        }

        public override void CloseInstantly()
        {
            self.Y = (int)this.origPos.Y + self.Height;
            base.CloseInstantly();
            self.Alpha = 1;
        }

        protected override void UpdatePos()
        {
            // openFactor 1 puts Y at origPos.Y + Height, the placed position; openFactor 0 puts it
            // one height higher.
            self.Y = (int)Tween.ByFunction(this.origPos.Y, this.origPos.Y + self.Height, this.openFactor, Tween.EaseOutSine);
            base.UpdatePos();
        }

        public override void CloseEffect()
        {
            for (int i = 0; i < 5; i++)
            {
                // Five explosions just above the bottom edge, within 16 of its middle.
                var point = new Vector2(self.RealDestRect.Center.X + 16 - 32.Randomize(), self.RealDestRect.Bottom - 16.Randomize());
                level.effects.CreateSmallExplosion(point, self.Layer);
            }
            
            base.CloseEffect();
        }

        protected override void OnOpen()
        {
            base.OnOpen();
            // An animated open ends invisible only when hideWhenOpen is set, as OpenInstantly does.
            if (this.hideWhenOpen)
            {
                self.Alpha = 0;
            }
            else
            {
                self.Alpha = 1;
            }
        }

        /// <summary>
        /// Alpha returns to 1 as closing starts, so a hidden door is visible for the whole slide.
        /// </summary>
        public override void Close()
        {
            base.Close();
            self.Alpha = 1;
        }

        protected override void OnClose()
        {
            base.OnClose();
        }
    }
}
