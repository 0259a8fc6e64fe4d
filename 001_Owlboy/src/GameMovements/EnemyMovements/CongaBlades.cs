/*
 * Moves a chain of identical hazards, this sprite plus clones of it, along one shared scripted
 * path, each copy also driven by an animator chosen by name. The constructor reads the count and
 * the animator name from the first two arguments and passes the rest to each copy's
 * ScriptedMovement. It then offsets copy i by i times the path length divided by the count. While
 * active, Update ticks each script and then updates that copy's animator with it.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Runs bladeCount copies of one sprite, each following its own copy of the same script and its own
    /// animator, spaced evenly along the path.
    /// </summary>
    public class CongaBlades : SpriteAnimator
    {
        List<ScriptedMovement> scripts;
        List<SpriteAnimator> animators;
        List<TextureSprite> blades;


        /// <summary>
        /// Filled in LoadAdditionalContent from the level's sprite named MovingPlatform.
        /// </summary>
        MovingPlatform guidingPlatform;

        /// <summary>
        /// bladeCount must be at least 1, because scripts[0] is read and the path length is divided
        /// by the count. A 600-pixel path with 4 blades spaces them 150 apart, at 0, 150, 300 and
        /// 450; integer division drops any remainder.
        /// </summary>
        public CongaBlades(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            int bladeCount = Parse.ExtractInt(args[0]);
            string movementName = Parse.ExtractString(args[1]);

            args = args.Skip(2).ToArray();

            blades = MakeAllBlades(bladeCount);
            scripts = MakeAllScripts(level, args, blades, bladeCount);
            animators = MakeAllAnimators(blades, movementName, bladeCount);

            int totalDistance = scripts[0].CalculateTotalDistance();
            int distanceBetweenEach = totalDistance / bladeCount;

            PositionBladesAlongScript(distanceBetweenEach);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            Sprite guidingPlatformSprite = level.npcList["MovingPlatform"];
            guidingPlatform = guidingPlatformSprite.MustGetAnimator<MovingPlatform>();
        }

        public override void Update(Sprite parent)
        {
            if(!active) {
                return;
            }

            // Each copy's script is ticked before its animator is updated with that same copy.
            for(int i = 0; i < blades.Count; i++) {
                ScriptedMovement script = scripts[i];
                TextureSprite blade = blades[i];
                SpriteAnimator animator = animators[i];

                script.Tick();
                animator.Update(blade);
            }
        }

        private void PositionBladesAlongScript(int distanceBetweenEach)
        {
            for(int i = 0; i < blades.Count; i++) {
                TextureSprite blade = blades[i];

                int dist = i * distanceBetweenEach;
                scripts[i].MoveAlongScript(blade, dist);
            }
        }

        private List<SpriteAnimator> MakeAllAnimators(List<TextureSprite> clones, string movementName, int bladeCount)
        {
            var animators = new List<SpriteAnimator>();
            for(int i = 0; i < bladeCount; i++) {
                TextureSprite clone = clones[i];
                SpriteAnimator animator = InstanceCreator.GetAnimator(level, clone, movementName);
                animators.Add(animator);
            }

            return animators;
        }

        private static List<ScriptedMovement> MakeAllScripts(Level level, string[] args, List<TextureSprite> clones, int bladeCount)
        {
            var scripts = new List<ScriptedMovement>();
            for(int i = 0; i < bladeCount; i++) {
                var script = new ScriptedMovement(level, clones[i], args);
                scripts.Add(script);
            }
            return scripts;
        }

        /// <summary>
        /// Index 0 is this sprite itself, so only bladeCount - 1 new sprites are made, and every
        /// copy gets a centred origin.
        /// </summary>
        private List<TextureSprite> MakeAllBlades(int bladeCount)
        {
            var clones = new List<TextureSprite>();
            self.setOriginMiddle();
            clones.Add(self);
            for(int i = 1; i < bladeCount; i++) {
                TextureSprite clone = MakeNewBlade();
                clone.setOriginMiddle();
                clones.Add(clone);
            }
            return clones;
        }

        /// <summary>
        /// The clone takes this sprite's texture names, size, position and layer.
        /// </summary>
        private TextureSprite MakeNewBlade()
        {
            string[] textures = self.TexRenderer.textureName;
            int width = self.Width;
            int height = self.Height;

            TextureSprite clone = TextureSprite.CreateSprite(level, textures, width, height, self.X, self.Y, self.Layer);
            return clone;
        }

    }
}
