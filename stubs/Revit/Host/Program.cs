// Stand-in for the Revit host program (not the product): does the host's part of loading an
// add-in and no more.
// Usage: RevitHost.exe <manifest.addin> <project.rvt> [button name ...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using RevitStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("Usage: RevitHost.exe <manifest.addin> <project.rvt> [button name ...]");
            return 2;
        }

        var manifest = Path.GetFullPath(args[0]);
        // Only the first AddIn whose Type is Application is loaded, and Command entries are
        // skipped; Revit loads every AddIn entry in the manifest.
        var addIn = XDocument.Load(manifest).Descendants("AddIn").First(a => (string)a.Attribute("Type") == "Application");
        var assemblyPath = Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly"));
        var application = (IExternalApplication)Activator.CreateInstance(
            Assembly.LoadFrom(assemblyPath).GetType((string)addIn.Element("FullClassName"), throwOnError: true), nonPublic: true);

        using (var session = RevitSession.Start())
        {
            Console.WriteLine($"Starting {(string)addIn.Element("Name")}");
            var started = session.Invoke(() => application.OnStartup(session.UIControlledApplication));
            Console.WriteLine($"OnStartup: {started}");

            var document = session.OpenActiveDocument(args[1]);
            Console.WriteLine($"Active document: {document.Title}");
            session.RaiseApplicationInitialized();
            session.RaiseViewActivated();
            session.WaitUntilIdle(TimeSpan.FromSeconds(30));

            foreach (var name in args.Skip(2))
            {
                var button = session.FindButton(name);
                if (button == null)
                {
                    Console.WriteLine($"{name}: not on the ribbon");
                    continue;
                }

                var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, throwOnError: true));
                var result = session.RunCommand(command, out var message);
                Console.WriteLine($"{name}: {result} {message}");
                session.WaitUntilIdle(TimeSpan.FromSeconds(30));
            }

            Console.WriteLine($"OnShutdown: {session.Invoke(() => application.OnShutdown(session.UIControlledApplication))}");
            return started == Result.Succeeded ? 0 : 1;
        }
    }
}
