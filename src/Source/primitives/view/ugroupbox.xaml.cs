/*
 * Hosts a caller-built StackPanel as the group box's content and binds the box to its model.
 */
using System.Windows.Controls;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for UGroupBox.xaml
	/// </summary>
	public partial class UGroupBox : UserControl {
		public UGroupBox(uGroupBoxModel model, StackPanel panel) {
			InitializeComponent();
			Box.Content = panel;
			DataContext = model;
		}
	}
}
