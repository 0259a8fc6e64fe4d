using Owlboy.Shaders;

namespace Owlboy.GameEvents.EventClasses
{
    // Sets a layer effect to a specified layer of the game, so that all sprites are affected by it (Windy grass).
    public class SetLayerShader : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        int layerIndex;
        /// <summary>
        /// Stored but never used; the shader is always created with the "sway" name.
        /// </summary>
        readonly string shaderName;

        /// <summary>
        /// Sets a layer effect to a specified layer of the game, so that all sprites are affected by it (Windy grass).
        /// </summary>
        /// <param name="thisQueue"></param>
        /// <param name="shaderName">The id of the shader to sway the layer.</param>
        /// <param name="layerIndex">Layer index in the room, use this list to help: 1. background. 2. scenery 3. main 4. foreground 5. front 6. UI</param>
        public SetLayerShader(EventQueue thisQueue, string shaderName, int layerIndex) : base(thisQueue)
        {
            this.shaderName = shaderName;
            this.layerIndex = layerIndex;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Modify the wind layer when this event is triggered.
            SpriteList windLayer = thisQueue.GetSpriteLayer(layerIndex);
            // Create the shader and load the effect. This layer will now sway.
            windLayer.LayerShader = new SwayShader(thisQueue.GetSpriteHandler(), "sway", GameInfo.ScreenManager.GraphicsDevice);
            // LoadEffect is called after the shader is attached, so the layer holds the shader
            // even before the effect is loaded.
            windLayer.LayerShader.LoadEffect();

            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
