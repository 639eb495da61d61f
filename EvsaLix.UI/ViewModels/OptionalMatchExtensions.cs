using System;
using System.Threading.Tasks;
using DynamicData.Kernel;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Acts on an optional value depending on whether it has one.
    /// </summary>
    public static class OptionalMatchExtensions
    {
        /// <summary>
        /// Runs the action on the value, if there is one.
        /// </summary>
        public static void Match<T>(this Optional<T> optional, Action<T> some)
        {
            if (optional.HasValue)
            {
                some(optional.Value);
            }
        }

        /// <summary>
        /// Runs the action on the value if there is one, the other action if not.
        /// </summary>
        public static void Match<T>(this Optional<T> optional, Action<T> some, Action none)
        {
            if (optional.HasValue)
            {
                some(optional.Value);
            }
            else
            {
                none();
            }
        }

        /// <summary>
        /// Returns the function of the value if there is one, the other function's result if not.
        /// </summary>
        public static TResult Match<T, TResult>(this Optional<T> optional, Func<T, TResult> some, Func<TResult> none)
        {
            return optional.HasValue ? some(optional.Value) : none();
        }

        /// <summary>
        /// As the function form, for asynchronous functions whose result may be ready at once.
        /// </summary>
        public static ValueTask<TResult> Match<T, TResult>(this Optional<T> optional, Func<T, ValueTask<TResult>> some, Func<ValueTask<TResult>> none)
        {
            return optional.HasValue ? some(optional.Value) : none();
        }
    }
}
