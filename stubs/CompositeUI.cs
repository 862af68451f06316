// Stand-in for Microsoft.Practices.CompositeUI (CAB), the host's container: a WorkItem whose
// Services hold one instance per service type.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.CompositeUI
{
    public class WorkItem
    {
        public ServiceCollection Services { get; } = new ServiceCollection();
    }

    public class ServiceCollection
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>Registers the service under the type TService.</summary>
        public void Add<TService>(TService serviceInstance)
        {
            _services[typeof(TService)] = serviceInstance;
        }

        /// <summary>The service registered as TService, or null when there is none.</summary>
        public TService Get<TService>()
        {
            return Get<TService>(false);
        }

        /// <summary>Throws when ensureExists is true and no TService is registered.</summary>
        public TService Get<TService>(bool ensureExists)
        {
            object service;
            if (_services.TryGetValue(typeof(TService), out service))
                return (TService)service;
            if (ensureExists)
                throw new InvalidOperationException("Service " + typeof(TService).FullName + " is not registered.");
            return default(TService);
        }
    }
}
