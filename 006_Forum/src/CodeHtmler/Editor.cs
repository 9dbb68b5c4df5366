/*
 * Design-time editors for a property grid. The two collection editors back their lists with an
 * ArrayList and create new Language or CodeElement items. HtmlColorEditor lets a string property
 * be edited with the standard color picker. It turns the stored HTML color text into a Color
 * before opening the picker and turns the picked Color back into text afterwards, while PaintValue
 * draws the matching swatch.
 */
using System.ComponentModel.Design;
using System.ComponentModel;
using System;
using System.Collections;
using System.Drawing.Design;
using System.Drawing;


namespace CodeHtmler
{
	public class LanguageCollectionEditor : CollectionEditor
	{
		public LanguageCollectionEditor() : base(typeof(ArrayList))
		{
		}

		override protected object CreateInstance(Type itemType)
		{
			return new Language();
		}
		
		protected override Type CreateCollectionItemType()
		{
			return typeof(Language);
		}
	}

	public class CodeElementCollectionEditor : CollectionEditor
	{
		public CodeElementCollectionEditor() : base(typeof(ArrayList))
		{
		}

		override protected object CreateInstance(Type itemType)
		{
			return new CodeElement();
		}
		
		protected override Type CreateCollectionItemType()
		{
			return typeof(CodeElement);
		}
	}

	public class HtmlColorEditor : ColorEditor
	{
		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object val)
		{
			if (val != null)
			{
				// A string that does not parse opens the picker on Color.Empty, as PaintValue does.
				try
				{
					val = ColorTranslator.FromHtml(val.ToString());
				}
				catch
				{
					val = Color.Empty;
				}
			}

			object o = base.EditValue (context, provider, val);

			// The picker returns a Color, and ToHtml turns it into a known color name or a #RRGGBB
			// string, so the property keeps holding text.
			if (o is Color)
			{
				return ColorTranslator.ToHtml((Color)o);
			}

			return o;
		}

		public override void PaintValue(System.Drawing.Design.PaintValueEventArgs e) 
		{
			if (e.Value != null)
			{
				Color c = Color.Empty;
				// PaintValue accepts a Color or any value whose text parses as an HTML color; text
				// that fails to parse leaves Color.Empty, which fills transparently.
				if (e.Value is Color)
				{
					c = (Color)e.Value;
				}
				else
				{
					try
					{
						c = ColorTranslator.FromHtml(e.Value.ToString());
					}
					catch{}
				}

				using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(c))
				{
					e.Graphics.FillRectangle(brush, e.Bounds);
				}
			}
		}
	}
}
