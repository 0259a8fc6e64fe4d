/*
 * Lets the user pick an event either by typing a path relative to the given directory, with
 * autocomplete over every file beneath it, or by choosing from a saved recent-events list. Typing
 * and list selection both write EventName, and typing clears the list selection, so the last input
 * wins. OK, Enter or a double-click confirm and close the form. On a confirmed close with a
 * non-empty name, the name moves to the front of the capped recent list, which is then saved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Owlboy.Dialogs.EventsEditor {
  /// <summary>
  /// Dialog used to select the event to open
  /// </summary>
	public class OpenEventDialog : Form {
    #region Temporary recent files implementation
      /// <summary>
      /// Holds the most recent event first; it is loaded from ConfigIO in the constructor and
      /// rewritten after each confirmed close.
      /// </summary>
      private LinkedList<string> recentFiles;
    #endregion

    #region Fields
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.TextBox autoCompleteBox;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.ListBox recentFilesLst;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.Button cancelBtn;
      private System.Windows.Forms.Button okBtn;
      private System.Windows.Forms.Button browseBtn;
      private System.Windows.Forms.OpenFileDialog browseDialog;
    #endregion

    #region Constructors
      public OpenEventDialog( string directory ) {
        // This must run first, because the autocomplete and recent-file steps below use controls
        // that it creates.
        this.InitializeComponent();

        var dirInfo = new DirectoryInfo( directory );
        List<string> filenames = GetFilesAndSubfolderFiles( dirInfo, directory);

        //Set auto-completing options for the text box
        SetAutocompleteSource( filenames );

        // Canceled starts true, so any close that does not go through OK, Enter or double-click
        // counts as a cancel, including the title-bar button.
        this.Canceled = true;
        this.Closing += new System.ComponentModel.CancelEventHandler( OpenEventDialogClosing );

        //Temporary recent files implementation
          this.recentFiles = ConfigIO.GetRecentEventsList();
          foreach ( var f in this.recentFiles ) {
            this.recentFilesLst.Items.Add( f );
          }
      }
    #endregion

    #region Properties
      /// <summary>
      /// The name of the event
      /// </summary>
      public string EventName {
        get; set;
      }

      /// <summary>
      /// Whether the action was canceled or not (true if canceled, false otherwise)
      /// </summary>
      public bool Canceled {
        get; set;
      }
    #endregion

    #region Events
      /// <summary>
      /// Keeps the list free of duplicates and newest first: a name already present is removed and
      /// then re-added at the front. With eight entries and a new name, the count reaches nine and
      /// the oldest entry is dropped.
      /// </summary>
      private void OpenEventDialogClosing( object sender, EventArgs e ) {
        if ( !this.Canceled && !string.IsNullOrEmpty( this.EventName ) ) {
          string name = this.EventName;
          if ( !this.recentFiles.Contains( name ) ) {
            this.recentFiles.AddFirst( name );
          } else {
            this.recentFiles.Remove( name );
            this.recentFiles.AddFirst( name );
          }
          if ( this.recentFiles.Count > 8 ) {
            this.recentFiles.RemoveLast();
          }
          ConfigIO.SaveRecentEvents( "Content\\recentEvents.txt", this.recentFiles );
        }
      }

      private void AutoCompleteBoxTextChanged( object sender, EventArgs e ) {
        //textBox-generated event
        this.EventName = this.autoCompleteBox.Text;
        // Clearing the selection raises SelectedIndexChanged with index -1, which that handler
        // ignores, so the typed text stays in EventName.
        this.UnselectListbox();
      }

      private void RecentFilesLstSelectedIndexChanged( object sender, EventArgs e ) {
        //listbox-generated event
        var selectedIndex = this.recentFilesLst.SelectedIndex;
        if ( selectedIndex != -1 ) {
          var item = this.recentFilesLst.Items[selectedIndex] as string;
          if ( !string.IsNullOrEmpty( item ) ) {
            this.EventName = item;
          }
        }
      }

      private void BrowseBtnClick(object sender, EventArgs e) {
      }

      /// <summary>
      /// Sets Canceled to false and closes the form
      /// </summary>
      private void RecentFilesLstDoubleClick(object sender, EventArgs e) {
        this.Canceled = false;
        this.Close();
      }

      /// <summary>
      /// Sets Canceled to false and closes the form
      /// </summary>
      private void OkBtnClick(object sender, EventArgs e) {
        this.Canceled = false;
        this.Close();
      }

      /// <summary>
      /// Closes the form
      /// </summary>
      private void CancelBtnClick(object sender, EventArgs e) {
        this.Close();
      }

      /// <summary>
      /// Sets Canceled to false and closes the form when the user hits enter inside the autocomplete.
      /// </summary>
      private void AutoCompleteBoxEnter(object sender, KeyEventArgs e) {
        // This handler is wired to KeyUp, so it acts when Enter is released; any other key does
        // nothing.
        bool enterPressed = e.KeyCode == Keys.Return;
        if ( enterPressed ) {
          this.Canceled = false;
          this.Close();
        }
      }
    #endregion

    #region Private methods
      /// <summary>
      /// Clears the selection in the list box containing the recent filenames.
      /// </summary>
      private void UnselectListbox() {
        if ( this.recentFilesLst.SelectedIndex != -1 ) {
          this.recentFilesLst.SelectedIndex = -1;
        }
      }

      /// <summary>
      /// Returns a list of all files in the defined directory and subfolders.
      /// </summary>
      private List<string> GetFilesAndSubfolderFiles( DirectoryInfo dir, string baseDir ) {
        // Recurses depth first, so a folder's subfolder files come before its own files.
        var filenames = new List<string>();
        foreach ( var subDir in dir.GetDirectories() ) {
          filenames.AddRange( GetFilesAndSubfolderFiles( subDir, baseDir ) );
        }

        foreach ( var f in dir.GetFiles() ) {
          var str = f.FullName;
          str = str.Replace( "\\", "/" );
          // Each backslash becomes one slash, so the length still matches baseDir. For example,
          // with baseDir C:\Events\ (10 characters), the file C:\Events\a\b.xml becomes
          // C:/Events/a/b.xml, and removing 10 characters leaves a/b.xml.
          var filename = str.Remove( 0, baseDir.Length );
          filenames.Add( filename );
        }

        return filenames;
      }
        
      /// <summary>
      /// Sets the autocomplete data source on the filename text box
      /// </summary>
      private void SetAutocompleteSource( List<string> source ) {
        // SuggestAppend shows a drop-down and also completes the text inline; CustomSource limits
        // the suggestions to the collection built below.
        autoCompleteBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        autoCompleteBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
        var collection = new AutoCompleteStringCollection();
        foreach ( var file in source ) {
          collection.Add( file );
        }
        autoCompleteBox.AutoCompleteCustomSource = collection;
      }

      private string StripFilename( string fileName ) {
        return fileName;
      }
    #endregion
    
    /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// components exists only if the designer created it, and it is disposed only on an
			// explicit Dispose, not from the finalizer.
			if( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
      this.autoCompleteBox = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.recentFilesLst = new System.Windows.Forms.ListBox();
      this.label2 = new System.Windows.Forms.Label();
      this.cancelBtn = new System.Windows.Forms.Button();
      this.okBtn = new System.Windows.Forms.Button();
      this.browseBtn = new System.Windows.Forms.Button();
      this.browseDialog = new System.Windows.Forms.OpenFileDialog();
      this.SuspendLayout();
      // 
      // autoCompleteBox
      // 
      this.autoCompleteBox.Location = new System.Drawing.Point(12, 33);
      this.autoCompleteBox.Name = "autoCompleteBox";
      this.autoCompleteBox.Size = new System.Drawing.Size(489, 22);
      this.autoCompleteBox.TabIndex = 0;
      this.autoCompleteBox.TextChanged += new System.EventHandler(this.AutoCompleteBoxTextChanged);
      this.autoCompleteBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AutoCompleteBoxEnter);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(13, 13);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(144, 17);
      this.label1.TabIndex = 1;
      this.label1.Text = "Enter an event name:";
      // 
      // recentFilesLst
      // 
      this.recentFilesLst.FormattingEnabled = true;
      this.recentFilesLst.ItemHeight = 16;
      this.recentFilesLst.Location = new System.Drawing.Point(12, 92);
      this.recentFilesLst.Name = "recentFilesLst";
      this.recentFilesLst.Size = new System.Drawing.Size(489, 148);
      this.recentFilesLst.TabIndex = 2;
      this.recentFilesLst.SelectedIndexChanged += new System.EventHandler(this.RecentFilesLstSelectedIndexChanged);
      this.recentFilesLst.DoubleClick += new System.EventHandler(this.RecentFilesLstDoubleClick);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(13, 72);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(86, 17);
      this.label2.TabIndex = 3;
      this.label2.Text = "Recent files:";
      // 
      // cancelBtn
      // 
      this.cancelBtn.Location = new System.Drawing.Point(392, 257);
      this.cancelBtn.Name = "cancelBtn";
      this.cancelBtn.Size = new System.Drawing.Size(109, 29);
      this.cancelBtn.TabIndex = 4;
      this.cancelBtn.Text = "Cancel";
      this.cancelBtn.UseVisualStyleBackColor = true;
      this.cancelBtn.Click += new System.EventHandler(this.CancelBtnClick);
      // 
      // okBtn
      // 
      this.okBtn.Location = new System.Drawing.Point(271, 257);
      this.okBtn.Name = "okBtn";
      this.okBtn.Size = new System.Drawing.Size(115, 29);
      this.okBtn.TabIndex = 5;
      this.okBtn.Text = "OK";
      this.okBtn.UseVisualStyleBackColor = true;
      this.okBtn.Click += new System.EventHandler(this.OkBtnClick);
      // 
      // browseBtn
      // 
      this.browseBtn.Location = new System.Drawing.Point(12, 257);
      this.browseBtn.Name = "browseBtn";
      this.browseBtn.Size = new System.Drawing.Size(104, 29);
      this.browseBtn.TabIndex = 6;
      this.browseBtn.Text = "Browse";
      this.browseBtn.UseVisualStyleBackColor = true;
      this.browseBtn.Click += new System.EventHandler(this.BrowseBtnClick);
      // 
      // browseDialog
      // 
      this.browseDialog.FileName = "openFileDialog1";
      // 
      // OpenEventDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(515, 304);
      this.Controls.Add(this.browseBtn);
      this.Controls.Add(this.okBtn);
      this.Controls.Add(this.cancelBtn);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.recentFilesLst);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.autoCompleteBox);
      this.Name = "OpenEventDialog";
      this.Text = "Open an event...";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
		#endregion
	}
}
