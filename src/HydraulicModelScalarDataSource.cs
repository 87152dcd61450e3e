using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic;

using Entities;
using Influx.TimeSeries;

/// <summary>
/// Represents an Influx hydraulic model results time series.
/// </summary>
[DataContract(Name = "HydraulicModelScalarDataSource", Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HydraulicModelScalarDataSource))]
public class HydraulicModelScalarDataSource : TimeSeriesSource<double>, IModelDataSource
{
    /// <summary>
    /// Gets/sets the pollutant name.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.PollutantName))]
    public string PollutantName { get; set; }

    /// <summary>
    /// Gets/sets the model identifier.
    /// Represents a node, a link or a catchment.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ModelIdentifier))]
    public string ModelIdentifier { get; set; }

    /// <summary>
    /// Gets/sets the hydraulic model results result type.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HydraulicModelResultType))]
    public HydraulicModelScalarDataSourceVariable ResultType { get; set; } = HydraulicModelScalarDataSourceVariable.Level;

    /// <summary>
    /// Gets/sets the hydraulic model. The <see cref="HydraulicModel"/> to which this <see cref="HydraulicModelScalarDataSource"/> belongs, returns null if it doesn't belongs to a <see cref="HydraulicModel"/>.
    /// </summary>
    public HydraulicModel Model
    {
        // Model is stored through ModelReference, so only the reference is serialized and
        // persisted; reading returns whatever instance the reference currently resolves to.
        get => ModelReference.Instance;
        set => ModelReference.Instance = value;
    }

    /// <summary>
    /// Serialized under the name "Model" so the data contract exposes the reference with the public
    /// property's name while the property itself stays private.
    /// </summary>
    [ConfigurationPersistable]
    [RequiredEntityReference]
    [DataMember(Name = "Model")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Model))]
    private EntityReference<HydraulicModel> ModelReference { get; set; } = new EntityReference<HydraulicModel>(false);

    /// <inheritdoc/>
    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);

        // A pollutant result needs a pollutant name; any other result type must not carry one.
        if (ResultType == HydraulicModelScalarDataSourceVariable.Pollutant && string.IsNullOrWhiteSpace(PollutantName))
        {
            context.AddError(HydraulicResourcesUI.PollutantNameRequired);
        }
        else if (ResultType != HydraulicModelScalarDataSourceVariable.Pollutant && !string.IsNullOrWhiteSpace(PollutantName))
        {
            // Validation has a side effect here: a stale pollutant name left over after switching
            // the result type is silently cleared instead of reported as an error.
            PollutantName = string.Empty;
        }
    }

    /// <inheritdoc />
    public override void Validate(IConfigurationVersionObjectValidationContext context)
    {
        base.Validate(context);

        // The identifier is only checked against the model structure when both are present; a
        // missing model or identifier is left to the Required attributes.
        if (Model != null && !string.IsNullOrEmpty(ModelIdentifier))
        {
            // The identifier is accepted if it names any node, link or catchment, so an identifier
            // shared by two element kinds passes without saying which one is meant.
            if (!Model.ModelStructure.ContainsNode(ModelIdentifier) && !Model.ModelStructure.ContainsLink(ModelIdentifier) && !Model.ModelStructure.ContainsCatchment(ModelIdentifier))
            {
                context.AddError(string.Format(HydraulicResourcesUI.InvalidModelIdentifier, ModelIdentifier));
            }
        }
    }
}
