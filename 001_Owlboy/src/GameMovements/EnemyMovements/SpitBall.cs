/*
 * Moves a spit projectile along an arc bent by gravity, turning it to face its velocity. It is
 * destroyed with a splash effect when its centre hits terrain, when it leaves the view, or when it
 * touches the hero, who is hurt and poisoned.
 */
namespace Owlboy.GameMovements.EnemyMovements;

using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

public class SpitBall : SpriteAnimator
{
	/// <summary>
	/// The position is kept as floats so that fractional motion per frame builds up before it is
	/// written to the sprite.
	/// </summary>
	private Vector2 pos;
	private Vector2 velocity;

	public SpitBall(Level level, TextureSprite self, float speed, float angle)
		: base(level, self)
	{
		self.SetCollisionDefinition(-16, -16, 32, 32);
		self.setOriginMiddle();
		self.AddAnimator(new LightweightAnimator(level, self, 8, 0.08f, false, true));
		pos = self.Pos;
		self.angle = angle;
		velocity = Geometry.ToVector(speed, angle);
	}

	public override void Update(Sprite parent)
	{
		// Adds 0.2 downward each frame, so a vertical speed of -5 reaches zero after 25 frames.
		velocity += new Vector2(0.0f, 0.2f);
		pos += velocity;
		self.SetPosition(pos);
		self.angle = Geometry.GetAngle(velocity);
		if (level.col.HasObstacle(self.X, self.Y) || !self.IsInsideView(level))
		{
			CollisionWall();
		}

		if (self.collisionRect.Intersects(level.hero.collisionRect))
		{
			CollisionHero();
		}

		base.Update(parent);
	}

	public void Destroy()
	{
		AudioManager.PlayRandomSound("turn1", "turn2");
		CreateDestroyEffect();
		self.destroy();
	}

	public void CollisionWall()
	{
		Destroy();
	}

	public void CollisionHero()
	{
		// 5 damage plus poison, then the ball is removed.
		level.heroMove.HurtPlayer(5, setHurtAnimation: true, ignoreHurtDelay: true, activateHurtScreen: true, 30, self, 30, 0, 0, 0, dontKill: false, "sndHit", mustKill: false);
		level.heroMove.SetPoison(3, 5);
		Destroy();
	}

	private void CreateDestroyEffect()
	{
		int spitVariant = 1 + Utility.Randomize(1);
		string textureName = "Effects\\sprSpit" + spitVariant + "_103x87_strip6";
		TextureSprite textureSprite = TextureSprite.CreateSprite(level, textureName, 103, 87, self.X, self.Y, self.Layer);
		textureSprite.setOriginMiddle();
		textureSprite.angle = self.angle;
		float timePerFrame = 0.08f + Utility.Randomize(0.02f);
		textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 6, timePerFrame, true, false));
		textureSprite.angle = self.angle - Geometry.Rad(180);
	}
}
