/*
 * Drives the load-game menu. Place pans the camera in toward a target sprite and fills the save
 * slot scroller. Slot buttons call StartNewGame, Load or Delete, each reading the slot number from
 * the button's sprite values and raising the matching callback. Back or B shifts the camera target
 * away, and once the scroller has left the view, the screen removes itself. The loading flag
 * blocks any further slot action once a game has started.
 */
using Microsoft.Xna.Framework;
using System;
using System.Text;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.Screens;
using Owlboy.SavedGames;
using Owlboy;

namespace Owlboy.GameMovements.MenuMovements {
    public class LoadScreenController : MenuController {

        public Action<string> StartGame;
        public Action<SaveGameStructure> LoadGame;

        public Action<object> OnPanAway;
        public Action<object> OnRemoveScreen;

        private const string NewGameLevel = "dreamScene2";

        private LoadGameScroller scroller;
        private Sprite camTarget;

        private bool removing;

        private Option<int> origCamPos;

        private bool loading;

        /// <summary>
        /// Keeps updating while off camera, and the cursor animator doubles as the sprite's
        /// renderer.
        /// </summary>
        public LoadScreenController( MenuScreen screen, TextureSprite self ) : base( screen, self ) {
            self.UpdateOffscreen = true;
            self.Visible = true;

            var cursor = new Cursor( screen, self, this );
            self.AddAnimator( cursor );
            self.SpriteRenderer = new Movements.GenericRenderer( self, cursor.Draw );
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();

            // The scroller is looked up lazily here and again in Place, whichever runs first.
            if( scroller == null ) {
                Sprite load = screen.MenuSprites["LoadGameScroller"];
                scroller = load.MustGetAnimator<LoadGameScroller>();
            }

            // Selecting the "loadgame" menu group is deferred one Delay tick.
            Delay( 1, () => {
                SetMenuGroup( "loadgame" );
            } );
        }

        public override void OnSelectionChanged() {
            base.OnSelectionChanged();
            AudioManager.PlaySound( "TitleScreenSelectionChanged", "brightSelection", -20 );
        }

        /// <summary>
        /// The camera target's X is remembered the first time, and on later calls restored to it,
        /// undoing ReturnToScreen's 2000-pixel shift. The camera starts 600 pixels left of the
        /// target, so the menu pans in.
        /// </summary>
        public void Place() {
            removing = false;

            screen.Camera.setWeightX( 0.5f );
            camTarget = screen.MenuSprites["CamTarget"];
            if( !origCamPos.HasValue ) {
                origCamPos = camTarget.X;
            } else {
                camTarget.X = origCamPos.Value;
            }
            screen.Camera.x = camTarget.X - 600;
            screen.Camera.y = camTarget.Y;
            screen.Camera.setTarget( camTarget );

            if( scroller == null ) {
                Sprite load = screen.MenuSprites["LoadGameScroller"];
                scroller = load.MustGetAnimator<LoadGameScroller>();
            }
            scroller.PanIn();
            scroller.ReadSlots();
        }

        /// <summary>
        /// The slot becomes the current save slot and loading locks further actions only when a
        /// StartGame handler exists; either way, the camera is pointed 400 pixels above the
        /// scroller.
        /// </summary>
        public void StartNewGame(object obj) {
            if( loading ) {
                return;
            }

            Button button = ( (Button)obj );
            TextureSprite self = button.self;

            int slot = self.AlterableValues["slot"];

            if( StartGame != null ) {
                SaveGameManager.CurrentSlot = slot;
                StartGame( NewGameLevel );
                loading = true;
            }

            screen.Camera.setWeightY( 1 );
            camTarget.Y = scroller.self.Y - 400;
        }

        public void Load(object obj) {
            if( loading ) {
                return;
            }

            Button button = ( (Button)obj );
            TextureSprite self = button.self;

            int slot = self.AlterableValues["slot"];

            // Reads the chosen slot's save before handing it to the LoadGame callback.
            SaveGameManager manager = new SaveGameManager( null );
            SaveGameStructure game = manager.GetSavedGame( slot, false );

            if( LoadGame != null ) {
                SaveGameManager.CurrentSlot = slot;
                LoadGame( game );
                loading = true;
            }

            screen.Camera.setWeightY( 1 );
            camTarget.Y = scroller.self.Y - 400;
        }

        /// <summary>
        /// Each press advances the button label through four confirmation texts, and only the
        /// fourth press deletes the save. Comparison uses the untranslated original text, so the
        /// chain works in any language, and "Are you sure?" is accepted as the third step as well
        /// as "You sure?".
        /// </summary>
        public void Delete(object obj) {
            if( loading ) {
                return;
            }

            Button button = ( (Button)obj );
            TextureSprite self = button.self;
            string text = Localizer.Lang.GetOriginal( button.Text );

            const string Erase = "Erase";
            const string Really = "Really?";
            const string You_sure_english = "You sure?";
            const string Youre_sure_or_something = "Are you sure?";
            const string I_mean_we_started_a_crusade_for_this = "Here we go!";

            if( text == Erase ) {
                AudioManager.PlaySound( "LoadScreenDelete", "mildError" );
                button.Text = Localizer.Lang.GetString( Really );
                return;
            }

            if( text == Really ) {
                AudioManager.PlaySound( "LoadScreenDelete", "mildError" );
                button.Text = Localizer.Lang.GetString( You_sure_english );
                return;
            }

            if( text == You_sure_english || text == Youre_sure_or_something ) {
                AudioManager.PlaySound( "LoadScreenDelete", "mildError" );
                button.Text = Localizer.Lang.GetString( I_mean_we_started_a_crusade_for_this );
                return;
            }

            if( text == I_mean_we_started_a_crusade_for_this ) {
                AudioManager.PlaySound( "LoadScreenDelete", "bwoomSelection" );
                // index is the row in the scroller and slot is the save slot, which may differ.
                int index = self.AlterableValues["index"];
                int slot = self.AlterableValues["slot"];
                SaveGameManager manager = new SaveGameManager( null );
                manager.DeleteGame( slot );
                scroller.DeleteGame( index );
            }

        }

        /// <summary>
        /// Ignored while a game is loading or until PannedIn(20) holds; the target jumps 2000
        /// pixels left, and removal waits for the camera to follow.
        /// </summary>
        public void ReturnToScreen(object obj) {
            if( loading || !PannedIn( 20 ) ) {
                return;
            }

            camTarget.X -= 2000;
            if( OnPanAway != null ) {
                OnPanAway( null );
            }
            removing = true;
        }

        public override void Update(Sprite parent) {
            base.Update( parent );

            if( Input.State.BackPressed || Input.State.BPressed ) {
                ReturnToScreen( null );
            }

            // Removes the screen once the scroller lies beyond the camera's right edge; removing
            // is cleared first so this runs once.
            if( removing ) {
                if( scroller.self.X > screen.Camera.Right() ) {
                    removing = false;
                    if( OnRemoveScreen != null ) {
                        OnRemoveScreen( null );
                    }
                    GameInfo.ScreenManager.RemoveScreen( screen );
                }
            }
        }
    }

}
