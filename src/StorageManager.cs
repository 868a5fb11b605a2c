/*
 * Chooses the storage backend from the settings: SQL Server when UseSqlServer is set, otherwise
 * the shared XML instance under the application path. Missing administrator rights for creating
 * the database are shown to the user, and the exception is rethrown.
 */
using System;
using System.Windows.Forms;

using Microsoft.Practices.CompositeUI;

using Pelrinex.Data;

namespace Pelrinex.Data
{
    [Service(typeof(IServiceProvider))]
    internal class StorageManager
    {
        internal static IStorageManager SelectStorage()
        {
            Properties.Settings cfg = Properties.Settings.Open();
            if (cfg.UseSqlServer)
            {
                try
                {
                    return new DbStorageManager(cfg.ConnectionStringTemplate);
                }
                catch (DbStorageManager.InsufficientPrivelegesException e)
                {
                    MessageBox.Show(Properties.Resources.InsufficientPrivileges, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw;
                }
            }
            else
                return XmlStorageManager.Open(cfg.AppPath, cfg.StorageFile);
        }
    }
}
