/*
 * Represents a destructible obstacle whose area comes from defined rectangle 0. It registers as an
 * interactor and does nothing by itself until Destroy is called. Destroy marks it destroyed and
 * hides a numbered range of backdrops on the configured layer. It then bursts 50 rubble pieces and
 * 15 small explosions inside the area shrunk by 20, adds hit lines, flashes the screen and freezes
 * time unless a StopTimeScreen is already showing. Finally it plays a smash sound and removes the
 * area's collision.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.Screens;

    public class Guardian1Obstacle : SpriteAnimator
    {
        private readonly SpriteList back;
        private readonly SpriteList fore;
        private readonly Pool<ReuseSprite> rubble;

        private readonly string[] backdropNames;

        private readonly string layer;

        /// <summary>
        /// Set only in the constructor; other code can read it to test against the obstacle.
        /// </summary>
        public Rectangle Area
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Set to true by Destroy and never cleared in this class.
        /// </summary>
        public bool IsDestroyed
        {
            get;
            private set;
        }

        public Guardian1Obstacle(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            this.rubble = level.sharedPools.GetNamedPool("owlRubble");

            this.back = level.layerDictionary["backParticles"];
            this.fore = level.layerDictionary["aboveParticles"];

            var name = args.Get<string>("name");
            var min = args.Get<int>("min");
            var max = args.Get<int>("max");

            // name, min, max and layer are read with Get, not GetMaybe, unlike the optional
            // settings in Guardian1Crushable.
            this.layer = args.Get<string>("layer");

            int i = 0;
            // Holds max - min + 1 names, joined with an underscore. For example, name "pillar"
            // with min 1 and max 3 gives pillar_1, pillar_2 and pillar_3. With max equal to min -
            // 1 the array is empty.
            this.backdropNames = new string[max - min + 1];
            for (var pos = min; pos <= max; ++pos)
            {
                var bgName = name + "_" + pos;
                this.backdropNames[i] = bgName;
                ++i;
            }
                
            this.Area = self.definedRectangles[0];

            level.effects.RequestPool("owlTempleDebris");

            level.AddToInteractors(this);
        }

        public void Destroy()
        {
            this.IsDestroyed = true;

            foreach (var name in backdropNames)
            {
                level.HideBackdrop(this.layer, name);
            }

            // Shrinks the area by 20 so rubble, explosions and hit lines start inside the
            // obstacle.
            var reducedArea = this.Area.WithInflate(-20, -20);

            for (var i = 0; i < 50; ++i)
            {
                // Same split as Guardian1Crushable: even odds for back or front, with gray tint
                // and a lower YOffset for back pieces.
                var isBack = Utility.Randomize(1f) < .5f;
                var layer = isBack ? this.back : this.fore;
                var rubbleSprite = rubble.PlaceParticle(reducedArea, layer);

                if (rubbleSprite.HasValue)
                {
                    var sprite = rubbleSprite.Value;

                    var yOs = isBack ? -10 + Utility.Randomize(5) : -5 + Utility.Randomize(5);

                    sprite.Tint = isBack ? Color.Gray : Color.White;
                    sprite.MustGetAnimator<Guardian1Rubble>().YOffset = yOs;
                }
            }

            for (var i = 0; i < 15; ++i)
            {
                // Random point inside reducedArea: X plus up to Width, Y plus up to Height.
                int xPosPos = reducedArea.X + Utility.Randomize(reducedArea.Width);
                int yPosPos = reducedArea.Y + Utility.Randomize(reducedArea.Height);

                var pos = new Vector2(xPosPos, yPosPos);                    

                this.level.effects.CreateSmallExplosion(pos, this.fore, 0f, -1);   
            }

            this.level.effects.CreateHitLines(reducedArea.Center.X, reducedArea.Center.Y, 4);

            // Skips the flash and the added StopTimeScreen when one is already on the screen
            // stack, so time-stops do not stack.
            if (!GameInfo.ScreenManager.ContainsScreen(typeof(StopTimeScreen)))
            {
                this.level.MainGameFrame.SetScreenFlashEffect(Color.White, .5f, .05f);
                GameInfo.ScreenManager.AddScreen(new StopTimeScreen(this.level, 7));
            }

            AudioManager.PlaySound("Guardian1ObstacleSmash", "sndLavaPillarSmash");

            this.level.RemoveCollisions(this.Area);
        }
    }
}
