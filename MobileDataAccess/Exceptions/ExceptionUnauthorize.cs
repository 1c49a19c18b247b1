/*
 * Thrown by MobileAPIService when the service answers 401, and by Login on any failed sign-in.
 */
using MobileDataAccess.JSON;
using System;

namespace MobileDataAccess.Exceptions
{
    public class ExceptionUnauthorize : Exception
    {
        public ExceptionUnauthorize(string message) : base(message) { }
    }
}
