/*
 * Runs an end-credits sequence in two phases. First, centered blocks of a headline over names fade
 * in and out one at a time at the camera center. Then a list of single lines scrolls upward from
 * below the screen. The constructor builds both phases up front: the blocks are separate sprites
 * on the credits layer with their own fading animators, while the scrolling lines are stored as
 * text with precomputed vertical offsets and drawn by this sprite's renderer. Nothing runs until
 * Show is called; each Update then counts down to the next block, starts scrolling once the blocks
 * run out, and later shows the memorial block once the last line has passed well above the screen.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    internal class CreditSequence : SpriteAnimator
    {
        /// <summary>
        /// Scrolling lines in top-to-bottom order; each entry's y is an offset below the camera's
        /// bottom edge, to which offsetY is added when drawing.
        /// </summary>
        private readonly List<CreditsEntry> credits;
        /// <summary>
        /// Blocks shown one after another by ShowNextFaded, indexed by currentCreditsBlock.
        /// </summary>
        private readonly List<FadingCreditBlock> fadingCreditBlocks;
        /// <summary>
        /// Memorial block, kept out of fadingCreditBlocks so ShowNextFaded never reaches it; Update
        /// shows it once, after the scroll has carried the last line far enough up.
        /// </summary>
        private readonly FadingCreditBlock inMemoryOf;
        /// <summary>
        /// Running y for the next AddEntry; grows by each entry's padding.
        /// </summary>
        private int buildingY;
        private IFont fontRender;
        private int currentCreditsBlock;
        /// <summary>
        /// Base spacing: both AddEntry's default step and the row step inside a block are
        /// TextHeight - 1 = 15 pixels.
        /// </summary>
        private const int TextHeight = 16;
        /// <summary>
        /// Frames until the next block; it starts at 0, so the first block appears on the first
        /// active Update.
        /// </summary>
        private int timeUntilNextFader;
        /// <summary>
        /// Shared vertical offset added to every line; it starts at 60 and falls by 0.87 per frame
        /// while scrolling.
        /// </summary>
        private float offsetY;
        private bool shownInMemoryOf;

        private bool scrolling;


        public CreditSequence(Level level, TextureSprite self) : base(level, self)
        {
            fontRender = BitmapFonts.PaddedFloatFont;

            credits = new List<CreditsEntry>();
            fadingCreditBlocks = new List<FadingCreditBlock>();

            fadingCreditBlocks.Add(CreateCreditBlock("Created by", "Hollow Lantern Studio"));
            fadingCreditBlocks.Add(CreateCreditBlock("Concept, Direction, and Art", "Erik Holm Lindqvist"));

            fadingCreditBlocks.Add(CreateCreditBlock("Programming", "Per-Arne Vik", "Tor Halvard Moe"));
            fadingCreditBlocks.Add(CreateCreditBlock("Level Design", "Lucas Brenner"));
            fadingCreditBlocks.Add(CreateCreditBlock("Music and SFX", "Nathan Pryce"));
            fadingCreditBlocks.Add(CreateCreditBlock("Additional Sound Design", "Oskar Berntsen Fjell"));


            // Entries without isName draw yellow as section headings, while isName entries draw
            // white; with the default step, consecutive lines sit 15 pixels apart.
            AddEntry("The Owlboy Orchestra");

            AddEntry("Flute - Dale Whitmore", isName: true);
            AddEntry("Clarinet - Greg Tollander", isName: true);
            AddEntry("Oboe - Rachel Ames-Whitford", isName: true);
            AddEntry("Bassoon - Keiko Randall", isName: true);

            AddEntry("Violin - Peter Coleman, Laura Finch", isName: true);
            AddEntry("Viola - Laura Finch", isName: true);
            AddEntry("Cello - Mark Ellison", isName: true);

            // A padding of 400 leaves a 400-pixel gap after this line before the next section
            // heading.
            AddEntry("Bass - Neil Hartley", 400, true);

            AddEntry("Testing");
            AddEntry("Daniel Froyland", isName: true);
            AddEntry("Leon Markus Weidt", isName: true);
            AddEntry("Arne Petter Lunde", isName: true);
            AddEntry("Hugo Marchand", isName: true);
            AddEntry("Sindre Holm Lie", isName: true);
            AddEntry("Eirik Tveit", isName: true);
            AddEntry("Mathias Rogne", isName: true);
            AddEntry("Owen Kelleher", isName: true);
            AddEntry("Tobias Lenhart", isName: true);
            AddEntry("Ingrid Lu Saetre", isName: true);
            AddEntry("Sverre Callum Lunde", isName: true);
            AddEntry("Grant Pelley", isName: true);
            AddEntry("Simen Aaker Dorsey", isName: true);
            AddEntry("Vegard Solheim", isName: true);
            AddEntry("Liam Carrow", isName: true);
            AddEntry("Rune-Harald Dahl", isName: true);
            AddEntry("Knut-Ivar Brekke Nes", isName: true);

            AddEntry("Northwind Localisation", 400, true);

            AddEntry("Translations");
            AddEntry("Luca Ferrandi", isName: true);
            AddEntry("Giulia Marenzi", isName: true);
            AddEntry("Paolo Riccardi", isName: true);
            AddEntry("Tsubame", isName: true);

            AddEntry("Northwind Localisation", 400, true);


            AddEntry("Special thanks");
            AddEntry("Nora Whitlock", isName: true);
            AddEntry("Casey Morrow", isName: true);
            AddEntry("Leif, Grete-Marie, and Liv-Karin Vik", isName: true);
            AddEntry("Hanne Brekke Nes", isName: true);
            AddEntry("Quillwork", isName: true);
            AddEntry("Ivo Brandt (voice of Molstrom)", isName: true);
            AddEntry("Emma Caldwell", isName: true);
            AddEntry("Roar Haugen", isName: true);
            AddEntry("Jonas Bjerke", isName: true);
            AddEntry("Geir Lyngstad", isName: true);
            AddEntry("Kristian Even Ramberg", isName: true);
            AddEntry("Audun Falk Storvik", isName: true);
            AddEntry("Ola Even Nyhus", isName: true);

            AddEntry("Our families", 400, true);
            inMemoryOf = CreateCreditBlock("In memory of", "Walt Brenner", "Curtis Hale", "Dwight Pryce", "Harald Ostvik", "Solveig Aune", "Trygve Aune", "Kari Vik");

            // Scrolling text is drawn through this renderer calling Draw, so the sprite's own
            // texture is not what appears.
            GenericRenderer thisRenderer = new GenericRenderer(self, Draw);
            self.SpriteRenderer = thisRenderer;
            // Starts hidden and inactive; Show turns all three flags on.
            active = false;
            self.UpdateOffscreen = false;
            self.Visible = false;
            // Moves the whole list 60 pixels further down, so the first line starts 60 below the
            // camera's bottom edge.
            offsetY += 60;
        }

        /// <summary>
        /// Makes a 32x32 white sprite at the camera position on the credits layer and attaches a
        /// FadingCreditBlock, whose constructor swaps in a text-drawing renderer; the sprite serves
        /// only to carry the animator.
        /// </summary>
        private FadingCreditBlock CreateCreditBlock(string headline, params string[] people)
        {
            var sprite = TextureSprite.CreateSprite(level, "white", 32, 32, level.cam.Pos, level.layerDictionary["creditsLayer"]);

            var thisInfit = new FadingCreditBlock(level, sprite, headline, people);
            sprite.AddAnimator(thisInfit);
            return thisInfit;
        }

        /// <summary>
        /// Shows the block at currentCreditsBlock for the given number of frames and advances the
        /// index, returning false. It returns true once no block exists at the index. With six
        /// blocks, calls 1 to 6 return false and call 7 returns true.
        /// </summary>
        public bool ShowNextFaded(int time)
        {
            var nextFade = Option.GetMaybe(fadingCreditBlocks, currentCreditsBlock);
            if (nextFade.HasValue)
            {
                nextFade.Value.Show(time);
                currentCreditsBlock++;
                return false;
            }

            return true;
        }

        public void Show()
        {
            self.Visible = true;
            active = true;
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // Every 500 frames the next block is shown for 220 frames. The call that finds none
            // left turns on scrolling: the sixth block appears on frame 2501 and scrolling begins
            // on frame 3001.
            timeUntilNextFader--;
            if (timeUntilNextFader <= 0)
            {
                var reachedEnd = ShowNextFaded(220);
                timeUntilNextFader = 500;
                if (reachedEnd)
                {
                    scrolling = true;
                }
            }

            if (scrolling)
            {
                offsetY -= 0.87f;
            }

            if (!shownInMemoryOf)
            {
                // endY is the screen y of the last line. The memorial block appears once that line
                // is 290 pixels above the camera top; offsetY only decreases, so this fires once.
                var endY = level.cam.Bottom() + credits.Last().y + offsetY;
                if (endY < level.cam.Top() - 290)
                {
                    inMemoryOf.Show(400);
                    shownInMemoryOf = true;
                }
            }

            // Follows the camera each frame; Draw places its text from the camera position, not
            // from this sprite.
            self.SetPosition(level.cam.Pos);
            self.Visible = true;
        }

        /// <summary>
        /// Records a line at the current buildingY, then moves buildingY down by padding, where -1
        /// means the default 15. Example: a heading at 0 and names at 15 and 30, then a 400-padded
        /// line at 45 pushes the next entry to 445.
        /// </summary>
        private void AddEntry(string text, int padding = -1, bool isName = false)
        {
            if (padding == -1)
            {
                padding = TextHeight - 1;
            }
            var thisY = buildingY;

            credits.Add(new CreditsEntry(text, thisY, isName));
            buildingY += padding;
        }

        /// <summary>
        /// Draws each line at the camera x and at camera bottom + entry y + offsetY, skipping lines
        /// outside the current view.
        /// </summary>
        private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
            var creditX = (int)level.cam.x;
            var creditY = level.cam.Bottom();
            foreach (var credit in credits)
            {
                var fixedX = creditX;
                var fixedY = creditY + credit.y + (int)offsetY;

                var width = credit.sourceRect.Width;
                var height = credit.sourceRect.Height;

                var destRect = new Rectangle(fixedX, fixedY, width, height);

                // The inflated area lets lines just past the view edges still pass the visibility
                // test.
                var compareArea = destRect.WithInflate(10, TextHeight - 1);
                if (level.cam.IsInCurrentView(compareArea))
                {
                    // Subtracting half the measured size centers the string on the computed point.
                    var fontSize = fontRender.MeasureString(credit.text) / 2;
                    destRect = destRect.WithOffset(-fontSize);

                    fontRender.DrawOnMap(spriteBatch, credit.text, destRect.ToVector2(), credit.isName ? Color.White : Color.Yellow);
                }
            }
        }

        /// <summary>
        /// One scrolling line: its text, its y offset within the list, and whether it is drawn as a
        /// name.
        /// </summary>
        class CreditsEntry
        {
            public readonly string text;
            public Rectangle sourceRect;
            public int textureIndex;
            public int y;

            public bool isName;

            public CreditsEntry(string text, int y, bool isName)
            {
                this.text = text;
                this.y = y;
                this.isName = isName;
            }
        }

        /// <summary>
        /// Draws a headline with names beneath it at the camera center, fading in while hideDelay
        /// is positive and fading out afterwards.
        /// </summary>
        class FadingCreditBlock : SpriteAnimator
        {
            private readonly string headline;
            private readonly string[] people;
            private float alpha;
            private int hideDelay;

            public FadingCreditBlock(Level level, TextureSprite self, string headline, string[] people) : base(level, self)
            {
                this.headline = headline;
                this.people = people;
                self.SpriteRenderer = new GenericRenderer(self, Draw);
                self.UpdateOffscreen = true;
            }

            /// <summary>
            /// Sets how many frames the block keeps fading toward full opacity; the fade-in counts
            /// against this time.
            /// </summary>
            public void Show(int time)
            {
                hideDelay = time;
                self.SetPosition(level.cam.Pos);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Alpha moves 0.01 per frame, so a full fade takes 100 frames. With Show(220), the
                // block reaches 1 at frame 100, holds until frame 220, then takes 100 frames to
                // vanish. Before Show, hideDelay only goes negative and alpha stays 0.
                hideDelay--;
                if (hideDelay > 0)
                {
                    alpha = alpha.StepTowards(0.01f, 1f);
                }
                else
                {
                    alpha = alpha.StepTowards(0.01f, 0f);
                }
            }

            private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
            {
                // Shifts the block up by half the names' total height to center it. Three names
                // give 3*15/2 = 22 with integer division, so the headline sits 22 pixels above the
                // camera center and the names follow at 15-pixel steps.
                var halfHeight = people.Length * (TextHeight - 1) / 2;
                var basepos = level.cam.Pos + new Vector2(0, -halfHeight);

                DrawAt(spriteBatch, headline, basepos, Color.Yellow * alpha);

                foreach (var person in people)
                {
                    basepos += new Vector2(0, TextHeight - 1);
                    DrawAt(spriteBatch, person, basepos, Color.White * alpha);
                }
            }

            /// <summary>
            /// Centers text on basepos by subtracting half its measured size.
            /// </summary>
            private void DrawAt(ScaledSpriteBatch spriteBatch, string text, Vector2 basepos, Color tint)
            {
                var halfWidth = BitmapFonts.PaddedFloatFont.MeasureString(text) / 2;
                var fixedPosition = basepos - halfWidth;

                BitmapFonts.PaddedFloatFont.DrawOnMap(spriteBatch, text, fixedPosition, tint, 1f, int.MaxValue, -1, false, true);
            }
        }
    }
}
