/*
 * Provides two girder destroyers that each register the event named by their first argument with
 * the level and keep a pool of 40 girder debris sprites. GirderDestroyer toggles two backdrop
 * tiles, keyed as layer plus "-" plus name, between visible and hidden. GirderFloorDestroyer hands
 * every argument after the layer to the base as backdrops. Both CreateDebris overrides place one
 * pooled piece in explodeRect and fling it away from the given centre.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class GirderDestroyer : WallDestroyerBase
{
	private readonly Pool<ReuseSprite> debrises;

	private string toRemove;

	private string toShow;

	public Option<Rectangle> ExplodeRect { get; set; }

	public GirderDestroyer(Level level, TextureSprite self, Arguments args)
		: base(level, self)
	{
		eventName = args[0];
		layer = args[1];
		toRemove = args[2];
		toShow = args[3];
		ExplodeRect = self.definedRectangles.GetMaybe(2);
		LevelCreator.AddEvent(level, eventName);
		string removeKey = layer + "-" + toRemove;
		string showKey = layer + "-" + toShow;
		// At construction the tile to be removed is shown and its replacement hidden;
		// RemoveBackdrops swaps both. For example, layer "L1" and name "girder" give the key
		// "L1-girder".
		ChangeVisible(removeKey, visible: true);
		ChangeVisible(showKey, visible: false);
		debrises = Pool.Populate<WallDestroyDebris>(level, 40, Sprites.GirderDebris);
	}

	public void SetParticleType(string type)
	{
	}

	/// <summary>
	/// The empty override means the base Update does not run for this destroyer.
	/// </summary>
	public override void Update(Sprite parent)
	{
	}

	public override void RemoveBackdrops()
	{
		string removeKey = layer + "-" + toRemove;
		string showKey = layer + "-" + toShow;
		ChangeVisible(removeKey, visible: false);
		ChangeVisible(showKey, visible: true);
	}

	protected override void CreateDebris(Point centre)
	{
		Option<ReuseSprite> option = debrises.PlaceParticle(explodeRect, self.Layer);
		if (option.HasValue)
		{
			ReuseSprite value = option.Value;
			WallDestroyDebris wallDestroyDebris = value.MustGetAnimator<WallDestroyDebris>();
			// The angle points from this sprite toward centre. It is shifted by minus 10 degrees
			// minus a random amount, then turned 180 degrees so the debris flies away from centre.
			float flingAngle = Geometry.PointDirection(self.Center, centre);
			flingAngle = flingAngle - Geometry.Rad(10) - Utility.Randomize(Geometry.Rad(40));
			flingAngle += Geometry.Rad(180);
			// Closer debris flies faster: at 100 pixels the factor is 6, and at 50 pixels it would
			// be 11, so it is clamped to 8.
			float factor = 1f + 500f / Geometry.PointDistance(value.Center, centre);
			factor = Utility.Clamp(factor, 1f, 8f);
			Vector2 direction = Geometry.ToVector(factor, flingAngle);
			wallDestroyDebris.SetMove(direction);
		}
	}

	/// <summary>
	/// Keys missing from storedBackdrops are ignored. A found key gives the index of the tile in
	/// the layer's SpriteList.
	/// </summary>
	private void ChangeVisible(string key, bool visible)
	{
		if (level.storedBackdrops.ContainsKey(key))
		{
			int tileIndex = level.storedBackdrops[key];
			SpriteList layerSprites = level.layerDictionary[layer];
			layerSprites.tiles[tileIndex].visible = visible;
		}
	}
}
public class GirderFloorDestroyer : WallDestroyerBase
{
	private readonly Pool<ReuseSprite> debrises;

	public GirderFloorDestroyer(Level level, TextureSprite self, Arguments args)
		: base(level, self)
	{
		eventName = args[0];
		layer = args[1];
		// Every argument after the event name and the layer becomes a backdrop name.
		backdrops = args.Skip(2).ToArray();
		LevelCreator.AddEvent(level, eventName);
		debrises = Pool.Populate<WallDestroyDebris>(level, 40, Sprites.GirderDebris);
	}

	public void SetParticleType(string type)
	{
	}

	/// <summary>
	/// The empty override means the base Update does not run for this destroyer.
	/// </summary>
	public override void Update(Sprite parent)
	{
	}

	/// <summary>
	/// Uses the same fling angle and the same distance-based speed as GirderDestroyer.CreateDebris.
	/// </summary>
	protected override void CreateDebris(Point centre)
	{
		Option<ReuseSprite> option = debrises.PlaceParticle(explodeRect, self.Layer);
		if (option.HasValue)
		{
			ReuseSprite value = option.Value;
			WallDestroyDebris wallDestroyDebris = value.MustGetAnimator<WallDestroyDebris>();
			float flingAngle = Geometry.PointDirection(self.Center, centre);
			flingAngle = flingAngle - Geometry.Rad(10) - Utility.Randomize(Geometry.Rad(40));
			flingAngle += Geometry.Rad(180);
			float factor = 1f + 500f / Geometry.PointDistance(value.Center, centre);
			factor = Utility.Clamp(factor, 1f, 8f);
			Vector2 direction = Geometry.ToVector(factor, flingAngle);
			wallDestroyDebris.SetMove(direction);
		}
	}
}
