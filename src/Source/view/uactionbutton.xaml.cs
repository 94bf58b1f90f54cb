/*
 * Builds the action button view and sets its model as the data context for the view's bindings.
 */
using System.Windows.Controls;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for UActionButton.xaml
	/// </summary>
	public partial class UActionButton : UserControl {
		public UActionButton(UActionButtonModel model) {
			InitializeComponent();
			DataContext = model;
		}
	}
}
