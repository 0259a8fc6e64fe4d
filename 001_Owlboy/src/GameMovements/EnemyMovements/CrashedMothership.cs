/*
 * Moves a ship sprite through a scripted charge. A ratio advances each tick and drives a custom
 * tween from a point behind the ship's rest position. Until the ratio reaches 1 there is dust and
 * small camera shake, and a one-time impact at 0.5 shakes hard and knocks the totem away. After
 * that the ship eases slowly to a nearby resting point. A blink timer sets the linked light
 * overlay's alpha each tick, and LoadAdditionalContent must run before the impact, which uses the
 * totem it finds.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
	internal class CrashedMothership : BaseEnemyMovement, ILitByTotem
	{
		private class TooMuchTween : TweenFunction
		{
			private readonly float tooMuchness;

			public TooMuchTween(float tooMuchness)
			{
				this.tooMuchness = tooMuchness;
			}

			public override float AtPoint(float ratio)
			{
				// Returns sin(ratio·1.2·π/2)·1.8: about 1.46 at ratio 0.5, a peak of 1.8 near
				// ratio 0.83, and about 1.71 at ratio 1, so the curve passes 1 and comes back.
				float realStart = ratio * (float)Rad.PiOverTwo;
				float adjustedStart = realStart * 1.2f;
				return Geometry.Sin(adjustedStart) * tooMuchness;
			}
		}

		private readonly Vector2 start;
		private readonly Vector2 target;

		private readonly TweenFunction datTween;
		private readonly TextureSprite lightOverlay;

		private BackgroundTotem totem;

		private Vector2 endOfCharge;

		private float ratio;
		private float speed;
		private float knockbackRatio;

		private bool lit;

		private int blinkTimer;

		private int grindSoundDelay;

		public CrashedMothership(Level level, TextureSprite self) : base(level, self)
		{
			lightOverlay = TextureSprite.CreateSprite(
				level, "Levels\\Dungeon3\\_TotemRoom\\ship_light", 308, 303, self.X, self.Y, self.Layer, true
			);
			lightOverlay.Alpha = 0;
			lightOverlay.AddAnimator(new RelativePositioner(level, lightOverlay, self));
			self.addLinkedSprite(lightOverlay);
			self.AddTextures(level, "Levels\\Dungeon3\\_TotemRoom\\", "ship_light");
			target = self.Pos;
			// The charge starts 100 units back from the rest position, along the -10° direction.
			start = target - Geometry.ToVector(100, new Deg(-10));
			speed = 0.0071f;
			self.CreateAnimations(level, 2, true);
			self.DefineAnimation(1, "dark", -1, 0, 0.12f);
			self.DefineAnimation(1, "lit", -1, 0, 0.12f);
			datTween = new TooMuchTween(1.8f);
			blinkTimer = 200;
			level.AddToInteractors(this);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			totem = level.Interactors.Is<BackgroundTotem>();
		}

		public void Light(float strength)
		{
			lightOverlay.Alpha = strength;
		}

		public void Finish()
		{
			lightOverlay.Alpha = 0;
			ratio = 2f;
			blinkTimer = 0;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;
			const float speedIncrease = 0.005f;
			ratio += speed;
			if (ratio >= 0.5f)
			{
				// This is true only on the tick the ratio first reaches 0.5, because the ratio
				// then exceeds 0.5 by at most the speed just added. For example, starting from 0
				// at 0.0071 a tick, the ratio hits 0.5041 on tick 71.
				if (ratio <= 0.5f + speed)
				{
					level.cam.SetWildShake(6, 0.2f, 3);
					totem.KnockAway();
					Rad angle = Rad.Direction(start, target) + Rad.Pi;
					Vector2 shake = Geometry.ToVector(7, angle);
					SetShakeAmount(shake.X, shake.Y, true);
					speed *= 0.2f;
					knockbackRatio += 0.01f;
				}
				speed += 0.00001f;
				speed = Utility.Max(speed, speedIncrease);
			}
			if (ratio < 1)
			{
				--grindSoundDelay;
				if (grindSoundDelay <= 0)
				{
					grindSoundDelay = 10;
				}

				if (level.ticks % 5 == 0)
				{
					level.cam.SetWildShake(3, 0.02f, 3);
				}
				for (int index = 0; index < 2; ++index)
				{
					int texType = Utility.Randomize(2);
					Point rngPos = Utility.RandomPosition(self.definedRectangles[texType]);
					SpriteList layer = texType == 0 ? self.Layer : level.layerDictionary["parallaxWalls"];
					level.effects.CreateDustEffect(rngPos.X, rngPos.Y, 1, 0, layer);
				}
			}
			Vector2 shipPos;
			if (ratio < 1)
			{
				shipPos = Tween.ByFunction(start, target, ratio, datTween);
				if (knockbackRatio > 0)
				{
					knockbackRatio += 0.02f;
					knockbackRatio = Utility.Clamp(knockbackRatio, 0, 1);
				}
			}
			else
			{
				// endOfCharge is captured once, on the first tick past 1. The settle then eases
				// from where the charge ended toward a point 40 units along -10° from the rest
				// position, with ratio-1 growing by speed plus 0.002 each tick. Finish sets the
				// ratio to 2, which puts the ease at its end value of 1.
				if (endOfCharge == default)
					endOfCharge = self.Pos;
				ratio += 0.002f;
				shipPos = Tween.ByFunction(
					endOfCharge,
					target + Geometry.ToVector(40, -Geometry.Rad(10)),
					ratio - 1,
					Tween.EaseOutSine
				);
			}
			self.SetPosition(shipPos);

			// blinkTimer starts at 200. Above 30 the light is full; from 30 down to 1 it flickers
			// between 0.6 and a fade of 0.25 per tick; at 0 or below it fades by 0.02 per tick.
			blinkTimer--;
			if (blinkTimer > 30)
				Light(1);
			else
			{
				if (blinkTimer > 0)
				{
					var val = level.ticks % 7;
					if (val < 3 + Utility.Randomize(4))
						Light(0.6f);
					else
						lightOverlay.Alpha = Utility.StepTowards(
							lightOverlay.Alpha, 0.25f,0
						);
				}
				else
				{
					lightOverlay.Alpha = Utility.StepTowards(
						lightOverlay.Alpha, 0.02f, 0
					);
                }
            }

			// Copies the ship's offsets so the overlay follows the ship's shake.
			lightOverlay.offsetX = self.offsetX;
			lightOverlay.offsetY = self.offsetY;
		}
	}
}
