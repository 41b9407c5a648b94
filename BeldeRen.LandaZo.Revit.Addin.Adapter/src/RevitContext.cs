/*
 * Builds a static handle to the running Revit session through reflection over Revit's internal
 * assemblies, so code without an external command's data can still reach the UIApplication, its
 * Application, and the active document and view. Init must run before any other member is used. It
 * finds non-public module methods and constructors by name, wraps the native application first in
 * an application proxy and then in an Application, and caches the two methods that
 * IsRevitInApiMode later invokes. Each lookup passes through ThrowIfApiModified, so a missing
 * internal member surfaces as NotSupportedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Класс контекста Revit
    /// </summary>
    public static class RevitContext
    {
        /// <summary>
        /// Set by Init and null until then; invoked with no target and no arguments to obtain the
        /// call-depth manager object.
        /// </summary>
        private static System.Reflection.MethodInfo? ApiCallDepthManagerMethod;

        /// <summary>
        /// Set by Init; called statically with the object returned by ApiCallDepthManagerMethod as
        /// its single argument, and returns a boxed bool.
        /// </summary>
        private static System.Reflection.MethodInfo? IsRevitInApiModeMethod;

        /// <summary>
        /// Обертка UIApplication
        /// </summary>
        public static UIApplication UiApplication { get; private set; } = null!;

        /// <summary>
        /// Обертка UIControlledApplication
        /// </summary>
        public static UIControlledApplication UiControlledApplication => CreateUiControlledApplication()!;

        /// <summary>
        /// Обертка Application
        /// </summary>
        public static Application Application => UiApplication.Application;

        /// <summary>
        /// Обертка UIDocument
        /// </summary>
        public static UIDocument ActiveUiDocument => UiApplication.ActiveUIDocument;

        /// <summary>
        /// Обертка Document
        /// </summary>
        public static Autodesk.Revit.DB.Document? ActiveDocument => UiApplication.ActiveUIDocument?.Document;

        /// <summary>
        /// Обертка View
        /// </summary>
        public static Autodesk.Revit.DB.View? ActiveGraphicalView => UiApplication.ActiveUIDocument?.ActiveGraphicalView;

        /// <summary>
        /// Обертка API функции APICallDepthManager.isRevitInAPIMode()
        /// </summary>
        public static bool IsRevitInApiMode
        {
            // Reading this before Init throws, because both cached methods are still null; the
            // manager object is fetched again on each read.
            get
            {
                object? nativeObj = ApiCallDepthManagerMethod!.Invoke(null, null);
                return (bool)IsRevitInApiModeMethod!.Invoke(null, new object[] { nativeObj! })!;
            }
        }

        /// <summary>
        /// Инициализация контекста
        /// </summary>
        public static void Init()
        {
            // First throws InvalidOperationException when no loaded assembly has that name, so
            // Init works only once Revit's assemblies are in the AppDomain.
            var apiAssembly = AppDomain.CurrentDomain.GetAssemblies().First(assembly => assembly.GetName().Name == "APIUIAPI");
            var dataAssembly = AppDomain.CurrentDomain.GetAssemblies().First(assembly => assembly.GetName().Name == "RevitDBAPI");

            // These are the module-level non-public static methods, and the lookups below match
            // their full dotted names.
            var apiManagerMethods = apiAssembly.ManifestModule.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

            var apiApplicationMethod = dataAssembly
                .ManifestModule.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .FirstOrDefault(info => info.Name == "RevitApplication.getApplication_");
            ThrowIfApiModified(apiApplicationMethod is null);

            var applicationProxyType = dataAssembly.DefinedTypes
                .FirstOrDefault(info => info.FullName == "Autodesk.Revit.Proxy.ApplicationServices.ApplicationProxy");
            ThrowIfApiModified(applicationProxyType is null);

            // The proxy constructor is matched on exactly the getter's return type, so the
            // getter's result can be passed to it directly below.
            var applicationProxyConstructor = applicationProxyType.GetConstructor(
                bindingAttr: System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                binder: null,
                types: new Type[] { apiApplicationMethod.ReturnType },
                modifiers: null);
            ThrowIfApiModified(applicationProxyConstructor is null);

            // The native getter takes no arguments, and its result becomes the proxy's only
            // constructor argument.
            var proxyObj = applicationProxyConstructor.Invoke(new object[] { apiApplicationMethod.Invoke(null, null)! });
            ThrowIfApiModified(proxyObj is null);

            // Application's non-public constructor that takes the proxy type turns the proxy into
            // the public Application object.
            var applicationConstructor = typeof(Application).GetConstructor(
                bindingAttr: System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                binder: null,
                types: new Type[] { applicationProxyType },
                modifiers: null);
            ThrowIfApiModified(applicationConstructor is null);

            var application = (Application?)applicationConstructor.Invoke(new object[] { proxyObj });
            ThrowIfApiModified(proxyObj is null);

            // Both call-depth manager methods come from the UI assembly's module methods gathered
            // earlier.
            var apiCallDepthManagerMethod = apiManagerMethods.FirstOrDefault(info => info.Name == "APICallDepthManager.singletonfactory");
            ThrowIfApiModified(apiCallDepthManagerMethod is null);

            var isRevitInApiModeMethod = apiManagerMethods.FirstOrDefault(info => info.Name == "APICallDepthManager.isRevitInAPIMode");
            ThrowIfApiModified(isRevitInApiModeMethod is null);

            // The fields are assigned only after every lookup has passed its check, so a failing
            // Init leaves them untouched.
            ApiCallDepthManagerMethod = apiCallDepthManagerMethod;
            IsRevitInApiModeMethod = isRevitInApiModeMethod;

            // UiApplication is set last, and Application, ActiveUiDocument, ActiveDocument and
            // ActiveGraphicalView all read through it.
            UiApplication = new UIApplication(application);
        }

        /// <summary>
        /// Creates a new UIControlledApplication around the current UiApplication through its
        /// non-public instance constructor on every read of UiControlledApplication.
        /// </summary>
        private static UIControlledApplication? CreateUiControlledApplication()
        {
            return (UIControlledApplication?)Activator.CreateInstance(typeof(UIControlledApplication),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { UiApplication }, null);
        }

        /// <summary>
        /// DoesNotReturnIf(true) tells nullable analysis that after a call such as
        /// ThrowIfApiModified(x is null), x is non-null, so later lines dereference lookup results
        /// without '!'.
        /// </summary>
        private static void ThrowIfApiModified([DoesNotReturnIf(true)] bool condition)
        {
            if (condition)
            {
                throw new NotSupportedException("The operation is not supported by current Revit API version. Failed to retrieve the application context.");
            }
        }
    }
}
