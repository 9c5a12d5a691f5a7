// Stand-in for the ASCOM Platform: the exceptions that the driver throws.
using System;

namespace ASCOM
{
    public class DriverException : Exception
    {
        public DriverException(string message) : base(message)
        {
        }
    }

    public class NotConnectedException : DriverException
    {
        public NotConnectedException(string message) : base(message + ": not connected")
        {
        }
    }

    public class InvalidValueException : DriverException
    {
        public InvalidValueException(string propertyOrMethod, string value, string range)
            : base(propertyOrMethod + ": " + value + " is not valid (" + range + ")")
        {
        }
    }

    public class PropertyNotImplementedException : DriverException
    {
        public PropertyNotImplementedException(string property, bool accessorSet)
            : base("Property " + property + (accessorSet ? " set" : " get") + " is not implemented")
        {
        }
    }

    public class MethodNotImplementedException : DriverException
    {
        public MethodNotImplementedException(string method) : base("Method " + method + " is not implemented")
        {
        }
    }

    public class ActionNotImplementedException : DriverException
    {
        public ActionNotImplementedException(string message) : base(message)
        {
        }
    }
}
