namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Date and Time control
	/// </summary>
	public class UDateTimeModel : ParamModel {

		/// <summary>
		///		Displayed date and time
		/// </summary>
		public string Datetime => Value;
	}
}
