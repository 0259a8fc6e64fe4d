/*
 * Collapses a bridge once, when the hero steps into the first defined rectangle while no game
 * event is running. Update starts the collapse event registered in the constructor and then
 * deactivates; it also deactivates without starting anything if the event's game flag is already
 * 1. DestroyBridge fills the second rectangle with rock pieces that fall with gravity and raise
 * dust. LoadAdditionalContent stores the guardian NPC when the level has one.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements;

public class BridgeCollapser : SpriteAnimator
{
	private const string BridgeTexture = "Levels\\Level2\\imgRockBridgeMidSection";

	private const string EventName = "Dungeon1\\Guardian\\collapseBridge";

	private Rectangle bridgeArea;

	private Rectangle rect;

	private TextureSprite guardian;

	public BridgeCollapser(Level level, TextureSprite self)
		: base(level)
	{
		rect = self.definedRectangles[0];
		bridgeArea = self.definedRectangles[1];
		LevelCreator.AddEvent(level, "Dungeon1\\Guardian\\collapseBridge");
	}

	public override void LoadAdditionalContent()
	{
		base.LoadAdditionalContent();
		if (level.npcList.ContainsKey("GuardianOwlTempleBoss"))
		{
			guardian = (TextureSprite)level.npcList["GuardianOwlTempleBoss"];
		}
	}

	public override void Update(Sprite parent)
	{
		base.Update(parent);
		if (active)
		{
			TextureSprite hero = level.hero;
			if (level.CurrentPlayerInfo.gameFlags.ContainsKey("Dungeon1\\Guardian\\collapseBridge") && level.CurrentPlayerInfo.gameFlags["Dungeon1\\Guardian\\collapseBridge"] == 1)
			{
				active = false;
			}
			else if (hero.collisionRect.Intersects(rect) && level.gameEvents.isEmpty())
			{
				StartEvent("Dungeon1\\Guardian\\collapseBridge");
				active = false;
			}
		}
	}

	public void DestroyBridge()
	{
		// The texture size sets both each piece's size and the spacing between pieces.
		int width = TextureHandler.GetTexture("Levels\\Level2\\imgRockBridgeMidSection", _spriteHandler.GameScreen.LoadHandle).Width;
		int height = TextureHandler.GetTexture("Levels\\Level2\\imgRockBridgeMidSection", _spriteHandler.GameScreen.LoadHandle).Height;
		// Stepping by width - 10 makes neighbouring pieces overlap by 10 px.
		for (int i = bridgeArea.X; i < bridgeArea.Right; i += width - 10)
		{
			TextureSprite piece = TextureSprite.CreateSprite(level, "Levels\\Level2\\imgRockBridgeMidSection", width, height, i + width / 2, bridgeArea.Top + bridgeArea.Height / 2);
			int pieceOffset = i - bridgeArea.Left;
			float bridgeWidth = bridgeArea.Width;
			// A piece's position across the bridge maps to 0..π, so its starting force follows a
			// sine arch. A piece halfway across gets sin(π/2) * 4 = 4, while pieces near the ends
			// get almost none.
			float phase = pieceOffset / bridgeWidth;
			phase *= (float)Math.PI;
			ParticleMovement particleMovement = new ParticleMovement(level, piece, true, 0f, 0f, 0f, 0.12f);
			particleMovement.bounceFromGround = true;
			particleMovement.grav.force = (float)Math.Sin(phase) * 4f;
			particleMovement.rotateSpeed = GamedevUtility.Utility.Randomize(20);
			particleMovement.grav.PullDelay = 0.16f;
			particleMovement.grav.active = true;
			piece.AddAnimator(particleMovement);
			level.effects.CreateDustEffect(piece.X, piece.Y, 20, level.spriteLayer);
		}
	}
}
