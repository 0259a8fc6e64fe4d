/*
 * Moves every star in layer 0 vertically by one shared offset that accelerates and damps each
 * update, and shakes the camera once the speed grows. Each star's original Y is captured at load,
 * and each star is then placed relative to its own captured value.
 */
using System.Linq;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    class EndDreamFallManager : SpriteAnimator
    {
        readonly ShiftableSpriteList starLayer;
        float offset;
        float velocity;
        float accel;
        float[] origYs;

        public EndDreamFallManager(Level level, TextureSprite self)
            : base(level, self)
        {
            self.UpdateOffscreen = true;
            starLayer = _spriteHandler.GetLayer( 0 ) as ShiftableSpriteList;
            if ( starLayer == null )
            {
                throw new System.Exception( "The star layer needs to be a ShiftableSpriteList. Set this in the editor in the Layers tab." );
            }

        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // origYs is matched to stars by index, so the layer must keep the same stars in the
            // same order after loading.
            origYs = starLayer.Select(s => (float)s.Y).ToArray();
        }

        public void SetAccel( float accel )
        {
            this.accel = accel;
        }

        public override void Update( Sprite parent )
        {
            base.Update( parent );

            // Because v becomes (v + accel) * 0.995 each update, the speed settles at 199 times
            // accel.
            velocity += accel;
            velocity *= 0.995f;
            offset += velocity;
            starLayer.OffsetY = (int)offset;

            float range = -0.2f;
            int min = 0;
            // The shake grows as velocity becomes more negative: velocity -0.4 gives closeTo 2 and
            // magnitude 2. A positive velocity gives a negative magnitude, so no shake.
            float closeTo = (velocity - min) / (range - min);
            int magnitude = Utility.Round(1 * closeTo);

            if(magnitude > 0)
                level.cam.SetWildShake(magnitude, 0.2f, 3);

            for ( int i = 0; i < starLayer.Count; i++ )
            {
                var s = starLayer[i];
                var orig = origYs[i];
                s.Y = (int) (orig + offset);
            }
        }
    }
}
