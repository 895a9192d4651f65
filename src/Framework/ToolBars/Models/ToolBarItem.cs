/*
 * A toolbar button whose action yields Caliburn IResult steps. An item without an action yields an
 * empty result list.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace SignalStudio.Framework.ToolBars.Models
{
	public class ToolBarItem : StandardToolBarItem
	{
		private Func<IEnumerable<IResult>> _execute;

		public ToolBarItem(string text)
			: base(text)
		{
		}

		public ToolBarItem(string text, Func<IEnumerable<IResult>> execute)
			: base(text)
		{
			_execute = execute;
		}

		public ToolBarItem(string text, Func<IEnumerable<IResult>> execute, Func<bool> canExecute)
			: base(text, canExecute)
		{
			_execute = execute;
		}

		public ToolBarItem WithSync(Action action)
		{
			// Replaces any action given to a constructor with the plain action wrapped by
			// ToSyncResults. It returns the same item so calls can chain.
			_execute = () => action.ToSyncResults();
			return this;
		}
		
		public IEnumerable<IResult> Execute()
		{
			if (_execute == null)
				return new IResult[0];

			return _execute();
		}
	}
}
