// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }

    public enum RegenerationOption { Manual = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : Exception
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    // Placeholder: the plug-in only imports this namespace.
    public sealed class ExtensibleStoragePlaceholder { private ExtensibleStoragePlaceholder() { } }
}

namespace Autodesk.Revit.DB.Visual
{
    // Placeholder: the plug-in only imports this namespace.
    public sealed class VisualPlaceholder { private VisualPlaceholder() { } }
}
