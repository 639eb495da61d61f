using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Hands each frame to the frame computers in the order of their priority (then in the order
    /// they were added): each is handed the frame and then computes, before the next one. Those
    /// added as immediate come before all others.
    /// </summary>
    public class FrameComputerManager : IManageFrameComputers, IManageFrameComputersImmediate
    {
        private readonly List<IFrameComputer> _computers = new List<IFrameComputer>();
        private readonly List<IFrameComputer> _immediate = new List<IFrameComputer>();
        private readonly ISourceStartStop _source;

        public FrameComputerManager(ISupportGetInterfaceX dsTrunk)
        {
            // Found here, so a computer that stops the frames on the frame thread never asks the
            // trunk.
            _source = dsTrunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE");
        }

        public void AddFrameComputer(IFrameComputer frameComputer)
        {
            lock (_computers)
            {
                if (frameComputer != null && !_computers.Contains(frameComputer))
                    _computers.Add(frameComputer);
            }
        }

        public void RemoveFrameComputer(IFrameComputer frameComputer)
        {
            lock (_computers)
                _computers.Remove(frameComputer);
        }

        public void AddFrameComputerImmediate(IFrameComputer frameComputer)
        {
            lock (_computers)
            {
                if (frameComputer != null && !_immediate.Contains(frameComputer))
                    _immediate.Add(frameComputer);
            }
        }

        public void RemoveFrameComputerImmediate(IFrameComputer frameComputer)
        {
            lock (_computers)
                _immediate.Remove(frameComputer);
        }

        public void StopFrames()
        {
            _source.Stop();
        }


        /// <summary>
        /// Computers added or removed meanwhile take part from the next frame on.
        /// </summary>
        public void ComputeFrame(IFrame frame)
        {
            List<IFrameComputer> computers;
            lock (_computers)
                computers = _immediate.Concat(_computers.OrderBy(c => c.ComputingPriority)).ToList();

            foreach (var computer in computers)
            {
                computer.ReceiveFrame(frame);
                computer.ComputeFrame();
            }
        }
    }
}
