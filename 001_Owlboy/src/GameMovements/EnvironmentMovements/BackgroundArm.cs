/*
 * Animates a chain of sprites as a wavy arm reaching out from a base object, then takes it apart
 * piece by piece. The static factories build twenty sprites stacked on a body sprite's position.
 * The instance keeps that list and reads the base on every update. Update lays the pieces along a
 * line from the base, pushes each one sideways by a travelling sine wave and turns each one to
 * follow its neighbour. Setting Dying switches Update into a countdown that blows off the last
 * piece every ten updates until none remain and Destroyed turns true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class BackgroundArm : SpriteAnimator
	{
		[SuppressMessage("ReSharper", "RedundantArgumentNameForLiteralExpression")]
		public static BackgroundArm CreateArm(Level level, TextureSprite body, IBackgroundArmBase armBase, Rad angleOffset)
		{
			var armParts = CreateArmSprites(level, body);
			var arm = new BackgroundArm(level, armParts, armBase) { BaseAngle = angleOffset };
			return arm;
		}

		[SuppressMessage("ReSharper", "RedundantArgumentNameForLiteralExpression")]
		public static List<TextureSprite> CreateArmSprites(Level level, TextureSprite body)
		{
			var armParts = new List<TextureSprite>();
			var currentPart = body;

			// Index 0 gets the start piece and 19 the end piece. The pieces between alternate by
			// parity: even ones use the first middle sprite and odd ones the second. Every piece
			// starts at the body's position and on its layer.
			for (var n = 0; n < 20; n++)
			{
				var filename = "Enemies\\ArmMonster\\ArmParts\\";
				int width;
				int height;
				int yOrigin;
				switch (n)
				{
					case 0:
						filename += "vineArmStart_17x24";
						width = 17;
						height = 24;
						yOrigin = 11;
						break;
					case 19:
						filename += "vineArmEnd_56x74";
						width = 56;
						height = 74;
						yOrigin = 37;
						break;
					default:
						if (n % 2 == 0)
						{
							filename += "vineArmMiddle1_27x36";
							width = 27;
							height = 36;
							yOrigin = 13;
						}
						else
						{
							filename += "vineArmMiddle2_25x33";
							width = 25;
							height = 33;
							yOrigin = 18;
						}
						break;
				}
				var armPart = TextureSprite.CreateSprite(level, filename, width, height, currentPart.X, currentPart.Y, currentPart.Layer, true);
				// The origin sits at the horizontal centre and at a per-sprite height, so the
				// rotation applied in Update pivots at that point.
				armPart.SetOrigin(armPart.Width / 2, yOrigin);
				armParts.Add(armPart);
			}

			return armParts;
		}

		[SuppressMessage("ReSharper", "OptionalParameterHierarchyMismatch")]
		[SuppressMessage("ReSharper", "RedundantArgumentNameForLiteralExpression")]
		public static List<TextureSprite> CreateSimpleArmSprites(Level level, TextureSprite body, Color tint,
			SpriteList layer = null)
		{
			var armParts = new List<TextureSprite>();
			var currentPart = body;

			for (var n = 0; n < 20; n++)
			{
				// When no layer is passed, each piece goes on the body's layer.
				var spritelayer = layer ?? currentPart.Layer;
				var armPart = TextureSprite.CreateSprite(level, "white", 32, 32, currentPart.X, currentPart.Y, spritelayer, true);
				armPart.setOriginMiddle();
				armPart.SetDestinationRectWidth(60);
				armPart.Tint = tint;
				armParts.Add(armPart);
			}

			return armParts;
		}

		private readonly FastClearList<Vector2> positions;
		private readonly List<TextureSprite> armParts;
		private readonly IBackgroundArmBase armBase;
		private float waveOffset;
		private float amplitude;
		private float waveLength;
		private int explodeTimer;

		public BackgroundArm(Level level, List<TextureSprite> armParts, IBackgroundArmBase armBase) : base(level)
		{
			// Capacity matches the part count because Update adds exactly one position per part
			// each time it animates.
			positions = new FastClearList<Vector2>(armParts.Count);

			this.armParts = armParts;
			this.armBase = armBase;


			// One wave spans 200 units of arm length, so with the default Length of 200 the arm
			// shows a single full sine period.
			waveLength = 200;
			amplitude = 30;
			WaveSpeed = 3;
			Length = 200;
		}

		public Rad BaseAngle { get; set; }
		public float Length { get; set; }
		public float WaveSpeed { get; set; }
		public bool Destroyed { get; private set; }

		/// <summary>
		/// Only true has an effect: it starts the ten-update countdown. False leaves a running
		/// countdown untouched, and there is no getter.
		/// </summary>
		public bool Dying
		{
			set
			{
				if (value)
				{
					explodeTimer = 10;
				}
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// The arm is animated only while no countdown is running. Once Dying has been set, or
			// when the part list is empty, the else branch runs instead.
			if (explodeTimer <= 0 && armParts.Count > 0)
			{
				var angle = BaseAngle + armBase.AngleOffset;
				// The chain starts Radius away from the base's position along BaseAngle alone,
				// while the chain itself runs along BaseAngle plus the base's AngleOffset.
				var handPos = armBase.Pos + Geometry.ToVectorFast(armBase.Radius, (float)BaseAngle);
				var fps = armBase.FpsProvider.FPS;
				// With the default Length of 200 and twenty parts, consecutive parts sit 10 units
				// apart.
				var distanceBetweenParts = Length / armParts.Count;
				var moveVector = Geometry.ToVectorFast(distanceBetweenParts, (float)angle);
				var moveAngle = angle + Rad.FromDeg(90);

				var length = 0f;
				var amplitudeBoost = 0f;
				// The boost step is 3 divided by the part count, which is 0.15 for twenty parts.
				// After each step the boost goes through Utility.Max with 1, and the result scales
				// the sine offset of that part.
				var amplitudeBoostStep = 3f / armParts.Count;
				var k = (float)(Rad.TwoPi / waveLength);

				positions.Clear();

				foreach (var armPart in armParts)
				{
					amplitudeBoost += amplitudeBoostStep;
					amplitudeBoost = Utility.Max(amplitudeBoost, 1);

					// The phase grows with distance along the arm plus the running waveOffset, so
					// advancing waveOffset makes the wave travel along the chain.
					var t = (length + waveOffset) * k;
					float sin;
					Geometry.FastSin(t, out sin);
					var distance = sin * amplitude * amplitudeBoost;

					var moveVectorSinus = Geometry.ToVectorFast(distance, (float)moveAngle);

					positions.Add(handPos + moveVectorSinus);

					length += distanceBetweenParts;
					handPos += moveVector;
				}

				// hand
				var handPart = armParts[0];
				// Only the first part's angle is set here, facing from its position toward the
				// second one; its position is not set.
				var handPositionC = positions[0];
				var handPositionC1 = positions[1];
				handPart.angle = Geometry.PointDirectionFast(handPositionC, handPositionC1);

				// Each later part is moved onto its own position and angled along the direction
				// from the previous position to its own.
				for (var n = 1; n < armParts.Count; n++)
				{
					var part01 = positions[n - 1];
					var part02 = positions[n];
					var armSegmentAngle = Geometry.PointDirectionFast(part01, part02);
					var armPart = armParts[n];

					armPart.UnsafeSetAngle(armSegmentAngle);
					armPart.SetPosition(part02);
				}

				// Scaling by fps / 60 advances the wave by WaveSpeed per update at 60 fps, which
				// is 3 by default.
				waveOffset += WaveSpeed * fps / 60;
			}
			else
			{
				// Pieces come off the end of the list, end sprite first, and the timer resets to
				// 10 after each removal. Destroyed is set only when an update finds the list
				// empty, which is ten updates after the last piece went.
				explodeTimer--;
				if (explodeTimer == 0)
				{
					var lastPartOption = Utility.MaybeLast(armParts);
					if (lastPartOption.HasValue)
					{
						var lastPart = lastPartOption.Value;
						level.effects.CreateExplosionEffect(lastPart.X, lastPart.Y, lastPart.Layer);
						armParts.Remove(lastPart);
						lastPart.destroy();
						explodeTimer = 10;
					}
					else
					{
						Destroyed = true;
					}
				}
			}
		}
	}
}
