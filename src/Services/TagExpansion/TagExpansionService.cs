/*
 * Resolves a tag string to a string value or a network endpoint by handing it to one of this
 * service's providers. A tag of the form "@Provider:Name" picks the provider by its prefix, and
 * any other tag, or an empty prefix, goes to the default provider. The static lookups find the
 * registered service by name, and the instance methods route through GetProviderByName before
 * calling the chosen provider.
 */
using System;
using log4net;
using MelbeMex.Sys.IO.Network;

namespace MelbeMex.Sys.Services.TagExpansion
{
	public class TagExpansionService : ServiceBaseClass, ITagExpansionService, ITagExpansionProvider
	{
		public static ITagExpansionService GetTagExpansionService()
		{
			return GetTagExpansionService("TagExpansionService");
		}

		public static ITagExpansionService GetTagExpansionService(string name)
		{
			return GetTagExpansionService(ServicesList.Instance, name);
		}

		/// <summary>
		/// Fails with ServiceNotFoundException when no service is registered under the name, and
		/// with ServiceInterfaceNotSupportedException when one is registered but does not implement
		/// ITagExpansionService.
		/// </summary>
		public static ITagExpansionService GetTagExpansionService(ServicesList servicesList, string name)
		{
			IService service = servicesList[name];
			if(service == null) throw new ServiceNotFoundException(name);
			if((service as ITagExpansionService) == null) throw new ServiceInterfaceNotSupportedException(name, "ITagExpansionService");

			return service as ITagExpansionService;
		}

	#region Public Members
		#region Constructors
		public TagExpansionService()
			: base("TagExpansionService")
		{
        }

        #endregion
		#endregion



		#region Helper Methods
		#region GetProviderByName(providerName)
		private ITagExpansionProvider GetProviderByName(string providerName)
		{
			// If we don't have a provider - use the default
			if (providerName == null || (providerName != null && providerName.Trim().Length == 0)) providerName = DefaultProvider;

			// A null from GetProvider also fails the cast below, so it ends in
			// ProviderInterfaceNotSupportedException as well.
			IProvider provider = GetProvider(providerName);
			if((provider as ITagExpansionProvider) == null) throw new ProviderInterfaceNotSupportedException(Name, "ITagExpansionProvider", providerName);

			return provider as ITagExpansionProvider;
		}
		#endregion
		#endregion


		#region Public Methods
		#region GetString(providerName, tag)
		public string GetString(string providerName, string tag)
		{
			ITagExpansionProvider provider = GetProviderByName(providerName);
			return provider.GetString(tag);
		}
		#endregion


		#region GetNetworkEndPoint(providerName, tag)
		public NetworkEndPoint GetNetworkEndPoint(string providerName, string tag)
		{
			ITagExpansionProvider provider = GetProviderByName(providerName);
			return provider.GetNetworkEndPoint(tag);
		}
		#endregion
		#endregion





		#region ITagExpansionService Members
		#region GetString(tag)
		public string GetString(string tag)
		{
			// Splits off an optional provider prefix: for "@Sql:Conn" the provider is "Sql" and
			// the name is "Conn", while "Conn" alone keeps a null provider and so uses the
			// default.
			Tag t = new Tag(tag);
			ITagExpansionProvider provider = GetProviderByName(t.ProviderName);

			return provider.GetString(t.TagName);
		}
		#endregion


		#region GetNetworkEndPoint(tag)
		public NetworkEndPoint GetNetworkEndPoint(string tag)
		{
			Tag t = new Tag(tag);
			ITagExpansionProvider provider = GetProviderByName(t.ProviderName);

			return provider.GetNetworkEndPoint(t.TagName);
		}
		#endregion
		#endregion



		#region Tag
		internal class Tag
		{
			#region Private Data
			private string _tag = null;
			private string _providerName = null;
			#endregion


			#region Public Methods
			#region Constructor(tag)
			public Tag(string tag)
			{
				// Only the first colon splits, so "@A:b:c" gives provider "A" and tag "b:c"; a
				// colon without a leading '@' leaves the whole string as the tag.
				int index = tag.IndexOf(':');
				if (index >= 0 && tag.StartsWith("@"))
				{
					_providerName = tag.Substring(0, index);
					if (_providerName.StartsWith("@"))
						_providerName = _providerName.Substring(1, _providerName.Length-1);
					_tag = tag.Substring(index + 1, tag.Length - index - 1);
				}
				else
					_tag = tag;
			}
			#endregion


			#region TagName
			public string TagName
			{
				get { return _tag; }
			}
			#endregion

			#region ProviderName
			public string ProviderName
			{
				get { return _providerName; }
			}
			#endregion
			#endregion
		}
		#endregion
	}
}
