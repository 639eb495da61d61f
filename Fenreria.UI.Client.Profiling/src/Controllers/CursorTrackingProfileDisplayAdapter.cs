/*
 * Base class for profile display adapters whose profile follows a cursor. It hands the base class
 * the results-calculated source and reports the cursor's centre and rotation as cursor info. A
 * cursor-change router, registered on Subscribe and removed on Unsubscribe, invalidates the
 * profile whenever the cursor position changes.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public abstract class CursorTrackingProfileDisplayAdapter : ProfileDisplayAdapter
    {
        private readonly CursorChangeRouter _cursorCallback;

        protected CursorTrackingProfileDisplayAdapter(
            ITranslationProvider translationProvider,
            IResultDisplayProvider resultDisplayProvider,
            ICursor cursor)
            : base(translationProvider, resultDisplayProvider.ResultsCalculated)
        {
            // A null cursor is rejected here because every override below dereferences it.
            Cursor = cursor ?? throw new ArgumentNullException(nameof(cursor));

            // The router is created once and its handler attached here, so repeated Subscribe and
            // Unsubscribe calls add and remove the same instance.
            _cursorCallback = new CursorChangeRouter();
            _cursorCallback.CursorPositionChange += WhenCursorPositionChanges;
        }

        protected ICursor Cursor { get; }

        protected override Task Subscribe()
        {
            Cursor.AddCallback(_cursorCallback);
            // Registration and refresh happen before the base class subscribes; removal in
            // Unsubscribe likewise comes before the base call.
            Cursor.EventRefresh(_cursorCallback);
            return base.Subscribe();
        }

        protected override Task Unsubscribe()
        {
            Cursor.RemoveCallback(_cursorCallback);
            return base.Unsubscribe();
        }

        protected override (Point cursor, double angle) GetCursorInfo()
        {
            return (Cursor.Center, Cursor.Rotation);
        }

        /// <summary>
        /// Position and angle are ignored here; the profile is only invalidated, and the current
        /// values remain available from GetCursorInfo.
        /// </summary>
        private void WhenCursorPositionChanges(Point p, double angle)
        {
            InvalidateProfile();
        }
    }
}
