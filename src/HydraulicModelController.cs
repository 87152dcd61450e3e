using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Spatial.GeoJson;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
///		Distributes the structure of hydraulic model.
/// </summary>
[Route("api/hydraulic")]
[NewtonsoftJsonConvention]
[ApiExplorerSettings(GroupName = "UrbanDrainage")]
[Grant("ViewData")]

public class HydraulicModelController : ControllerBase
{
    private readonly IEntityStore entityStore;
    private readonly ILongitudinalProfileService longitudinalProfileService;

    /// <summary>
    ///     Initializes an instance of the <see cref="HydraulicModelController" /> class.
    /// </summary>
    /// <param name="entityStore">The entity store.</param>
    /// <param name="longitudinalProfileService">The longitudinal profile service.</param>
    public HydraulicModelController(IEntityStore entityStore, ILongitudinalProfileService longitudinalProfileService)
    {
        this.entityStore = entityStore;
        this.longitudinalProfileService = longitudinalProfileService;
    }
    
    
    /// <summary>
    ///		Gets the geometry of the hydraulic model
    /// </summary>
    /// <returns>
    ///		The complete geometry of the hydraulic model
    /// </returns>
    [HttpGet]
    [Route("model/GeoJson")]
    public GeoJsonGeometry GetHydraulicModelGeometry(Guid modelId)
    {
        // The model is read from the store by id and its structure is deserialized on every call,
        // so each request pays the full deserialization cost.
        HydraulicModel hydraulicModel = entityStore.GetEntity<HydraulicModel>(modelId);
        // Rejects an unknown model id, as the longitudinal profile route does for a branch.
        ValidationHelper.IsNotNull(hydraulicModel);
        HydraulicModelStructure hydraulicModelStructure = HydraulicModelStructure.Deserialize(hydraulicModel.SerializedModelStructure);

        // Links missing either end node are dropped because a line needs two points; each
        // remaining link becomes a two-point segment from upstream to downstream location.
        return new GeoJsonMultiLineString(hydraulicModelStructure.GetAllLinks()
            .Where(l => l.UpstreamNode != null && l.DownstreamNode != null)
            .Select(n => new LineGeometry(new[] {n.UpstreamNode.Location, n.DownstreamNode.Location})).ToList());
    }

    /// <summary>
    ///     Gets the longitudinal profile data corresponding to the provided parameters.
    /// </summary>
    /// <param name="branchId">The id of the branch for which to compute the profile.</param>
    /// <param name="startDate">The start date.</param>
    /// <param name="endDate">The end date.</param>
    /// <returns>The current longitudinal profile result.</returns>
    /// <remarks>
    /// Be careful, all parameters used for url query must have a name consisting of ASCII uppercase or lowercase letters,
    /// digits, and hyphens ("-"), by default
    /// </remarks>
    [HttpGet]
    [Route("longitudinal-profile")]
    public LongitudinalProfileResult GetLongitudinalProfileData(Guid branchId, string startDate, string endDate)
    {
        // Dates arrive as query strings and are parsed here, with the reported names "startTime"
        // and "endTime" rather than the query parameter names.
        DateTime startTime = WebServiceValidationHelper.ParseDateTime(startDate, "startTime");
        DateTime endTime = WebServiceValidationHelper.ParseDateTime(endDate, "endTime");
        // The range must be strictly increasing; equal start and end times are rejected.
        ValidationHelper.IsGreaterThan(endTime, startTime);

        ModelBranch branch = entityStore.GetEntity<ModelBranch>(branchId);
        // Rejects an unknown branch id before the profile service is called, so the service never
        // receives a null branch.
        ValidationHelper.IsNotNull(branch);
        
        return this.longitudinalProfileService.GetProfileData(branch, startTime, endTime);
    }
}
