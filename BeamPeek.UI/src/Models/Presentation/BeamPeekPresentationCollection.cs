using System.Collections.Generic;
using BeamPeek.Interfaces.ResultEngine;
using DynamicData;
using EvsaLix.UI.ViewModels;
using EvsaLix.Results.Presentation;
using EvsaLix.Results;
using System;
using EvsaLix.UI;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.UserInput.Results;
using System.Linq;
using EvsaLix.Results.Utilities;
using System.Collections.ObjectModel;
using EvsaLix.UI.Results.Presentation.Views;
using BeamPeek.Interfaces.ResultEngine.History;
using EvsaLix.Composition;


namespace BeamPeek.UI.Models.Presentation
{
    /// <summary>
    /// Presentation Collection for beam peek presentation models
    /// </summary>
    public class BeamPeekPresentationCollection : ViewModelBase, IPresentationModelCollection
    {
        private PresentationModelController _presentationModelController;
        private PresentationDetailsReel _fullDetailsReel;
        private ReadOnlyObservableCollection<IPresentationModel> _allPresentationModels;
        private SourceList<IPresentationModel> _allPresentationModelSource;
        private DataReel_History _dataReel;
        private ResultCollection _resultObjectCollection;
        private IResultDefinitionCollection _definitionCollection = null;
        private tResultID _minMaxID = RC.RESULT.INVALID_ID;


        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataReelController"></param>
        public BeamPeekPresentationCollection(DataReelController dataReelController)
        {
            // The cast yields null when the controller's reel is not a DataReel_History, and the
            // next line then throws; this collection only supports history reels.
            _dataReel = dataReelController.DataReel as DataReel_History;
            Name = _dataReel.Name;
            _fullDetailsReel = new PresentationDetailsReel(this);

            // The source list is the single writable store; views bind to the read-only mirror
            // built below, so every add, insert and remove must go through the source.
            _allPresentationModelSource = new SourceList<IPresentationModel>();
            _allPresentationModelSource.Connect()
                .Bind(out _allPresentationModels)
                .Subscribe();
            // The details models are added before any result the user picks, so they sit at the
            // head of the list.
            _allPresentationModelSource.AddRange(_fullDetailsReel.DetailModels);
            
            // The controller reads HistoryReel from this object, so _dataReel must already be set
            // when it is built.
            _presentationModelController = new PresentationModelController(dataReelController, this);
            DisposeWith(_presentationModelController);

            // The cast yields null if the frame's collection is not a
            // BeamPeekResultObjectCollection, and GenerateNewMeasurements would then throw.
            _resultObjectCollection = _dataReel.DataReelCollection.ResultDefinitionCollectionForFrame(dataReelController.FrameNumber) as BeamPeekResultObjectCollection;

            // This must run last, because it needs the controller, the result collection and the
            // details reel all in place.
            GenerateNewMeasurements();
        }


        #region IPresentationModelCollection implementation
        /// <summary>
        /// Get the reel name, if any
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The collection of presentation results running for the current analysis
        /// </summary>
        public ReadOnlyObservableCollection<IPresentationModel> CurrentPresentationResults
        {
            get
            {
                return _allPresentationModels;
            }
        }



        /// <summary>
        /// Returns the current history reel for this collection
        /// The history reel is the source for new measurements
        /// </summary>
        public DataReel HistoryReel
        {
            get
            {
                return _dataReel;
            }
        }

        /// <summary>
        /// A constant collection of presentation models. The models will always be present in the collection.
        /// </summary>
        public IReadOnlyCollection<IPresentationModel> ConstantPresentationModels
        {
            get
            {
                // A new list is built on every read, so callers cannot change the stored models
                // through it.
                return new List<IPresentationModel> { _fullDetailsReel.DetailsViewModel };
            }
        }

        /// <summary>
        /// Returns whether the collection shows live data
        /// </summary>
        public bool IsLive
        {
            get
            {
                // History collections replay saved runs, so they never report live data.
                return false;
            }
        }

        #endregion


        #region Public Commands

        /// <summary>
        /// Command to add a configurable result to this collection with the modal dialog
        /// </summary>
        /// <param name="resultReel"></param>
        public void AddResultWithModal(DataReel resultReel = null)
        {
            var lb = _presentationModelController.CreateResultModel(resultReel);
            // The picker is null when no result model could be made; in that case no dialog opens
            // and nothing is added.
            lb?.Show(AddResult);
        }

        /// <summary>
        /// Adds a result to be measured to this collection. 
        /// </summary>
        /// <param name="resultModal"></param>
        public void AddResult(IPresentationModel resultModal)
        {
            _allPresentationModelSource.Add(resultModal);
        }

        /// <summary>
        /// Remove the result form the collection
        /// </summary>
        /// <param name="resultModel"></param>
        public void RemoveResult(IPresentationModel resultModel)
        {
            // The details model is dropped from the details reel's own list and not from the bound
            // source, so it stays on screen here.
            if (resultModel == _fullDetailsReel.DetailsViewModel)
                _fullDetailsReel.Remove();
            else
            {
                // A model that is not present is ignored, not treated as an error.
                if (_allPresentationModelSource.Items.Contains(resultModel))
                    _allPresentationModelSource.Remove(resultModel);
            }
        }

        /// <summary>
        /// Insert a result into the collection at the given index
        /// </summary>
        /// <param name="resultModel"></param>
        /// <param name="index"></param>
        public void InsertResult(IPresentationModel resultModel, int index)
        {
            // Index equal to Count appends at the end; an out-of-range index is silently ignored.
            // For example, with 3 items, indices 0 to 3 are accepted.
            if (index <= _allPresentationModelSource.Items.Count() && index >= 0)
                _allPresentationModelSource.Insert(index, resultModel);
        }


        #endregion


        #region Private Methods

        /// <summary>
        /// Create the full result reel (new measurements) from the current result collection
        /// </summary>
        private void GenerateNewMeasurements()
        {
            DataReelB detailReel = _presentationModelController.GetDataReelForShapeDetails(_resultObjectCollection);
            // The ID is read from the same collection the detail reel was built from, so the two
            // stay matched to one frame.
            _minMaxID = _resultObjectCollection.GetResultID(RC.IX.RESULT.DETAILS.PARAMETERS.MIN_MAX_PARAM);
            _fullDetailsReel.UpdateDetailReelAndUpdateDetailsModel(detailReel);
        }


        #endregion
    }

}
