/*
 * Keeps the window caption set to the selected data source's display name. It clears the caption
 * while a data source is being selected, sets it once the selection finishes, and drops both
 * subscriptions when disposed.
 */
using System;
using EvsaLix.Extensions;
using EvsaLix.UI.Views;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.Views.DataSource
{
   public class DataSourceCaptionWindowAttachment : DisposableBase, IWindowAttachment
   {
      private readonly IDataSourceController _dataSourceController;
      private IShell _shell;


      // Constructor
      public DataSourceCaptionWindowAttachment(IDataSourceController dataSourceController)
      {
         _dataSourceController = dataSourceController;
         ShowDataSourceName = true;

         dataSourceController.
            DataSourceSelected.
            Subscribe(_ => UpdateCaption()).
            DisposeWith(this);

         // Before a shell is attached the null-conditional calls do nothing; AttachToWindow then
         // applies the current state.
         dataSourceController.
            DataSourceSelecting.
            Subscribe(_ => _shell?.SetCaption(null)).
            DisposeWith(this);
      }


      // Properties
      public bool ShowDataSourceName { get; set; }


      public void AttachToWindow(IShell shell)
      {
         _shell = shell ?? throw new System.ArgumentNullException(nameof(shell));
         UpdateCaption();
      }

      private void UpdateCaption()
      {
         // ShowDataSourceName is read only here, so changing it takes effect on the next selection
         // or attach.
         if(_dataSourceController.CurrentDataSource != null && ShowDataSourceName)
         {
            _shell?.SetCaption(_dataSourceController.CurrentDataSource.DisplayName(false));
         }
         else
         {
            _shell?.SetCaption(null);
         }
      }
   }
}
