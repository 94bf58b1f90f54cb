/*
 * Shows a date-time model in a user control, keeping the Time label in step with the model and
 * letting a button stamp the current time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VALDAFEN.Primitives.model;

namespace VALDAFEN.Primitives.view {
	/// <summary>
	/// Interaction logic for UDateTime.xaml
	/// </summary>
	public partial class UDateTime : UserControl {
		public UDateTime(UDateTimeModel model) {
			InitializeComponent();
			DataContext = model;
			model.PropertyChanged += (e,k) => {
				try
				{
					// The label is set through the control's Dispatcher, so the change runs on the
					// UI thread whichever thread raised the event.
					this.Dispatcher.Invoke(
						() =>
						{
							Time.Content = model.Datetime;
						});
					
				}
				catch (Exception a)
				{
					Console.WriteLine(a);
				}
				


			};
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			Time.Content = DateTime.Now.ToString();
			((UDateTimeModel)DataContext).Value = DateTime.Now.ToString();
		}
	}
}
