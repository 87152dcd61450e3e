/*
 * Collects per-slot result values for one link, keeping its id and the ids of its end nodes at
 * hand.
 */
namespace FendaVia.Influx.Model.Hydraulic
{
    internal class LinkResult
    {
        public LinkResult(Link link, int resultCount)
        {
            Id = link.Id;
            this.Link = link;
            UpstreamNodeId = link.UpstreamNode.Id;
            DownStreamNodeId = link.DownstreamNode.Id;
            // One nullable slot per result, all starting null; any index passed to AddResult must
            // be below resultCount.
            Results = new double?[resultCount];
        }

        public string Id { get; }

        public string UpstreamNodeId { get; }
        public string DownStreamNodeId { get; }

        public Link Link { get; }

        public double?[] Results { get; set; }

        /// <summary>
        /// A null value is ignored. The first value fills an empty slot, and each later value is
        /// averaged with the stored one. This gives a running pairwise mean, not the mean of all
        /// values: 2, 4, 6 gives (2+4)/2 = 3, then (3+6)/2 = 4.5.
        /// </summary>
        public void AddResult(int index, double? value) {
            if (value is null) {
                return;
            }

            if (Results[index] is not { } currentValue) {
                Results[index] = value;
                return;
            }

            Results[index] = (Results[index] + value) / 2d;
        }
    }
}
