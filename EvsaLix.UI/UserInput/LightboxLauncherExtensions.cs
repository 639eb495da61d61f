/*
 * Adapts synchronous build and closed steps to the task-based lightbox launcher, wrapping each so
 * that it runs at once and returns an already completed task.
 */
using System;
using System.Threading.Tasks;

namespace EvsaLix.UI.UserInput
{
    public static class LightboxLauncherExtensions
    {
        /// <summary>
        /// Shows a lightbox whose build and closed steps are synchronous.
        /// </summary>
        public static Task LaunchActionLightbox(this ILightboxLauncher launcher, Action<IActionLightbox> build, Action<IActionLightbox> closed = null, UserInputPriority priority = UserInputPriority.Normal)
        {
            // Checked here because, inside the wrapper, a null build would only fail later, when
            // the launcher runs it.
            if (build == null) throw new ArgumentNullException(nameof(build));
            // A null closed is passed on as null rather than wrapped, so the launcher gets no
            // closed step.
            return launcher.LaunchActionLightbox(
                lb =>
                {
                    build(lb);
                    return Task.CompletedTask;
                },
                closed == null
                    ? (Func<IActionLightbox, Task>)null
                    : lb =>
                    {
                        closed(lb);
                        return Task.CompletedTask;
                    },
                priority);
        }
    }
}
