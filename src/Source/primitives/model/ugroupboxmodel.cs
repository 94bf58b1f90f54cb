namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Group Box control with a check box: value "01" is checked, "00" not
	/// </summary>
	public class uGroupBoxModel : ParamModel {

		public bool IsChecked {
			get { return Value == "01"; }
			set { Value = value ? "01" : "00"; }
		}
	}
}
