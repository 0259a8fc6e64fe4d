/*
 * Loads the Owlboy character's 67 sprite strips into one sprite and builds a 69-slot animator over
 * them, so subclasses start with every pose already defined and can switch by index or by name.
 * The order of the strip array is the index space: 0–12 are the base strips, 13–23 the cloaked set
 * and 24–66 the remaining strips. Each setAnimationDetails call must use the index of its strip.
 * Slots 67 and 68 are extra animations that replay strip 56 with custom frame orders. The
 * constructor also sets the shader, hitbox and bottom origin, tunes single frames, and attaches
 * the animator to the sprite last.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Base for movements that drive an Owlboy sprite; all setup happens in the constructor, so a
    /// subclass has the configured textures and animator as soon as base(level, self) returns.
    /// </summary>
    public class BaseOwlboyMovement : BaseEnemyMovement
    {
        /// <summary>
        /// The animator built in the constructor, kept so subclasses can select animations; it is
        /// the same object registered on the sprite.
        /// </summary>
        protected readonly TextureSpriteAnimator anims;

        public BaseOwlboyMovement(Level level, TextureSprite self) : base(level, self)
        {
            // An animation's index is its position in this array, e.g. "Teleport" is the 13th
            // entry and so index 12. Inserting or reordering an entry shifts every later index in
            // the calls below. Each strip name carries its frame count, which the second
            // setAnimationDetails argument repeats (Talk strip10 → 10 frames).
            self.SetNewTexture(130, 130, new string[]
            {
                Path("Talk_130x130_strip10"),
                Path("Move_130x130_strip8"),
                Path("Trip_130x130_strip15"),
                Path("GettingUp_130x130_strip7"),
                Path("AggressivePose_130x130_strip13"),
                Path("AggressiveTalking_130x130_strip9"),
                Path("Lifting_130x130_strip14"),
                Path("Flying_130x130_strip7"),
                Path("Carrying_130x130_strip7"),
                Path("UseRelic_130x130_strip7"),
                Path("SpinAttackPart1_130x130_strip15"),
                Path("SpinAttackPart2_130x130_strip2"),
                Path("Teleport_130x130_strip15"),
                CloakPath("idle_130x130"),
                CloakPath("run_130x130_strip10"),
                CloakPath("fall_130x130_strip12"),
                CloakPath("getUpPart1_130x130_strip12"),
                CloakPath("getUpPart2_130x130_strip6"),
                CloakPath("talk_130x130_strip12"),
                CloakPath("raiseFinger_130x130_strip12"),
                CloakPath("talkFingerRaised_130x130_strip7"),
                CloakPath("lowerFinger_130x130_strip7"),
                CloakPath("removeCloakPart1_130x130_strip12"),
                CloakPath("removeCloakPart2_130x130_strip6"),
                ShortPath("hexLoop_130x130_strip7"),
                ShortPath("hexFlail_130x130_strip13"),
                ShortPath("hexTurn_130x130_strip5"),
                ShortPath("backToHexing_130x130_strip15"),
                ShortPath("surprised_130x130_strip3"),
                ShortPath("knockedOver_130x130_strip15"),
                ShortPath("knockedOverPart2_130x130_strip1"),
                ShortPath("getBackUp_130x130_strip15"),
                ShortPath("getBackUpPart2_130x130_strip1"),
                ShortPath("madTurn_130x130_strip15"),
                ShortPath("mad_130x130_strip1"),
                ShortPath("madTalk_130x130_strip11"),
                ShortPath("liftPart1_strip15"),
                ShortPath("liftPart2_strip15"),
                ShortPath("liftPart3_strip8"),
                ShortPath("dive_130x130_strip15_Part1"),
                ShortPath("dive_130x130_strip1_Part2"),
                ShortPath("superDive_130x130_strip15_Part1"),
                ShortPath("superDive_130x130_strip1_Part2"),
                ShortPath("fuming_130x130_strip14"),
                ShortPath("takeDamage_130x130_strip6"),
                ShortPath("defeated_strip14"),
                ShortPath("beginFall_strip10"),
                ShortPath("fallToGround_strip15_Part1"),
                ShortPath("fallToGround_Part2"),
                ShortPath("surprisedTalk_strip11"),
                ShortPath("grabbed"),
                ShortPath("grabbedTalk_strip10"),
                ShortPath("stir_strip2"),
                ShortPath("strain_strip6"),
                ShortPath("stirStrain_strip2"),
                ShortPath("strainTalk_strip9"),
                ShortPath("frustrated_strip8"),
                ShortPath("reach_strip8"),
                ShortPath("stirReach_strip2"),
                ShortPath("collapse_strip3"),
                ShortPath("sadStart_strip2"),
                ShortPath("sad_strip2"),
                ShortPath("sadTalk_strip10"),
                ShortPath("sadEnd_strip3"),
                ShortPath("turn_strip4"),
                ShortPath("hitGround_strip10"),
                ShortPath("recoverFromCollapse_strip5")
            });

            self.Shader = new Owlboy.Shaders.FullColorShader(_spriteHandler, Color.White);

            // Hitbox relative to the origin runs from x -14 to 14 and y -85 to -42: a 28x43 box
            // whose bottom edge sits 42 pixels above the bottom origin set next.
            self.SetCollisionDefinition(new Rectangle(-14, -85, 28, 43));

            self.setOriginBottom();

            // This local shadows the field until the next line copies it over; 69 slots are the 67
            // strips plus the two advanced animations added at 67 and 68.
            CustomTimingSpriteAnimator anims = new CustomTimingSpriteAnimator(level, self, 69);
            this.anims = anims;
            // The arguments are slot index, frame count, a -1 or 0 value, an extra integer, the
            // per-frame timing that SetFrameDelay later overrides for single frames, and a name
            // that calls such as SetFrameDelay("madTurn", ...) can refer to.
            anims.setAnimationDetails(0, 10, -1, 0, 0.12f, "talk");
            anims.setAnimationDetails(1, 8, -1, 0, 0.12f, "walk");
            anims.setAnimationDetails(2, 15, 0, 0, 0.12f, "trip");
            anims.setAnimationDetails(3, 7, 0, 0, 0.12f, "getUp");
            anims.setAnimationDetails(4, 13, 0, 0, 0.12f, "angryPose");
            anims.setAnimationDetails(5, 9, -1, 0, 0.12f, "angryTalk");
            anims.setAnimationDetails(6, 14, 0, 0, 0.06f, "lift");
            anims.setAnimationDetails(7, 7, -1, 0, 0.12f, "fly");
            anims.setAnimationDetails(8, 7, -1, 0, 0.12f, "carry");
            anims.setAnimationDetails(9, 7, 0, 0, 0.12f, "useRelic");
            // The longer overload takes one more index after the timing; here it names 11, the
            // two-frame second part of the spin, so the two slots form a pair.
            anims.setAnimationDetails(10, 15, 0, 0, 0.06f, 11, "spin", 0);
            anims.setAnimationDetails(11, 2, 0, 0, 0.06f, "spin2");
            anims.setAnimationDetails(12, 15, -1, 6, 0.05f, "teleport");

            // cloak animations
            anims.setAnimationDetails(13, 1, -1, 0, 0.1f, "cloakedIdle");
            anims.setAnimationDetails(14, 10, -1, 2, 0.1f, "cloakedRun");
            anims.setAnimationDetails(15, 12, 0, 0, 0.1f, "cloakedFall");
            anims.setAnimationDetails(16, 12, 0, 0, 0.1f, 17, "cloakedGetUp", 0);
            anims.setAnimationDetails(17, 6, 0, 0, 0.1f, "cloakedGetUp2");
            anims.setAnimationDetails(18, 12, -1, 0, 0.16f, "cloakedTalk");
            anims.setAnimationDetails(19, 12, 0, 0, 0.1f, 20, "cloakedRaiseFinger", 0);
            anims.setAnimationDetails(20, 7, -1, 0, 0.1f, "cloakedTalkFinger");
            // cloakedLowerFinger names 13, the one-frame cloaked idle, as its follow-up index
            // instead of a second part.
            anims.setAnimationDetails(21, 7, 0, 0, 0.1f, 13, "cloakedLowerFinger", 0);
            anims.setAnimationDetails(22, 12, 0, 0, 0.1f, 23, "removeCloak", 0);
            anims.setAnimationDetails(23, 6, 0, 0, 0.1f, "removeCloak2");

            // frozen animations
            anims.setAnimationDetails(24, 7, -1, 0, 0.1f, "hexLoop");
            anims.setAnimationDetails(25, 13, 0, 0, 0.1f, "hexFlail");
            anims.setAnimationDetails(26, 5, 0, 0, 0.1f, "hexTurn");
            anims.setAnimationDetails(27, 15, 0, 0, 0.1f, 24, "backToHexing", 0);
            anims.setAnimationDetails(28, 3, 0, 0, 0.1f, "surprised");

            // knockedOver animations
            anims.setAnimationDetails(29, 15, 0, 0, 0.1f, 30, "knockedOver", 0);
            anims.setAnimationDetails(30, 1, 0, 0, 0.1f, "knockedOverP2");
            anims.setAnimationDetails(31, 15, 0, 0, 0.1f, 32, "getBackUp", 0);
            anims.setAnimationDetails(32, 1, 0, 0, 0.1f, "getBackUpP2");

            // mad animation
            anims.setAnimationDetails(33, 15, 0, 0, 0.1f, "madTurn");
            anims.setAnimationDetails(34, 1, 0, 0, 0.1f, "mad");
            anims.setAnimationDetails(35, 11, -1, 0, 0.1f, "madTalk");

            // lift animation
            anims.setAnimationDetails(36, 15, 0, 0, 0.06f, 37, "newlift", 0);
            anims.setAnimationDetails(37, 15, 0, 0, 0.06f, 38, "newlift2", 0);
            anims.setAnimationDetails(38, 8, 0, 0, 0.06f, "newlift3");

            // dive animation
            anims.setAnimationDetails(39, 15, 0, 0, 0.06f, 40, "dive1", 0);
            // Slots 39 and 40 name each other (39 → 40, 40 → 39); the super dive pair 41/42 and
            // the fallToGround pair 47/48 are set up the same way.
            anims.setAnimationDetails(40, 1, 0, 0, 0.06f, 39, "dive2", 0);

            // super dive animation
            anims.setAnimationDetails(41, 15, 0, 0, 0.06f, 42, "superdive", 0);
            anims.setAnimationDetails(42, 1, 0, 0, 0.06f, 41, "superdive2", 0);

            // fuming animation
            anims.setAnimationDetails(43, 14, -1, 0, 0.12f, -1, "fuming", 0);

            // Take Damage animation
            anims.setAnimationDetails(44, 6, 0, 0, 0.06f, -1, "takeDamage", 0);

            // defeated animation
            anims.setAnimationDetails(45, 14, 0, 0, 0.06f, -1, "defeated", 0);

            // fall animation
            anims.setAnimationDetails(46, 10, 0, 0, 0.06f, -1, "beginFall", 0);

            // falltoground animation
            anims.setAnimationDetails(47, 15, 0, 0, 0.06f, 48, "fallToGround", 0);
            anims.setAnimationDetails(48, 1, 0, 0, 0.06f, 47, "fallToGround2", 0);

            // surprisedTalk animation
            anims.setAnimationDetails(49, 11, -1, 0, 0.12f, -1, "surprisedTalk", 0);

            // grabbed animation
            anims.setAnimationDetails(50, 1, 0, 0, 0.06f, -1, "grabbed", 0);
            anims.setAnimationDetails(51, 10, -1, 0, 0.1f, -1, "grabbedTalk", 0);
            anims.setAnimationDetails(52, 2, -1, 0, 0.07f, -1, "stir", 0);

            // Egg move
            anims.setAnimationDetails(53, 6, 0, 0, 0.13f, 54, "strain", 0);
            anims.setAnimationDetails(54, 2, -1, 0, 0.07f, -1, "stirStrain", 0);
            anims.setAnimationDetails(55, 9, -1, 0, 0.12f, -1, "strainTalk", 0);
            anims.setAnimationDetails(56, 8, -1, 0, 0.12f, -1, "frustrated", 0);
            anims.setAnimationDetails(57, 8, 0, 0, 0.06f, 58, "reach", 0);
            anims.setAnimationDetails(58, 2, -1, 0, 0.07f, -1, "stirReach", 0);
            anims.setAnimationDetails(59, 3, 0, 0, 0.12f, -1, "collapse", 0);
            anims.setAnimationDetails(60, 2, 0, 0, 0.12f, -1, "sadStart", 0);
            anims.setAnimationDetails(61, 2, -1, 0, 0.11f, -1, "sad", 0);
            anims.setAnimationDetails(62, 10, -1, 0, 0.11f, -1, "sadTalk", 0);
            anims.setAnimationDetails(63, 3, 0, 0, 0.06f, -1, "sadEnd", 0);
            anims.setAnimationDetails(64, 4, 0, 0, 0.09f, -1, "turn", 0);
            // hitGround names 52 (stir), a slot outside its own section, as its follow-up.
            anims.setAnimationDetails(65, 10, 0, 0, 0.09f, 52, "hitGround", 0);
            anims.setAnimationDetails(66, 5, 0, 0, 0.12f, -1, "recoverFromCollapse", 0);

            // Both advanced slots reuse strip 56 (frustrated, 8 frames) with explicit frame lists.
            // frustrated1 plays frames 0–7 and then frame 0 again (nine entries). frustrated2 does
            // the same with one extra 0 at the end.
            anims.AddAdvancedAnimation("frustrated1", 67, 0, 0, 0.1f, -1, 56, new int[] { 0,1,2,3,4,5,6,7,0 });
            anims.AddAdvancedAnimation("frustrated2", 68, 2, 0, 0.1f, -1, 56, new int[] { 0,1,2,3,4,5,6,7,0,0 });

            // One offset setting is applied in a single call to the egg-move slots 52–59 and also
            // to hitGround (65) and recoverFromCollapse (66).
            anims.SetAnimationOffset(0, 2, new int[] { 52, 53, 54, 55, 56, 57, 58, 59, 65, 66 });
            // Frame 9 is the last frame of the 10-frame hitGround and is given 1f in place of the
            // animation's 0.09; frame 0 of frustrated gets the same value.
            anims.SetFrameDelay(65, 9, 1f);
            anims.SetFrameDelay(56, 0, 1f);
            anims.SetFrameDelay(54, 0, 0.3f);
            anims.SetFrameDelay(55, 0, 0.3f);
            anims.SetFrameDelay(59, 2, 0.2f);

            // Frozen
            anims.SetFrameDelay(45, 13, 0.2f);
            // hexFlail's frames 5 and 11 get 0.3 and frames 6 and 7 get 0.05, around its 0.1 base,
            // which gives the strip an uneven rhythm.
            anims.SetFrameDelay(25, 5, 0.3f);
            anims.SetFrameDelay(25, 6, 0.05f);
            anims.SetFrameDelay(25, 7, 0.05f);
            anims.SetFrameDelay(25, 11, 0.3f);
            anims.SetFrameDelay(27, 7, 0.3f);
            anims.SetFrameDelay(27, 8, 0.05f);
            anims.SetFrameDelay(27, 9, 0.05f);
            anims.SetFrameDelay(27, 9, 0.05f);
            anims.SetFrameDelay(31, 8, 0.3f);
            anims.SetFrameDelay(43, 7, 0.09f);
            anims.SetFrameDelay(43, 8, 0.09f);
            anims.SetFrameDelay(43, 9, 0.09f);
            anims.SetFrameDelay(43, 10, 0.09f);

            // Looks the animation up by its name ("madTurn" is slot 33) rather than by its index.
            anims.SetFrameDelay("madTurn", 4, 6, 0.05f);

            this.self.Animator = anims;

            anims.AddFrameTransition(49, 28, 2);
            // "idle" names frame 0 of talk (slot 0), and "angryIdle" names frame 12, the last of
            // angryPose's 13 frames (slot 4), giving still poses without separate strips.
            anims.AddNamedFreezeFrame("idle", 0, 0);
            anims.AddNamedFreezeFrame("angryIdle", 4, 12);
            anims.active = true;
            this.self.AddAnimator(anims);
        }

        /// <summary>
        /// Each helper maps a name to one of three folders. Path also prepends "sprOwlboy", so
        /// Path("Talk_130x130_strip10") gives Characters\Owlboy\sprOwlboyTalk_130x130_strip10, the
        /// same file the NPC movement names in full.
        /// </summary>
        protected static string ShortPath(string endPath) => "Characters\\Owlboy\\" + endPath;
        protected static string Path(string endPath) => "Characters\\Owlboy\\sprOwlboy" + endPath;
        protected static string CloakPath(string endpath) => "Characters\\Owlboy\\Cloaked\\" + endpath;
    }
}
