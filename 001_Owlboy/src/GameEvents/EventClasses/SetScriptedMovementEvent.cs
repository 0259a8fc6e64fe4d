/*
 * Attaches a scripted movement, built from the script arguments, to a named sprite. Without
 * waitTillDone it finishes inside createEvent and leaves the script running. With waitTillDone,
 * update polls ScriptFinished, restores the sprite's animation, removes the movement and then
 * finishes.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class SetScriptedMovementEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string npcName;

		string[] scriptArgs;

		bool flip;

		ScriptedMovement scriptedMovement;

		bool waitTillDone;

		TextureSprite sprTarget;

		IAnimationController anims;

		/// <summary>
		/// This is copied into the movement during createEvent, so it must be set before that call.
		/// </summary>
		public bool removeOnEnd;

		public SetScriptedMovementEvent (EventQueue thisQueue, string npcName, string[] scriptArgs, bool flip = false, bool waitTillDone = false) : base (thisQueue)
		{
			this.npcName = npcName;
			this.scriptArgs = scriptArgs;
			this.flip = flip;
			this.waitTillDone = waitTillDone;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			sprTarget = thisQueue.GetSprite (npcName) as TextureSprite;
			// When several animators implement IAnimationController, the last one found is kept.
			foreach (SpriteAnimator anim in sprTarget.SpriteAnimators) {
				if (anim is IAnimationController) {
					anims = (IAnimationController)anim;
				}
			}
			scriptedMovement = new ScriptedMovement (level.sprites, sprTarget, null, scriptArgs, anims);
			// Flipped is set to the inverse of the flip argument, and RepeatTimes 0 is passed to
			// the movement as given.
			scriptedMovement.Flipped = !flip;
			scriptedMovement.RepeatTimes = 0;
			scriptedMovement.RemoveOnEnd = removeOnEnd;
			sprTarget.AddAnimator (scriptedMovement);
			if (!waitTillDone) {
				onFinish.Invoke (this, new EventFinishedArgs ());
				destroy ();
			}
		}

		public override void update (GameTime gameTime)
		{
			// The finish check runs before base.update. In wait mode the movement is removed here,
			// not left on the sprite.
			if (waitTillDone && scriptedMovement.ScriptFinished) {
				if (anims != null) {
					anims.RestoreAnimation ();
				}
				sprTarget.SpriteAnimators.Remove (scriptedMovement);
				onFinish.Invoke (this, new EventFinishedArgs ());
				destroy ();
			}
			base.update (gameTime);
		}
	}
}
