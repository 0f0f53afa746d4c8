// Stand-in for the file dialog plug-in: a console prompt. It prints the title and the start
// folder and reads one line of standard input as the chosen path; an empty line or the end of
// input cancels, and so does a path that is no existing file. It calls back before it returns.
using System;
using System.IO;

namespace PygmyMonkey.FileBrowser {
	public static class FileBrowser {
		public static void OpenFilePanel(string title, string startFolder, string[] extensions, string buttonName, Action<bool, string> onDone) {
			Console.WriteLine("[file dialog] " + title + " in " + (startFolder ?? "the last folder") + ": type a path (" + string.Join(", ", extensions ?? new string[0]) + "), or an empty line to cancel");
			string line = Console.In.ReadLine();
			bool canceled = string.IsNullOrWhiteSpace(line);
			if(!canceled && !File.Exists(line.Trim())) {
				Console.WriteLine("[file dialog] " + line.Trim() + " does not exist");
				canceled = true;
			}
			onDone(canceled, canceled ? null : line.Trim());
		}
	}
}
