/*
 * A view model that adds no members to ViewModelBase.
 */
using BeamPeek.Interfaces.Common;
using EvsaLix.UI.ViewModels;

namespace BeamPeek.UI.ViewModels
{
    public class ApplicationViewModel : ViewModelBase
    {
        public ApplicationViewModel()
        {

        }
    }
}
