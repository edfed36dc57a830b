using System;
using System.Collections;
using System.Windows.Forms;
using RssBandit.WinGui.Interfaces;
using RssBandit.WinGui.Utility;

namespace RssBandit.WinGui.Menus
{
	/// <summary>A context menu item that runs its handler and is switched by the mediator.</summary>
	public class AppContextMenuCommand : MenuItem, ICommand
	{
		private string commandID, captionKey, descriptionKey;
		private CommandMediator mediator;
		private ExecuteCommandHandler handler;
		private ShortcutHandler.ShortcutImageIndex imageIndex;

		public AppContextMenuCommand(string cmdId, CommandMediator mediator, ExecuteCommandHandler handler,
			string captionKey, string descriptionKey)
			: this(cmdId, mediator, handler, captionKey, descriptionKey, ShortcutHandler.ShortcutImageIndex.NewFeed) { }

		public AppContextMenuCommand(string cmdId, CommandMediator mediator, ExecuteCommandHandler handler,
			string captionKey, string descriptionKey, ShortcutHandler.ShortcutImageIndex imageIndex)
			: base(Resource.Manager[captionKey])
		{
			this.commandID = cmdId;
			this.mediator = mediator;
			this.handler = handler;
			this.captionKey = captionKey;
			this.descriptionKey = descriptionKey;
			this.imageIndex = imageIndex;
			mediator.Register(this);
		}

		public string CommandID { get { return commandID; } }

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (handler != null)
				handler(this);
		}

		/// <summary>A clone is a command of its own, registered under the same id.</summary>
		public override MenuItem CloneMenu()
		{
			AppContextMenuCommand clone = new AppContextMenuCommand(commandID, mediator, handler, captionKey, descriptionKey, imageIndex);
			clone.Shortcut = Shortcut;
			clone.ShowShortcut = ShowShortcut;
			clone.Enabled = Enabled;
			return clone;
		}
	}

	/// <summary>Enables and disables every registered command of an id.</summary>
	public class CommandMediator
	{
		private ArrayList commands = new ArrayList();

		public void Register(ICommand command)
		{
			commands.Add(command);
		}

		/// <summary>"+id" enables and "-id" disables; ids nobody registered are passed over.</summary>
		public void SetEnable(params string[] args)
		{
			foreach (string arg in args)
				foreach (ICommand c in commands)
					if (c.CommandID == arg.Substring(1))
						c.Enabled = arg[0] == '+';
		}
	}
}
