/*
 * Runs a floor switch that goes down when the hero touches it and springs back when the hero
 * leaves. Each new press makes dust and plays a sound. It then starts the event named by the first
 * argument or, with no argument, turns off the "AlarmManager" alarm if it is sounding. The alarm
 * is looked up in LoadAdditionalContent, which must run before any press that has no event.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class VentSwitch : SpriteAnimator
{
	private PoisoningAlarmManager alarm;

	private bool isPressed;

	private string eventOnPress;

	public VentSwitch(Level level, TextureSprite self)
		: this(level, self, null)
	{
	}

	public VentSwitch(Level level, TextureSprite self, string[]? args)
		: base(level, self)
	{
		self.SetCollisionDefinition(-20, -20, 40, 20);
		self.CreateAnimations(level, 2, active: true);
		self.DefineAnimation(1, -1, 0, 0.15f, -1, "");
		self.DefineAnimation(2, -1, 1, 0.15f, -1, "");
		if (args != null && args.Length != 0)
		{
			eventOnPress = args[0];
			AddEvent(eventOnPress);
		}
	}

	public override void LoadAdditionalContent()
	{
		alarm = level.npcList["AlarmManager"].MustGetAnimator<PoisoningAlarmManager>();
		base.LoadAdditionalContent();
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			// isPressed makes one contact trigger the action once rather than on every frame; the
			// switch re-arms only after the hero steps off.
			if (!isPressed)
			{
				if (level.hero.CollidesWith(self))
				{
					isPressed = true;
					self.Animator.setAnimation(1);
					level.effects.CreateLandingDust(self.X, self.Y);
					AudioManager.PlaySound("VentSwitchPressed", "sndEquip");
					if (eventOnPress.IsNotNull())
					{
						StartEvent(eventOnPress);
					}
					else if (alarm.AlarmActive)
					{
						alarm.DeactivateAlarm();
					}
				}
			}
			else if (!level.hero.CollidesWith(self))
			{
				isPressed = false;
				self.Animator.setAnimation(0);
			}
		}
		base.Update(parent);
	}
}
