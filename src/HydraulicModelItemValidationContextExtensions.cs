/*
 * Extension methods that append entries to a HydraulicModelItemValidationContext. Each checks the
 * context with IsNotNull and ignores a null collection argument. Entries are not deduplicated
 * here; the element does that when checking.
 */
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic
{
    public static class HydraulicModelItemValidationContextExtensions
    {
        /// <summary>
        /// Calling with no identifiers passes an empty params array and adds nothing; an explicit
        /// null array is skipped.
        /// </summary>
        public static void AddNodesIdentifiersToValidate(this HydraulicModelItemValidationContext context, params string[] nodes)
        {
            context.IsNotNull(nameof(context));

            if (nodes is not null)
            {
                context.NodesToValidate.AddRange(nodes);
            }
        }

        public static void AddLinksIdentifiersToValidate(this HydraulicModelItemValidationContext context, params string[] links)
        {
            context.IsNotNull(nameof(context));

            if (links is not null)
            {
                context.LinksToValidate.AddRange(links);
            }
        }

        /// <summary>
        /// Annotations are checked against the summed length of the registered links, so register
        /// the related links too.
        /// </summary>
        public static void AddAnnotationsToValidate(this HydraulicModelItemValidationContext context, params ModelBranchAnnotation[] annotations)
        {
            context.IsNotNull(nameof(context));

            if (annotations is not null)
            {
                context.AnnotationsToValidate.AddRange(annotations);
            }
        }

        public static void AddCatchementsIdentifiersToValidate(this HydraulicModelItemValidationContext context, params string[] catchments)
        {
            context.IsNotNull(nameof(context));

            if (catchments is not null)
            {
                context.CatchmentsToValidate.AddRange(catchments);
            }
        }

        /// <summary>
        /// Entities and names are copied into a new group at call time, so later changes to either
        /// source are not seen. Each call forms its own group, checked separately. A null names
        /// argument adds no group, though entities is still checked.
        /// </summary>
        public static void AddEntitiesNamesToCheck(this HydraulicModelItemValidationContext context, IEnumerable<EntityBase> entities, IEnumerable<string> names)
        {
            context.IsNotNull(nameof(context));
            entities.IsNotNull(nameof(entities));

            if (names is not null)
            {
                var item = new HydraulicModelItemValidationEntityNames();
                item.Entities.AddRange(entities);
                item.NamesToValidate.AddRange(names);
                context.EntitiesNamesToValidate.Add(item);
            }
        }

        /// <summary>
        /// Behaves like AddEntitiesNamesToCheck but fills a mnemonic group, whose duplicate and
        /// missing checks use Mnemonic.
        /// </summary>
        public static void AddEntitiesMnemonicsToCheck(this HydraulicModelItemValidationContext context, IEnumerable<EntityBase> entities, IEnumerable<string> mnemonics)
        {
            context.IsNotNull(nameof(context));
            entities.IsNotNull(nameof(entities));

            if (mnemonics is not null)
            {
                var item = new HydraulicModelItemValidationEntityMnemonics();
                item.Entities.AddRange(entities);
                item.MnemonicsToValidate.AddRange(mnemonics);
                context.EntitiesMnemonicsToValidate.Add(item);
            }
        }
    }
}
