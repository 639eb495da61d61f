/*
 * Feeds the common adapter from a frame-computer manager: while subscribed it is registered with
 * the manager, and every frame the manager delivers goes straight to UpdateFrame. It does no frame
 * computation of its own, so ComputeFrame is empty. Registration is tied to the subscription
 * hooks, so it receives frames only between Subscribe and Unsubscribe.
 */
namespace Fenreria.UI.Client.BeamDisplay;

using Interfaces;
using Interfaces.DataSource;
using Interfaces.ResultEngine;
using Results;
using System;

public class FrameComputerBeamDisplayAdapter : CommonBeamDisplayAdapter, IFrameComputer
{
    private readonly IManageFrameComputersImmediate _manageFrameComputers;
    /// <summary>
    /// Holds the most recent frame passed to ReceiveFrame.
    /// </summary>
    private IFrame? _lastReceivedFrame;

    public FrameComputerBeamDisplayAdapter(
        IManageFrameComputersImmediate frameComputerManager,
        ICursor cursor,
        IResultsProvider resultsProvider) : this(
        frameComputerManager,
        cursor,
        resultsProvider,
        null,
        null)
    {
    }

    public FrameComputerBeamDisplayAdapter(
        IManageFrameComputersImmediate frameComputerManager,
        ICursor cursor,
        IResultsProvider resultsProvider,
        IManualAperture manualAperture) : this(
        frameComputerManager,
        cursor,
        resultsProvider,
        null,
        manualAperture)
    {
    }

    public FrameComputerBeamDisplayAdapter(
        IManageFrameComputersImmediate frameComputerManager,
        ICursor cursor,
        IResultsProvider resultsProvider,
        IAutoAperture autoAperture) : this(frameComputerManager, cursor, resultsProvider, autoAperture, null)
    {
    }

    public FrameComputerBeamDisplayAdapter(
        IManageFrameComputersImmediate frameComputerManager,
        ICursor cursor,
        IResultsProvider resultsProvider,
        IAutoAperture? autoAperture,
        IManualAperture? manualAperture) : base(cursor, resultsProvider, autoAperture, manualAperture)
    {
        _manageFrameComputers = frameComputerManager;
    }

    /// <summary>
    /// A new GUID per instance, so each adapter gives the manager a distinct key.
    /// </summary>
    public string UniqueKey { get; } = Guid.NewGuid().ToString();

    public FrameComputingPriority ComputingPriority => FrameComputingPriority.Medium;

    /// <summary>
    /// Each frame replaces the previous one and is published at once, on the thread that delivered
    /// it.
    /// </summary>
    public void ReceiveFrame(IFrame frame)
    {
        _lastReceivedFrame = frame;
        UpdateFrame(_lastReceivedFrame);
    }

    public void ComputeFrame()
    {
        // We don't handle this b/c we don't compute frame data.
    }

    /// <summary>
    /// The adapter registers with the manager only after the base routers are attached; removal
    /// runs in the reverse order, so frame delivery stops before the routers are detached.
    /// </summary>
    protected override void AddSubscriptions()
    {
        base.AddSubscriptions();
        _manageFrameComputers.AddFrameComputerImmediate(this);
    }

    protected override void RemoveSubscriptions()
    {
        _manageFrameComputers.RemoveFrameComputerImmediate(this);

        base.RemoveSubscriptions();
    }
}
