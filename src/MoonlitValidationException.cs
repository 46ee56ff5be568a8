using System;

namespace Moonlit.FzCloudPrint
{
    /// <summary>
    /// Thrown for a value the library refuses before a request, and for an answer whose code is
    /// not "1".
    /// </summary>
    public class MoonlitValidationException : Exception
    {
        public MoonlitValidationException(string message) : base(message)
        {
        }
    }
}
