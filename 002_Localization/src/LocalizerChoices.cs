/*
 * Builds the localization tool's fixed-size window in code and turns each button press into one
 * Analysis job, run on a BackgroundWorker. Run copies the font fields into Analysis's static
 * settings, disables the three job buttons and starts a 100 ms timer that copies
 * Analysis.progressRatio into the bar. When the worker completes, the timer stops, the bar is
 * updated a last time and the buttons come back. The status then shows the thrown exception's
 * message, else Analysis.errorMessage, else "Done.". The language list is filled once from
 * Analysis.GetLanguages while the window is built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Localization {
	/// <summary>
	/// The tool's dialog: one button for each job of Analysis, the font settings those jobs write,
	/// the progress of the running job and its error message.
	/// </summary>
	public class LocalizerChoices : Form {
		/// <summary>
		/// Shown first in the language list; it stands for a null language, which makes
		/// GenerateSpriteFontFromCSV write every language.
		/// </summary>
		const string AllLanguages = "(all)";

		readonly TextBox fontNameBox = new TextBox();
		readonly NumericUpDown fontSizeBox = new NumericUpDown();
		readonly NumericUpDown lineSpacingBox = new NumericUpDown();
		readonly ComboBox languageBox = new ComboBox();
		readonly Button dialogueButton = new Button();
		readonly Button csvFontButton = new Button();
		readonly Button localeFontButton = new Button();
		readonly ProgressBar progressBar = new ProgressBar();
		readonly Label statusLabel = new Label();
		readonly Timer progressTimer = new Timer();
		readonly BackgroundWorker worker = new BackgroundWorker();

		public LocalizerChoices() {
			Text = "Localization";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(480, 300);

			AddLabel("Font name:", 12, 15);
			fontNameBox.SetBounds(100, 12, 160, 22);
			fontNameBox.Text = Analysis.fontName;
			AddLabel("Size:", 275, 15);
			fontSizeBox.SetBounds(360, 12, 60, 22);
			// The limits are set before Value, because a NumericUpDown throws when given a value
			// outside them. Font size keeps the default minimum of 0, while line spacing may go
			// down to -1000.
			fontSizeBox.Maximum = 1000;
			fontSizeBox.Value = Analysis.fontSize;
			AddLabel("Line spacing:", 12, 45);
			lineSpacingBox.SetBounds(100, 42, 60, 22);
			lineSpacingBox.Minimum = -1000;
			lineSpacingBox.Maximum = 1000;
			lineSpacingBox.Value = Analysis.lineSpacing;

			dialogueButton.SetBounds(12, 80, 456, 28);
			dialogueButton.Text = "Write the dialogue texts of the event files to a file...";
			dialogueButton.Click += (sender, e) => {
				using (var dialog = new SaveFileDialog()) {
					dialog.FileName = "dialogueOverview.txt";
					dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
					if (dialog.ShowDialog(this) != DialogResult.OK) return;
					// The path is read while the dialog still exists; the lambda that uses it runs
					// later on the worker.
					var savePath = dialog.FileName;
					Run(() => Analysis.WriteDialogueTexts(savePath));
				}
			};

			AddLabel("Language:", 12, 123);
			languageBox.SetBounds(100, 120, 100, 22);
			languageBox.DropDownStyle = ComboBoxStyle.DropDownList;
			csvFontButton.SetBounds(210, 118, 258, 28);
			csvFontButton.Text = "Sprite font from Translations.csv...";
			csvFontButton.Click += (sender, e) => {
				var chosen = (string)languageBox.SelectedItem;
				var language = chosen == AllLanguages ? null : chosen;
				var folder = ChooseFolder("Choose the folder to write the sprite font in.");
				if (folder == null) return;
				Run(() => Analysis.GenerateSpriteFontFromCSV(language, folder));
			};

			localeFontButton.SetBounds(12, 156, 456, 28);
			localeFontButton.Text = "Sprite font for a locale folder (or a Localizations folder)...";
			localeFontButton.Click += (sender, e) => {
				var folder = ChooseFolder("Choose a locale folder with default.ini and dialogueOverview.txt, or a Localizations folder of them.");
				if (folder == null) return;
				// GenerateSpriteFont reads its folder from this static field rather than from an
				// argument, so the field is set before the job starts.
				Analysis.spriteFontDirectory = folder;
				Run(Analysis.GenerateSpriteFont);
			};

			progressBar.SetBounds(12, 198, 456, 20);
			statusLabel.SetBounds(12, 226, 456, 64);

			Controls.AddRange(new Control[] { fontNameBox, fontSizeBox, lineSpacingBox, dialogueButton, languageBox, csvFontButton, localeFontButton, progressBar, statusLabel });

			progressTimer.Interval = 100;
			progressTimer.Tick += (sender, e) => ShowProgress();
			// The job arrives as the worker's argument and runs on a pool thread, so it must not
			// touch the window's controls.
			worker.DoWork += (sender, e) => ((Action)e.Argument)();
			// Raised on the window's thread, so the controls can be changed here.
			worker.RunWorkerCompleted += (sender, e) => {
				progressTimer.Stop();
				ShowProgress();
				SetButtonsEnabled(true);
				// WriteDialogueTexts reports its failures through errorMessage; the other jobs may
				// also throw, and the worker hands that exception over here.
				if (e.Error != null) statusLabel.Text = e.Error.Message;
				else statusLabel.Text = Analysis.errorMessage ?? "Done.";
			};

			LoadLanguages();
		}

		void AddLabel(string text, int x, int y) {
			var label = new Label();
			label.Text = text;
			label.SetBounds(x, y, 85, 20);
			Controls.Add(label);
		}

		void LoadLanguages() {
			languageBox.Items.Add(AllLanguages);
			// Cleared first so that a null result shows the message GetLanguages leaves, not an
			// older one.
			Analysis.errorMessage = null;
			try {
				var languages = Analysis.GetLanguages();
				// A null list shows that message and an IOException shows its own; in both cases
				// only (all) stays in the list.
				if (languages == null) statusLabel.Text = Analysis.errorMessage;
				else foreach (var language in languages) languageBox.Items.Add(language);
			}
			catch (IOException e) {
				statusLabel.Text = e.Message;
			}
			// (all) is always added first, so index 0 exists even when no language was loaded.
			languageBox.SelectedIndex = 0;
		}

		string ChooseFolder(string description) {
			using (var dialog = new FolderBrowserDialog()) {
				dialog.Description = description;
				return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
			}
		}

		/// <summary>
		/// Runs one job of Analysis away from the window's thread, with the font settings as they
		/// stand in the dialog, while the timer shows its progress.
		/// </summary>
		void Run(Action job) {
			// A second job is ignored while one is still running.
			if (worker.IsBusy) return;
			// The settings are copied before the worker starts, so the job reads the values the
			// dialog shows at that moment.
			Analysis.fontName = fontNameBox.Text;
			Analysis.fontSize = (int)fontSizeBox.Value;
			Analysis.lineSpacing = (int)lineSpacingBox.Value;
			SetButtonsEnabled(false);
			statusLabel.Text = "Working...";
			progressBar.Value = 0;
			progressTimer.Start();
			worker.RunWorkerAsync(job);
		}

		void ShowProgress() {
			// progressRatio is read as 0 to 1 and clamped to the bar's range, because a
			// ProgressBar throws on a value outside it; a ratio of 1.2 shows 100 and a negative
			// one shows 0.
			var percent = (int)(Analysis.progressRatio * 100);
			progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, percent));
		}

		void SetButtonsEnabled(bool enabled) {
			dialogueButton.Enabled = enabled;
			csvFontButton.Enabled = enabled;
			localeFontButton.Enabled = enabled;
		}
	}
}
