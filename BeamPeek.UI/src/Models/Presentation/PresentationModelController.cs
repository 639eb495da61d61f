using System.Collections;
using System.Collections.Generic;
using EvsaLix.Results;
using System.Linq;
using EvsaLix.Results.Presentation;
using EvsaLix.UI.Results.Presentation;
using EvsaLix.UI.UserInput;
using System;
using EvsaLix.Composition;
using EvsaLix.UI;
using EvsaLix.UI.UserInput.Results;
using EvsaLix.Results.Utilities;
using BeamPeek.Interfaces.ResultEngine.History;

namespace BeamPeek.UI.Models.Presentation
{
    /// <summary>
    /// Presentation Model controller to manage IPresentationModels creation, recomputation, and disposal 
    /// </summary>
    public class PresentationModelController : IDisposable
    {
        private BeamPeekPresentationCollection _presentationModelCollection;
        private DataReelController _dataReelController;
        private DataReel_History _dataReelHistory;


        /// <summary>
        /// Constructor for the Results Collection
        /// </summary>
        /// <param name="dataReelController">The data reel controller used to get the current data reels for data</param>
        /// <param name="presentationModelColleciton">The ModelCollection that contains all presentation models to be displayed in the UI</param>

        public PresentationModelController(DataReelController dataReelController, BeamPeekPresentationCollection presentationModelColleciton)
        {
            _presentationModelCollection = presentationModelColleciton;
            _dataReelController = dataReelController;
            _dataReelHistory = _presentationModelCollection.HistoryReel as DataReel_History;
        }


        /// <summary>
        /// Create a result view model from this collection
        /// </summary>
        /// <param name="resultReel">The reel that the result will use. If null, the collection will use its own reel</param>
        /// <returns></returns>
        public LightboxResultPicker CreateResultModel(DataReel resultReel = null)
        {

            // A null result from this cast makes the OrderBy below throw.
            ResultCollection runningDetails = _dataReelHistory.DataReelCollection.ResultDefinitionCollectionForFrame(_dataReelController.FrameNumber) as BeamPeekResultObjectCollection;

            // Sorting by display text gives the picker an alphabetical order.
            IEnumerable<KeyValuePair<string, IResultDefinition>> sorted_list = runningDetails.AsDictionary.OrderBy(q => q.Value.DisplayDescription);

            using (var f = new ResultDefinitionCollection())
            {
                // The library reference is set before any definitions are added.
                f.SetLibraryRef(RC.RESULT.CONFIGURATION.DETAILS);

                foreach (var rez in sorted_list)
                {
                    // Entries with the invalid ID are left out so they cannot be offered for
                    // picking.
                    if (rez.Value.ID != RC.RESULT.INVALID_ID)
                        f.Add(rez.Value);
                }


                var pickerRequest = LightboxRequest.PickerRequest(SPResource.SelectResult);
                // Only the IDs are passed to the filter, so the lightbox does not depend on f
                // after it is disposed here.
                var filter = new RequestablePickerFilter(f.ResultIDs);
                var lb = RequestableResultUX.PickerLightbox((IRequestPicker)pickerRequest, filter);
                return lb;
            }
        }


        #region IDisposable support
        /// <summary>
        /// Dispose of resources, called by the client
        /// </summary>
        public void Dispose()
        {
            // Only the references are dropped; this class disposes nothing it owns.
            _presentationModelCollection = null; 
            _dataReelController = null;
        }
        #endregion
    }

}
