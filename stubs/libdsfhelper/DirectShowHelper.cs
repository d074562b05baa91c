// Stand-in for libdsfhelper, the DirectShow playback helper for Windows: these machines have
// no DirectShow and no sound device. Playing a file opens it, so a missing file fails on the
// playing thread, and writes one line naming the file to standard output.
using System;
using System.IO;

namespace libdsfhelper {
	public class DirectShowHelper {
		public void PlayDirectShowFile(string path) {
			File.OpenRead(path).Dispose();
			Console.WriteLine("Played "+ path);
		}
	}
}
