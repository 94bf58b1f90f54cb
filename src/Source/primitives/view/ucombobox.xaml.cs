using System.Windows.Controls;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for UComboBox.xaml
	/// </summary>
	public partial class UComboBox : UserControl {
		/// <summary>
		/// The model becomes the DataContext, so the XAML bindings read from it.
		/// </summary>
		public UComboBox(UComboBoxModel model) {
			InitializeComponent();
			DataContext = model;
		}
	}
}
