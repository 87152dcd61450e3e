/*
 * Describes how a flow boundary gets its inflow: either from a table mapping catchment names to
 * model nodes, or from a conditional time series set, but not both. The linked catchments are
 * entities that are either single catchments or catchment collections. GetAllCatchments flattens
 * them into individual catchments. Validation uses the flattened list with repeats kept, to warn
 * about duplicates, while GetCatchments and structure inspection use the distinct list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic
{
	/// <summary>
	/// Implements a configuration for flow boundary conditions.
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.FlowBoundaryConfiguration))]
	public class FlowBoundaryConfiguration : HydraulicModelElement
	{
		/// <summary>
		/// Gets or sets the catchments linking to this item.
		/// This will appear as full children in the GUI.
		/// </summary>
		[DataMember(Name = "Catchments")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.Catchments))]
		private EntityCollection<InfluxEntity> CatchmentsCollection { get; set; } = new EntityCollection<InfluxEntity>();

        /// <summary>
        /// Gets the catchments linking to this item.
        /// </summary>
        public IList<InfluxEntity> Catchments => this.CatchmentsCollection.Collection;

		/// <summary>
		/// Gets or sets the table mapping.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[Required]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TableMapping))]
		public Collection<FlowBoundaryConfigurationCatchmentMapping> Mapping { get; set; } = new Collection<FlowBoundaryConfigurationCatchmentMapping>();

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.TimeSeries))]
		public FlowBoundaryConditionalTimeSeries FlowBoundaryConditionalTimeSeries { get; set; }

		/// <summary>
		/// Gets all catchments linked to this element.
		/// </summary>
		/// <param name="entityStore">The entity store.</param>
		/// <returns>A readonly collection of catchments.</returns>
		public IReadOnlyList<Entities.Catchment> GetCatchments(ReadOnlyCollection<EntityBase> entityStore)
		{
			return this.GetAllCatchments(entityStore, true);
		}

		/// <inheritdoc />
		protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
		{
			base.OnValidate(context);
			try
			{
				// The mapping table and the conditional time series exclude each other, so having
				// rows in both is reported as an error.
				if (Mapping.Count > 0 && FlowBoundaryConditionalTimeSeries != null)
				{
					context.AddError(HydraulicResourcesUI.CatchmentAndTimesSeriesAreConfiguratedInSameTime, this.GetInfluxFullName());
				}

				foreach (var catchment in this.Catchments.SelectNonNull())
				{
					// Only catchments and catchment collections are accepted. Null entries were
					// already skipped by SelectNonNull.
					if (catchment is not Entities.Catchment && catchment is not CatchmentCollection)
					{
						context.AddError(HydraulicResourcesUI.EntityIsNotValidForCatchment, catchment.Name);
					}
				}

				// Example: catchment A is linked directly and is also a child of linked collection
				// C. The non-distinct list then contains A twice, its Id group has a count of 2,
				// and one warning names A.
				var duplicates = this.GetAllCatchments(context.EntityStore, false).GroupBy(g => g.Id).Where(g => g.Count() > 1).Select(g => g.First()).ToArray();

				foreach (var duplicate in duplicates)
				{
					context.AddWarning(HydraulicResourcesUI.CatchmentIsPresentMoreThanOnce, duplicate.GetInfluxFullName());
				}
			}
			catch (Exception ex)
			{
				// Any exception thrown by the checks above is recorded as a validation error
				// against this element rather than propagated.
				context.AddValidationExceptionError(this, ex);
			}
		}

		/// <inheritdoc />
		protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
		{
			base.OnInpectModelStructureForValidation(context);
			context.AddNodesIdentifiersToValidate(this.Mapping?.SelectNonNull(x => x.NodeId).ToArray());
			// The null-conditionals pass null when no conditional series set, or no collection
			// inside it, is configured.
			context.AddNodesIdentifiersToValidate(this.FlowBoundaryConditionalTimeSeries?.TimeSeriesCollection?.SelectNonNull(x => x.NodeId).ToArray());
			// The catchment names in the mapping rows are checked against the distinct flattened
			// catchments, so a name must belong to a linked catchment or a child of a linked
			// collection.
			context.AddEntitiesNamesToCheck(this.GetAllCatchments(context.EntityStore, true), this.Mapping?.SelectNonNull(x => x.EntityCatchmentName));
		}

		private IReadOnlyList<Entities.Catchment> GetAllCatchments(ReadOnlyCollection<EntityBase> entityStore, bool distinct)
		{
			List<Entities.Catchment> catchments = new List<Entities.Catchment>();
			foreach (var entity in this.Catchments.SelectNonNull())
			{
				if (entity is CatchmentCollection catchmentCollection)
				{
					// A collection expands to the store entities whose Parent is that collection
					// and that are catchments. Children that are themselves collections are not
					// expanded further.
					catchments.AddRange(entityStore.Where(e => e.Parent == catchmentCollection).OfType<Entities.Catchment>());
				}
				else if (entity is Entities.Catchment catchment)
				{
					catchments.Add(catchment);
				}
			}

			if (!distinct)
			{
				return catchments;
			}

			// Distinct uses the default equality of the catchment type, whereas the duplicate
			// warning groups by Id.
			return catchments.Distinct().ToList();
		}
	}
}
