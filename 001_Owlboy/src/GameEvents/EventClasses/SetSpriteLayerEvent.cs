/*
 * Moves a named sprite onto the layer stored under layerName in the level's layer dictionary by
 * assigning its Layer, then finishes at once.
 */
namespace Owlboy.GameEvents.EventClasses
{
	public class SetSpriteLayerEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		readonly string spriteName;

		readonly string layerName;

		public SetSpriteLayerEvent (EventQueue thisQueue, string spriteName, string layerName) : base (thisQueue)
		{
			this.spriteName = spriteName;
			this.layerName = layerName;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			Sprite target = thisQueue.GetSprite (spriteName);
			SpriteList layer = level.layerDictionary [layerName];
			target.Layer = layer;
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
