using System;

namespace SignalStudio
{
    /// <summary>
    /// Steps that pass a null through instead of failing on it.
    /// </summary>
    public static class NullChecks
    {
        /// <summary>
        /// Runs the action on the object unless it is null.
        /// </summary>
        public static void Do<T>(this T o, Action<T> action) where T : class
        {
            if (o != null)
            {
                action(o);
            }
        }

        /// <summary>
        /// The object when it is not null and meets the predicate, otherwise null.
        /// </summary>
        public static T If<T>(this T o, Func<T, bool> predicate) where T : class
        {
            return o != null && predicate(o) ? o : null;
        }

        /// <summary>
        /// What the evaluator gives for the object, or failureValue when the object is null.
        /// </summary>
        public static TResult Return<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator, TResult failureValue) where TInput : class
        {
            return o != null ? evaluator(o) : failureValue;
        }

        /// <summary>
        /// The object, or defaultValue when it is null.
        /// </summary>
        public static T Return<T>(this T o, T defaultValue) where T : class
        {
            return o ?? defaultValue;
        }
    }
}
