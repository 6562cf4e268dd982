using System;
using System.Linq;

namespace PelleRa
{
    /// <summary>
    /// Exception to custom throw from the CSVUtil library.
    /// </summary>
    [Serializable]
    public class CSVUtilException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="CSVUtilException"/> class.</summary>
        public CSVUtilException() { }

        /// <summary>Initializes a new instance of the <see cref="CSVUtilException"/> class.</summary>
        /// <param name="message">The message.</param>
        public CSVUtilException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the <see cref="CSVUtilException"/> class.</summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public CSVUtilException(string message, Exception inner) : base(message, inner) { }

        /// <summary>Initializes a new instance of the <see cref="CSVUtilException"/> class.</summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">The context.</param>
        protected CSVUtilException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
