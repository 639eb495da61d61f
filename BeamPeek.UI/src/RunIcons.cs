/*
 * Holds a fixed catalogue of 34 shared IconDescriptor values, one per public static readonly
 * field, each built once during type initialization. Every field passes its own name through
 * nameof as the first constructor argument. As the second argument, it passes a literal made of
 * that same name followed by IconStyle. Callers read the fields directly; nothing here is computed
 * later or changed after startup.
 */
using EvsaLix.UI;

namespace BeamPeek.UI.Images;

/// <summary>
/// Being static, the class can't be instantiated, so the descriptors are only reachable as members
/// such as RunIcons.StartRun.
/// </summary>
public static class RunIcons
{
    /// <summary>
    /// For AbortRun the arguments are "AbortRun" and "AbortRunIconStyle". Renaming a field updates
    /// the nameof argument automatically but not the string literal, so both must be edited
    /// together to keep the name-plus-suffix pairing intact.
    /// </summary>
    public static readonly IconDescriptor AbortRun = new(
        nameof(AbortRun),
        "AbortRunIconStyle");

    public static readonly IconDescriptor AcceptFrame = new(
        nameof(AcceptFrame),
        "AcceptFrameIconStyle");

    public static readonly IconDescriptor AcceptRailPosition = new(
        nameof(AcceptRailPosition),
        "AcceptRailPositionIconStyle");

    public static readonly IconDescriptor AutoOutlier = new(
        nameof(AutoOutlier),
        "AutoOutlierIconStyle");

    public static readonly IconDescriptor AutoXAdjusting = new(
        nameof(AutoXAdjusting),
        "AutoXAdjustingIconStyle");

    /// <summary>
    /// The Caustic fields form a block of twelve: the prefixes AutoExcluded, Excluded and Included,
    /// each with an X and a Y suffix, and each of those with a Selected twin.
    /// </summary>
    public static readonly IconDescriptor CausticAutoExcludedX = new(
        nameof(CausticAutoExcludedX),
        "CausticAutoExcludedXIconStyle");

    /// <summary>
    /// Each Selected twin directly follows its base field, and its literal inserts Selected before
    /// IconStyle, giving "CausticAutoExcludedXSelectedIconStyle" here.
    /// </summary>
    public static readonly IconDescriptor CausticAutoExcludedXSelected = new(
        nameof(CausticAutoExcludedXSelected),
        "CausticAutoExcludedXSelectedIconStyle");

    public static readonly IconDescriptor CausticAutoExcludedY = new(
        nameof(CausticAutoExcludedY),
        "CausticAutoExcludedYIconStyle");

    public static readonly IconDescriptor CausticAutoExcludedYSelected = new(
        nameof(CausticAutoExcludedYSelected),
        "CausticAutoExcludedYSelectedIconStyle");

    public static readonly IconDescriptor CausticExcludedX = new(
        nameof(CausticExcludedX),
        "CausticExcludedXIconStyle");

    public static readonly IconDescriptor CausticExcludedXSelected = new(
        nameof(CausticExcludedXSelected),
        "CausticExcludedXSelectedIconStyle");

    public static readonly IconDescriptor CausticExcludedY = new(
        nameof(CausticExcludedY),
        "CausticExcludedYIconStyle");

    public static readonly IconDescriptor CausticExcludedYSelected = new(
        nameof(CausticExcludedYSelected),
        "CausticExcludedYSelectedIconStyle");

    public static readonly IconDescriptor CausticIncludedX = new(
        nameof(CausticIncludedX),
        "CausticIncludedXIconStyle");

    public static readonly IconDescriptor CausticIncludedXSelected = new(
        nameof(CausticIncludedXSelected),
        "CausticIncludedXSelectedIconStyle");

    public static readonly IconDescriptor CausticIncludedY = new(
        nameof(CausticIncludedY),
        "CausticIncludedYIconStyle");

    public static readonly IconDescriptor CausticIncludedYSelected = new(
        nameof(CausticIncludedYSelected),
        "CausticIncludedYSelectedIconStyle");

    /// <summary>
    /// Fields are kept in alphabetical order by name, so a new entry belongs at its sorted
    /// position.
    /// </summary>
    public static readonly IconDescriptor DataFile = new(
        nameof(DataFile),
        "DataFileIconStyle");

    public static readonly IconDescriptor DisableIgnoreBoundaries = new(
        nameof(DisableIgnoreBoundaries),
        "DisableIgnoreBoundariesIconStyle");

    public static readonly IconDescriptor DistanceSetup = new(
        nameof(DistanceSetup),
        "DistanceSetupIconStyle");

    public static readonly IconDescriptor EnableIgnoreBoundaries = new(
        nameof(EnableIgnoreBoundaries),
        "EnableIgnoreBoundariesIconStyle");

    public static readonly IconDescriptor FinishRun = new(
        nameof(FinishRun),
        "FinishRunIconStyle");

    /// <summary>
    /// FinishRunCompact is a separate descriptor with its own literal and is not derived from
    /// FinishRun.
    /// </summary>
    public static readonly IconDescriptor FinishRunCompact = new(
        nameof(FinishRunCompact),
        "FinishRunCompactIconStyle");

    public static readonly IconDescriptor FourCutsSetup = new(
        nameof(FourCutsSetup),
        "FourCutsSetupIconStyle");

    public static readonly IconDescriptor Rail = new(
        nameof(Rail),
        "RailIconStyle");

    /// <summary>
    /// The digit stays part of both arguments, giving "RailPositionPlus1" and
    /// "RailPositionPlus1IconStyle".
    /// </summary>
    public static readonly IconDescriptor RailPositionPlus1 = new(
        nameof(RailPositionPlus1),
        "RailPositionPlus1IconStyle");

    public static readonly IconDescriptor RealTimePlay = new(
        nameof(RealTimePlay),
        "RealTimePlayIconStyle");

    public static readonly IconDescriptor RealTimeStop = new(
        nameof(RealTimeStop),
        "RealTimeStopIconStyle");

    public static readonly IconDescriptor Run = new(
        nameof(Run),
        "RunIconStyle");

    public static readonly IconDescriptor RunInfo = new(
        nameof(RunInfo),
        "RunInfoIconStyle");

    public static readonly IconDescriptor RunMode = new(
        nameof(RunMode),
        "RunModeIconStyle");

    public static readonly IconDescriptor RunSetup = new(
        nameof(RunSetup),
        "RunSetupIconStyle");

    public static readonly IconDescriptor StartRun = new(
        nameof(StartRun),
        "StartRunIconStyle");

    /// <summary>
    /// As with every field above, readonly means the field can't be reassigned after type
    /// initialization.
    /// </summary>
    public static readonly IconDescriptor SuggestedSetup = new(
        nameof(SuggestedSetup),
        "SuggestedSetupIconStyle");
}
