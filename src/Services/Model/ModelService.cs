/*
 * Wraps a ContextProviderStandard so that every provider added to this service is also registered
 * in that context under its own Name, and exposes the context through this class's indexer,
 * Contains and SyncRoot. Static GetModelService overloads fetch the instance by name from a
 * ServicesList. Change events raised by the inner context are forwarded to this class's
 * subscribers with the inner context as sender, while RegisterChange raises the same event with
 * this service as sender.
 */
using System;
using System.Linq;
using MelbeMex.Sys.ContextProvider;

namespace MelbeMex.Sys.Services.Model
{
	public class ModelService : ServiceBaseClass, IModelService, IContextProvider, IDisposable
	{
		private const string SERVICE_NAME = "ModelService";
		#region Static methods
		public static IModelService GetModelService()
		{
			return GetModelService(SERVICE_NAME);
		}
		public static IModelService GetModelService(string name)
		{
			return GetModelService(ServicesList.Instance, name);
		}
		public static IModelService GetModelService(ServicesList services, string name)
		{
			IService s = services[name];
			if (s == null) throw new ServiceNotFoundException(name);
			if (!(s is IModelService)) throw new ServiceInterfaceNotSupportedException(name, "IModelService");
			return s as IModelService;
		}
		#endregion
		#region IProviderList
		private IModelProvider GetModelProvider(string provider)
		{
			IProvider p = GetProvider(provider);
			if (p == null) throw new ServiceProviderNotFoundException(Name, provider);
			if (!(p is IModelProvider)) throw new ProviderInterfaceNotSupportedException(Name, "IModelProvider", provider);
			return p as IModelProvider;
		}
		#endregion
		#region Construction
		private ContextProviderStandard _contextProvider = new ContextProviderStandard();

		public ModelService()
			: base(SERVICE_NAME)
		{
			// The subscription made here is what relays inner context changes to subscribers of
			// Change.
			_contextProvider.Change += new ContextProviderChangedDelegate(_contextProvider_Change);
		}
		#endregion

		protected override void AddProvider(IProvider provider)
		{
			base.AddProvider(provider);
			// Registration follows the base call, so RegisterModel and any other AddProvider
			// caller make the provider reachable by its Name through the indexer.
			_contextProvider.Register(provider.Name, provider);
		}

		#region IContextProvider Members

		void _contextProvider_Change(IContextProvider provider, string path)
		{
			if (Change != null) Change(provider, path);
		}
		#endregion

		#region IContextProvider Members

		public object SyncRoot
		{
			get
			{
				// Returns the inner context object, so callers locking SyncRoot share a lock
				// object with code that locks that same context instance.
				return _contextProvider;
			}
		}

		public object this[string path]
		{
			get
			{
				return _contextProvider[path];
			}
			set
			{
				_contextProvider[path] = value;
			}
		}

		public bool Contains(string path)
		{
			return _contextProvider.Contains(path);
		}

		public void RegisterChange(string path)
		{
			if (Change != null) Change(this, path);
		}

		public event ContextProviderChangedDelegate Change;

		#endregion

		#region IModelService Members

		public void RegisterModel(IModelProvider model)
		{
			AddProvider(model);
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (_contextProvider != null) _contextProvider.Dispose();
			_contextProvider = null;
		}
		#endregion
	}
}
