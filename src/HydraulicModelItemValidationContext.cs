/*
 * Collects what an element wants checked during configuration-version validation: node, link and
 * catchment identifiers, branch annotations, and groups of entity names and mnemonics.
 * HydraulicModelElement builds one per validation from the entity store, lets derived classes fill
 * it, then reads the lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class HydraulicModelItemValidationContext
    {
        public HydraulicModelItemValidationContext(ReadOnlyCollection<EntityBase> entityStore)
        {
            EntityStore = entityStore;
        }

        public List<string> NodesToValidate { get; } = [];

        public List<string> LinksToValidate { get; } = [];

        public List<string> CatchmentsToValidate { get; } = [];

        public List<ModelBranchAnnotation> AnnotationsToValidate { get; } = [];

        public List<HydraulicModelItemValidationEntityNames> EntitiesNamesToValidate { get; } = [];

        public List<HydraulicModelItemValidationEntityMnemonics> EntitiesMnemonicsToValidate { get; } = [];

        public ReadOnlyCollection<EntityBase> EntityStore { get; }
    }
}
