using System.Collections.Generic;

namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Label control: shows the text of its value
	/// </summary>
	public class ULabelModel : ParamModel {

		/// <summary>
		///		Value -> displayed text
		/// </summary>
		public Dictionary<string, string> AnswerDictionary { get; set; }

		/// <summary>
		///		AnswerDictionary's text for the value where there is one, else the value
		/// </summary>
		public override string Value {
			get {
				string text;
				return base.Value != null && AnswerDictionary != null && AnswerDictionary.TryGetValue(base.Value, out text) ? text : base.Value;
			}
		}
	}
}
