// Stand-in for the commercial docking library DockingSuite: a plain container, a panel that
// shows its selected tab under a caption with a close button, and the dockable control itself.
// It does no floating, auto-hiding or tab dragging.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DockingSuite
{
	public class DockColors
	{
		public Color TabStripBackColor;
		public bool UseCustomTabStripBackColor;
	}

	public class DockHost : Control
	{
		private DockColors colors = new DockColors();
		public DockColors Colors { get { return colors; } }
	}

	public class DockPanel : Control
	{
		private DockControl selectedTab;
		private Button closeButton = new Button();
		public bool AutoHide;
		public int DockedHeight, DockedWidth;

		public DockPanel()
		{
			Dock = DockStyle.Fill;
			closeButton.Text = "x";
			closeButton.FlatStyle = FlatStyle.Flat;
			closeButton.SetBounds(0, 1, 18, 18);
			closeButton.Click += delegate { if (selectedTab != null) selectedTab.Close(); };
			Controls.Add(closeButton);
		}

		public DockControl SelectedTab
		{
			get { return selectedTab; }
			set { selectedTab = value; Invalidate(); }
		}

		public override Rectangle DisplayRectangle
		{
			get { return new Rectangle(0, 20, Width, Math.Max(0, Height - 20)); }
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			closeButton.Left = Width - 20;
			base.OnLayout(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, Width, 20);
			if (selectedTab != null)
				TextRenderer.DrawText(e.Graphics, selectedTab.Text, Font, new Point(3, 3), SystemColors.ActiveCaptionText);
		}
	}

	public class ControlClosedEventArgs : EventArgs { }

	public class DockControl : Control
	{
		public delegate void ControlClosedEventHandler(object sender, ControlClosedEventArgs e);
		public event ControlClosedEventHandler Closed;
		public Guid Guid;
		public Control PrimaryControl;
		public Image TabImage;

		public DockControl() { Dock = DockStyle.Fill; }

		/// <summary>Hides the control with the host that holds it, then raises Closed.</summary>
		public void Close()
		{
			Host().Visible = false;
			if (Closed != null)
				Closed(this, new ControlClosedEventArgs());
		}

		public void EnsureVisible(DockHost host)
		{
			host.Visible = true;
			Visible = true;
		}

		private Control Host()
		{
			Control c = this;
			while (c.Parent != null && !(c is DockHost))
				c = c.Parent;
			return c;
		}
	}
}
