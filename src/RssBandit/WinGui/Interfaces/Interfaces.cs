using RssComponents;
using RssBandit.WinGui.Controls;

namespace RssBandit.WinGui.Interfaces
{
	/// <summary>A user command that the CommandMediator enables and disables by its id.</summary>
	public interface ICommand
	{
		string CommandID { get; }
		bool Enabled { get; set; }
	}

	public delegate void ExecuteCommandHandler(ICommand sender);

	/// <summary>A tree node that shows a local feed (new items, flagged items, errors ...).</summary>
	public interface ISmartFolder
	{
		/// <summary>Puts the number of unread items of the folder's feed onto the node.</summary>
		void UpdateReadStatus();
	}

	public delegate void EventMarkFeedItemsFlagged(Flagged flag);
	public delegate void EventFeedsTreeClick(FeedTreeNode node);
	public delegate void EventTreeNodeExpandTimer();
	public delegate void EventGuiStateFeedback(string text);
}
