using EvsaLix.Composition;
using EvsaLix.Results.Presentation;
using EvsaLix.UI;
using EvsaLix.UI.Results.Presentation.Views;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.UserInput.Results;
using EvsaLix.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeamPeek.UI.Models.Presentation
{
    /// <summary>
    /// Reel for the details panel in the results grid
    /// </summary>
    internal partial class PresentationDetailsReel
    {
        private DataReelB _fullDetailsReel;
        private List<IPresentationModel> _presentationModels = new List<IPresentationModel>();
        private PresentationModelSDActiveResult _detailsResult;
        private BeamPeekPresentationCollection _presentationCollection;



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="presentationCollection"></param>
        public PresentationDetailsReel(BeamPeekPresentationCollection presentationCollection)
        {
            _presentationCollection = presentationCollection;
            string name = SPResource.Details;

            // The model is built while _fullDetailsReel is still null; the real reel arrives later
            // through UpdateDetailReelAndUpdateDetailsModel.
            _detailsResult = new PresentationModelSDActiveResult(name, _fullDetailsReel);
            string imageLocation = "Details";
            _detailsResult.Icon = Composite.Instance.Resolve<IImageLoader>().LoadBitmapImage(imageLocation);
            // The list starts with the single details model, which the owning collection copies
            // into its source list.
            _presentationModels.Add(_detailsResult); 
            
            // A grid redisplay request from the details model is passed on as a results-changed
            // notification.
            _detailsResult.RaiseDisplayGrid += RedisplayGrid;

        }


        #region Public Methods
        /// <summary>
        /// Update the details panel reel and the corresponding details model
        /// </summary>
        public void UpdateDetailReelAndUpdateDetailsModel(DataReelB detailsResultReel)
        {
            // The field and the model are updated together so both always point at the same reel.
            _fullDetailsReel = detailsResultReel;
            _detailsResult.UpdateDetailsReel(_fullDetailsReel);
        }


        /// <summary>
        /// Remove the results from the collection
        /// </summary>
        public void Remove()
        {
            // Only this internal list is cleared; copies already added to the owning collection's
            // source list are not removed.
            _presentationModels.Clear();
        }


        #endregion


        #region Public Properties
        /// <summary>
        /// Get the detail models for data
        /// </summary>
        public List<IPresentationModel> DetailModels
        {
            get
            {
                return _presentationModels;
            }
        }

        /// <summary>
        /// Get the details view model
        /// </summary>
        public PresentationModelSDActiveResult DetailsViewModel
        {
            get
            {
                return _detailsResult;
            }
        }


        #endregion


        #region Private Methods

        private void RedisplayGrid(object sender, EventArgs e)
        {
            RaiseResultsChanged();
        }

        #endregion
    }
}
