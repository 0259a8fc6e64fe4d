/*
 * Stages a climb through one room. HMLightManager holds height thresholds, and each time the hero
 * rises above the next one it either wakes the next eye-cover group, starts the gears once no
 * group is left, or steps the background lights after that, with an optional sound. The other
 * three classes register themselves as level interactors in their constructors, and the manager
 * collects them in LoadAdditionalContent, so they must exist before that call. Covers blink and
 * then vanish on timers, gears ease toward a target spin with three hole sprites, and the lights
 * step frames with a short flicker.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Owlboy.GameMovements.EnemyMovements
{
    public class HMLightManager : SpriteAnimator
    {
        readonly Dictionary<int, string> sounds;
        readonly Dictionary<int, int> delays;
        /// <summary>
        /// Top edges of the sprite's defined rectangles, in their declared order. currentHeight
        /// indexes this array as well as the cover, sound and delay tables.
        /// </summary>
        readonly int[] heights;

        HMBackgroundLights[] backLights;
        HMEyeCoverGroup[] eyeCovers;
        HMGear[] gears;

        Rectangle room;

        /// <summary>
        /// Index of the next threshold to cross. It only increases, by at most one per frame.
        /// </summary>
        int currentHeight;
        /// <summary>
        /// Highest ambience stage already started (0 to 3), so each ambience sound starts once even
        /// though currentHeight keeps its value for many frames.
        /// </summary>
        int ambienceLevel;
        bool activatedGears;
        bool finished;

        public HMLightManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            self.AlterableValues["lol"] = -1;

            // The first argument is a 1-based room number. The room rectangle gates all work in
            // Update to frames where the hero is inside it.
            room = level.cam.roomList[GamedevUtility.Parse.AsInt(args[0])-1].AsRect();

            this.sounds = new Dictionary<int, string>();
            this.delays = new Dictionary<int, int>();
            // Remaining arguments read height:sound or height:sound:delay, with a 1-based height,
            // so 3:x:20 stores sound x and delay 20 under index 2. A repeated height keeps its
            // last entry.
            foreach (var pair in args.Skip(1))
            {
                var split = pair.Split(':');

                int height = Parse.AsInt(split[0]) - 1;
                string sound = split[1];

                if(split.Length > 2)
                {
                    delays[height] = Parse.AsInt(split[2]);
                }

                sounds[height] = sound;
            }

            heights = self.definedRectangles.Select(r => r.Top).ToArray();

            currentHeight = 0;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            var backs = level.Interactors.Are<HMBackgroundLights>();
            backLights = backs.ToArray();



            eyeCovers = level.Interactors.Are<HMEyeCoverGroup>().ToArray();
            // Sorts covers from the largest normalised Y to the smallest, so index 0 is the lowest
            // group and pairs with the first threshold crossed.
            Array.Sort(eyeCovers, CompareCovers);
            gears = level.Interactors.Are<HMGear>().ToArray();
        }

        int CompareCovers(HMEyeCoverGroup a, HMEyeCoverGroup b)
        {
            // Dividing by the layer's vertical scroll coefficient puts covers on different
            // parallax layers onto one scale. For example, Y 400 at coefficient 0.5 gives 800 and
            // sorts before Y 300 at coefficient 1.
            float a_y = a.self.Y / a.self.Layer.scrollingCoeff.Y;
            float b_y = b.self.Y / b.self.Layer.scrollingCoeff.Y;

            return b_y.CompareTo(a_y);
        }

        /// <summary>
        /// Once set, ambience and cue sounds are no longer played, but thresholds, covers, gears
        /// and lights keep advancing.
        /// </summary>
        public void Finished()
        {
            finished = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!active)
            {
                return;
            }

            if(!room.Intersects(level.hero.collisionRect))
            {
                return;
            }

            var maybeHeight = heights.GetMaybe(currentHeight);
            // Ambience escalates at threshold indices 0, 3 and 8. ambienceLevel advances even when
            // finished, so a skipped sound is dropped, not deferred.
            if (currentHeight == 0 && ambienceLevel < 1)
            {
                ambienceLevel = 1;
                if(!finished)
                AudioManager.PlaySound("HMLightManagerAmbience", "hexMachineAmbience1");
            }

            if (currentHeight == 3 && ambienceLevel < 2)
            {
                ambienceLevel = 2;
                if (!finished)
                    AudioManager.PlaySound("HMLightManagerAmbience", "hexMachineAmbience2");
            }

            if (currentHeight == 8 && ambienceLevel < 3)
            {
                ambienceLevel = 3;
                if (!finished)
                    AudioManager.PlaySound("HMLightManagerAmbience", "hexMachineAmbience4");
            }

            if (maybeHeight.HasValue)
            {
                var height = maybeHeight.Value;

                // Smaller Y is higher up, so this fires when the hero climbs above the current
                // threshold.
                if(level.hero.Y < height)
                {
                    // Thresholds first use up the eye-cover groups in sorted order. The first
                    // threshold with no group starts the gears, and every later threshold steps
                    // all background lights.
                    var maybeCover = eyeCovers.GetMaybe(currentHeight);
                    if(maybeCover.HasValue)
                    {
                        var cover = maybeCover.Value;
                        cover.ShowEyes();
                    }
                    else if(!activatedGears)
                    {
                        activatedGears = true;

                        foreach(var gear in gears)
                        {
                            gear.SetRotateSpeed(0.02f);
                        }
                    }
                    else
                    {
                        foreach (var back in backLights)
                        {
                            back.ShowMore();
                        }
                    }


                    // The sound cue for this index does not depend on which branch ran above. A
                    // delay entry defers it through Delay.
                    var maybeSound = sounds.GetMaybe(currentHeight);
                    if(maybeSound.HasValue)
                    {
                        string sound = maybeSound.Value;

                        var maybeDelay = delays.GetMaybe(currentHeight);
                        if(maybeDelay.HasValue)
                        {
                            if(!finished)
                            Delay(maybeDelay.Value, () =>
                            {
                                AudioManager.PlaySound("HMEyesOpen", sound);
                            });
                        }
                        else
                        {
                            if (!finished)
                                AudioManager.PlaySound("HMEyesOpen", sound);
                        }
                    }


                    // Advancing here uses each threshold once. When heights has no entry at the
                    // new index, none of this block runs again.
                    currentHeight++;
                }
            }
        }
    }


    /// <summary>
    /// Set of cover sprites, found by name, that blink twice and are destroyed when ShowEyes is
    /// called.
    /// </summary>
    public class HMEyeCoverGroup : SpriteAnimator
    {
        readonly List<int> delays;
        readonly string[] spriteNames;
        TextureSprite[] sprites;

        float alpha;
        int blinkDelay;
        bool blinkingAway;

        public HMEyeCoverGroup(Level level, TextureSprite self) : base(level, self)
        {
            // Without arguments the group holds only one name, its own sprite id.
            spriteNames = new string[1] { self.spriteID };

            level.AddToInteractors(this);
        }

        public HMEyeCoverGroup(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Optional per-sprite start delays; without them ShowEyes blinks all sprites together.
            // Sprite names come from the unnamed arguments.
            delays = args.GetMaybe<List<int>>("delays").OrElse(null);
            spriteNames = args.UnnamedArgs;

            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Names are resolved here rather than in the constructor, and each one must exist in
            // level.storedSprites.
            sprites = spriteNames.Select(s => (TextureSprite)level.storedSprites[s]).ToArray();
        }

        public void ShowEyes()
        {
            // This guard makes ShowEyes one-shot, so later calls do nothing.
            if (blinkingAway)
                return;

            blinkingAway = true;

            if (delays == null)
            {
                if (blinkDelay <= 0 && !self.ShouldDelete())
                {
                    blinkDelay = 30;

                    // Every sprite runs the same timeline: alpha 1 at step 0, alpha 0 at 10, alpha
                    // 1 at 15, alpha 0 at 20, destroyed at 25. The loop-local copy gives each
                    // closure its own sprite.
                    for (int i = 0; i < sprites.Length; i++)
                    {
                        var sprite = sprites[i];
                        Delay(0, () =>
                        {
                            HideCover(sprite);
                        });

                        Delay(10, () =>
                        {
                            ShowCover(sprite);
                        });

                        Delay(15, () =>
                        {
                            HideCover(sprite);
                        });

                        Delay(20, () =>
                        {
                            ShowCover(sprite);
                        });

                        Delay(25, () =>
                        {
                            DestroyCover(sprite);
                        });
                    }
                }
            }
            else
            {
                // Same timeline, shifted by each entry's delay; a delay of 30 gives steps at 30,
                // 40, 45, 50 and 55. Each delays entry needs a sprite at the same index.
                for (int j = 0; j < delays.Count; j++)
                {
                    int delay = delays.GetMaybe(j).OrElse(0);
                    var sprite = sprites[j];
                    Delay(delay, () =>
                    {
                        HideCover(sprite);
                    });

                    Delay(delay + 10, () =>
                    {
                        ShowCover(sprite);
                    });

                    Delay(delay + 15, () =>
                    {
                        HideCover(sprite);
                    });

                    Delay(delay + 20, () =>
                    {
                        ShowCover(sprite);
                    });

                    Delay(delay + 25, () =>
                    {
                        DestroyCover(sprite);
                    });
                }
            }
            
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        void HideCover(Sprite spr)
        {
            spr.Alpha = 1;
        }

        void ShowCover(Sprite spr)
        {
            spr.Alpha = 0;
        }

        void DestroyCover(Sprite spr)
        {
            spr.destroy();
        }

        /// <summary>
        /// Setting this applies one alpha to every sprite in the group.
        /// </summary>
        float Alpha
        {
            get
            {
                return alpha;
            }
            set
            {
                alpha = value;
                foreach (var sprite in sprites)
                {
                    sprite.Alpha = alpha;
                }
            }
        }
    }

    public class HMGear : SpriteAnimator
    {
        /// <summary>
        /// Mirrors the rotation for both the gear sprite and its holes.
        /// </summary>
        readonly bool reverse;

        TextureSprite[] holes;
        Rad angleOffset;
        Rad rotateSpeed;
        Rad targetRotateSpeed;

        public HMGear(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            reverse = args.GetMaybe<bool>("reverse").OrElse(false);

            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Three hole sprites sit 37 units from the gear's position at 120-degree spacing and
            // are added to the gear's own layer.
            holes = new TextureSprite[3];
            for (int i = 0; i < 3; i++)
            {
                var radius = Rad.TwoPi * i / 3;
                var offsetVec = Geometry.ToVector(37, radius);
                var pos = (self.Pos + offsetVec).AsPoint();

                var hole = TextureSprite.CreateSprite(
                    level: level,
                    texture: @"levels\dungeon3\_hexmachine\para2_gearhole",
                    width: 18,
                    height: 18,
                    x: pos.X,
                    y: pos.Y,
                    spriteList: self.Layer,
                    addToLayer: true);

                hole.setOriginMiddle();

                holes[i] = hole;
            }
        }

        /// <summary>
        /// Sets only the target; Update eases the actual speed toward it.
        /// </summary>
        public void SetRotateSpeed(float targetRotateSpeed)
        {
            this.targetRotateSpeed = new Rad(targetRotateSpeed);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Speed moves toward the target by 0.0001 rad per frame, so going from rest to the
            // 0.02 the manager sets takes 200 frames.
            rotateSpeed = rotateSpeed.StepTowards(new Rad(0.0001f), targetRotateSpeed);
            
            angleOffset += rotateSpeed;

            self.angle = reverse ? -(float)angleOffset : (float)angleOffset;

            for(int i = 0; i < holes.Length; i++)
            {
                var hole = holes[i];

                // Holes use the same signed angle as the gear, so they keep their places on it as
                // it turns.
                var radius = Rad.TwoPi * i / 3 + (reverse ? -(float)angleOffset : (float)angleOffset);
                var offsetVec = Geometry.ToVector(37, radius);
                var pos = (self.Pos + offsetVec).AsPoint();

                hole.SetPosition(pos);
            }

        }

        
    }

    public class HMBackgroundLights : SpriteAnimator
    {
        LightweightAnimator anim;
        int currentTargetAnim;
        int lastAnim;
        int delay;

        public HMBackgroundLights(Level level, TextureSprite self) : base(level, self)
        {
            currentTargetAnim = 0;

            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            anim = self.MustGetAnimator<LightweightAnimator>();
            // The animator is switched off so frames change only through the code below.
            anim.active = false;
        }

        /// <summary>
        /// Each call raises the target frame by one, capped at 3, and restarts the 30-step flicker.
        /// </summary>
        public void ShowMore()
        {
            currentTargetAnim = currentTargetAnim.StepTowards(1, 3);

            delay = 30;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!active)
            {
                return;
            }

            // After the decrement, delay 29 to 21 shows the target frame and 20 to 11 the previous
            // one. At 10 the target is committed to lastAnim, which ends the flicker because the
            // target is no longer greater.
            if (currentTargetAnim > lastAnim && delay > 0)
            {
                delay--;
                if (delay > 20)
                    anim.CurrentFrame = currentTargetAnim;
                else if (delay > 10)
                    anim.CurrentFrame = lastAnim;
                else if(delay > 5)
                {
                    
                    anim.CurrentFrame = currentTargetAnim;

                    lastAnim = currentTargetAnim;
                }
            }
        }
    }
}
