/*
 * Registry that maps a model type to its run service. Register refuses a second service for the
 * same type and Get refuses an unregistered type, both with InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelRunServiceFactory : IHydraulicModelRunServiceFactory
    {
        /// <summary>
        /// Keys are matched by exact Type equality, so a service registered for a base model type
        /// is not returned for a derived type.
        /// </summary>
        readonly IDictionary<Type, IHydraulicModelRunService> services;

        public HydraulicModelRunServiceFactory()
        {
            services = new Dictionary<Type, IHydraulicModelRunService>();
        }

        public IHydraulicModelRunService Get(Type modelType)
        {
            ValidationHelper.IsNotNull(modelType);
            if (!services.ContainsKey(modelType))
                throw new InvalidOperationException("No service has been registred for " + modelType.FullName);
            return services[modelType];
        }

        public void Register(Type modelType, IHydraulicModelRunService service)
        {
            ValidationHelper.IsNotNull(modelType);
            ValidationHelper.IsNotNull(service);
            if (services.ContainsKey(modelType))
                throw new InvalidOperationException("A service has already been registred for " + modelType.FullName);
            services.Add(modelType, service);
        }
    }
}
