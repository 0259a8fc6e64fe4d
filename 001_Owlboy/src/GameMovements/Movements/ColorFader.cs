/*
 * Tints a sprite by blending linearly between two colors over successive updates. FadeBetween
 * restarts the blend, and Update advances it, writing to Target when set and to the animator's own
 * sprite otherwise.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class ColorFader : SpriteAnimator
	{
	private Color from, to;
	private float ratio = 1;
	private float perStep;
	public Sprite Target;

	public ColorFader(Level level, TextureSprite self) : base(level, self)
		{
		from = to = Color.White;
		}

	public void FadeBetween(Color from, Color to, float perStep)
		{
		this.from = from;
		this.to = to;
		this.perStep = perStep;
		ratio = 0;
		}

	public override void Update(Sprite parent)
		{
		base.Update(parent);
		ratio += perStep;
		// Clamping ends the fade: with perStep 0.02 the tint reaches the target color after 50
		// updates and stays there.
		ratio = Utility.Clamp(ratio, 0f, 1f);
		(Target ?? self).Tint = Tween.ByFunction(from, to, ratio, Tween.LinearTween);
		}
	}
