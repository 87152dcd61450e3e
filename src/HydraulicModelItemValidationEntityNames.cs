/*
 * Pairs entities with the names expected among them; Entities is also checked for duplicate names.
 */
using System.Collections.Generic;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class HydraulicModelItemValidationEntityNames
    {
        public List<EntityBase> Entities { get; } = [];

        public List<string> NamesToValidate { get; } = [];
    }
}
