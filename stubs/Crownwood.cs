// Stand-in for the Crownwood.Magic tab control library: a strip of page titles over the selected
// page; a click on a title selects that page. No themes, scrolling or closing buttons.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.Magic.Controls
{
	public class TabPage : Panel
	{
		internal TabControl Owner;
		private string title;
		public ImageList ImageList;
		private int imageIndex = -1;

		public string Title
		{
			get { return title; }
			set { title = value; if (Owner != null) Owner.Invalidate(); }
		}

		public int ImageIndex
		{
			get { return imageIndex; }
			set { imageIndex = value; if (Owner != null) Owner.Invalidate(); }
		}

		public bool Selected
		{
			get { return Owner != null && Owner.SelectedIndex >= 0 && Owner.TabPages[Owner.SelectedIndex] == this; }
			set { if (value && Owner != null) Owner.SelectedIndex = Owner.TabPages.IndexOf(this); }
		}
	}

	public class TabPageCollection
	{
		private ArrayList pages = new ArrayList();
		private TabControl owner;

		internal TabPageCollection(TabControl owner) { this.owner = owner; }

		public int Count { get { return pages.Count; } }
		public TabPage this[int index] { get { return (TabPage)pages[index]; } }

		public TabPage this[string title]
		{
			get
			{
				foreach (TabPage p in pages)
					if (p.Title == title) return p;
				return null;
			}
		}

		public int IndexOf(TabPage page) { return pages.IndexOf(page); }
		public void Add(TabPage page) { Insert(pages.Count, page); }

		public void Insert(int index, TabPage page)
		{
			page.Owner = owner;
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			pages.Insert(index, page);
			owner.Controls.Add(page);
			if (owner.SelectedIndex >= index && pages.Count > 1)
				owner.SetSelected(owner.SelectedIndex + 1, false);
			else if (pages.Count == 1)
				owner.SelectedIndex = 0;
			owner.Invalidate();
		}

		public void RemoveAt(int index)
		{
			TabPage page = this[index];
			pages.RemoveAt(index);
			owner.Controls.Remove(page);
			int sel = owner.SelectedIndex;
			if (sel > index || sel >= pages.Count)
				owner.SetSelected(sel - 1, sel == index);
			else if (sel == index)
				owner.SetSelected(sel, true);
			owner.Invalidate();
		}
	}

	public class TabControl : Control
	{
		private const int StripHeight = 22;
		private TabPageCollection tabPages;
		private int selectedIndex = -1;

		public TabControl()
		{
			tabPages = new TabPageCollection(this);
		}

		public override Rectangle DisplayRectangle
		{
			get { return new Rectangle(0, StripHeight, Width, Math.Max(0, Height - StripHeight)); }
		}

		public TabPageCollection TabPages { get { return tabPages; } }

		/// <summary>Values outside the pages are ignored.</summary>
		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				if (value >= 0 && value < tabPages.Count && value != selectedIndex)
					SetSelected(value, true);
			}
		}

		internal void SetSelected(int index, bool changed)
		{
			for (int i = 0; i < tabPages.Count; i++)
				tabPages[i].Visible = i == index;
			selectedIndex = index;
			Invalidate();
			if (changed && index >= 0)
				OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// This stub's method is empty, so a selection change raises no event, unlike the Crownwood
		/// TabControl, which raises SelectionChanged from it.
		/// </summary>
		public virtual void OnSelectionChanged(EventArgs e) { }

		private int TabWidth(Graphics g, TabPage p)
		{
			return TextRenderer.MeasureText(g, p.Title ?? "", Font).Width + (p.ImageList != null ? 26 : 10);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			int x = 0;
			for (int i = 0; i < tabPages.Count; i++)
			{
				TabPage p = tabPages[i];
				int w = TabWidth(e.Graphics, p);
				Rectangle r = new Rectangle(x, 0, w, StripHeight - 1);
				e.Graphics.FillRectangle(i == selectedIndex ? SystemBrushes.Window : SystemBrushes.Control, r);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
				int tx = 5;
				if (p.ImageList != null && p.ImageIndex >= 0 && p.ImageIndex < p.ImageList.Images.Count)
					e.Graphics.DrawImage(p.ImageList.Images[p.ImageIndex], x + 4, 3);
				if (p.ImageList != null) tx = 21;
				TextRenderer.DrawText(e.Graphics, p.Title, Font, new Point(x + tx, 4), ForeColor);
				x += w;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			int x = 0;
			using (Graphics g = CreateGraphics())
				for (int i = 0; i < tabPages.Count && e.Y < StripHeight; i++)
				{
					x += TabWidth(g, tabPages[i]);
					if (e.X < x) { SelectedIndex = i; break; }
				}
			base.OnMouseDown(e);
		}
	}
}

namespace Crownwood.Magic.Docking
{
	public class DocumentManager
	{
		public enum SplitAlignment { Horizontal, Vertical }
	}
}

namespace Dalderix
{
	/// <summary>Stand-in: the tab manager only creates and keeps one.</summary>
	public class CTabStrips { }
}
