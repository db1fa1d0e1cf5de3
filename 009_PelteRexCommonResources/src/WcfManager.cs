/*
 * Hosts and connects to WCF services. WcfLocalServicesManager opens a ServiceHost either from the
 * executable's serviceModel configuration, when it declares services, or from a binding type,
 * host, port and name given in code; in that case it adds throttling, metadata and UDP discovery,
 * and it keeps each opened host in a static list for CloseAllServices. WcfRemoteServicesManager<T>
 * makes a channel for contract T from a matching client endpoint in configuration when one exists.
 * Otherwise it uses a code-built binding whose address comes from UDP discovery, or from the given
 * address and port. The factory behind that channel is held until CloseChannel releases it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;

namespace PelteRex.CommonResources
{
	public class WcfLocalServicesManager
	{
		public enum BindingType
		{
			Tcp,
			Http
		}

		/// <summary>
		/// Shared by every caller in the process; a host is added only after Open succeeds, and
		/// CloseAllServices closes entries without removing them.
		/// </summary>
		private static readonly List<ServiceHost> Services = new List<ServiceHost>();
		private const string HTTP_EXT = "http";
		private const string TCP_EXT = "net.tcp";

		private const int MAX_CONCURRENT_CALLS = 200;
		private const int MAX_CONCURRENT_SESSIONS = 200;
		private const int MAX_CONCURRENT_INSTANCES = 200;

		/// <summary>
		/// When the executable's config lists at least one service, the host gets no base
		/// addresses, the config supplies its endpoints, and port and name are ignored. Any
		/// exception yields null: if the host was never created, the null is returned directly.
		/// Otherwise the host is closed and null is returned, and if Close also fails the host is
		/// aborted and the original exception is rethrown.
		/// </summary>
		private static ServiceHost CreateAndRunService(Type implementedContract, Func<Uri[], ServiceHost> serviceHostCreator, BindingType bindingType = BindingType.Tcp, string serviceName = null, string serviceHostAddress = null, int port = 0)
		{
			ServiceHost serviceHost = null;

			try
			{
				var serviceModelSectionGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));

				if (serviceModelSectionGroup != null && serviceModelSectionGroup.Services.Services.Count > 0)
				{
					serviceHost = serviceHostCreator(null);
				}
				else
				{
					// The service name is required here for both binding types, not only TCP.
					if (port == 0)
					{
						throw new ArgumentException("Port not specified", "port");
					}

					if (string.IsNullOrEmpty(serviceName))
					{
						throw new ArgumentException("Service name cannot be empty for TCP binding.", "serviceName");
					}

					string baseAddress;
					switch (bindingType)
					{
						case BindingType.Tcp:
							baseAddress = string.Format("{0}://{1}:{2}/{3}", GetProtocolExtension(bindingType),
														 string.IsNullOrEmpty(serviceHostAddress) ? Environment.MachineName : serviceHostAddress,
														 port, serviceName);
							break;
						case BindingType.Http:
							if (string.IsNullOrEmpty(serviceName) && string.IsNullOrEmpty(serviceHostAddress))
							{
								throw new ArgumentException("Service name and service host can not be null or empty for HTTP binding");
							}
							baseAddress = string.Format("{0}://{1}:{2}", GetProtocolExtension(bindingType), string.IsNullOrEmpty(serviceHostAddress) ? serviceName : serviceHostAddress, port);
							break;
						default:
							throw new ArgumentOutOfRangeException("bindingType");
					}

					var baseAddresses = new[]
					{
						new Uri(baseAddress)
					};

					serviceHost = serviceHostCreator(baseAddresses);

					// The single application endpoint sits directly at the base address.
					serviceHost.AddServiceEndpoint(implementedContract, CreateHighPerformanceBinding(bindingType), baseAddress);

					// The 200 limits line up with the TCP binding's ListenBacklog and
					// MaxConnections of 200.
					var throttleBehavior = new ServiceThrottlingBehavior
					{
						MaxConcurrentCalls = MAX_CONCURRENT_CALLS,
						MaxConcurrentSessions = MAX_CONCURRENT_SESSIONS,
						MaxConcurrentInstances = MAX_CONCURRENT_INSTANCES
					};
					serviceHost.Description.Behaviors.Add(throttleBehavior);

					var metadataBehaviour = new ServiceMetadataBehavior
					{
						HttpGetEnabled = false,
						HttpsGetEnabled = false
					};
					//Only a HTTP Metadata Exchange (MEX) endpoint per server. Remote clients need to know specific endpoints to connect
					switch (bindingType)
					{
						case BindingType.Tcp:
							break;
						case BindingType.Http:
							metadataBehaviour.HttpGetEnabled = true;
							metadataBehaviour.HttpGetUrl = new Uri(baseAddress + "/MEX");
							break;
						default:
							throw new ArgumentOutOfRangeException("bindingType");
					}

					serviceHost.Description.Behaviors.Add(metadataBehaviour);

					if (bindingType == BindingType.Tcp)
					{
						serviceHost.AddServiceEndpoint(typeof(IMetadataExchange),
													   MetadataExchangeBindings.CreateMexTcpBinding(),
													   new UriBuilder(baseAddress) { Port = port + 1, Path = "mex" }.Uri);
					}
					// Announcing over UDP discovery lets SetEndPoint in WcfRemoteServicesManager
					// find this service by contract without knowing its address.
					serviceHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
					serviceHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());
				}

				serviceHost.Open();
				Services.Add(serviceHost);
			}
			catch (Exception ex)
			{
				if (serviceHost == null)
				{
					return null;
				}
				try
				{
					try
					{
						serviceHost.Close();
					}
					catch (Exception)
					{
						serviceHost.Abort();
						serviceHost.Close();
						throw ex;
					}
				}
				finally
				{
					serviceHost = null;
				}
			}

			return serviceHost;
		}

		/// <summary>
		/// TCP uses no security, buffered transfer and a 10485760-byte (10 MB) message and buffer
		/// size over a 1 MB pool, with reliable sessions off. Clients built by SetBinding also use
		/// SecurityMode.None and the same Mtom HTTP binding, so the two sides can talk.
		/// </summary>
		private static Binding CreateHighPerformanceBinding(BindingType bindingType)
		{
			switch (bindingType)
			{
				case BindingType.Tcp:
					{
						var binding = new NetTcpBinding(SecurityMode.None)
						{
							TransactionFlow = false,
							TransferMode = TransferMode.Buffered,
							ListenBacklog = 200,
							MaxBufferPoolSize = 1048576,
							MaxBufferSize = 10485760,
							MaxConnections = 200,
							MaxReceivedMessageSize = 10485760,
							ReliableSession = new OptionalReliableSession
							{
								Ordered = true,
								Enabled = false
							}
						};

						return binding;
					}
				case BindingType.Http:
					{
						var binding = new BasicHttpBinding(BasicHttpSecurityMode.None)
						{
							UseDefaultWebProxy = false,
							MessageEncoding = WSMessageEncoding.Mtom
						};

						return binding;
					}
				default:
					throw new ArgumentOutOfRangeException("bindingType");
			}
		}

		/// <summary>
		/// T is the implementation type and must implement implementedContract; WCF creates
		/// instances of T according to T's own service behavior.
		/// </summary>
		public static ServiceHost CreateAndRunService<T>(Type implementedContract, BindingType bindingType = BindingType.Tcp, string serviceName = null, string serviceHostAddress = null, int port = 0)
		{
			if (!implementedContract.IsAssignableFrom(typeof(T)))
			{
				throw new ArgumentException(typeof(T).Name + " is not assignable from " + implementedContract.Name);
			}

			Func<Uri[], ServiceHost> serviceHostFactory = uris =>
				uris == null
				? new ServiceHost(typeof(T))
				: new ServiceHost(typeof(T), uris);

			return CreateAndRunService(implementedContract, serviceHostFactory, bindingType, serviceName, serviceHostAddress, port);
		}

		/// <summary>
		/// Only T is checked against the contract, while the host serves singletonInstance itself.
		/// A ServiceHost built on an instance requires InstanceContextMode.Single, so the factory
		/// sets it before CreateAndRunService opens the host.
		/// </summary>
		public static ServiceHost CreateAndRunService<T>(object singletonInstance, Type implementedContract, BindingType bindingType = BindingType.Tcp, string serviceName = null, string serviceHostAddress = null, int port = 0)
		{
			if (!implementedContract.IsAssignableFrom(typeof(T)))
			{
				throw new ArgumentException(typeof(T).Name + " is not assignable from " + implementedContract.Name);
			}

			Func<Uri[], ServiceHost> serviceHostFactory = uris =>
			{
				var host = uris == null
							   ? new ServiceHost(singletonInstance)
							   : new ServiceHost(singletonInstance, uris);

				host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
				return host;

			};

			return CreateAndRunService(implementedContract, serviceHostFactory, bindingType, serviceName, serviceHostAddress, port);
		}

		/// <summary>
		/// The first Close that fails ends the loop with a generic exception, leaving the later
		/// hosts open and the list unchanged.
		/// </summary>
		public static void CloseAllServices()
		{
			foreach (ServiceHost serviceHost in Services)
			{
				try
				{
					serviceHost.Close();
				}
				catch
				{
					throw new Exception("Error occurred while closing services");
				}
			}
		}

		/// <summary>
		/// Supplies the URI scheme used when building both service and client addresses.
		/// </summary>
		public static string GetProtocolExtension(BindingType bindingType)
		{
			switch (bindingType)
			{
				case BindingType.Tcp:
					return TCP_EXT;
				case BindingType.Http:
					return HTTP_EXT;
				default:
					throw new ArgumentOutOfRangeException("bindingType");
			}
		}
	}

	/// <summary>
	/// Holds at most one channel factory per instance, replacing it on each CreateRemoteService
	/// call.
	/// </summary>
	public class WcfRemoteServicesManager<T> where T : class
	{
		public WcfRemoteServicesManager()
		{
		}

		public WcfRemoteServicesManager(Action<T> validateCallback)
		{
			ValidateCallback = validateCallback;
		}

		/// <summary>
		/// Runs against each new channel when CreateRemoteService is called with validateChannel
		/// set.
		/// </summary>
		public Action<T> ValidateCallback
		{
			private get;
			set;
		}

		private const string TCP_MEX_EXTENSION = "mex";

		/// <summary>
		/// The factory from the latest CreateRemoteService call, released by CloseChannel.
		/// </summary>
		private CommunicationObject _communicationObject;

		/// <summary>
		/// Creates remote service on defined enpoint
		/// </summary>
		/// <param name="bindingType">Binding type to be used for communication</param>
		/// <param name="address">Address representing the first part of the URI of generated endpoint address</param>
		/// <param name="port">Port representing the second part of the URI of generated endpoint address</param>
		public T CreateRemoteService(WcfLocalServicesManager.BindingType bindingType = WcfLocalServicesManager.BindingType.Tcp, string address = null, int port = 0, bool validateChannel = true, bool throwCreationException = false, string serviceName = null)
		{
			// Looks first in the config of the assembly that called this method, then in the
			// executable's config, and only then builds a binding and address in code. On failure
			// the factory is closed and default(T) is returned, unless throwCreationException asks
			// for a rethrow.
			var connection = default(T);
			try
			{
				var configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location);
				var channelFactory = CreateChanelFromConfig(configuration);
				if (channelFactory == null)
				{
					configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
					channelFactory = CreateChanelFromConfig(configuration);
				}

				if (channelFactory == null)
				{
					// SetEndPoint may wait about two seconds for a discovery reply before using
					// the given address and port.
					channelFactory = new ChannelFactory<T>(SetBinding(bindingType),
															 SetEndPoint(bindingType, address, port, serviceName));
				}
				_communicationObject = channelFactory;

				connection = channelFactory.CreateChannel();
			}
			catch (Exception)
			{
				CloseChannel();
				if (throwCreationException)
				{
					throw;
				}
			}
			if (connection == null)
			{
				return default(T);
			}
			// The callback runs outside the try, so its exceptions reach the caller whatever
			// throwCreationException says, and the factory stays open.
			if (validateChannel && ValidateCallback != null)
			{
				ValidateCallback(connection);
			}
			return connection;
		}

		private ChannelFactory<T> CreateChanelFromConfig(Configuration configuration)
		{
			var serviceModelSectionGroup = ServiceModelSectionGroup.GetSectionGroup(configuration);
			if (serviceModelSectionGroup == null || serviceModelSectionGroup.Client == null ||
				serviceModelSectionGroup.Client.Endpoints == null)
			{
				return null;
			}

			foreach (ChannelEndpointElement endpoint in serviceModelSectionGroup.Client.Endpoints)
			{
				// The first client endpoint whose contract equals T's full name is used, by name
				// and within the same configuration object.
				if (endpoint.Contract == typeof(T).FullName)
				{
					return new ConfigurationChannelFactory<T>(endpoint.Name, configuration, null);
				}
			}
			return null;
		}

		/// <summary>
		/// Tries a graceful Close and falls back to Abort. Only if Abort also fails does it throw,
		/// leaving the field set; repeated calls after success do nothing.
		/// </summary>
		public void CloseChannel()
		{
			if (_communicationObject == null)
			{
				return;
			}
			try
			{
				_communicationObject.Close();
			}
			catch (Exception)
			{
				try
				{
					_communicationObject.Abort();
				}
				catch (Exception)
				{
					throw new Exception("cannot close underlying channel and release resouces.");
				}
			}
			_communicationObject = null;
		}

		/// <summary>
		/// Unlike SetBinding, this keeps NetTcpBinding's default security mode, which is Transport.
		/// </summary>
		internal static NetTcpBinding LessLimitedNewNetTcpBinding(int maxReceivedMessageSize, int maxBufferSize, int maxBufferPoolSize)
		{
			var binding = new NetTcpBinding
			{
				MaxReceivedMessageSize = maxReceivedMessageSize,
				MaxBufferSize = maxBufferSize,
				MaxBufferPoolSize = maxBufferPoolSize,
			};

			return binding;
		}

		private static Binding SetBinding(WcfLocalServicesManager.BindingType bindingType)
		{
			switch (bindingType)
			{
				case WcfLocalServicesManager.BindingType.Http:
					{
						var binding = new BasicHttpBinding(BasicHttpSecurityMode.None)
						{
							UseDefaultWebProxy = false,
							MessageEncoding = WSMessageEncoding.Mtom
						};

						return binding;
					}
				case WcfLocalServicesManager.BindingType.Tcp:
					{
						var binding = new NetTcpBinding(SecurityMode.None);

						return binding;
					}
				default:
					throw new ArgumentOutOfRangeException("bindingType");
			}
		}

		public static ServiceEndpoint GetServiceEndpointMetadata(WcfLocalServicesManager.BindingType bindingType, string mexAddress, int mexPort, out Exception retrieveException)
		{
			retrieveException = null;

			try
			{
				var metadataClient = new MetadataExchangeClient(new Uri(WcfLocalServicesManager.GetProtocolExtension(bindingType) + "://" + mexAddress + ":" + mexPort + "/" + TCP_MEX_EXTENSION),
					bindingType == WcfLocalServicesManager.BindingType.Http ? MetadataExchangeClientMode.HttpGet : MetadataExchangeClientMode.MetadataExchange);
				var endpoints = new WsdlImporter(metadataClient.GetMetadata()).ImportAllEndpoints();
				return endpoints.Count == 0 ? null : endpoints[0];
			}
			catch (Exception ex)
			{
				retrieveException = ex;
				return null;
			}
		}

		private static EndpointAddress SetEndPoint(WcfLocalServicesManager.BindingType bindingType, string address, int port, string serviceName = null)
		{
			var discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
			var findCriteria = new FindCriteria(typeof(T))
			{
				Duration = TimeSpan.FromSeconds(2)
			};

			FindResponse findResponse = discoveryClient.Find(findCriteria);

			if (findResponse.Endpoints.Count > 0)
			{
				discoveryClient.Close();
				return findResponse.Endpoints[0].Address;
			}
			if (address == null)
			{
				throw new ArgumentException("Address not initialized", "address");
			}
			if (port == 0)
			{
				throw new ArgumentException("Port not initialized", "port");
			}

			string endpointAddress;
			switch (bindingType)
			{
				case WcfLocalServicesManager.BindingType.Tcp:
					{
						if (string.IsNullOrEmpty(serviceName))
						{
							throw new ArgumentException("Service name cannot be empty for TCP binding.", "serviceName");
						}

						endpointAddress = string.Format("{0}://{1}:{2}/{3}", WcfLocalServicesManager.GetProtocolExtension(bindingType), address, port, serviceName);
						break;
					}
				case WcfLocalServicesManager.BindingType.Http:
					endpointAddress = string.Format("{0}://{1}:{2}", WcfLocalServicesManager.GetProtocolExtension(bindingType), address, port);
					break;
				default:
					throw new ArgumentOutOfRangeException("bindingType");
			}

			return new EndpointAddress(new Uri(endpointAddress));
		}

		/// <summary>
		/// Only the first configured binding in each collection is compared with the name. On a
		/// match a binding of that collection's type is created and the config is applied to it;
		/// with no match the result is null.
		/// </summary>
		private static Binding ResolveBinding(BindingsSection section, string name)
		{
			foreach (var collection in section.BindingCollections)
			{
				if (collection.ConfiguredBindings.Count > 0 && collection.ConfiguredBindings[0].Name == name)
				{
					var configElement = collection.ConfiguredBindings[0];
					var result = (Binding)Activator.CreateInstance(collection.BindingType);

					result.Name = configElement.Name;
					configElement.ApplyConfiguration(result);

					return result;
				}
			}
			return null;
		}
	}
}
