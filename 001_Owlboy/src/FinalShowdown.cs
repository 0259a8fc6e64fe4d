/*
 * Runs a scripted explosion cutscene. SplosionManager looks up named level sprites and drives
 * them: SplodePiece objects that drift vertically at set speeds, a cone animation, a six-stage
 * sheen, and two white overlays that flash and then fade. LoadAdditionalContent fills every field
 * the public methods use, so it must run before ShowBushes, SetSpeed, Flash, ShowCone or
 * ShowSheen. Each SplodePiece stays invisible until it is given a speed, and from then on it adds
 * that speed to a float y on each update. CutsceneOtes lays a fading bright copy over a moving
 * piece. The two spawner classes create falling sprites on countdown timers.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy
{
    namespace GameMovements
    {
        namespace EnvironmentMovements
        {
            /// <summary>
            /// Cutscene conductor: the constructor hides the hero and suspends hero control, and
            /// the other methods reveal, move, flash and destroy the stored pieces on request.
            /// Nothing in this class restores the hero's alpha, input or gravity.
            /// </summary>
            public class SplosionManager : SpriteAnimator
            {
                /// <summary>
                /// Full-screen white sprite on layer "para01". Update keeps it placed relative to
                /// the camera, and it only starts to fade once timer reaches 0 after a Flash.
                /// </summary>
                private readonly TextureSprite overlay1;

                // Flash things.
                private readonly TextureSprite overlay2;
                /// <summary>
                /// Multi-stage flash animation looked up from the stored sprite "Sheen".
                /// </summary>
                private AdventDestructionSheen sheen;
                /// <summary>
                /// Three arrays built from the prefixes busha (3 pieces), bushb (5) and bushc (3).
                /// Indexes 0, 1 and 2 receive speeda, speedb and speedc in ShowBushes.
                /// </summary>
                private SplodePiece[][] bushGroups;
                /// <summary>
                /// Pieces stored under the bare ids "1" to "11". SetSpeed switches on these id
                /// strings.
                /// </summary>
                private SplodePiece[] splodes;
                /// <summary>
                /// Pieces looked up by name in LoadAdditionalContent: otus comes from "otes", city
                /// from "city", camTarget from "CamTarget" and debris from "debris".
                /// </summary>
                private SplodePiece otus;
                private SplodePiece city;
                private SplodePiece camTarget;
                private SplodePiece debris;

                // The cone explosion.
                private SplodeCone cone;
                /// <summary>
                /// Flash sets this to 75, and Update decrements it once per call. Until a Flash
                /// happens it starts at 0 and runs negative, so both fade checks in Update pass
                /// from the first update.
                /// </summary>
                private int timer;

                /// <summary>
                /// The hero sprite is made invisible, input is blocked under the request key
                /// "cutscene", and player gravity is switched off before any piece is loaded.
                /// </summary>
                public SplosionManager(Level level, TextureSprite self) : base(level, self)
                {
                    // init vars
                    overlay1 = TextureSprite.CreateSprite(level, "white", 640, 380, level.layerDictionary["para01"], true);
                    overlay1.Layer.sortList = true;
                    overlay2 = TextureSprite.CreateSprite(level, "white", 640, 380, self.Layer, true);
                    level.hero.Alpha = 0f;

                    level.heroMove.InputDisabled.AddRequest("cutscene");
                    level.heroMove.PlayerGravity.active = false;
                }

                /// <summary>
                /// Every lookup uses MustGetAnimator, so each named sprite has to exist in
                /// storedSprites and carry the requested animator type.
                /// </summary>
                public override void LoadAdditionalContent()
                {
                    SplodePiece[] aBushes = GetPieces("busha", 3);
                    SplodePiece[] bBushes = GetPieces("bushb", 5);
                    SplodePiece[] cBushes = GetPieces("bushc", 3);
                    bushGroups = new[] { aBushes, bBushes, cBushes };

                    // An empty prefix yields the ids "1" to "11", which are exactly the strings
                    // SetSpeed matches.
                    splodes = GetPieces("", 11);
                    for (int i = 0; i < splodes.Length; i++)
                    {
                        TextureSprite splode = splodes[i].self;
                        // The zOrder grows with the index: piece "1" gets 0, piece "2" gets 100,
                        // and piece "11" gets 1000.
                        splode.zOrder = i * 100;
                        splode.Alpha = 0f;
                    }

                    // Get movements.
                    sheen = level.storedSprites["Sheen"].MustGetAnimator<AdventDestructionSheen>();
                    cone = level.storedSprites["Cone"].MustGetAnimator<SplodeCone>();

                    city = level.storedSprites["city"].MustGetAnimator<SplodePiece>();
                    camTarget = level.storedSprites["CamTarget"].MustGetAnimator<SplodePiece>();

                    debris = level.storedSprites["debris"].MustGetAnimator<SplodePiece>();

                    // Set vars.
                    cone.self.Layer.sortList = true;
                    overlay1.zOrder = 650;
                    overlay2.zOrder = int.MaxValue;
                    debris.self.zOrder = int.MaxValue;

                    otus = level.storedSprites["otes"].MustGetAnimator<SplodePiece>();
                    // SplodePiece.SetSpeed also sets alpha to 1. Speed 0 therefore makes city
                    // visible but stationary, while camTarget moves 0.8 and otus moves 1 per
                    // update.
                    city.SetSpeed(0);
                    camTarget.SetSpeed(0.8f);
                    otus.SetSpeed(1);
                }

                /// <summary>
                /// Returns the pieces in id order. For example, ("bushb", 5) yields the animators
                /// of bushb1 to bushb5 at indexes 0 to 4.
                /// </summary>
                private SplodePiece[] GetPieces(string prefix, int max)
                {
                    IEnumerable<string> names = IDs(prefix, max);
                    return names.Select(s => level.storedSprites[s].MustGetAnimator<SplodePiece>()).ToArray();
                }

                /// <summary>
                /// Lazily yields prefix + 1 through prefix + max. For example, ("busha", 3) gives
                /// "busha1", "busha2" and "busha3", and a max of 0 yields nothing.
                /// </summary>
                private IEnumerable<string> IDs(string prefix, int max)
                {
                    for (int i = 1; i <= max; ++i)
                    {
                        string id = prefix + i;
                        yield return id;
                    }
                }

                public void ShowSheen()
                {
                    sheen.Show();
                }

                /// <summary>
                /// Sets each numbered piece to a multiple of baseSpeed chosen by its id. With
                /// baseSpeed 3, piece "5" gets 6, "6" gets 5, pieces "2", "3", "4", "7" and "10"
                /// get 4, and "1", "8" and "11" get 3. Piece "9" matches no case, so it takes the
                /// default and moves at eh, as debris does.
                /// </summary>
                public void SetSpeed(float baseSpeed)
                {
                    // Read once before the loop. With camTarget still at the 0.8 set in
                    // LoadAdditionalContent, eh is 0.08.
                    float eh = camTarget.Speed * 0.1f;

                    foreach (SplodePiece splode in splodes)
                    {
                        // Speed depends on the piece ID.
                        switch (splode.self.spriteID)
                        {
                            case "5":
                                splode.SetSpeed(baseSpeed * 2);
                                break;
                            case "6":
                                splode.SetSpeed(baseSpeed * (5f / 3));
                                break;
                            case "2":
                            case "3":
                            case "4":
                            case "7":
                            case "10":
                                splode.SetSpeed(baseSpeed * (4f / 3));
                                break;
                            case "1":
                            case "8":
                            case "11":
                                splode.SetSpeed(baseSpeed);
                                break;
                            default:
                                splode.SetSpeed(eh);
                                break;
                        }
                    }

                    debris.SetSpeed(eh);
                }

                /// <summary>
                /// Destroys the cone and city sprites, turns both overlays fully opaque and
                /// restarts timer at 75. Update then decrements first, so overlay2 begins fading on
                /// the 61st update after the call (timer 14), and overlay1 begins on the 75th
                /// (timer 0).
                /// </summary>
                public void Flash()
                {
                    cone.Destroy();
                    city.self.destroy();
                    city.self.Alpha = 0;
                    overlay1.Alpha = 1;
                    overlay2.Alpha = 1;
                    timer = 75;
                }

                public void ShowCone()
                {
                    cone.Show();
                }

                /// <summary>
                /// Applies one speed per bush group. Because SplodePiece.SetSpeed also sets alpha
                /// to 1, this call is also what first makes the bushes visible.
                /// </summary>
                public void ShowBushes(float speeda, float speedb, float speedc)
                {

                    // Sets the speed of the splodes.
                    SplodePiece[] aBushes = bushGroups[0];
                    SplodePiece[] bBushes = bushGroups[1];
                    SplodePiece[] cBushes = bushGroups[2];

                    foreach (SplodePiece bush in aBushes)
                    {
                        bush.SetSpeed(speeda);
                    }

                    foreach (SplodePiece bush in bBushes)
                    {
                        bush.SetSpeed(speedb);
                    }

                    foreach (SplodePiece bush in cBushes)
                    {
                        bush.SetSpeed(speedc);
                    }
                }

                /// <summary>
                /// Runs the base update first, re-anchors both overlays to the camera, then counts
                /// timer down and fades the overlays once it passes their thresholds.
                /// </summary>
                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    
                    Vector2 camPos = level.cam.Pos;
                    Vector2 camTopLeft = new Vector2(level.cam.x, level.cam.y);
                    Vector2 magicOffset1 = new Vector2(-277, -145);
                    Vector2 magicOffset2 = new Vector2(-320, -190);

                    // overlay1 subtracts the camera's x and y, while overlay2 does not. For
                    // example, with cam.Pos (1000, 500) and cam x, y (680, 310), overlay1 goes to
                    // (43, 45) and overlay2 goes to (680, 310).
                    overlay1.SetPosition(camPos + magicOffset1 - camTopLeft);
                    overlay2.SetPosition(camPos + magicOffset2);

                    timer--;

                    if (timer <= 0)
                    {
                        // Steps alpha by 0.04 toward 0, so a fully opaque overlay1 clears in 25
                        // updates.
                        overlay1.Alpha = Utility.StepTowards(overlay1.Alpha, 0.04f, 0f);
                    }

                    if (timer < 15)
                    {
                        // Steps alpha by 0.02 toward 0, so overlay2 takes 50 updates to clear. It
                        // starts 14 updates before overlay1 and finishes after it.
                        overlay2.Alpha = Utility.StepTowards(overlay2.Alpha, 0.02f, 0f);
                    }
                }
            }


            /// <summary>
            /// A moving piece with a second sprite cut from the same texture. The base sprite plays
            /// animation 0 and the overlay plays animation 1, and both sets of animations are
            /// defined with the same arguments.
            /// </summary>
            public class CutsceneOtes : SplodePiece
            {
                private readonly TextureSprite brightOverlay;

                private float targetAlpha;

                public CutsceneOtes(Level level, TextureSprite self) : base(level, self)
                {
                    self.CreateAnimations(level, 2, true);
                    self.DefineAnimation(5, -1, 0, 0.06f);
                    self.DefineAnimation(5, -1, 0, 0.06f);
                    self.Animator.PlayAnimation(0);

                    brightOverlay = TextureSprite.FromSameTexturedSprite(level, self, true);
                    brightOverlay.CreateAnimations(level, 2, true);
                    brightOverlay.DefineAnimation(5, -1, 0, 0.06f);
                    brightOverlay.DefineAnimation(5, -1, 0, 0.06f);
                    brightOverlay.Animator.PlayAnimation(1);

                    // The overlay gets zOrder int.MaxValue / 2 and starts invisible until
                    // BrightenUp is called.
                    brightOverlay.zOrder = int.MaxValue / 2;
                    brightOverlay.Alpha = 0f;
                }

                /// <summary>
                /// Shows the overlay at full alpha immediately and holds it there, because the
                /// target also becomes 1.
                /// </summary>
                public void BrightenUp()
                {
                    brightOverlay.Alpha = 1f;
                    targetAlpha = 1f;
                }

                /// <summary>
                /// Only moves the target. At 0.03 per update, the overlay goes from 1 to 0 in 34
                /// updates.
                /// </summary>
                public void NormalAnim()
                {
                    targetAlpha = 0f;
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);

                    // base.Update has already moved self.Y for this update, so placing the overlay
                    // afterwards keeps it on the sprite's current position.
                    brightOverlay.Alpha = Utility.StepTowards(brightOverlay.Alpha, 0.03f, targetAlpha);
                    brightOverlay.SetPosition(self.Pos);
                }
            }

            /// <summary>
            /// Explosion cone that sits hidden with its animator inactive until Show plays its
            /// single animation at full alpha. Destroy removes the sprite entirely.
            /// </summary>
            public class SplodeCone : SpriteAnimator
            {
                public SplodeCone(Level level, TextureSprite self) : base(level, self)
                {
                    // Both existing animator types are stripped before CreateAnimations builds the
                    // cone's own one-animation set.
                    self.RemoveAnimator<LightweightAnimator>();
                    self.RemoveAnimator<TextureSpriteAnimator>();
                    self.CreateAnimations(level, 1, true);
                    self.DefineAnimation(17, -1, 12, 0.06f);
                    self.Animator.active = false;
                    self.Alpha = 0f;
                }

                public void Show()
                {
                    self.Alpha = 1;
                    self.Animator.PlayAnimation(0);
                }

                public void Destroy()
                {
                    self.destroy();
                }
            }

            /// <summary>
            /// Moves its sprite along Y by a constant per-update velocity. The piece is invisible
            /// until a speed is set.
            /// </summary>
            public class SplodePiece : SpriteAnimator
            {
                /// <summary>
                /// The position is kept as a float so that small speeds accumulate. For example,
                /// from y 100 at speed 0.08, Y stays 100 for 12 updates (100.96) and becomes 101 on
                /// the 13th (101.04).
                /// </summary>
                private float y;
                private float velocityY;

                public SplodePiece(Level level, TextureSprite self) : base(level, self)
                {
                    y = self.Y;
                    velocityY = 0;
                    self.Alpha = 0f;
                }

                /// <summary>
                /// Any call, including speed 0, also reveals the sprite.
                /// </summary>
                public void SetSpeed(float spd)
                {
                    self.Alpha = 1f;
                    velocityY = spd;
                }

                /// <summary>
                /// Assigning to Speed goes through SetSpeed, so it also sets alpha to 1.
                /// </summary>
                public float Speed
                {
                    get => velocityY;
                    set => SetSpeed(value);
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    y += velocityY;
                    // The (int) cast truncates toward zero, so a negative y rounds up rather than
                    // down.
                    self.Y = (int)y;
                }
            }

            /// <summary>
            /// Builds six sprites from separate textures and replaces the sprite it was given with
            /// the first of them. That first sprite gets a MultipleDimensionSpriteRenderer over all
            /// six. Show starts animation 0, Update advances one animation each time the current
            /// one finishes, and after animation 5 the sheen hides itself.
            /// </summary>
            public class AdventDestructionSheen : SpriteAnimator
            {
                public AdventDestructionSheen(Level level, TextureSprite self) : base(level, self)
                {
                    // Only first is created at the original position. The other five are created
                    // without a position and get only their origins set.
                    TextureSprite first = TextureSprite.CreateSprite(level, "Levels\\Advent\\_Splode\\Sheen\\first_26x28_strip5", 26, 28, self.Pos, self.Layer);
                    first.origin = new Vector2(13, 14);
                    TextureSprite second = TextureSprite.CreateSprite(level, "Levels\\Advent\\_Splode\\Sheen\\second_141x106", 141, 106, self.Layer, false);
                    second.origin = new Vector2(77, 63);

                    TextureSprite third = TextureSprite.CreateSprite(level, "Levels\\Advent\\_Splode\\Sheen\\third_640x243_strip3", 640, 243, self.Layer, false);
                    third.origin = new Vector2(470, 84);

                    TextureSprite fourth = TextureSprite.CreateSprite(level, "Levels\\Advent\\_Splode\\Sheen\\fourth_516x310_strip3", 516, 310, self.Layer, false);
                    fourth.origin = new Vector2(345, 59);

                    TextureSprite fifth = TextureSprite.CreateSprite(level, "Levels\\Advent\\_Splode\\Sheen\\fifth_315x275_strip2", 315, 275, self.Layer, false);
                    fifth.origin = new Vector2(157, 34);

                    TextureSprite sixth = TextureSprite.CreateSprite(level, "Levels\\Advent\\_Splode\\Sheen\\sixth_224x207", 224, 207, self.Layer, false);
                    sixth.origin = new Vector2(110, 16);

                    // The original sprite is destroyed here. The constructor parameter self is
                    // then pointed at first so that the lines below configure first, and this.self
                    // is pointed at it so that Show and Update also act on first.
                    self.destroy();

                    self = first;
                    this.self = first;

                    // The order here lines up with the six animation definitions below. Their
                    // frame counts of 5, 1, 3, 3, 2 and 1 match the strip5, single, strip3,
                    // strip3, strip2 and single textures.
                    TextureSprite[] mydimensions = { first, second, third, fourth, fifth, sixth };

                    self.SpriteRenderer = new MultipleDimensionSpriteRenderer(_spriteHandler, mydimensions);

                    self.CreateAnimations(level, 6, true);
                    self.DefineAnimation(5, 0, 0, 0.06f);
                    self.DefineAnimation(1, 0, 0, 0.06f);
                    self.DefineAnimation(3, 0, 0, 0.06f);
                    self.DefineAnimation(3, 0, 0, 0.06f);
                    self.DefineAnimation(2, 0, 0, 0.06f);
                    self.DefineAnimation(1, 0, 0, 0.06f);
                    // The animator is left inactive and the sprite invisible until Show is called.
                    self.Animator.active = false;
                    self.Alpha = 0f;
                    // Registers this animator with first, the sprite that replaced the destroyed
                    // one.
                    self.AddAnimator(this);
                    
                }

                public void Show()
                {
                    self.Animator.PlayAnimation(0);
                    self.Alpha = 1f;
                }

                /// <summary>
                /// Each finished animation hands off to the next index. Index 5 is the last one
                /// defined, so when it finishes the sprite is hidden instead of requesting an index
                /// 6 that does not exist.
                /// </summary>
                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    if (!active)
                        return;

                    TextureSpriteAnimator thisone = self.Animator;
                    if (thisone.AnimationFinished)
                    {
                        if (thisone.CurrentAnimation != 5)
                        {
                            thisone.PlayAnimation(thisone.CurrentAnimation + 1);
                        }
                        else
                        {
                            self.Alpha = 0f;
                        }
                    }
                }
            }

            /// <summary>
            /// While the camera's bounding box overlaps the sprite's first defined rectangle, this
            /// spawns one falling rock every 40 updates. Its texture is picked at random from two.
            /// </summary>
            public class BackgroundDebrisSpawner : SpriteAnimator
            {
                private Rectangle insideRect;
                private readonly string[] spawnable = { "Levels\\Level1\\block04", "Levels\\Level1\\back_rock_far3" };
                /// <summary>
                /// The sizes match spawnable by index, so the two arrays must keep the same length
                /// and order.
                /// </summary>
                private readonly Point[] dimensions = { new Point(40, 33), new Point(45, 41) };
                private int timer;

                public BackgroundDebrisSpawner(Level level, TextureSprite self) : base(level, self)
                {
                    insideRect = self.definedRectangles[0];
                    // The countdown only runs while the camera overlaps insideRect, so it pauses
                    // with its current count while out of view. It resets to 40 as soon as it hits
                    // 0, which means the timer > 0 guard holds after construction.
                    timer = 40;
                    self.UpdateOffscreen = true;
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    if (!active)
                        return;

                    if (level.cam.GetOverallBoundingBox().Intersects(insideRect) && timer > 0)
                    {
                        timer--;
                        if (timer == 0)
                        {
                            timer = 40;
                            CreateDebris();
                        }
                    }
                }

                private void CreateDebris()
                {
                    // The random X lies along the rectangle's top edge and is scaled by the
                    // layer's scrolling coefficient, and Y is also raised by 100. For example,
                    // with rect X 1000 and Y 400, a random offset of 50 and coefficient (0.5,
                    // 0.5), the spawn point is (525, 100).
                    Point random = new Point(insideRect.X + Utility.Randomize(insideRect.Width), insideRect.Y);
                    random.X = (int)(random.X * self.Layer.scrollingCoeff.X);
                    random.Y = (int)(random.Y * self.Layer.scrollingCoeff.Y) - 100;

                    // One index selects both the texture and its matching dimensions.
                    int index = Utility.Randomize(spawnable.Length);

                    string texture = spawnable[index];
                    Point dim = dimensions[index];
                    TextureSprite debris = TextureSprite.CreateSprite(level, texture, dim.X, dim.Y, random.X, random.Y, self.Layer, true);

                    Movements.ParticleMovement movement = new Movements.ParticleMovement(level, debris, false, 0, 0, Utility.Randomize(20f), 0.08f);
                    debris.AddAnimator(movement);
                }
            }

            /// <summary>
            /// Drops burning leaves from a random point up to 2500 px to the left of the
            /// controller. Activate and Deactivate set only the target delay, and the actual delay
            /// eases toward that target on each update.
            /// </summary>
            public class BurningDebrisController : SpriteAnimator, Movements.IActivatable
            {
                private readonly string[] textures = { "Effects\\redLeaf_20x19_strip8" };

                private const int Width = 20;
                private const int Height = 19;

                private int timer;
                private float spawnDelay;

                public BurningDebrisController(Level level, TextureSprite self) : base(level, self)
                {
                    // Starts with a huge delay, so nothing spawns after the first piece until
                    // Activate lowers the target. timer 1 makes that first piece spawn on the
                    // first active update.
                    spawnDelay = 100000;
                    TargetSpawnDelay = spawnDelay;
                    self.UpdateOffscreen = true;
                    // Adding the controller to interactiveObjectList is how Activate and
                    // Deactivate can reach it through IActivatable.
                    level.interactiveObjectList.Add(this);
                    timer = 1;
                }

                public bool Spawning
                { get; set; }

                public float TargetSpawnDelay
                { get; set; }

                public void Activate(Option<string> argument)
                {
                    TargetSpawnDelay = 5f;
                }

                public void Deactivate(Option<string> argument)
                {
                    TargetSpawnDelay = 60f;
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);
                    if (!active)
                        return;

                    if (timer > 0)
                    {
                        timer--;

                        if (timer == 0)
                        {
                            SpawnDebris();
                            timer = Utility.Floor(spawnDelay);
                        }
                    }

                    // The step is a fifth of the remaining gap, but never less than 20. After
                    // Activate from 100000 toward 5, the first step is 19999, giving 80001, and
                    // the gap keeps shrinking by about a fifth until the 20 floor takes over.
                    // After Deactivate from 5 toward 60, the step is 20, giving 25, 45 and then
                    // 60.
                    float decele = System.Math.Max(20, Utility.Abs((spawnDelay - TargetSpawnDelay) / 5));
                    spawnDelay = Utility.StepTowards(spawnDelay, decele, TargetSpawnDelay);

                    // The pending countdown is clamped to the current delay, so lowering the delay
                    // shortens a wait that is already running instead of waiting out the old
                    // 100000.
                    timer = (int)System.Math.Min(spawnDelay, timer);
                }

                private void SpawnDebris()
                {
                    int random = Utility.Randomize(textures.Length);
                    string texture = textures[random];
                    // x = self.X - 2500 + Randomize(2500), so the leaf appears at the controller's
                    // Y somewhere in the 2500 px span that ends at self.X.
                    int x = self.X - 2500 + Utility.Randomize(2500);

                    var rndDebris = TextureSprite.CreateSprite(level, texture, Width, Height, x, self.Y, self.Layer, true);
                    var burningDebris = new BurningDebris(level, rndDebris);
                    rndDebris.AddAnimator(burningDebris);
                }
            }
        }
    }
}
