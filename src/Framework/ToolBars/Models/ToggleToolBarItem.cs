/*
 * A toolbar button that passes its current checked state to its action. Execute(true) runs while
 * checked, and an item with no action yields an empty result list.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace SignalStudio.Framework.ToolBars.Models
{
	public class ToggleToolBarItem : StandardToolBarItem
	{
		readonly Func<bool,IEnumerable<IResult>> _execute;

		bool _isChecked;
		public bool IsChecked
		{
			get { return _isChecked; }
			// The change notification is raised on every assignment, including one that repeats
			// the current value.
			set {
				_isChecked = value;
				NotifyOfPropertyChange(() => IsChecked);
			}
		}
		
		public ToggleToolBarItem(string text)
			: base(text)
		{
		}

		public ToggleToolBarItem(string text, Func<bool,IEnumerable<IResult>> execute)
			: base(text)
		{
			_execute = execute;
		}

		public ToggleToolBarItem(string text, Func<bool,IEnumerable<IResult>> execute, Func<bool> canExecute)
			: base(text, canExecute)
		{
			_execute = execute;
		}

		
		public IEnumerable<IResult> Execute()
		{
			// Items built with only text have no action and return an empty result list.
			if (_execute == null)
				return new IResult[0];
			
			return _execute(IsChecked);
		}
	}
}
