using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace CodeHtmler
{
	/// <summary>
	/// A named list of code elements: the highlighting rules of one programming language.
	/// </summary>
	[Serializable]
	public class Language
	{
		private string name = string.Empty;
		private ArrayList elements = new ArrayList();

		public Language()
		{
		}

		[XmlAttribute]
		public string Name
		{
			get
			{ return name; }
			set
			{ name = value; }
		}

		[XmlArrayItem(typeof(CodeElement))]
		[Editor(typeof(CodeElementCollectionEditor), typeof(UITypeEditor))]
		public ArrayList Elements
		{
			get
			{ return elements; }
			set
			{ elements = value; }
		}
	}
}
