/*
 * Shows a power icon on a 47-frame ring animation that fills while a cooldown counts down.
 * SetCooldown picks the icon row and starts the countdown. Update maps the remaining count onto
 * frames 0–40, then steps through frames 40–46. Meanwhile appearFactor slides the icon in and,
 * from frame 44, out, deactivating it once faded.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements {
	public class CooldownIcon : SpriteAnimator {

		private TextureSprite sprPowerIcon;
		private TextureSpriteAnimator anims;
		private float appearFactor = 0;
		private float cooldown = 0;
		private float cooldownMax = 0;
		/// <summary>
		/// Fractional frame position; the float lets the closing frames advance by 0.2 per update.
		/// </summary>
		private float currentFrame = 0;

		public CooldownIcon( Level level, TextureSprite self ) : base( level, self ) {
			self.CreateAnimations( level, 1, true );
			self.DefineAnimation( 47, 0, 0, 0.0f );
			anims = self.Animator;

			sprPowerIcon = TextureSprite.CreateSprite( level, "imgStatusIcons", 14, 14, self.X + 7, self.Y + 7, self.Layer, true );
			active = false;
		}

		public override void Update( Sprite parent ) {
			base.Update( parent );
			if( active ) {
				if ( anims.CurrentFrame < 40 ) {
					if ( cooldown > 0 ) {
						cooldown--;
						// Frame is the fraction already elapsed times 40. Example: cooldownMax 100
						// with 75 left gives cd 0.75 and frame 10; it reaches 40, with the full
						// sound, when cooldown hits 0.
						float cd = cooldown / cooldownMax;
						currentFrame = (int)( ( 1 - cd ) * 40 );
						anims.CurrentFrame = (int)currentFrame;
						if ( anims.CurrentFrame == 40 ) {
							AudioManager.PlaySound( "CooldownIconFull", "sndItemFull" );
						}
					}
				} else if ( anims.CurrentFrame < 46 ) {
					// At 0.2 per update, frames 40 to 46 take about 30 updates.
					currentFrame += 0.2f;
					anims.CurrentFrame = (int)currentFrame;
					
				}
				if ( anims.CurrentFrame < 44 ) {
					if ( appearFactor < 1 ) {
						// Slides in over 10 updates, and out over 20 at 0.05, after frame 44.
						appearFactor += 0.1f;
						if ( appearFactor >= 1 ) {
							appearFactor = 1;
						}
					}
				} else {
					if ( appearFactor > 0 ) {
						appearFactor -= 0.05f;
						if ( appearFactor <= 0 ) {
							active = false;
						}
					}
				}

				// appearFactor 0 puts the top at y 360 and 1 at y 326, eased; the power icon stays
				// 7 pixels inside the ring.
				int top = (int)Tween.ByFunction( 360, 326, appearFactor, Tween.EaseOutSine );
				self.SetPosition( self.X, top );
				sprPowerIcon.SetPosition( self.X + 7, self.Y + 7 );
				if ( level.CutsceneIsPlaying ) {
					self.Visible = false;
					sprPowerIcon.Visible = false;
				} else {
					self.Visible = true;
					sprPowerIcon.Visible = true;
				}
			}
		}

		public void SetCooldown(string iconName, int newCooldown  ) {
			// Each case selects a 14-pixel row of the status icon strip; an unknown name keeps the
			// row already shown.
			switch ( iconName ) {
				case "sword":
					sprPowerIcon.SetSourceRectY( 0 * 14 );
					break;
				case "boot":
					sprPowerIcon.SetSourceRectY( 1 * 14 );
					break;
				case "hp":
					sprPowerIcon.SetSourceRectY( 2 * 14 );
					break;
				case "shield":
					sprPowerIcon.SetSourceRectY( 3 * 14 );
					break;
			}
			active = true;
			cooldownMax = newCooldown;
			cooldown = newCooldown;
			anims.CurrentFrame = 0;
		}
    }
}
