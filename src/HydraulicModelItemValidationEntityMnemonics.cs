/*
 * Pairs entities with the mnemonics expected among them; Entities is also checked for duplicate
 * mnemonics.
 */
using System.Collections.Generic;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class HydraulicModelItemValidationEntityMnemonics
    {
        public List<EntityBase> Entities { get; } = [];

        public List<string> MnemonicsToValidate { get; } = [];
    }
}
