/*
 * Builds a scrolling list of controller bindings inside an options menu. InputGrid<T> fills a
 * SpriteList layer once in its constructor and records each sprite's offset from the grid sprite.
 * Every update it eases a scroll offset toward a target set by the mouse wheel, by dragging a
 * ScrollHandle, or by controller selection. ScrollRenderer then draws the visible band of the
 * layer into its own render target, which becomes the grid's texture. ControllerGrid supplies one
 * label and one input button per mapping, ErrorOverlay shows short fading messages, and
 * ControllerButton subclasses stay visible only while Show keeps being called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using GamedevUtility;

namespace Owlboy.GameMovements.MenuMovements {

    /// <summary>
    /// Grid of rebindable controller inputs, one row per entry of the layout it is filled from.
    /// </summary>
    public class ControllerGrid : InputGrid<ControllerInput> {

        /// <summary>
        /// Initialised before the base constructor runs, because C# runs field initialisers before
        /// the base constructor call, and that constructor calls PopulateScrollingLayer, which adds
        /// to this list.
        /// </summary>
        private readonly List<ControllerInput> inputs = new List<ControllerInput>();

        public ControllerGrid(MenuScreen screen, TextureSprite self, Arguments args) : base( screen, self, args ) { }

        /// <summary>
        /// Rewrites the existing rows in order and creates no new ones, so layout needs at least as
        /// many entries as there are rows or indexing throws.
        /// </summary>
        public void ChangeLayout(ControlMapping[] layout, bool thirdPartyDriverWarning = false) {
            for( int i = 0; i < inputs.Count; i++ ) {
                ControllerInput input = inputs[i];
                ControlMapping map = layout[i];

                input.Text = map.button;
                input.mapping = map;
            }
        }

        protected override int MinScroll() { return 0; }

        /// <summary>
        /// Integer division on the layer's sprite count; for example 30 sprites gives 30 / 3 = 10,
        /// then 10 * 20 - 50 = 150 as the largest scroll offset.
        /// </summary>
        protected override int MaxScroll() { return ( layer.Count / 3 ) * 20 - 50; }

        /// <summary>
        /// Rows are always built from the Xbox layout and spaced 20 pixels apart; ChangeLayout
        /// relabels them later.
        /// </summary>
        protected override void PopulateScrollingLayer() {
            ControlMapping[] layout = ControllerSetup.xboxSetup;
            int rightX = self.X + 40;
            int downY = self.Y + 13;
            int i = 0;
            foreach( ControlMapping def in layout ) {
                int checkboxX = rightX + 130;
                TextureSprite action = new TextureSprite( _spriteHandler ) {
                    spriteID = def.action,
                };
                action.SetPosition( rightX, downY );
                action.Layer = layer;

                // Registered by action name so other menu code can look the label up through
                // screen.MenuSprites.
                screen.MenuSprites[def.action] = action;
                action.AddAnimator( new PaddedLabel( screen, action ) );

                TextureSprite key = TextureSprite.CreateSprite( _spriteHandler,
                    "Menus\\_Options\\oblongerBrownButton_97x21", 97, 21, layer );

                key.SetPosition( checkboxX, downY - 1 );
                key.Layer = layer;
                key.spriteID = "controllerInput" + i;
                // The button background starts fully transparent.
                key.Alpha = 0;

                screen.MenuSprites[key.spriteID] = key;

                // Aggregate without a seed throws on an empty sequence, so the grid needs at least
                // one group name; for example ["a","b"] joins to "a;b".
                string groupStr = group.Aggregate( ( a, b ) => a + ";" + b );
                // With group "a;b", selectIndex 5 and i 0 this gives "group:a;b,index:5", and the
                // first-row branch below appends ",up:5".
                string args = string.Format( "group:{0},index:{1}", groupStr, selectIndex + i );
                // Up on the first row and down on the last row point back at the row itself, so
                // controller navigation stops at the ends of the list instead of leaving the grid.
                if( i == 0 ) {
                    args += ",up:" + (selectIndex + i);
                }
                if( i == layout.Length - 1 ) {
                    args += ",down:" + (selectIndex + i);
                }

                var input = new ControllerInput( screen, key, new Arguments( args ), this, def );
                key.AddAnimator( input );
                buttons.Add( input );
                inputs.Add( input );

                downY += 20;
                i++;
            }
        }

    }

    /// <summary>
    /// Menu item that owns a clipped, scrollable layer of child inputs. It works with the mouse
    /// wheel, with draggable scroll handles, and with a controller that enters and leaves the grid.
    /// </summary>
    public abstract class InputGrid<T> : MenuInput where T : MenuInput {

        /// <summary>
        /// Sprites living inside the scrolled area; they are positioned, culled and updated by this
        /// class rather than by the screen.
        /// </summary>
        protected readonly SpriteList layer;

        private readonly string errorOverlayName;
        private readonly List<string> scrollHandleName;

        private readonly ScrollRenderer render;
        /// <summary>
        /// Each layer sprite's position relative to the grid sprite, captured after population;
        /// Update re-applies these every frame so the children follow the grid.
        /// </summary>
        private readonly Vector2[] offsets;

        private readonly float minScroll;
        private readonly float maxScroll;

        protected List<T> buttons;

        /// <summary>
        /// offset is the current eased scroll amount and targetOffset is where it is heading; both
        /// are in pixels, and the target is clamped to [minScroll, maxScroll].
        /// </summary>
        protected float offset;
        protected float targetOffset;

        protected ErrorOverlay errorOverlay;
        private List<ScrollHandle> scrollHandles;

        private readonly Vector2 origPos;
        private Rectangle selectRect;

        private bool m_enteredMenu;
        public bool UnlockX;

        /// <summary>
        /// The selection rectangle is defined against the grid's starting position and is shifted
        /// by however far the grid has moved since then.
        /// </summary>
        public override Option<Rectangle> SelectRectangle { get { return selectRect.WithOffset( (self.Pos - origPos) ); } }

        protected abstract int MinScroll();

        protected abstract int MaxScroll();

        /// <summary>
        /// definedRectangles[0] gives the visible viewport size and definedRectangles[1] the
        /// selectable area. Population must come after buttons is created, and offsets and scroll
        /// limits must come after population, because they read the filled layer.
        /// </summary>
        protected InputGrid(MenuScreen screen, TextureSprite self, Arguments args)
            : base( screen, self, args, self.definedRectangles[0].Width, 0 ) {

            origPos = self.Pos;
            selectRect = self.definedRectangles[1];

            self.origin = Vector2.Zero;
            // "handle" lists the names of handle sprites and "error" names the overlay sprite;
            // both are resolved later in LoadAdditionalContent, once all menu sprites exist.
            scrollHandleName = args.Get<List<string>>( "handle" );
            errorOverlayName = args.Get<string>( "error" );

            layer = new SpriteList( screen.Sprites );
            buttons = new List<T>();
            PopulateScrollingLayer();

            var rect = self.definedRectangles[0];
            self.SetDestinationRectBounds( rect.Width, rect.Height );
            render = new ScrollRenderer( screen, screen.Camera, self, layer );
            self.SpriteRenderer = render;

            // The source rectangle is the viewport size placed at the origin of the render target.
            self.SetSourceRect( self.DestinationRect.WithX( 0 ).WithY( 0 ) );
            self.Visible = true;

            offsets = layer.Select( s => s.Pos - self.Pos ).ToArray();

            minScroll = MinScroll();
            maxScroll = MaxScroll();
        }

        protected abstract void PopulateScrollingLayer();

        /// <summary>
        /// Wraps each named handle sprite in a ScrollHandle tied to this grid, fetches the error
        /// overlay, and lets the screen controller select sprites inside the layer.
        /// </summary>
        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();

            scrollHandles = new List<ScrollHandle>();
            foreach( var handleName in scrollHandleName ) {
                var s = (TextureSprite)screen.MenuSprites[handleName];
                var handle = new ScrollHandle( screen, s );
                s.AddAnimator( handle );
                handle.RegisterGrid( this );
                scrollHandles.Add( handle );
            }

            errorOverlay = screen.MenuSprites[errorOverlayName].MustGetAnimator<ErrorOverlay>();

            screen.Controller.AddSelectableSource( layer );
        }

        public void SendInstantMessage(string error) {
            errorOverlay.ShowInstantMessage( error );
        }

        /// <summary>
        /// Setting this updates the local flag immediately but tells the screen controller one
        /// Delay tick later, and requires the controller to be an OptionScreenController.
        /// </summary>
        public bool enteredMenu {
            get { return m_enteredMenu; }
            set {
                m_enteredMenu = value;
                Delay( 1, () => {
                    var inputScreenController = (OptionScreenController)screen.Controller;
                    inputScreenController.EnteredNestedMenu = value;
                } );
            }
        }

        /// <summary>
        /// Maps a 0..1 ratio linearly onto the scroll range and sets both offset and target, so
        /// dragging jumps without easing. For example, with min 0, max 150 and ratio 0.5, the
        /// offset becomes 75. The sender is skipped because it already placed itself.
        /// </summary>
        public void SetScroll(ScrollHandle sender, float scrollratio) {
            targetOffset = offset = minScroll + (maxScroll - minScroll) * scrollratio;
            foreach( var handle in scrollHandles ) {
                if( handle != sender ) {
                    handle.SetScroll( scrollratio );
                }
            }
        }

        public override void Update(Sprite parent) {
            base.Update( parent );

            bool mouseScrolledUp = false;
            bool mouseScrolledDown = false;
            // In mouse mode the grid itself is never selectable and any nested controller session
            // ends; the wheel moves the target by 40 pixels per notch, but only while the pointer
            // is over the grid.
            if( Input.mouseControl ) {
                if( SelectRectangle.HasValue ) {
                    if( SelectRectangle.Value.Contains( Input.adjustedMousePos.AsPoint() ) ) {
                        mouseScrolledDown = Input.State.MouseScrolledDown;
                        mouseScrolledUp = Input.State.MouseScrolledUp;

                        if( mouseScrolledUp ) {
                            targetOffset += 40;
                        }
                        if( mouseScrolledDown ) {
                            targetOffset -= 40;
                        }
                    }
                }
                enteredMenu = false;
                notSelectable = true;
            } else {
                if( !enteredMenu ) {
                    notSelectable = false;
                }
                var state = Input.State;
                // Pressing X or A on the highlighted grid enters it by selecting the first child
                // button and making the grid unselectable; B hands selection back to the grid
                // sprite.
                if( highlighted && buttons.Count > 0 ) {
                    if( state.XReleased || state.AReleased ) {
                        enteredMenu = true;
                        notSelectable = true;
                        screen.Controller.SelectMenuItem( buttons[0].self.spriteID );
                    }
                }

                if( screen.Controller.active && state.BPressed ) {
                    enteredMenu = false;
                    notSelectable = false;
                    screen.Controller.SelectMenuItem( self.spriteID );
                }

                var controller = screen.Controller;
                var sprite = controller.SelectedSprite;
                // Keeps the controller-selected child in view by scrolling so its row sits 50
                // pixels below the top; for example, a sprite 130 pixels below the grid gives a
                // target of 80, which is clamped next.
                if( sprite.HasValue ) {
                    if( layer.Contains( sprite.Value ) ) {
                        int row = (sprite.Value.Y - self.Y);
                        targetOffset = row - 50;
                    }
                }
            }

            targetOffset = targetOffset.Clamp( minScroll, maxScroll );

            // Children are re-anchored to the grid each frame; with UnlockX only Y is forced, so
            // each child's X is left as it is.
            for( int i = 0; i < offsets.Length; i++ ) {
                if( UnlockX ) {
                    layer[i].Y = self.Y + (int)offsets[i].Y;
                } else {
                    layer[i].SetPosition( self.Pos + offsets[i] );
                }
                layer[i].Visible = self.Visible;
            }

            // The scroll is applied only around culling and updating, so those see the scrolled
            // positions while the stored positions stay unscrolled; ScrollRenderer subtracts
            // offsetY again when drawing.
            foreach( Sprite s in layer ) {
                s.Y -= (int)offset;
            }
            layer.Cull( screen.Camera );
            layer.Update( _spriteHandler.CurrentElapsedTime );
            foreach( Sprite s in layer ) {
                s.Y += (int)offset;
            }

            // Easing runs after this frame's layer update, so the layer used the previous frame's
            // offset.
            offset = GamedevUtility.Utility.EaseTowards( offset, 0.1f, targetOffset );
            // When the grid is scrolled to minScroll the ratio is 0, and at maxScroll it is 1;
            // handles receive the ratio clamped to that range.
            var ratio = ( offset - minScroll ) / ( maxScroll - minScroll );
            foreach( var handle in scrollHandles ) {
                handle.self.Update( _spriteHandler.CurrentElapsedTime );
                handle.self.HasBeenUpdated = true;
                handle.SetScroll( GamedevUtility.Utility.Clamp( ratio, 0f, 1f ) );
                // If any handle is highlighted, every handle is highlighted and tinted yellow, so
                // all handles respond together.
                foreach( var other in scrollHandles ) {
                    handle.highlighted |= other.highlighted;
                    handle.self.Tint = handle.highlighted ? Color.Yellow : Color.White;
                }
            }

            render.offsetY = (int)offset;
        }

        protected override string GetString() { return ""; }

        /// <summary>
        /// Draggable thumb whose track runs from its starting position down to the position of its
        /// first defined rectangle, both measured relative to the grid.
        /// </summary>
        public class ScrollHandle : MenuSpriteAnimator {

            private Vector2 topOffset;
            private Vector2 botOffset;
            private Vector2 pos;

            private InputGrid<T> grid;

            public bool highlighted;
            private bool selected;

            public ScrollHandle(MenuScreen screen, TextureSprite self) : base( screen, self ) {
                // 24 by 24 hit box centred on the handle.
                self.SetCollisionDefinition( -12, -12, 24, 24 );
            }

            /// <summary>
            /// Must be called before SetScroll or Update, since both read grid and the two offsets.
            /// </summary>
            public void RegisterGrid(InputGrid<T> grid) {
                this.grid = grid;
                topOffset = self.Pos - grid.self.Pos;
                botOffset = self.definedRectangles[0].ToVector2() - grid.self.Pos;
            }

            public void SetScroll(float scrollRatio) {
                pos.X = grid.self.X + topOffset.X;
                pos.Y = grid.self.Y + topOffset.Y + (botOffset.Y - topOffset.Y) * scrollRatio;
                self.SetPosition( pos );
            }

            public override void Update(Sprite parent) {
                base.Update( parent );

                if( Input.mouseControl ) {
                    // immediateSelected holds this frame's press even if the button is reported
                    // released in the same update, so a single click still scrolls once.
                    bool immediateSelected = selected;

                    Point mp = Input.adjustedMousePos.AsPoint();
                    highlighted = self.CollidesWith( mp );
                    if( highlighted && Input.State.LeftMouse ) {
                        immediateSelected = true;
                        selected = true;
                    }
                    // Once grabbed, the handle stays selected while the left button is held, even
                    // when the pointer leaves its hit box.
                    if( !Input.State.LeftMouse ) {
                        selected = false;
                    }

                    if( immediateSelected || selected ) {
                        // Mouse Y relative to the track is normalised; for example, top 10, bottom
                        // 110 and mouse at 60 gives 0.5.
                        int yMouse = mp.Y - grid.self.Y;
                        float normalizedMouseY = ( yMouse - topOffset.Y ) / ( botOffset.Y - topOffset.Y );
                        normalizedMouseY = normalizedMouseY.Clamp( 0, 1 );
                        grid.SetScroll( this, normalizedMouseY );
                    }
                    highlighted |= selected;
                    highlighted |= immediateSelected;
                    self.Tint = highlighted ? Color.Yellow : Color.White;
                }
            }

        }
    }

    /// <summary>
    /// Draws a SpriteList into an offscreen target at twice the viewport size, shifted into the
    /// parent's local space and scrolled by offsetY; the result becomes the parent's texture.
    /// </summary>
    class ScrollRenderer : TextureSpriteRenderer {

        private readonly MenuScreen screen;
        private readonly SpriteList spriteList;
        private readonly CameraMovement camera;

        private RenderTarget2D renderTarget;

        public int offsetY;

        public ScrollRenderer( MenuScreen screen, CameraMovement camera, Sprite parent, SpriteList spriteList ) : base( screen.Sprites ) {
            this.screen = screen;
            this.spriteList = spriteList;
            this.camera = camera;

            _texture = new TextureCollection( this, 1 );

            var texture = (TextureSprite)parent;
            texture.TexRenderer.SetSourceRectBounds( parent.DestinationRect.Width * 2, parent.DestinationRect.Height * 2 );
            // Listing the parent here makes the layer call CreateRenderTargets for it.
            parent.Layer.RendertargetModifiedSprites.Add( parent );
        }

        /// <summary>
        /// The camera, layer scale and global batch offsets are temporarily replaced with fixed
        /// values for the offscreen pass and then restored, so the main scene still draws with its
        /// own view.
        /// </summary>
        public override void CreateRenderTargets( ScaledSpriteBatch sb, Sprite parent ) {
            base.CreateRenderTargets( sb, parent );

            // Nothing is drawn once the screen is exiting.
            if( screen.IsExiting ) {
                return;
            }

            Rectangle r = parent.DestinationRect;
            // The target is created on first use only, so the parent's size at that moment fixes
            // its dimensions.
            if( renderTarget == null ) {
                renderTarget = TextureHandler.GenerateRenderTarget( r.Width * 2, r.Height * 2, spriteHandler.GameScreen.LoadHandle );
                parent.SetDestinationRectBounds( r.Width, r.Height );
                SetSourceRectBounds( r.Width * 2, r.Height * 2 );
            }

            RenderTarget2D backup = SwitchToRenderTarget( sb, renderTarget, BlendState.NonPremultiplied );
            sb.GraphicsDevice.Clear( Color.Transparent );

            sb.layerScale = 1;
            camera.LayerScale = 1;
            float cx = camera.x, cy = camera.y;
            camera.x = 320;
            camera.y = 180;

            bool perspective = camera.ZoomWithoutPerspective;
            camera.ZoomWithoutPerspective = false;
            var xOff = ScaledSpriteBatch.XOffset;
            var yOff = ScaledSpriteBatch.YOffset;

            ScaledSpriteBatch.XOffset = 0;
            ScaledSpriteBatch.YOffset = 0;

            sb.CalculateView( camera );
            sb.CalculateCameraPosition( spriteList.scrollingCoeff );
            // Each sprite is moved into parent-local, scrolled coordinates, drawn only if its
            // local Y lies strictly between -20 and 100, and then moved back.
            foreach( Sprite s in spriteList ) {
                s.X -= parent.X;
                s.Y -= ( parent.Y + offsetY );

                if( s.Y > -20 && s.Y < 100 ) {
                    s.Draw( sb );
                }
                s.X += parent.X;
                s.Y += ( parent.Y + offsetY );
            }

            ScaledSpriteBatch.XOffset = xOff;
            ScaledSpriteBatch.YOffset = yOff;

            camera.ZoomWithoutPerspective = perspective;

            camera.x = cx;
            camera.y = cy;

            sb.layerScale = 1;
            camera.LayerScale = 1;
            sb.CalculateView( camera );
            sb.CalculateCameraPosition( spriteList.scrollingCoeff );

            // The finished target becomes texture slot 0, which the base renderer then draws for
            // the parent.
            _texture[0] = renderTarget;
            SwitchToRenderTarget( sb, backup );
        }
    }

    /// <summary>
    /// 200 by 26 message bubble that fades out over 200 updates after ShowInstantMessage.
    /// </summary>
    public class ErrorOverlay : MenuSpriteAnimator {

        private readonly Texture2D edgeTexture;
        private readonly Font font;

        private Vector2 textSize;
        private string errorMessage;
        private string translated;
        private string locale;

        private int showDelay;

        public ErrorOverlay( MenuScreen screen, TextureSprite self ) : base( screen, self ) {
            edgeTexture = TextureHandler.GetTexture( "pauseMenuBubble", CurrentLoadHandle );
            font = TextureHandler.GetFont( "SpriteFont1", CurrentLoadHandle );

            self.SpriteRenderer = new GeneratedSpriteRenderer( _spriteHandler, self, 200, 26 ) {
                GenerateFunction = Generate,
                DrawFunction = Draw
            };
            self.Visible = true;
            self.Width = 200;
            self.Height = 26;
            self.SetDestinationRectBounds( 200, 26 );
            self.setOriginMiddle();
        }

        /// <summary>
        /// Stores the source text, its translation, and the language that was active; showDelay
        /// restarts at 200 on every call.
        /// </summary>
        public void ShowInstantMessage( string text ) {
            locale = Localizer.Lang.Language;
            translated = Localizer.Lang.GetString( text );
            errorMessage = text;
            showDelay = 200;
            textSize = font.MeasureString( text );
        }

        public override void Update(Sprite parent) {
            base.Update( parent );

            // While the language is still the one recorded, the translation is re-read every
            // update.
            if( locale == Localizer.Lang.Language ) {
                translated = Localizer.Lang.GetString( errorMessage );
            }

            if( showDelay > 0 ) {
                showDelay--;
                // n climbs from 0.005 on the first update to 1 when the countdown ends; the eased
                // value is multiplied by 4, so Alpha can go above 1.
                float n = 1f - (float)showDelay / 200;
                self.Alpha = Tween.ByFunction( 1, 0, n, Tween.EaseOutSine ) * 4;
            } else {
                self.Alpha = 0;
            }
        }

        private void Generate( ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render ) {
            sb.GraphicsDevice.Clear( Color.Transparent );
        }

        private void Draw( ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render ) {
            if( self.Visible && self.Alpha > 0 ) {

                render.DrawSpriteAtPosition( sb, self, self.X, self.Y );
                // The translation is shown only while the language matches the one recorded;
                // otherwise the source text is shown, centred on the overlay's position.
                string displayString = locale == Localizer.Lang.Language ? translated : errorMessage;
                Vector2 textSize = font.MeasureString( displayString );
                Vector2 textPos = self.Pos - textSize / 2f;

                sb.DrawString( font, displayString, textPos, Color.Black * self.Alpha );
            }
        }

        private void DrawTabPart( ScaledSpriteBatch spriteBatch, Rectangle dest, Rectangle src, SpriteEffects effect = SpriteEffects.None ) {
            spriteBatch.DrawIgnoreScaleAndCamera( edgeTexture, dest, src, Color.White * self.Alpha, 0.0f, Vector2.Zero, effect, 0.0f );
        }

    }

    /// <summary>
    /// Icon that hides itself unless Show is called again: Show sets 2, and each Update decrements
    /// it, so a single update without Show makes it invisible.
    /// </summary>
    public abstract class ControllerButton : MenuSpriteAnimator {

        private int timeVisible;

        protected ControllerButton(MenuScreen screen, TextureSprite self) : base( screen, self ) { }

        public void Show() {
            timeVisible = 2;
        }

        public override void Update(Sprite parent) {
            base.Update( parent );

            if( timeVisible > 0 ) { timeVisible--; }
            self.Visible = timeVisible > 0;
        }

    }

    public class PS4Button : ControllerButton {
        public PS4Button(MenuScreen screen, TextureSprite self) : base( screen, self ) { }
    }

    public class XboxButton : ControllerButton {
        public XboxButton(MenuScreen screen, TextureSprite self) : base( screen, self ) { }
    }

    public class SteamButton : ControllerButton {
        public SteamButton(MenuScreen screen, TextureSprite self) : base( screen, self ) { }
    }
}
