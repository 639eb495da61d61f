/*
 * Wraps another persister selector and forwards each member to it, except Setup. Setup returns the
 * inner AppSettings state, so setup reads and writes go to the application settings store instead
 * of the inner selector's Setup.
 */
using EvsaLix.UI.Configuration;
using System;

namespace BeamPeek.UI.Composition
{
	public class BeamPeekPersisterSelector : IPersisterSelector
	{
		private IPersisterSelector _selector;

		public BeamPeekPersisterSelector(IPersisterSelector selector)
		{
			_selector = selector;
		}
		/// <summary>
		/// Deliberately yields AppSettings rather than _selector.Setup.
		/// </summary>
		public ISubscribableState Setup
		{
			get
			{
				return AppSettings;
			}
		}

		public IDirectState AppSettings
		{
			get
			{
				return _selector.AppSettings;
			}
		}

		public ISubscribableState Data
		{
			get
			{
				return _selector.Data;
			}
		}

		public ISubscribableState DataSource
		{
			get
			{
				return _selector.DataSource;
			}
		}

		public IObservable<bool> IsLoadingChange
		{
			get
			{
				return _selector.IsLoadingChange;
			}
		}

		public bool IsLoading
		{
			get
			{
				return _selector.IsLoading;
			}
		}

		public IFileSystem FileSystem
		{
			get
			{
				return _selector.FileSystem;
			}
		}
	}
}
