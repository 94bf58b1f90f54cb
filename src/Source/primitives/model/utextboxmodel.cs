namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Text Box control
	/// </summary>
	public class UTextBoxModel : ParamModel {

		public bool IsEnable { get; set; }

		/// <summary>
		///		Regex the text must match
		/// </summary>
		public string FilterType { get; set; }

		public int MaxLength { get; set; }

		/// <summary>
		///		0: correct, 1: empty, 2: does not match FilterType
		/// </summary>
		public int IsDataCorrect { get; set; }
	}
}
