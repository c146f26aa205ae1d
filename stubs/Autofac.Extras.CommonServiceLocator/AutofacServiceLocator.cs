// Stand-in for Autofac.Extras.CommonServiceLocator (not served): AutofacServiceLocator, the CommonServiceLocator
// IServiceLocator over an Autofac container (CommonServiceLocator and Autofac themselves are the real packages).
using Autofac;
using CommonServiceLocator;

namespace Autofac.Extras.CommonServiceLocator
{
    /// <summary>Resolves through the given Autofac container: by type, by type and name (a named registration), or all.</summary>
    public class AutofacServiceLocator : ServiceLocatorImplBase
    {
        private readonly IComponentContext _container;

        public AutofacServiceLocator(IComponentContext container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            return key == null
                ? _container.Resolve(serviceType)
                : _container.ResolveNamed(key, serviceType);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            // Resolving IEnumerable<T> gives every registration of T (none: an empty sequence).
            Type enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((System.Collections.IEnumerable)_container.Resolve(enumerableType)).Cast<object>();
        }
    }
}
