using System.ComponentModel;
using DataClasses;

namespace VALDAFEN.Primitives.model {

	/// <summary>
	/// Device's object shown by a control
	/// </summary>
	public abstract class ParamModel : IParam, INotifyPropertyChanged {

		private string _value;

		/// <summary>
		///		ControlObject's Id
		/// </summary>
		public int ObjectId { get; set; }

		/// <summary>
		///		Displayed description
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		///		Device's value; a change refreshes every binding of the model
		/// </summary>
		public virtual string Value {
			get { return _value; }
			set {
				_value = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int GetObjectId() => ObjectId;

		public string GetValue() => _value;

		public void SetValue(string value) => Value = value;
	}
}
