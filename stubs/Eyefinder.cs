// Stand-in for the commercial navigation bar TD.Eyefinder: a header with the selected pane's
// text, the selected pane below it, a button per pane and an options button with its menu.
// No pane reordering, collapsing or themes.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace TD.Eyefinder
{
	public class NavigationPane : Panel
	{
		public Image LargeImage, SmallImage;
	}

	public class NavigationBar : Control
	{
		private const int HeaderHeight = 26, ButtonHeight = 30;
		private NavigationPane selectedPane;
		private ArrayList buttons = new ArrayList();
		private Button optionsButton = new Button();
		public string AddRemoveButtonsText, FewerButtonsText, MoreButtonsText, PaneOptionsText;
		public Font HeaderFont, PaneFont;
		public int ShowPanes;
		public event EventHandler ShowNavigationPaneOptions;
		public event EventHandler SelectedPaneChanged;

		public NavigationBar()
		{
			optionsButton.Text = ">>";
			ContextMenu menu = new ContextMenu();
			menu.MenuItems.Add("");
			menu.MenuItems.Add("");
			menu.MenuItems.Add("", delegate {
				if (ShowNavigationPaneOptions != null) ShowNavigationPaneOptions(this, EventArgs.Empty);
			});
			menu.MenuItems.Add("");
			menu.Popup += delegate {
				string[] texts = { MoreButtonsText, FewerButtonsText, PaneOptionsText, AddRemoveButtonsText };
				for (int i = 0; i < texts.Length; i++) menu.MenuItems[i].Text = texts[i];
			};
			optionsButton.ContextMenu = menu;
			optionsButton.Click += delegate { menu.Show(optionsButton, new Point(0, optionsButton.Height)); };
			Controls.Add(optionsButton);
		}

		public NavigationPane SelectedPane
		{
			get { return selectedPane; }
			set
			{
				if (selectedPane == value) return;
				selectedPane = value;
				foreach (Control c in Controls)
					if (c is NavigationPane) c.Visible = c == value;
				Invalidate();
				if (SelectedPaneChanged != null) SelectedPaneChanged(this, EventArgs.Empty);
			}
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			NavigationPane pane = e.Control as NavigationPane;
			if (pane == null) return;
			pane.Visible = pane == selectedPane;
			Button b = new Button();
			b.Tag = pane;
			b.TextImageRelation = TextImageRelation.ImageBeforeText;
			b.Click += delegate { SelectedPane = pane; };
			buttons.Add(b);
			Controls.Add(b);
		}

		private int Shown { get { return Math.Min(ShowPanes, buttons.Count); } }

		public override Rectangle DisplayRectangle
		{
			get { return new Rectangle(0, HeaderHeight, Width, Math.Max(0, Height - HeaderHeight - (Shown + 1) * ButtonHeight)); }
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			int shown = Shown;
			for (int i = 0; i < buttons.Count; i++)
			{
				Button b = (Button)buttons[i];
				NavigationPane pane = (NavigationPane)b.Tag;
				b.Text = pane.Text;
				b.Image = pane.LargeImage;
				if (PaneFont != null) b.Font = PaneFont;
				b.Visible = i < shown;
				b.SetBounds(0, Height - (shown - i + 1) * ButtonHeight, Width, ButtonHeight);
			}
			optionsButton.SetBounds(Width - 40, Height - ButtonHeight, 40, ButtonHeight);
			base.OnLayout(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.FillRectangle(SystemBrushes.ControlDark, 0, 0, Width, HeaderHeight);
			if (selectedPane != null)
				TextRenderer.DrawText(e.Graphics, selectedPane.Text, HeaderFont ?? Font, new Point(4, 4), SystemColors.ControlLightLight);
		}
	}
}
