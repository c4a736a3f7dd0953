/*
 * A dialog panel on a "pixel80" background that owns its own Ok and Cancel buttons. The
 * constructor activates both and gives them red highlighted and blue unhighlighted text, sized to
 * their labels. Draw defers entirely to the base class.
 */
#region Using

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ValtaRa.MenuSystem
{
	public class DialogBox : GUIObject
    {
		public String Message { get; set; }

		private Button btnOk = new Button("Ok", "btnOk");
		private Button btnCancel = new Button("Cancel", "btnCancel");

		public DialogBox(String label, String name)
			: base(label, name)
		{
			BackGroundImage = AssetManager.GetImage("pixel80");

			btnOk.Active = true;
			btnOk.HasFocus = false;
			btnOk.HighlightedTextColor = Color.Red;
			btnOk.UnhighlightedTextColor = Color.Blue;
			btnOk.ResizeToText();
			btnCancel.Active = true;
			btnOk.HasFocus = true;
			btnCancel.HighlightedTextColor = Color.Red;
			btnCancel.UnhighlightedTextColor = Color.Blue;
			btnCancel.ResizeToText();
		}

		public bool Confirmed()
		{
			return false;
		}
		

		public override void Draw()
		{
			base.Draw();
		}
    }
}
