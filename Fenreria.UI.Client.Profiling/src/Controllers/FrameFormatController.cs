/*
 * Exposes the raw data source's current frame format together with a shared stream of format
 * changes. The source must also implement ISupportServerChange, otherwise the constructor throws
 * ArgumentException. Changes reach every subscriber through one router callback registered on the
 * server, and disposal removes it.
 */
using EvsaLix.Extensions;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Fenreria.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class FrameFormatController : DisposableBase, IFrameFormatController
    {
        private readonly IRawDataSource _rawDataSource;

        public FrameFormatController(IRawDataSource rawDataSource)
        {
            _rawDataSource = rawDataSource ?? throw new ArgumentNullException(nameof(rawDataSource));

            if (rawDataSource is not ISupportServerChange server)
            {
                throw new ArgumentException("The data source does not support server changes.",
                    nameof(server));
            }


            var router = new RawDataSourceRouter(nameof(FrameFormatController));
            // Connected straight away, so format changes raised before anyone subscribes are not
            // replayed to later subscribers.
            var formatChange = router.ObserveFrameFormatChange().Publish();
            formatChange.Connect().DisposeWith(this);
            FormatChange = formatChange;

            server.AddCallback(router);
            // EventRefresh follows AddCallback so the router is registered before it is asked to
            // report.
            server.EventRefresh(router);

            Disposable.Create(() => server.RemoveCallbackSafe(router))
                .DisposeWith(this);
        }

        public IRawFrameFormat CurrentFormat => _rawDataSource.CurrentFrameFormat;

        public IObservable<IRawFrameFormat> FormatChange { get; }
    }
}
