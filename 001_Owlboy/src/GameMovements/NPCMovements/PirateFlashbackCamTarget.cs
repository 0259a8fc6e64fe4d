/*
 * Moves a camera target sprite either at a constant velocity or along a tween between named spots
 * inside a camera room. TweenTo starts from the current position, while TweenBetween jumps to a
 * named start first. Both use EaseOutSine from ratio 0 for "in" and EaseInSine from 0.1 for
 * anything else. GetPosition turns a 1-based room index and a spot name into a point half a screen
 * in from the room edges, and each update locks the camera on both axes while tweening.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class PirateFlashbackCamTarget : SpriteAnimator {
		private Vector2 pos;
		private Vector2 velocity;
		private Vector2 start;
		private Vector2 target;
		private float tweenRatio;
		private float tweenSpeed;
		private TweenFunction tween;
		private TweenFunction easeInFunction;
		private MoveMode moveMode;

		private enum MoveMode {
			Tween,
			Velocity
		}

		private enum Position {
			MidLeft,
			MidRight,
			MidBot,
			MidTop,
			TopRight
		}

		public PirateFlashbackCamTarget(Level level, TextureSprite self) : base(level, self) {
			pos = self.Pos;
			var pos1 = new Vector2(0.0f, 0.0f);
			var pos2 = new Vector2(0.55f, 0.04f);
			var pos3 = new Vector2(0.71f, 0.13f);
			var pos4 = new Vector2(1.0f, 1.0f);
			easeInFunction = new Bezier(pos1, pos2, pos3, pos4);
			moveMode = MoveMode.Velocity;
		}

		public void TweenTo(int roomIndex, string targetPosition, string inOrOut, float tweenSpeed = 0.01f) {
			this.tweenSpeed = tweenSpeed;
			tweenRatio = 0;
			if (inOrOut == "in") {
				tween = Tween.EaseOutSine;
			}
			else {
				// Any value other than "in" takes this branch, and starting at 0.1 skips the first
				// tenth of the tween.
				tweenRatio = 0.1f;
				tween = Tween.EaseInSine;
			}

			// The name must match a Position member exactly, or Enum.Parse throws.
			var position = (Position)Enum.Parse(typeof(Position), targetPosition);
			start = pos;
			target = GetPosition(roomIndex, position);
			moveMode = MoveMode.Tween;

		}

		public void TweenBetween(int roomIndex, string startPosition, string targetPosition, string inOrOut, float tweenSpeed = 0.01f) {
			this.tweenSpeed = tweenSpeed;
			tweenRatio = 0;
			if (inOrOut == "in") {
				tween = Tween.EaseOutSine;
			}
			else {
				tweenRatio = 0.1f;
				tween = Tween.EaseInSine;
			}

			var start = (Position)Enum.Parse(typeof(Position), startPosition);
			var target = (Position)Enum.Parse(typeof(Position), targetPosition);
			pos = this.start = GetPosition(roomIndex, start);
			this.target = GetPosition(roomIndex, target);
			self.SetPosition(pos);
			moveMode = MoveMode.Tween;
		}

		/// <summary>
		/// Only the end point changes, and a running tween bends toward it because each update
		/// interpolates from start to the current target.
		/// </summary>
		public void SetTarget(float x, float y) {
			target = new Vector2(x, y);
		}

		public void SetPosAndSpeed(int x, int y, float xSpeed, float ySpeed) {
			velocity = new Vector2(xSpeed, ySpeed);
			pos = new Vector2(x, y);
			self.SetPosition(pos);
			moveMode = MoveMode.Velocity;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			switch (moveMode) {

				case MoveMode.Tween:
					level.cam.lockX = true;
					level.cam.lockY = true;
				
					// At the default speed of 0.01 the ratio grows by 0.005 per update, so an "in"
					// tween takes 200 updates and an "out" tween takes 180.
					tweenRatio += tweenSpeed * 0.5f;
					tweenRatio = Utility.Max(tweenRatio, 1);
					pos = Tween.ByFunction(start, target, tweenRatio, tween);
					self.SetPosition(pos);
					break;

				case MoveMode.Velocity:
					pos += velocity;
					self.SetPosition(pos);
					break;
			}
		}

		private Vector2 GetPosition(int roomIndex, Position position) {
			var pos = Vector2.Zero;
			// roomIndex is 1-based, so an index of 1 reads the first room.
			var result = level.cam.roomList[roomIndex - 1];
			switch (position) {
				case Position.MidBot:
					pos.X = result.minX + (result.maxX - result.minX) * 0.5f;
					// For example, a room spanning x 0..1280 gives X 640, and Y sits half a screen
					// height above the bottom edge of the room.
					pos.Y = result.maxY - level.cam.getRealScreenHeight() / 2.0f;
					break;
				
				case Position.MidTop:
					pos.X = result.minX + (result.maxX - result.minX) * 0.5f;
					pos.Y = result.minY + level.cam.getRealScreenHeight() / 2.0f;
					break;

				case Position.MidRight:
					pos.X = result.maxX - level.cam.getRealScreenWidth() / 2.0f;
					pos.Y = result.minY + (result.maxY - result.minY) * 0.5f;
					break;

				case Position.TopRight:
					pos.X = result.maxX - level.cam.getRealScreenWidth() / 2.0f;
					pos.Y = result.minY + level.cam.getRealScreenHeight() / 2.0f;
					break;

				case Position.MidLeft:
					pos.X = result.minX + level.cam.getRealScreenWidth() / 2.0f;
					pos.Y = result.minY + (result.maxY - result.minY) * 0.5f;
					break;
			}
			return pos;
		}
	}
}
