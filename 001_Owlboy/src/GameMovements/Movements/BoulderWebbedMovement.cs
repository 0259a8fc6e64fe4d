/*
 * Holds a boulder in place with four breakable webs until something calls StartRolling. The
 * constructor gives it a centred 32x32 box, turns its gravity off and creates the webs on layer
 * args[0] or spriteLayer. It can also register an event named by args[1] and block the area of the
 * first defined rectangle. While the boulder is held, Update drops each web that is marked for
 * deletion. Once none remain, it removes the blocked area and starts the event. Geddy bullets and
 * Alphonse shotgun blasts that hit the boulder pass one hit on to the first remaining web.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements;

public class BoulderWebbedMovement : BoulderRollingMovement
{
	/// <summary>
	/// Webs still holding the boulder; removed one per frame as each is marked for deletion.
	/// </summary>
	private List<BreakableObject> webList;

	private int _sandTimer;

	/// <summary>
	/// Stays true until the web list empties, so the release steps run only once.
	/// </summary>
	private bool heldBack = true;

	private string eventName;

	public BoulderWebbedMovement(Level level, TextureSprite self, string[] args)
		: base(level, self, null)
	{
		self.collisionDefinition = new Microsoft.Xna.Framework.Rectangle(-16, -16, 32, 32);
		self.ObstacleCollisionList = new Microsoft.Xna.Framework.Rectangle[1];
		self.ObstacleCollisionList[0] = self.collisionDefinition;
		damage = 10000;
		destroyOnImpactWithHero = false;
		gravity.ActiveOffScreen = true;
		// The boulder hangs in place until StartRolling turns gravity back on.
		gravity.active = false;
		gravity.DisableShadow = true;
		active = true;
		webList = new List<BreakableObject>();
		movementType = "BoulderWebbedMovement";
		SpriteList spriteList = level.spriteLayer;
		if (args.Length != 0 && args[0] != "")
		{
			spriteList = level.layerDictionary[args[0]];
		}
		CreateWebs(spriteList);
		flashEffect = new FullColorShader(_spriteHandler);
		if (args.Length > 1 && !GamedevUtility.Utility.IsNull(args[1]))
		{
			eventName = args[1];
			LevelCreator.AddEvent(level, eventName);
		}
		if (self.definedRectangles != null)
		{
			// The area stays blocked while the webs hold, and is removed in Update once they are
			// gone.
			level.col.AddCollisionArea(self.definedRectangles[0]);
		}
	}

	/// <summary>
	/// Places four webs 48 px from the boulder, starting at 180 degrees and stepping 45 degrees
	/// each time. Textures cycle web1 (53x54), web2 (35x44), web3 (41x32), then web1 again.
	/// </summary>
	private void CreateWebs(SpriteList layer)
	{
		float webAngle = GamedevUtility.Utility.ToRadians(180f);
		int webNumber = 1;
		for (int i = 0; i < 4; i++)
		{
			int springWidth = 53;
			int springHeight = 54;
			switch (webNumber)
			{
			case 2:
				springWidth = 35;
				springHeight = 44;
				break;
			case 3:
				springWidth = 41;
				springHeight = 32;
				break;
			}
			Vector2 point = GamedevUtility.Utility.AsVector2(self.Position);
			Geometry.MoveInDirection(ref point, 48f, webAngle);
			TextureSprite webSprite = TextureSprite.CreateSprite(level, "Levels\\Level1\\web" + webNumber, springWidth, springHeight, (int)point.X, (int)point.Y, layer);
			webSprite.setOriginMiddle();
			BreakableObject breakableObject = new BreakableObject(level, webSprite, "bulletImpact2", "eggbreak");
			webSprite.AddAnimator(breakableObject);
			webList.Add(breakableObject);
			// The collision box is centred on the web and matches its texture size.
			webSprite.SetCollisionDefinition(new Microsoft.Xna.Framework.Rectangle(-springWidth / 2, -springHeight / 2, springWidth, springHeight));
			webSprite.spriteID = self.spriteID + "Web" + GameInfo.UniqueSpriteId;
			level.AddToEnemyList(webSprite);
			webAngle -= GamedevUtility.Utility.ToRadians(45f);
			webNumber++;
			if (webNumber > 3)
			{
				webNumber = 1;
			}
		}
	}

	/// <summary>
	/// Destroys any webs still present so none are left behind without their boulder.
	/// </summary>
	public override void OnDestroy(Sprite parent)
	{
		foreach (BreakableObject web in webList)
		{
			web.self.destroy();
		}
		base.OnDestroy(parent);
	}

	/// <summary>
	/// Setting the timer to 1 makes the next Update drop sand, and then every 3 frames until the
	/// boulder starts rolling.
	/// </summary>
	public void CreateFreeingEffect()
	{
		AudioManager.PlaySound("boulderWebbedFreeing", "sndSand");
		_sandTimer = 1;
	}

	public void StartRolling()
	{
		gravity.active = true;
		self.UpdateOffscreen = true;
		CreateRockSpawnEffect(self);
	}

	public override void Update(Sprite parent)
	{
		base.Update(parent);
		UpdateFlashEffect();
		// Once rolling, none of the holding logic below runs.
		if (gravity.active)
		{
			return;
		}
		if (_sandTimer > 0)
		{
			_sandTimer--;
			if (_sandTimer <= 0)
			{
				CreateSandEffect(parent);
				_sandTimer = 3;
			}
		}
		if (!heldBack)
		{
			return;
		}
		if (webList.Count == 0)
		{
			heldBack = false;
			if (self.definedRectangles != null)
			{
				level.col.RemoveCollisionArea(self.definedRectangles[0]);
			}
			if (!GamedevUtility.Utility.IsNull(eventName))
			{
				StartEvent(eventName);
			}
			return;
		}
		// Only one web is removed per frame; the break is needed because removing from a List<T>
		// during foreach makes the enumerator throw.
		foreach (BreakableObject web in webList)
		{
			if (web.self.ShouldDelete())
			{
				webList.Remove(web);
				break;
			}
		}
	}

	/// <summary>
	/// Same as the spawner's sand particle but 25 px higher, to start from the boulder's upper
	/// part.
	/// </summary>
	public void CreateSandEffect(Sprite p)
	{
		TextureSprite textureSprite = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);
		textureSprite.SpriteRenderer.loadTexture();
		textureSprite.setOriginMiddle();
		textureSprite.zOrder = 2147483646;
		textureSprite.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
		TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
		textureSpriteAnimator.setAnimationDetails(0, 4, 0, 0, 0.12f);
		textureSpriteAnimator.active = false;
		textureSpriteAnimator.CurrentFrame = GameInfo.random.Next(4);
		textureSprite.AddAnimator(textureSpriteAnimator);
		FadeOutAndDestroy sprAnim = new FadeOutAndDestroy(_spriteHandler, 0.025f, textureSprite);
		textureSprite.AddAnimator(sprAnim);
		level.spriteLayer.AddSprite(textureSprite);
		textureSprite.X = p.X + (25 - GameInfo.random.Next(50));
		textureSprite.Y = p.Y - GameInfo.random.Next(10) - 25;
		ParticleMovement particleMovement = new ParticleMovement(_spriteHandler, textureSprite);
		particleMovement.rotateSpeed = (float)(-2.0 + 4.0 * GameInfo.random.NextDouble());
		particleMovement.vspeed = (float)(1.0 + 2.0 * GameInfo.random.NextDouble());
		particleMovement.gravity = 0.1f;
		textureSprite.AddAnimator(particleMovement);
	}

	/// <summary>
	/// Like the spawner's rock burst, but with a non-positional sound, on spriteLayer, and 32 px
	/// higher.
	/// </summary>
	public void CreateRockSpawnEffect(Sprite p)
	{
		AudioManager.PlaySound("boulderWebbedSpawnRocks", "sndScrewInPlace");
		for (int i = 0; i < 12; i++)
		{
			TextureSprite textureSprite = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);
			textureSprite.SpriteRenderer.loadTexture();
			textureSprite.setOriginMiddle();
			textureSprite.zOrder = 2147483646;
			textureSprite.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
			TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
			textureSpriteAnimator.setAnimationDetails(0, 4, 0, 0, 0.12f);
			textureSpriteAnimator.active = false;
			textureSpriteAnimator.CurrentFrame = GameInfo.random.Next(4);
			textureSprite.AddAnimator(textureSpriteAnimator);
			FadeOutAndDestroy sprAnim = new FadeOutAndDestroy(_spriteHandler, 0.025f, textureSprite);
			textureSprite.AddAnimator(sprAnim);
			level.spriteLayer.AddSprite(textureSprite);
			textureSprite.X = p.X + (50 - GameInfo.random.Next(100));
			textureSprite.Y = p.Y - GameInfo.random.Next(10) - 32;
			ParticleMovement particleMovement = new ParticleMovement(_spriteHandler, textureSprite);
			particleMovement.rotateSpeed = (float)(-4.0 + 8.0 * GameInfo.random.NextDouble());
			particleMovement.vspeed = 2f + (float)(1.0 * GameInfo.random.NextDouble());
			particleMovement.hspeed = (textureSprite.X - p.X) / 20f;
			particleMovement.frictionX = 0.025f;
			particleMovement.gravity = 0.1f;
			textureSprite.AddAnimator(particleMovement);
		}
	}

	/// <summary>
	/// Geddy bullets are destroyed on contact and shotgun blasts pass through. Each hits the first
	/// web once, with a 7-frame flashDelay blocking repeat hits.
	/// </summary>
	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		BulletType bulletType = bullet.GetBulletType;
		if (bulletType == BulletType.GeddyBullet && flashDelay <= 0)
		{
			bulletCollision = BulletCollisionType.Destroy;
			flashDelay = 7;
			SetShakeAmount(3f, 3f, true);
			if (webList.Count > 0)
			{
				BreakableObject breakableObject = webList[0];
				breakableObject.Hit(1);
			}
		}
		if (bulletType == BulletType.AlphonseShotgunBlast && flashDelay <= 0)
		{
			bulletCollision = BulletCollisionType.Nothing;
			flashDelay = 7;
			SetShakeAmount(3f, 3f, true);
			if (webList.Count > 0)
			{
				BreakableObject breakableObject2 = webList[0];
				breakableObject2.Hit(1);
			}
		}
		base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		// Reset afterwards so the collision type chosen above only applies to this call of the
		// base method.
		bulletCollision = BulletCollisionType.Nothing;
	}
}
