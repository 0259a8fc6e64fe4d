/*
 * Controls a set of fire sprites in a dark level. After content loads, it gathers every stored
 * sprite whose texture is a fire texture, switches it off, gives it a hitbox and a HeroHurter, and
 * hides the ember backdrop tiles. Setting FireVisible switches all fires and embers together. The
 * first time it turns them on, it also registers pulsing lights for the fires and a light on the
 * hero with the level's darkness controller.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class FireManager : SpriteAnimator
    {
        private List<TextureSprite> fires;
        DarknessControlMovement darknessControl;
        private bool lightsAdded;

        private string emberLayer;
        private string[] backdropNames;

        public FireManager(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            active = false;
            self.UpdateOffscreen = true;

            // args[0] names the ember layer and args[1] gives the count N. The names ember1 to
            // emberN are later looked up as "layer-emberN".
            emberLayer = args[0];
            var numOfDrops = Parse.AsInt(args[1]);
            backdropNames = new string[numOfDrops];
            for (var i = 0; i < numOfDrops; i++)
            {
                backdropNames[i] = "ember" + (i + 1);
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // LoadAdditionalContent must run before FireVisible is set to true, because the lights
            // are registered with this controller.
            darknessControl = Option.GetMaybe(level.npcList, "DarknessController", "DarknessControl")
                .Map(val => val.MustGetAnimator<DarknessControlMovement>()).Value;

            fires = new List<TextureSprite>();
            foreach (var sprite in level.storedSprites.Values)
            {
                var maybeSprite = Option.TryCast<TextureSprite>(sprite);
                if (maybeSprite.HasValue)
                {
                    var s = maybeSprite.Value;
                    // Prefix match against a lowercase path, so only fire textures stored with
                    // that lowercase path are picked up.
                    if (s.SpriteRenderer is TextureSpriteRenderer && s.TexRenderer.textureName[0].StartsWith(@"levels\dungeonpirate\fire"))
                    {
                        s.Active = false;
                        s.MustGetAnimator<LightweightAnimator>().Speed = 0.06f;
                        fires.Add(s);
                        // Upright fires get a hitbox inset 20 pixels on the sides and top. Fires
                        // turned 180 degrees use the mirrored negative offsets. Fires at other
                        // angles keep their existing collision definition.
                        if (Utility.IsCloseTo(s.angle, Geometry.Rad(0)))
                        {
                            s.SetCollisionDefinition(20, 20, s.Width - 40, s.Height - 20);
                        }
                        else if (Utility.IsCloseTo(s.angle, Geometry.Rad(180)))
                        {
                            s.SetCollisionDefinition(-s.Width + 20, -s.Height, s.Width - 40, s.Height - 20);
                        }
                        s.AddAnimator(new HeroHurter(level, s, 20));
                    }
                }
            }

            // Embers start hidden, matching the fires, which start off.
            SetEmbersVisible(false);
        }

        public void SetEmbersVisible(bool visible)
        {
            foreach (var name in backdropNames)
            {
                var key = emberLayer + "-" + name;
                // Missing keys are skipped, so the count may exceed the number of ember backdrops
                // actually stored.
                if (level.storedBackdrops.ContainsKey(key))
                {
                    var drop = level.storedBackdrops[key];
                    level.layerDictionary[emberLayer].tiles[drop].visible = visible;
                }
            }
        }

        public bool FireVisible
        {
            // Reads only the first fire; the setter switches all fires together, so they agree.
            get { return fires[0].Active; }
            set
            {
                // The first set to true attaches a pulsing light of radius 128 to every fire,
                // centred on its hitbox.
                foreach (var fire in fires)
                {
                    fire.Active = value;
                    if (!value || lightsAdded)
                    {
                        continue;
                    }
                    var light = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
                    light.LoadTexture();
                    light.setOriginMiddle();
                    var pulsate = new PulseLight(level, light);
                    pulsate.AddRadius(128);
                    fire.AddAnimator(pulsate);
                    light.SetPosition(fire.collisionRect.Center);
                    darknessControl.AddLightSource(pulsate);
                }
                // The hero's light, radius 80, is added once, together with the fire lights.
                if (value && !lightsAdded)
                {
                    var light = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
                    light.LoadTexture();
                    light.setOriginMiddle();
                    var distance = new DestructibleLight(level, light, darknessControl);
                    distance.AddRadius(80);
                    level.hero.AddAnimator(distance);
                    light.SetPosition(level.hero.collisionRect.Center);
                    darknessControl.AddLightSource(distance);
                }

                SetEmbersVisible(value);
                // Latches once true. Later toggles only switch fires and embers and add no further
                // lights.
                lightsAdded |= value;

            }
        }
    }
}
