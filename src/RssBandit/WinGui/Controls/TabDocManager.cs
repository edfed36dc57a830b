/*
 * Hosts each Document's control in its own tab page, with the page's Tag pointing back to the
 * document and title, image and completion events wired between them. Pages are also kept in
 * arrHistory, most recently selected first, which OnSelectionChanged updates when the selection
 * changes. The isLock flag is raised around selections made in AddDocument and CtrlTabKeyMessage
 * so that those do not reorder the history. After each insert or removal, ResetTabIndex renumbers
 * the pages so that TabIndex matches position.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.Magic.Controls;
using Crownwood.Magic.Docking;
using RssBandit.WinGui;
using Dalderix;
using DocumentManager = Crownwood.Magic.Docking.DocumentManager;

namespace RssBandit.WinGui.Controls {
	/// <summary>
	/// 標籤控制項
	/// </summary>
	public class TabDocManager: Crownwood.Magic.Controls.TabControl {
		#region 宣告變數
		private Document focusedDocument = null;
		private TabPageCtrl ListTail=null;
		private Container components = null;
		private ImageList imageList= null; 
		/// <summary>
		/// Tab pages ordered most recently selected first; CtrlTabKeyMessage uses its count as the
		/// page count when wrapping.
		/// </summary>
		private System.Collections.ArrayList arrHistory = new System.Collections.ArrayList();
		private bool isLock=false;
		/// <summary>
		/// Stays -1 until the first AddDocument, so selection changes before any document is added
		/// leave the history untouched.
		/// </summary>
		private int nowTabIndex = -1;
		#endregion

		#region 宣告屬性
		public System.Windows.Forms.ImageList TabImageList {
			get {
				return imageList;
			}
			set {
				imageList = value;
			}
		}

		private DocumentManager.SplitAlignment windowAlignment;
		private CTabStrips tabstrips;

		#endregion

		#region 元件設定區
		public TabDocManager() {
			tabstrips = new CTabStrips();
			InitializeComponent();
		}
		#endregion

		#region 文檔處理設定
		/// <summary>
		/// 取得目前指向的文件
		/// </summary>
		/// <value>Document instance</value>
		public Document FocusedDocument {
			get {
				// Reads the document back from the Tag that AddDocument set on the selected page.
				focusedDocument = (Document)TabPages[this.SelectedIndex].Tag;
				return focusedDocument;
			}
			set {
				// Selects the page looked up by the document's title text.
				TabPages[value.Text].Selected = true;
				focusedDocument = value;
			}
		}

		
		/// <summary>
		/// 加入文檔
		/// <param name="doc">文檔</param>
		/// <param name="isSelected">是否指向</param>
		/// <param name="imageIndex">圖片類型</param> 
		/// </summary>
		public void AddDocument(Document doc, bool isSelected, TabImageKind imageIndex) {
			// Inserts just after the selected tab; with no selection (index -1) this is position
			// 0.
			AddDocument(doc,isSelected,this.SelectedIndex+1 ,imageIndex);
		}
		public void AddDocument(Document doc, bool isSelected , int insertTab , TabImageKind imageIndex) {
			// Raised so that the selection changes below do not reorder the history.
			isLock=true;
			Control ctrl = doc.Control;
			ctrl.Dock = DockStyle.Fill;

			TabPageCtrl tab = new TabPageCtrl(doc.Text , this.imageList , imageIndex);
			tab.Controls.Add(ctrl);    
			tab.Tag = doc;
			doc.OnTitleChanged +=new EventTitleChanged(tab.OnTitleChanged);
			doc.OnImageIndexChanged +=new EventImageIndexChanged(tab.OnImageIndexChanged);
			doc.OnDocComplete+=new EventDocuemntComplete(tab.OnDocComplete);
			// Lets the document follow its page's position when ResetTabIndex renumbers it.
			tab.TabIndexChanged +=new EventHandler(doc.TabIndexChanged);
			tab.TabIndex = insertTab;
			int nowIndex=this.SelectedIndex;
			// Insert is used only when pages already exist; the first page is added.
			if (this.TabPages.Count>0)
			{
				this.TabPages.Insert(insertTab,tab);
			}
			else
			{
				this.TabPages.Add(tab);
			}
			// Pages after the insert moved up one place, so every TabIndex is renumbered.
			ResetTabIndex();
			// From here on, selections made by the user move their tab to the front of the history.
			NowTabIndex = insertTab;
			arrHistory.Insert(0,tab);
			lock(this){
				// The new page is always selected first; if isSelected is false and a page was
				// selected before, that page is selected again, leaving the new tab in the
				// background.
				this.TabPages[insertTab].Selected = true;
				if(!isSelected && nowIndex >= 0)
					this.TabPages[nowIndex].Selected = true;
			}
			isLock=false;
		}
		private int NowTabIndex
		{
			get
			{
				return nowTabIndex;
			}
			set
			{
				nowTabIndex = value;
			}
		}
		public override void OnSelectionChanged(EventArgs e)
		{
			// Only unlocked changes after the first add move the selected page to the front;
			// Remove before Insert keeps each page in the history once.
			if (NowTabIndex >-1&& isLock==false)
			{
				arrHistory.Remove(this.TabPages[this.SelectedIndex]);
				arrHistory.Insert(0,this.TabPages[this.SelectedIndex]);
				NowTabIndex = 0;
			}
			base.OnSelectionChanged (e);
		}


		public void CtrlTabKeyMessage(bool isBack)
		{
			isLock=true;
			// Steps through pages by position, not by history order, wrapping by the history
			// count: with three tabs, forward from index 2 gives 3 % 3 = 0, and back from index 0
			// gives (3 - 1) % 3 = 2.
			if (!isBack )
			{
				TabPageCtrl tab = (TabPageCtrl)this.TabPages[++this.SelectedIndex % arrHistory.Count];
				tab.Selected = true;
			}
			else
			{
				TabPageCtrl tab = (TabPageCtrl)this.TabPages[( arrHistory.Count + --this.SelectedIndex ) % arrHistory.Count];
				tab.Selected = true;
			}
			isLock =false;
		}
		/// <summary>
		/// 移除文檔
		/// </summary>
		/// <param name="doc">文件</param>
		public void RemoveDocument(Document doc) {
			// doc.Index must equal the page's position, which ResetTabIndex keeps current after
			// every change.
			TabPageCtrl tab = (TabPageCtrl) this.TabPages[doc.Index];
			arrHistory.Remove(tab);
			tab.Dispose();
			this.TabPages.RemoveAt(doc.Index);
			doc.Dispose();
			doc =null;
			ResetTabIndex();
		}

		public void RemoveDocument(int tabIndex)
		{
			TabPageCtrl tab = (TabPageCtrl)this.TabPages[tabIndex];
			Document doc = (Document)tab.Tag;
			// The feed detail tab, recognised by its localized caption, is left open and nothing
			// is disposed.
			if ( doc.Text.Equals(  RssBandit.Resource.Manager["RES_FeedDetailDocumentTabCaption"] ) )
			{
				return;
			}

			doc.Dispose();
			doc = null;
			
			arrHistory.Remove(tab);
			tab.Dispose();
			tab =null;
			
			this.TabPages.RemoveAt(tabIndex);
			ResetTabIndex();
		}
		#endregion
		/// <summary>
		/// 重設索引
		/// </summary>
		private void ResetTabIndex() {
			// Runs after every insert or removal; each page whose TabIndex changes notifies its
			// document through the handler wired in AddDocument.
			for (int i = 0; i < TabPages.Count; ++i) {
				TabPages[i].TabIndex = i;
			}
		}

		/// <summary>
		/// 自動隱藏的標籤顏色
		/// </summary>
		/// <value>Color instance</value>
		public Color TabHighlightColor {
			set { return; }
		}
		
		/// <summary>
		/// 標籤控制項底背景色
		/// </summary>
		/// <value>Color instance</value>
		public Color TabStripBackColor {
			set { return; }
		}

		/// <summary>
		/// 啟用自已設定的標籤背景色 （預設值為false）
		/// </summary>
		/// <value>bool</value>
		public bool UseCustomTabStripBackColor {
			set { return; }
		}

		// 標籤各部分顏色
		public Color WidgetColor {
			set { return; }
		}

		/// <summary>
		/// Corresponding to the documentTabs WindowAlignment
		/// </summary>
		public DocumentManager.SplitAlignment WindowAlignment {
			get  { return windowAlignment;  }
			set { windowAlignment = value;  }
		}

		public CTabStrips TabStrips {
			get  { return tabstrips; }
			set { tabstrips = value; }
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new Container();
		}
		#endregion
	}
}
