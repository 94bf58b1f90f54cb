/*
 * Builds the toggle switch view and sets its model as the data context for its bindings.
 */
using System.Windows.Controls;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for UToggleSwitch.xaml
	/// </summary>
	public partial class UToggleSwitch : UserControl {
		public UToggleSwitch(UToggleSwitchModel model) {
			InitializeComponent();
			DataContext = model;
		}
	}
}
