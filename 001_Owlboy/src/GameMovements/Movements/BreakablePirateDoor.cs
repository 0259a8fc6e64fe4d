/*
 * Runs a pirate door that acts as an obstacle while closed and can be shot apart. The constructor
 * sets up three animations and builds collision and obstacle boxes from the first defined
 * rectangle, grown by 2 px. It also adds a matching foreground overlay sprite and leaves the door
 * open. Close turns the obstacle on and plays animation 2; Open turns it off and plays animation
 * 1. While closed, every second Geddy bullet raises the damage level, and at level 3 the collision
 * is removed and the death event starts. A hammer hit or an "explode" action destroys the door at
 * once.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements;

/// <summary>
/// Only the constructor's parameters are used; the class body is commented separately.
/// </summary>
public class BreakablePirateDoor : BaseEnemyMovement
{
	/// <summary>
	/// A zero-size rectangle at int.MinValue; assigning it as the collision definition puts the
	/// door's hit box out of reach once it is destroyed.
	/// </summary>
	private readonly Rectangle closedRectangle;

	private Rectangle insideRect;

	/// <summary>
	/// Damage stage from 0 to 3; the idle frame shown is destroyedLevel * 2.
	/// </summary>
	private int destroyedLevel;

	private int shotsThisLevel;

	/// <summary>
	/// Frames left showing the hit-flash frame 1 before the damage frame comes back.
	/// </summary>
	private int flashingLevel;

	/// <summary>
	/// Frames of sideways shake left after a hit.
	/// </summary>
	private int stirCounter;

	private bool open;

	public BreakablePirateDoor(Level level, TextureSprite self, string[] args)
		: base(level, self)
	{
		insideRect = self.definedRectangles[0];
		self.CreateAnimations(level, 3);
		self.DefineAnimation(7, -1, 0, 0.12f);
		self.DefineAnimation(10, 0, 0, 0.12f);
		self.DefineAnimation(8, 0, 0, 0.12f);
		closedRectangle = new Rectangle(int.MinValue, int.MinValue, 0, 0);
		// Offsetting by -Pos turns the world rectangle into one relative to the sprite.
		Rectangle rectangle = self.definedRectangles[0].WithInflate(2, 2).WithOffset(-self.Pos);
		self.SetCollisionDefinition(rectangle);
		self.SetObstacleRect(rectangle);
		self.ObstacleEnabled = true;
		level.AddToEnemyList(self);
		level.AddToObstacleList(self);
		// Falls back to "frontLayer" when the level has no "foreground" layer.
		Option<SpriteList> maybeLayer = level.sprites.GetMaybeLayer("foreground");
		if (!maybeLayer.HasValue)
		{
			maybeLayer = level.sprites.GetMaybeLayer("frontLayer");
		}
		TextureSprite foregroundSprite = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\breakableDoorForeground_60x247", 60, 247, self.X, self.Y, maybeLayer.Value);
		foregroundSprite.origin = self.origin;
		foregroundSprite.IsFlipped = self.IsFlipped;
		foregroundSprite.angle = self.angle;
		self.Animator.setAnimation(1);
		// Jumping to the last frame shows the end of the opening animation straight away.
		self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 1;
		level.interactiveObjectList.Add(this);
		OpenInstantly();
		if (GamedevUtility.Utility.IsNotNull(self.AlterableStrings["eventOnDestroy"]))
		{
			SetEventOnDeath(self.AlterableStrings["eventOnDestroy"]);
		}
	}

	/// <summary>
	/// The main constructor never reads args, so passing null is fine.
	/// </summary>
	public BreakablePirateDoor(Level level, TextureSprite self)
		: this(level, self, null)
	{
	}

	public override void Update(Sprite parent)
	{
		base.Update(parent);
		if (!active)
		{
			return;
		}
		// When the closing animation ends, the animator stops on animation 0 so frames can be set
		// by hand to show damage. The explosion sound plays on the first update that reaches frame
		// 4.
		if (self.Animator.CurrentAnimation == 2)
		{
			if (self.Animator.AnimationFinished)
			{
				self.Animator.active = false;
				self.Animator.setAnimation(0);
			}
			if (self.Animator.CurrentFrame == 4 && self.Animator.LastFrame != 4)
			{
				AudioManager.PlaySound("breakablePirateDoorExplode", "explode");
			}
		}
		if (!open && flashingLevel > 0)
		{
			flashingLevel--;
			if (flashingLevel == 0)
			{
				// E.g. at level 2 the door returns to frame 4 after flashing.
				self.Animator.CurrentFrame = destroyedLevel * 2;
			}
		}
		if (stirCounter > 0)
		{
			stirCounter--;
			int stirAmplitude = 2;
			if (stirCounter < 4)
			{
				stirAmplitude = 1;
			}
			// stirCounter % 3 - 2 cycles through -2, -1 and 0. Amplitude is 2, then 1 for the last
			// four frames; e.g. counter 7 gives an offset of -2.
			int stirOffset = stirCounter % 3 - 2;
			self.offsetX = stirOffset * stirAmplitude;
		}
		else
		{
			self.offsetX = 0;
		}
	}

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		bool isClosed = !open;
		// Only a closed door takes damage, and a null bullet is ignored.
		if (!isClosed || bullet == null)
		{
			return;
		}
		BulletType bulletType = bullet.GetBulletType;
		if (bulletType == BulletType.GeddyBullet)
		{
			if (destroyedLevel >= 3)
			{
				return;
			}
			AudioManager.PlaySound("breakablePirateDoorHit", "sndHit2");
			// Two hits per level, so six Geddy bullets take a fresh door to level 3.
			shotsThisLevel++;
			if (shotsThisLevel > 1)
			{
				destroyedLevel++;
				shotsThisLevel = 0;
			}
			flashingLevel = 6;
			self.Animator.CurrentFrame = 1;
			CreateParticles(5, bullet.self.X, bullet.self.Y, bullet.Angle);
			if (destroyedLevel == 3)
			{
				self.SetCollisionDefinition(closedRectangle);
				RemoveCollisions();
				AudioManager.PlaySound("breakablePirateDoorDestroy", "break");
				if (GamedevUtility.Utility.IsNotNull(deathEventName))
				{
					StartEvent(deathEventName);
				}
			}
			stirCounter = 8;
		}
		else if (bulletType == BulletType.GeddyHammer)
		{
			DestroyDoor();
		}
	}

	public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
	{
		if (action == "explode")
		{
			DestroyDoor();
			return true;
		}
		return base.HurtEnemy(damage, action, otherMovement);
	}

	public void DestroyDoor()
	{
		destroyedLevel = 3;
		flashingLevel = 6;
		self.Animator.CurrentFrame = 1;
		CreateParticles(25, self.X, self.Y, GamedevUtility.Utility.Randomize(360));
		self.SetCollisionDefinition(closedRectangle);
		RemoveCollisions();
		stirCounter = 8;
		AudioManager.PlaySound("breakablePirateDoorDestroy", "break");
		if (GamedevUtility.Utility.IsNotNull(deathEventName))
		{
			StartEvent(deathEventName);
		}
	}

	/// <summary>
	/// Debris appears along insideRect's right edge when the door is flipped, or just left of its
	/// left edge otherwise. It is thrown at -20..20 or 160..200 degrees, bouncing and fading out.
	/// </summary>
	private void CreateParticles(int amount, int x, int y, float angle)
	{
		for (int i = 0; i < amount; i++)
		{
			int debrisNumber = GamedevUtility.Utility.Randomize(4) + 1;
			int debrisX = (self.IsFlipped ? insideRect.Right : (insideRect.Left - GamedevUtility.Utility.Randomize(16)));
			int debrisY = insideRect.Top + GamedevUtility.Utility.Randomize(insideRect.Height);
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Destructables\\Debris\\Metal\\" + debrisNumber, 13, 17, debrisX, debrisY, self.Layer);
			textureSprite.setOriginMiddle();
			textureSprite.SetCollisionDefinition(-5, -5, 10, 10);
			textureSprite.zOrder = self.zOrder + 1;
			textureSprite.AddAnimator(new FadeOutAndDestroy(level, textureSprite, 0.02f, 60, false));
			float throwAngle = (self.IsFlipped ? ((0f - Geometry.Rad(20)) + GamedevUtility.Utility.Randomize(Geometry.Rad(40))) : (Geometry.Rad(160) + GamedevUtility.Utility.Randomize(Geometry.Rad(40))));
			Vector2 vector = Geometry.ToVector(1f + GamedevUtility.Utility.Randomize(1f), throwAngle);
			ParticleMovement particleMovement = new ParticleMovement(level, textureSprite, createGravityMovement: true, vector.X, vector.Y, GamedevUtility.Utility.Randomize(0.5f), 0.12f);
			particleMovement.bounceFromGround = true;
			particleMovement.grav.active = true;
			particleMovement.grav.ObstacleList = null;
			// The chained assignment sets PullDelay and MaxPull to the same 0.16.
			particleMovement.grav.PullDelay = (particleMovement.grav.MaxPull = 0.16f);
			particleMovement.grav.force = particleMovement.vspeed;
			particleMovement.grav.FloatingPointPrecision = true;
			particleMovement.grav.Bounce = true;
			particleMovement.grav.RecalculateDetectors(textureSprite, 0);
			particleMovement.rotateSpeed = -10f + GamedevUtility.Utility.Randomize(20f);
			particleMovement.frictionX = 0.02f;
			textureSprite.AddAnimator(particleMovement);
		}
	}

	public void CloseInstantly()
	{
		// Close does nothing if the door is already closed; the frame jump then shows the last
		// frame of the current animation.
		Close();
		self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 1;
	}

	public void OpenInstantly()
	{
		Open();
		self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 1;
	}

	public void Close()
	{
		if (open)
		{
			// A closed door can be hit by the hammer again.
			IgnoredByHammer = false;
			AddCollisions();
			self.Animator.PlayAnimation(2, true);
			open = false;
		}
	}

	public void Open()
	{
		// Open has no state check, so it restarts the opening animation even on an open door.
		IgnoredByHammer = true;
		RemoveCollisions();
		self.Animator.PlayAnimation(1, true);
		open = true;
	}

	private void AddCollisions()
	{
		self.ObstacleEnabled = true;
	}

	public void RemoveCollisions()
	{
		self.ObstacleEnabled = false;
	}
}
