/*
 * Builds the left-docked panel of the main window. It holds a navigation bar with two panes, one
 * for the feeds tree and one for the bookmarks tree, and handles the feeds tree's clicks, label
 * edits and drag/drop. The constructor's order matters: InitBarSetting creates the bar and trees
 * that InitializeComponent then places into the dock control, and InitContextMenus runs last
 * because it needs the owner's mediator and the panes. Renames and moves of feeds and categories
 * are written through to the owner's FeedHandler (feed title or category, the Categories list),
 * and FeedlistModified is set on the owner. Drag state lives in CurrentDragNode and
 * CurrentDragHighlightNode; the highlight setter repaints nodes and raises the expand-timer
 * events. Most other outcomes go back to the application through events, and the smart-folder and
 * discovered-feeds nodes are kept in fields for reuse.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;
using DockingSuite;

using RssBandit.WinGui.Utility;
using RssBandit.WinGui.Forms;
using RssBandit.WinGui.Interfaces;
using RssBandit.WinGui.Menus;

using RssComponents;
using RssBandit;


using TD.Eyefinder;

namespace RssBandit.WinGui.Controls
{
	/// <summary>
	/// Summary description for DockHostLeft.
	/// </summary>
	public class DockHostLeft : DockHost
	{
		/// <summary>
		/// Signature for StyleDockChanged; the only place this class raises it passes false, from
		/// the dock control's Closed handler.
		/// </summary>
		public delegate void EventStyleDockChanged(bool isView);

		public event EventStyleDockChanged StyleDockChanged;
		/// <summary>
		/// Raised through MarkFeedItemsFlagged, which runs when list-view items are dropped onto
		/// the flagged-items folder.
		/// </summary>
		public event EventMarkFeedItemsFlagged OnMarkFeedItemsFlagged;
		/// <summary>
		/// Raised from OnTreeFeedsClick with the selected node and no null check, so a handler must
		/// be attached before the tree receives clicks.
		/// </summary>
		public event EventFeedsTreeClick OnFeedsTreeClick;
		public event EventHandler OnFeedsTreeMouseLeave;
		public event MouseEventHandler OnBookMouseUp;
		/// <summary>
		/// Raised from the CurrentDragHighlightNode setter, with no null check, when the highlight
		/// leaves a node; a handler must be attached before any drag starts.
		/// </summary>
		public event EventTreeNodeExpandTimer OnTreeNodeExpandStop;
		/// <summary>
		/// Raised from the same setter, with no null check, when the newly highlighted node has
		/// children and is collapsed.
		/// </summary>
		public event EventTreeNodeExpandTimer OnTreeNodeExpandStart;
		/// <summary>
		/// Text sink for SetGuiStateFeedback, used for example when a rename is refused because the
		/// title is empty.
		/// </summary>
		public event EventGuiStateFeedback OnSetGuiStateFeedback;

		/// <summary>
		/// Win32 vertical-scroll message that OnTreeFeedsDragOver sends to the tree to scroll while
		/// dragging; SB_LINEUP and SB_LINEDOWN are passed as its wParam.
		/// </summary>
		private const int WM_VSCROLL = 0x115;
		private const int SB_LINEUP = 0;
		private const int SB_LINEDOWN = 1;

		/// <summary>
		/// Outer dock panel; InitializeComponent puts dockControlFeedSubscriptions inside it, and
		/// that control holds navigationLeftBar.
		/// </summary>
		private DockPanel dockFeedsPanel;
		private DockControl dockControlFeedSubscriptions;
		/// <summary>
		/// Bookmarks tree, shown in navigationBookmarkPane; the Book* members below wrap it, and
		/// GetRoot(Favorite) reads its first node.
		/// </summary>
		public TreeView treeBookmarks;
		/// <summary>
		/// Feeds tree; GetRoot treats Nodes[0] as the My Feeds root and Nodes[1] as the
		/// smart-folders root, and every node is cast to FeedTreeNode.
		/// </summary>
		private TreeView treeFeeds;
		private NavigationBar navigationLeftBar;
		private NavigationPane navigationBookmarkPane;
		private NavigationPane navigationLeftPane;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// True from BeforeLabelEdit until AfterLabelEdit on an editable node; while set,
		/// OnTreeFeedsMouseEnter does not steal focus.
		/// </summary>
		public bool IsRenaming = false;
		/// <summary>
		/// Splits a node label such as "Tech News (12)": the greedy caption takes "Tech News " and
		/// unreadCounter takes "(12)"; the caller trims the caption. Empty parentheses "()" also
		/// count as a counter.
		/// </summary>
		private static Regex _labelParser = new Regex(@"(?<caption>.*)(?<unreadCounter>\s*" +
			@"\(\d*\)\s*$)", RegexOptions.Compiled);
		/// <summary>
		/// Node dragged from this tree; set in OnTreeFeedsItemDrag and cleared when the drag ends,
		/// on mouse-up, or after a drop.
		/// </summary>
		private FeedTreeNode _currentDragNode = null;
		/// <summary>
		/// Node currently painted in highlight colours; always assign it through
		/// CurrentDragHighlightNode so the old node's colours are restored.
		/// </summary>
		private FeedTreeNode _currentDragHighlightNode = null;
		/// <summary>
		/// Created once by AddFoundFeedsCategoryNode and reused. GetFoundFeedUrls,
		/// DeleteFoundFeedNodes and AddFeedToFoundFeedCategoryNode dereference it, so it must exist
		/// before they run.
		/// </summary>
		private FoundFeedsCategoryNode _foundFeedsCategoryNode = null;
		/// <summary>
		/// Smart-folder node, assigned in PopulateTreeSpecialFeeds; RefreshTreeFeedContextMenus
		/// compares against it to choose which commands to enable.
		/// </summary>
		public FeedTreeNode _newItemsNode = null;
		/// <summary>
		/// Compared against in RefreshTreeFeedContextMenus, where a match re-enables follow-up
		/// flagging.
		/// </summary>
		private AggregatedFeedNode _searchResultNode = null;
		/// <summary>
		/// Menus built in InitContextMenus; the root menu also becomes the feeds tree's first
		/// ContextMenu.
		/// </summary>
		public ContextMenu _treeRootContextMenu = null;
		public ContextMenu _treeCategoryContextMenu = null;
		public FeedTreeNode _sentItemsNode = null;
		public ContextMenu _treeFeedContextMenu = null;
		private FeedTreeNode _feedExceptionsNode = null;
		public FeedTreeNode _flaggedFeedsNode = null;
		public ContextMenu _treeLocalFeedContextMenu = null;
		/// <summary>
		/// Menu given to the new-items smart folder in PopulateTreeSpecialFeeds.
		/// </summary>
		internal ContextMenu _newItemsNodeContextMenu = null;
		/// <summary>
		/// Stays false until the bookmarks pane is first selected; SelectedPaneChanged then sets it
		/// and loads bookmarks once.
		/// </summary>
		public bool _firstBookmarksDisplay = false;

		/// <summary>
		/// Application object that supplies the mediator, FeedHandler and the command handlers
		/// bound to menus and drops; it is set first in the constructor because the later init
		/// steps use it.
		/// </summary>
		private RssBanditApplication owner;
		public DockHostLeft(RssBanditApplication theGuiOwner)
		{
			
			this.owner = theGuiOwner;
			
			// Must come before InitializeComponent, which adds navigationLeftBar to the dock
			// control; without it, a null control would be added.
			this.InitBarSetting();
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Uses dockFeedsPanel and dockControlFeedSubscriptions, so it must follow
			// InitializeComponent.
			InitLocalizationStrings();
			// Subscribes the tree handlers once; calling it again would attach every handler
			// twice.
			InitFeedTreeView();
			// Runs last: it needs owner.Mediator, the trees and the panes created above, and it
			// sets the tree's initial context menu.
			InitContextMenus();

		}

		/// <summary>
		/// Builds the root, category, feed, local-feed and new-items menus. Each command is created
		/// with a command name and the owner's mediator, so RefreshTreeFeedContextMenus can later
		/// switch it by that name.
		/// </summary>
		protected void InitContextMenus() {

			this._treeRootContextMenu = new ContextMenu();
			AppContextMenuCommand rootNewFeed = new AppContextMenuCommand("cmdNewFeed", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdNewFeed), "RES_MenuNewFeedCaption", "RES_MenuNewFeedDesc", ShortcutHandler.ShortcutImageIndex.NewFeed);
			rootNewFeed.Shortcut = Shortcut.F4;
			rootNewFeed.ShowShortcut = true;
			AppContextMenuCommand rootNewCategory = new AppContextMenuCommand("cmdNewCategory", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdNewCategory), "RES_MenuNewCategoryCaption", "RES_MenuNewCategoryDesc", ShortcutHandler.ShortcutImageIndex.NewCateogry);
			rootNewCategory.Shortcut = Shortcut.ShiftF4;
			rootNewCategory.ShowShortcut = true;
			// One separator instance; every further position uses CloneMenu, because a Windows
			// Forms MenuItem can belong to only one parent menu.
			MenuItem rootMenuSeparator1 = new MenuItem("-");
			AppContextMenuCommand rootUpdateSelected = new AppContextMenuCommand("cmdUpdateSelected", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdUpdateSelected), "RES_MenuUpdateAllFeedsCaption", "RES_MenuUpdateAllFeedsDesc", ShortcutHandler.ShortcutImageIndex.UpdateSelected);
			rootUpdateSelected.Shortcut = Shortcut.CtrlF5;
			rootUpdateSelected.ShowShortcut = true;
			AppContextMenuCommand rootCatchUpSelected = new AppContextMenuCommand("cmdCatchUpCurrentSelectedNode", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdCatchUpCurrentSelectedNode), "RES_MenuCatchUpOnAllCaption", "RES_MenuCatchUpOnAllDesc", ShortcutHandler.ShortcutImageIndex.CatchUpSelected);
			AppContextMenuCommand rootDeleteAll = new AppContextMenuCommand("cmdDeleteAll", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdDeleteAll), "RES_MenuDeleteAllFeedsCaption", "RES_MenuDeleteAllFeedsDesc", ShortcutHandler.ShortcutImageIndex.DeleteAll);
			AppContextMenuCommand rootOptions = new AppContextMenuCommand("cmdShowMainAppOptions", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdShowOptions), "RES_MenuAppOptionsCaption", "RES_MenuAppOptionsDesc", ShortcutHandler.ShortcutImageIndex.Properties);

			this._treeRootContextMenu.MenuItems.AddRange(new MenuItem[] { 
																			  rootNewFeed, 
																			  rootNewCategory, 
																			  rootMenuSeparator1, 
																			  rootUpdateSelected, 
																			  rootCatchUpSelected, 
																			  rootMenuSeparator1.CloneMenu(),
																			  rootDeleteAll, 
																			  rootMenuSeparator1.CloneMenu(),
																			  rootOptions});


			// Category menu; the New Feed and New Category entries are clones of the root
			// commands, for the same single-parent reason.
			this._treeCategoryContextMenu = new ContextMenu();
			AppContextMenuCommand categoryUpdate = new AppContextMenuCommand("cmdUpdateCategory", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdUpdateCategory), "RES_MenuUpdateCategoryCaption", "RES_MenuUpdateCategoryDesc");
			AppContextMenuCommand categoryCatchUp = new AppContextMenuCommand("cmdCatchUpCurrentSelectedNode", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdCatchUpCurrentSelectedNode), "RES_MenuCatchUpCategoryCaption", "RES_MenuCatchUpCategoryDesc", ShortcutHandler.ShortcutImageIndex.CatchUpCategory);
			AppContextMenuCommand categoryRename = new AppContextMenuCommand("cmdRenameCategory", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdRenameCategory), "RES_MenuRenameCategoryCaption", "RES_MenuRenameCategoryDesc");
			categoryRename.Shortcut = Shortcut.F2;
			categoryRename.ShowShortcut = true;
			AppContextMenuCommand categoryDelete = new AppContextMenuCommand("cmdDeleteCategory", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdDeleteCategory), "RES_MenuDeleteCategoryCaption", "RES_MenuDeleteCategoryDesc", ShortcutHandler.ShortcutImageIndex.Delete);

			this._treeCategoryContextMenu.MenuItems.AddRange(new MenuItem[] { 
																				rootNewFeed.CloneMenu(),
																				rootNewCategory.CloneMenu(), 
																				rootMenuSeparator1.CloneMenu(), 
																				categoryUpdate, 
																				categoryCatchUp, 
																				categoryRename, 
																				rootMenuSeparator1.CloneMenu(), 
																				categoryDelete});

			// Per-feed menu: update, catch up and rename, then delete, then an advanced submenu
			// and properties.
			this._treeFeedContextMenu = new ContextMenu();
			AppContextMenuCommand feedUpdate = new AppContextMenuCommand("cmdUpdateFeed", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdUpdateFeed), "RES_MenuUpdateThisFeedCaption", "RES_MenuUpdateThisFeedDesc");
			feedUpdate.Shortcut = Shortcut.F5;
			feedUpdate.ShowShortcut = true;
			AppContextMenuCommand feedCatchUp = new AppContextMenuCommand("cmdCatchUpCurrentSelectedNode", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdCatchUpCurrentSelectedNode), "RES_MenuCatchUpThisFeedCaption", "RES_MenuCatchUpThisFeedDesc", ShortcutHandler.ShortcutImageIndex.CatchUpFeed);
			feedCatchUp.Shortcut = Shortcut.CtrlM;
			feedCatchUp.ShowShortcut = true;
			AppContextMenuCommand feedRename = new AppContextMenuCommand("cmdRenameFeed", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdRenameFeed), "RES_MenuRenameThisFeedCaption", "RES_MenuRenameThisFeedDesc");
			AppContextMenuCommand feedDelete = new AppContextMenuCommand("cmdDeleteFeed", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdDeleteFeed), "RES_MenuDeleteThisFeedCaption", "RES_MenuDeleteThisFeedDesc", ShortcutHandler.ShortcutImageIndex.Delete);
			// Submenu header only; its caption comes from resources and it carries no command of
			// its own.
			MenuItem advancedInfoCaption = new MenuItem(Resource.Manager["RES_MenuAdvancedFeedInfoCaption"]);
			AppContextMenuCommand feedProperties = new AppContextMenuCommand("cmdShowFeedProperties", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdShowFeedProperties), "RES_MenuShowFeedPropertiesCaption", "RES_MenuShowFeedPropertiesDesc", ShortcutHandler.ShortcutImageIndex.Properties);
			AppContextMenuCommand feedNavigate = new AppContextMenuCommand("cmdNavigateToFeedHome", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdNavigateFeedHome), "RES_MenuNavigateToFeedHomeCaption", "RES_MenuNavigateToFeedHomeDesc");
			AppContextMenuCommand feedLinkCosmos = new AppContextMenuCommand("cmdNavigateToFeedCosmos", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdNavigateFeedLinkCosmos), "RES_MenuShowLinkCosmosCaption", "RES_MenuShowLinkCosmosCaption");
			AppContextMenuCommand feedViewSource = new AppContextMenuCommand("cmdViewSourceOfFeed", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdViewSourceOfFeed), "RES_MenuViewSourceOfFeedCaption", "RES_MenuViewSourceOfFeedDesc");
			AppContextMenuCommand feedValidate = new AppContextMenuCommand("cmdValidateFeed", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdValidateFeed), "RES_MenuValidateFeedCaption", "RES_MenuValidateFeedDesc");

			advancedInfoCaption.MenuItems.AddRange(new MenuItem[]{feedNavigate, feedLinkCosmos, 
																	 feedViewSource, feedValidate});
			this._treeFeedContextMenu.MenuItems.AddRange(new MenuItem[] { 
																			feedUpdate, 
																			feedCatchUp, 
																			feedRename, 
																			rootMenuSeparator1.CloneMenu(), 
																			feedDelete, 
																			rootMenuSeparator1.CloneMenu(), 
																			advancedInfoCaption,
																			feedProperties});
			// Starting menu for the whole tree; OnTreeFeedsMouseDown sets the tree's menu to null
			// when the right click hits no node.
			this.treeFeeds.ContextMenu = this._treeRootContextMenu;


			// Menu for local smart folders (exceptions, flagged, sent items), holding only the
			// clear-all command.
			this._treeLocalFeedContextMenu = new ContextMenu();
			AppContextMenuCommand localFeedClearAll = new AppContextMenuCommand("cmdLocalFeedClearAll", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdClearAllLocalFeedItems), "RES_MenuDeleteAllFeedItemsCaption", "RES_MenuDeleteAllFeedItemsDesc", ShortcutHandler.ShortcutImageIndex.NewFeed);

			this._treeLocalFeedContextMenu.MenuItems.AddRange(new MenuItem[] { localFeedClearAll});

			this._newItemsNodeContextMenu = new ContextMenu();
			AppContextMenuCommand clearNewItems = new AppContextMenuCommand("cmdClearNewItemsFeedItems", this.owner.Mediator, new ExecuteCommandHandler(this.owner.CmdClearNewItemsFeedItems), "RES_MenuClearNewItemsFeedItemsCaption", "RES_MenuClearNewItemsFeedItemsDesc");
			this._newItemsNodeContextMenu.MenuItems.AddRange(new MenuItem[] { clearNewItems});

			// Cuts the sidebar strip into 18x18 images: index 1 becomes the bookmarks pane icon
			// and index 0 the feeds pane icon.
			ImageList il = Resource.Manager.LoadBitmapStrip("Resources.SidebarImages.bmp", new Size(18, 18), new Point(0, 0));
			this.navigationBookmarkPane.LargeImage = il.Images[1];
			this.navigationLeftPane.LargeImage = il.Images[0];
		}

		/// <summary>
		/// Feeds-tree handlers cover selection, label edit, focus, right-click menus and internal
		/// and external drag/drop; the bookmarks tree only forwards MouseUp.
		/// </summary>
		private void InitFeedTreeView()
		{
			this.treeFeeds.Click += new EventHandler(this.OnTreeFeedsClick);
			this.treeFeeds.DoubleClick += new EventHandler(this.OnTreeFeedsDoubleClick);
			this.treeFeeds.BeforeLabelEdit += new NodeLabelEditEventHandler(this.OnTreeFeedsBeforeLabelEdit);
			this.treeFeeds.AfterLabelEdit += new NodeLabelEditEventHandler(this.OnTreeFeedsAfterLabelEdit);
			this.treeFeeds.MouseEnter += new EventHandler(this.OnTreeFeedsMouseEnter);
			this.treeFeeds.MouseLeave += new EventHandler(this.OnTreeFeedsMouseLeave);
			this.treeFeeds.MouseDown += new MouseEventHandler(this.OnTreeFeedsMouseDown);
			this.treeFeeds.MouseUp += new MouseEventHandler(this.OnTreeFeedsMouseUp);
			this.treeFeeds.MouseMove += new MouseEventHandler(this.OnTreeFeedsMouseMove);
			this.treeFeeds.ItemDrag += new ItemDragEventHandler(this.OnTreeFeedsItemDrag);
			this.treeFeeds.DragEnter += new DragEventHandler(this.OnTreeFeedsDragEnter);
			this.treeFeeds.DragOver += new DragEventHandler(this.OnTreeFeedsDragOver);
			this.treeFeeds.DragDrop += new DragEventHandler(this.OnTreeFeedsDragDrop);
			this.treeFeeds.GiveFeedback += new GiveFeedbackEventHandler(this.OnTreeFeedsGiveFeedback);
			// The GiveFeedback and QueryContinueDrag handlers are empty, so the default drag
			// cursor and cancel behaviour apply.
			this.treeFeeds.QueryContinueDrag += new QueryContinueDragEventHandler(this.OnTreeFeedsQueryContiueDrag);

			this.treeBookmarks.MouseUp += new MouseEventHandler(this.OnTreeBookmarksMouseUp);
		}

		/// <summary>
		/// Creates and lays out the navigation bar, its two panes and both trees. It must run
		/// before InitializeComponent, which places the bar into the dock control.
		/// </summary>
		private void InitBarSetting()
		{
			this.navigationLeftBar = new TD.Eyefinder.NavigationBar();
			this.navigationBookmarkPane = new TD.Eyefinder.NavigationPane();
			this.navigationLeftPane = new TD.Eyefinder.NavigationPane();
			this.treeFeeds = new System.Windows.Forms.TreeView();
			this.treeBookmarks = new System.Windows.Forms.TreeView();
			// Layout stays suspended while the properties below are set and is resumed at the end
			// of this method.
			this.navigationLeftBar.SuspendLayout();
			this.navigationBookmarkPane.SuspendLayout();
			this.navigationLeftPane.SuspendLayout();
			// 
			// navigationBookmarkPane
			// 
			this.navigationBookmarkPane.Controls.Add(this.treeBookmarks);
			this.navigationBookmarkPane.LargeImage = null;
			this.navigationBookmarkPane.Location = new System.Drawing.Point(1, 26);
			this.navigationBookmarkPane.Name = "navigationBookmarkPane";
			this.navigationBookmarkPane.Size = new System.Drawing.Size(166, 308);
			this.navigationBookmarkPane.SmallImage = null;
			this.navigationBookmarkPane.TabIndex = 0;
			// The bookmarks pane's Text is this resource string, and SelectedPaneChanged
			// identifies the pane by comparing against the same string.
			this.navigationBookmarkPane.Text = Resource.Manager["RES_BookmarkFolderName"];
			this.navigationBookmarkPane.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// navigationLeftPane
			// 
			this.navigationLeftPane.Controls.Add(this.treeFeeds);
			this.navigationLeftPane.LargeImage = null;
			this.navigationLeftPane.Location = new System.Drawing.Point(1, 26);
			this.navigationLeftPane.Name = "navigationLeftPane";
			this.navigationLeftPane.Size = new System.Drawing.Size(166, 308);
			this.navigationLeftPane.SmallImage = null;
			this.navigationLeftPane.TabIndex = 1;
			this.navigationLeftPane.Text = "채널 목록";
			this.navigationLeftPane.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// navigationLeftBar
			// 
			this.navigationLeftBar.AddRemoveButtonsText = "단추 추가/제거(&A)";
			this.navigationLeftBar.Controls.Add(this.navigationBookmarkPane);
			this.navigationLeftBar.Controls.Add(this.navigationLeftPane);
			this.navigationLeftBar.FewerButtonsText = "단추 수 줄이기(&F)";
			this.navigationLeftBar.HeaderFont = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.navigationLeftBar.Location = new System.Drawing.Point(0, 0);
			this.navigationLeftBar.MoreButtonsText = "단추 수 늘리기(&M)";
			this.navigationLeftBar.Name = "navigationLeftBar";
			this.navigationLeftBar.PaneFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.navigationLeftBar.PaneOptionsText = "탐색 창 옵션(&V)";
			// The feeds pane is selected at start, so bookmarks load only after the user first
			// switches panes.
			this.navigationLeftBar.SelectedPane = this.navigationLeftPane;
			this.navigationLeftBar.ShowPanes = 2;
			this.navigationLeftBar.Size = new System.Drawing.Size(168, 413);
			this.navigationLeftBar.TabIndex = 13;
			this.navigationLeftBar.Dock = System.Windows.Forms.DockStyle.Fill;
			// The pane-options handler only shows a message; the pane-changed handler loads
			// bookmarks lazily.
			this.navigationLeftBar.ShowNavigationPaneOptions += new System.EventHandler(this.ShowNavigationPaneOptions);
			this.navigationLeftBar.SelectedPaneChanged += new System.EventHandler(this.SelectedPaneChanged);
			// 
			// treeFeeds
			// 
			this.treeFeeds.AllowDrop = true;
			this.treeFeeds.Dock = System.Windows.Forms.DockStyle.Fill;
			// Keeps the selection painted when the tree loses focus, for example while a context
			// menu or dialog is open.
			this.treeFeeds.HideSelection = false;
			this.treeFeeds.ImageIndex = -1;
			this.treeFeeds.Indent = 19;
			this.treeFeeds.ItemHeight = 16;
			this.treeFeeds.Location = new System.Drawing.Point(0, 0);
			this.treeFeeds.Name = "treeFeeds";
			this.treeFeeds.SelectedImageIndex = -1;
			this.treeFeeds.Size = new System.Drawing.Size(161, 301);
			this.treeFeeds.TabIndex = 1;
            // 
            // treeBookmarks
            // 
            this.treeBookmarks.AllowDrop = true;
            this.treeBookmarks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeBookmarks.HideSelection = false;
			this.treeBookmarks.ImageIndex = -1;
			this.treeBookmarks.Indent = 19;
			this.treeBookmarks.ItemHeight = 16;
			this.treeBookmarks.Location = new System.Drawing.Point(0, 0);
			this.treeBookmarks.Name = "treeBookmarks";
			this.treeBookmarks.SelectedImageIndex = -1;
			this.treeBookmarks.Size = new System.Drawing.Size(161, 301);
			this.treeBookmarks.TabIndex = 1;

			this.navigationLeftBar.ResumeLayout(false);
			this.navigationBookmarkPane.ResumeLayout(false);
			this.navigationLeftPane.ResumeLayout(false);

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the components container is disposed here; the trees and bar are child
			// controls.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitLocalizationStrings() {
			// The panel's caption is fixed, and the dock control's caption comes from resources.
			this.dockFeedsPanel.Text = "Docked Panel";
			dockControlFeedSubscriptions.Text = Resource.Manager["RES_FeedNodeMyFeedsCaption"];
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RssBandit.WinGui.Forms.WinGuiMain));
			components = new System.ComponentModel.Container();
			this.dockFeedsPanel = new DockingSuite.DockPanel();
			this.dockControlFeedSubscriptions = new DockingSuite.DockControl();
			this.dockFeedsPanel.SuspendLayout();
			this.dockControlFeedSubscriptions.SuspendLayout();
			// 
			// dockFeedsPanel
			// 
			this.dockFeedsPanel.AutoHide = false;
			this.dockFeedsPanel.Controls.Add(this.dockControlFeedSubscriptions);
			this.dockFeedsPanel.DockedHeight = 344;
			this.dockFeedsPanel.DockedWidth = 0;
			this.dockFeedsPanel.Location = new System.Drawing.Point(0, 0);
			this.dockFeedsPanel.Name = "dockFeedsPanel";
			this.dockFeedsPanel.SelectedTab = this.dockControlFeedSubscriptions;
			this.dockFeedsPanel.Size = new System.Drawing.Size(161, 344);
			this.dockFeedsPanel.TabIndex = 0;
			this.dockFeedsPanel.Text = "Docked Panel";
			// 
			// dockControlFeedSubscriptions
			// 
			this.dockControlFeedSubscriptions.Controls.Add(this.navigationLeftBar);
			this.dockControlFeedSubscriptions.Guid = new System.Guid("1f5448ad-3adb-4b0f-a335-e7626ef7fc14");
			this.dockControlFeedSubscriptions.Location = new System.Drawing.Point(0, 20);
			this.dockControlFeedSubscriptions.Name = "dockControlFeedSubscriptions";
			this.dockControlFeedSubscriptions.PrimaryControl = null;
			this.dockControlFeedSubscriptions.Size = new System.Drawing.Size(161, 301);
            this.dockControlFeedSubscriptions.TabImage = ((System.Drawing.Image)(resources.GetObject("dockControlFeedSubscriptions.TabImage")));
			this.dockControlFeedSubscriptions.TabIndex = 0;
            this.dockControlFeedSubscriptions.Text = "채널 목록";
			this.dockControlFeedSubscriptions.VisibleChanged += new EventHandler(dockControlFeedSubscriptions_VisibleChanged);
			this.dockControlFeedSubscriptions.Closed +=new DockControl.ControlClosedEventHandler(dockControlFeedSubscriptions_Closed);
			// 
			// dockHostLeft
			// 
			this.Colors.TabStripBackColor = System.Drawing.Color.FromArgb(255, 251, 233);
			this.Colors.UseCustomTabStripBackColor = true;
			this.Controls.Add(this.dockFeedsPanel);
			treeFeeds.Dock = DockStyle.Fill;
			treeBookmarks.Dock = DockStyle.Fill;
			treeBookmarks.Sorted = true;
			this.Dock = System.Windows.Forms.DockStyle.Left;
			this.Location = new System.Drawing.Point(0, 23);
			this.Name = "dockHostLeft";
			this.Size = new System.Drawing.Size(165, 344);
			this.TabIndex = 999;
			this.dockFeedsPanel.ResumeLayout(false);
			this.dockControlFeedSubscriptions.ResumeLayout(false);	
		}
		#endregion


		public void EnsureVisible() {
			// Asks the docking library to bring the subscriptions control into view within this
			// host.
			dockControlFeedSubscriptions.EnsureVisible(this);
		}

		public void Close() {
			// Closes the docked control; if the library raises Closed,
			// dockControlFeedSubscriptions_Closed reports false through StyleDockChanged.
			dockControlFeedSubscriptions.Close();
		}

		/// <summary>
		/// Handles the Closed event of the dockControlFeedSubscriptions control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DockingSuite.ControlClosedEventArgs"/> instance containing the event data.</param>
		private void dockControlFeedSubscriptions_Closed(object sender, ControlClosedEventArgs e)
		{
			// Checked against null before raising, unlike several other events of this class.
			if (this.StyleDockChanged != null) {
				this.StyleDockChanged(false);
			}
		}

		/// <summary>
		/// Handles the VisibleChanged event of the dockControlFeedSubscriptions control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void dockControlFeedSubscriptions_VisibleChanged(object sender, EventArgs e)
		{
	
		}

		/// <summary>
		/// Applies one font and colour to both trees, despite the parameter names.
		/// </summary>
		public void OnLoad(Font _fntHighlightNew, Color _highlightFontColor) {

			this.treeFeeds.Font = _fntHighlightNew;
			this.treeFeeds.ForeColor = _highlightFontColor;
			
			this.treeBookmarks.Font = _fntHighlightNew;
			this.treeBookmarks.ForeColor = _highlightFontColor;


		}

		private void OnTreeFeedsClick(object sender, System.EventArgs e) {
			
			this.OnFeedsTreeClick(this.CurrentSelectedNode);
			
		}

		/// <summary>
		/// Updates the selected feed on double-click, but only when the FeedHandler has no pending
		/// asynchronous requests and the selection is a FeedNode; categories and smart folders do
		/// nothing.
		/// </summary>
		private void OnTreeFeedsDoubleClick(object sender, System.EventArgs e) {
			if (owner.FeedHandler.AsyncRequestsPending() == 0 && this.treeFeeds.SelectedNode is FeedNode) {
				this.owner.CmdUpdateFeed(null);
			}
		}

		private void OnTreeFeedsBeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e) {
			// Every node in the feeds tree is assumed to be a FeedTreeNode; another node type
			// would throw here.
			FeedTreeNode node = (FeedTreeNode)e.Node;
			// Non-editable nodes cancel the edit at once, so IsRenaming stays false for them.
			if ( node.Editable ) {
				// When unread items exist the text shows a counter; replacing Text with Key gives
				// the user the bare name to edit.
				this.IsRenaming = true;

				// we remove unread item count to give user a clean input field:
				if (node.UnreadCount > 0)
					e.Node.Text = node.Key; 
				
			} else {
				e.CancelEdit = true;
			}
		}

		/// <summary>
		/// Ends a rename: it parses the label, writes it to the feed list or the category list, and
		/// sets CancelEdit so the tree never applies the raw label itself.
		/// </summary>
		private void OnTreeFeedsAfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e) {
			this.IsRenaming = false;
			FeedTreeNode eventNode = (FeedTreeNode)e.Node;

			// Label is null when the user left the edit without changing anything.
			if (e.Label != null) {
				if (e.Label.Trim().Length > 0) {
					string label = e.Label.Trim();

					// handle possible feeds unread counter... remove it before store the changes
					if (eventNode.UnreadCount > 0) {
						// Example: label "Blogs (3)" matches, the caption group is "Blogs " and
						// Trim gives "Blogs"; a label with no trailing "(digits)" does not match
						// and is kept as typed.
						Match labelMatch = _labelParser.Match(label);
						if (labelMatch.Success) {
							label = labelMatch.Groups["caption"].Value.Trim(); // cut off the unread counter (legal chars are only digits and parenthesis)
						}
					} 

					// A feed rename changes the title of the feed keyed by the node's Tag in
					// FeedsTable; the lookup must succeed, or the cast result is null and the
					// assignment throws.
					if (eventNode.Type == FeedNodeType.Feed ) {	// store in feeds list
						feedsFeed f = (feedsFeed)this.owner.FeedHandler.FeedsTable[eventNode.Tag];
						f.title = label;
						this.owner.FeedlistModified = true;

						// Canceling stops the tree from writing e.Label into Text; the display is
						// refreshed by setting Key below instead.
						e.CancelEdit = true;						
						this.treeFeeds.BeginUpdate();
						eventNode.Key = f.title;	// may risky but need here: the node key has to be updated
						this.treeFeeds.EndUpdate();

					} 
					else { // category...

						//check for duplicate name
						FeedTreeNode found = this.FindChild(eventNode.Parent, label, FeedNodeType.Category);
						// FindChild compares sibling categories case-sensitively in the current
						// culture; finding the node itself is allowed, so saving an unchanged name
						// is not a duplicate.
						if (found != null && found != eventNode) {
							this.owner.MessageError("RES_ExceptionDuplicateCategoryName", label);
							e.CancelEdit = true;
							this.treeFeeds.LabelEdit = false;
							
							return;
						}

						// rename the category
						string sourceCategory = this.BuildCategoryStoreName(eventNode);
						// The store name is taken before and after Key changes. Example: renaming
						// "Tech" under "My Feeds\News" turns "News\Tech" into "News\Science", and
						// RenameCategories also rewrites "News\Tech\Blogs" into
						// "News\Science\Blogs".
						FeedTreeNode treeNodeSource = eventNode;
						this.treeFeeds.BeginUpdate();
						eventNode.Key = label;
						this.treeFeeds.EndUpdate();
						string targetCategory = this.BuildCategoryStoreName(eventNode);

						// update category list
						this.RenameCategories(sourceCategory, targetCategory);

						// update all feed details
						this.WalkdownThenRenameFeedCategory(treeNodeSource, targetCategory);
						// Both the Categories list and every feed under the node now carry the new
						// path, so the feed list is marked for saving.
						this.owner.FeedlistModified = true;
				
						e.CancelEdit = true;
					}
				} else {
					// A blank or whitespace-only name is refused: the edit is cancelled, a status
					// message is shown, and editing restarts on the same node.
					e.CancelEdit = true;
					this.SetGuiStateFeedback(Resource.Manager["RES_GUIStatusErrorEmptyTitleNotAllowed"]);
					e.Node.BeginEdit();
				}
			} else {
				// We do not have a rule to edit the name so cancel editing now.
				eventNode.Key = eventNode.Text;	// reset to original name
				// With no label, Key is set back from the node's current Text before the edit is
				// cancelled.
				e.CancelEdit = true;
			}
			// Every path ends with label editing turned off, so each rename must switch LabelEdit
			// on again.
			this.treeFeeds.LabelEdit = false;
		}

		public FeedTreeNode CurrentSelectedNode {
			get {
				// Casts the selection, so a non-FeedTreeNode selection would throw; null passes
				// through when nothing is selected.
				return (FeedTreeNode)this.treeFeeds.SelectedNode;
			}
			// Null is ignored, so this setter can never clear the selection.
			set {
				if (value != null) 
					this.treeFeeds.SelectedNode = value;
			}
		}

		///<summary>
		/// If 'startNode' is a Feed, return it, otherwise return
		/// next feed (or null)
		/// </summary>
		public FeedTreeNode NextNearFeedNode(FeedTreeNode startNode, bool ignoreStartNode) {

			// Finds a feed starting at startNode, which must not be null. It returns startNode if
			// it is a feed and not ignored, then searches its descendants depth-first. It then
			// scans the nodes to the right (when ignoring the start) or the first child again
			// (when not). Finally it climbs to the nearest ancestor that has a next sibling and
			// scans that ancestor's following siblings.
			FeedTreeNode node = null;

			if (!ignoreStartNode && startNode.Type == FeedNodeType.Feed) 
				return startNode;	//no better context?

			// check downward:
			FeedTreeNode current = startNode.FirstNode;
			while (current != null && node == null) {
				if(current.Type==FeedNodeType.Feed) 
					return current;
				// The recursive call runs the full search from current.FirstNode, including the
				// parent climb, so its result may lie outside current's subtree.
				if (current.FirstNode != null ) 
					node = NextNearFeedNode(current.FirstNode, false);
				current = current.NextNode;	
			}
			if (node != null) return node; //found!

			//check right neighbours:
			current = ignoreStartNode?startNode.NextNode:startNode.FirstNode;
			while (current != null && node == null) {
				if(current.Type==FeedNodeType.Feed) return current;
				if (current.FirstNode != null ) node = NextNearFeedNode(current.FirstNode, false);
				current = current.NextNode;			
			}
			if (node != null) return node; //found!

			//check parent contexts:
			if(startNode.Parent==null) return null;

			// Climbs until an ancestor with a next sibling is found; example: a start node at the
			// end of the last category under the root climbs to the root, finds no sibling and
			// returns null.
			startNode = startNode.Parent;
			while(startNode != null && startNode.NextNode==null) startNode = startNode.Parent; //children's done
			if(startNode==null) return null;

			// check right siblings:
			current = startNode.NextNode;
			while (current != null && node == null) {
				if(current.Type==FeedNodeType.Feed) return current;
				if (current.FirstNode != null ) node = NextNearFeedNode(current.FirstNode, false);
				current = current.NextNode;			
			}
			return node;
		}

		/// <summary>
		/// Finds a child node (for a given name and node type)
		/// </summary>
		/// <param name="node">The treeNode containing the nodes to search.</param>
		/// <param name="text">The name to search for, for example a Category name.</param>
		/// <param name="nType">The node type to search for.</param>
		/// <returns>The found node.</returns>
		public FeedTreeNode FindChild(FeedTreeNode node, string text, FeedNodeType nType) {
			// Returns null for a null parent or text. Only direct children are checked; the search
			// text is trimmed but the child keys are compared as stored.
			if (node == null || text == null ) return null;
			text = text.Trim();
			FeedTreeNode child = node.FirstNode;
			while (child != null) {
				if (child.Type == nType ) {
					if (String.Compare(child.Key, text, false, CultureInfo.CurrentCulture) == 0 ) {
						return child; //found!
					}
				}
				child = child.NextNode;
			}
			return null;
		}

		/// <summary>
		/// Turns a node's tree path into the category string stored for feeds: the root segment is
		/// dropped, and for a feed its own segment is dropped too.
		/// </summary>
		public string BuildCategoryStoreName(FeedTreeNode theNode) {
			// Split uses a backslash, which is the tree's PathSeparator because this class never
			// changes it.
			string  fullPath = theNode.FullPath.Trim();
			string[] parts = fullPath.Split('\\');

			if (theNode.Type == FeedNodeType.Feed ) {
				if (parts.GetLength(0) > 2) {
					// Example: feed path "My Feeds\News\Tech\Slashdot" has 4 parts, and joining 2
					// parts from index 1 gives "News\Tech"; a feed directly under the root has
					// only 2 parts and returns null.
					return String.Join("\\", parts, 1, parts.GetLength(0) - 2);
				}
			} else { //category:
				if (parts.GetLength(0) > 1) {
					// Example: category path "My Feeds\News" gives "News". The root alone has a
					// single part and falls through to null.
					return String.Join("\\", parts, 1, parts.GetLength(0) - 1);
				}
			}
			return null;
		}

		/// <summary>
		/// Renames the category sourceCategory and its subcategories in the category list.
		/// </summary>
		private void RenameCategories(string sourceCategory, string targetCategory) {
			// The FeedHandler's live list is edited in place; iterating a clone lets entries be
			// removed and added during the loop.
			ArrayList cats = this.owner.FeedHandler.Categories;
			ArrayList oldCats = (ArrayList)cats.Clone();	// to maintain the order we remove and add again
			foreach (String category in oldCats){
				// The added backslash keeps "News" from matching "Newsletters"; example: source
				// "News\Tech" matches "News\Tech" and "News\Tech\Blogs" but not "News\Technology".
				if (category == sourceCategory || category.StartsWith(sourceCategory + "\\")) {
					cats.Remove(category);
					// The matched entry's suffix is kept: target "News\Science" plus "\Blogs"
					// gives "News\Science\Blogs". Renamed entries end up at the end of the list.
					cats.Add(targetCategory + category.Substring(sourceCategory.Length));
				}
			}
		}

		/// <summary>
		/// </summary>
		/// <param name="newCategory">May be NULL!</param>
		public void WalkdownThenRenameFeedCategory(FeedTreeNode startNode, string newCategory) {
			// For a feed node it sets that feed's category. For any other node it recurses, and
			// each feed child receives its own parent's current store name, so newCategory matters
			// only when startNode is itself a feed.
			if (startNode==null) return;

			feedsFeed f = null;
			if (startNode.Type == FeedNodeType.Feed ) { //if a Feed, update current details
				// The Tag must be a key in FeedsTable; the cast gives null otherwise and the
				// assignment below throws.
				f = (feedsFeed)this.owner.FeedHandler.FeedsTable[startNode.Tag];
				f.category = newCategory;
				this.owner.FeedlistModified= true;

				// Keeps the Categories list holding every category a feed uses; null, meaning no
				// category, is never added.
				if (newCategory != null && !this.owner.FeedHandler.Categories.Contains(newCategory))
					this.owner.FeedHandler.Categories.Add(newCategory);

			} else { // not a Feed, search feeds
				
				FeedTreeNode child = startNode.FirstNode;
				while (child != null) {
					if (child.Type == FeedNodeType.Feed ) {
						WalkdownThenRenameFeedCategory(child, this.BuildCategoryStoreName(child.Parent));
					} else {
						// Passing null is harmless here because a non-feed node ignores
						// newCategory and recomputes each feed's category from its position.
						WalkdownThenRenameFeedCategory(child, null);
					}
					child = child.NextNode;
				}

			}
		}

		public void SetGuiStateFeedback(string text) {
			
			// Status text is dropped when no handler is attached.
			if (this.OnSetGuiStateFeedback != null)
				this.OnSetGuiStateFeedback(text);

		}

		private void OnTreeFeedsMouseEnter(object sender, System.EventArgs e) {
			// Hovering gives the tree focus so the mouse wheel and keys reach it, except in
			// organise mode or during a rename, where taking focus would disturb the edit.
			if (!RssBanditApplication.IsShowOrganise && !this.IsRenaming)
				this.treeFeeds.Focus();
		}

		private void OnTreeFeedsMouseLeave(object sender, System.EventArgs e) {
			
			if (this.OnFeedsTreeMouseLeave != null) {
				this.OnFeedsTreeMouseLeave(sender, e);
			}
		}

		private void OnTreeFeedsMouseDown(object sender, MouseEventArgs e) {
			// A right click selects the node under the cursor and prepares its menu; on empty
			// space the tree's menu is removed, so no menu appears there.
			if (e.Button == MouseButtons.Right) {	//show and update context menus
				TreeView c = (TreeView)sender;

				FeedTreeNode rightClickNode = (FeedTreeNode)c.GetNodeAt(e.X, e.Y);
				if (rightClickNode != null) {
					rightClickNode.UpdateContextMenu();
					// Updates the shared mediator state so the items in the shown menu match the
					// clicked node's kind.
					this.RefreshTreeFeedContextMenus(rightClickNode);
				} else {
					c.ContextMenu = null;
				}
				// The setter ignores null, so a right click on empty space keeps the previous
				// selection.
				this.CurrentSelectedNode = rightClickNode;
				
			} else { //LMB
				TreeView c = (TreeView)sender;
				FeedTreeNode node = (FeedTreeNode)c.GetNodeAt(e.X, e.Y);
				// A left click on empty space also leaves the selection unchanged.
				if (node != null)
					this.CurrentSelectedNode = node;
			}
		}

		private void OnTreeFeedsMouseUp(object sender, MouseEventArgs e) {
			// Clearing the highlight through the property restores the node colours and raises the
			// expand-stop event.
			this.CurrentDragHighlightNode = null;
			this.CurrentDragNode = null;
		}

		/// <summary>
		/// Enables or disables commands by name through the mediator; the leading + or - on each
		/// name selects which. Regular nodes get the feed-related commands, and smart folders get
		/// the local clear commands instead.
		/// </summary>
		public void RefreshTreeFeedContextMenus(FeedTreeNode node) {
			if (! (node is ISmartFolder)) {
				owner.Mediator.SetEnable( "+cmdFlagRssItemForFollowUp",
					"+cmdNavigateToFeedHome",
					"+cmdNavigateToFeedCosmos",
					"+cmdViewSourceOfFeed",
					"+cmdValidateFeed",
					"-cmdLocalFeedClearAll",
					"-cmdLocalFeedClear"
					);
			} else {
				owner.Mediator.SetEnable( "-cmdFlagRssItemForFollowUp",
					"-cmdNavigateToFeedHome",
					"-cmdNavigateToFeedCosmos",
					"-cmdViewSourceOfFeed",
					"-cmdValidateFeed",
					"+cmdLocalFeedClearAll",
					"+cmdLocalFeedClear"
					);
				// The new-items folder is a smart folder that can still flag items but cannot be
				// cleared with the local clear commands.
				if (node == this._newItemsNode) {
					owner.Mediator.SetEnable( "+cmdFlagRssItemForFollowUp",
						"-cmdLocalFeedClearAll",
						"-cmdLocalFeedClear"
						);
				}
				if (node == this._searchResultNode) {
					owner.Mediator.SetEnable( "+cmdFlagRssItemForFollowUp");
				}
			}
		}

		private void OnTreeFeedsMouseMove(object sender, MouseEventArgs e) {
			
			// Only internal drags started by OnTreeFeedsItemDrag move the highlight here; a feed
			// under the cursor highlights its parent category, because drops land in categories.
			if (this.CurrentDragNode != null) {
				Point p = new Point(e.X, e.Y);
				FeedTreeNode tn = (FeedTreeNode)this.treeFeeds.GetNodeAt(p);
				if (tn == null) {
					this.CurrentDragHighlightNode = null;
				}
				if (tn != null) {
					if (tn.Type == FeedNodeType.Feed) {
						this.CurrentDragHighlightNode = tn.Parent;
					} else {
						this.CurrentDragHighlightNode = tn;
					}
				}
			}
		}
	
		private void OnTreeFeedsItemDrag(object sender, ItemDragEventArgs e) {
			// The discovered-feeds category is recognised by its caption text and can never be
			// dragged.
			if (((FeedTreeNode)e.Item).Text == Resource.Manager["RES_FoundFeedsCategoryNodeName"]){
				return;	//discovered-category
			}
			
			if (e.Button == MouseButtons.Left) {
				// Only left-button drags of feeds or categories start; smart folders and roots are
				// skipped.
				if (((FeedTreeNode)e.Item).Type == FeedNodeType.Feed || ((FeedTreeNode)e.Item).Type == FeedNodeType.Category) {									
					this.CurrentDragNode = (FeedTreeNode)e.Item;
					// Collapse the node if its expanded:
					if (this.CurrentDragNode.IsExpanded) {
						this.CurrentDragNode.Collapse();
					}

					string payload = null;

					// check for copy mode (ctrl is pressed):
					if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
						// For now we drag feed homepage
						RssComponents.FeedDetails fi = null;
						// With Ctrl held, a feed's home page link, fetched through GetFeedInfo, is
						// dragged instead of its URL; categories and unknown feeds leave payload
						// null and fall back to a normal drag.
						if (this.CurrentDragNode.Type == FeedNodeType.Feed && 
							this.owner.FeedHandler.FeedsTable.ContainsKey(this.CurrentDragNode.Tag)) {
							fi = this.owner.GetFeedInfo((string)this.CurrentDragNode.Tag);
						}
						if (fi != null)
							payload = fi.Link;
					}

					// if we found the feeds URL, do a copy/link drag/drop only.
					if (payload != null) {
						// Copy or Link only, so outside targets can take the link but nothing can
						// be moved.
						this.DoDragDrop(payload, DragDropEffects.Copy | DragDropEffects.Link);
					} else {	//normal drag/drop
						// Drag Feed URL's only as text data:
						if (this.CurrentDragNode.Type == FeedNodeType.Feed) {
							// A feed is dragged as its URL text (the Tag); a category is dragged
							// as its caption.
							payload = (string)this.CurrentDragNode.Tag;
						} else {
							// this is the normal drag/drop to move+copy
							payload = this.CurrentDragNode.Text; //category
						}
						// DoDragDrop blocks until the drop ends, so the state is cleared only
						// after the whole operation.
						this.DoDragDrop(payload, DragDropEffects.Copy | DragDropEffects.Move);
					}
					// DoDragDrop has returned: the drag is over, dropped or refused.
					this.CurrentDragHighlightNode = null;
					this.CurrentDragNode = null;
				}
			}
		}

		private void OnTreeFeedsDragEnter(object sender, DragEventArgs e) {
			
			// Text drops choose the first effect allowed in the order Link, Move, Copy; an
			// internal drag allows Copy|Move and gets Move, while a Ctrl drag allows Copy|Link and
			// gets Link.
			if (e.Data.GetDataPresent(DataFormats.Text)) {
				
				if ((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
					e.Effect = DragDropEffects.Link;
				else if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move) 
					e.Effect = DragDropEffects.Move;
				else if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) 
					e.Effect = DragDropEffects.Copy;
				else
				{
					e.Effect = DragDropEffects.None;
					this.CurrentDragHighlightNode = null;
					return;
				}
				// Only Drag/Drop to the Feed Tree control allowed...
				Point p = new Point(e.X, e.Y);

				// Drag coordinates are in screen space and must be converted to tree client
				// coordinates before the hit test.
				FeedTreeNode targetNode = (FeedTreeNode)this.treeFeeds.GetNodeAt(this.treeFeeds.PointToClient(p));
				try 
				{
					// Empty space and the discovered-feeds category never accept drops.
					if (targetNode == null || targetNode is FoundFeedsCategoryNode) 
					{
						e.Effect = DragDropEffects.None;
						this.CurrentDragHighlightNode = null;
					} 
					else 
						if (targetNode != null) 
					{
						// Store highlight parent only
						if (targetNode.Type == FeedNodeType.Feed) 
						{
							// A feed target highlights its parent, unless that parent is the
							// discovered-feeds category, whose feeds can only be dragged out of
							// it.
							this.CurrentDragHighlightNode = targetNode.Parent;
							// Return None if discovered-category is one of parent nodes
							// This feature is used to delete/move feeds from this category only
							if (this.CurrentDragHighlightNode!= null && 
								this.CurrentDragHighlightNode.Equals(this._foundFeedsCategoryNode))
							{
								e.Effect = DragDropEffects.None;
								this.CurrentDragHighlightNode = null;
							}
						} 
						else if (targetNode.Type == FeedNodeType.Category || 
							this.GetRoot(RootFolderType.MyFeeds).Equals(targetNode)) 
						{
							// Categories and the My Feeds root accept drops; any other node, such
							// as a smart folder, is refused.
							this.CurrentDragHighlightNode = targetNode;
						} 
						else 
						{
							e.Effect = DragDropEffects.None;
							this.CurrentDragHighlightNode = null;
						}
					}
				}
				catch(Exception)
				{}

			} else {
				// File drops are accepted anywhere in the tree with no highlight;
				// OnTreeFeedsDragDrop imports the first file.
				if(e.Data.GetDataPresent(DataFormats.FileDrop,false)) {
					e.Effect = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
					return;
				}
				// Any other data format clears all drag state.
				e.Effect = DragDropEffects.None;
				this.CurrentDragHighlightNode = null;
				this.CurrentDragNode = null;
			}
		}

		/// <summary>
		/// All sub node sets are handled in the DragEnter! We need only
		/// to handle the scroll position here.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeFeedsDragOver(object sender, DragEventArgs e) {
			// handle file-list drop			
			if(e.Data.GetDataPresent(DataFormats.FileDrop,false)) {
				// Drag-over repeats the checks from DragEnter for each position of the cursor;
				// file lists are accepted at once and skip the autoscroll below.
				e.Effect = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
				return;
			}
			

			// handle feed/category URL string drop
			if (e.Data.GetDataPresent(DataFormats.Text)) {
				
				// Effect is chosen in the same Link, Move, Copy order as in DragEnter.
				if ((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
					e.Effect = DragDropEffects.Link;
				else if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move) 
					e.Effect = DragDropEffects.Move;
				else if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) 
					e.Effect = DragDropEffects.Copy;
				else
				{
					e.Effect = DragDropEffects.None;
					this.CurrentDragHighlightNode = null;
					return;
				}

				// Only Drag/Drop to the Feed Tree control allowed...
				Point p = this.FeedPointToClient(new Point(e.X, e.Y));

				// Uses the wrapper methods to hit-test in tree client coordinates.
				FeedTreeNode targetNode = (FeedTreeNode)this.FeedGetNodeAt(p);

				if(targetNode == null || targetNode is FoundFeedsCategoryNode) { // do not allow drag/copy to discovered-category
					e.Effect = DragDropEffects.None;
					this.CurrentDragHighlightNode = null;
				}
				else
					if ((this.CurrentDragNode != null) && (this.CurrentDragNode.Equals(this._foundFeedsCategoryNode)))
				{
					// check dragging from discovered-category, do not allow it
					e.Effect = DragDropEffects.None;
					// Refuses a drag whose source is the discovered-feeds category node itself.
					this.CurrentDragHighlightNode = null;
				}
				else {
					if (targetNode != null) {	
						// Store highlight parent only:
						if (e.Data.GetData(DataFormats.Text).Equals("listview")) {
							// The text "listview" marks items dragged from the item list; it is
							// accepted only on the smart folder whose caption equals the
							// flagged-items resource text.
							e.Effect = DragDropEffects.Copy;
							if(targetNode.Type == FeedNodeType.SmartFolder && targetNode.Text.Equals(Resource.Manager["RES_FeedNodeFlaggedFeedsCaption"])) {
								this.CurrentDragHighlightNode = targetNode;
							} else {
								e.Effect = DragDropEffects.None;
								this.CurrentDragHighlightNode = null;
							}
						}
						else if (targetNode.Type == FeedNodeType.Feed) {
							// Assumes a feed always has a parent; the highlight equality check on
							// the next line would throw otherwise.
							this.CurrentDragHighlightNode = targetNode.Parent;
							//check dragging into discovered-category, do not allow it:
							if(this.CurrentDragHighlightNode.Equals(this._foundFeedsCategoryNode))
							{
								e.Effect = DragDropEffects.None;
								this.CurrentDragHighlightNode = null;
							}
						} else if (targetNode.Type == FeedNodeType.Category || 
									this.GetRoot(RootFolderType.MyFeeds).Equals(targetNode) ) {
							this.CurrentDragHighlightNode = targetNode;
						} else {
							e.Effect = DragDropEffects.None;
							this.CurrentDragHighlightNode = null;
						}
					}						
				}
				
				// Handle scrolling
				int treeHeight = this.treeFeeds.ClientSize.Height;
				// Autoscroll band in pixels. Example: with a client height of 300, y=280 gives
				// 280+25=305>300 and scrolls one line down, and y=10 is below 25 and scrolls one
				// line up; each DragOver event scrolls once more.
				int scrollMargin = 25;
				if (p.Y + scrollMargin > treeHeight) {
					Win32.SendMessage(this.treeFeeds.Handle, WM_VSCROLL, SB_LINEDOWN, 0);
				} else {
					if (p.Y < scrollMargin) 
						Win32.SendMessage(this.treeFeeds.Handle, WM_VSCROLL, SB_LINEUP, 0);
				}

			} else {
				e.Effect = DragDropEffects.None;
				this.CurrentDragHighlightNode = null;
			}
		}

		private void OnTreeFeedsDragDrop(object sender, DragEventArgs e) {
			
			// The highlight is cleared first, so a drop on any node leaves no painted node behind.
			this.CurrentDragHighlightNode = null;
			
			Point p = new Point(e.X, e.Y);

			FeedTreeNode targetNode = 
				(FeedTreeNode)this.treeFeeds.GetNodeAt(this.treeFeeds.PointToClient(p));

			if (targetNode != null) {
				// DropEffect for targetNode is checked already	
				
				FeedTreeNode sourceNode = this.CurrentDragNode;

				//move feed:
				if (targetNode.Type == FeedNodeType.Feed) {
					// Dropping on a feed means dropping into its category.
					targetNode = targetNode.Parent;
				} 

				if (sourceNode != null)	{	
					try {
						// Internal drags are moved with MoveNode; any exception from the move is
						// caught and ignored, so a failed move leaves the drop silent.
						this.MoveNode(sourceNode, targetNode);	
					} catch( Exception ) {
					}

					//copy feed:
				} else if (e.Data.GetData(DataFormats.FileDrop) != null)	{ // Files (OPML)
					// Only the first file of a multi-file drop is imported.
					string[] filenames = (string[])(e.Data.GetData(DataFormats.FileDrop));                             

					if (filenames != null)
						this.owner.CmdImportFeeds(filenames[0]);

				} else	if (e.Data.GetData(DataFormats.Text) != null)	{ // feed url or internal listview drag

					string url = (string)e.Data.GetData(DataFormats.Text);
					//text from normal drag/drop: feed or category:
					try {
						// Builds a Uri only to test the text; a string that is not an absolute URI
						// throws UriFormatException and falls through to the list-view case.
						new Uri(url); //strong assumption: this is a valid feed url
						// Dropping on the My Feeds root yields a null category, so the new feed
						// has no category.
						string targetCategory = this.BuildCategoryStoreName(targetNode);
						// Brings the window forward before the new-feed command runs, since the
						// drag may have come from another application.
						Win32.SetForegroundWindow(this.Handle);
						this.owner.CmdNewFeed(targetCategory, url, "[New Feed]");
				
					} catch (UriFormatException) {
						//text from internal listview drag:
						if (e.Data.GetData(DataFormats.Text).Equals("listview")) { // mark as flagged
							// Items dragged from the list view are flagged for follow-up through
							// the OnMarkFeedItemsFlagged event.
							MarkFeedItemsFlagged(Flagged.FollowUp);
							}
						}	
					}
				}
			// Reset even when there was no target node, so no stale source survives into the next
			// drag.
			this.CurrentDragNode = null;
		}
	
		/// <summary>
		/// Plain accessor with no side effects, unlike CurrentDragHighlightNode.
		/// </summary>
		public FeedTreeNode CurrentDragNode {
			get {
				return this._currentDragNode;
			}
			set {
				this._currentDragNode = value;
			}
		}

		/// <summary>
		/// returns the root feed node satisfying the required rootNode.
		/// </summary>
		internal FeedTreeNode GetRoot(RootFolderType rootFolder) {
			
			// Roots are found by position: My Feeds is Nodes[0] and smart folders Nodes[1] of the
			// feeds tree, and Favorite is the first bookmarks node; each returns null while its
			// tree has too few nodes.
			switch (rootFolder) {
				case RootFolderType.MyFeeds:
					if (this.treeFeeds.Nodes.Count > 0)
						return (FeedTreeNode)this.treeFeeds.Nodes[0];
					break;
				case RootFolderType.SmartFolders:
					if (this.treeFeeds.Nodes.Count > 1)
						return (FeedTreeNode)this.treeFeeds.Nodes[1];
					break;
				case RootFolderType.Favorite:
					if (this.BookNodes.Count > 0)
						return (FeedTreeNode)this.BookNodes[0];
					break;
			}
			return null;
		}

		public FeedTreeNode CurrentDragHighlightNode {
			get {
				return this._currentDragHighlightNode;
			}
			// Changing the highlight restores the old node's colours and raises expand-stop, then
			// paints the new node.
			set {
				if (this._currentDragHighlightNode != null) {
					// Assigning the same node again skips the restore and the stop event, but
					// still repaints and may raise expand-start again.
					if (this._currentDragHighlightNode != value) {
						this._currentDragHighlightNode.BackColor = this.treeFeeds.BackColor;
						this._currentDragHighlightNode.ForeColor = this.treeFeeds.ForeColor;
						// delay-execute:
						this.OnTreeNodeExpandStop();
					}
				}
				this._currentDragHighlightNode = value;

				if (this._currentDragHighlightNode != null) {
					this._currentDragHighlightNode.BackColor = SystemColors.Highlight;
					this._currentDragHighlightNode.ForeColor = SystemColors.HighlightText;
					// Only collapsed nodes with children start the expand timer, so hovering
					// during a drag can open a category.
					if (this._currentDragHighlightNode.Nodes.Count > 0 && ! this._currentDragHighlightNode.IsExpanded) {
						// delay-execute:
						this.OnTreeNodeExpandStart();
					}
				}
			}
		}

		public void MarkFeedItemsFlagged(Flagged flag) {
			// Nothing happens when no handler is attached.
			if (this.OnMarkFeedItemsFlagged != null)
				this.OnMarkFeedItemsFlagged(flag);
		}

		private void OnTreeFeedsGiveFeedback(object sender, GiveFeedbackEventArgs e) {

		}

		private void OnTreeFeedsQueryContiueDrag(object sender, QueryContinueDragEventArgs e) {
		}

		/// <summary>
		/// Feed/Category moving
		/// </summary>
		/// <param name="theNode"></param>
		/// <param name="target"></param>
		public void MoveNode(FeedTreeNode theNode, FeedTreeNode target) {
			
			// Returns when the target is the node itself or lies below it; example: moving "News"
			// into "News\Tech" finds "News" among Tech's ancestors and stops.
			if (theNode == null || target == null) return;
			for (FeedTreeNode n = target; n != null; n = n.Parent)
				if (theNode == n) return;	// the node itself or a node below it

			if (theNode.Type == FeedNodeType.Feed ) {
				
				// A discovered feed is not moved: it is taken out of the discovered category and
				// subscribed in the target category, using its URL (Tag) and name (Key).
				if (theNode.Parent == this._foundFeedsCategoryNode) {	// a discovered feed is subscribed where it is dropped
					this.RemoveFoundFeedNode(theNode);
					this.owner.CmdNewFeed(this.BuildCategoryStoreName(target), (string)theNode.Tag, theNode.Key);
					return;
				}

				// The feed record's category changes first, and a new category string is added to
				// the Categories list, matching WalkdownThenRenameFeedCategory.
				feedsFeed f = (feedsFeed)this.owner.FeedHandler.FeedsTable[theNode.Tag];
				string targetCategory = this.BuildCategoryStoreName(target);
				f.category = targetCategory;

				this.owner.FeedlistModified= true;		//settings
				if (targetCategory != null && !this.owner.FeedHandler.Categories.Contains(targetCategory))
					this.owner.FeedHandler.Categories.Add(targetCategory);

				// counters:
				this.treeFeeds.BeginUpdate();

				// Unread counts are removed from the old parent chain before removal and added to
				// the new chain after insertion; both calls pass the node's parent at that moment,
				// so the order of the calls matters.
				if (theNode.UnreadCount > 0) {
					theNode.UpdateReadStatus(theNode.Parent, -theNode.UnreadCount);
				}
				theNode.Parent.Nodes.Remove(theNode);
				target.Nodes.Add(theNode);
				if (theNode.UnreadCount > 0) {
					theNode.UpdateReadStatus(theNode.Parent, theNode.UnreadCount); 
				}

				// Expands the ancestors as needed so the moved node is visible.
				theNode.EnsureVisible();
				this.treeFeeds.EndUpdate();

				return;
			}

			if (theNode.Type == FeedNodeType.Category ) {
				
				// The old store name must be computed while the node is still at its old position.
				// Example: "Tech" under "News" moved to the root changes "News\Tech" into "Tech".
				string oldCategory = this.BuildCategoryStoreName(theNode);

				// counters:
				this.treeFeeds.BeginUpdate();

				if (theNode.UnreadCount > 0) {
					theNode.UpdateReadStatus(theNode.Parent, -theNode.UnreadCount);
				}
				theNode.Parent.Nodes.Remove(theNode);
				target.Nodes.Add(theNode);
				// 1. update category list and all feed details:
				string targetCategory = this.BuildCategoryStoreName(theNode);
				// Categories are renamed and every feed below is re-pointed only after the node is
				// at its new place, because the new name comes from its new FullPath.
				this.RenameCategories(oldCategory, targetCategory);
				this.WalkdownThenRenameFeedCategory(theNode, targetCategory);
				this.owner.FeedlistModified = true;
				// 2: update counters:
				if (theNode.UnreadCount > 0) {
					theNode.UpdateReadStatus(theNode.Parent, theNode.UnreadCount);
				}
				theNode.EnsureVisible();
				this.treeFeeds.EndUpdate();			
			}
		}
		#region Bookmarks related stuff

		private void OnTreeBookmarksMouseUp(object sender, MouseEventArgs e) {
			if (this.OnBookMouseUp != null)
				this.OnBookMouseUp(sender, e);
		}
		public void BookBeginUpdate() {
			this.treeBookmarks.BeginUpdate();
		}
		public void BookEndUpdate() {
			this.treeBookmarks.EndUpdate();
		}

		public Font BookFont {
			set {
				this.treeBookmarks.Font = value;
			}
		}
		public Color BookForeColor {
			set {
				this.treeBookmarks.ForeColor = value;
			}
		}
		/// <summary>
		/// Live collection of the bookmarks tree; GetRoot(Favorite) also reads it.
		/// </summary>
		public TreeNodeCollection BookNodes {
			get {
				return this.treeBookmarks.Nodes;
			}
		}
		/// <summary>
		/// Lets callers on other threads know whether to marshal calls onto the bookmarks tree's
		/// thread.
		/// </summary>
		public bool BookInvokeRequired {
			get {
				return this.treeBookmarks.InvokeRequired;
			}
		}

		public TreeNode BookSelectedNode {
			get {return this.treeBookmarks.SelectedNode; }
			set {this.treeBookmarks.SelectedNode = value; }
		}

		public bool BookLabelEdit {
			set { this.treeBookmarks.LabelEdit = value; }
		}

		public System.Windows.Forms.ImageList BookImageList {
			set { this.treeBookmarks.ImageList = value; }
		}

		#endregion

		#region Feed TreeView related stuff

		/// <summary>
		/// Must be paired with FeedEndUpdate, or the tree stops repainting.
		/// </summary>
		public void FeedBeginUpdate() {
			this.treeFeeds.BeginUpdate();
		}

		public void FeedEndUpdate() { 
			this.treeFeeds.EndUpdate();
		}

		public bool FeedLabelEdit {
			get { return this.treeFeeds.LabelEdit; }
			set { this.treeFeeds.LabelEdit = value; }
		}

		public bool FeedAllowDrop {
			get { return this.treeFeeds.AllowDrop; }
			set { this.treeFeeds.AllowDrop = value; }
		}

		/// <summary>
		/// Expects tree client coordinates; pair it with FeedPointToClient for screen points.
		/// </summary>
		public TreeNode FeedGetNodeAt(Point pt) {
			return this.treeFeeds.GetNodeAt(pt);
		}

		public Point FeedPointToClient(Point p) {
			return this.treeFeeds.PointToClient(p);
		}

		public Size FeedClientSize {
			get { return this.treeFeeds.ClientSize; }
		}

		public ContextMenu FeedContextMenu {
			set { this.treeFeeds.ContextMenu = value; }
		}

		public bool FeedFocused {
			get { return this.treeFeeds.Focused; }
		}

		public Font FeedFont {
			set { this.treeFeeds.Font = value; }
		}

		public Color FeedForeColor {
			set { this.treeFeeds.ForeColor = value; }
		}

		public TreeNodeCollection FeedNodes {
			get {return this.treeFeeds.Nodes; }
		}
		
		public Point FeedLocation {
			get { return this.treeFeeds.Location; }
		}

		/// <summary>
		/// Lets callers on other threads know whether to marshal calls onto the feeds tree's
		/// thread.
		/// </summary>
		public bool FeedInvokeRequired {
			get { return this.treeFeeds.InvokeRequired; }
		}

		public void FeedFocus() {
			// Focuses this host control, not the feeds tree itself.
			this.Focus();
		}

		public System.Windows.Forms.ImageList FeedImageList {
			set { this.treeFeeds.ImageList = value; }
		}

		public bool FeedSorted {
			set { this.treeFeeds.Sorted = value; }
		}

		
		#endregion

		#region Internal fields access
		/// <summary>
		/// Font and colour are copied into the smart-folder and discovered-category nodes when
		/// those are set up, so they must be assigned before PopulateTreeSpecialFeeds to take
		/// effect.
		/// </summary>
		private Font _fntNormal;
		public Font FntNormal {
			set {
				this._fntNormal = value;
			}
		}

		private Color _normalFontColor;
		public Color NormalFontColor {
			set {
				this._normalFontColor = value;
			}
		}

		/// <summary>
		/// Smart-folder views of the special nodes; each is null until PopulateTreeSpecialFeeds has
		/// run.
		/// </summary>
		public ISmartFolder NewItemsNode {
			get {
				return (this._newItemsNode as ISmartFolder);
			}
		}
		public ISmartFolder ExceptionNode {
			get {
				return (this._feedExceptionsNode as ISmartFolder);
			}
		}
		public ISmartFolder FlaggedFeedsNode {
			get {
				return (this._flaggedFeedsNode as ISmartFolder);
			}
		}
		public ISmartFolder SentItemsNode {
			get {
				return (this._sentItemsNode as ISmartFolder);
			}
		}

		#endregion

		public void AddFeedToFoundFeedCategoryNode(feedsFeed f) {	//async callback
			// Discovered feeds use image 4 and the normal feed menu, and their Tag holds the feed
			// link that MoveNode and GetFoundFeedUrls later read.
			FeedNode newFeedNode = new FeedNode(f.title, 4, 4, this._treeFeedContextMenu);
			newFeedNode.Tag = f.link;

			// are we the first:
			if (this._foundFeedsCategoryNode.Parent == null)
				this.AddFoundFeedsCategoryNode();

			// Requires _foundFeedsCategoryNode to exist already; the check above only re-attaches
			// it when it has been detached from the tree.
			this._foundFeedsCategoryNode.Nodes.Add(newFeedNode);
			// The unread count from the FeedHandler is pushed into the node and its parents.
			newFeedNode.UpdateReadStatus(newFeedNode, this.owner.FeedHandler.GetNumberOfUnreadItems(f));
			this._foundFeedsCategoryNode.MoveToDiscovered();
		}

		private void AddFoundFeedsCategoryNode() {
			// The category node is created only once; later calls only re-attach the same
			// instance.
			if (this._foundFeedsCategoryNode== null) {
				this._foundFeedsCategoryNode = new FoundFeedsCategoryNode(Resource.Manager["RES_FoundFeedsCategoryNodeName"],
					18, 18, null, false, false);
				this._foundFeedsCategoryNode.NormalFont = this._fntNormal;
				this._foundFeedsCategoryNode.ForeColor = this._normalFontColor;
			}
			if (this._foundFeedsCategoryNode.Parent != null)
				return;
			// Needs the smart-folders root at Nodes[1]; GetRoot returns null before that exists.
			this.GetRoot(RootFolderType.SmartFolders).Nodes.Add(this._foundFeedsCategoryNode);
		}

		internal ArrayList GetFoundFeedUrls() {
			ArrayList list = new ArrayList();
			// Collects the Tag (feed URL) of each discovered feed in tree order; the list is empty
			// when there are none.
			FeedTreeNode child = this._foundFeedsCategoryNode.FirstNode;
			while (child != null) {
				list.Add((string)child.Tag);
				child = child.NextNode;
			}
			return list;
		}

		/// <summary>
		/// Takes one feed out of the discovered-feeds category.
		/// </summary>
		internal void RemoveFoundFeedNode(FeedTreeNode node) {
			// The node's unread contribution is zeroed before removal so the category counter
			// drops; when the last feed goes, the category returns to its normal state.
			node.UpdateReadStatus(node, 0);
			node.Remove();
			if (this._foundFeedsCategoryNode.Nodes.Count == 0)
				this._foundFeedsCategoryNode.MoveToNormal();
		}

		internal void DeleteFoundFeedNodes() {
			// The children are cleared first, then the category's own counter is zeroed; the node
			// stays attached.
			this._foundFeedsCategoryNode.Nodes.Clear();
			this._foundFeedsCategoryNode.UpdateReadStatus(this._foundFeedsCategoryNode, 0);
			this._foundFeedsCategoryNode.MoveToNormal();
		}
		
		/// <summary>
		/// Rebuilds the smart-folders root with four new nodes. Each gets the normal font and
		/// colour, its feed link as Tag, and a fresh unread count. The discovered-feeds category is
		/// then re-attached.
		/// </summary>
		public void PopulateTreeSpecialFeeds(ArrayList categories, Hashtable feedsTable, string defaultCategory) {
			
			this.treeFeeds.BeginUpdate();
			
			FeedTreeNode root = this.GetRoot(RootFolderType.SmartFolders);
			// Clearing also detaches the existing discovered-feeds node, which lets
			// AddFoundFeedsCategoryNode re-add the same instance at the end.
			root.Nodes.Clear();
			root.NormalFont = this._fntNormal;
			root.ForeColor = this._normalFontColor;

			//Exceptions

			this._feedExceptionsNode = new ExceptionReportNode(Resource.Manager["RES_FeedNodeFeedExceptionsCaption"],
				6, 6, this._treeLocalFeedContextMenu);
			this._feedExceptionsNode.NormalFont = this._fntNormal;
			this._feedExceptionsNode.ForeColor = this._normalFontColor;
			this._feedExceptionsNode.Tag = SpecialFeeds.ExceptionManager.GetInstance().link;
			this.ExceptionNode.UpdateReadStatus();

			//Flagged items

			this._flaggedFeedsNode = new FlaggedItemsNode(owner.FlaggedItemsFeed, owner.FlaggedItemsFeed.title, 
				7, 7, this._treeLocalFeedContextMenu);
			this._flaggedFeedsNode.NormalFont = this._fntNormal;
			this._flaggedFeedsNode.ForeColor = this._normalFontColor;
			this._flaggedFeedsNode.Tag = owner.FlaggedItemsFeed.link;
			this.FlaggedFeedsNode.UpdateReadStatus();
			
			//Sent Items

			this._sentItemsNode = new SentItemsNode(owner.SentItemsFeed, owner.SentItemsFeed.title, 
				8, 8, this._treeLocalFeedContextMenu);
			this._sentItemsNode.NormalFont = this._fntNormal;
			this._sentItemsNode.ForeColor = this._normalFontColor;
			this._sentItemsNode.Tag = owner.SentItemsFeed.link;
			this.SentItemsNode.UpdateReadStatus();

			this._newItemsNode = new NewItemsNode(owner.NewItemsFeed, owner.NewItemsFeed.title, 
				8, 8, this._newItemsNodeContextMenu);
			this._newItemsNode.NormalFont = this._fntNormal;
			this._newItemsNode.ForeColor = this._normalFontColor;
			this._newItemsNode.Tag = owner.NewItemsFeed.link;
			this.NewItemsNode.UpdateReadStatus();

			// Add these to the treeview
			root.Nodes.AddRange(new TreeNode[] {this._newItemsNode, this._flaggedFeedsNode, this._sentItemsNode, this._feedExceptionsNode});

			// Discovered Category
			AddFoundFeedsCategoryNode();
			
			// The smart-folders root is expanded after rebuilding, and the single EndUpdate below
			// repaints once.
			root.Expand();
			
			this.treeFeeds.EndUpdate();
		}

		
		public bool FirstBookmarksDisplay {
			// Lets the owner reset the lazy-load flag so the next switch to the bookmarks pane
			// reloads them.
			set { this._firstBookmarksDisplay = value; }
		}

		private void SelectedPaneChanged(object sender, System.EventArgs e)
		{
			// The bookmarks pane is identified by comparing its caption with the resource text it
			// was given in InitBarSetting; bookmarks load only on the first such switch.
			if (this.navigationLeftBar.SelectedPane.Text.Equals(Resource.Manager["RES_BookmarkFolderName"]) &&
				_firstBookmarksDisplay == false)
			{
				this._firstBookmarksDisplay = true;
				this.owner.LoadBookmarks(null);
			}
		}

		private void ShowNavigationPaneOptions(object sender, System.EventArgs e)
		{
			// Shows a fixed informational message and does nothing else.
			System.Windows.Forms.MessageBox.Show("현재 버젼에서는 지원하지 않습니다.");
		}
	}
}
