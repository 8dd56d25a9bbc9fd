using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Seagull.Forms.Controls;

namespace Seagull.Forms
{
	/// <summary>
	/// Used by DataEntryForm to manage control/variable i/o mapping
	/// </summary>
	public class ControlBindingMapper
	{
		#region Private members
		/// <summary>
		/// Binding collection
		/// </summary>
		private List<ControlBinding> _bindings = new List<ControlBinding>();
		#endregion

		#region Public methods
		/// <summary>
		/// Initializes a new instance of the ControlBindingMapper class.
		/// </summary>
		public ControlBindingMapper() { }

		/// <summary>
		/// Clear all bindings
		/// </summary>
		public void Clear()
		{
			_bindings.Clear();
		}

		/// <summary>
		/// Add a binding
		/// </summary>
		/// <param name="bindingID">Binding identifier</param>
		/// <param name="control">Control to bind</param>
		public void AddBinding(Guid bindingID, Control control)
		{
			// Duplicates are not rejected, so the same control or ID can appear in several
			// bindings. Lookups below return the first match in insertion order.
			_bindings.Add(new ControlBinding(bindingID, control));
		}

		/// <summary>
		/// Add a binding and specify the property point for the control binding using the IDataEntryMultiBinding
		/// interface.
		/// </summary>
		/// <param name="bindingID">Binding identifier</param>
		/// <param name="control">Control to bind</param>
		/// <param name="bindingPoint">The property point to bind</param>
		public void AddBinding(Guid bindingID, Control control, int bindingPoint)
		{
			_bindings.Add(new ControlBinding(bindingID, control, bindingPoint));
		}

		/// <summary>
		/// Sets a single-binding control directly, with no binding lookup. A control without
		/// IDataEntrySingleBinding is silently ignored.
		/// </summary>
		public void VariableIn(Control control, string data)
		{
			IDataEntrySingleBinding dataEntryControl = control as IDataEntrySingleBinding;
			if (dataEntryControl != null)
			{
				dataEntryControl.BoundValue = data;
			}
		}

		/// <summary>
		/// Binds Variables to ControlBindings
		/// </summary>
		public void VariablesIn(DataEntryVariables variables)
		{
			// Bindings whose ID is missing from variables keep their current value. A control
			// implementing both interfaces gets the value twice: as BoundValue and at its binding
			// point.
			foreach (ControlBinding binding in _bindings)
			{
				IDataEntrySingleBinding iDataEntrySingle = binding.Control as IDataEntrySingleBinding;
				if (iDataEntrySingle != null)
				{
					if (variables.ContainsKey(binding.ID))
					{
						iDataEntrySingle.BoundValue = variables[binding.ID];
					}
				}
				IDataEntryMultiBinding iDataEntryMulti = binding.Control as IDataEntryMultiBinding;
				if (iDataEntryMulti != null)
				{
					if (variables.ContainsKey(binding.ID))
					{
						iDataEntryMulti.SetBoundValue(binding.BindingPoint, variables[binding.ID]);
					}
				}
			}
		}

		/// <summary>
		/// Binds ControlBindings to Variables.
		/// </summary>
		public void VariablesOut(DataEntryVariables variables)
		{
			// Every binding writes its variable, adding the key if it was absent. When two
			// bindings share an ID, the later one wins. For a control implementing both
			// interfaces, the multi-binding value overwrites the single one.
			foreach (ControlBinding binding in _bindings)
			{
				IDataEntrySingleBinding iDataEntrySingle = binding.Control as IDataEntrySingleBinding;
				if (iDataEntrySingle != null)
				{
					variables[binding.ID] = iDataEntrySingle.BoundValue;
				}
				IDataEntryMultiBinding iDataEntryMulti = binding.Control as IDataEntryMultiBinding;
				if (iDataEntryMulti != null)
				{
					variables[binding.ID] = iDataEntryMulti.GetBoundValue(binding.BindingPoint);
				}
			}
		}

		/// <summary>
		/// Reset Controls to Default State.
		/// </summary>
		public void ResetToDefaults()
		{
			foreach (ControlBinding binding in _bindings)
			{
				IDataEntrySingleBinding iDataEntrySingle = binding.Control as IDataEntrySingleBinding;
				if (iDataEntrySingle != null)
				{
					// Only values are cleared; the bindings stay registered. The empty string is
					// the default state for every bound control.
					iDataEntrySingle.BoundValue = "";
				}
				IDataEntryMultiBinding iDataEntryMulti = binding.Control as IDataEntryMultiBinding;
				if (iDataEntryMulti != null)
				{
					iDataEntryMulti.SetBoundValue(binding.BindingPoint, "");
				}
			}
		}

		/// <summary>
		/// Learn if control is bound
		/// </summary>
		/// <param name="control">Control object</param>
		/// <returns>True if control is bound else false.</returns>
		public bool IsControlBound(Control control)
		{
			foreach (ControlBinding binding in _bindings)
			{
				// Reference comparison on the Control instance.
				if (control == binding.Control)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Get the binding identifier (bindingID) for a control
		/// </summary>
		/// <param name="control">Control object</param>
		/// <returns>bindingID if found else Guid.Empty</returns>
		public Guid GetBindingID(Control control)
		{
			foreach (ControlBinding binding in _bindings)
			{
				if (control == binding.Control)
				{
					return binding.ID;
				}
			}
			// Guid.Empty is returned when no binding holds the control.
			return Guid.Empty;
		}
		
		/// <summary>
		///  Get the mapped Control for a control ID
		/// </summary>
		/// <param name="bindingID">binding identifier</param>
		/// <returns>Mapped control or null</returns>
		public Control GetControl(Guid bindingID)
		{
			foreach (ControlBinding binding in _bindings)
			{
				if (bindingID == binding.ID)
				{
					return binding.Control;
				}
			}
			return null;
		}
		#endregion
	}
}
