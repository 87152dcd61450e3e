/*
 * Pairs an aggregation value with its display text.
 */
namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
  /// <summary>
  /// Both values are set once in the constructor and cannot change afterwards.
  /// </summary>
  public class HydraulicModelDataAggregationDescription {
    public HydraulicModelDataAggregationDescription(HydraulicModelDataAggregation aggregation, string description) {
      this.Aggregation = aggregation;
      this.Description = description;
    }

    #region Public properties

    public HydraulicModelDataAggregation Aggregation { get;  }
    public string Description  { get;  }

    #endregion
  }
}
