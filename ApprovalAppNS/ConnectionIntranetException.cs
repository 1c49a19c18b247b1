/*
 * Defines an exception type with the usual constructor forms: empty, message, formatted message
 * and wrapped inner exception.
 */
using System;

namespace ApprovalAppNS
{
    class ConnectionIntranetException:Exception
    {
        public ConnectionIntranetException()
            : base()
        {

        }
          
        public ConnectionIntranetException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is built with String.Format, so its placeholders must match the arguments
        /// given, or String.Format throws FormatException.
        /// </summary>
        public ConnectionIntranetException(string message, params object[] args)
            : base(String.Format(message, args))
        {
        }

        public ConnectionIntranetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }    
            
}
