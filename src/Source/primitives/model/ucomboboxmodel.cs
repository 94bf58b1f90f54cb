using System.Collections.Generic;

namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Combo Box control: value is a key of VariantList
	/// </summary>
	public class UComboBoxModel : ParamModel {

		/// <summary>
		///		Value -> displayed text
		/// </summary>
		public Dictionary<string, string> VariantList { get; set; }
	}
}
