/*
 * A backdrop sprite shown only while the centre of the camera view lies inside one of its defined
 * rectangles. This is checked afresh every update, and with no rectangles the sprite stays hidden.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements;

public class HidingBackdrop : SpriteAnimator {
    public HidingBackdrop( Level level, TextureSprite self, Arguments args ) : base( level, self ) {
        self.Visible = false;
    }

    public override void Update( Sprite parent ) {
        var visible = false;
        // Any one matching rectangle is enough; a later rectangle that misses cannot hide the
        // sprite again.
        for ( var i = 0; i < self.definedRectangles.Count; i++ ) {
            var rect = self.definedRectangles[ i ];
            var point = level.cam.GetCenterOfView().AsPoint();
            if ( rect.Contains( point ) ) {
                visible = true;
            }
        }
        self.Visible = visible;
        base.Update( parent );
    }
}
