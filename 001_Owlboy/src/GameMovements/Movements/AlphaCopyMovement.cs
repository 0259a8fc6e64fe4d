/*
 * Each update, sets this sprite's alpha to the alpha of another sprite times a multiplier, clamped
 * to the range 0 to 1. The other sprite is named in the constructor and looked up in
 * level.storedSprites when content loads.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
public class AlphaCopyMovement : SpriteAnimator
{
	public AlphaCopyMovement(Level level, TextureSprite self, string[] args) : base(level, self)
	{
		// args[0] names the source sprite in level.storedSprites. args[1] is an optional
		// multiplier; when it is absent or null, the multiplier is 1.
		targetName = args[0];
		if (args.Length > 1 && Utility.IsNotNull(args[1]))
		{
			multiplyer = Parse.AsFloat(args[1]);
			return;
		}
		multiplyer = 1f;
	}

	public override void LoadAdditionalContent()
	{
		// Update reads sprTarget whenever the animator is active, so this lookup must run before
		// the first active update.
		sprTarget = (level.storedSprites[targetName] as TextureSprite);
		base.LoadAdditionalContent();
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			float alpha = sprTarget.Alpha * multiplyer;
			// Example: a source alpha of 0.8 with a multiplier of 1.5 gives 1.2, which is clamped
			// to 1.
			alpha = Utility.Clamp(alpha, 0f, 1f);
			self.Alpha = alpha;
		}
		base.Update(parent);
	}

	private string targetName;

	private TextureSprite sprTarget;

	private float multiplyer;
}
}
