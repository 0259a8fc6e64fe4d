/*
 * Runs a hidden item that fades into view, then pops and bobs in place until the hero touches it.
 * Appear starts the fade. Update raises alpha each tick, shakes the item and spawns dust every
 * seventh tick, and calls Pop once alpha reaches 1. A second sprite, sprTop, is drawn over the
 * item with a white full-colour shader and pulses as a glow, capped at the item's own alpha. Show
 * and Pop set flashDelay so Update briefly switches on the item's flash shader. PutInHeroHand
 * makes Update keep the item above the hero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;
using System;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace ItemMovements
        {
            public class ItemHidden : Owlboy.ScreenManagement.Animators.SpriteAnimator
            {
                /// <summary>
                /// Set by Appear; while it is set and alpha is below 1, Update keeps fading the
                /// item in.
                /// </summary>
                bool isAppear = false;
                /// <summary>
                /// Keeps PickUp from firing more than once while the hero keeps overlapping the
                /// item.
                /// </summary>
                bool isPickedUp = false;

                /// <summary>
                /// True while sprTop's glow is rising; false while it is falling or waiting out
                /// glowCooldown.
                /// </summary>
                bool isGlowing = false;
                bool inHeroHand = false;

                /// <summary>
                /// Base Y that Update adds the bob offset drawY to, every tick, so direct writes to
                /// Y are overwritten.
                /// </summary>
                int orgY = 0;
                int drawY = 0;
                /// <summary>
                /// Ticks to wait at zero glow before the next pulse; reset to 60 each time the glow
                /// has fully faded.
                /// </summary>
                int glowCooldown = 0;
                /// <summary>
                /// Fractional bob-cycle position; it advances 0.2 per tick, so each integer step
                /// lasts five ticks.
                /// </summary>
                float currentFrame = 0;

                public TextureSprite sprTop;
                ShakerMovement shakeMove;

                /// <summary>
                /// Remaining ticks of flash; Update keeps self.UseEffect on while this is above
                /// zero after decrementing.
                /// </summary>
                int flashDelay;
                FullColorShader flashShader;
                string eventOnPickup;

                /// <summary>
                /// Starts the item invisible, with a 32x32 collision box centred on its origin, and
                /// records its current Y as the bob base. Builds sprTop from the same texture,
                /// size, position and layer, starting transparent and hidden, with its own white
                /// full-colour shader. Adds a shaker animator and puts the item near the top of the
                /// draw order.
                /// </summary>
                public ItemHidden(Level level, TextureSprite self) : base (level, self)
                {
                    self.Visible = false;
                    self.SetCollisionDefinition(-16, -16, 32, 32);
                    orgY = self.Y;
                    glowCooldown = 60;
                    sprTop = TextureSprite.CreateSprite(level, self.Texture, self.Width, self.Height, self.X, self.Y, self.Layer, true);
                    sprTop.SetOrigin(self.origin);
                    sprTop.Alpha = 0;
                    sprTop.Visible = false;
                    sprTop.Shader = new FullColorShader(_spriteHandler, Color.White);
                    sprTop.Shader.LoadEffect();
                    sprTop.UseEffect = true;
                    shakeMove = new ShakerMovement(level, self);
                    shakeMove.AddTo(self);
                    flashShader = new FullColorShader(_spriteHandler, Color.White);
                    self.Shader = flashShader;
                    self.Shader.LoadEffect();
                    self.zOrder = int.MaxValue - 1000;
                    level.AddToNpcList(self);
                }

                /// <summary>
                /// Takes the pickup event name from the first argument and registers it, so PickUp
                /// can start it later.
                /// </summary>
                public ItemHidden(Level level, TextureSprite self, Arguments args) : this (level, self)
                {
                    eventOnPickup = args[0];
                    AddEvent(eventOnPickup);
                }

                /// <summary>
                /// Alpha starts at 0 here, so Update's fade-in branch runs until the item reaches
                /// full opacity.
                /// </summary>
                public void Appear()
                {
                    isAppear = true;
                    self.Alpha = 0;
                    self.Visible = true;
                    sprTop.Visible = true;

                    AudioManager.PlaySound("ItemGainedShow", "sndPickupItem3");

                    level.effects.CreateItemPickupEffect(self.X, self.Y, null);
                }

                /// <summary>
                /// Both sprites must be destroyed, because sprTop is a separate sprite that would
                /// otherwise stay in the level.
                /// </summary>
                public void Destroy()
                {
                    sprTop.destroy();
                    self.destroy();
                }

                /// <summary>
                /// Starts the pickup event only when the item was built with an event argument;
                /// otherwise it only marks the item as picked up.
                /// </summary>
                public void PickUp()
                {
                    isPickedUp = true;
                    if (Utility.IsNotNull(eventOnPickup))
                    {
                        StartEvent(eventOnPickup);
                    }
                }

                /// <summary>
                /// Places the item 78 pixels above the hero, 8 pixels to the side the hero faces.
                /// Setting inHeroHand makes Update repeat this tracking every tick.
                /// </summary>
                public void PutInHeroHand()
                {
                    inHeroHand = true;
                    orgY = level.hero.Y - 78;

                    if (level.hero.flipped == SpriteEffects.None)
                    {
                        self.X = level.hero.X + 8;
                    }
                    else
                    {
                        self.X = level.hero.X - 8;
                    }

                    self.Y = orgY;
                }

                /// <summary>
                /// Update returns early while the item is invisible, so hiding also freezes the
                /// fade, bob and glow.
                /// </summary>
                public void Hide()
                {
                    self.Visible = false;
                    sprTop.Visible = false;
                }

                /// <summary>
                /// Runs a short white flash: with flashDelay at 7, Update shows the flash shader
                /// for 6 ticks and then turns it off. Also adds a light shake and the pickup
                /// effect.
                /// </summary>
                public void Show()
                {
                    flashDelay = 7;
                    shakeMove.SetShakeAmount(3, 3, true);
                    level.effects.CreateItemPickupEffect(self.X, self.Y, self.Layer);
                    self.Visible = true;
                    sprTop.Visible = true;
                }

                /// <summary>
                /// Finishes the appearance with a stronger shake and a 12-tick gold flash, which
                /// Update turns back to white when it ends. Places 10 glow particles 8 to 56 pixels
                /// from the centre at random angles, and 10 dust puffs 16 to 32 pixels out drawn
                /// above everything.
                /// </summary>
                public void Pop()
                {
                    AudioManager.PlaySoundPitched("ChestHiddenPop", "happy", 0.5f, 2f, true);
                    shakeMove.SetShakeAmount(6, 6, true);
                    flashShader.SetColor(Color.Gold);
                    flashDelay = 12;
                    for (int i = 0; i < 10; i++)
                    {
                        Vector2 vec = self.CenterPos + Geometry.ToVector(8 + Utility.Randomize(48), Geometry.Rad(Utility.Randomize(360)));
                        level.CoinMaker.glowParticles.PlaceParticle(vec.X, vec.Y, self.Layer);
                    }

                    for (int i = 0; i < 10; i++)
                    {
                        Vector2 vec = self.CenterPos + Geometry.ToVector(16 + Utility.Randomize(16), Geometry.Rad(Utility.Randomize(360)));
                        TextureSprite dust = level.effects.CreateDustEffect((int)vec.X, (int)vec.Y, 0, self.Layer);
                        if (dust != null)
                        {
                            dust.zOrder = int.MaxValue;
                        }
                    }
                }

                /// <summary>
                /// The base update runs first, and an invisible item skips every step after it.
                /// </summary>
                public override void Update(Sprite parent)
                {
                    base.Update(parent);

                    if (!self.Visible)
                    {
                        return;
                    }

                    // Example: after Pop sets 12, the shader stays on for 11 ticks. On the tick
                    // the count reaches 0 it is switched off and the colour is reset to white for
                    // the next Show.
                    if (flashDelay > 0)
                    {
                        flashDelay--;
                        self.UseEffect = flashDelay > 0;
                        if (flashDelay <= 0)
                        {
                            flashShader.SetColor(Color.White);
                        }
                    }

                    if (isAppear && self.Alpha < 1)
                    {
                        // Every seventh tick during the fade, the item shakes and drops a dust
                        // puff within 16 pixels. The shake sound is played at a level taken from
                        // the current alpha, so it grows as the item appears.
                        if (level.ticks % 7 == 0)
                        {
                            shakeMove.SetShake(3, 3);
                            AudioManager.PlaySoundPitched("ChestHiddenShake", "kickoff", self.Alpha, 4f, true);
                            TextureSprite dust = level.effects.CreateDustEffect(self.X + 16 - Utility.Randomize(32), self.CenterY + 16 - Utility.Randomize(32), 0, self.Layer);
                            if (dust != null)
                            {
                                dust.zOrder = int.MaxValue;
                            }
                        }

                        // At 0.015 per tick, alpha passes 1 after about 67 ticks. It is clamped to
                        // exactly 1 so Pop runs once and the later alpha >= 1 checks hold.
                        self.Alpha += 0.015f;
                        if (self.Alpha >= 1)
                        {
                            self.Alpha = 1;
                            Pop();
                        }
                    }

                    // Once the item is at all visible, it sheds a glow particle every 60 ticks and
                    // can be picked up by touching the hero.
                    if (self.Alpha > 0)
                    {
                        if (level.ticks % 60 == 0)
                        {
                            level.CoinMaker.glowParticles.PlaceParticle(self.X - 8 + Utility.Randomize(16), self.Y - 8 + Utility.Randomize(16), self.Layer);
                        }

                        if (!isPickedUp && level.hero.CollidesWith(self))
                        {
                            PickUp();
                        }
                    }

                    // Only X is written to parent here; the hero-relative Y goes into orgY and is
                    // applied below with the bob offset.
                    if (inHeroHand)
                    {
                        orgY = level.hero.Y - 78;

                        if (level.hero.flipped == SpriteEffects.None)
                        {
                            parent.X = level.hero.X + 8;
                        }
                        else
                        {
                            parent.X = level.hero.X - 8;
                        }
                    }
                    
                    // Bobbing starts only at full opacity. The steps 0 to 9 trace drawY through 1,
                    // 2, 2, 1, 0, -1, -2, -2, -1, 0, a swing of two pixels each way. Step 10 wraps
                    // currentFrame to 0.1 so the cycle repeats about every 50 ticks.
                    if (self.Alpha >= 1)
                    {
                        currentFrame += 0.2f;
                        switch ((int)System.Math.Floor(currentFrame))
                        {
                            case 0:
                                drawY = 1;
                                break;
                            case 1:
                            case 2:
                                drawY = 2;
                                break;
                            case 3:
                                drawY = 1;
                                break;
                            case 4:
                                drawY = 0;
                                break;
                            case 5:
                                drawY = -1;
                                break;
                            case 6:
                            case 7:
                                drawY = -2;
                                break;
                            case 8:
                                drawY = -1;
                                break;
                            case 9:
                                drawY = 0;
                                break;
                            case 10:
                                drawY = 1;
                                currentFrame = 0.1f;
                                break;
                        }
                    }

                    parent.Y = orgY + drawY;

                    // Keeps the glow overlay on the item. It fades out at 0.05 per tick (20
                    // ticks), waits glowCooldown (60 ticks), then fades in over 20 ticks and
                    // starts fading out again.
                    if (sprTop != null)
                    {
                        sprTop.X = parent.X;
                        sprTop.Y = parent.Y;
                        if (!isGlowing)
                        {
                            if (sprTop.Alpha > 0)
                            {
                                sprTop.Alpha -= 0.05f;
                                if (sprTop.Alpha <= 0)
                                {
                                    sprTop.Alpha = 0;
                                    glowCooldown = 60;
                                }
                            }
                            else
                            {
                                glowCooldown--;
                                if (glowCooldown <= 0)
                                {
                                    isGlowing = true;
                                }
                            }
                        }
                        else
                        {
                            if (sprTop.Alpha < 1)
                            {
                                sprTop.Alpha += 0.05f;
                                if (sprTop.Alpha >= 1)
                                {
                                    sprTop.Alpha = 1;
                                    isGlowing = false;
                                }
                            }
                        }

                        // Capping the glow at the item's alpha stops it showing over an item that
                        // is still fading in.
                        if (sprTop.Alpha > self.Alpha)
                        {
                            sprTop.Alpha = self.Alpha;
                        }
                        sprTop.Visible = self.Visible;
                        // Drawing sprTop one above the item keeps the glow on top of it.
                        sprTop.zOrder = self.zOrder + 1;
                    }
                }
            }
        }
    }
}
