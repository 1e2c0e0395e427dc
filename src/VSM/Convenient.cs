using System;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// Checks that throw with the caller's message when an object is missing or of another type.
    /// </summary>
    public static class Convenient
    {
        public static T CastWithNullCheck<T>(object obj, string message) where T : class
        {
            T result = obj as T;
            if (result == null)
            {
                throw new ApplicationException(message);
            }
            return result;
        }

        public static void TypeCheck<T>(object obj, string message)
        {
            if (!(obj is T))
            {
                throw new ApplicationException(message);
            }
        }
    }
}
