using Microsoft.Extensions.DependencyInjection;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using Autodesk.Revit.UI;

namespace BeldeRen.LandaZo.Revit.Addin
{
	/// <summary>
	/// Inversion of Control Container
	/// </summary>
	public class IoC
	{
		/// <summary>
		/// Built per command invocation through CreateNewIoC; callers dispose it with StopIoC.
		/// </summary>
		private ServiceProvider _serviceProvider;

		private IoC(ExternalCommandData externalCommandData)
		{
			var services = new ServiceCollection();
			// The command data is registered as a singleton so transient windows and view models
			// resolved here share that one instance.
			services.AddSingleton(externalCommandData);
			services.AddTransient<ISampleService, SampleService>();

			services.AddTransient<MainWindow>();
			services.AddTransient<SampleWindowViewModel>();
			_serviceProvider = services.BuildServiceProvider();
		}

		public static IoC CreateNewIoC(ExternalCommandData commandData)
		{
			return new IoC(commandData);
		}

		/// <summary>
		/// Stops the IoC Service, time for shutdown
		/// </summary>
		public void StopIoC()
		{
			_serviceProvider?.Dispose();
		}

		/// <summary>
		/// Resolves the service using IoC Container
		/// </summary>
		public T ResolveServiceFromContainer<T>()
		{
			// GetRequiredService throws if T was not registered in the constructor.
			return _serviceProvider.GetRequiredService<T>();
		}
	}
}
