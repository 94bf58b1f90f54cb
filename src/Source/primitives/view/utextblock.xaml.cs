/*
 * Shows a text model in an AvalonEdit editor, replacing the editor's whole text with the model's
 * Value on each PropertyChanged, queued on the application dispatcher. In log mode it loads syntax
 * highlighting from a settings file and logs any failure instead of throwing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using DataClasses;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using VALDAFEN.Primitives.model;
using FileMode = System.IO.FileMode;
using TextWrapping = System.Windows.TextWrapping;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for UTextBlock.xaml
	/// </summary>
	public partial class UTextBlock : UserControl {
		private bool _isLog;
		public bool IsLog
		{
			get { return _isLog; }
			set
			{
				_isLog = value;
				// Highlighting is loaded only when the flag turns on; setting it to false leaves
				// any highlighting already loaded in place.
				if (_isLog) SetHighlight();
			}
		}

		public UTextBlock(UTextBlokModel model, bool islogg) {
			InitializeComponent();
			DataContext = model;
			model.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args)
			{
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
					new System.Action(() =>
					{
						textEditor.Clear(); 
						textEditor.Text = model.Value;
					}));
			};
			IsLog = islogg;
		}

		private void SetHighlight()
		{
			try
			{
				// OpenOrCreate creates the file when it is missing instead of throwing, and the
				// reader prohibits DTD processing.
				var fileStream = new FileStream("settings/LogHighlighting.xshd", FileMode.OpenOrCreate);
				textEditor.SyntaxHighlighting = HighlightingLoader.Load(new XmlTextReader(fileStream) { DtdProcessing = DtdProcessing.Prohibit }, HighlightingManager.Instance);
				fileStream.Close();

			}
			catch (Exception e)
			{
				Logger.Log(this, e.Message);
			}
		}
	}
}
