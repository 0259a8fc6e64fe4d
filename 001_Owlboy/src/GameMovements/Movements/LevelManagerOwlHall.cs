/*
 * Controls a room where the TheLoop sprite follows the camera's Y while it is in view. Once the
 * public tweeningToLoop flag is set, it eases both the sprite and the camera toward a Y that is
 * 135 less than the loop's position at load.
 */
using Owlboy;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerOwlHall : LevelManager
	{
		public bool tweeningToLoop;
		float y;
		float start;
		float ratio;
		float targety;
		
		public LevelManagerOwlHall(Level level, TextureSprite self) : base(level, self)
		{
		}
		
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			GetSprite("Owlboy").UpdateOffscreen = true;
			level.cam.lockX = true;
			level.cam.lockY = true;
			tweeningToLoop = false;
			y = GetSprite("TheLoop").Y;
			start = y;
			ratio = 0;
			targety = (y - 135);
			self.UpdateOffscreen = true;
		}
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			TextureSprite loop = GetSprite("TheLoop");
			Rectangle loopRect = loop.RealDestRect;
			if(level.cam.IsInCurrentView(ref loopRect))
			{
				if(tweeningToLoop)
				{
					// The ratio grows by 0.004 per update, so the tween reaches its end after
					// about 250 updates. Only steps that lower y by more than 0.1 are applied, so
					// y never increases during the tween.
					ratio += 4 * 0.001f;
					TweenFunction tweening = Tween.EaseInOutSine;
					float from = y;
					float to = Tween.ByFunction(start, targety, ratio, tweening);
					float offset = to - from;
					if(offset < -0.1f)
					{
						y += offset;
					}
					GetSprite("TheLoop").PreciseY = y;
					level.cam.y = y;
				}
				else
				{
					// While not tweening, y and start track the camera, so a later tween begins
					// from the camera's current position.
					y = level.cam.y;
					start = y;
					GetSprite("TheLoop").PreciseY = y;
				}
			}
		}
	}
}
