namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Toggle Switch control: value "01" is on, "00" off
	/// </summary>
	public class UToggleSwitchModel : ParamModel {

		public string OnLabel { get; set; }

		public string OffLabel { get; set; }

		public bool IsOn {
			get { return Value == "01"; }
			set { Value = value ? "01" : "00"; }
		}
	}
}
