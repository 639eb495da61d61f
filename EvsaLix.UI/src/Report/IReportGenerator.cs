/*
 * Creates a report file by name; CanCreateReport signals when that is possible.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Profiling;

namespace EvsaLix.UI.Report
{
    public interface IReportGenerator
    {
        IObservable<bool> CanCreateReport { get; }
        Task CreateReport(string fileName);
    }
}
