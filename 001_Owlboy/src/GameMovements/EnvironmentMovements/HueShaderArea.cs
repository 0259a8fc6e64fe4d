/*
 * Tints the screen with a hue post shader while the hero is inside any of the sprite's defined
 * rectangles. Each rectangle has its own colour and a direction that sets how the tint strength
 * follows the hero's position. Arguments are parsed once in the constructor, and Update recomputes
 * the strength and writes it into the one shared shader. SetFade and SetPermanent change how the
 * strength is chosen.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class HueShaderArea : SpriteAnimator
	{
		private enum Direction
		{
			Left,
			Right,
			Up,
			Down,
			Instant
		}

		private float factor;

		private bool fade;

		private HueShader shader;

		private List<Direction> directionList;

		private List<HueShaderValue> shaderValueList;

		public HueShaderArea(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			shader = new HueShader(_spriteHandler, 0f, false);
			shader.LoadEffect();
			shader.Active = true;
			directionList = new List<Direction>();
			shaderValueList = new List<HueShaderValue>();
			foreach (string str in args)
			{
				// Each argument reads like "left:255;0;0;128;64": a direction name, then red,
				// green, blue, brightness and saturation on a 0–255 scale. Argument i belongs to
				// defined rectangle i.
				string[] parts = str.Split(new char[1] { ':' });
				string parserString = parts[0];
				Direction direction = GetDirection<Direction>(parserString);
				directionList.Add(direction);
				string[] channels = parts[1].Split(new char[1] { ';' });
				float red = Parse.AsInt(channels[0]);
				float green = Parse.AsInt(channels[1]);
				float blue = Parse.AsInt(channels[2]);
				float brightness = Parse.AsInt(channels[3]);
				float saturation = Parse.AsInt(channels[4]);
				HueShaderValue item = new HueShaderValue(red / 255f, green / 255f, blue / 255f, brightness / 255f, saturation / 255f);
				shaderValueList.Add(item);
				self.UpdateOffscreen = true;
			}
		}

		private T GetDirection<T>(string value)
		{
			// Enum.Parse ignores case here and throws on a name that is not a member.
			return (T)Enum.Parse(typeof(T), value, ignoreCase: true);
		}

		public override void Update(Sprite parent)
		{
			for (int i = 0; i < self.definedRectangles.Count; i++)
			{
				Rectangle rectangle = self.definedRectangles[i];
				// When rectangles overlap, each one the hero touches writes the shader in turn, so
				// the highest index wins. Touching none leaves the shader as it was last set.
				if (!level.hero.Intersects(rectangle))
				{
					continue;
				}
				if (fade)
				{
					// In fade mode the factor ignores position and drops by 0.05 for each touched
					// rectangle per tick, stopping at 0.
					if (factor > 0f)
					{
						factor -= 0.05f;
						if (factor <= 0f)
						{
							factor = 0f;
						}
					}
				}
				else
				{
					switch (directionList[i])
					{
						case Direction.Left:
							factor = Utility.GetPosFactor(rectangle, level.hero.Pos).X;
							break;
						case Direction.Right:
							factor = 1f - Utility.GetPosFactor(rectangle, level.hero.Pos).X;
							break;
						case Direction.Up:
							factor = Utility.GetPosFactor(rectangle, level.hero.Pos).Y;
							break;
						case Direction.Down:
							factor = 1f - Utility.GetPosFactor(rectangle, level.hero.Pos).Y;
							break;
						case Direction.Instant:
							factor = 1f;
							break;
					}
				}
				HueShaderValue huedValue = shaderValueList[i];
				if (factor > 0f)
				{
					shader.rOffset = huedValue.r * factor;
					shader.gOffset = huedValue.g * factor;
					shader.bOffset = huedValue.b * factor;
					shader.Value = huedValue.brightness * factor;
					shader.Saturation = huedValue.saturation * factor;
				}
				else
				{
					shader.rOffset = 0f;
					shader.gOffset = 0f;
					shader.bOffset = 0f;
					shader.Value = 0f;
					shader.Saturation = 0f;
				}
				level.MainGameFrame.UsePostShader = true;
				level.MainGameFrame.ScreenEffect = shader;
			}
			base.Update(parent);
		}

		public void SetFade(bool willFade)
		{
			fade = willFade;
		}

		public void SetPermanent()
		{
			for (int i = 0; i < directionList.Count; i++)
			{
				directionList[i] = Direction.Instant;
			}
		}
	}
}
