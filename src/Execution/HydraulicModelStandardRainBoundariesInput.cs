using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Class that represents a standard rain boundary input.
    /// </summary>
    public class HydraulicModelStandardRainBoundariesInput : HydraulicModelRainBoundariesInput
    {
        private readonly IEnumerable<DataSample<double>> samples;

        /// <summary>
        /// The configuration identifier is a Guid value, so it is never null; Guid.Empty stands for
        /// an unset value.
        /// </summary>
        public HydraulicModelStandardRainBoundariesInput(string elementId, Guid configurationId, DataSample<double>[] samples)
        {
            this.ModelElementId = elementId;
            this.ConfigurationId = configurationId;
            // Deferred query over the given array; missing samples are filtered again each time
            // the raw samples are read.
            this.samples = samples.Where(x => x.IsNotMissing());
        }

        /// <summary>
        /// Gets or sets the name of the element to which the rain boundary conditions have to be applied. 
        /// The type of element depends on the type of <see cref="IHydraulicModelAdapter{}"/> used. Can be null if <see cref="ConfigurationId"/> is set.
        /// </summary>
        public string ModelElementId { get; set; }

        /// <summary>
        /// Gets the identifier of the configuration used to create this rain boundary condition. Can be null if <see cref="ModelElementId"/> is set.
        /// </summary>
        public Guid ConfigurationId { get; }

        /// <summary>
        /// OfType keeps only samples whose type matches TValue, so asking for any type but double
        /// returns an empty array and every step is missing.
        /// </summary>
        protected override DataSample<TValue>[] GetRawSamples<TValue>()
        {
            return this.samples.OfType<DataSample<TValue>>().ToArray();
        }
    }
}
