/*
 * Slides a cutscene letterbox bar, top or bottom, onto the screen while a cutscene plays and back
 * out afterwards. offset counts 5 pixels per frame up to 100 (20 frames) and down to 0, where the
 * bar is hidden.
 */
using GamedevUtility;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements {
    public class CutsceneFrame : SpriteAnimator {

		private bool top;
		private int offset = 0;

        public CutsceneFrame(SpriteHandler sprHandler, TextureSprite self, bool top)
            : base (sprHandler)
        {
			this.top = top;

        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
			if ( level.CutsceneIsPlaying ) {
				if ( offset < 100 ) {
					offset += 5;
				}
				parent.Visible = true;
				parent.X = level.cam.getLeftScreenX() - 100;
				if( top ) {
					// At full offset the top bar's Y is 100 pixels above the camera top; the
					// bottom bar's Y is 100 pixels above the screen bottom.
					parent.Y = level.cam.getTopScreenY() - 200 + offset;
				} else {
					parent.Y = level.cam.getTopScreenY() + level.cam.getRealScreenHeight() - offset;
				}
			} else {
				if ( offset > 0 ) {
					offset -= 5;
					if ( offset <= 0 ) {
						parent.Visible = false;
					}
				}
			}
        }
    }
}
