namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Text Block control (device's log)
	/// </summary>
	public class UTextBlokModel : ParamModel {
	}
}
