/*
 * Moves a dark gnat enemy that swarms around a target sprite and flees light. While inside no
 * light, it accelerates toward a randomly shifting point near the target and hurts the player on
 * contact. Once within a light, it is pushed away from that light every frame until it leaves the
 * view. It is then destroyed or re-enters from a random view edge. An optional light of its own
 * flashes when it is lit and fades.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.Movements {
	public class DarkGnat : BaseEnemyMovement {
		private TextureSprite sprTarget;

		private int changeTargetPosTimer;
		private Vector2 pos;
		private Vector2 velocity;
		private Vector2 targetPos;
		private LightSource selfLight;
		private LightSource insideLight;
		private bool deleteOffScreen;
		private bool createSelfLight;
		private float currentLightRadius;

		public DarkGnat( Level level, TextureSprite self, bool createSelfLight ) : base( level, self ) {
            
            self.AddTextures( level, "Enemies\\DarkMite\\", new string[] { "flyGlow_strip6" } );
            self.CreateAnimations( level, 2, true );
            self.DefineAnimation( 6, -1, 0, 0.06f );
            self.DefineAnimation( 6, -1, 0, 0.06f );
			this.createSelfLight = createSelfLight;
			// Each axis starts at 1 plus a random amount, with a random sign per axis.
			velocity.X = 1 + Utility.Randomize(2);
			velocity.Y = 1 + Utility.Randomize( 2 );
			int negator = Utility.Randomize( 2 );
			if( negator == 1 ) {
				velocity.X = -velocity.X;
			}
			negator = Utility.Randomize( 2 );
			if ( negator == 1 ) {
				velocity.Y = -velocity.Y;
			}
			pos = new Vector2( self.X, self.Y );
			changeTargetPosTimer = 90 + Utility.Randomize( 90 );
			// Stays inert until Scatter is called.
			active = false;
			if(createSelfLight) {
				TextureSprite selfLightSprite = TextureSprite.CreateSprite( level, "Misc\\Lights\\spr_LightFly_35x35", 35, 35, self.X, self.Y, self.Layer, true );
				selfLightSprite.setOriginMiddle();
				selfLightSprite.Visible = false;
				selfLight = new LightSource( level, selfLightSprite, true );
				selfLight.SetRadius( 0 );
				selfLightSprite.AddAnimator( selfLight );
			}
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
		}

		public override void OnDestroy( Sprite parent ) {
			if ( selfLight != null ) {
				// Removes the gnat's own light from the darkness control before destroying its
				// sprite.
				level.darknessControl.RemoveLightSource( selfLight );
				selfLight.self.destroy();
			}
			base.OnDestroy( parent );
		}

		public void SetDeleteOffscreen( bool willDeleteOffScreen ) {
			deleteOffScreen = willDeleteOffScreen;
		}

		public void Scatter() {
			changeTargetPosTimer = 20;
			int dist = 32 + Utility.Randomize( 16 );
			// Aims a random 32 to 48 pixels along an angle from 180 degrees up; used as the target
			// offset for 20 frames before the normal retargeting takes over.
			float angle = Utility.ToRadians( 180 + Utility.Randomize( 180 ) );
			targetPos = Geometry.ToVector( dist, angle );
			active = true;
			self.UpdateOffscreen = true;
		}
		
		public void SetTarget( TextureSprite newTarget ) {
			sprTarget = newTarget;
		}

		public override void Update( Sprite parent ) {
			if ( active ) {
				float accel = 0.1f + Utility.Randomize( 0.2f );
				if ( insideLight != null ) {
					// A unit push straight away from the light's center is added every frame.
					float dir = Geometry.PointDirection( insideLight.self.Pos, self.Pos );
					velocity += Geometry.ToVector( 1, dir );
					if( self.Animator.CurrentAnimation == 1 ) {
						float dist = Geometry.PointDistance( insideLight.self.Pos, self.Pos );
						if ( dist > insideLight.GetRadius() ) {
							self.Animator.setAnimation( 0, false, 0 );
						}
					}
					// Light-flee mode ends only when the gnat leaves the view; being outside the
					// radius just restores animation 0.
					if ( !self.IsInsideView( level ) ) {
						if( deleteOffScreen ) {
							self.destroy();
						} else {
							Rectangle rect = level.cam.ViewRect;
							switch ( Utility.Randomize( 4 ) ) {
								case 0:
									pos = new Vector2( rect.Left, rect.Top + Utility.Randomize( rect.Height ) );
									break;
								case 1:
									pos = new Vector2( rect.Left + Utility.Randomize( rect.Width ), rect.Top );
									break;
								case 2:
									pos = new Vector2( rect.Right, rect.Top + Utility.Randomize( rect.Height ) );
									break;
								case 3:
									pos = new Vector2( rect.Left + Utility.Randomize( rect.Width ), rect.Bottom );
									break;
							}
						}
						if( selfLight != null ) {
							selfLight.SetRadius( 0 );
							currentLightRadius = 0;
						}
						insideLight = null;
					}
				} else {
					changeTargetPosTimer--;
					if ( changeTargetPosTimer <= 0 ) {
						changeTargetPosTimer = 15 + Utility.Randomize( 10 );
						// New offset from the target's center, within about ±24 pixels
						// horizontally and ±8 vertically, every 15 to 25 frames.
						targetPos = new Vector2( 24 - Utility.Randomize( 48 ), 8 - Utility.Randomize( 16 ) );
					}

					// sprTarget must be set by SetTarget before the gnat runs in this mode.
					if ( pos.X > sprTarget.CenterX + targetPos.X ) {
						velocity.X -= accel;
					} else {
						velocity.X += accel;
					}
					if ( pos.Y > sprTarget.CenterY + targetPos.Y ) {
						velocity.Y -= accel;
					} else {
						velocity.Y += accel;
					}
					foreach ( LightSource l in level.CurrentlyDrawnLights ) {
						float dist = Geometry.PointDistance( l.self.Pos, self.Pos );
						// The first drawn light whose radius exceeds the distance by more than 8
						// pixels catches the gnat, switches it to animation 1 and flashes its own
						// light at radius 10.
						if ( l.GetRadius() - 8 > dist ) {
							insideLight = l;
							self.Animator.setAnimation( 1, false, 0 );
							currentLightRadius = 10;
							if ( selfLight != null ) {
								selfLight.SetRadius( currentLightRadius );
							}
							break;
						}
					}
					// Contact damage applies only on frames the gnat was not caught by a light.
					if( insideLight == null ) {
						if ( sprTarget.collisionRect.Contains( self.Position ) ) {
							level.heroMove.HurtPlayer( 10, true );
						}
					}
				}
				
				
				// Facing uses velocity before each axis is clamped to ±4.
				self.angle = Geometry.GetAngle( velocity );
				velocity.X = Utility.Clamp( velocity.X, -4, 4 );
				velocity.Y = Utility.Clamp( velocity.Y, -4, 4 );
				pos += velocity;
				self.SetPosition( pos );
				if ( selfLight != null ) {
					selfLight.self.SetPosition( pos );
					if ( currentLightRadius > 0 ) {
						// Shrinks 0.3 per frame, so the 10-pixel flash fades out in about 34
						// frames.
						currentLightRadius = Utility.StepTowards( currentLightRadius, 0.3f, 0 );
						selfLight.SetRadius( currentLightRadius );
					}
				}
			}
			base.Update( parent );
		}

		public void SetInsideLight( PulseLight light ) {
			// Puts the gnat straight into light-flee mode for the given light.
			insideLight = light;
		}
	}
}
