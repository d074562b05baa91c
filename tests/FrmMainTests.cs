/*
 * Tests the flash-card main form under xUnit, with a new form for each test. The constructor
 * points Console.In at an anonymous pipe before building the form, so the speech recognizer's
 * listener thread reads the lines a test writes to the pipe's server end. Private members are
 * reached by reflection through Call and Field, and menus are clicked by item name. Modal dialogs
 * are answered from a timer set up before the click that opens them. PumpUntil runs the message
 * loop so that posted recognizer events, timers and playback output can arrive.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VoiceFlashCards.Tests {
	/// <summary>
	/// Each test drives a new frmMain, shown as Program.Main shows it, whose speech stand-in
	/// listens on a pipe of the test's own.
	/// </summary>
	public class FrmMainTests:IDisposable {
		/// <summary>
		/// Lets Field and Call reach frmMain's private fields and methods as well as its public
		/// ones.
		/// </summary>
		private const BindingFlags Any= BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// Only a random path at first: nothing is created until Stack or a test makes folders
		/// under it.
		/// </summary>
		private string root= Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// Each line the test writes to this end reaches the recognizer as one utterance.
		/// </summary>
		private AnonymousPipeServerStream voice= new AnonymousPipeServerStream(PipeDirection.Out);
		private frmMain form;

		public FrmMainTests() {
			// Set before the form exists because the recognizer captures Console.In on its first
			// LoadGrammar.
			Console.SetIn(new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, voice.ClientSafePipeHandle)));
			form= new frmMain();
			form.Show();
		}

		public void Dispose() {
			form.Dispose();
			voice.Dispose();
			// Some tests never create the folder, so it is deleted only if present.
			if(Directory.Exists(root))
				Directory.Delete(root, true);
		}

		/// <summary>Makes a card stack whose questions and answers both hold the named files.</summary>
		private string Stack(params string[] names) {
			// Both sides get the same names, so every question file has an answer file of the same
			// name.
			foreach(string side in new string[] { "questions", "answers" }) {
				Directory.CreateDirectory(Path.Combine(root, side));
				foreach(string name in names) {
					string path= Path.Combine(root, side, name);
					// The extension picks the content: a 1×1 bitmap, an empty wave file, or
					// otherwise the side's own name as text.
					if(name.EndsWith(".bmp"))
						new Bitmap(1, 1).Save(path, ImageFormat.Bmp);
					else if(name.EndsWith(".wav"))	// a 16-bit mono header with no samples
						File.WriteAllBytes(path, Convert.FromBase64String("UklGRiQAAABXQVZFZm10IBAAAAABAAEAQB8AAIA+AAACABAAZGF0YQAAAAA="));
					else
						File.WriteAllText(path, side);
				}
			}
			return root;
		}

		/// <summary>
		/// Sets the public path and invokes the private loader directly, skipping the folder
		/// dialog.
		/// </summary>
		private void LoadStack(params string[] names) {
			form.cardStackPath= Stack(names);
			Call("LoadCardStack");
		}

		private object Call(string method, params object[] args) {
			// Invoke wraps any exception in TargetInvocationException, and a misspelled name gives
			// a null MethodInfo.
			return typeof(frmMain).GetMethod(method, Any).Invoke(form, args);
		}

		private T Field<T>(string name) {
			return (T)typeof(frmMain).GetField(name, Any).GetValue(form);
		}

		private void Click(string menuItem) {
			// Searches only the first level of each top menu; an unknown name clicks nothing and
			// raises no error.
			foreach(ToolStripMenuItem menu in form.MainMenuStrip.Items)
				foreach(ToolStripItem item in menu.DropDownItems)
					if(item.Name == menuItem) {
						item.PerformClick();
						return;
					}
		}

		private string[] Names(FileInfo[] files) {
			return files.Select(f => f.Name).ToArray();
		}

		/// <summary>From a timer, hands the next dialog over the form to look, then presses its button.</summary>
		private void OnDialog(string button, Action<Form> look) {
			// A Windows Forms timer ticks inside the modal dialog's own message loop, so it can
			// press the button while Click is still blocked.
			Timer t= new Timer();
			t.Interval= 100;
			t.Tick+= delegate {
				// Any open form other than the main one is taken to be the dialog.
				Form dialog= Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
				if(dialog != null) {
					// Disposing stops the timer, so each call answers exactly one dialog.
					t.Dispose();
					look(dialog);
					dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
				}
			};
			t.Start();
		}

		/// <summary>
		/// DoEvents delivers the recognizer's posted events and timer ticks; after ten seconds the
		/// final assert fails.
		/// </summary>
		private static void PumpUntil(Func<bool> done) {
			DateTime end= DateTime.Now.AddSeconds(10);
			while(!done() && DateTime.Now < end)
				Application.DoEvents();
			Assert.True(done());
		}

		[Fact]
		public void StartShowsTheVersionAndReadyWithCardMenusDisabled() {
			Assert.Equal("Voice-Driven Flash Cards -- version: 1.0.0.0", form.Text);
			Assert.Equal("Ready", Field<Label>("lblStatus").Text);
			foreach(ToolStripItem item in Field<ToolStripMenuItem>("mnuCardControl").DropDownItems)
				Assert.False(item.Enabled);
			Assert.False(Field<ToolStripMenuItem>("scrambleDeckToolStripMenuItem").Enabled);
			Assert.True(Field<ToolStripMenuItem>("mniLoadCardStack").Enabled);
			Assert.True(Field<ToolStripMenuItem>("mniVoiceEnabled").Enabled);
			Assert.False(Field<ToolStripMenuItem>("mniVoiceEnabled").Checked);
		}

		[Fact]
		public void LoadCardStackMenuLoadsTheChosenFolderAndCancelKeepsTheDeck() {
			// The dialog opens on this path, so pressing OK loads it.
			Field<FolderBrowserDialog>("fldBrowser").SelectedPath= Stack("1.html", "2.html");
			OnDialog("OK", d => { });
			Click("mniLoadCardStack");
			Assert.Equal(root, Field<TextBox>("txtActiveCardStack").Text);
			Assert.Equal("Card stack successfully loaded.", Field<Label>("lblStatus").Text);
			Click("mniNext");
			// With Cancel, the deck and the current card stay as they were, so currQ is still 1
			// after the earlier Next.
			OnDialog("Cancel", d => { });
			Click("mniLoadCardStack");
			Assert.Equal(1, form.currQ);
		}

		[Fact]
		public void DroppingAFolderLoadsItsCardsPairedBySortedName() {
			// Sorting by name puts a.bmp first, which is why the picture box is visible
			// afterwards.
			Stack("b.html", "c.html", "a.bmp");
			Call("txtActiveCardStack_DragDrop", null, new DragEventArgs(new DataObject(DataFormats.FileDrop, new string[] { root }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None));
			Assert.Equal(root, Field<TextBox>("txtActiveCardStack").Text);
			Assert.Equal("Card stack successfully loaded.", Field<Label>("lblStatus").Text);
			Assert.Equal(new string[] { "a.bmp", "b.html", "c.html" }, Names(form.qFiles));
			Assert.Equal(Names(form.qFiles), Names(form.aFiles));
			Assert.True(form.showingQuestion);
			Assert.True(Field<PictureBox>("pbImage").Visible);
		}

		[Fact]
		public void ValidateCardStackRejectsBadStacksAndTakesEitherFolderOrder() {
			// Unwrapped so that Assert.Throws sees the real exception, whose type must match
			// exactly.
			Action<string> validate= path => {
				try {
					Call("ValidateCardStack", path);
				}
				catch(TargetInvocationException e) {
					throw e.InnerException;
				}
			};
			Assert.Throws<DirectoryNotFoundException>(() => validate(Path.Combine(root, "missing")));
			// These mixed-case names are accepted once each folder holds a file.
			Directory.CreateDirectory(Path.Combine(root, "Answers"));
			Directory.CreateDirectory(Path.Combine(root, "QUESTIONS"));
			Assert.Throws<Exception>(() => validate(root));
			File.WriteAllText(Path.Combine(root, "Answers", "1.html"), "");
			Assert.Throws<Exception>(() => validate(root));
			File.WriteAllText(Path.Combine(root, "QUESTIONS", "1.html"), "");
			validate(root);
			Directory.CreateDirectory(Path.Combine(root, "extra"));
			Assert.Throws<Exception>(() => validate(root));
			Directory.Delete(Path.Combine(root, "QUESTIONS"), true);
			Assert.Throws<Exception>(() => validate(root));
		}

		[Fact]
		public void CardControlMovesThroughTheDeckAndWraps() {
			// Sent before any stack exists, so the call must not throw on an empty deck.
			PreviewKeyDownEventArgs ctrlRight= new PreviewKeyDownEventArgs(Keys.Control | Keys.Right);
			Call("webBrowser_PreviewKeyDown", null, ctrlRight);
			LoadStack("1.html", "2.html", "3.html");
			// With three cards, Previous from 0 wraps to 2 and Next from 2 wraps back to 0.
			Click("mniPrevious");
			Assert.Equal(2, form.currQ);
			Click("mniNext");
			Assert.Equal(0, form.currQ);
			Call("webBrowser_PreviewKeyDown", null, ctrlRight);
			Assert.Equal(1, form.currQ);
			Click("mniFirst");
			Assert.Equal(0, form.currQ);
			Click("mniRandom");
			Assert.InRange(form.currQ, 0, 2);
			Assert.True(Field<WebBrowser>("webBrowser").Visible);
		}

		[Fact]
		public void ShowSidesAndReplayAudioPlayTheSideShown() {
			// Each play writes a "Played <path>" line to Console.Out, which is captured here.
			StringWriter played= new StringWriter();
			TextWriter stdout= Console.Out;
			Console.SetOut(played);
			try {
				LoadStack("1.ogg");
				Click("mniShowAnswerSide");
				Assert.False(form.showingQuestion);
				Field<Button>("btnReplayFile").PerformClick();
				Click("mniShowQuestionSide");
				Assert.True(form.showingQuestion);
				Func<string[]> lines= () => played.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				// Four plays are expected: loading shows the question, the answer side plays,
				// Replay plays the answer again, and the question side plays. That makes two lines
				// per side. Playback runs off the UI thread, so the test waits for them.
				PumpUntil(() => lines().Length == 4);
				Assert.Equal(2, lines().Count(l => l == "Played "+ Path.Combine(root, "answers", "1.ogg")));
				Assert.Equal(2, lines().Count(l => l == "Played "+ Path.Combine(root, "questions", "1.ogg")));
			}
			finally {
				Console.SetOut(stdout);
			}
		}

		[Fact]
		public void TheCardViewFollowsTheCaseSensitiveExtension() {
			LoadStack("1.bmp", "2.wav", "3.ogg", "4.html", "5.WAV");
			Control[] views= new Control[] { Field<PictureBox>("pbImage"), Field<Button>("btnReplayFile"), Field<WebBrowser>("webBrowser") };
			// Five cards in order: bmp shows the picture box, wav and ogg show the replay button,
			// and html and the uppercase .WAV show the web browser.
			foreach(int shown in new int[] { 0, 1, 1, 2, 2 }) {
				for(int i= 0; i < views.Length; i++)
					Assert.Equal(i == shown, views[i].Visible);
				Assert.Equal("Card stack successfully loaded.", Field<Label>("lblStatus").Text);
				Click("mniNext");
			}
		}

		[Fact]
		public void ScrambleDeckKeepsPairsAndGoesToTheFirstCard() {
			string[] names= new string[] { "1.html", "2.html", "3.html", "4.html", "5.html", "6.html", "7.html" };
			LoadStack(names);
			Click("mniNext");
			Click("scrambleDeckToolStripMenuItem");
			Assert.Equal(0, form.currQ);
			Assert.Equal(Names(form.qFiles), Names(form.aFiles));
			// The same names are present in some order.
			Assert.Equal(names, Names(form.qFiles).OrderBy(n => n));
		}

		[Fact]
		public void RemoveCardShowsTheNextAndKeepsTheLastCard() {
			LoadStack("a.html", "b.html", "c.html");
			Click("iveGotThatOneToolStripMenuItem");
			Assert.Equal(new string[] { "b.html", "c.html" }, Names(form.qFiles));
			Assert.Equal(Names(form.qFiles), Names(form.aFiles));
			// Removing the current card shows the one after it.
			Assert.Equal("b.html", form.qFiles[form.currQ].Name);
			Click("mniNext");
			// Removing c at index 1 leaves only b, and currQ drops to 0.
			Click("iveGotThatOneToolStripMenuItem");
			Assert.Equal(new string[] { "b.html" }, Names(form.aFiles));
			Assert.Equal(0, form.currQ);
			TextBox path= Field<TextBox>("txtActiveCardStack");
			ErrorProvider errors= Field<ErrorProvider>("errMain");
			// The last card is kept, and an error is set on the path box instead.
			Click("iveGotThatOneToolStripMenuItem");
			Assert.Single(form.qFiles);
			Assert.Equal("Error", errors.GetError(path));
			// The error clears by itself, within PumpUntil's ten seconds.
			PumpUntil(() => errors.GetError(path) == "");
			Click("iveGotThatOneToolStripMenuItem");
			// After a second refusal, clicking the path box clears the error at once.
			Call("txtActiveCardStack_Click", path, EventArgs.Empty);
			Assert.Equal("", errors.GetError(path));
		}

		[Fact]
		public void VoicePhrasesRunTheirCommandsOnlyWhenEnabled() {
			StreamWriter say= new StreamWriter(voice);
			// Flushes each line into the pipe at once, so the listener can read it.
			say.AutoFlush= true;
			StringWriter heard= new StringWriter();
			TraceListener listener= new TextWriterTraceListener(heard);
			Trace.Listeners.Add(listener);
			try {
				Click("mniVoiceEnabled");
				say.WriteLine("Show Question");
				// Waits for the trace line, since no deck is loaded and no state changes.
				PumpUntil(() => heard.ToString().Contains("Phrase: Show Question"));
				Assert.False(form.showingQuestion);
				Click("mniVoiceEnabled");
				LoadStack("1.html", "2.html", "3.html");
				// The phrase is traced, but with voice off currQ stays 0.
				say.WriteLine("Next");
				PumpUntil(() => heard.ToString().Contains("Phrase: Next"));
			}
			finally {
				Trace.Listeners.Remove(listener);
			}
			Assert.Equal(0, form.currQ);
			Click("mniVoiceEnabled");
			// Matching ignores case and surrounding blanks, so this counts as Next.
			say.WriteLine(" next ");
			PumpUntil(() => form.currQ == 1);
			say.WriteLine("Show Answer");
			PumpUntil(() => !form.showingQuestion);
			// Removing the card at index 1 of 3 leaves 2, and index 1 now shows the following
			// card.
			say.WriteLine("Remove card");
			PumpUntil(() => form.qFiles.Length == 2);
			Assert.Equal(1, form.currQ);
		}

		[Fact]
		public void VoiceCommandsBoxListsTheNinePhrases() {
			string shown= null;
			// Joins every string field of the dialog; the phrase list must be in one of them, with
			// a newline after each phrase.
			OnDialog("OK", d => shown= d.Text+ ": "+ string.Join("|", d.GetType().GetFields(Any).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(d))));
			Click("whatVoiceCommandsAreThereToolStripMenuItem");
			Assert.StartsWith("Voice Choices: ", shown);
			foreach(string phrase in new string[] { "Next", "Previous", "First", "Random", "Replay", "Show Answer", "Show Question", "Remove card", "Scramble the deck" })
				Assert.Contains(phrase+ Environment.NewLine, shown);
		}

		[Fact]
		public void ExitEndsTheProgramsMessageLoop() {
			// Counts the timer's ticks; the interval defaults to 100 ms.
			int ticks= 0;
			Timer exit= new Timer();
			// A second tick means Exit left the loop running, so the form is closed to end it.
			exit.Tick+= delegate {
				if(ticks++ == 0)
					Click("mniExit");
				else
					form.Close();
			};
			exit.Start();
			// Blocks until the message loop ends, so exactly one tick shows that Exit alone ended
			// it.
			Application.Run(form);
			exit.Dispose();
			Assert.Equal(1, ticks);
		}
	}
}
