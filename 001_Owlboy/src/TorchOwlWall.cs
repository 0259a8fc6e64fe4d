/*
 * Two wall-torch variants share the same setup: a light-circle sprite 40 px above the torch
 * wrapped in a PulseLight, plus an unlit frame and an 8-frame "lit" animation. TorchOwlWall lights
 * only when its Light method is called. TorchOwlWallProximity checks on each update while active,
 * and lights itself once the hero comes near or touches its trigger rectangle. It then also starts
 * an optional event named in its arguments. Both Destroy methods unregister the light before
 * destroying the sprites.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace LightMovements
        {

 
            /// <summary>
            /// The wall torch lit only by external calls to Light.
            /// </summary>
            public class TorchOwlWall : SpriteAnimator
            {
                private PulseLight light;

                public TorchOwlWall(Level level, TextureSprite self) : base(level, self)
                {
                    var spr_light = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
                    spr_light.LoadTexture();
                    spr_light.setOriginMiddle();
                    spr_light.SetPosition(self.X, self.Y - 40);

                    light = new PulseLight(level, spr_light, false, 0);
                    light.distinguishable = false;
                    self.AddAnimator(light);

                    self.AddTextures(level, "Misc\\TorchOwlWall\\", new string[] { "lit_strip8" });

                    self.CreateAnimations(level, 2, true, null);
                    self.DefineAnimation(1, -1, 0, 0.12f);
                    self.DefineAnimation(8, -1, 4, 0.12f, -1, "lit");
                }

                /// <summary>
                /// Plays one sound before the light and lit animation start and a second one after,
                /// each through AudioManager.PlaySound.
                /// </summary>
                public void Light()
                {

                    AudioManager.PlaySound("TorchOwlWallLight", "piston");
                    light.AddRadius(999);
                    self.Animator.setAnimation(1, false);
                    AudioManager.PlaySound("torchLightup", "flameSpark");
                }

                public void Destroy()
                {
                    level.darknessControl.RemoveLightSource(light);
                    light.self.destroy();
                    self.destroy();
                }
            }

/// <summary>
/// Wall torch that lights up when the hero comes near.
/// </summary>
            public class TorchOwlWallProximity : SpriteAnimator
            {
                private PulseLight light;
                private string eventName;
                private Rectangle checkRect;
                /// <summary>
                /// The trigger area is the sprite's first defined rectangle when one exists.
                /// Otherwise it falls back to a 1×1 rectangle at the sprite's position, which
                /// leaves the 96 px distance check as the practical trigger.
                /// </summary>
                public TorchOwlWallProximity(Level level, TextureSprite self) : base(level, self)
                {
                    var spr_light = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
                    spr_light.LoadTexture();
                    spr_light.setOriginMiddle();
                    spr_light.SetPosition(self.X, self.Y - 40);

                    light = new PulseLight(level, spr_light, false, 0);
                    light.distinguishable = false;
                    self.AddAnimator(light);

                    self.AddTextures(level, "Misc\\TorchOwlWall\\", new string[] { "lit_strip8" });

                    self.CreateAnimations(level, 2, true, null);
                    self.DefineAnimation(1, -1, 0, 0.12f);
                    self.DefineAnimation(8, -1, 4, 0.12f, -1, "lit");

                    if(self.definedRectangles != null)
                    {
                        checkRect = self.definedRectangles[0];
                    }
                    else
                    {
                        //Default to nearest to 1 pixel
                        checkRect = new Rectangle(self.X, self.Y, 1, 1);
                    }
                }

                /// <summary>
                /// Chains to the two-argument constructor first, so the light and checkRect are
                /// already set. The event is registered only when args[0] exists and is not null
                /// according to Utility.IsNull.
                /// </summary>
                public TorchOwlWallProximity(Level level, TextureSprite self, string[] args) : this(level, self)
                {
                    if(args.Length > 0 && !Utility.IsNull(args[0]))
                    {
                        // Event to start when we get close and light up.
                        this.eventName = args[0];
                        LevelCreator.AddEvent(level, eventName);
                    }
                }

                /// <summary>
                /// The check runs before base.Update. A hero 90 px away lights the torch. A hero
                /// 100 px away lights it only if the hero's collisionRect overlaps checkRect.
                /// </summary>
                public override void Update(Sprite parent)
                {
                    if(active)
                    {
                        if(Geometry.PointDistance(level.hero.Pos, self.Pos) <= 96 || level.hero.collisionRect.Intersects(checkRect))
                        {
                            Light();
                            // Clearing active stops the check, so Light and the event each run
                            // only once.
                            active = false;

                            if(!Utility.IsNull(this.eventName))
                                StartEvent(this.eventName);
                        }
                    }

                    base.Update(parent);
                }

                /// <summary>
                /// Uses its own sound and, unlike TorchOwlWall.Light, plays a single cue.
                /// </summary>
                public void Light()
                {

                    AudioManager.PlaySound("TorchOwlWallProximityLight", "waterTorch");
                    light.AddRadius(999);
                    self.Animator.setAnimation(1, false);
                }

                public void Destroy()
                {
                    level.darknessControl.RemoveLightSource(light);
                    light.self.destroy();
                    self.destroy();
                }
            }

        }
    }
}
