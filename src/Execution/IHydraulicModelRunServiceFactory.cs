/*
 * Maps model types to their run service implementations.
 */
using System;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicModelRunServiceFactory
    {
        void Register(Type modelType, IHydraulicModelRunService service);

        IHydraulicModelRunService Get(Type modelType);
    }
}
