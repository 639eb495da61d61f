/*
 * Keeps errors logged by ErrorID and description and returns them as a count, the latest entry, or
 * the whole list.
 */
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.Common {
    public interface IErrorLog : ISupportServerChange {
        int Count { get; }

        void Log(ErrorID error, string desc);

        IError LastError { get; }

        IList<IError> AllErrors { get; }
    }
}
