/*
 * Gives hydraulic models a shared base that holds the network structure in two forms: a persisted
 * string and a cached object rebuilt from it on demand. It also holds references to level, flow,
 * speed, volume and four timing time series. ImportModel writes both forms, ModelStructure
 * deserializes lazily, and OnInitializeSimulation deserializes again and loads the child branches
 * from the entity store before a run. Saving stamps a new model version, creates the timing series
 * and fills in quantities that are missing. The two validation overrides check that the structure
 * has nodes and links, and that every equipment constraint set for this model names only links the
 * structure contains.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// A hydraulic model.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    public abstract class HydraulicModel : Entities.Model, IHydraulicModelNetworkElementResolver, IAssetSynchronizationEntity
    {
        /// <summary>
        /// Cached structure object, null until ModelStructure is read, ImportModel runs or a
        /// simulation is initialized; it is not persisted, only SerializedModelStructure is.
        /// </summary>
        private HydraulicModelStructure modelStructure;
        /// <summary>
        /// Null until OnInitializeSimulation fills it from the entity store; Branches hands out an
        /// empty list before that, so reading branches outside a run yields nothing rather than
        /// failing.
        /// </summary>
        private IEnumerable<ModelBranch> branches;

        /// <summary>
        /// Initializes a new instance of the <see cref="HydraulicModel" /> class.
        /// </summary>
        protected HydraulicModel()
        {
            // Every reference is created before any wrapper property is touched, because the
            // wrappers below dereference them without null checks; all ten time series references
            // get true as their constructor argument, while ProjectionReference uses the
            // parameterless constructor.
            this.LevelTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
            this.LevelPercentageTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
            this.FlowTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
            this.SpeedTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
            this.VolumeTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
            this.VolumePercentageTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>(true);
            this.PerformanceSetupInputsTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.PerformanceExecuteModelTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.PerformanceReadResultsTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.PerformanceSaveResultsTimeSeriesReference = new ScalarTimeSeriesReference(true);

            // These assignments go through the wrapper properties into the references created just
            // above, so this block must stay after them; each timing series starts with its own
            // PerformanceTimeSeriesDataSource instance.
            this.PerformanceSetupInputsTimeSeries = new ScalarTimeSeries { Source = new PerformanceTimeSeriesDataSource() };
            this.PerformanceExecuteModelTimeSeries = new ScalarTimeSeries { Source = new PerformanceTimeSeriesDataSource() };
            this.PerformanceReadResultsTimeSeries = new ScalarTimeSeries { Source = new PerformanceTimeSeriesDataSource() };
            this.PerformanceSaveResultsTimeSeries = new ScalarTimeSeries
                                                       {
                                                           Source =
                                                               new PerformanceTimeSeriesDataSource()
                                                       };
            // Starts as an empty collection so callers can add ids without a null check.
            this.ExternalModelIds = new Collection<string>();
            this.ProjectionReference = new EntityReference<ProjectionSystem>();

            // Default save options, so the Required property is satisfied for a freshly created
            // model.
            this.SaveOptions = new HydraulicRunResultSaveOptions();
        }

        /// <inheriteddoc/>
        public virtual bool RequiresInput => false;

        /// <summary>Gets or sets the geographic projection of this model.</summary>
        /// <value>Projection.</value>
        public ProjectionSystem Projection
        {
            // Projection is only a view over ProjectionReference; setting it replaces the
            // referenced instance, and the reference is what is persisted and validated.
            get => this.ProjectionReference.Instance;
            set => this.ProjectionReference.Instance = value;
        }

        /// <inheriteddoc/>
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Projection))]
        [DataMember(Name = "Projection")]
        [ConfigurationPersistable]
        [RequiredEntityReference]
        public EntityReference<ProjectionSystem> ProjectionReference { get; set; }
        /// <summary>
        /// Lazily fills the cache from SerializedModelStructure; when the string is null or empty
        /// DeserializeModel returns null, the field stays null, and every later read tries again,
        /// so callers such as OnValidate must handle a null result.
        /// </summary>
        public HydraulicModelStructure ModelStructure => this.modelStructure ??= this.DeserializeModel();

        /// <summary>Gets or sets the external model ids.</summary>
        /// <value>External model ids.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Filter))]
        public Collection<string> ExternalModelIds { get; set; }

        /// <summary>Gets or sets the LevelTimeSeries.</summary>
        /// <value>The LevelTimeSeries.</value>
        public KeyValueTableTimeSeries LevelTimeSeries
        {
            // Each table series property below follows this pattern: the value lives in the
            // matching protected reference property, which carries the persistence attributes and
            // the expected quantity.
            get => this.LevelTimeSeriesReference.Instance;
            set => this.LevelTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the LevelPercentageTimeSeries.</summary>
        /// <value>The LevelPercentageTimeSeries.</value>
        public KeyValueTableTimeSeries LevelPercentageTimeSeries
        {
            get => this.LevelPercentageTimeSeriesReference.Instance;
            set => this.LevelPercentageTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the FlowTimeSeries.</summary>
        /// <value>The FlowTimeSeries.</value>
        public KeyValueTableTimeSeries FlowTimeSeries
        {
            get => this.FlowTimeSeriesReference.Instance;
            set => this.FlowTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the SpeedTimeSeries.</summary>
        /// <value>The SpeedTimeSeries.</value>
        public KeyValueTableTimeSeries SpeedTimeSeries
        {
            get => this.SpeedTimeSeriesReference.Instance;
            set => this.SpeedTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the VolumeTimeSeries.</summary>
        /// <value>The VolumeTimeSeries.</value>
        public KeyValueTableTimeSeries VolumeTimeSeries
        {
            get => this.VolumeTimeSeriesReference.Instance;
            set => this.VolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the VolumePercentageTimeSeries.</summary>
        /// <value>The VolumePercentageTimeSeries.</value>
        public KeyValueTableTimeSeries VolumePercentageTimeSeries
        {
            get => this.VolumePercentageTimeSeriesReference.Instance;
            set => this.VolumePercentageTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the performance setup inputs time series.</summary>
        /// <value>The performance setup inputs time series.</value>
        public ScalarTimeSeries PerformanceSetupInputsTimeSeries
        {
            // The four timing series delegate to private references in the same way, so derived
            // classes reach them only through these public properties.
            get => this.PerformanceSetupInputsTimeSeriesReference.Instance;
            set => this.PerformanceSetupInputsTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the performance execute model time series.</summary>
        /// <value>The performance execute model time series.</value>
        public ScalarTimeSeries PerformanceExecuteModelTimeSeries
        {
            get => this.PerformanceExecuteModelTimeSeriesReference.Instance;
            set => this.PerformanceExecuteModelTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the performance read results time series.</summary>
        /// <value>The performance read results time series.</value>
        public ScalarTimeSeries PerformanceReadResultsTimeSeries
        {
            get => this.PerformanceReadResultsTimeSeriesReference.Instance;
            set => this.PerformanceReadResultsTimeSeriesReference.Instance = value;
        }

        /// <summary>Gets or sets the performance save results time series.</summary>
        /// <value>The performance save results time series.</value>
        public ScalarTimeSeries PerformanceSaveResultsTimeSeries
        {
            get => this.PerformanceSaveResultsTimeSeriesReference.Instance;
            set => this.PerformanceSaveResultsTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Exposes the branches loaded at simulation initialization; outside a run it is an empty
        /// sequence.
        /// </summary>
        public IEnumerable<ModelBranch> Branches
        {
            get
            {
                // Creates the empty list once and keeps it, so repeated reads return the same
                // instance until OnInitializeSimulation replaces it with the store's children.
                this.branches ??= new List<ModelBranch>();
                return this.branches;
            }
        }

        /// <summary>
        /// Virtual with a default of true; derived models override it to change the behaviour that
        /// reads it.
        /// </summary>
        public virtual bool ReduceControlRulesIntervals => true;

        /// <summary>Gets or sets the result save options.</summary>
        /// <value>The result save options.</value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.SaveOption))]
        public HydraulicRunResultSaveOptions SaveOptions { get; set; }

        /// <summary>Gets or sets the serialized model structure.</summary>
        /// <value>The serialized model structure.</value>
        [ConfigurationPersistable]
        internal string SerializedModelStructure { get; set; }

        /// <summary>Gets or sets the SpeedTimeSeries.</summary>
        /// <value>The SpeedTimeSeries.</value>
        [DataMember(Name = "SpeedTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.RotationalSpeed)]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.SpeedTimeSeries))]
        protected EntityReference<KeyValueTableTimeSeries> SpeedTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the LevelTimeSeries.</summary>
        /// <value>The LevelTimeSeries.</value>
        [DataMember(Name = "LevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.LevelTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Length)]
        protected EntityReference<KeyValueTableTimeSeries> LevelTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the LevelPercentageTimeSeries.</summary>
        /// <value>The LevelPercentageTimeSeries.</value>
        [DataMember(Name = "LevelPercentageTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.LevelPercentageTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Unspecified)]
        protected EntityReference<KeyValueTableTimeSeries> LevelPercentageTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the FlowTimeSeries.</summary>
        /// <value>The FlowTimeSeries.</value>
        [DataMember(Name = "FlowTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.VolumeFlowRate)]
        protected EntityReference<KeyValueTableTimeSeries> FlowTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the VolumeTimeSeries.</summary>
        /// <value>The VolumeTimeSeries.</value>
        [DataMember(Name = "VolumeTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.VolumeTimeSeries))]
        protected EntityReference<KeyValueTableTimeSeries> VolumeTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the VolumePercentageTimeSeries.</summary>
        /// <value>The VolumePercentageTimeSeries.</value>
        [DataMember(Name = "VolumePercentageTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.Unspecified)]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.VolumePercentageTimeSeries))]
        protected EntityReference<KeyValueTableTimeSeries> VolumePercentageTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the performance setup inputs time series.</summary>
        /// <value>The performance setup inputs time series.</value>
        [DataMember(Name = "PerformanceSetupInputsTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.Time)]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.PerformanceSetupInputsTimeSeries))]
        private ScalarTimeSeriesReference PerformanceSetupInputsTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the performance model execution time series.</summary>
        /// <value>The performance model execution time series.</value>
        [DataMember(Name = "PerformanceExecuteModelTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.Time)]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.PerformanceExecuteModelTimeSeries))]
        private ScalarTimeSeriesReference PerformanceExecuteModelTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the performance read results time series.</summary>
        /// <value>The performance read results time series.</value>
        [DataMember(Name = "PerformanceReadResultsTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.Time)]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.PerformanceReadResultsTimeSeries))]
        private ScalarTimeSeriesReference PerformanceReadResultsTimeSeriesReference { get; set; }

        /// <summary>Gets or sets the performance save results time series.</summary>
        /// <value>The performance save results time series.</value>
        [DataMember(Name = "PerformanceSaveResultsTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.Time)]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.PerformanceSaveResultsTimeSeries))]
        private ScalarTimeSeriesReference PerformanceSaveResultsTimeSeriesReference { get; set; }

        /// <summary>Synchronizes this entity with the asset provider.</summary>
        /// <param name="context">The asset connector context.</param>
        /// <returns>The synchronization result.</returns>
        public abstract Task<AssetProviderSynchronizationResult> SynchronizeAsync(AssetConnectorContext context);

        /// <inheritdoc />
        public string GetLinkDownstreamNodeId(string linkId, IEnumerable<IEntityBase> entities) =>
            this.ModelStructure.GetLinks(new[] { linkId }).Single().DownstreamNodeId;

        /// <inheritdoc />
        public string GetLinkUpstreamNodeId(string linkId, IEnumerable<IEntityBase> entities) =>
            this.ModelStructure.GetLinks(new[] { linkId }).Single().UpstreamNodeId;

        /// <summary>
        /// Sets the cache and the persisted string together, so ModelStructure returns this exact
        /// instance without deserializing, and a later save persists the same network.
        /// </summary>
        public void ImportModel(HydraulicModelStructure model)
        {
            // The cache is assigned before serialization; if Serialize throws, the cache holds the
            // new model while SerializedModelStructure still holds the previous string.
            this.modelStructure = model;
            this.SerializedModelStructure = model.Serialize();
        }

        /// <summary>Returns all output time series for this entity.</summary>
        /// <param name="entityStore">The entity store.</param>
        /// <returns>All output time series for this entity.</returns>
        [SuppressMessage("ReSharper", "HeuristicUnreachableCode", Justification = "Property usage is via reflection in tests")]
        [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Property usage is via reflection in tests")]
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore) =>
            this.GetDescendantTimeSeries(entityStore).ToList();

        /// <summary>Handles OnInitializeSimulation.</summary>
        /// <param name="context">
        /// The simulation initialization context.
        /// </param>
        protected override void OnInitializeSimulation(SimulationInitializationContext context)
        {
            // Base initialization runs first, before this model reads its own persisted state.
            base.OnInitializeSimulation(context);

            // Deserializes again even when a cached instance exists, so each run works from the
            // persisted string rather than from an object that may have been changed in memory
            // since.
            this.modelStructure = this.DeserializeModel();
            // A null result means the string was empty or could not produce a structure, and the
            // run is stopped here instead of failing later on a null structure.
            if (this.modelStructure == null)
            {
                throw new InvalidOperationException("Model structure cannot be deserialized.");
            }

            // Replaces any earlier branch list with the ModelBranch children the store records
            // under this model for the current run.
            this.branches = context.EntityStore.GetChildren<ModelBranch>(this);
        }

        /// <summary>Saves this entity.</summary>
        /// <param name="context">
        /// The save changes context.
        /// </param>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            // Base save logic runs before the version stamp and the series setup below.
            base.OnSaveInfluxEntity(context);

            // The version becomes the current UTC time formatted with the current culture, so
            // every save produces a new value, and the text layout follows the culture of the
            // saving process.
            this.ModelVersion = DateTime.UtcNow.ToString(CultureInfo.CurrentCulture);

            // Each timing reference is given its own display name resource as it creates its
            // performance series; this runs before the quantity step below so that those series
            // can receive the Time quantity on the same save.
            this.PerformanceSetupInputsTimeSeriesReference.CreatePerformanceTimeSeries(HydraulicResourcesUI.PerformanceSetupInputsTimeSeries);
            this.PerformanceExecuteModelTimeSeriesReference.CreatePerformanceTimeSeries(HydraulicResourcesUI.PerformanceExecuteModelTimeSeries);
            this.PerformanceReadResultsTimeSeriesReference.CreatePerformanceTimeSeries(HydraulicResourcesUI.PerformanceReadResultsTimeSeries);
            this.PerformanceSaveResultsTimeSeriesReference.CreatePerformanceTimeSeries(HydraulicResourcesUI.PerformanceSaveResultsTimeSeries);

            // Apply every table quantity if not already defined
            ApplyQuantityIfNotSet(FlowTimeSeries, StandardQuantities.VolumeFlowRate, context);
            // Each table series gets the quantity matching the StandardInfluxQuantity attribute on
            // its reference property; series that are not set are skipped inside the helper.
            ApplyQuantityIfNotSet(SpeedTimeSeries, StandardQuantities.RotationalSpeed, context);
            ApplyQuantityIfNotSet(LevelTimeSeries, StandardQuantities.Length, context);
            ApplyQuantityIfNotSet(LevelPercentageTimeSeries, StandardQuantities.Unspecified, context);
            ApplyQuantityIfNotSet(VolumeTimeSeries, StandardQuantities.Volume, context);
            ApplyQuantityIfNotSet(VolumePercentageTimeSeries, StandardQuantities.Unspecified, context);

            // Apply every scalar quantity if not already defined
            ApplyQuantityIfNotSet(PerformanceSetupInputsTimeSeries, StandardQuantities.Time, context);
            // Every timing series measures durations, so all four default to the Time quantity.
            ApplyQuantityIfNotSet(PerformanceExecuteModelTimeSeries, StandardQuantities.Time, context);
            ApplyQuantityIfNotSet(PerformanceReadResultsTimeSeries, StandardQuantities.Time, context);
            ApplyQuantityIfNotSet(PerformanceSaveResultsTimeSeries, StandardQuantities.Time, context);
        }

        /// <summary>
        /// Validates this object.
        /// </summary>
        /// <param name="context">The validation context.</param>
        [SuppressMessage("ReSharper", "HeuristicUnreachableCode", Justification = "Property usage is via reflection in tests")]
        protected override void OnValidate(IObjectValidationContext context)
        {
            // Base validation runs first, so its errors are reported ahead of the ones added here.
            base.OnValidate(context);

            // Only the four timing references are required to be set here; the table series
            // references are not part of this check.
            context.CheckEntityReferenceIsNotNull(
                this,
                this.PerformanceSetupInputsTimeSeriesReference,
                this.PerformanceExecuteModelTimeSeriesReference,
                this.PerformanceReadResultsTimeSeriesReference,
                this.PerformanceSaveResultsTimeSeriesReference);

            // Reading ModelStructure triggers the lazy deserialize, so an empty stored string is
            // reported here as a missing or invalid structure.
            if (this.ModelStructure == null)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                                                           HydraulicResourcesUI.MissingOrInvalidModelStructure));
            }
            else
            {
                var allNodes = this.ModelStructure.GetAllNodes();
                // Both a null list and an empty list count as missing nodes; the node and link
                // checks are independent, so a structure that has neither produces two errors.
                if (allNodes == null || allNodes.Count == 0)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                                                               HydraulicResourcesUI.ModelNodesListIsEmpty));
                }

                // Links are checked in the same way as nodes, whether or not nodes were found.
                var allLinks = this.ModelStructure.GetAllLinks();
                if (allLinks == null || allLinks.Count == 0)
                {
                    context.AddError(new ObjectValidationError(
                                         ObjectValidationErrorType.Error,
                                         HydraulicResourcesUI.ModelLinksListIsEmpty));
                }
            }
        }

        /// <summary>
        /// Validates this object.
        /// </summary>
        /// <param name="context">The configuration version validation context.</param>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            // Base validation of the configuration version runs before the equipment constraint
            // checks.
            base.OnValidate(context);

            // Only constraint sets whose ModelId equals this model's Id are checked; sets that
            // belong to other models are ignored.
            var equipmentConstraintsList = context.EntityStore.GetAll<EquipmentConstraints>()
                .Where(e => e.ModelId == this.Id);

            // Each matching constraint set is validated on its own and may add up to two errors.
            foreach (var equipmentConstraintsItem in equipmentConstraintsList)
            {
                // Each constraint set reports only its own invalid ids.
                var invalidLinkIdentifiers = new List<string>();

                // One error per constraint set, however many single-element mappings lack an
                // identifier or a mnemonic; for example, three incomplete mappings in one set
                // still give a single IdentifierOrMnemonicOmitted error.
                if (equipmentConstraintsItem.EquipmentConstraintHydraulicSingleElementRulesMapping
                    .Where(m => string.IsNullOrEmpty(m.ModelEntityIdentifier)
                                || string.IsNullOrEmpty(m.PlantEntityMnemonic))
                    .Any())
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                                                               HydraulicResourcesUI.IdentifierOrMnemonicOmitted));
                }

                // Check that each model link identifier exists in the current model structure.
                var modelLinkIdentifiers = equipmentConstraintsItem.EquipmentConstraintHydraulicSingleElementRulesMapping
                    .SelectNonNull(l => l.ModelEntityIdentifier)
                    .ToList();

                // Identifiers from every pump group element in every pump group mapping are
                // appended to the single-element identifiers, so both kinds are checked against
                // the structure in a single pass.
                modelLinkIdentifiers.AddRange(equipmentConstraintsItem.EquipmentConstraintPumpGroupControlRulesMapping
                    .SelectMany(
                        m => m.EquipmentConstraintPumpGroupElements
                            .Select(o => o.ModelEntityIdentifier)));

                // Ids are checked in collection order and duplicates are kept. For example, with
                // ids L1, L2 and L3 and a structure containing only L1, the error lists "L2, L3";
                // an id that appears twice is listed twice.
                foreach (var link in modelLinkIdentifiers)
                {
                    // Without a structure no link exists, so every id is reported.
                    if (this.ModelStructure?.ContainsLink(link) != true)
                    {
                        invalidLinkIdentifiers.Add(link);
                    }
                }

                // The invalid ids are joined with a comma and a space into one formatted message,
                // giving one error per constraint set rather than one per link.
                if (invalidLinkIdentifiers.Count > 0)
                {
                    context.AddError(new ObjectValidationError(
                                         ObjectValidationErrorType.Error,
                                         string.Format(
                                             HydraulicResourcesUI.InvalidModelStructureLink,
                                             string.Join(", ", invalidLinkIdentifiers))));
                }
            }
        }

        /// <summary>
        /// Fills in a quantity on a time series only when none is effectively set: a null series is
        /// skipped, and so is a series whose Quantity object is set or whose QuantityId resolves to
        /// a Quantity in the context. Otherwise the Quantity is looked up by a mnemonic equal to
        /// the enum member name.
        /// </summary>
        protected static void ApplyQuantityIfNotSet<T>(TimeSeriesBase<T> timeSeries, StandardQuantities quantity, IInfluxEntitySaveChangesContext context)
        {
            if (timeSeries == null)
            {
                return;
            }

            // A QuantityId that does not resolve in the context counts as unset, so the lookup
            // below replaces it with the standard quantity.
            if (timeSeries.Quantity != null || (timeSeries.QuantityId.HasValue && context.GetEntity<Quantity>(timeSeries.QuantityId.Value) != null))
            {
                return;
            }

            // The enum member name is used as the mnemonic; for example, StandardQuantities.Time
            // searches for a Quantity whose Mnemonic is "Time".
            var mnemonic = Enum.GetName(typeof(StandardQuantities), quantity);
            // SingleOrDefault leaves Quantity null when no entity has that mnemonic, and throws
            // InvalidOperationException when more than one does.
            timeSeries.Quantity = context.GetEntities<Quantity>().SingleOrDefault(b => b.Mnemonic == mnemonic);
        }

        /// <summary>
        /// A null or empty string yields null without calling Deserialize; this is the only place
        /// the cache is rebuilt from persisted text.
        /// </summary>
        private HydraulicModelStructure DeserializeModel() =>
            string.IsNullOrEmpty(this.SerializedModelStructure) ? null : HydraulicModelStructure.Deserialize(this.SerializedModelStructure);
    }
}
