/*
 * Decides which equipment constraints take part in a model run and trims their periods to fit it.
 * TruncateAndFilterConstraints lazily walks the constraints. It drops those that
 * IsEquipmentConstraintToSkip rules out by priority, along with those that do not overlap the run
 * window. It then moves the dates of the kept ones inside the window and, for forecast overrides,
 * to no earlier than the forecast time.
 */
using FendaVia.Influx.SpecializedRepositories;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic
{
    using FendaVia.Influx.SpecializedRepositories;

    public static class EquipmentConstraintFilteringHelper
    {
        /// <summary>
        /// OutOfOrder and ShutDown constraints are always skipped. OverrideForecast ones are
        /// skipped when there is no forecast time, or when the forecast time is at or after the
        /// date passed as endTime.
        /// </summary>
        public static bool IsEquipmentConstraintToSkip(EquipmentConstraintPriority priority,
            DateTime? forecastTime, DateTime endTime)
        {
            return priority == EquipmentConstraintPriority.OutOfOrder ||
                   priority == EquipmentConstraintPriority.ShutDown ||
                   SkipConstraintForOverrideForecastPriority(priority, forecastTime, endTime);
        }

        private static bool SkipConstraintForOverrideForecastPriority(EquipmentConstraintPriority priority, DateTime? forecastTime, DateTime endTime)
        {
            return priority == EquipmentConstraintPriority.OverrideForecast &&
                        (forecastTime == null || IsEquipmentConstraintOutdatedForForecast(endTime, forecastTime, priority));
        }

        public static IEnumerable<EquipmentConstraint> TruncateAndFilterConstraints(
            IEnumerable<EquipmentConstraint> equipmentConstraints, DateTime startTime, DateTime endTime,
            DateTime? forecastTime)
        {
            foreach (var equipmentConstraint in equipmentConstraints)
            {
                // constraint is outdated (endTime is before constraint start or constraint end) or has a restricted priority
                if (!IsEquipmentConstraintToSkip(equipmentConstraint.Priority, forecastTime,
                    equipmentConstraint.EndDate) && equipmentConstraint.EndDate >= startTime && equipmentConstraint.StartDate <= endTime)
                {
                    // The dates are assigned on the yielded constraint itself. For example, with a
                    // run from 10:00 to 18:00 and a forecast at 12:00, an OverrideForecast
                    // constraint from 09:00 to 20:00 comes out as 12:00 to 18:00.
                    if (equipmentConstraint.StartDate < startTime)
                        equipmentConstraint.StartDate = startTime; // truncate starting time of constraint if earlier than run

                    if (equipmentConstraint.EndDate > endTime)
                        equipmentConstraint.EndDate = endTime; // truncate ending time of constraint if later than run

                    if (forecastTime != null && equipmentConstraint.Priority == EquipmentConstraintPriority.OverrideForecast && equipmentConstraint.StartDate < forecastTime.Value)
                        equipmentConstraint.StartDate = forecastTime.Value; // truncate starting time of constraint if earlier than forecast time

                    // Reached only by a constraint whose own start is after its end.
                    if (equipmentConstraint.StartDate > equipmentConstraint.EndDate)
                       throw new InvalidOperationException($"Invalid Equipment constraint : {equipmentConstraint.Id} - Name: {equipmentConstraint.Name} - Start: {equipmentConstraint.StartDate} - End: {equipmentConstraint.EndDate}");
                    yield return equipmentConstraint;
                }
            }
        }

        /// <summary>
        /// Reached only with a non-null forecast time. An override counts as outdated once the
        /// forecast time is at or after its end; a forecast at 12:00 against an end at 11:00 is
        /// outdated.
        /// </summary>
        private static bool IsEquipmentConstraintOutdatedForForecast(DateTime endTime, DateTime? forecastTime, EquipmentConstraintPriority priority)
        {
            return forecastTime != null
                ? priority == EquipmentConstraintPriority.OverrideForecast && forecastTime >= endTime
                : true;
        }
    }
}
