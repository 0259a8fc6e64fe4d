/*
 * Shows or hides listed backdrop tiles in one layer, then finishes at once.
 */
namespace Owlboy.GameEvents.EventClasses
{
	public class SetBackdropVisibleEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		private string layerName;

		private string[] backdropList;

		private bool hide;

		public SetBackdropVisibleEvent (EventQueue thisQueue, string layerName, string[] backdropList, bool hide) : base (thisQueue)
		{
			this.layerName = layerName;
			this.hide = hide;
			this.backdropList = backdropList;
		}

		public override void createEvent ()
		{
			base.createEvent ();

			for (int i = 0; i < backdropList.Length; i++) {
				// Keys take the form "layer-name". For example, layer "bg" and backdrop "tree"
				// look up "bg-tree", which gives a tile index into that layer. Names with no
				// stored entry are skipped.
				string key = layerName + "-" + backdropList [i];
				if (level.storedBackdrops.ContainsKey (key)) {
					int tileIndex = level.storedBackdrops [key];
					level.layerDictionary [layerName].tiles [tileIndex].visible = !hide;
				}
			}
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
