using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvsaLix.Configuration;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Enables persisting and unpersisting Processor Engine settings.
	/// </summary>
	public class ProcessorEngineSettingsWalker : SettingsWalker
	{
		/// <summary>
		/// The state version key.
		/// </summary>
		public static readonly string StateVersionKey = "ProcessorEngineStateVersion";

		/// <summary>
		/// The state version.
		/// </summary>
		public static readonly Version StateVersion = new Version(1, 0, 0, 0);

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessorEngineSettingsWalker"/> class.
		/// </summary>
		/// <param name="asyncPersistents">The async persistents.</param>
		/// <param name="persistents">The persistents.</param>
		public ProcessorEngineSettingsWalker(IReadOnlyList<IAsyncPersistent> asyncPersistents, IReadOnlyList<IPersistent> persistents)
			: base(ReservedPersisterPaths.Settings.Combine("ProcessorEngine"), asyncPersistents, persistents)
		{
		}

		/// <inheritdoc />
		protected override async Task BeforeLoadSettings(ISettingsReader settingsReader, SettingsLoadOptions options)
		{
			IPersistentStateDictionary data = await settingsReader.ReadState(ReservedSettingPaths.FileInfo).ConfigureAwait(false);
			// A missing or non-Version value is accepted, and only versions newer than this one
			// are rejected, so version 1.0 files and older still load.
			if (data[StateVersionKey] is Version stateVersion && stateVersion > StateVersion)
			{
				// Reading stops here, before the base class loads any settings.
				throw new PersistedFileVersionException("The specified file is for a newer nanoscan version and cannot be opened");
			}

			await base.BeforeLoadSettings(settingsReader, options).ConfigureAwait(false);
		}

		/// <inheritdoc />
		protected override async Task BeforePersistSettings(ISettingsWriter settingsWriter, SettingsSaveOptions options)
		{
			// The version is written under the file info path before the base settings, so loading
			// can check it first.
			var state = new PersistentStateDictionary
			{
				{ StateVersionKey, StateVersion }
			};

			await settingsWriter.PersistSettings(ReservedSettingPaths.FileInfo, state).ConfigureAwait(false);
			await base.BeforePersistSettings(settingsWriter, options).ConfigureAwait(false);
		}
	}
}
