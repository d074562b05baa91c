/*
 * Moves reads and writes of WinForms control properties onto the thread that owns each control,
 * and starts audio playback on a background thread. Each accessor checks InvokeRequired and, when
 * called from another thread, calls itself again through a blocking Control.Invoke with a matching
 * private delegate, so the property access always runs on the control's thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Media;

using libdsfhelper;

namespace VoiceFlashCards
{
	public static class ThreadControl
	{

#region ogg async
		public static void PlayOggAsync(DirectShowHelper hlp, string audioPath)
		{ 
			// Each call starts a new thread and returns at once; nothing waits for or keeps track
			// of that thread.
			new System.Threading.Thread(() => hlp.PlayDirectShowFile(audioPath)).Start(); 
		} 
#endregion

#region invokes
		private delegate void SetErrorDelegate(ErrorProvider p, Control c, string s, int msToClear);
		public static void SetError(ErrorProvider p, Control c, string s, int msToClear)
		{	if (c.InvokeRequired)	c.Invoke(new SetErrorDelegate(SetError), new object[] {p, c, s, msToClear});
			else {	
					p.SetError(c,s);
					// Zero or less leaves the error shown. Otherwise a one-shot timer clears it,
					// for example after three seconds for 3000, because its tick disposes it
					// before clearing.
					if (msToClear > 0) {
						System.Windows.Forms.Timer t= new System.Windows.Forms.Timer();
						t.Interval= msToClear;
						t.Tick+= delegate { t.Dispose(); p.SetError(c, ""); };
						t.Start();
					}
			}
		} 

		private delegate void SetVisibleDelegate(Control c, bool b);
		public static void SetVisible(Control c, bool b)
		{	if (c.InvokeRequired) c.Invoke(new SetVisibleDelegate(SetVisible), new object[] {c, b});
			else                  c.Visible = b;
		} 

		private delegate void SetTextDelegate(Control c, string s);
		public static void SetText(Control c, string s)
		{	if (c.InvokeRequired) c.Invoke(new SetTextDelegate(SetText), new object[] {c, s});
			else                  c.Text = s;
		} 

		private delegate string GetTextDelegate(Control c);
		public static string GetText(Control c)
		{ if (c.InvokeRequired)
			{	object ret = c.Invoke(new GetTextDelegate(GetText), new object[] {c});
				// A null result from Invoke becomes an empty string, so callers never get null
				// here.
				if (ret != null) return ret.ToString();
				else return "";
			}
			else return c.Text;
		} 

		private delegate void SetImageDelegate(PictureBox c, Image i);
		public static void SetImage(PictureBox c, Image i)
		{	if (c.InvokeRequired) c.Invoke(new SetImageDelegate(SetImage), new object[] {c, i});
			else                  c.Image = i;
		} 

		private delegate void SetUriDelegate(WebBrowser c, Uri i);
		public static void SetUri(WebBrowser c, Uri i)
		{	if (c.InvokeRequired) c.Invoke(new SetUriDelegate(SetUri), new object[] {c, i});
			else                  c.Url = i;
		}	
#endregion

	}//class
}//ns
