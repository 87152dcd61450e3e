/*
 * Resolves the model that owns a hydraulic element by walking up its Parent chain, and validates
 * the element against that model. Derived classes register node, link and catchment identifiers,
 * names, mnemonics and branch annotations through the OnInpectModelStructureForValidation hook.
 * The element then checks identifiers against the model structure, names and mnemonics against
 * supplied entity groups, and annotation positions against total link length. Any exception during
 * configuration-version validation becomes a validation error instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.ComputeManager.Client;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using EntityModel = FendaVia.Influx.Entities.Model;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = InfluxConstants.HydraulicContractNamespace)]
    public abstract class HydraulicModelElement : InfluxEntity
    {
        /// <summary>
        /// GetModelBase never returns null, so this throws NotSupportedException rather than
        /// yielding null when no ancestor is a model.
        /// </summary>
        public Guid? ModelId { get { return GetModelBase()?.Id; } }

        /// <summary>
        /// Returns null when the nearest model ancestor is not a HydraulicModel, and throws when
        /// there is no model ancestor.
        /// </summary>
        public HydraulicModel GetModel()
        {
            return GetModelBase() as HydraulicModel;
        }

        /// <summary>
        /// Tests ParentId, not the Parent reference, and attaches the error to the Parent property.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            if (!ParentId.HasValue)
            {
                context.AddPropertyError(() => Parent, HydraulicResourcesUI.ParentModelRequired);
            }
        }

        /// <summary>
        /// A null Parent stops here, so structure checks run only for parented elements. A
        /// NotSupportedException from the model lookup is reported through
        /// AddValidationExceptionError.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            try
            {
                if (Parent == null)
                {
                    context.AddError(HydraulicResourcesUI.ParentModelRequired);
                    return;
                }

                ValidateModelStructureDependencies(context);
            }
            catch (Exception ex)
            {
                context.AddValidationExceptionError(this, ex);
            }
        }

        /// <summary>
        /// The default registers nothing, so no identifier, name, mnemonic or annotation checks
        /// run.
        /// </summary>
        protected virtual void OnInpectModelStructureForValidation(HydraulicModelItemValidationContext context)
        {
        }

        private void ValidateModelStructureDependencies(IConfigurationVersionObjectValidationContext context)
        {
            var inspectContext = new HydraulicModelItemValidationContext(context.EntityStore);

            OnInpectModelStructureForValidation(inspectContext);

            if (inspectContext.LinksToValidate.Count > 0 || inspectContext.NodesToValidate.Count > 0 || inspectContext.CatchmentsToValidate.Count > 0)
            {
                // Null entries are dropped and repeats collapsed, so ["N1", null, "N1"] is
                // checked, and at most reported, once as "N1".
                var nodesToValidate = inspectContext.NodesToValidate.SelectNonNull().Distinct().ToList();
                var linksToValidate = inspectContext.LinksToValidate.SelectNonNull().Distinct().ToList();
                var catchmentsToValidate = inspectContext.CatchmentsToValidate.SelectNonNull().Distinct().ToList();

                // Without a hydraulic model or its structure, every identifier is reported.
                var modelStructure = GetModel()?.ModelStructure;

                foreach (var nodeId in nodesToValidate)
                {
                    // A null structure makes the comparison null, and "!= true" counts that as
                    // missing.
                    if (modelStructure?.ContainsNode(nodeId) != true)
                        context.AddError(string.Format(HydraulicResourcesUI.InvalidNode, nodeId));
                }

                foreach (var linkId in linksToValidate)
                {
                    if (modelStructure?.ContainsLink(linkId) != true)
                        context.AddError(string.Format(HydraulicResourcesUI.InvalidLink, linkId));
                }

                foreach (var catchmentId in catchmentsToValidate)
                {
                    if (modelStructure?.ContainsCatchment(catchmentId) != true)
                        context.AddError(string.Format(HydraulicResourcesUI.InvalidCatchment, catchmentId));
                }
            }


            if (inspectContext.EntitiesNamesToValidate.Count > 0)
            {
                foreach (var item in inspectContext.EntitiesNamesToValidate)
                {
                    // The expected names are not deduplicated, so a missing name listed twice is
                    // reported twice.
                    var names = item.Entities.Select(e => e.Name).Distinct().ToHashSet();

                    foreach (var name in item.NamesToValidate)
                    {
                        if (!names.Contains(name))
                            context.AddError(HydraulicResourcesUI.InvalidEntityName, name);
                    }

                    // Duplicates are found among the entities themselves, whatever was requested;
                    // entities named A, A and B report A once.
                    foreach (var duplicate in item.Entities.GroupBy(g => g.Name).Where(g => g.Count() > 1).Select(g => g.Key))
                    {
                        context.AddError(HydraulicResourcesUI.DuplicateEntityName, duplicate);
                    }
                }
            }

            if (inspectContext.EntitiesMnemonicsToValidate.Count > 0)
            {
                foreach (var item in inspectContext.EntitiesMnemonicsToValidate)
                {
                    // Same rules as the name check, applied to Mnemonic.
                    var mnemonics = item.Entities.Select(e => e.Mnemonic).Distinct().ToHashSet();

                    foreach (var mnemonic in item.MnemonicsToValidate)
                    {
                        if (!mnemonics.Contains(mnemonic))
                            context.AddError(HydraulicResourcesUI.InvalidEntityMnemonic, mnemonic);
                    }

                    foreach (var duplicate in item.Entities.GroupBy(g => g.Mnemonic).Where(g => g.Count() > 1).Select(g => g.Key))
                    {
                        context.AddError(HydraulicResourcesUI.DuplicateEntityMnemonic, duplicate);
                    }
                }
            }


            // Uses the raw LinksToValidate list and sums link lengths. With lengths 100 and 50, an
            // annotation at X = 160 exceeds 150, and only one error is added however many
            // annotations exceed the total.
            if (inspectContext.AnnotationsToValidate.Count > 0)
            {
                var links = GetModel().ModelStructure.GetLinks(inspectContext.LinksToValidate.ToArray());
                var maximumNode = links.Sum(link => link.Length);

                if (inspectContext.AnnotationsToValidate.Any(annotation => annotation.X > maximumNode))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(HydraulicResourcesUI.BranchAnnotationsHigherThanMaxNode, maximumNode)));
                }
            }

        }

        /// <summary>
        /// Returns the first EntityModel found from Parent upward. It throws NotSupportedException
        /// when Parent is null, the chain ends without a model, or an id repeats.
        /// </summary>
        private EntityModel GetModelBase()
        {
            EntityBase entity = Parent;

            var seenIds = new HashSet<Guid>();

            while (entity != null)
            {
                // A repeated id means the chain loops, so the walk stops instead of cycling
                // forever.
                if (!seenIds.Add(entity.Id))
                {
                    break;
                }

                if (entity is EntityModel model)
                    return model;

                entity = entity.Parent;
            }

            throw new NotSupportedException();
        }
    }
}
