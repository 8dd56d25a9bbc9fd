using System;
using System.Windows.Forms;

namespace Seagull.Forms
{
	/// <summary>
	/// Class for binding a control to a portion of a data row
	/// </summary>
	public class ControlBinding
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the ControlBinding class.
		/// </summary>
		/// <param name="bindingID">Identifier for the binding</param>
		/// <param name="control">Control to bind</param>
		public ControlBinding(Guid bindingID, Control control)
		{
			ID = bindingID;
			Control = control;
			// Zero is the default binding point. Only controls implementing IDataEntryMultiBinding
			// read it; single-binding controls ignore it.
			BindingPoint = 0;
		}
		/// <summary>
		/// Initializes a new instance of the ControlBinding class.
		/// </summary>
		/// <param name="bindingID">Identifier for the binding</param>
		/// <param name="control">Control to bind</param>
		/// <param name="bindingPoint">The portion of the control to bind to</param>
		public ControlBinding(Guid bindingID, Control control, int bindingPoint)
		{
			ID = bindingID;
			Control = control;
			// The value is stored unchecked and passed as-is to SetBoundValue and GetBoundValue of
			// a multi-binding control.
			BindingPoint = bindingPoint;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Variable identifier
		/// </summary>
		public Guid ID { get; set; }

		/// <summary>
		/// Bound control
		/// </summary>
		public Control Control { get; set; }

		/// <summary>
		/// Property point in a data entry control
		/// </summary>
		public int BindingPoint { get; set; }
		#endregion
	}
}
