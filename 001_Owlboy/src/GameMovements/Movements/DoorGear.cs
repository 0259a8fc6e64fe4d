/*
 * Gear decoration whose 4-frame animation runs only while a linked HiddenDoor is opening or
 * closing, and runs all the time when no door is linked.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Option;

namespace Owlboy.GameMovements.Movements
{
	public class DoorGear : SpriteAnimator
	{
		private readonly LightweightAnimator anim;

		private Option<string> maybeParent;

		private Option<HiddenDoor> maybeDoor;

		public DoorGear(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			maybeParent = Option.GetMaybe(args.UnnamedArgs, 0);
			anim = new LightweightAnimator(level, self, 4, .06f, false, true);
			self.AddAnimator(anim);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// The first unnamed argument is used as a key into level.storedSprites. If the
			// argument or the key is missing, no door is linked and Update keeps the gear
			// animating.
			maybeDoor = Option.GetMaybe(level.storedSprites, maybeParent)
				.Map(spr => spr.MustGetAnimator<HiddenDoor>());
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (maybeDoor.HasValue)
			{
				var door = maybeDoor.Value;
				anim.active = door.Closing || door.Opening;
			}
			else
			{
				anim.active = true;
			}
		}
	}
}
