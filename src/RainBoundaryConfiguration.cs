/*
 * Configures a rain boundary: a list of area references, a table mapping area names to model
 * catchments, and per-catchment time series. GetAllAreas expands each referenced area into the
 * RainArea entities in the entity store whose parent it is. Validation uses the non-distinct
 * result to warn about areas reached more than once, and model-structure inspection passes
 * catchment identifiers and area names on for checking. GetAreasSavedAsTableTimeseries selects
 * referenced areas that are catchment collections stored as table time series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "RainBoundaryConfiguration")]
    public class RainBoundaryConfiguration : HydraulicModelElement
    {
        /// <summary>
        /// Collects the children, not the referenced areas themselves: for each reference with a
        /// non-null Area, every RainArea in the store whose Parent is that Area is added. With
        /// distinct, a child reached through two references appears once; without it, the child
        /// appears twice, which OnValidate relies on.
        /// </summary>
        internal System.Collections.Generic.IReadOnlyList<RainArea> GetAllAreas(System.Collections.ObjectModel.ReadOnlyCollection<EntityBase> entityStore, bool distinct = true)
        {
            System.Collections.Generic.List<RainArea> areas = new System.Collections.Generic.List<RainArea>();
            // Keys are the configuration objects themselves. If the same object is listed twice in
            // Areas, ToDictionary throws on the duplicate key, while two separate objects that
            // point at one area do not. Each value is a deferred query that runs when it is added
            // below.
            var inputDataManagementElements = Areas.Where(i => i.Area != null).ToDictionary(
                                                      x => x,
                                                      x => entityStore.Where(e => e.Parent == x.Area).OfType<RainArea>());

            foreach (var inputDataManagementElement in inputDataManagementElements)
            {
                System.Collections.Generic.IEnumerable<RainArea> elements = null;
                if (inputDataManagementElements.TryGetValue(inputDataManagementElement.Key, out elements))
                {
                    areas.AddRange(elements);
                }
            }

            // Distinct uses RainArea's equality. The non-distinct path returns the working list
            // itself.
            return distinct ? areas.Distinct().ToList() : areas;
        }

        /// <summary>
        /// Returns the referenced areas themselves that are ModellingCatchmentCollection instances
        /// reporting IsSavedAsTableTimeseries. Null areas and other area types are excluded, an
        /// area referenced twice is returned once, and the query runs only when the caller iterates
        /// it.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<RainArea> GetAreasSavedAsTableTimeseries()
        {
            return Areas.Where(config =>
            {
                if (config.Area != null)
                {
                    return config.Area is ModellingCatchmentCollection areaAsCatchmentCollection
                            ? areaAsCatchmentCollection.IsSavedAsTableTimeseries()
                            : false;
                }

                return false;
            }).Select(c => c.Area).Distinct();
        }

        protected override void OnValidate(FendaVia.Em2s.IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);
            // Any exception raised while expanding areas, such as a duplicate dictionary key, is
            // recorded as a validation error for this element instead of ending validation.
            try
            {
                // Passes false so repeats survive. For example, children [a, b, a] group by Id
                // into a:2 and b:1, giving one warning that names a.
                var areas = GetAllAreas(context.EntityStore, false);
                var duplicates = areas
                    .GroupBy(g => g.Id)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.First());
                foreach (var entity in duplicates)
                {
                    // Repeats are reported as warnings, not errors.
                    context.AddWarning(HydraulicResourcesUI.AreaIsPresentMoreThanOnce, entity.GetInfluxFullName());
                }
            }
            catch (Exception ex)
            {
                context.AddValidationExceptionError(this, ex);
            }
        }

        protected override void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
        {
            base.OnInpectModelStructureForValidation(context);
            // Catchment identifiers come from both the mapping table and the time series list. A
            // null list passes null.
            context.AddCatchementsIdentifiersToValidate(Mapping?.SelectNonNull(x => x.CatchmentId).ToArray());
            context.AddCatchementsIdentifiersToValidate(Timeseries?.SelectNonNull(x => x.CatchmentId).ToArray());
            // Here GetAllAreas uses its default distinct result, and the mapped area names are
            // checked against those expanded areas.
            context.AddEntitiesNamesToCheck(GetAllAreas(context.EntityStore), Mapping?.SelectNonNull(x => x.EntityAreaName));
        }

        /// <summary>
        /// Initialized inline so a constructed instance starts with empty lists. Mapping and
        /// Timeseries are read with null-conditionals during inspection.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TableMapping")]
        public System.Collections.ObjectModel.Collection<RainBoundaryConfigurationAreaMapping> Mapping { get; set; } = new System.Collections.ObjectModel.Collection<RainBoundaryConfigurationAreaMapping>();

        /// <summary>
        /// Each entry references a parent area, which GetAllAreas expands into its child RainArea
        /// entities.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "AreasAquadvanced")]
        public System.Collections.ObjectModel.Collection<RainBoundaryConfigurationArea> Areas { get; set; } = new System.Collections.ObjectModel.Collection<RainBoundaryConfigurationArea>();

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TimeSeries")]
        public System.Collections.ObjectModel.Collection<RainBoundaryConfigurationTimeSeries> Timeseries { get; set; } = new System.Collections.ObjectModel.Collection<RainBoundaryConfigurationTimeSeries>();
    }
}
