namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// USSD Query control
	/// </summary>
	public class uQueryModel {

		/// <summary>
		///		ControlObject's Id
		/// </summary>
		public int ObjectId { get; set; }

		/// <summary>
		///		Displayed description
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		///		Displayed button text
		/// </summary>
		public string ButtonContext { get; set; }

		public int MaxLength { get; set; }
	}
}
