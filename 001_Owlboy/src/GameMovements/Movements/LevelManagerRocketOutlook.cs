/*
 * Adjusts two rocket rooms, chosen by file name on load. rocketOutlook1 gets a fixed time of 420
 * with a custom tint and reddish tints on its layers. rocketToDungeon3 removes the cloud manager
 * and then raises the stars sprite's Y by 0.08 on every update. For any other file name, neither
 * branch runs, and Update adds nothing to the base behaviour.
 */
using Owlboy;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerRocketOutlook : LevelManager
	{
		float y;
		bool movingStars;

		public LevelManagerRocketOutlook(Level level, TextureSprite self) : base(level, self)
		{
		}
		
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			if(level.fileName == "rocketOutlook1")
			{
				DayNightCycleManager night = GetAnimator<DayNightCycleManager>("DayNightCycleManager");
				// Layer tints come in three strengths: 200,100,100 for the first ten layers,
				// 220,140,140 for the two bgani layers, and 220,120,120 for the rest.
				// torchFlameLayer is passed to ExcludeLayer.
				night.SetTime(420, true);
				night.SetCustomTint(255, 180, 180);
				night.SetLayerTint("skyLayer", 200, 100, 100);
				night.SetLayerTint("04", 200, 100, 100);
				night.SetLayerTint("05", 200, 100, 100);
				night.SetLayerTint("06back", 200, 100, 100);
				night.SetLayerTint("06", 200, 100, 100);
				night.SetLayerTint("07", 200, 100, 100);
				night.SetLayerTint("08back", 200, 100, 100);
				night.SetLayerTint("09", 200, 100, 100);
				night.SetLayerTint("waterfall", 200, 100, 100);
				night.SetLayerTint("waterfall2", 200, 100, 100);

				night.SetLayerTint("bgani2", 220, 140, 140);
				night.SetLayerTint("bgani", 220, 140, 140);
				night.SetLayerTint("background", 220, 120, 120);
				night.SetLayerTint("wallani", 220, 120, 120);
				night.SetLayerTint("walls", 220, 120, 120);
				night.SetLayerTint("aboveLayer", 220, 120, 120);
				night.SetLayerTint("Sprite", 220, 120, 120);
				night.SetLayerTint("above", 220, 120, 120);
				
				night.ExcludeLayer("torchFlameLayer");
			}
			else if(level.fileName == "rocketToDungeon3")
			{
				// The starting Y is kept in a float so the 0.08 steps add up and are written
				// through PreciseY; after 100 updates the stars have moved 8 units.
				y = GetSprite("stars").Y;
				GetSprite("CloudMovementManager").destroy();
				movingStars = true;
			}
		}
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(movingStars)
			{
				y+= 0.08f;
				GetSprite("stars").PreciseY = y;
			}
		}
	}
}
