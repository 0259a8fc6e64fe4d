/*
 * Vertical Warder whose only addition is that, after the base content loads, it registers its own
 * sprite with each switch in the level so it can press their buttons.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements;

public class ButtonPressingWarder : Warder
	{
	public ButtonPressingWarder( Level level, TextureSprite self, string[] args) : base(level, self, args)
		{
		}

	public override void LoadAdditionalContent()
		{
		base.LoadAdditionalContent();
		var switches = level.Interactors.Are<SwitchMovement>();
		foreach(var theSwitch in switches)
		{
			theSwitch.AddSpriteThatCanPressButton(self);
		}
		}
	
	}
