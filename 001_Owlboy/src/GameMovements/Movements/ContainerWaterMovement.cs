/*
 * Grows a translucent water sprite up to the full height of its parent container and carries a
 * torch and its holder on the water surface. Each Update turns the current Height into the water's
 * drawn size, its collision rectangle and the torch positions. Once Height reaches the container's
 * height, the torch switches to its second animation, and if its event has not run yet, the event
 * starts and a level flag keyed by the sprite ID is set. LoadAdditionalContent reads that same
 * flag on reload to restore a full container without replaying the event.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameEvents;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements {
	public class ContainerWaterMovement : SpriteAnimatorInteractive {
		public Rectangle CollisionRect;
		public Rectangle IgnoreCollisionRect;
		private int maxHeight;
		public int Height;
		private GameEventHandler gameEvents;
		private Dictionary<string, EventQueue> availableEvents;
		private string eventName;
		private TextureSprite torch;
		private TextureSprite torchHolder;
		private Owlboy.ScreenManagement.Animators.TextureSpriteAnimator torchAnims;
		private TextureSpriteRenderer render;

        public ContainerWaterMovement( SpriteHandler sprites, int height, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, string eventName, SpriteList currentLayer, TextureSprite parent ) : base( sprites.level, parent ) {
			Height = height;
			// The parent's destination height at construction is the full water height; Height is
			// clamped to it once reached.
			maxHeight = parent.DestinationRect.Height;
			this.gameEvents = gameEvents;
			this.availableEvents = availableEvents;
			this.eventName = eventName;
			// Computed once from the parent's position at construction: inset 4 pixels on each
			// side and lifted 50 pixels above the container's full-height top. For a 40-wide
			// parent it starts at X - 16 and is 32 wide.
			IgnoreCollisionRect = new Rectangle( parent.X - parent.DestinationRect.Width / 2 + 4, parent.Y - parent.DestinationRect.Height - 50, parent.DestinationRect.Width - 8, parent.DestinationRect.Height );
			if( eventName != "" ) {
				_spriteHandler.AddCustomEvent( eventName );
			}
			render = parent.SpriteRenderer as TextureSpriteRenderer;
			// add torch
			_spriteHandler.AddCustomTexture( "Levels\\Level2\\sprTorch_51x70" );
			_spriteHandler.AddCustomTexture( "Levels\\Level2\\container-torchholder" );
			torch = new TextureSprite( _spriteHandler, "Levels\\Level2\\sprTorch_51x70", 51, 70 );
			// Only loads the texture right away when the layer reports its content as already
			// loaded.
			if( currentLayer.contentLoaded ) {
				torch.SpriteRenderer.loadTexture();
			}
			torch.setOriginBottom();
			torchAnims = AnimationCreator.CreateTorch2Anims( _spriteHandler, torch );
			torchAnims.setAnimation( 0, false, 0 );
			currentLayer.AddSprite( torch );

			torchHolder = new TextureSprite( _spriteHandler, "Levels\\Level2\\container-torchholder", 51, 12 );
			torchHolder.setOriginBottom();
			if (currentLayer.contentLoaded) {
				torchHolder.SpriteRenderer.loadTexture();
			}
			currentLayer.AddSprite( torchHolder );
			active = true;
			movementType = "ContainerWater";
			// Keeps the filling and the event check running while the container is off screen.
			self.UpdateOffscreen = true;
		}

		public override void LoadAdditionalContent() {
			// Restores the finished state saved by Update, so the torch and water come back full
			// and the event is not started again.
			if( level.Flags[ "waterContainer" + self.spriteID ] == 1 ) {
				active = false;
				Height = maxHeight;
				torchAnims.setAnimation( 1, false, 0 );
			}
			base.LoadAdditionalContent();
		}

		public override void Update( Sprite parent ) {
			base.Update( parent );
			TextureSprite sprite = parent as TextureSprite;
			if( active ) {
				if( Height >= maxHeight ) {
					// we've filled the container, stop filling!
					Height = maxHeight;
					torchAnims.setAnimation( 1, false, 0 );
					// While active, this check repeats every frame, so the event starts on the
					// first frame that the event queue is empty and the player flag is missing or
					// zero.
					if( gameEvents.isEmpty() && eventName != "" && ( !level.CurrentPlayerInfo.gameFlags.ContainsKey( eventName ) || level.CurrentPlayerInfo.gameFlags[ eventName ] == 0 ) ) {
						// the container is full and the event hasn't run yet, start the event
						AudioManager.PlaySound( "WaterTorch", "waterTorch" );
						StartEvent( eventName );
						level.Flags[ "waterContainer" + self.spriteID ] = 1;
					}
				}
			} else {
				// Inactive means already full, either restored by LoadAdditionalContent or set by
				// other code.
				Height = maxHeight;
				torchAnims.setAnimation( 1, false, 0 );
			}
			// Padded 16 pixels past each side and trimmed 8 pixels at the top. Example: X 100,
			// width 40, Height 30 gives a rectangle from X 64, 72 wide, starting at Y - 22 and 22
			// tall.
			CollisionRect.X = sprite.X - sprite.DestinationRect.Width / 2 - 16;
			CollisionRect.Y = sprite.Y - Height + 8;
			CollisionRect.Width = sprite.DestinationRect.Width + 32;
			CollisionRect.Height = Height - 8;
			// update source rect
			render.SetSourceRectHeight( Height );
			parent.SetDestinationRectHeight( Height );
			sprite.setOriginBottom();
			sprite.zOrder = int.MinValue;
			sprite.Alpha = 0.7f;
			torchHolder.X = parent.X;
			// Holder and torch both sit 10 pixels below the current water surface, so they rise
			// with it.
			torchHolder.Y = parent.Y - Height + 10;
			torch.X = parent.X;
			torch.Y = 7 + parent.Y - Height + 3;
			// Pins the water, holder and torch to the lowest zOrder values, keeping that order
			// among the three.
			torchHolder.zOrder = int.MinValue + 1;
			torch.zOrder = int.MinValue + 2;
		}

	}
}
