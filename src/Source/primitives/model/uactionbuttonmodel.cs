namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Action Button for Command Executing control
	/// </summary>
	public class UActionButtonModel {

		/// <summary>
		///		ControlObject's Id
		/// </summary>
		public int ObjectId { get; set; }

		/// <summary>
		///		Displayed text
		/// </summary>
		public string ButtonContext { get; set; }

		/// <summary>
		///		Displayed button description
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		///		For what to activate
		/// </summary>
		public string ActionType { get; set; }

		/// <summary>
		///		Get ControlObject's Id and Action Type.
		/// </summary>
		public string Info => $"{ObjectId}:{ActionType}";
	}
}
