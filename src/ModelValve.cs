using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// Represents a generic valve used in the hydraulic model.
    /// </summary>
    [DataContract(Namespace = HydraulicModelInformation.DataContractNamespace)]
    public abstract class ModelValve : ModelEquipmentLink
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelValve"/> class.
        /// </summary>
        public ModelValve()
        {
            // The reference must exist before the next line runs, because the series setter writes
            // through it and would otherwise dereference null.
            OpeningPercentageTimeSeriesReference = new ScalarTimeSeriesReference(true);
            OpeningPercentageTimeSeries = new ScalarTimeSeries {Source = new ModelScalarDataSource()};
        }
        #endregion Constructor(s)

        #region Public properties
        /// <summary>
        /// Gets or sets the opening percentage time series.
        /// </summary>
        public ScalarTimeSeries OpeningPercentageTimeSeries
        {
            // The series lives only in the reference, so reading and writing here go through the
            // serialized private property rather than a field of its own.
            get { return OpeningPercentageTimeSeriesReference.Instance; }
            set { OpeningPercentageTimeSeriesReference.Instance = value; }
        }
        #endregion Public properties

        #region DataContract properties
        /// <summary>
        /// The height of the (rectangular) opening through which water flows (optional).
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Em2s.LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Height))]
        public double? Height { get; set; }

        /// <summary>
        /// The width of the (rectangular) opening through which water flows (optional).
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Em2s.LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Width))]
        public double? Width { get; set; }

        /// <summary>
        /// Gets or sets the roof.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Em2s.LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Roof))]
        [Required]
        public double Roof { get; set; }

        /// <summary>
        /// Gets or sets the invert.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Em2s.LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Invert))]
        [Required]
        public double Invert { get; set; }

        /// <summary>
        /// Gets or sets the opening percentage time series reference.
        /// </summary>
        [DataMember(Name = nameof(OpeningPercentageTimeSeries))]
        [ConfigurationPersistable]
        [Em2s.LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.OpeningPercentageTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.PercentageOpening)]
        private ScalarTimeSeriesReference OpeningPercentageTimeSeriesReference { get; set; }
        #endregion Datacontract properties

        #region Methods
        /// <summary>
        /// Updates model fields.
        /// </summary>
        /// <param name="entity">The model equipment.</param>
        /// <returns><see langword="true" /> if some field values have been modified; otherwise <see langword="false" />.</returns>
        public override bool UpdateModelFields(ModelEquipment entity)
        {
            // Base fields are compared first so that a change there still makes this method return
            // true, even if no valve field differs.
            var updateState = base.UpdateModelFields(entity);

            // The four comparisons below only touch Height, Width, Roof and Invert; the opening
            // time series is left as it is.
            var model = entity as ModelValve;

            // Lifted comparison: null against a value counts as a change, and two nulls count as
            // equal, so clearing an optional dimension is copied too.
            if (Height != model.Height)
            {
                Height = model.Height;
                updateState = true;
            }

            if (Width != model.Width)
            {
                Width = model.Width;
                updateState = true;
            }

            // Exact double equality, so any difference in the incoming value, however small, is
            // copied and reported.
            if (Roof != model.Roof)
            {
                Roof = model.Roof;
                updateState = true;
            }

            if (Invert != model.Invert)
            {
                Invert = model.Invert;
                updateState = true;
            }

            // True if the base or any one of the four fields changed.
            return updateState;
        }
        #endregion Methods

        #region Protected methods
        /// <summary>
        /// Called when [validate].
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            // The time series reference is required, so a valve whose reference was cleared fails
            // validation even though Roof and Invert are set.
            context.CheckEntityReferenceIsNotNull(this, OpeningPercentageTimeSeriesReference);
        }
        #endregion Protected methods
    }
}
