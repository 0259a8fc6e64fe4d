/*
 * A backdrop whose visibility is switched by camera position. Each defined rectangle pairs with
 * the argument at the same index: when the view centre enters a rectangle, the sprite is shown if
 * that argument is "show" and hidden otherwise. Outside every rectangle the last setting stays in
 * effect.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements;

public class PopupBackdrop : SpriteAnimator {
    bool[] showList;
    public PopupBackdrop( Level level, TextureSprite self, Arguments args ) : base( level, self ) {
        self.Visible = false;
        showList = new bool[ args.Count ];
        for ( var i = 0; i < args.Count; i++ ) {
            showList[ i ] = args[ i ] == "show";
        }
        // The rectangle and argument counts must match, or construction throws.
        if ( self.definedRectangles.Count != args.Count ) {
            throw new ArgumentException( "Please define as many rects as there are args." );
        }
    }

    public override void Update( Sprite parent ) {
        for ( var i = 0; i < self.definedRectangles.Count; i++ ) {
            var rect = self.definedRectangles[ i ];
            var point = level.cam.GetCenterOfView().AsPoint();
            // Where rectangles overlap, the highest index wins: with args "show" then "hide", a
            // point inside both hides the sprite.
            if ( rect.Contains( point ) ) {
                self.Visible = showList[ i ];
            }
        }
        base.Update( parent );
    }
}
