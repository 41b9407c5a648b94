// Stand-in for the Revit host (not the product): the application services the add-in calls.
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Proxy.ApplicationServices;
using RevitStandIn;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        internal void RaiseApplicationInitialized(object sender) =>
            ApplicationInitialized?.Invoke(sender, new ApplicationInitializedEventArgs());
    }

    public class Application
    {
        internal RevitSession Session { get; }

        internal Application(RevitSession session) => Session = session;

        /// <summary>What RevitContext builds from the host's native application object.</summary>
        internal Application(ApplicationProxy proxy) : this((RevitSession)proxy.Native)
        {
        }

        /// <summary>
        /// In this stub the number is fixed at 2024 whatever the caller runs under; Revit reports
        /// the number of the running release.
        /// </summary>
        public string VersionNumber => "2024";


        /// <summary>Opens a project in the background: it is not made the active document.</summary>
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions options)
        {
            // This stub ignores options, so detach and workset settings have no effect; Revit
            // applies them when it opens the file.
            var document = Document.Load(Session.Application, modelPath.Path);
            Session.Documents.Add(document);
            return document;
        }

        /// <summary>A new, unsaved project holding the template's content.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName))
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("Template not found: " + templateFileName);
            var document = Document.Load(Session.Application, templateFileName);
            document.PathName = string.Empty;
            document.Title = "Project1";
            Session.Documents.Add(document);
            return document;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) => Mode = mode;
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }

    public class FileNotFoundException : ApplicationException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}
