using System;
using System.Windows.Forms;

namespace Seagull.Forms
{
	/// <summary>
	/// Attribute used to describe the Element name in Xml serialization for a control
	/// </summary>
	internal class ControlElementAttribute : System.Attribute
	{
		/// <summary>
		/// Initializes a new instance of the ControlElementAttribute class.
		/// </summary>
		/// <param name="elementName">The element name</param>
		public ControlElementAttribute(string elementName)
		{
			// Stored as given; a null or empty element name is kept unchanged.
			ElementName = elementName;
		}

		/// <summary>
		/// Element name
		/// </summary>
		public string ElementName { get; set; }
	}
}
