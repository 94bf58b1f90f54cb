/*
 * Binds a label to its model and copies the model's Value into the label on every PropertyChanged,
 * whichever property changed, queued at background priority on the application dispatcher.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for ULabel.xaml
	/// </summary>
	public partial class ULabel : UserControl {
		public ULabel(ULabelModel model) {
			InitializeComponent();
			DataContext = model;
			model.PropertyChanged += delegate(object sender, PropertyChangedEventArgs args)
			{
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
					new System.Action(() => { Label.Content = model.Value; }));
			};

		}
	}
}
