/*
 * Runs a flash-card window that loads a card stack folder with a questions and an answers
 * subfolder, pairs their files by sorted position, and shows one side of the current card at a
 * time. A stack is loaded from the folder dialog or from a drop onto the path box. Loading
 * validates the folder, fills qFiles and aFiles, and jumps to the first card. Every navigation
 * method changes the shared currQ index and then calls RenderQuestion, which picks audio playback,
 * the picture box or the web browser by file extension. Menu clicks, Ctrl key shortcuts caught in
 * the browser and recognized voice phrases all lead to the same navigation methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Speech.Recognition;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using libdsfhelper;
using System.Reflection;

namespace VoiceFlashCards {
	static class Program {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// The message loop runs until the main form closes or ExitApp calls Application.Exit.
			Application.Run(new frmMain());
		}
	}

	public class frmMain:Form {
		/// <summary>
		/// Passed to ThreadControl.PlayOggAsync whenever an .ogg card is played.
		/// </summary>
		private DirectShowHelper hlp= new DirectShowHelper();
		private IContainer components;
		private FolderBrowserDialog fldBrowser;
		public string cardStackPath;
		/// <summary>
		/// Index of the current card, shared by qFiles and aFiles; the two arrays stay aligned by
		/// position, so one index picks a question and its answer.
		/// </summary>
		public int currQ;
		public FileInfo[] qFiles;
		public FileInfo[] aFiles;
		/// <summary>
		/// Reused for every .wav card; PlayAudioByPath changes its SoundLocation only when the path
		/// differs.
		/// </summary>
		private SoundPlayer player= new SoundPlayer();
		private Random r= new Random();
		private SpeechRecognizer voiceReco= new SpeechRecognizer();

		/// <summary>
		/// The same list builds the speech grammar and the help message; a phrase has an effect
		/// only if it matches a case label in Grammar_SpeechRecognized exactly.
		/// </summary>
		private string[] voiceChoices= new string[] { 
			"Next",
			"Previous",
			"First",
			"Random",
			"Replay",
			"Show Answer",
			"Show Question",
			"Remove card",
			"Scramble the deck"
		};
		private Grammar grmChoices;
		private ToolStripMenuItem mniExit;
		private ToolStripMenuItem mniFirst;
		private ToolStripMenuItem mniLoadCardStack;
		private ToolStripMenuItem mniNext;
		private ToolStripMenuItem mniPrevious;
		private ToolStripMenuItem mniRandom;
		private ToolStripMenuItem mniShowAnswerSide;
		private ToolStripMenuItem mniShowQuestionSide;
		private ToolStripMenuItem mniVoiceEnabled;
		private ToolStripMenuItem mnuCardControl;
		private ToolStripMenuItem mnuFile;
		private MenuStrip mnuMain;
		/// <summary>
		/// Tells replay and the status text which side of the card is current; RenderQuestion and
		/// RenderAnswer set it.
		/// </summary>
		public bool showingQuestion= false;
		private ToolStripMenuItem voiceControlToolStripMenuItem;
		private TextBox txtActiveCardStack;
		private Label lblStatus;
		private Button btnReplayFile;
		private PictureBox pbImage;
		private ToolStripMenuItem scrambleDeckToolStripMenuItem;
		private ToolStripMenuItem iveGotThatOneToolStripMenuItem;
		private ErrorProvider errMain;
		private ToolStripMenuItem whatVoiceCommandsAreThereToolStripMenuItem;
		private WebBrowser webBrowser;
		
		public frmMain() {
			InitializeComponent();
		}

		private void CardStackMoveNext() {
			// Wraps past the end, for example with 5 cards index 4 becomes (4+1) % 5 = 0.
			currQ= (currQ+1) % qFiles.Length;
			RenderQuestion();
		}
		private void CardStackMovePrev() {
			// In C# the remainder keeps the sign, so from index 0 with 5 cards this gives -1,
			// which the next line turns into 4.
			currQ= (currQ-1) % qFiles.Length;
			if(currQ== -1)
				currQ= qFiles.Length-1;
			RenderQuestion();
		}
		private void CardStackMoveRandom() {
			// The upper bound is exclusive, so any index from 0 to Length-1 can come up, including
			// the current card again.
			currQ= r.Next(0, qFiles.Length);
			RenderQuestion();
		}
		private void CardStackMoveToFirst() {
			currQ=0;
			RenderQuestion();
		}
		/// <summary>
		/// Switches the card commands on only once a stack is loaded; Load, Exit and the voice
		/// items are left as they are.
		/// </summary>
		private void ChangeFormState(bool cardStackLoaded) {
			mniFirst.Enabled= cardStackLoaded;
			mniNext.Enabled= cardStackLoaded;
			mniPrevious.Enabled= cardStackLoaded;
			mniRandom.Enabled= cardStackLoaded;
			mniShowAnswerSide.Enabled= cardStackLoaded;
			mniShowQuestionSide.Enabled= cardStackLoaded;
			iveGotThatOneToolStripMenuItem.Enabled= cardStackLoaded;
			scrambleDeckToolStripMenuItem.Enabled= cardStackLoaded;
		}
		private void checkKeysPressed(object sender, KeyPressEventArgs e) {

		}
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		private void ExitApp() {
			Application.Exit();
		}
		private void frmMain_Loading(object sender, EventArgs e) {
			// The version comes from the file version of the running assembly.
			Text+= " -- version: "+ FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			ChangeFormState(false);
			lblStatus.Text= "Ready";
			cardStackPath= "";
			// The grammar accepts exactly the phrases in voiceChoices and nothing else.
			Choices choices= new Choices(voiceChoices);
			grmChoices= new Grammar(new GrammarBuilder(choices));
			grmChoices.SpeechRecognized += new EventHandler<SpeechRecognizedEventArgs>(Grammar_SpeechRecognized);
			// If attaching the handler or loading the grammar throws, voice control is greyed out
			// in the menu instead of stopping the form from loading.
			try {
				voiceReco.SpeechDetected += new EventHandler<SpeechDetectedEventArgs>(voiceReco_SpeechDetected);
				voiceReco.LoadGrammar(grmChoices);
			}
			catch {
				string msg= "Note: You need to install the speech libraries from MSDN to enable voice-driven capabilities.";
				Trace.WriteLine(msg);
				mniVoiceEnabled.Enabled= false;
			}
			// Voice starts switched off, so recognized phrases are ignored until the user checks
			// Enabled?.
			mniVoiceEnabled.Checked= false;
		}		
		/// <summary>
		/// Recognition events keep arriving while voice is switched off. The Enabled? check item
		/// acts as the gate, so the grammar stays loaded. Like the card menus, no command runs
		/// before a card stack is loaded.
		/// </summary>
		private void Grammar_SpeechRecognized(object sender, RecognitionEventArgs e) {
			Trace.WriteLine("Confidence: "+ e.Result.Confidence+ " Phrase: "+ e.Result.Text);
			if(!mniVoiceEnabled.Checked || qFiles == null)
				return;
			// Replay, remove and scramble go through their click handlers with null arguments,
			// which those handlers do not read.
			switch(e.Result.Text) {
				case "Previous":
					CardStackMovePrev();
					break;
				case "Next":
					CardStackMoveNext();
					break;
				case "First":
					CardStackMoveToFirst();
					break;
				case "Random":
					CardStackMoveRandom();
					break;
				case "Replay":
					btnReplayFile_Click(null, null);
					break;
				case "Show Question":
					RenderQuestion();
					break;
				case "Show Answer":
					RenderAnswer();
					break;
				case "Remove card":
					iveGotThatOneToolStripMenuItem_Click(null, null);
					break;
				case "Scramble the deck":
					scrambleDeckToolStripMenuItem_Click(null, null);
					break;
			}
		}
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.mnuMain = new System.Windows.Forms.MenuStrip();
			this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.mniLoadCardStack = new System.Windows.Forms.ToolStripMenuItem();
			this.scrambleDeckToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mniExit = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuCardControl = new System.Windows.Forms.ToolStripMenuItem();
			this.mniNext = new System.Windows.Forms.ToolStripMenuItem();
			this.mniPrevious = new System.Windows.Forms.ToolStripMenuItem();
			this.mniRandom = new System.Windows.Forms.ToolStripMenuItem();
			this.mniFirst = new System.Windows.Forms.ToolStripMenuItem();
			this.mniShowAnswerSide = new System.Windows.Forms.ToolStripMenuItem();
			this.mniShowQuestionSide = new System.Windows.Forms.ToolStripMenuItem();
			this.iveGotThatOneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.voiceControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mniVoiceEnabled = new System.Windows.Forms.ToolStripMenuItem();
			this.webBrowser = new System.Windows.Forms.WebBrowser();
			this.fldBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.txtActiveCardStack = new System.Windows.Forms.TextBox();
			this.lblStatus = new System.Windows.Forms.Label();
			this.btnReplayFile = new System.Windows.Forms.Button();
			this.pbImage = new System.Windows.Forms.PictureBox();
			this.errMain = new System.Windows.Forms.ErrorProvider(this.components);
			this.whatVoiceCommandsAreThereToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbImage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errMain)).BeginInit();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuCardControl,
            this.voiceControlToolStripMenuItem});
			this.mnuMain.Location = new System.Drawing.Point(0, 0);
			this.mnuMain.Name = "mnuMain";
			this.mnuMain.Size = new System.Drawing.Size(435, 24);
			this.mnuMain.TabIndex = 0;
			this.mnuMain.Text = "menuStrip1";
			this.mnuMain.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.checkKeysPressed);
			// 
			// mnuFile
			// 
			this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniLoadCardStack,
            this.scrambleDeckToolStripMenuItem,
            this.mniExit});
			this.mnuFile.Name = "mnuFile";
			this.mnuFile.Size = new System.Drawing.Size(35, 20);
			this.mnuFile.Text = "&File";
			// 
			// mniLoadCardStack
			// 
			this.mniLoadCardStack.Name = "mniLoadCardStack";
			this.mniLoadCardStack.Size = new System.Drawing.Size(192, 22);
			this.mniLoadCardStack.Text = "&Load Card Stack";
			this.mniLoadCardStack.Click += new System.EventHandler(this.mniLoadCardStack_Click);
			// 
			// scrambleDeckToolStripMenuItem
			// 
			this.scrambleDeckToolStripMenuItem.Name = "scrambleDeckToolStripMenuItem";
			this.scrambleDeckToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.scrambleDeckToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
			this.scrambleDeckToolStripMenuItem.Text = "&Scramble Deck";
			this.scrambleDeckToolStripMenuItem.Click += new System.EventHandler(this.scrambleDeckToolStripMenuItem_Click);
			// 
			// mniExit
			// 
			this.mniExit.Name = "mniExit";
			this.mniExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
			this.mniExit.Size = new System.Drawing.Size(192, 22);
			this.mniExit.Text = "E&xit";
			this.mniExit.Click += new System.EventHandler(this.mniExit_Click);
			// 
			// mnuCardControl
			// 
			this.mnuCardControl.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniNext,
            this.mniPrevious,
            this.mniRandom,
            this.mniFirst,
            this.mniShowAnswerSide,
            this.mniShowQuestionSide,
            this.iveGotThatOneToolStripMenuItem});
			this.mnuCardControl.Name = "mnuCardControl";
			this.mnuCardControl.Size = new System.Drawing.Size(80, 20);
			this.mnuCardControl.Text = "&Card Control";
			// 
			// mniNext
			// 
			this.mniNext.Name = "mniNext";
			this.mniNext.ShortcutKeyDisplayString = "";
			this.mniNext.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Right)));
			this.mniNext.Size = new System.Drawing.Size(232, 22);
			this.mniNext.Text = "&Next";
			this.mniNext.Click += new System.EventHandler(this.mniNext_Click);
			// 
			// mniPrevious
			// 
			this.mniPrevious.Name = "mniPrevious";
			this.mniPrevious.ShortcutKeyDisplayString = "";
			this.mniPrevious.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Left)));
			this.mniPrevious.Size = new System.Drawing.Size(232, 22);
			this.mniPrevious.Text = "&Previous";
			this.mniPrevious.Click += new System.EventHandler(this.mniPrevious_Click);
			// 
			// mniRandom
			// 
			this.mniRandom.Name = "mniRandom";
			this.mniRandom.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
			this.mniRandom.Size = new System.Drawing.Size(232, 22);
			this.mniRandom.Text = "&Random";
			this.mniRandom.Click += new System.EventHandler(this.mniRandom_Click);
			// 
			// mniFirst
			// 
			this.mniFirst.Name = "mniFirst";
			this.mniFirst.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
			this.mniFirst.Size = new System.Drawing.Size(232, 22);
			this.mniFirst.Text = "&First";
			this.mniFirst.Click += new System.EventHandler(this.mniFirst_Click);
			// 
			// mniShowAnswerSide
			// 
			this.mniShowAnswerSide.Name = "mniShowAnswerSide";
			this.mniShowAnswerSide.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Down)));
			this.mniShowAnswerSide.Size = new System.Drawing.Size(232, 22);
			this.mniShowAnswerSide.Text = "Show &Answer Side";
			this.mniShowAnswerSide.Click += new System.EventHandler(this.mniShowAnswerSide_Click);
			// 
			// mniShowQuestionSide
			// 
			this.mniShowQuestionSide.Name = "mniShowQuestionSide";
			this.mniShowQuestionSide.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Up)));
			this.mniShowQuestionSide.Size = new System.Drawing.Size(232, 22);
			this.mniShowQuestionSide.Text = "Show &Question Side";
			this.mniShowQuestionSide.Click += new System.EventHandler(this.mniShowQuestionSide_Click);
			// 
			// iveGotThatOneToolStripMenuItem
			// 
			this.iveGotThatOneToolStripMenuItem.Name = "iveGotThatOneToolStripMenuItem";
			this.iveGotThatOneToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.G)));
			this.iveGotThatOneToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
			this.iveGotThatOneToolStripMenuItem.Text = "Remove card";
			this.iveGotThatOneToolStripMenuItem.Click += new System.EventHandler(this.iveGotThatOneToolStripMenuItem_Click);
			// 
			// voiceControlToolStripMenuItem
			// 
			this.voiceControlToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniVoiceEnabled,
            this.whatVoiceCommandsAreThereToolStripMenuItem});
			this.voiceControlToolStripMenuItem.Name = "voiceControlToolStripMenuItem";
			this.voiceControlToolStripMenuItem.Size = new System.Drawing.Size(82, 20);
			this.voiceControlToolStripMenuItem.Text = "&Voice Control";
			// 
			// mniVoiceEnabled
			// 
			this.mniVoiceEnabled.CheckOnClick = true;
			this.mniVoiceEnabled.Name = "mniVoiceEnabled";
			this.mniVoiceEnabled.Size = new System.Drawing.Size(128, 22);
			this.mniVoiceEnabled.Text = "&Enabled?";
			// 
			// webBrowser
			// 
			this.webBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.webBrowser.Location = new System.Drawing.Point(0, 24);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.Size = new System.Drawing.Size(435, 215);
			this.webBrowser.TabIndex = 2;
			this.webBrowser.WebBrowserShortcutsEnabled = false;
			this.webBrowser.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.webBrowser_PreviewKeyDown);
			// 
			// txtActiveCardStack
			// 
			this.txtActiveCardStack.AllowDrop = true;
			this.txtActiveCardStack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtActiveCardStack.Location = new System.Drawing.Point(0, 245);
			this.txtActiveCardStack.Name = "txtActiveCardStack";
			this.txtActiveCardStack.ReadOnly = true;
			this.txtActiveCardStack.Size = new System.Drawing.Size(413, 20);
			this.txtActiveCardStack.TabIndex = 3;
			this.txtActiveCardStack.Click += new System.EventHandler(this.txtActiveCardStack_Click);
			this.txtActiveCardStack.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtActiveCardStack_DragDrop);
			this.txtActiveCardStack.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtActiveCardStack_DragEnter);
			// 
			// lblStatus
			// 
			this.lblStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.lblStatus.AutoSize = true;
			this.lblStatus.Location = new System.Drawing.Point(0, 272);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(10, 13);
			this.lblStatus.TabIndex = 4;
			this.lblStatus.Text = ".";
			// 
			// btnReplayFile
			// 
			this.btnReplayFile.Location = new System.Drawing.Point(12, 27);
			this.btnReplayFile.Name = "btnReplayFile";
			this.btnReplayFile.Size = new System.Drawing.Size(94, 23);
			this.btnReplayFile.TabIndex = 5;
			this.btnReplayFile.Text = "R&eplay Audio";
			this.btnReplayFile.UseVisualStyleBackColor = true;
			this.btnReplayFile.Visible = false;
			this.btnReplayFile.Click += new System.EventHandler(this.btnReplayFile_Click);
			// 
			// pbImage
			// 
			this.pbImage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pbImage.Location = new System.Drawing.Point(12, 27);
			this.pbImage.Name = "pbImage";
			this.pbImage.Size = new System.Drawing.Size(411, 212);
			this.pbImage.TabIndex = 6;
			this.pbImage.TabStop = false;
			this.pbImage.Visible = false;
			// 
			// errMain
			// 
			this.errMain.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
			this.errMain.ContainerControl = this;
			// 
			// whatVoiceCommandsAreThereToolStripMenuItem
			// 
			this.whatVoiceCommandsAreThereToolStripMenuItem.Name = "whatVoiceCommandsAreThereToolStripMenuItem";
			this.whatVoiceCommandsAreThereToolStripMenuItem.Size = new System.Drawing.Size(245, 22);
			this.whatVoiceCommandsAreThereToolStripMenuItem.Text = "What voice commands are there?";
			this.whatVoiceCommandsAreThereToolStripMenuItem.Click += new System.EventHandler(this.whatVoiceCommandsAreThereToolStripMenuItem_Click);
			// 
			// frmMain
			// 
			this.ClientSize = new System.Drawing.Size(435, 290);
			this.Controls.Add(this.webBrowser);
			this.Controls.Add(this.pbImage);
			this.Controls.Add(this.btnReplayFile);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.txtActiveCardStack);
			this.Controls.Add(this.mnuMain);
			this.MainMenuStrip = this.mnuMain;
			this.Name = "frmMain";
			this.Text = "Voice-Driven Flash Cards";
			this.Load += new System.EventHandler(this.frmMain_Loading);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.checkKeysPressed);
			this.mnuMain.ResumeLayout(false);
			this.mnuMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbImage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errMain)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		/// <summary>
		/// An empty path returns without loading. An exception is shown in a message box. If
		/// validation fails, qFiles and aFiles keep their old contents, although the path box
		/// already shows the new path.
		/// </summary>
		private void LoadCardStack() {
			try {
				if(cardStackPath.Length == 0)
					return;
				txtActiveCardStack.Text= cardStackPath;
				ValidateCardStack(cardStackPath);
				// Cards pair by position after sorting, so questions a.html and b.html with
				// answers a.wav and b.wav give the pairs (a, a) and (b, b).
				qFiles= new DirectoryInfo(cardStackPath+ Path.DirectorySeparatorChar+ "questions").GetFiles();
				Array.Sort(qFiles, delegate(FileInfo a, FileInfo b) {
					return a.Name.CompareTo(b.Name);
				});
				aFiles= new DirectoryInfo(cardStackPath+ Path.DirectorySeparatorChar+ "answers").GetFiles();
				Array.Sort(aFiles, delegate(FileInfo a, FileInfo b) {
					return a.Name.CompareTo(b.Name);
				});
				CardStackMoveToFirst();
				// Card commands are enabled only after the first card has rendered without
				// throwing.
				ChangeFormState(true);
				lblStatus.Text= "Card stack successfully loaded.";
				this.Focus();
			}
			catch(Exception exc) {
				MessageBox.Show(exc.ToString(), "Error while loading card stack");
			}
		}
		private void mniExit_Click(object sender, EventArgs e) {
			ExitApp();
		}
		private void mniFirst_Click(object sender, EventArgs e) {
			CardStackMoveToFirst();
		}
		private void mniLoadCardStack_Click(object sender, EventArgs e) {
			// SelectedPath keeps the last folder chosen, so Cancel must not reload it.
			if(fldBrowser.ShowDialog() != DialogResult.OK)
				return;
			cardStackPath= fldBrowser.SelectedPath;
			LoadCardStack();
		}
		private void mniNext_Click(object sender, EventArgs e) {
			CardStackMoveNext();
		}
		private void mniPrevious_Click(object sender, EventArgs e) {
			CardStackMovePrev();
		}
		private void mniRandom_Click(object sender, EventArgs e) {
			CardStackMoveRandom();
		}
		private void mniShowAnswerSide_Click(object sender, EventArgs e) {
			RenderAnswer();
		}
		private void mniShowQuestionSide_Click(object sender, EventArgs e) {
			RenderQuestion();
		}
		private void RenderAnswer() {
			showingQuestion= false;
			RenderFlashCardObject(aFiles[currQ].FullName);
		}
		private void RenderQuestion() {
			showingQuestion= true;
			RenderFlashCardObject(qFiles[currQ].FullName);
		}
		/// <summary>
		/// .ogg and .wav show the replay button and play the file, .bmp goes to the picture box,
		/// and anything else opens in the browser as a file URI. The extension checks are
		/// case-sensitive, so notes.WAV is shown in the browser.
		/// </summary>
		private void RenderFlashCardObject(string fullFileName) {
			if(IsAudioFile(fullFileName)) {
				ThreadControl.SetVisible(webBrowser, false);
				ThreadControl.SetVisible(pbImage, false);
				ThreadControl.SetVisible(btnReplayFile, true);
				ReplayAudioFile(fullFileName);
			}
			else if(IsImageFile(fullFileName)) {
				ThreadControl.SetVisible(webBrowser, false);
				ThreadControl.SetVisible(pbImage, true);
				ThreadControl.SetVisible(btnReplayFile, false);
				// Image.FromFile keeps the file open for as long as the image lives, so the last
				// image is disposed once the new one replaces it.
				Image last= pbImage.Image;
				ThreadControl.SetImage(pbImage, Image.FromFile(fullFileName));
				if(last != null)
					last.Dispose();
			}
			else {
				ThreadControl.SetVisible(webBrowser, true);
				ThreadControl.SetVisible(pbImage, false);
				ThreadControl.SetVisible(btnReplayFile, false);
				ThreadControl.SetUri(webBrowser, new Uri(fullFileName));
			}
		}

		private bool IsImageFile(string fullFileName) {
			return fullFileName.EndsWith(".bmp");
		}

		private bool IsAudioFile(string fullFileName) {
			return fullFileName.EndsWith(".ogg") ||
				fullFileName.EndsWith(".wav");
		}

		/// <summary>
		/// Requires the folder to exist and to hold exactly two subfolders named questions and
		/// answers, in either order and any letter case, each with at least one file.
		/// </summary>
		private void ValidateCardStack(string path) {
			if(!new DirectoryInfo(path).Exists)
				throw new DirectoryNotFoundException("Could not find specified card stack folder.");
			DirectoryInfo[] dirs= new DirectoryInfo(path).GetDirectories();
			if(dirs.Length != 2)
				throw new Exception("Card stack should only contain 2 folders: \"questions\" and \"answers\".");
			// The outer test is true whenever the order is not questions then answers; the inner
			// test then accepts the reverse order.
			if(dirs[0].Name.ToLower().CompareTo("questions")!=0 ||
				dirs[1].Name.ToLower().CompareTo("answers")!=0) {
				if(dirs[1].Name.ToLower().CompareTo("questions")!=0 ||
					dirs[0].Name.ToLower().CompareTo("answers")!=0) {
					throw new Exception("Card stack should only contain 2 folders: \"questions\" and \"answers\".");
				}
			}
			// Both folders must be non-empty, so it does not matter which of the two is dirs[0].
			FileInfo[] q= dirs[0].GetFiles();
			FileInfo[] a= dirs[1].GetFiles();
			if(q.Length <= 0 || a.Length <= 0)
				throw new Exception("The \"questions\" and \"answers\" folders should contain html files that correspond by name (but optionally by extension).");
		}

		private void voiceReco_SpeechDetected(object sender, SpeechDetectedEventArgs e) {
			Trace.WriteLine("speech detected "+ e.AudioPosition);
		}

		private void txtActiveCardStack_DragEnter(object sender, DragEventArgs e) {
			if(e.Data.GetDataPresent(DataFormats.FileDrop,false))
				e.Effect= DragDropEffects.All;
		}

		/// <summary>
		/// Only a drop of exactly one item replaces the path. With several items, LoadCardStack
		/// reloads the path already set, or returns at once if that path is still empty.
		/// </summary>
		private void txtActiveCardStack_DragDrop(object sender, DragEventArgs e) {
			try {
				string[] d= (string[])e.Data.GetData(DataFormats.FileDrop);
				if(d.Length == 1) {
					txtActiveCardStack.Text= d[0];
					this.cardStackPath= d[0];
				}
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message);
			}
			LoadCardStack();
		}

		/// <summary>
		/// Replays the side being shown. If that side is not .ogg or .wav, PlayAudioByPath returns
		/// false and the error box appears, for example when Replay is spoken on an html card.
		/// </summary>
		private void btnReplayFile_Click(object sender, EventArgs e) {
			if(showingQuestion)
				ReplayAudioFile(qFiles[currQ].FullName);
			else
				ReplayAudioFile(aFiles[currQ].FullName);
		}

		/// <summary>
		/// The status label shows which side is playing and gets its old text back as soon as
		/// PlayAudioByPath returns; the DoEvents calls let the label repaint around that call.
		/// </summary>
		private void ReplayAudioFile(string fullFileName) {
			string stat= ThreadControl.GetText(lblStatus);
			if(showingQuestion)
				ThreadControl.SetText(lblStatus, "Playing Question...");
			else
				ThreadControl.SetText(lblStatus, "Playing Answer...");
			Application.DoEvents();
			bool b= PlayAudioByPath(fullFileName);
			ThreadControl.SetText(lblStatus, stat);
			Application.DoEvents();
			if(!b)
				MessageBox.Show("Failed to play/find a supported audio file (ogg, wav).", "Oops", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Returns true when the extension is .ogg or .wav and playback has been started, and false
		/// for any other extension.
		/// </summary>
		private bool PlayAudioByPath(string audioPath) {
			if(audioPath.EndsWith(".ogg")) {
				ThreadControl.PlayOggAsync(hlp, audioPath);
				return true;
			}
			else if(audioPath.EndsWith(".wav")) {
				if(player.SoundLocation != audioPath)
					player.SoundLocation= audioPath;
				player.Play();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Swaps random pairs of positions, moving each question together with its answer so the
		/// pairs stay aligned. Each of the Length rounds reduces two random bytes modulo the card
		/// count: with 3 cards, bytes 7 and 5 give positions 1 and 2, which trade places, while
		/// equal positions are skipped. The deck then restarts at the first card.
		/// </summary>
		private void scrambleDeckToolStripMenuItem_Click(object sender, EventArgs e) {
			int l= qFiles.Length;
			Random r= new Random((int)(DateTime.UtcNow.Ticks % 6353));
			byte[] c1= new byte[qFiles.Length];
			byte[] c2= new byte[qFiles.Length];
			r.NextBytes(c1);
			r.NextBytes(c2);
			for(int i=0; i<c1.Length; i++) {
				int a= c1[i] % l;
				int b= c2[i] % l;
				if(a != b) {
					FileInfo fi= qFiles[a];
					FileInfo fa= aFiles[a];
					qFiles[a]= qFiles[b];
					aFiles[a]= aFiles[b];
					qFiles[b]= fi;
					aFiles[b]= fa;
				}
			}
			CardStackMoveToFirst();
		}

		private void iveGotThatOneToolStripMenuItem_Click(object sender, EventArgs e) {
			RemoveCurrent();
		}

		private void RemoveCurrent() {
			// Removal changes only the arrays in memory, never the files on disk, and is refused
			// when one card is left. The refusal is flagged on the path box through errMain, and a
			// click on that box clears it.
			if(qFiles.Length > 1) {
				FileInfo fq= qFiles[currQ];
				FileInfo fa= aFiles[currQ];
				// Once the list shrinks, the card after the removed one shifts down to currQ, and
				// the modulo below wraps the index to zero when the last card was removed.
				List<FileInfo> qfiles= new List<FileInfo>(qFiles.Length);
				qfiles.AddRange(qFiles);
				qfiles.Remove(fq);
				qFiles= qfiles.ToArray();
				List<FileInfo> afiles= new List<FileInfo>(aFiles.Length);
				afiles.AddRange(aFiles);
				afiles.Remove(fa);
				aFiles= afiles.ToArray();
				currQ %= qFiles.Length;
				RenderQuestion();
				return;
			}
			ThreadControl.SetError(errMain, txtActiveCardStack, "Error", 1000);
		}
		private void txtActiveCardStack_Click(object sender, EventArgs e) {
			errMain.Clear();
		}

		/// <summary>
		/// Arrow keys and Ctrl shortcuts are handled here because the web browser control would
		/// otherwise take them before the menu does. Like the disabled menu items, they do nothing
		/// before a card stack is loaded.
		/// </summary>
		private void webBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
			// With no stack loaded, qFiles is null and the keys are ignored.
			if(e.Control && qFiles != null)
				switch(e.KeyCode) {
					case Keys.Left: mniPrevious_Click(sender, e); break;
					case Keys.Right: mniNext_Click(sender, e); break;
					case Keys.Down: mniShowAnswerSide_Click(sender, e); break;
					case Keys.Up: mniShowQuestionSide_Click(sender, e); break;
					case Keys.F: mniFirst_Click(sender, e); break;
					case Keys.R: mniRandom_Click(sender, e); break;
					case Keys.S: scrambleDeckToolStripMenuItem_Click(sender, e); break;
					case Keys.G: iveGotThatOneToolStripMenuItem_Click(sender, e); break;
					default: break;
				}
		}

		/// <summary>
		/// Lists the voice phrases one per line, taken directly from voiceChoices.
		/// </summary>
		private void whatVoiceCommandsAreThereToolStripMenuItem_Click(object sender, EventArgs e) {
			StringBuilder commands = new StringBuilder();
			foreach (string s in voiceChoices) {
				commands.Append(s);
				commands.Append(Environment.NewLine);
			}
			MessageBox.Show(commands.ToString(), "Voice Choices", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}
	}
}
