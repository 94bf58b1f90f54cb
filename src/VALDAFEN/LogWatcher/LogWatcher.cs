using DataClasses;
using System.IO;

namespace VALDAFEN {
	/// <summary>
	///		FileWatcher Events object
	/// </summary>
	class LogWatcherEventArgs {

		/// <summary>
		///		File Contents
		/// </summary>
		public string Contents;

		/// <summary>
		///		Overload Constructor
		/// </summary>
		public LogWatcherEventArgs(string contents) {
			Contents = contents;
		}
	}

	/// <summary>
	///		FileSystemWatcher Extension
	/// </summary>
	class LogWatcher :FileSystemWatcher {

		/// <summary>
		///		Log StreamReader
		/// </summary>
		private readonly StreamReader _reader;

		/// <summary>
		///		Log FileStream
		/// </summary>
		private readonly FileStream _stream;

		/// <summary>
		///		Log FileName
		/// </summary>
		internal string FileName;

		/// <summary>
		///		Overload Constructor
		/// </summary>
		/// <param name="fileName">Log file name</param>
		public LogWatcher(string fileName) {
			Changed += OnChanged;
			FileName = fileName;
			// FileShare.ReadWrite lets the writing process keep the file open while it is read
			// here.
			_stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			_reader = new StreamReader(_stream);
			// Starting at the end means only text appended after construction is reported.
			_stream.Position = _stream.Length;
		} 

		public void OnChanged(object o, FileSystemEventArgs e)
		{
			// The reader keeps its position, so each event yields only the text added since the
			// last read. This runs on a thread-pool thread.
			var s = _reader.ReadToEnd();
			LogWatcherEventArgs args = new LogWatcherEventArgs(s);
			TextChanged?.Invoke(this, args);
		}

		public delegate void LogWatcherEventHandler(object sender, LogWatcherEventArgs e);

		public event LogWatcherEventHandler TextChanged;
	}
}
