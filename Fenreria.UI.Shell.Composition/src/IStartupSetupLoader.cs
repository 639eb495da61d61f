/*
 * Connects to a data source, maps file extensions to persistence types, and prepares file loading.
 */
using EvsaLix.UI.Configuration;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.UI.Shell.Composition
{
	public interface IStartupSetupLoader
	{
		void Connect(IDSInfo dSInfo);
		PersistenceType? GetPersistenceType(string extension);
		void PrepareForFileLoad();
	}
}
