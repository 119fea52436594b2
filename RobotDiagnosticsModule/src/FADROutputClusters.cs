/*
 * Groups input feature positions by the cluster each feature belongs to. The constructor takes one
 * cluster label per input position, turns each distinct label into a Cluster keyed by its text and
 * its parsed number, and records which positions carry it; callers then walk OutputClusters and
 * fetch each cluster's index list. Cluster is a value type whose equality and hash use both
 * fields, so it can serve as the dictionary key.
 */
using System.Collections.Generic;
using System.Linq;

namespace RobotDiagnosticsModule
{
    public struct Cluster
    {
        public string Name;

        public int Output;

        public bool Equals(Cluster other)
        {
            return Name.Equals(other.Name) && Output == other.Output;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            return obj is Cluster && Equals((Cluster)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // 397 spreads the name hash before the XOR with the number.
                return (Name.GetHashCode() * 397) ^ Output;
            }
        }

        public static bool operator ==(Cluster left, Cluster right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Cluster left, Cluster right)
        {
            return !left.Equals(right);
        }
    }

    public class FADROutputClusters
    {
        private Dictionary<Cluster, List<int>> outputClusters;

        public int NumberOutputClusters
        {
            get { return outputClusters.Count; }
        }

        public List<Cluster> OutputClusters
        {
            get { return outputClusters.Keys.ToList(); }
        }

        public FADROutputClusters(List<string> inputFeatures)
        {
            outputClusters = new Dictionary<Cluster, List<int>>();
            // Labels must parse as integers or int.Parse throws; for example ["1","0","1"] yields
            // clusters 0 and 1 in ascending order.
            var outputClusterProps = inputFeatures
                    .Distinct()
                    .Select(inp => new Cluster { Name = inp, Output = int.Parse(inp) })
                    .OrderBy(x => x.Output).ToList();
                foreach (var outCluster in outputClusterProps)
                    outputClusters.Add(outCluster, new List<int>());

            // Pairs each label with its position, so that example gives cluster 0 → [1] and
            // cluster 1 → [0, 2].
            foreach (var inputFeature in inputFeatures.Select((clu, idx) => new { Cluster = clu, Input = idx }))
            {
                var outCluster = outputClusterProps.First(cluster => cluster.Name.Equals(inputFeature.Cluster));
                outputClusters[outCluster].Add(inputFeature.Input);
            }
        }

        public List<int> GetInputsForOutputCluster(Cluster outCluster)
        {
            return outputClusters[outCluster];
        }
    }
}
