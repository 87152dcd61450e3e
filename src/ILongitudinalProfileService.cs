/*
 * Fetches longitudinal profile data for a branch over a date range.
 */
using System;

namespace FendaVia.Influx.Model.Hydraulic
{
    public interface ILongitudinalProfileService
    {
        LongitudinalProfileResult GetProfileData(ModelBranch branch, DateTime startDate, DateTime endDate);
    }
}
