/*
 * Checks a text box against its model's regular expression each time the box loses focus,
 * recording the outcome in the model and showing or hiding a localized error label with a matching
 * border colour.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DataClasses;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for UTextBox.xaml
	/// </summary>
	public partial class UTextBox : UserControl {
		public UTextBox(UTextBoxModel model) {
			InitializeComponent();
			DataContext = model;
			Box.LostFocus += (e, k) =>
			{
				// IsDataCorrect gets 1 for an empty box, 2 for a filter mismatch and 0 for a
				// match; an empty box is never tested against the filter.
				if (Box.Text == "")
				{
					model.IsDataCorrect = 1;
					Box.BorderBrush = new SolidColorBrush(Colors.DimGray);
					ErrorLabel.Visibility = Visibility.Hidden;
					ErrorLabel.Content = "";
					return;
				}
				// Regex.IsMatch succeeds on any matching substring, so the filter must carry its
				// own anchors to require a whole-text match.
				if (!Regex.IsMatch(Box.Text, model.FilterType))
				{
					string messagePart = AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$TextBoxMSGPart0"];
					string regexError = AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$TextBoxRegexError1"];
					Logger.Log($"{messagePart} {model.Description} {regexError}\"{model.FilterType }\"");
					model.IsDataCorrect = 2;
					Box.BorderBrush = new SolidColorBrush(Colors.Red);
					ErrorLabel.Visibility = Visibility.Visible;
					ErrorLabel.Content = new TextBlock()
					{
						Text = AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"][$"$ErrorMessage{model.ObjectId}"],
						TextWrapping = TextWrapping.Wrap

					};
				}
				else
				{
					model.IsDataCorrect = 0;
					Box.BorderBrush = new SolidColorBrush(Colors.DimGray);
					ErrorLabel.Visibility = Visibility.Hidden;
					ErrorLabel.Content = "";
				}
			};

		}
	}
}
