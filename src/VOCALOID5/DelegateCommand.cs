/*
 * Command base class that holds a can-execute predicate and an execute action, set by subclasses
 * through Set. Both checks also require App.ContentRenderDone and no command already running.
 * Execute raises the App.RunningCommand flag for the duration of the action, so no command can
 * start while another runs.
 */
using System;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5
{
	/// <summary>
	/// コマンドを作るための基底実装
	/// </summary>
	public class DelegateCommand : System.Windows.Input.ICommand
	{
		protected Func<object, bool>	_canExecute;
		protected Action<object>		_execute;

		/// <summary>
		/// Forwards subscriptions to CommandManager.RequerySuggested, so WPF re-queries CanExecute
		/// whenever it re-evaluates commands, with no explicit raise.
		/// </summary>
		public event EventHandler CanExecuteChanged 
		{
			add {
				CommandManager.RequerySuggested += value;
			}
			remove {
				CommandManager.RequerySuggested -= value;
			}
		}

		public void SetCanExecute(Func<object, bool> canExecute) {
			_canExecute = canExecute;
		}

		public void Set(Action<object> execute) {
			Set((obj) => {
				return true;
			}, execute);
		}

		public void Set(Func<object, bool> canExecute, Action<object> execute) {
			_canExecute = canExecute;
			_execute = execute;
		}

		/// <summary>
		/// Copies this command's predicate and action onto another command; a null target is
		/// ignored.
		/// </summary>
		public void Connect(DelegateCommand command) {
			if (command == null) { return; }
			command.Set(_canExecute, _execute);
		}

		public bool CanExecute(object parameter) {
			if (_canExecute == null) { return false; }
			if (_execute == null) { return false; }
            // Commands stay disabled until content has rendered, and while another command is
            // running.
            if (!App.ContentRenderDone) { return false; }
            if (App.RunningCommand) { return false; }
			return _canExecute(parameter);
		}

		public void Execute(object parameter) {
			if (_execute == null) { return; }
            if (!App.ContentRenderDone) { return; }
            if (App.RunningCommand) { return; }
			try {
                // The finally clears the flag even if the action throws; otherwise every command
                // would stay disabled.
                App.RunningCommand = true;
				_execute(parameter);
			}
			finally {
				App.RunningCommand = false;
			}
		}
    }
}
