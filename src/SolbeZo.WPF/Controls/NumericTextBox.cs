/*
 * Keeps a text box to digits by vetoing typed text and pasted text that hold any non-digit, with
 * both paths sharing one check.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolbeZo.WPF.Controls
{
	/// <summary>
	/// A text box that takes digits only, typed or pasted.
	/// </summary>
	public class NumericTextBox : TextBox
	{
		public NumericTextBox()
		{
			DataObject.AddPastingHandler(this, OnPasting);
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			e.Handled = !IsNumeric(e.Text);
			base.OnPreviewTextInput(e);
		}

		private void OnPasting(object sender, DataObjectPastingEventArgs e)
		{
			if (!IsNumeric(e.DataObject.GetData(typeof(string)) as string))
				e.CancelCommand();
		}

		private static bool IsNumeric(string text)
		{
			// char.IsDigit accepts any Unicode decimal digit, not only 0 to 9. An empty string
			// passes, and a paste with no text data gives null, which fails.
			return text != null && text.All(char.IsDigit);
		}
	}
}
