/*
 * Drives the gunner cooldown GUI sprite through its animation states. StartCooldown sets the speed
 * of animation 2, plays animation 1 and nudges the gunner icon 4 pixels left. Update waits for
 * animation 2 to finish, then plays the ready sound, switches to animation 3 and resets the tint;
 * frame 8 of animation 3 puts the icon back. IsReady treats animations 0 and 3 as usable.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements {
    public class CooldownGunnerMovement : SpriteAnimator {
		private TextureSpriteAnimator anims;
		private TextureSprite gunnerIcon;
		private TintController tintController;

		public CooldownGunnerMovement( Level level, TextureSprite self, SpriteHandler guiSpriteHandler, TextureSprite gunnerIcon ) : base( guiSpriteHandler, self ) {
			anims = self.Animator;
			anims.setAnimation( 0, false, 0 );
			this.gunnerIcon = gunnerIcon;
			// Added as a second animator so FailTeleport can flash the sprite red and Update can
			// return it to white.
			tintController = new TintController( level, self, Color.White, 1f );
			self.AddAnimator( tintController );
		}

		public override void Update( Sprite parent ) {
			base.Update( parent );
			if ( active ) {
				if ( anims.CurrentAnimation == 2 && anims.AnimationFinished ) {
					AudioManager.PlaySound( "CooldownGunnerCanTeleport", "sndCanTeleport" );
					anims.setAnimation( 3, false, 0 );
					tintController.SetTint( Color.White, 1f );
				}
				if ( anims.CurrentAnimation == 3 && anims.ChangedFrameTo( 8 ) ) {
					gunnerIcon.offsetX = 0;
				}
			}
		}

		public void StartCooldown( float animSpeed = 0.12f ) {
			// Sets the speed of animation 2, the cooldown that Update watches, while animation 1
			// plays first.
			anims.setAnimationSpeed( 2, animSpeed );
			anims.setAnimation( 1, true, 0 );
			gunnerIcon.offsetX = -4;
		}

		public bool IsReady() {
			return ( anims.CurrentAnimation == 0 || anims.CurrentAnimation == 3 );
		}
		public void FailTeleport() {
			AudioManager.PlaySound( "error", "sndError" );
			if (level != null ) {
				level.guiUpdater.sprGunnerCooldown.Tint = Color.Red;
				// Skipped when there is no level, so no tint is applied and only the error sound
				// plays.
				tintController.SetTint( Color.Red, 10 );
			}
		}

    }
}
