/*
 * Carries one report's display values: frame and laser result lists, text fields and two bitmaps.
 * The constructor keeps the lists as passed and turns the remaining inputs into strings with units
 * and labels. After construction only the beam width basis and the two graphics can be replaced.
 */
using Fenreria.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BeamPeek.UI
{
    /// <summary>
    /// Holds report values already formatted as display strings with their units.
    /// </summary>
    public class BeamPeekReportData : IDisposable
    {
        public IList<ReportResultsInfo> FrameInfo { get; }
        public IList<ReportResultsInfo> LaserInfo { get; }
        public int FrameCountValue { get; }
        public string FrameCountField { get; }
        public string Comment { get; }
        public string Wavelength { get; }
        public string BeamWidthBasis { get; set; }
        public Bitmap CausticFitGraphic { get; set; }
        public Bitmap ThreeDimensionalGraphic { get; set; }
        public string SerialNumber { get; }
        public string FocalPlaneOffset { get; }
        public string XOffset { get; }
        public string YOffset { get; }
        public string Alias { get; }

        /// <summary>
        /// The lists are stored as the caller's own instances, so later changes to them show
        /// through here.
        /// </summary>
        public BeamPeekReportData(IList<ReportResultsInfo> frameResults, IList<ReportResultsInfo> laserResults,
            string comment,
            double wavelength,
            int sampleSize,
            string serialNumber,
            string alias,
            string beamWidthBasis,
            string focalPlaneOffset,
            string xOffset,
            string yOffset)
        {
            FrameInfo = frameResults;
            LaserInfo = laserResults;
            Comment = comment;
            // Rounded to whole nanometres; 632.8 becomes "633 nm".
            Wavelength = wavelength.ToString("F0") + " nm";
            FrameCountValue = sampleSize;
            SerialNumber = serialNumber;
            Alias = alias;
            BeamWidthBasis = beamWidthBasis;
            // Only a unit is appended, with no label, so "2" gives "2 mm"; a null input yields "
            // mm" because concatenation treats null as empty.
            FocalPlaneOffset = focalPlaneOffset + " mm";
            // Offsets are labelled and given units here, so "1.5" becomes "X: 1.5 mm".
            XOffset = "X: " + xOffset + " mm";
            YOffset = "Y: " + yOffset + " mm";
        }

        /// <summary>
        /// The body is empty, so disposing leaves both bitmaps untouched.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
