/*
 * Shows two or three emotion icons fanned around the hero on the GUI layer while a speech bubble
 * is up, and lets the player pick one. Each Update re-lays out the icons, reads keys and then the
 * mouse into Selected, and pulses the selected icon. Once the bubble's text has fully displayed, a
 * confirm press plays an effect at the chosen icon, destroys the bubble and icons and raises
 * onFinish. Callers read Selected for the choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameEvents;

namespace Owlboy.GameMovements.Movements {
	public class CustomEmotionSelector : SpriteAnimator {

		private Sprite hero;
		private List<TextureSprite> icons;
		private List<string> labels;
		/// <summary>
		/// Target spread in degrees: 40 for two icons, 60 for three.
		/// </summary>
		private int angle;
		/// <summary>
		/// Spread opened so far; grows by 2 degrees per frame only after yOffset has reached its
		/// target.
		/// </summary>
		private float currentAngle;
		/// <summary>
		/// Screen Y of the icon row; glides toward the hero-relative height.
		/// </summary>
		private int yOffset;
		private float scaleTimer;
		private bool aboveHero;
		/// <summary>
		/// Selected from the previous frame; a change restarts the pulse timer.
		/// </summary>
		private int lastSelected = -1;
		private Sprite self;

		public CustomEmotionSelector( Level level, Sprite parent, string[] inIcons, string[] labels ) : base( level.sprites ) {
			hero = level.hero;
			this.labels = new List<string>( labels );
			icons = new List<TextureSprite>();
			this.labels = new List<string>();
			aboveHero = hero.Y < parent.Y + level.cam.getTopScreenY();

			for( int i = 0; i < inIcons.Length; i++ ) {
				icons.Add( new TextureSprite( _spriteHandler, inIcons[ i ], 37, 37 ) );
				icons[ i ].SpriteRenderer.loadTexture();
				icons[ i ].setOriginMiddle();
				icons[ i ].Alpha = 0.5f;
				icons[ i ].SendToFront = true;
				level.guiLayer.AddSprite( icons[ i ] );
				Selected = -1;
			}
			yOffset = hero.Y - level.cam.getTopScreenY() - 30;
			self = parent;
			PositionIcons();
		}
		public int Selected { get; private set; }

		public override void Update( Sprite parent ) {
			SpeechBubbleSprite sprite = parent as SpeechBubbleSprite;
			if ( active ) {
				PositionIcons();
				Input currentInput = Input.State;
				KeyboardInput( currentInput );
				if( Input.mouseControl ) {
					MouseInput( currentInput );
				}
				HighlightButtons();

				// Confirm only works once storedText equals displayText, meaning the bubble has
				// finished writing its text.
				if ( Selected != -1 && sprite.storedText.Equals( sprite.displayText ) ) {
					if ( currentInput.LTPressed || currentInput.RTPressed || currentInput.XPressed || currentInput.APressed ) {
						AudioManager.PlaySound( "CustomEmotionSelectorSelect", "menu_selection" );
						sprite.Visible = false;
						parent.destroy();
						active = false;
						TextureSprite highlight = new TextureSprite( _spriteHandler, "sprChoiceEffect_41x34_strip17", 41, 34 );
						highlight.SpriteRenderer.loadTexture();
						highlight.X = icons[ Selected ].X - 8;
						highlight.Y = icons[ Selected ].Y - 4;
						TextureSpriteAnimator anims = new TextureSpriteAnimator( level.sprites, 1 );
						anims.setAnimationDetails( 0, 17, 0, 0, 0.06f, -1, "" );
						anims.active = true;
						highlight.AddAnimator( anims );
						// Removes the effect once its 17-frame animation has run.
						DestroyAfterAnimation destroyer = new DestroyAfterAnimation( level.sprites, anims );
						highlight.AddAnimator( destroyer );
						level.guiLayer.AddSprite( highlight );

						foreach ( TextureSprite s in icons ) {
							s.Visible = false;
							s.destroy();
						}
						onFinish?.Invoke( this, new EventFinishedArgs() );
					}
				}

				// Updated after HighlightButtons, which compares against it.
				lastSelected = Selected;
			}
		}

		public event EventFinishedHandler onFinish;

		private void PositionIcons() {
			// Icons go above the hero when the hero's Y is less than the bubble's Y plus the
			// camera top and the hero's origin Y.
			int testAbove = self.Y + level.cam.getTopScreenY() + (int) hero.origin.Y;
			aboveHero = hero.Y < testAbove;

			int heroHeight = 0;
			// Target row is the hero's screen Y plus 40 below, or minus 80 when above.
			heroHeight = hero.Y - level.cam.getTopScreenY();
			heroHeight += 40;
			if ( aboveHero ) {
				heroHeight -= 120;
			}

			
			if ( icons.Count == 2 ) {
				angle = 40;
			} else {
				angle = 60;
			}

			if ( aboveHero ) {
				// Glides 2 pixels per frame and stops exactly on heroHeight.
				if ( yOffset > heroHeight ) {
					yOffset = Math.Max( yOffset - 2, heroHeight );
				}
			} else if ( yOffset < heroHeight ) {
				yOffset = Math.Min( yOffset + 2, heroHeight );
			}

			if ( yOffset == heroHeight && currentAngle < angle ) {
				currentAngle += 2;
			}

			float angleAsRadians = MathHelper.ToRadians( currentAngle );
			// c is the vertical bend and d, twice c, the horizontal spread. Example: 60 degrees
			// gives c ≈ 17 and d ≈ 34, so with three icons the outer ones sit 34 pixels left and
			// right of the middle one and 17 pixels closer to the hero.
			double c = Math.Sin( angleAsRadians ) * 20;
			double d = c * 2;
			for ( int i = 0; i < icons.Count; i++ ) {
				icons[ i ].X = hero.X - level.cam.getLeftScreenX();
				icons[ i ].Y = yOffset;
				if ( i == 0 ) {
					icons[ i ].X -= (int)d;
					if ( aboveHero ) {
						icons[ i ].Y += (int)c;
					} else {
						icons[ i ].Y -= (int)c;
					}
				} else if ( i == 1 ) {
					// With three icons, index 1 is the middle one and stays at the hero's X and
					// the row Y.
					if ( icons.Count == 2 ) {
						icons[ i ].X += (int)d;
						if ( aboveHero ) {
							icons[ i ].Y += (int)c;
						} else {
							icons[ i ].Y -= (int)c;
						}
					}
				} else if ( i == 2 ) {
					icons[ i ].X += (int)d;
					if ( aboveHero ) {
						icons[ i ].Y += (int)c;
					} else {
						icons[ i ].Y -= (int)c;
					}
				}
			}
		}

		private void MouseInput( Input currentInput ) {
			int x = (int)Input.mousePos.X;
			int y = (int)Input.mousePos.Y;
			for ( int i = 0; i < icons.Count; i++ ) {
				// Shifts the mouse point by the icon's origin before testing. When icons overlap,
				// the later one wins, and hovering overrides a key press from the same frame.
				if ( icons[ i ].DestinationRect.Contains( x + (int)icons[ i ].origin.X, y + (int)icons[ i ].origin.Y ) ) {
					Selected = i;
				}
			}
		}
		private void KeyboardInput( Input currentInput ) {
			if ( currentInput.LeftPressed ) {
				Selected = 0;
			}
			// The middle icon is reached by pressing toward it: Down when icons are below the
			// hero, Up when above.
			if( icons.Count == 3 ) { 
				if ( !aboveHero ) {
					if ( currentInput.DownPressed ) {
						Selected = 1;
					}
				} else {
					if ( currentInput.UpPressed ) {
						Selected = 1;
					}
				}
			}
			if ( currentInput.RightPressed ) {
				if ( icons.Count == 2 ) {
					Selected = 1;
				} else if ( icons.Count == 3 ) {
					Selected = 2;
				}
			}
		}
		
		private void HighlightButtons() {
			foreach ( TextureSprite s in icons ) {
				s.SetScale( 1 );
				s.Alpha = 0.5f;
			}
			if ( Selected != -1 ) {
				if ( Selected != lastSelected ) {
					scaleTimer = 0f;
				}
				scaleTimer += 0.12f;
				// Scale swings between 0.8 and 1.2, one cycle every 2π / 0.12, about 52 frames,
				// starting from 1 on each new selection.
				float scale = 1 + (float)( Math.Sin( scaleTimer ) * 0.2f );
				icons[ Selected ].SetScale( scale );
				icons[ Selected ].Alpha = 1;

			} else {
				scaleTimer = 0;
			}
		}
	}
}
