/*
 * Samples a control rule as double values between start and end, given a forcing rule input.
 */
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic
{
    public interface IModelControlRuleConverter
    {
        IList<DataSample<double>> GetDataSamples(DateTime start, DateTime end, ModelControlRuleBase controlRule, ModelForcingRuleBase forcingRuleInput);
    }
}
