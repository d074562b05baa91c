// Stand-in for System.Speech.Recognition, the Windows shared speech recognizer that Mono lacks.
// Each line typed on the program's standard input is one utterance. Once a grammar is loaded,
// a background thread reads the lines; for each it raises SpeechDetected, then SpeechRecognized
// on every loaded grammar holding the phrase (case and surrounding blanks ignored), with the
// grammar's own phrase as the result. Events are posted to the SynchronizationContext that is
// current when the first grammar is loaded.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.Speech.Recognition {
	public class Choices {
		internal string[] phrases;

		public Choices(params string[] phrases) {
			this.phrases= phrases;
		}
	}

	public class GrammarBuilder {
		internal Choices choices;

		public GrammarBuilder(Choices choices) {
			this.choices= choices;
		}
	}

	public class Grammar {
		internal GrammarBuilder builder;
		public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

		public Grammar(GrammarBuilder builder) {
			this.builder= builder;
		}

		internal void OnSpeechRecognized(SpeechRecognizedEventArgs e) {
			if(SpeechRecognized != null)
				SpeechRecognized(this, e);
		}
	}

	public class RecognitionResult {
		public string Text { get; private set; }
		public float Confidence { get; private set; }

		internal RecognitionResult(string text, float confidence) {
			Text= text;
			Confidence= confidence;
		}
	}

	public class RecognitionEventArgs:EventArgs {
		public RecognitionResult Result { get; private set; }

		internal RecognitionEventArgs(RecognitionResult result) {
			Result= result;
		}
	}

	public class SpeechRecognizedEventArgs:RecognitionEventArgs {
		internal SpeechRecognizedEventArgs(RecognitionResult result):base(result) {
		}
	}

	public class SpeechDetectedEventArgs:EventArgs {
		public TimeSpan AudioPosition { get; private set; }

		internal SpeechDetectedEventArgs(TimeSpan audioPosition) {
			AudioPosition= audioPosition;
		}
	}

	public class SpeechRecognizer {
		private List<Grammar> grammars= new List<Grammar>();
		private AsyncOperation operation;
		private Stopwatch clock= new Stopwatch();
		public event EventHandler<SpeechDetectedEventArgs> SpeechDetected;

		public void LoadGrammar(Grammar grammar) {
			lock(grammars)
				grammars.Add(grammar);
			if(operation != null)
				return;
			operation= AsyncOperationManager.CreateOperation(null);
			TextReader input= Console.In;
			clock.Start();
			Thread listener= new Thread(() => Listen(input));
			listener.IsBackground= true;
			listener.Start();
		}

		private void Listen(TextReader input) {
			string line;
			while((line= input.ReadLine()) != null) {
				string heard= line.Trim();
				SpeechDetectedEventArgs detected= new SpeechDetectedEventArgs(clock.Elapsed);
				operation.Post(delegate {
					if(SpeechDetected != null)
						SpeechDetected(this, detected);
				}, null);
				Grammar[] loaded;
				lock(grammars)
					loaded= grammars.ToArray();
				foreach(Grammar g in loaded)
					foreach(string phrase in g.builder.choices.phrases)
						if(string.Equals(phrase.Trim(), heard, StringComparison.OrdinalIgnoreCase)) {
							// A typed phrase is matched exactly, so the recognizer is sure of it.
							SpeechRecognizedEventArgs recognized= new SpeechRecognizedEventArgs(new RecognitionResult(phrase, 1f));
							operation.Post(delegate { g.OnSpeechRecognized(recognized); }, null);
							break;
						}
			}
		}
	}
}
