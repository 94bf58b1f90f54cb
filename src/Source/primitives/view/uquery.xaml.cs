using System.Windows.Controls;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for uQuery.xaml
	/// </summary>
	public partial class uQuery : UserControl {
		public uQuery(uQueryModel model) {
			InitializeComponent();
			// The model becomes the DataContext, so the XAML bindings read from it.
			DataContext = model;
		}
	}
}
